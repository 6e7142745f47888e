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
                EkBaseReport FOwnerBaseReport = this.FOwnerBaseReport;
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
            base.Add((Key as string).ToUpper(), Value);
        }
        public override void Remove(object Key)
        {
            base.Remove((Key as string).ToUpper());
        }
        public override bool ContainsKey(object Key)
        {
            bool Result = base.ContainsKey((Key as string).ToUpper());
            return Result;
        }

        public override object this[object key]
        {
            get
            {
                object Result = base[(key as string).ToUpper()];
                return Result;
            }
            set
            {
                   base[key is string ? (key as string).ToUpper() : key] = value;
            }
        }
    }
}
