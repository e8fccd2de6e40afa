/*
 * Smaller DataTables request model read by TableDnnUsersAjax: the standard paging, column, search
 * and sort fields, plus search2, a Url and PortalId.
 */
using System.Collections.Generic;
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class DataTablesDnnUsersModel
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }
        public string search2 { get; set; }
        public string Url { get; set; }
        public int PortalId { get; set; }
    }
}
