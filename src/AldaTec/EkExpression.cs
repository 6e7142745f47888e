/*
 * Holds an expression as an ordered array of EkOperand entries that grows by one slot on each Add.
 * Both Add overloads enforce that an entry requiring a boolean argument must also allow one, and
 * get_Operand reads entries by zero-based index with a range check. Dispose and Free drop the
 * array, while Destroy does so only once, guarded by Disposed_.
 */
namespace AldaTec
{
    using System;
    using System.ComponentModel;

    public class EkExpression : IDisposable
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

        public EkExpression()
       : base()
        {
                this.FCount = 0;
                this.Disposed_ = false;
        }
        internal EkOperand GetOperand(int index)
        {
            EkOperand Result1;
            // Valid indexes run from 0 to Count-1; anything else throws, including every index on
            // an empty expression.
            if (index < 0 || !(index < FCount))
            {
                
                throw new Exception("EkExpression GetOperand " + Convert.ToString(index) + " - invalid index of operand");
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

        public void Add(String MText, bool MIsOperand, int MArgsNeed, bool MReqBoolArg, bool MAllowBoolArg, bool MRetBoolRes, int MPriority, int MFldnum)
        {
                // The array is resized before the check, so a rejected entry leaves a spare slot;
                // FCount stays the same and the next Add resizes to that same length and fills it.
                Array.Resize<EkOperand>(ref this.FExpression, FCount + 1);
                
                // Rejects ReqBoolArg true with AllowBoolArg false; the other three combinations
                // pass.
                if (!(MReqBoolArg == false || MAllowBoolArg == true))
                {
                    throw new Exception("EkExpression Add  - cannot set AllowBoolArg to false when ReqBoolArg is true");
                }
               
                // EkOperand is a struct, so every field is assigned before the copy is stored.
                EkOperand fI;
               
                fI.Text = MText;
                fI.IsOperand = MIsOperand;
                fI.ArgsNeed = MArgsNeed;
                fI.ReqBoolArg = MReqBoolArg;
                fI.AllowBoolArg = MAllowBoolArg;
                fI.RetBoolRes = MRetBoolRes;
                fI.Priority = MPriority;
                fI.Fldnum = MFldnum;

                this.FExpression[FCount] = fI;

                this.FCount++;
        }

        public void Add(EkOperand MOperand)
        {
                Array.Resize<EkOperand>(ref this.FExpression, FCount + 1);
                
                if (!(MOperand.ReqBoolArg == false || MOperand.AllowBoolArg == true))
                {
                    throw new Exception("EkExpression Add  - cannot set AllowBoolArg to false when ReqBoolArg is true");
                }
                
                this.FExpression[FCount] = MOperand;
                this.FCount++;
        }

        public EkOperand get_Operand(int index)
        {
            return GetOperand(index);
        }

        public void Free()
        {
            ((IDisposable)this).Dispose();
        }
    }

}
