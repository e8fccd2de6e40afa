/*
 * Pairs a language id with its culture name, holding data only.
 */
using DotNetNuke.Data;

namespace ZalneLix.UMS_Pro.Models
{
    public class PreferredLocaleModel
    {
        public int LanguageID { get; set; }
        public string CultureName { get; set; }
    }
}
