/*
 * checks how the report engine writes formatted fields (numbers, dates, booleans, links, merged
 * RTF memos and pictures) and which errors bad format calls raise. Each test builds a template
 * with Rtf.Report, usually over the People table as A, runs it with Rtf.Run and compares the text
 * Rtf.Body cuts out. A field sits between two backslashes on each side, and each formatted value
 * comes out after \lang1033. With no scan, fields such as A.Qty and A.Price read Ann's row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using BraviTo;
using Xunit;

namespace EkRtf.Tests
{
    public class FormatTests
    {
        /// <summary>
        /// a report over People with numeric variables: big for most formats, neg for negative
        /// currency, zero for the clear-zero option and total for the assignment field;
        /// CurrencyString is set before the run.
        /// </summary>
        static LanteVel.EkRtf Numbers(string body)
        {
            LanteVel.EkRtf r = Rtf.Report(body, Rtf.People());
            r.CreateVar("big", 1234567.891);
            r.CreateVar("neg", -1234.5);
            r.CreateVar("zero", 0.0);
            r.CreateVar("total", 123456.78);
            r.CurrencyString = "$";
            return r;
        }

        /// <summary>
        /// one field per bar-separated slot, in the order of the expected strings; VAR(s) and the
        /// assignment s := total + 0 write nothing, so only the third s field shows 123456.78.
        /// </summary>
        const string NumberFields = "\\\\FEXP(big, 4:2)\\\\|\\\\FFIX(big)\\\\|\\\\FFIX(big, 10:2)\\\\|\\\\FNUM(big, 1)\\\\|\\\\FCUR(big)\\\\|"
            + "\\\\FCUR(neg, 10:1)\\\\|\\\\FFIXR(big, 10:2)\\\\|\\\\FFIXR(A.Qty, 10:0)\\\\|\\\\FNUMR(A.Price, 10:2)\\\\|\\\\FFIX(zero, 10:2)\\\\|"
            + "\\\\FFIX(A.Price * 2, 10:3)\\\\|\\\\VAR(s)\\\\\\\\s := total + 0\\\\\\\\s\\\\|\\\\VAL('2.5') + 1\\\\|\\\\2.5\\\\";

        [Fact]
        public void NumberFormats()
        {
            // default settings give point decimals and comma thousands, and negative currency in
            // brackets as ($1,234.5); FFIXR writes the decimals after '-' and ends a whole number
            // with '=', so Qty 2 gives 2= and Price 1.5 gives 1-50, and A.Price * 2 is 3, written
            // 3.000.
            Assert.Equal("\\lang1033 1.235E+06|\\lang1033 1234567.89|\\lang1033 1234567.89|\\lang1033 1,234,567.9|\\lang1033 $1,234,567.89|"
                + "\\lang1033 ($1,234.5)|\\lang1033 1234567-89|\\lang1033 2=|\\lang1033 1-50|\\lang1033 0.00|"
                + "\\lang1033 3.000|\\lang1033 123456.78|\\lang1033 3.5|\\lang1033 2.5", Rtf.Body(Rtf.Run(Numbers(NumberFields))));
        }

        [Fact]
        public void NumberSettingsChangeTheFormats()
        {
            LanteVel.EkRtf r = Numbers(NumberFields);
            // the same fields with every setting changed: the comma becomes the decimal point even
            // for plain constants (2,5), a space groups thousands, currency format 3 puts EUR
            // after the number and negative format 12 gives EUR -1 234,5; FFIXR now uses '_' and
            // '#', and with eoNumericFormatClearZero the zero field is empty.
            r.DecimalSeparator = ",";
            r.ThousandSeparator = " ";
            r.CurrencyString = "EUR";
            r.CurrencyFormat = 3;
            r.NegCurrFormat = 12;
            r.DecimalRSeparator = '_';
            r.DecimalRTerminator = '#';
            r.eoNumericFormatClearZero = true;
            Assert.Equal("\\lang1033 1,235E+06|\\lang1033 1234567,89|\\lang1033 1234567,89|\\lang1033 1 234 567,9|\\lang1033 1 234 567,89 EUR|"
                + "\\lang1033 EUR -1 234,5|\\lang1033 1234567_89|\\lang1033 2#|\\lang1033 1_50|\\lang1033 |"
                + "\\lang1033 3,000|\\lang1033 123456,78|\\lang1033 3,5|\\lang1033 2,5", Rtf.Body(Rtf.Run(r)));
            // the report runs again with the other settings kept; format 13 writes the sign after
            // the number and the currency last.
            r.NegCurrFormat = 13;
            Assert.Contains("|\\lang1033 1 234,5- EUR|", Rtf.Run(r));
        }

        [Fact]
        public void DateAndBooleanFormats()
        {
            // the date format may be a literal or a variable (fmt), for a field or a variable;
            // FBOOL writes TrueValue or FalseValue for a field, a constant or a comparison, and
            // A.Qty = 2 holds for Ann.
            LanteVel.EkRtf r = Rtf.Report("\\\\FDTM(A.Born, 'dd.MM.yyyy')\\\\|\\\\FDTM(d, fmt)\\\\|\\\\FDTM(A.Born, fmt)\\\\|"
                + "\\\\FBOOL(A.Active)\\\\|\\\\FBOOL(FALSE)\\\\|\\\\FBOOL(A.Qty = 2)\\\\", Rtf.People());
            r.CreateVar("fmt", "yyyy/MM");
            r.CreateVar("d", new DateTime(2024, 1, 31), true);
            r.TrueValue = "Yes";
            r.FalseValue = "No";
            Assert.Equal("\\lang1033 17.05.1990|\\lang1033 2024/01|\\lang1033 1990/05|\\lang1033 Yes|\\lang1033 No|\\lang1033 Yes",
                Rtf.Body(Rtf.Run(r)));
        }

        [Fact]
        public void LinkFormatWritesAHyperlinkField()
        {
            DataTable t = Rtf.People();
            t.Columns.Add("Url", typeof(string));
            t.Rows[0]["Url"] = "http://example.org/a";
            // made without data, so the People table, widened by the Url column, is added as A
            // afterwards.
            LanteVel.EkRtf r = Rtf.Report("\\\\FLNK(A.Url)\\\\|\\\\FLNK(x)\\\\");
            r.ReportData.Add(t, "A");
            // FLNK writes an RTF HYPERLINK field; for x the text after the bar is shown and its
            // braces are escaped as \{ and \}, while A.Url shows its address as the text.
            r.CreateVar("x", "http://example.org/b|The {B}");
            Assert.Equal("{\\field{\\*\\fldinst {\\lang1033 HYPERLINK \"http://example.org/a\" }}{\\fldrslt \\lang1033 http://example.org/a}}|"
                + "{\\field{\\*\\fldinst {\\lang1033 HYPERLINK \"http://example.org/b\" }}{\\fldrslt \\lang1033 The \\{B\\}}}",
                Rtf.Body(Rtf.Run(r)));
        }

        /// <summary>
        /// a memo with its own font, colour and style tables, a generator and an info group, and an
        /// unrecognised control word that the merged output leaves out.
        /// </summary>
        const string Memo = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss\\fcharset0 Arial;}{\\f1\\fmodern Courier New;}}"
            + "{\\colortbl;\\red255\\green0\\blue0;\\red0\\green128\\blue0;}{\\stylesheet{\\ql Normal;}{\\s1\\b\\f1 Memo Head;}}"
            + "{\\*\\generator Riched20;}{\\info{\\author x}}\\pard\\s1\\f1\\cf2 Hello\\tab\\par \\pard\\plain\\cf1\\b\\unknownword World\\par }";

        [Fact]
        public void RtfFormatMergesTheTextAndItsTables()
        {
            DataTable t = Rtf.People();
            t.Columns.Add("Memo", typeof(string));
            t.Rows[0]["Memo"] = Memo;
            // the memo is merged twice, once in running text between angle brackets from A.Memo
            // and once inside a table cell from the variable m.
            LanteVel.EkRtf r = Rtf.Report("<\\\\FRTF(A.Memo)\\\\>\\trowd \\cellx2000\\pard\\intbl \\\\FRTF(m)\\\\\\cell \\row \\pard ");
            r.ReportData.Add(t, "A");
            r.CreateVar("m", Memo);
            string o = Rtf.Run(r);
            // the memo's tables are joined to the report's: Arial matches f1 and Courier New is
            // added as f2, red matches colour 2 and green is added as 3, and both memo styles are
            // appended as s2 and s3 with their font renumbered.
            Assert.Contains("{\\fonttbl{\\f0\\froman\\fcharset0 Times New Roman;}{\\f1\\fswiss\\fcharset0 Arial;}{\\f2\\fmodern Courier New;}}"
                + "{\\colortbl;\\red0\\green0\\blue0;\\red255\\green0\\blue0;\\red0\\green128\\blue0;}"
                + "{\\stylesheet{\\ql \\li0\\ri0\\f0\\fs24 Normal;}{\\s1\\ql \\b\\f1\\fs32 \\sbasedon0 \\snext0 heading 1;}{\\s2\\ql Normal;}{\\s3\\b\\f2 Memo Head;}", o);
            // the body uses the new numbers (\s1\f1\cf2 becomes \s3\f2\cf3), the generator, the
            // info group and the unknown word are left out, the last \par is dropped, each merge
            // is wrapped in braces and inside the cell every \pard gets \intbl.
            Assert.Equal("<{\\pard\\s3\\f2\\cf3 Hello\\tab\\par \\pard\\plain\\f1\\cf2\\b\rWorld}>"
                + "\\trowd \\cellx2000\\pard\\intbl {\\pard\\intbl\\s3\\f2\\cf3 Hello\\tab\\par \\pard\\intbl\\plain\\f1\\cf2\\b\rWorld}\\cell \\row \\pard ",
                Rtf.Body(o));
            // merging the same memo twice adds its style only once.
            Assert.Equal(o.IndexOf("Memo Head;}"), o.LastIndexOf("Memo Head;}"));
            Assert.True(Rtf.Balanced(o));

            // with eoKeepFrtfPar the memo's closing \par is kept.
            r.eoKeepFrtfPar = true;
            Assert.Contains("\\plain\\f1\\cf2\\b\rWorld\\par }>", Rtf.Run(r));

            // a tab stop keeps its place, and a control symbol such as \<line break> is written on
            LanteVel.EkRtf m = Rtf.Report("<\\\\FRTF(m)\\\\>");
            // the memo's only colour, green at index 1, maps to the report's added colour 3.
            m.CreateVar("m", "{\\rtf1\\ansi{\\colortbl;\\red0\\green128\\blue0;}\\pard\\tx1\\cf1 Hello\\\nWorld\\par }");
            Assert.Equal("<{\\pard\\tx1\\cf3 Hello\\\nWorld}>", Rtf.Body(Rtf.Run(m)));
        }

        /// <summary>
        /// exposes GetImagePrefix, which builds the RTF picture header, so the test can call it
        /// with a chosen format index.
        /// </summary>
        class PictureReport : LanteVel.EkRtf
        {
            public PictureReport() : base(new Container()) { }

            public string Prefix(Image i, int FormatIndex)
            {
                // the fourth argument carries the format index that OnImageFormat later receives.
                EkFieldFormat f = new EkFieldFormat(5, 0, 0, FormatIndex, 0);
                return GetImagePrefix(i, 1, ref f);
            }
        }

        [Fact]
        public void PictureHeaderTakesScaleAndBorderFromOnImageFormat()
        {
            // the picture bytes are Windows GDI metafiles, which Mono does not have: the header is made while a report runs
            PictureReport r = new PictureReport();
            byte[] t = System.Text.Encoding.ASCII.GetBytes(Rtf.Head + "\\\\scan(A)\\\\\\par \\\\endscan\\\\}");
            r.SetTemplateBuffer(t, t.Length);
            r.ReportData.Add(Rtf.People().Rows[0], "A");
            int index = -1;
            // the handler records the index it is called with, doubles the width scale and asks
            // for a double border.
            r.OnImageFormat += e =>
            {
                index = e.FormatIndex;
                e.ImageFormat.ScaleX = 200;
                e.ImageFormat.SetBorderType(AldaTec.EkImageBorderType.brDouble, 1, 2);
            };
            string prefix = null;
            using (Bitmap b = new Bitmap(96, 48))
            {
                b.SetResolution(96, 96);
                r.OnScanRecord += s => prefix = r.Prefix(b, 3);
                Rtf.Run(r);
            }
            Assert.Equal(3, index);
            // a 96 by 48 pixel bitmap at 96 dpi is 1 by 0.5 inches: \picw2540 and \pich1270 in
            // hundredths of a millimetre, goals of 2880 by 1440 twips after ScaleX 200 doubles
            // both, and the border brDouble, 1, 2 gives \brdrdb\brdrw20\brdrcf2.
            Assert.Equal("{\\pict\\emfblip\\picw2540\\pich1270\\picwgoal2880\\pichgoal1440\\brdrdb\\brdrw20\\brdrcf2 ", prefix);

            // sizes in mm keep their fractions, and one follows the other
            AldaTec.EkImageFormat f = new AldaTec.EkImageFormat(100, 50, 26.5, 13.25);
            // the sizes keep a 2:1 ratio: setting SizeXmm to 53 makes SizeYmm 26.5, and setting
            // SizeYmm to 13.25 brings SizeXmm back to 26.5.
            Assert.Equal(26.5, f.SizeXmm);
            f.SizeXmm = 53;
            Assert.Equal(26.5, f.SizeYmm);
            f.SizeYmm = 13.25;
            Assert.Equal(26.5, f.SizeXmm);
        }

        [Fact]
        public void PictureFromAFileThatCannotBeLoaded()
        {
            // a picture path that cannot be loaded does not stop the report; a message starting
            // with # takes the picture's place.
            LanteVel.EkRtf r = Rtf.Report("\\\\FIMG(p)\\\\|");
            r.CreateVar("p", "/nonexistent/picture.png");
            Assert.Equal("#Can''t load file /nonexistent/picture.png|", Rtf.Body(Rtf.Run(r)));
        }

        [Fact]
        public void UnknownFormatStaysAFunctionCall()
        {
            // a name that is neither a format nor a known function leaves the whole field,
            // backslashes included, in the output.
            LanteVel.EkRtf r = Rtf.Report("\\\\FOO(A.Name)\\\\", Rtf.People());
            Assert.Equal("\\\\FOO(A.Name)\\\\", Rtf.Body(Rtf.Run(r)));
        }

        /// <summary>
        /// each template must stop the run with exactly this message: too many or too few
        /// arguments, an argument the format cannot read, a format nested in another expression, or
        /// an assignment, shown as SYS_LET, where a value belongs.
        /// </summary>
        [Theory]
        [InlineData("\\\\FFIX(A.Price, 1, 2)\\\\", "Illegal format function use: FFIX(A.Price, 1, 2) - number of arguments is more than maximum allowed")]
        [InlineData("\\\\FDTM(A.Born)\\\\", "Illegal format function use: FDTM(A.Born) - number of arguments is less than minimum required")]
        [InlineData("\\\\FFIX(A.Price, x)\\\\", "Illegal use of format function A.Price - cannot understand argument x")]
        [InlineData("\\\\UPPER(FFIX(A.Price))\\\\", "Illegal function use: expression A.Price has format function FFIX, which is not allowed within another expression")]
        [InlineData("\\\\VAR(x)\\\\\\\\FFIX(x := 1)\\\\", "Format function FFIX doesn't conform to it's expression: SYS_LET(1,x )")]
        public void FormatErrors(string body, string message)
        {
            Rtf.Fails(Rtf.Report(body, Rtf.People()), message);
        }
    }
}
