/*
 * Carries a posted scheduler-log grid request: the shared draw, paging, column, search and order
 * fields, plus portal, task and schedule ids and a free-form filter string.
 */
using System.Collections.Generic;

namespace ZalneLix.UMS_Pro.Models
{
    public class SchedulerLogResultsModel
    {
        public int draw { get; set; }
        public int start { get; set; }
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
