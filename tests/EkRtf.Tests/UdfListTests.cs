/*
 * checks the list of user defined functions: how names are looked up, how argument limits stay
 * ordered, and which names and changes the collection refuses.
 */
using System;
using BeldeDex;
using Xunit;

namespace EkRtf.Tests
{
    public class UdfListTests
    {
        [Fact]
        public void FunctionsAreFoundWhateverTheirCase()
        {
            EkUDFList list = new EkUDFList();
            list.Functions.Add(new EkUDF { FunctionName = "Twice", ArgMinCount = 1, ArgMaxCount = 2 });
            list.Functions.Add(new EkUDF { FunctionName = "My_Func2" });
            Assert.Equal(2, list.Count);
            // lookup ignores case and surrounding spaces and returns the index, or -1 when no name
            // matches; an added function points back to its collection.
            Assert.Equal(0, list.FindFunction(" TWICE "));
            Assert.Equal(1, list.FindFunction("my_func2"));
            Assert.Equal(-1, list.FindFunction("other"));
            Assert.Same(list.Functions, list.Functions[0].OwnerCollection);
        }

        [Fact]
        public void ArgumentCountsStayOrdered()
        {
            EkUDF f = new EkUDF { ArgMaxCount = 3 };
            // raising the minimum to 5 above the maximum of 3 raises the maximum to 5, and
            // lowering the maximum to 2 lowers the minimum to 2.
            f.ArgMinCount = 5;
            Assert.Equal(5, f.ArgMaxCount);
            f.ArgMaxCount = 2;
            Assert.Equal(2, f.ArgMinCount);
        }

        [Fact]
        public void DuplicateAndIllegalNamesAreRefused()
        {
            EkUDFList list = new EkUDFList();
            list.Functions.Add(new EkUDF { FunctionName = "Twice" });
            Assert.Equal("User defined function with name twice already exists",
                Assert.Throws<Exception>(() => list.Functions.Add(new EkUDF { FunctionName = "twice" })).Message);
            EkUDF other = new EkUDF { FunctionName = "Other" };
            list.Functions.Add(other);
            // taking another function's name in any case is refused, as are names starting with a
            // digit or holding '-', and the old name stays; changing the case of its own name is
            // allowed.
            Assert.Throws<Exception>(() => other.FunctionName = "TWICE");
            Assert.Equal("Illegal function name 2abc", Assert.Throws<Exception>(() => other.FunctionName = "2abc").Message);
            Assert.Throws<Exception>(() => other.FunctionName = "a-b");
            Assert.Equal("Other", other.FunctionName);
            other.FunctionName = "OTHER";
            Assert.Equal("OTHER", other.FunctionName);
            // replacing through the indexer runs the same duplicate check, and the replaced
            // function loses its owner.
            Assert.Throws<Exception>(() => list.Functions[1] = new EkUDF { FunctionName = "twice" });
            list.Functions[1] = new EkUDF { FunctionName = "Third" };
            Assert.Null(other.OwnerCollection);
            Assert.Throws<Exception>(() => list.Functions.Insert(0, null));
        }
    }
}
