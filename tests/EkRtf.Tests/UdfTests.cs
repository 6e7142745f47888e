/*
 * runs reports that call two user defined functions: Tens adds its arguments and multiplies by
 * ten, and Bold writes an RTF bold group around a field's text into its result stream. Both are
 * registered through UDFList before the run, and calls match whatever the case of the name.
 */
using System;
using System.IO;
using System.Text;
using AldaTec;
using BeldeDex;
using BraviTo;
using Xunit;

namespace EkRtf.Tests
{
    public class UdfTests
    {
        static LanteVel.EkRtf Report(string body)
        {
            LanteVel.EkRtf r = Rtf.Report(body, Rtf.People());
            r.CreateVar("k", 2.5);
            EkUDFList list = new EkUDFList();
            EkUDF sum = new EkUDF { FunctionName = "Tens", ArgMinCount = 1, ArgMaxCount = 2 };
            // the sender is the report itself; fields arrive as EkDataField and are read through
            // Value, while variables and constants are read through AsFloat.
            sum.OnCalculate += (s, e) =>
            {
                Assert.Same(r, s);
                double v = 0;
                for (int i = 0; i < e.ArgCount; i++)
                    v += (e.Args[i] is EkDataField) ? Convert.ToDouble(((EkDataField)e.Args[i]).Value) : ((EkReportVariable)e.Args[i]).AsFloat;
                ((EkReportVariable)e.UDFResult).AsFloat = v * 10;
            };
            list.Functions.Add(sum);
            EkUDF bold = new EkUDF { FunctionName = "Bold", ArgMinCount = 1, ArgMaxCount = 1, ResultType = EkUDFResultType.udfrMemoryStream };
            bold.OnCalculate += (s, e) =>
            {
                byte[] b = Encoding.ASCII.GetBytes("{\\b " + ((EkDataField)e.Args[0]).Value + "}");
                ((MemoryStream)e.UDFResult).Write(b, 0, b.Length);
            };
            list.Functions.Add(bold);
            r.UDFList = list;
            return r;
        }

        [Fact]
        public void UserFunctionsTakeFieldsVariablesAndConstants()
        {
            // for Ann, TENS(A.Qty, 2) = (2 + 2) * 10 = 40, tens(k) = 25, Tens(A.Qty) + 1 = 21 and
            // TENS(k, A.Price) = (2.5 + 1.5) * 10 = 40.00; Bob's row gives 50, 25, 31 and 47.50.
            Assert.Equal("\\lang1033 40|\\lang1033 25|\\lang1033 21|\\lang1033 40.00|{\\b Ann}\\par "
                + "\\lang1033 50|\\lang1033 25|\\lang1033 31|\\lang1033 47.50|{\\b Bob}\\par ",
                Rtf.Body(Rtf.Run(Report("\\\\scan(A)\\\\\\par \\\\TENS(A.Qty, 2)\\\\|\\\\tens(k)\\\\|\\\\Tens(A.Qty) + 1\\\\|"
                    + "\\\\FFIX(TENS(k, A.Price), 10:2)\\\\|\\\\Bold(A.Name)\\\\\\par \\\\endscan\\\\\\par "))));
        }

        [Theory]
        [InlineData("\\\\TENS()\\\\", "Illegal function use: TENS() - number of arguments is less than minimum required")]
        [InlineData("\\\\TENS(1, 2, 3)\\\\", "Illegal function use: TENS(1, 2, 3) - number of arguments is more than maximum allowed")]
        [InlineData("\\\\TENS(nothere)\\\\", "Illegal function use: TENS(nothere) - report variable nothere not found")]
        public void UserFunctionErrors(string body, string message)
        {
            Rtf.Fails(Report(body), message);
        }

        [Fact]
        public void ListCannotChangeWhileTheReportRuns()
        {
            LanteVel.EkRtf r = Report("\\\\scan(A)\\\\\\par \\\\endscan\\\\");
            Exception e = null;
            // the exception is caught inside the handler, so the run itself finishes.
            r.OnScanRecord += s => e = Record.Exception(() => r.UDFList = null);
            Rtf.Run(r);
            Assert.Equal("Can't set UDFList while executing report", e.Message);
        }
    }
}
