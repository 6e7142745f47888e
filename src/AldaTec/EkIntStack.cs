/*
 * A stack of ints on an array that only grows. Push extends the array when the count outgrows it,
 * Pop only lowers the count, and Clear swaps in an empty array.
 */
namespace AldaTec
{
    using System;

    public class EkIntStack
    {
        internal int[] FArray;
        internal int FCount;
        protected internal bool Disposed_;
        public EkIntStack()
        : base()
        {

            this.FCount = 0;
            this.Disposed_ = false;
            this.FArray = new int[0];
        }
        public void Dispose()
        {
            this.FArray = null;
            this.Disposed_ = true;
        }
        public void Clear()
        {
            this.FArray = null;
            this.FArray = new int[0];
            this.FCount = 0;
        }

        public void Push(int i)
        {
            this.FCount++;
            // Slots freed by Pop are reused, so the array grows only past its largest earlier
            // size.
            if (this.FArray.Length < this.FCount)
            {
                Array.Resize<int>(ref this.FArray, FCount);
            }
            this.FArray[FCount - 1] = i;
        }

        public int Pop()
        {
            int Result;

            // Popping an empty stack returns 0 instead of throwing, so a 0 result cannot tell an
            // empty stack from a pushed 0.
            if (FCount > 0)
            {
                Result = FArray[FCount - 1];
                this.FCount--;
            }
            else
            {
                Result = 0;
            }
            return Result;
        }

        public int Count
        {
            get
            {
                return FCount;
            }
        }

    }

}
