/*
 * Holds one query action as plain settable properties, with no validation.
 */
namespace ZalneLix.UMS.BLL
{
    public class QueryActionInfo
    {
        public int PortalId { get; set; }

        public int ActionQueryId { get; set; }

        public int ActionId { get; set; }

        public int QueryId { get; set; }

        public string Name { get; set; }

        public string ActionParams { get; set; }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            QueryActionInfo p = (QueryActionInfo)obj;
            // Only ActionQueryId is compared, so two instances with the same id but a different
            // Name or ActionParams still count as equal, and as one key in a hash set or
            // dictionary.
            return (ActionQueryId == p.ActionQueryId);
        }

        public override int GetHashCode()
        {
            return ActionQueryId.GetHashCode();
        }
    }
}
