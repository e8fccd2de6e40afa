/*
 * Carries a query's id, name, text and description in one request object.
 */
namespace ZalneLix.UMS_Pro.Domain
{
    public class QueryRequest
    {
        public int QueryId { get; set; }
        public string QueryName { get; set; }
        public string QueryText { get; set; }
        public string QueryDescription { get; set; }

    }
}
