/*
 * Plain holder for a filter's id, name and active flag, with no table mapping.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    public class FilterInfo
    {
        public int FilterId { get; set; }
        public string FilterName { get; set; }
        public bool IsActive { get; set; }
    }
}
