/*
 * Runs small RTF bodies through the report engine to check its block commands: scan loops with
 * their entry, footer and options, if/elsif/else, the scan events, and the errors raised by badly
 * formed blocks. Every test but the events and error cases goes through Run. Run binds the given
 * table as alias A and a fixed three-row table as alias B, runs the report, asserts that the
 * output's braces still balance, and returns only the body for an exact string comparison. Error
 * cases pass the body to Rtf.Fails together with the message it should end with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LanteVel;
using Xunit;

namespace EkRtf.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Table B has three rows whose N values 1, 0 and 5 sum to 6, with one zero among them.
        /// NestedScansAndTotals expects CTN over N to give 2 and CTS over Thing to give 3 for these
        /// rows.
        /// </summary>
        static DataTable Things()
        {
            DataTable d = new DataTable();
            d.Columns.Add("Thing", typeof(string));
            d.Columns.Add("N", typeof(int));
            d.Rows.Add("pen", 1);
            d.Rows.Add("cup", 0);
            d.Rows.Add("hat", 5);
            return d;
        }

        /// <summary>
        /// A gets the caller's table and B always gets a fresh Things table, so scan(B) sees the
        /// same three rows in every test. The Balanced check runs before Body trims the output, so
        /// a command that leaves a group open fails even when the body text would have matched.
        /// </summary>
        static string Run(string body, DataTable a)
        {
            LanteVel.EkRtf r = Rtf.Report(body);
            r.ReportData.Add(a, "A");
            r.ReportData.Add(Things(), "B");
            string o = Rtf.Run(r);
            Assert.True(Rtf.Balanced(o));
            return Rtf.Body(o);
        }

        [Fact]
        public void ScanRepeatsItsBodyPerRecordWithEntryAndFooterOnce()
        {
            // Text between scan and scanentry (H) and between scanfooter and endscan (F) is
            // written once, and text between scanentry and scanfooter is written per record. Each
            // command vanishes along with the \par right after it, even when a closing brace sits
            // between them, as in {\b \\scan(A)\\}\par.
            const string t = "{\\b \\\\scan(A)\\\\}\\par H\\par \\\\scanentry\\\\\\par R {\\i \\\\A.Name\\\\}\\par "
                + "\\\\scanfooter\\\\\\par F\\par \\\\endscan\\\\\\par E";
            Assert.Equal("{\\b }H\\par R {\\i \\lang1033 Ann}\\par R {\\i \\lang1033 Bob}\\par F\\par E", Run(t, Rtf.People()));
            DataTable empty = Rtf.People();
            empty.Rows.Clear();
            // With no rows the record part is still written once, and the field at end of data
            // becomes a single space inside the italic group.
            Assert.Equal("{\\b }H\\par R {\\i  }\\par F\\par E", Run(t, empty));
        }

        [Fact]
        public void ScanOptionsPageAndNoEof()
        {
            // With the page option, \page goes before every record after the first, not after the
            // last one.
            Assert.Equal("R \\lang1033 Ann\\par \\page R \\lang1033 Bob\\par E",
                Run("\\\\scan(A), page\\\\\\par R \\\\A.Name\\\\\\par \\\\endscan\\\\\\par E", Rtf.People()));
            DataTable empty = Rtf.People();
            empty.Rows.Clear();
            // With noeof and an empty table, the whole block is dropped, H and F included, so only
            // E is left. Compare the second case of the first test, which writes H, R and F.
            Assert.Equal("E", Run("\\\\scan(A), noeof\\\\\\par H\\par \\\\scanentry\\\\\\par R\\par \\\\scanfooter\\\\\\par F\\par "
                + "\\\\endscan\\\\\\par E", empty));
        }

        [Fact]
        public void ScanWhileRepeatsWhileItsExpressionHolds()
        {
            // scan() with no alias loops only on its while expression. i := 0 runs before the
            // test, and the body writes i and then increments it, so 0, 1 and 2 are written. At 3
            // the test fails and the footer is written once.
            Assert.Equal("I=\\lang1033 0\\par I=\\lang1033 1\\par I=\\lang1033 2\\par F\\par E",
                Run("\\\\VAR(i)\\\\\\\\i := 0\\\\\\\\scan(), while(i < 3)\\\\\\par I=\\\\i\\\\\\\\i := i + 1\\\\\\par "
                + "\\\\scanfooter\\\\\\par F\\par \\\\endscan\\\\\\par E", Rtf.People()));
            // With an alias, the loop stops at the first record that fails the test: Ann (Qty 2)
            // passes and Bob (Qty 3) ends the scan.
            Assert.Equal("\\lang1033 Ann\\par E",
                Run("\\\\scan(A), while(A.Qty < 3)\\\\\\par \\\\A.Name\\\\\\par \\\\endscan\\\\\\par E", Rtf.People()));
        }

        [Fact]
        public void NestedScansAndTotals()
        {
            // SUM, CTN and CTS write nothing where they stand. s, c and k show 6, 2 and 3 again
            // for Bob, so they restart with each pass of the inner scan. all, marked NORESET, goes
            // 6 then 12 and still reads 12 after the outer endscan.
            Assert.Equal("\\lang1033 Ann:\\par \\lang1033 pen\\par \\lang1033 cup\\par \\lang1033 hat\\par \\lang1033 6 \\lang1033 2 \\lang1033 3 \\lang1033 6\\par "
                + "\\lang1033 Bob:\\par \\lang1033 pen\\par \\lang1033 cup\\par \\lang1033 hat\\par \\lang1033 6 \\lang1033 2 \\lang1033 3 \\lang1033 12\\par "
                + "\\lang1033 12",
                Run("\\\\scan(A)\\\\\\par \\\\A.Name\\\\:\\par \\\\scan(B)\\\\\\par \\\\B.Thing\\\\\\\\SUM(B.N, s)\\\\\\\\CTN(B.N, c)\\\\"
                + "\\\\CTS(B.Thing, k)\\\\\\\\SUM(B.N, all, NORESET)\\\\\\par \\\\endscan\\\\\\par \\\\s\\\\ \\\\c\\\\ \\\\k\\\\ \\\\all\\\\\\par "
                + "\\\\endscan\\\\\\par \\\\all\\\\", Rtf.People()));
            // As a scan option, SUM is already applied when the record's line is written: Ann
            // shows 2, Bob shows 2 + 3 = 5, and t keeps 5 after endscan.
            Assert.Equal("\\lang1033 Ann \\lang1033 2\\par \\lang1033 Bob \\lang1033 5\\par \\lang1033 5",
                Run("\\\\scan(A), SUM(A.Qty, t)\\\\\\par \\\\A.Name\\\\ \\\\t\\\\\\par \\\\endscan\\\\\\par \\\\t\\\\", Rtf.People()));
        }

        [Fact]
        public void IfElsifElse()
        {
            const string t = "\\\\if(A.Qty > 2)\\\\\\par big\\par \\\\elsif(A.Qty = 2)\\\\\\par two\\par \\\\else\\\\\\par small\\par \\\\endif\\\\\\par ";
            // Ann (Qty 2) takes the elsif branch and Bob (Qty 3) takes the if branch.
            Assert.Equal("two\\par big\\par E", Run("\\\\scan(A)\\\\\\par " + t + "\\\\endscan\\\\\\par E", Rtf.People()));
            Assert.Equal("c\\par E", Run("\\\\if(1 > 2)\\\\\\par a\\par \\\\elsif(1 > 3)\\\\\\par b\\par \\\\else\\\\\\par c\\par \\\\endif\\\\\\par E", Rtf.People()));
            // A false if drops everything up to its endif, nested groups included. With no \par
            // after the commands, the surrounding text simply joins into "ab".
            Assert.Equal("ab", Run("a\\\\if(1 > 2)\\\\{{\\b big}}\\\\endif\\\\b", Rtf.People()));
            // The inner endif closes the inner if, so the false inner block removes only x while
            // the true outer block keeps a.
            Assert.Equal("a\\par E", Run("\\\\if(1 < 2)\\\\\\par a\\par \\\\if(2 < 1)\\\\\\par x\\par \\\\endif\\\\\\par \\\\endif\\\\\\par E", Rtf.People()));
        }

        [Fact]
        public void ScanEventsGetTheirScanInfo()
        {
            // After RemoveAt(1), A holds one row and B is empty. The expected sequence shows the
            // scan number and nesting level, one record event for A's only row at position 0, and
            // no record event for the empty B. B's eof event still fires under noeof, and it comes
            // before A's eof.
            LanteVel.EkRtf r = Rtf.Report("\\\\scan(A)\\\\\\par \\\\scan(B), noeof\\\\\\par \\\\endscan\\\\\\par \\\\endscan\\\\\\par ");
            DataTable a = Rtf.People();
            a.Rows.RemoveAt(1);
            r.ReportData.Add(a, "A");
            DataTable b = Things();
            b.Rows.Clear();
            r.ReportData.Add(b, "B");
            List<string> seen = new List<string>();
            r.OnScanBefore += s => seen.Add("before " + s.Number + " " + s.ScanLevel + " " + s.Data.Alias);
            r.OnScanRecord += s => seen.Add("record " + s.Number + " " + s.Data.Position);
            r.OnScanEof += s => seen.Add("eof " + s.Number + " " + s.Data.Alias);
            Rtf.Run(r);
            Assert.Equal(new[] { "before 1 1 A", "record 1 0", "before 2 2 B", "eof 2 B", "eof 1 A" }, seen);
        }

        /// <summary>
        /// Each body breaks one rule: a closing or middle command with no opener, a repeated or
        /// misplaced scanentry or scanfooter, a block left open at the end of the document, an
        /// endscan inside an if, an unknown alias, a non-boolean while, an unparsed scan option, or
        /// a total whose second argument is not a variable.
        /// </summary>
        [Theory]
        [InlineData("\\\\endscan\\\\", "Error: Endscan must be after scan: endscan")]
        [InlineData("\\\\else\\\\", "Error: \"else\" must be after \"if\": else")]
        [InlineData("\\\\endif\\\\", "Error: \"endif\" must be after \"if\": endif")]
        [InlineData("\\\\scanentry\\\\", "Error: Scanentry must be after scan: scanentry")]
        [InlineData("\\\\scan(A)\\\\\\\\scanentry\\\\\\\\scanentry\\\\", "Error: Scanentry already exists for scan block: scanentry")]
        [InlineData("\\\\scan(A)\\\\\\\\scanfooter\\\\\\\\scanentry\\\\", "Error: Scanentry not allowed after scanfooter: scanentry")]
        [InlineData("\\\\scan(A)\\\\\\\\scanfooter\\\\\\\\scanfooter\\\\", "Error: Scanfooter already exists for scan block: scanfooter")]
        [InlineData("\\\\scan(A)\\\\ x", "Nesting error - endscan expected, but end of document found")]
        [InlineData("\\\\if(TRUE)\\\\ x", "Endif expected, but end of document found")]
        [InlineData("\\\\if(TRUE)\\\\\\\\endscan\\\\", "Error: Endscan is not expected: endscan")]
        [InlineData("\\\\scan(Z)\\\\", "Scan Alias not found: Z")]
        [InlineData("\\\\scan(A), while(A.Name)\\\\\\\\endscan\\\\", "Operator/operand type mismatch. Expression while(A.Name)")]
        [InlineData("\\\\scan(A), page, 5\\\\", "Cannot process expression  5 in scan command scan(A), page, 5")]
        [InlineData("\\\\scan(A), SUM(A.Qty, 5)\\\\\\\\endscan\\\\", "Illegal function use: SUM(A.Qty, 5) - SUM CTN CTS functions may be used only with second argument as a variable")]
        public void CommandErrorsEndTheReport(string body, string message)
        {
            Rtf.Fails(Rtf.Report(body, Rtf.People()), message);
        }
    }
}
