/*
 * A Hashtable whose string keys are made case-insensitive by upper-casing them in Add, Remove,
 * ContainsKey and the indexer, so "Total" and "TOTAL" name the same entry.
 */
namespace AldaTec
{
    using System;
    using System.Collections;
    using System.ComponentModel;

    public class EkVarList : Hashtable
    {
        internal EkBaseReport FOwnerBaseReport;
        [Browsable(false)]
        public EkBaseReport OwnerBaseReport
        {
            get
            {
                return FOwnerBaseReport;
            }
            set
            {
                this.FOwnerBaseReport = value;
            }
        }
        

       public override void Clear()
       {
           base.Clear();
       }

        public override void Add(object Key, object Value)
        {            
            // A non-string key turns (Key as string) into null, and the ToUpper call then throws
            // NullReferenceException. Add also throws ArgumentException for a key already present
            // in any letter case.
            base.Add((Key as string).ToUpper(), Value);
        }
        public override void Remove(object Key)
        {
            base.Remove((Key as string).ToUpper());
        }
        public override bool ContainsKey(object Key)
        {
            return base.ContainsKey((Key as string).ToUpper());
        }

        public override object this[object key]
        {
            get
            {
                return base[(key as string).ToUpper()];
            }
            set
            {
                   // Only the setter passes non-string keys through unchanged.
                   base[key is string ? (key as string).ToUpper() : key] = value;
            }
        }
    }
}
