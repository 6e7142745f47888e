/*
 * Checks the engine apart from block commands: how fields, variables, constants, expressions and
 * built-in functions are written into the output, and how encoded characters pass through. It also
 * covers the errors a bad expression raises, what is kept of the template header, and the ways
 * output is delivered: file, stream, auto-open and trace. Most tests build a report with
 * Rtf.Report, run it with Rtf.Run and compare Rtf.Body of the result. Expected dates are built
 * with the current culture's own formatting.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using Xunit;

namespace EkRtf.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Takes the date part of DateTime.ToString by cutting at the first space, which assumes
        /// the culture writes the date before a space.
        /// </summary>
        static string Date(DateTime d)
        {
            string s = d.ToString();
            return s.Substring(0, s.IndexOf(' '));
        }

        [Fact]
        public void FieldsReadDataByAliasColumnNameAndNumber()
        {
            // Fields can use . or : after the alias, or a column number in parentheses, and a
            // boolean is written as TrueValue. A field name split across three RTF groups is still
            // found. The value goes into the first group, and the other groups keep their braces,
            // emptied. An unknown column leaves the field text as it was.
            LanteVel.EkRtf r = Rtf.Report("\\\\A.Name\\\\|\\\\A:Qty\\\\|\\\\A.(2)\\\\|\\\\People.Active\\\\|\\\\People.Born\\\\|"
                + "{\\b \\\\A.}{\\i Na}{me\\\\}|\\\\A.Nothing\\\\\\par ");
            DataTable t = Rtf.People();
            r.ReportData.Add(t, "People");
            r.TrueValue = "Yes";
            string o = Rtf.Run(r);
            Assert.Equal("\\lang1033 Ann|\\lang1033 2|\\lang1033 1.5|\\lang1033 Yes|\\lang1033 " + Date(new DateTime(1990, 5, 17))
                + "|{\\b \\lang1033 Ann}{\\i }{}|\\\\A.Nothing\\\\\\par ", Rtf.Body(o));
            Assert.True(Rtf.Balanced(o));
        }

        [Fact]
        public void FieldAtEofWritesNothing()
        {
            DataTable t = Rtf.People();
            t.Rows.Clear();
            // A field read at end of data becomes a single space.
            Assert.Equal("[ ]\\par ", Rtf.Body(Rtf.Run("[\\\\A.Name\\\\]\\par ", t)));
        }

        [Fact]
        public void VariablesOfEachKind()
        {
            LanteVel.EkRtf r = Rtf.Report("\\\\Title\\\\|\\\\Amount\\\\|\\\\Day\\\\|\\\\Stamp\\\\|\\\\Flag\\\\|\\\\Missing\\\\\\par ");
            // Braces in a string variable's value come out escaped as \{ and \}.
            r.CreateVar("Title", "Sales {2024}");
            r.CreateVar("Amount", 12.5);
            // The third argument picks the date format: true writes the short date, and false
            // writes the full date and time.
            r.CreateVar("Day", new DateTime(2024, 1, 31), true);
            r.CreateVar("Stamp", new DateTime(2024, 1, 31, 13, 5, 9), false);
            r.FalseValue = "No";
            r.CreateVar("Flag", false);
            // Variable names are compared without case, for both CreateVar and VarByName.
            Assert.Equal("Can't add report variable title - variable already exists",
                Assert.Throws<Exception>(() => r.CreateVar("title", "x")).Message);
            string o = Rtf.Run(r);
            Assert.Equal("\\lang1033 Sales \\{2024\\}|\\lang1033 12.5|\\lang1033 " + new DateTime(2024, 1, 31).ToShortDateString()
                + "|\\lang1033 " + new DateTime(2024, 1, 31, 13, 5, 9) + "|\\lang1033 No|\\\\Missing\\\\\\par ", Rtf.Body(o));
            Assert.Equal(new DateTime(2024, 1, 31, 13, 5, 9), r.VarByName("stamp").AsDateTime);

            // a variable without a report is local, and reads and writes its value as one
            AldaTec.EkReportVariable v = new AldaTec.EkReportVariable(null, "x", "2.5", BraviTo.EkDataType.ekdtNumber);
            // The number type parses the string "2.5" into 2.5.
            Assert.Equal(2.5, v.AsFloat);
            v.AsBoolean = true;
            Assert.Equal("True", v.AsString);
        }

        [Fact]
        public void ClearMissedFieldsRemovesUnknownNames()
        {
            LanteVel.EkRtf r = Rtf.Report("[\\\\Missing\\\\][{\\b \\\\A.Nothing\\\\}][\\\\NOFUNC(1)\\\\]\\par ", Rtf.People());
            // With this flag, unknown variables, unknown columns and unknown functions are
            // removed, leaving the brackets and the bold group empty.
            r.eoClearMissedFields = true;
            Assert.Equal("[][{\\b }][]\\par ", Rtf.Body(Rtf.Run(r)));
        }

        [Fact]
        public void ConstantsExpressionsAndFunctions()
        {
            // Worked results: 1 + 2 * 3 gives 7 but (1 + 2) * 3 gives 9. VAR, := and SET write
            // nothing, so x is 2 and n is 20. MID and POS count from 1, so MID('abcdef', 2, 3)
            // gives bcd and POS gives 3. COPY('abcdef', 4) runs to the end, giving def. STR pads
            // to width 8. ROUND(-2.5) gives -3. SMONTH pads to 01. A date plus 1 rolls Jan 31 to
            // Feb 1 and is written with the time. Values past 32-bit range, such as 3000000000.6,
            // still round and split correctly.
            LanteVel.EkRtf r = Rtf.Report("\\\\'t\\{x\\}'\\\\|\\\\12.5\\\\|\\\\TRUE\\\\|\\\\\\{2024-03-05\\}\\\\|\\\\1 + 2 * 3\\\\|\\\\(1 + 2) * 3\\\\|"
                + "\\\\7 % 3\\\\|\\\\'ab' + 'c'\\\\|\\\\!(1 > 2) && 2 >= 2\\\\|\\\\1 = 2 || 1 <> 2\\\\|\\\\-(2)\\\\|"
                + "\\\\VAR(x, n)\\\\\\\\x := 2\\\\\\\\SET(n, x * 10)\\\\\\\\x\\\\/\\\\n\\\\|\\\\IIF(x > 1, 'big', 'small')\\\\|"
                + "\\\\TRIM('  a ')\\\\|\\\\MID('abcdef', 2, 3)\\\\|\\\\COPY('abcdef', 4)\\\\|\\\\UPPER('a')\\\\\\\\LOWER('B')\\\\|"
                + "\\\\STR(3.14159, 8, 2)\\\\|\\\\VAL('2.5') * 2\\\\|\\\\POS('cd', 'abcdef')\\\\|\\\\INT(7.9)\\\\|\\\\FRAC(7.25)\\\\|"
                + "\\\\ROUND(2.567, 2)\\\\|\\\\ROUND(-2.5)\\\\|\\\\POWER(2, 10)\\\\|\\\\INTPOWER(2, -1)\\\\|"
                + "\\\\YEAR(\\{2024-01-31\\})\\\\\\\\SMONTH(\\{2024-01-31\\})\\\\\\\\DAY(\\{2024-01-31\\})\\\\|\\\\DTOS(STOD('20240229'))\\\\|"
                + "\\\\\\{2024-01-31\\} + 1\\\\|\\\\FORMATFLOAT('0.000', 2)\\\\|"
                + "\\\\FORMATFLOAT('0,', 1234)\\\\|\\\\FORMATFLOAT('0.0%', 12.5)\\\\|\\\\ROUND(123456789.126, 2)\\\\|\\\\ROUND(3000000000.6)\\\\|"
                + "\\\\INT(3000000000.5)\\\\|\\\\FRAC(3000000000.25)\\\\\\par ");
            Assert.Equal("\\lang1033 t\\{x\\}|\\lang1033 12.5|\\lang1033 True|\\lang1033 " + new DateTime(2024, 3, 5).ToShortDateString()
                + "|\\lang1033 7|\\lang1033 9|\\lang1033 1|\\lang1033 abc|\\lang1033 True|\\lang1033 True|\\lang1033 -2|"
                + "\\lang1033 2/\\lang1033 20|\\lang1033 big|\\lang1033 a|\\lang1033 bcd|\\lang1033 def|\\lang1033 A\\lang1033 b|"
                + "\\lang1033     3.14|\\lang1033 5|\\lang1033 3|\\lang1033 7|\\lang1033 0.25|\\lang1033 2.57|\\lang1033 -3|"
                + "\\lang1033 1024|\\lang1033 0.5|\\lang1033 2024\\lang1033 01\\lang1033 31|\\lang1033 20240229|"
                + "\\lang1033 " + new DateTime(2024, 2, 1).ToString() + "|\\lang1033 2.000|"
                + "\\lang1033 1,234|\\lang1033 12.5%|\\lang1033 123456789.13|\\lang1033 3000000001|\\lang1033 3000000000|\\lang1033 0.25\\par ",
                Rtf.Body(Rtf.Run(r)));
        }

        [Fact]
        public void EncodedCharactersInFieldsAndValues()
        {
            LanteVel.EkRtf r = Rtf.Report("\\\\'caf\\'e9 \\u1087?\\u1088\\'3f'\\\\|{\\uc0 \\\\'\\u1087\\u1088'\\\\}|\\\\Name\\\\|"
                + "\\\\UPPER(\\ldblquote x\\rdblquote )\\\\");
            r.CreateVar("Name", "Zo\u00eb\r\n\u043f\\");
            r.UnicodeByDefault = true;
            Assert.Equal("\\lang1033 caf\\u233? \\u1087?\\u1088?|{\\uc0 \\lang1033 \\u1087?\\u1088?}|\\lang1033 Zo\\u235?\\par \\u1087?\\\\|\\lang1033 X",
                Rtf.Body(Rtf.Run(r)));
        }

        /// <summary>
        /// Each message names the failing operation or function and repeats the whole expression.
        /// </summary>
        [Theory]
        [InlineData("\\\\1 +\\\\", "Unexpected end of expression: 1 +")]
        [InlineData("\\\\(1 + 2\\\\", "Cannot process an expression: (1 + 2 \")\" expected")]
        [InlineData("\\\\1 + 'a'\\\\", "Operator/operand type mismatch. Operation \"+\", expression 1 + 'a'")]
        [InlineData("\\\\1 / 0\\\\", "Division by zero. Operation \"/\", expression 1 / 0")]
        [InlineData("\\\\UPPER(1)\\\\", "Operand of string type expected. Function \"UPPER\", expression UPPER(1)")]
        [InlineData("\\\\MID('a')\\\\", "Illegal function use: MID('a') - number of arguments is less than minimum required")]
        [InlineData("\\\\x := 1\\\\", "Illegal function use: x := 1 - report variable x not found")]
        [InlineData("\\\\1 := 2\\\\", "Illegal expression: 1 := 2 - variable identifier expected as a left argument of operation \":=\"")]
        [InlineData("\\\\SUM(A.Nothing, t)\\\\", "Illegal function use: SUM(A.Nothing, t) - dataset field Nothing not found")]
        public void WrongExpressionEndsTheReport(string body, string message)
        {
            Rtf.Fails(Rtf.Report(body, Rtf.People()), message);
        }

        [Fact]
        public void TemplateTablesComeThroughWithoutTheInfoGroup()
        {
            string o = Rtf.Run("x\\par ");
            // Run keeps the template header byte for byte except the info group, which is dropped
            // entirely.
            Assert.StartsWith(Rtf.Head.Replace("{\\info{\\title Report}{\\author Someone}}", ""), o);
            Assert.DoesNotContain("\\info", o);
        }

        [Fact]
        public void NonRtfTemplateIsRefused()
        {
            LanteVel.EkRtf r = new LanteVel.EkRtf(new Container());
            byte[] t = Encoding.ASCII.GetBytes("plain text");
            // A buffer that does not start as RTF is only refused when the report runs, with a
            // plain Exception.
            r.SetTemplateBuffer(t, t.Length);
            Assert.Equal("Template is not RTF file.", Assert.Throws<Exception>(() => Rtf.Run(r)).Message);
        }

        [Fact]
        public void OutputGoesToFileStreamsAndTrace()
        {
            // A unique temp folder keeps parallel runs apart, and the finally block deletes it
            // with all its contents.
            string dir = Path.Combine(Path.GetTempPath(), "ekrtf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string template = Path.Combine(dir, "t.rtf");
                File.WriteAllText(template, Rtf.Head + "\\\\A.Name\\\\\\par }");
                LanteVel.EkRtf r = new LanteVel.EkRtf(new Container());
                r.InFile = template;
                r.OutFile = Path.Combine(dir, "out.rtf");
                r.ReportData.Add(Rtf.People(), "A");
                int finished = 0;
                r.OnFinished += delegate { finished++; };
                r.StartRTInfo(Path.Combine(dir, "trace.txt"));
                r.Execute();
                Assert.True(r.ExecuteSuccessful);
                Assert.Equal("No errors.", r.LastErrMsg);
                string file = File.ReadAllText(r.OutFile);
                Assert.EndsWith("\\lang1033 Ann\\par }", file);
                Assert.Contains("--------- Run Report ---------", File.ReadAllText(Path.Combine(dir, "trace.txt")));

                MemoryStream ms = new MemoryStream();
                r.ExecuteStream(ms);
                // ExecuteStream produces exactly the bytes Execute wrote to OutFile.
                Assert.Equal(file, Encoding.ASCII.GetString(ms.ToArray()));
                using (FileStream fs = new FileStream(Path.Combine(dir, "stream.rtf"), FileMode.Create))
                    r.ExecuteStream(fs);
                Assert.Equal(file, File.ReadAllText(Path.Combine(dir, "stream.rtf")));
                // OnFinished fired once for each of the three successful runs: one file and two
                // streams.
                Assert.Equal(3, finished);

                File.Delete(r.OutFile);
                // ExecuteOpen still regenerates OutFile with the same content, then throws when
                // the results cannot be opened. It sets ExecuteSuccessful to false and does not
                // raise OnFinished, so the count stays at 3.
                Exception e = Assert.Throws<Exception>(() => r.ExecuteOpen());
                Assert.StartsWith("Failed to open report results", e.Message);
                Assert.False(r.ExecuteSuccessful);
                Assert.Equal(file, File.ReadAllText(r.OutFile));
                Assert.Equal(3, finished);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ReportFromDataReader()
        {
            LanteVel.EkRtf r = Rtf.Report("\\\\scan(A)\\\\\\par \\\\A.Name\\\\ \\\\A.Qty\\\\\\par \\\\endscan\\\\\\par ");
            IDataReader reader = Rtf.People().CreateDataReader();
            // The reader is advanced once before it is added, so the scan starts at Ann and moves
            // forward through Bob.
            reader.Read();
            r.ReportData.Add(reader, "A");
            Assert.Equal("\\lang1033 Ann \\lang1033 2\\par \\lang1033 Bob \\lang1033 3\\par ", Rtf.Body(Rtf.Run(r)));
        }
    }
}
