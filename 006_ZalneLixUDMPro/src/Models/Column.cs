/*
 * One column entry of a DataTables request; the grid classes read data as the sort field name.
 */
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class Column
    {
        public string data { get; set; }
        public string name { get; set; }
        public bool searchable { get; set; }
        public bool orderable { get; set; }
        public Search search { get; set; }
    }
}
