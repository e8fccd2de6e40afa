/*
 * Binds a DataTables-style request: draw, start and length paging values, the column, search and
 * order lists, and extra portal, task, filter and schedule ids.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;
using Newtonsoft.Json;

namespace ZalneLix.UMS_Pro.Models
{
    public class ScheduleResultsModel
    {
        public int draw { get; set; }
        public int start { get; set; }
        /// <summary>
        /// length is the page size and start is the count of rows to skip.
        /// </summary>
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }
        public int portalId { get; set; }
        public int taskId { get; set; }
        public string filter { get; set; }
        public int scheduleId { get; set; }
    }
}
