/*
 * helpers shared by the tests: Report wraps a body in Head and a closing brace and loads it as an
 * ASCII template, Run executes into memory and returns the output as ASCII text, Body cuts that
 * output back to the body, and Fails checks a run that must throw.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using LanteVel;
using Xunit;

namespace EkRtf.Tests
{
    // runs a report from a template written as Word writes it
    static class Rtf
    {
        /// <summary>
        /// ends with \pard\plain and a space, which Body searches for; these Times New Roman and
        /// Arial fonts, black and red colours are the tables merged memos are fitted into.
        /// </summary>
        public const string Head = "{\\rtf1\\ansi\\ansicpg1252\\deff0{\\fonttbl{\\f0\\froman\\fcharset0 Times New Roman;}{\\f1\\fswiss\\fcharset0 Arial;}}"
            + "{\\colortbl;\\red0\\green0\\blue0;\\red255\\green0\\blue0;}"
            + "{\\stylesheet{\\ql \\li0\\ri0\\f0\\fs24 Normal;}{\\s1\\ql \\b\\f1\\fs32 \\sbasedon0 \\snext0 heading 1;}}"
            + "{\\info{\\title Report}{\\author Someone}}\\pard\\plain ";

        public static LanteVel.EkRtf Report(string body)
        {
            LanteVel.EkRtf r = new LanteVel.EkRtf(new Container());
            byte[] t = Encoding.ASCII.GetBytes(Head + body + "}");
            r.SetTemplateBuffer(t, t.Length);
            return r;
        }

        public static LanteVel.EkRtf Report(string body, DataTable data)
        {
            LanteVel.EkRtf r = Report(body);
            // templates use the alias A in fields such as A.Qty.
            r.ReportData.Add(data, "A");
            return r;
        }

        // the report ends with an exception, and keeps its message
        public static void Fails(LanteVel.EkRtf r, string message)
        {
            // Assert.Throws needs the exact type Exception, not a subclass.
            Assert.Equal(message, Assert.Throws<Exception>(() => Run(r)).Message);
            Assert.False(r.ExecuteSuccessful);
            Assert.Equal(message, r.LastErrMsg);
        }

        public static string Run(LanteVel.EkRtf r)
        {
            MemoryStream ms = new MemoryStream();
            r.ExecuteStream(ms);
            return Encoding.ASCII.GetString(ms.ToArray());
        }

        public static string Run(string body, DataTable data = null)
        {
            return Run(data != null ? Report(body, data) : Report(body));
        }

        // the report's text after the header tables
        public static string Body(string rtf)
        {
            int i = rtf.IndexOf("\\pard\\plain ");
            // "\pard\plain " is 12 characters, so the body starts just after it, and the length
            // leaves off one more character, the closing brace that Report adds.
            return rtf.Substring(i + 12, rtf.Length - i - 13);
        }

        public static DataTable People()
        {
            DataTable t = new DataTable("People");
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Qty", typeof(int));
            t.Columns.Add("Price", typeof(double));
            t.Columns.Add("Born", typeof(System.DateTime));
            t.Columns.Add("Active", typeof(bool));
            t.Rows.Add("Ann", 2, 1.5, new System.DateTime(1990, 5, 17), true);
            t.Rows.Add("Bob", 3, 2.25, new System.DateTime(1985, 12, 1), false);
            return t;
        }

        // braces outside escapes balance
        public static bool Balanced(string rtf)
        {
            int level = 0;
            for (int i = 0; i < rtf.Length; i++)
            {
                // the character after a backslash is skipped, so \{ and \} do not count; a closing
                // brace below level zero fails at once, so "}{" is false even though it ends at
                // zero.
                if (rtf[i] == '\\') { i++; continue; }
                if (rtf[i] == '{') level++;
                if (rtf[i] == '}' && --level < 0) return false;
            }
            return level == 0;
        }
    }
}
