/*
 * checks the engine's small containers at their limits: expression operands, the operation stack,
 * the command array list and the integer stack.
 */
using System;
using AldaTec;
using Xunit;

namespace EkRtf.Tests
{
    public class StackTests
    {
        [Fact]
        public void ExpressionRefusesBadIndexAndBoolRules()
        {
            EkExpression e = new EkExpression();
            e.Add("x", true, 0, false, false, false, 0, 0);
            // only index 0 exists after one Add, so 1 and -1 both throw.
            Assert.Equal("x", e.get_Operand(0).Text);
            Assert.Equal("EkExpression GetOperand 1 - invalid index of operand",
                Assert.Throws<Exception>(() => e.get_Operand(1)).Message);
            Assert.Throws<Exception>(() => e.get_Operand(-1));
            Assert.Throws<Exception>(() => e.Add("&&", false, 2, true, false, true, 3, 0));
        }

        [Fact]
        public void OperationStackPopsInOrderAndRefusesEmpty()
        {
            EkOperationStack s = new EkOperationStack();
            s.Push(new EkOperand("a", true, 0, false, false, false, 0, 0));
            s.Push(new EkOperand("b", true, 0, false, false, false, 0, 0));
            // pops come back last in, first out; popping an empty stack reports index -1 in its
            // message.
            Assert.Equal("b", s.Pop().Text);
            Assert.Equal("a", s.Pop().Text);
            Assert.Equal("EkOperationStack GetOperation -1 - invalid index of operation",
                Assert.Throws<Exception>(() => s.Pop()).Message);
        }

        [Fact]
        public void CommandArrayOverwritesAndRefusesWritePastEnd()
        {
            EkCmArrayList a = new EkCmArrayList();
            a.Write(1);
            a.Write(2);
            // moving Position back makes Write overwrite, so 7 replaces 1 and 2 stays; a Position
            // past the two items makes Write throw.
            a.Position = 0;
            a.Write(7);
            a.Position = 0;
            Assert.Equal(7, a.Read());
            Assert.Equal(2, a.Read());
            a.Position = 5;
            Assert.Equal("EkCmArrayList - position index is more than items count",
                Assert.Throws<Exception>(() => a.Write(3)).Message);
        }

        [Fact]
        public void IntStackPopsZeroWhenEmpty()
        {
            EkIntStack s = new EkIntStack();
            s.Push(4);
            Assert.Equal(4, s.Pop());
            // an empty int stack gives 0 instead of throwing.
            Assert.Equal(0, s.Pop());
        }
    }
}
