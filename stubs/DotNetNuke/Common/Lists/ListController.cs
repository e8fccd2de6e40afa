// Stand-in for DNN's ListController: the entries of the named lists (table Lists: DataType, Country, Region, ...).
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
        public int ParentID { get; set; }
        public int SortOrder { get; set; }
    }

    public class ListController
    {
        private const string Columns = "SELECT EntryID, ListName, Value, Text, ParentID, SortOrder FROM {databaseOwner}{objectQualifier}Lists ";

        public ListEntryInfo GetListEntryInfo(int entryId)
        {
            return (ListEntryInfo)CBO.FillObject(HostData.Query(Columns + "WHERE EntryID = @p0", entryId).CreateDataReader(), typeof(ListEntryInfo));
        }

        /// <summary>The list's entries in their order (the parent key, "ListName.Value" of the parent, narrows them where given).</summary>
        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey)
        {
            List<ListEntryInfo> entries = new List<ListEntryInfo>();
            string where = string.IsNullOrEmpty(parentKey) ? "WHERE ListName = @p0 " :
                "WHERE ListName = @p0 AND ParentID = (SELECT p.EntryID FROM {databaseOwner}{objectQualifier}Lists p WHERE CONCAT(p.ListName, '.', p.Value) = @p1) ";
            foreach (ListEntryInfo entry in CBO.FillCollection(HostData.Query(Columns + where + "ORDER BY SortOrder, Text", listName, parentKey).CreateDataReader(), typeof(ListEntryInfo)))
            {
                entries.Add(entry);
            }
            return entries;
        }

        /// <summary>The list's entry of the value, or null.</summary>
        public ListEntryInfo GetListEntryInfo(string listName, string value)
        {
            return (ListEntryInfo)CBO.FillObject(HostData.Query(Columns + "WHERE ListName = @p0 AND Value = @p1", listName, value).CreateDataReader(), typeof(ListEntryInfo));
        }
    }
}
