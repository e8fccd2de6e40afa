/*
 * Carries a single GoogleApi setting value for a view.
 */
namespace ZalneLix.UDM_Pro.Models
{
    public class ModuleContactsModel
    {
        public string GoogleApi { get; set; }
    }
}
