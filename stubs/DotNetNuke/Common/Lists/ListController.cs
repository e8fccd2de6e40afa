// Stand-in for DNN's list entries (Lists table): countries, regions, data types, ...
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public int EntryID { get; set; }
        public string ListName { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public int ParentID { get; set; }
    }

    public class ListController
    {
        public ListEntryInfo GetListEntryInfo(string listName, string entryValue)
        {
            return Read(HostData.Query("SELECT * FROM {databaseOwner}{objectQualifier}Lists WHERE ListName = @p0 AND Value = @p1", listName, entryValue));
        }

        public ListEntryInfo GetListEntryInfo(string listName, int entryId)
        {
            return Read(HostData.Query("SELECT * FROM {databaseOwner}{objectQualifier}Lists WHERE ListName = @p0 AND EntryID = @p1", listName, entryId));
        }

        public System.Collections.Generic.IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName)
        {
            System.Collections.Generic.List<ListEntryInfo> entries = new System.Collections.Generic.List<ListEntryInfo>();
            foreach (DataRow row in HostData.Query("SELECT * FROM {databaseOwner}{objectQualifier}Lists WHERE ListName = @p0 ORDER BY SortOrder, Text", listName).Rows)
            {
                entries.Add(Read(row));
            }
            return entries;
        }

        private static ListEntryInfo Read(DataTable found)
        {
            return found.Rows.Count == 0 ? null : Read(found.Rows[0]);
        }

        private static ListEntryInfo Read(DataRow row)
        {
            ListEntryInfo entry = new ListEntryInfo();
            entry.EntryID = (int)row["EntryID"];
            entry.ListName = (string)row["ListName"];
            entry.Value = (string)row["Value"];
            entry.Text = (string)row["Text"];
            entry.ParentID = (int)row["ParentID"];
            return entry;
        }

        /// <summary>
        /// parentKey is ignored here, so every entry of the list comes back; DNN's ListController
        /// returns only the entries under that parent.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey)
        {
            return GetListEntryInfoItems(listName);
        }

        public ListEntryInfo GetListEntryInfo(int entryId)
        {
            return Read(HostData.Query("SELECT * FROM {databaseOwner}{objectQualifier}Lists WHERE EntryID = @p0", entryId));
        }
    }
}
