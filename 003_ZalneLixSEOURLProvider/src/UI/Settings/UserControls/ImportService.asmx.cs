/*
 * Exposes a session-enabled web method that client script can call to list a portal's tabs as
 * key/value pairs of tab ID and indented tab name. The portal comes from the ImportExcelPortalId
 * session entry, which the import wizard stores on its first load.
 */
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using ZalneLix.SEO.URLProvider.Config;
using System.Collections;
using System.Data;
using System.Web.Services;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using System.Web.Services.Protocols;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    /// <summary>
    /// Summary description for ImportService
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    public class ImportService : WebService
    {
        [WebMethod(EnableSession = true), ScriptMethod()]
        public ArrayList GetPortalTabs()
        {
            ArrayList items = new ArrayList();
            // Session is readable here only because EnableSession is set on the attribute. If the
            // wizard has not stored a portal ID, the empty list is returned.
            if (this.Session["ImportExcelPortalId"] != null)
            {
                var portalId = (int)this.Session["ImportExcelPortalId"];
                var portalTabs = TabController.GetPortalTabs(TabController.GetTabsBySortOrder(portalId, DotNetNuke.Common.Globals.GetPortalSettings().CultureCode, true), Null.NullInteger, true, "<" + Localization.GetString("None_Specified") + ">", true, false, false, false, false);

                foreach (TabInfo tabInfo in portalTabs)
                {
                    // Each anonymous entry serializes to JSON as an object with key and value
                    // properties, the same tab ID and IndentedTabName pair that bindTabs uses for
                    // its list value and text.
                    items.Add(new { key = tabInfo.TabID, value = tabInfo.IndentedTabName });
                }
            }
            return items;
        }

        public static string ToJSON(object obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
    }
}
