/*
 * Defines EkOperand, the entry record shared with EkExpression, and EkOperationStack, a stack of
 * those entries held in an array. Push appends at index Count, Pop takes the entry at Count-1
 * through GetOperation, and get_Operation reads any entry by index, with 0 as the bottom. Dispose
 * and Free drop the array, while Destroy disposes only once.
 */
namespace AldaTec
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A value type, so an entry read from a stack or expression is a copy, and changing it leaves
    /// the stored entry as it was.
    /// </summary>
    public struct EkOperand
    {
        public string Text;
        public bool IsOperand;
        public int ArgsNeed;
        public bool ReqBoolArg;
        public bool AllowBoolArg;
        public bool RetBoolRes;
        public int Priority;
        public int Fldnum;

        /// <summary>
        /// Copies each argument into the field of the same name without checks; the ReqBoolArg and
        /// AllowBoolArg rule is enforced by EkExpression.Add, not here.
        /// </summary>
        public EkOperand(string Text, bool IsOperand, int ArgsNeed, bool ReqBoolArg, bool AllowBoolArg, bool RetBoolRes, int Priority, int Fldnum)
        {
            this.Text = Text;
            this.IsOperand = IsOperand;
            this.ArgsNeed = ArgsNeed;
            this.ReqBoolArg = ReqBoolArg;
            this.AllowBoolArg = AllowBoolArg;
            this.RetBoolRes = RetBoolRes;
            this.Priority = Priority;
            this.Fldnum = Fldnum;
        }

    }

    public class EkOperationStack : IDisposable
    {
        internal EkOperand[] FExpression;
        internal int FCount;
        protected internal bool Disposed_;

        [Browsable(false)]
        public int Count
        {
            get
            {
                return FCount;
            }
        }

        public EkOperationStack()
        : base()
        {
            this.FCount = 0;
            this.Disposed_ = false;
        }
        internal EkOperand GetOperation(int index)
        {
            EkOperand Result1;
            // Valid indexes run from 0 to Count-1.
            if (index < 0 || !(index < FCount))
            {               
                throw new Exception("EkOperationStack GetOperation " + Convert.ToString(index) + " - invalid index of operation");
            }

            Result1 = this.FExpression[index];
            return Result1;
        }

        public void Dispose()
        {
            this.FExpression = null;
            this.Disposed_ = true;
        }
        public virtual void Destroy()
        {

            if (this.Disposed_)
            {
                return;
            }
            ((IDisposable)this).Dispose();

        }

        public void Push(EkOperand MOperand)
        {
            Array.Resize<EkOperand>(ref this.FExpression, FCount + 1);
            this.FExpression[FCount] = MOperand;
            this.FCount++;
        }
        public EkOperand Pop()
        {

            // On an empty stack FCount-1 is -1, so GetOperation throws before the count changes.
            EkOperand Result = GetOperation(FCount - 1);
            this.FCount--;
            Array.Resize<EkOperand>(ref this.FExpression, FCount + 1);
            return Result;

        }

        public EkOperand get_Operation(int index)
        {
            return GetOperation(index);
        }

        public void Free()
        {
            ((IDisposable)this).Dispose();
        }
    }

}
