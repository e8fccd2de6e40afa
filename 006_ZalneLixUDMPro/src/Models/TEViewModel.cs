/*
 * Empty model class with no members.
 */
namespace ZalneLix.UDM_Pro.Models
{
    public class TEViewModel
    {
    }
}
