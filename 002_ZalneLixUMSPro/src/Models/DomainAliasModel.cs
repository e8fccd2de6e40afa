/*
 * Pairs a TabID with a domain alias string, with no behaviour of its own.
 */
using DotNetNuke.Entities.Portals;

namespace ZalneLix.UMS_Pro.Models
{
    public class DomainAliasModel
    {
        public int TabID { get; set; }
        public string DomainAlias { get; set; }
    }
}
