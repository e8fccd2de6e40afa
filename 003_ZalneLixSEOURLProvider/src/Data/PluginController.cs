/*
 * Reads plugin rows through DataProvider.Instance and maps them to PluginInfo with CBO, and
 * forwards enable and disable requests by plugin id. Each read closes and disposes its reader in a
 * finally block, so the reader is released even when mapping throws.
 */
using System.Data;
using DotNetNuke.Common.Utilities;
using System.Collections;

using DotNetNuke;
using DotNetNuke.Security;


namespace ZalneLix.SEO.URLProvider.Data
{
    public class PluginController
    {
        #region Public Methods

        /// <summary>
        /// Gets all plugins
        /// </summary>
        public ArrayList GetAll()
        {
            // Assigned only inside the try; if the provider call or mapping throws, the exception
            // leaves the method after the finally runs.
            ArrayList arrPlugin;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_PluginsGetAll();
                arrPlugin = CBO.FillCollection(dr, typeof(PluginInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return arrPlugin;
        }

        /// <summary>
        /// Gets the Plugin
        /// </summary>
        public PluginInfo GetItem(int pluginId)
        {
            PluginInfo objPlugin;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_PluginsGet(pluginId);
                objPlugin = (PluginInfo)CBO.FillObject(dr, typeof(PluginInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return objPlugin;
        }

        /// <summary>
        /// Only forwards the id; nothing here checks that the plugin exists.
        /// </summary>
        public void Disable(int pluginId)
        {
            DataProvider.Instance().ZalneLix_SEOUP_PluginsDisable(pluginId);
        }

        public void Enable(int pluginId)
        {
            DataProvider.Instance().ZalneLix_SEOUP_PluginsEnable(pluginId);
        }
        #endregion
    }
}
