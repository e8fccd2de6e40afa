/*
 * Request model bound from a DataTables call. It carries the standard draw, paging, column, search
 * and sort fields, plus button flags, three filter triples and module, category, portal and role
 * context.
 */
using System.Collections.Generic;
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class DataTableDnnModel
    {
        public int draw { get; set; }
        /// <summary>
        /// start is the row offset and length the page size; the grid classes turn them into skip
        /// and take.
        /// </summary>
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }
        /// <summary>
        /// firstFilter, operatorFirstFilter and inputFirstFilter travel together, and likewise for
        /// the second and third groups; DataTableGetDnn and DataTableGetPeople forward all nine
        /// unchanged.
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
        public bool ShowEdit { get; set; }
        public bool ShowDetailView { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// DataTableAjax reads ModuleId and CategoryId. DataTableGetPeople uses ModuleId,
        /// CurrentModuleId, CategoryName and PortalId, and DataTableGetDnn uses PortalId and
        /// RolesIds.
        /// </summary>
        public int ModuleId { get; set; }
        public int CurrentModuleId { get; set; }
        public string ShowEditBtn { get; set; }
        public string ShowDetailBtn { get; set; }
        public string ShowGalleryBtn { get; set; }
        public string ShowMapBtn { get; set; }
        public int CategoryId { get; set; }
        public int PortalId { get; set; }
        public string Url { get; set; }
        public string RolesIds { get; set; }
    }
}
