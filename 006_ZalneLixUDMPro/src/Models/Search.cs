/*
 * Search box text and regex setting; the grid classes use value as search text.
 */
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class Search
    {
        public string value { get; set; }
        public string regex { get; set; }
    }
}
