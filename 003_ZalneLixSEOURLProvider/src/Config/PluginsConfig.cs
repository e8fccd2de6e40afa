/*
 * Holds one serializable switch, DisablePluginAutomatically, which a new instance sets to true.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using ZalneLix.SEO.URLProvider.Data;

namespace ZalneLix.SEO.URLProvider.Config
{
    [Serializable]
    public class PluginsConfig
    {
        public PluginsConfig()
        {
              DisablePluginAutomatically  = true;
        }

        public bool DisablePluginAutomatically { get; set; }
    }
}
