/*
 * Describes one plugin by name and assembly name with an enabled flag; the constructor makes a new
 * entry enabled with empty names.
 */
using System;
namespace ZalneLix.SEO.URLProvider.Config
{
    [Serializable]
    public class PluginConfiguration
    {
        #region Constructors

        public PluginConfiguration()
        {
            PluginEnabled = true;
            PluginName = "";
            PluginAssemblyName = "";
        }


        #endregion

        #region Public Properties

        public string PluginName { get; set; }

        public string PluginAssemblyName { get; set; }

        public bool PluginEnabled { get; set; }

        #endregion
    }
}
