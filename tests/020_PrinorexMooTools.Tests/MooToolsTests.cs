/*
 * Exercises MooTools helpers. MooXmlStringList is a name/value store saved as XML text. MooKeySet
 * and MooImmutableKeySet are set views over a dictionary's keys. The adapter copies a data reader
 * into a DataTable.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using Prinorex.MooTools;
using Xunit;

namespace Prinorex.MooTools.Tests
{
    public class MooToolsTests
    {
        [Fact]
        public void ActionParametersRoundTripThroughStoredXml()
        {
            MooXmlStringList written = new MooXmlStringList();
            written.AddParam("RoleId", "7");
            // The '<' checks that escaping survives the trip through GetText and SetText.
            written.AddParam("Subject", "a < b");
            string stored = written.GetText();

            MooXmlStringList read = new MooXmlStringList();
            read.SetText(stored);
            Assert.Equal("7", read.GetParamValue("RoleId"));
            Assert.Equal("a < b", read.GetParamValue("Subject"));
            // An absent name reads as an empty string, not null.
            Assert.Equal(string.Empty, read.GetParamValue("Missing"));
            ArrayList names = new ArrayList();
            // Enumerating the list yields one XmlNode per parameter, in the order they were added.
            foreach (XmlNode node in read)
            {
                names.Add(read.GetParamName(node));
            }
            Assert.Equal(new object[] { "RoleId", "Subject" }, names.ToArray());
        }

        [Fact]
        public void ClosedListRefusesMoreParameters()
        {
            MooXmlStringList list = new MooXmlStringList();
            // A fresh list still takes AddParam in the round-trip test, so it is the GetText call
            // here that closes it.
            Assert.Contains("<config />", list.GetText());
            Exception e = Assert.Throws<Exception>(() => list.AddParam("a", "b"));
            Assert.Equal("Document is closed!", e.Message);
        }

        [Fact]
        public void KeySetIsALiveViewOfTheDictionaryKeys()
        {
            IDictionary days = new ListDictionary();
            IMooSet set = new MooKeySet(days);
            Assert.True(set.IsEmpty());
            set.Add(DayOfWeek.Monday);
            // Friday goes in through the dictionary itself, so Contains and Count show that the
            // set reads the keys live.
            days.Add(DayOfWeek.Friday, null);
            Assert.True(set.Contains(DayOfWeek.Friday));
            Assert.Equal(2, set.Count);
            Assert.Throws<ArgumentException>(() => set.Add(DayOfWeek.Monday));
            set.Remove(DayOfWeek.Monday);
            Assert.False(set.Contains(DayOfWeek.Monday));

            // At this point the dictionary holds only Friday. The read-only view still answers
            // Contains but throws on Add and Remove.
            IMooSet readOnly = new MooImmutableKeySet(days);
            Assert.Throws<Exception>(() => readOnly.Add(DayOfWeek.Sunday));
            Assert.Throws<Exception>(() => readOnly.Remove(DayOfWeek.Friday));
            Assert.True(readOnly.Contains(DayOfWeek.Friday));
        }

        [Fact]
        public void ReaderRowsFillATable()
        {
            DataTable source = new DataTable();
            source.Columns.Add("UserID", typeof(int));
            source.Columns.Add("Username", typeof(string));
            source.Rows.Add(1, "host");
            source.Rows.Add(2, "admin");

            DataTable target = new DataTable();
            // The target starts with no columns. The assertions show that the adapter builds them
            // from the reader, keeping the int type, and returns the row count.
            int rows = MooDataReaderToDataTableAdapter.FillDataTableFromReader(target, source.CreateDataReader());

            Assert.Equal(2, rows);
            Assert.Equal("admin", target.Rows[1]["Username"]);
            Assert.Equal(typeof(int), target.Columns["UserID"].DataType);
        }
    }
}
