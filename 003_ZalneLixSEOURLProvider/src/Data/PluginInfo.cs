/*
 * Holds one plugin row's values as settable properties that CBO fills by matching column names to
 * property names.
 */
namespace ZalneLix.SEO.URLProvider.Data
{
    public class PluginInfo
    {
        #region Public Properties

        public int PluginID { get; set; }
        public string PluginName { get; set; }
        public string PluginDLL { get; set; }
        public string PluginDesc { get; set; }
        public bool IsEnabled { get; set; }
        public int Status { get; set; }
        public string ControlName { get; set; }

        #endregion
    }
}
