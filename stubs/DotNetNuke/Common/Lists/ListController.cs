// Stand-in for DNN's ListController: the entries of a named list (table Lists, e.g. "Frequency").
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public int EntryID { get; set; }
        public string ListName { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public int SortOrder { get; set; }
    }

    public class ListController
    {
        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey)
        {
            List<ListEntryInfo> entries = new List<ListEntryInfo>();
            foreach (ListEntryInfo entry in CBO.FillCollection(HostData.Query("SELECT EntryID, ListName, Value, Text, SortOrder FROM {databaseOwner}{objectQualifier}Lists " +
                "WHERE ListName = @p0 ORDER BY SortOrder", listName).CreateDataReader(), typeof(ListEntryInfo)))
            {
                entries.Add(entry);
            }
            return entries;
        }
    }
}
