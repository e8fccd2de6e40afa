/*
 * Holds what a DataTables-style grid posts for server-side processing: the draw counter, start
 * offset, page length, columns, global search and sort entries. Alongside these come the module's
 * three filter triples, a search template id, the portal id and role lists. The Column, Search and
 * Order types are shared with the other results models.
 */
using System.Collections.Generic;

namespace ZalneLix.UMS_Pro.Models
{
    public class DataTableAjaxPostModel
    {
        public string Url { get; set; }

        public int draw { get; set; }
        /// <summary>
        /// start is the zero-based row offset used as skip, and length is the page size used as
        /// take.
        /// </summary>
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }

        /// <summary>
        /// Each filter is a triple of field, operator and input value, passed on in that order for
        /// each filter.
        /// </summary>
        public string firstFilter { get; set; }
        public string secondFilter { get; set; }
        public string thirdFilter { get; set; }

        public string operatorFirstFilter { get; set; }
        public string operatorSecondFilter { get; set; }
        public string operatorThirdFilter { get; set; }

        public string inputFirstFilter { get; set; }
        public string inputSecondFilter { get; set; }
        public string inputThirdFilter { get; set; }

        public string search2 { get; set; }
        
        public int templateId { get; set; }
        public int portalId { get; set; }
        public List<int> userIds { get; set; }

        /// <summary>
        /// Pipe-delimited role lists; DataTableAjax overwrites both when templateId is above zero.
        /// </summary>
        public string includeroles { get; set; }
        public string excluderoles { get; set; }
    }

    public class Column
    {
        public string data { get; set; }
        public string name { get; set; }
        public bool searchable { get; set; }
        public bool orderable { get; set; }
        public Search search { get; set; }
    }

    public class Search
    {
        public string value { get; set; }
        public string regex { get; set; }
    }

    public class Order
    {
        /// <summary>
        /// Index into the request's columns for the sorted column; dir is lowercased before use.
        /// </summary>
        public int column { get; set; }
        public string dir { get; set; }
    }
}
