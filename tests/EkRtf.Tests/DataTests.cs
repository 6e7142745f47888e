/*
 * Exercises the report data layer directly, with no template involved. It covers the kinds of
 * source a data item accepts, record navigation and the values read past the end, the forward-only
 * behaviour of a data reader, and the errors for a repeated alias or an unsupported source. The
 * tests use EkReportDataCollection for aliases and lookups, and EkReportDataItem for a single
 * source and its cursor.
 */
using System;
using System.Data;
using AldaTec;
using Xunit;

namespace EkRtf.Tests
{
    public class DataTests
    {
        [Fact]
        public void EverySourceKindReadsItsColumnsByNameAndIndex()
        {
            DataTable t = Rtf.People();
            EkReportDataCollection c = new EkReportDataCollection();
            c.Add(t, "t");
            c.Add(t.DefaultView, "v");
            c.Add(t.Select(), "rows");
            c.Add(new DataRowView[] { t.DefaultView[0], t.DefaultView[1] }, "views");
            c.Add(t.Rows[0], "row");
            c.Add(t.DefaultView[0], "view");
            // The reader is advanced once before it is added, so its current record is Ann, like
            // every other source's first record.
            IDataReader reader = t.CreateDataReader();
            reader.Read();
            c.Add(reader, "reader");

            // All seven sources must agree: Ann by name, 2 at index 1, Qty at index 1, five
            // columns, and Price typed as double.
            for (int i = 0; i < c.Count; i++)
            {
                Assert.Equal("Ann", c[i].GetItemByName("Name"));
                Assert.Equal(2, c[i].GetItemByIndex(1));
                Assert.Equal(1, c[i].IndexOf("Qty"));
                Assert.Equal(5, c[i].ColumnsCount());
                Assert.Equal(typeof(double), c[i].GetColumnType("Price"));
            }
            // Alias lookup ignores case and surrounding spaces. The reader was added seventh,
            // hence index 6, and an unknown alias gives -1.
            Assert.Equal(6, c.FindAlias(" Reader "));
            Assert.Equal(-1, c.FindAlias("none"));
        }

        [Fact]
        public void NavigationStopsAtTheEndsAndEofReadsEmptyValues()
        {
            EkReportDataItem d = new EkReportDataItem();
            d.Source = Rtf.People();
            Assert.True(d.Bof());
            d.Next();
            Assert.Equal("Bob", d.GetItemByName("Name"));
            d.Next();
            // After the last record, Eof holds and Position equals the row count, 2. A further
            // Next leaves it at 2.
            Assert.True(d.Eof());
            d.Next();
            Assert.Equal(2, d.Position);
            // Reads past the end give each column type's empty value, such as "" for text, 0 for
            // the int column and false for the bool column, rather than failing.
            Assert.Equal("", d.GetItemByName("Name"));
            Assert.Equal(0, d.GetItemByIndex(1));
            Assert.Equal(false, d.GetItemByName("Active"));
            // From the end, Prior goes back to the last record.
            d.Prior();
            Assert.Equal("Bob", d.GetItemByName("Name"));
            d.First();
            Assert.Equal("Ann", d.GetItemByName("Name"));
            d.Last();
            Assert.Equal("Bob", d.GetItemByName("Name"));

            // With an empty row array there are no columns either, so IndexOf gives -1 and a read
            // returns null instead of a typed empty value.
            d.Source = new DataRow[0];
            Assert.True(d.Eof());
            Assert.Equal(0, d.ColumnsCount());
            Assert.Equal(-1, d.IndexOf("Name"));
            Assert.Null(d.GetItemByName("Name"));

            // A single DataRow acts as a one-record source, and one Next reaches Eof.
            d.Source = Rtf.People().Rows[1];
            Assert.False(d.Eof());
            d.Next();
            Assert.True(d.Eof());
        }

        [Fact]
        public void ReaderGoesForwardOnly()
        {
            EkReportDataItem d = new EkReportDataItem();
            IDataReader reader = Rtf.People().CreateDataReader();
            reader.Read();
            d.Source = reader;
            d.Alias = "r";
            // The reader already stands on Ann, so one Next reaches Bob.
            d.Next();
            Assert.Equal("Bob", d.GetItemByIndex(0));
            d.Next();
            Assert.True(d.Eof());
            Assert.Equal("", d.GetItemByName("Name"));
            // Moving backward, to the start or to the end throws a plain Exception whose message
            // names the unsupported move.
            Assert.Contains("does not support First", Assert.Throws<Exception>(() => d.First()).Message);
            Assert.Contains("does not support Prior", Assert.Throws<Exception>(() => d.Prior()).Message);
            Assert.Contains("does not support Last", Assert.Throws<Exception>(() => d.Last()).Message);
        }

        [Fact]
        public void SecondAliasAndWrongSourcesAreRefused()
        {
            EkReportDataCollection c = new EkReportDataCollection();
            c.Add(Rtf.People(), "A");
            // Aliases are compared without case, so "a" collides with "A".
            Assert.Equal("Data alias with name A already exists",
                Assert.Throws<Exception>(() => c.Add(Rtf.People(), "a")).Message);
            EkReportDataItem d = new EkReportDataItem();
            Assert.Equal("System.String is not a valid type for ReportData",
                Assert.Throws<Exception>(() => d.Source = "text").Message);
            Assert.Equal("Null is not a valid type for ReportData",
                Assert.Throws<Exception>(() => d.Source = null).Message);
            // The non-generic IList.Add refuses an object that is not a data item.
            Assert.Throws<ArgumentException>(() => ((System.Collections.IList)c).Add("x"));
        }
    }
}
