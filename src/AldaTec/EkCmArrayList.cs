/*
 * A growable list of long values with one cursor shared by reading and writing. Write appends when
 * the cursor is at the end and overwrites in place before it, Read returns the value at the
 * cursor, and both advance it, so rereading needs Position set back first.
 */
namespace AldaTec
{
    using System;
    using System.ComponentModel;

    public class EkCmArrayList
    {

        internal long[] FArray;
        internal int FPosition;

        [Browsable(false)]
        public int Position
        {
            get
            {
                return FPosition;
            }
            set
            {
                this.FPosition = value;
            }
        }

        public EkCmArrayList()
        : base()
        {
            this.FArray = null;
            this.FPosition = 0;
        }

         /// <summary>
         /// Drops the values but keeps Position, so a later Write throws unless Position is set
         /// back to 0.
         /// </summary>
         public void Free()
        {
            this.FArray = null;
        }

         public void Write(long value)
        {
            int ASize = FArray != null ? FArray.Length : 0;
            // Appending grows the array by exactly one slot; a null array counts as size 0.
            if (FPosition == ASize)
            {
                Array.Resize<long>(ref this.FArray, FPosition + 1);
                this.FArray[FPosition] = value;
                this.FPosition++;
            }
            else
            {
                // A cursor past the end would leave a gap, so it is rejected.
                if (FPosition >= ASize)
                {
                    throw new Exception("EkCmArrayList - position index is more than items count");
                }
                FArray[FPosition] = value;
                FPosition++;
            }
        }

        public long Read()
        {
            long Result = FArray[FPosition];
            this.FPosition++;
            return Result;
        }
    }

}
