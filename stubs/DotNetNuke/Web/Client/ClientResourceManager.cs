// Stand-in for DNN's client resource manager: a script or style sheet added to the page's head, once.
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    public class ClientResourceManager
    {
        public static void RegisterScript(Page page, string filePath)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(ClientResourceManager), filePath, page.ResolveUrl(filePath));
        }

        public static void RegisterStyleSheet(Page page, string filePath)
        {
            if (page.Header == null || page.Items["css:" + filePath] != null)
            {
                return;
            }
            page.Items["css:" + filePath] = true;
            // The file is linked directly here; DNN instead hands it to its client dependency
            // framework.
            HtmlLink link = new HtmlLink();
            link.Href = page.ResolveUrl(filePath);
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            page.Header.Controls.Add(link);
        }
    }
}
