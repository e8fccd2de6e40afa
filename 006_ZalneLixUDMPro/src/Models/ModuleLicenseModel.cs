/*
 * Carries a single ModuleLicense string value.
 */
namespace ZalneLix.UDM_Pro.Models
{
    public class ModuleLicenseModel
    {
        public string ModuleLicense { get; set; }
    }
}
