/*
 * One sort entry: an index into the request's columns list and a direction.
 */
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class Order
    {
        public int column { get; set; }
        public string dir { get; set; }
    }
}
