/*
 * Serves a stored query's text or description to script callers by numeric id, only to super users
 * or members of the current portal's administrator role. Each web method parses the id, loads the
 * record through the controller, and returns an empty string when no record exists or the caller
 * lacks permission, so callers cannot tell the two cases apart.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Web.Script.Services;
using ZalneLix.QueryManager.Business;
using System.Web.Script.Serialization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace ZalneLix.QueryManager
{
    /// <summary>
    /// Returns the text and the description of a stored query to super users and the portal's administrators
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    public class CheckService : System.Web.Services.WebService
    {
        [WebMethod(EnableSession = true)]
        [ScriptMethod]
        public string GetQueryText(string id)
        {
            string s = string.Empty;
            QueryManagerController objQueryManager = new QueryManagerController();
            // A non-numeric id makes int.Parse throw before any lookup.
            QueryManagerInfo objQueryManagerInfo = objQueryManager.GetItem( int.Parse(id));
            // The record is fetched before the permission check, but both must pass for the query
            // text to be returned.
            if (objQueryManagerInfo != null && CanReadQueries())
            {                
                s =  objQueryManagerInfo.Query;
            }
           
            return s;
        }
        [WebMethod(EnableSession = true)]
        [ScriptMethod]
        public string GetQueryDescription(string id)
        {
            string s = string.Empty;
            QueryManagerController objQueryManager = new QueryManagerController();
            QueryManagerInfo objQueryManagerInfo = objQueryManager.GetItem(int.Parse(id));
            if (objQueryManagerInfo != null && CanReadQueries())
            {
                s = objQueryManagerInfo.Description;
            }

            return s;
        } 
        private static bool CanReadQueries()
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            // Super users pass in any portal; other users need the administrator role named in the
            // current portal's settings.
            return user.IsSuperUser || user.IsInRole(PortalController.GetCurrentPortalSettings().AdministratorRoleName);
        }
        public static string ToJSON(object obj)
        {

            // Turns any object into a JSON string.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);

        }
    }
}
