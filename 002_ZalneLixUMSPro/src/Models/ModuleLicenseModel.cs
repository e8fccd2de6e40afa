/*
 * Declares an empty model class that holds no data or behaviour.
 */
namespace ZalneLix.UMS_Pro.Models
{
    public class ModuleLicenseModel
    {
    }
}
