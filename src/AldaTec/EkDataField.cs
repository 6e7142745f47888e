/*
 * Binds a report field to one column of an EkReportDataItem and reads that column at the item's
 * current row each time Value is read.
 */
using System.ComponentModel;

namespace AldaTec
{
    public class EkDataField
    {
        internal EkReportDataItem FSource;
        internal int FColumnIndex;

        [Browsable(false)]
        public EkReportDataItem Source { get { return FSource; } set { FSource = value; } }

        [Browsable(false)]
        public int ColumnIndex { get { return FColumnIndex; } set { FColumnIndex= value; } }

        [Browsable(false)]
        public object Value { get { return GetValue(); } }


        public EkDataField()
            : base()
        {
            FSource = null;
            // A null Source and -1 mean unbound; set both before reading Value.
            FColumnIndex = -1;
        }

        protected internal object GetValue()
        {
            return Source.GetItemByIndex(ColumnIndex);
        }

        public void Free()
        {
        }


        
    }
}
