// Stand-ins for DNN's client resource registration (script libraries, the services framework, the script manager).
// The host serves none of DNN's script libraries, so a library request is taken and nothing is added.
using System.Web;
using System.Web.UI;

namespace DotNetNuke.Framework
{
    public class AJAX
    {
        public static bool IsInstalled()
        {
            return true;
        }

        /// <summary>Adds a ScriptManager at the top of the page's form when the page has none.</summary>
        public static void RegisterScriptManager()
        {
            Page page = HttpContext.Current.Handler as Page;
            if (page != null && ScriptManager.GetCurrent(page) == null)
            {
                ScriptManager scriptManager = new ScriptManager();
                scriptManager.ID = "ScriptManager";
                page.Form.Controls.AddAt(0, scriptManager);
            }
        }
    }

    public class jQuery
    {
        public static void RequestRegistration()
        {
        }
    }

    public class ServicesFramework
    {
        private static readonly ServicesFramework _instance = new ServicesFramework();

        public static ServicesFramework Instance
        {
            get { return _instance; }
        }

        public void RequestAjaxScriptSupport()
        {
        }

        public void RequestAjaxAntiForgerySupport()
        {
        }
    }
}

namespace DotNetNuke.Framework.JavaScriptLibraries
{
    public static class CommonJs
    {
        public const string jQuery = "jQuery";
        public const string jQueryUI = "jQuery-UI";
        public const string Knockout = "Knockout";
        public const string DnnPlugins = "DnnPlugins";
    }

    public class JavaScript
    {
        public static void RequestRegistration(string jsname)
        {
        }
    }
}
