/*
 * Script-callable web service, with session state enabled on each call, that returns a stored
 * query's text or description by id through QueryManagerController.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Web.Script.Services;
using ZalneLix.QueryManager.Business;
using System.Web.Script.Serialization;

namespace ZalneLix.QueryManager
{
    /// <summary>
    /// Returns the text and the description of a stored query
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
            // int.Parse throws on an id that is not a number, so such a call fails rather than
            // returning; an unknown id yields an empty string.
            QueryManagerInfo objQueryManagerInfo = objQueryManager.GetItem( int.Parse(id));
            if (objQueryManagerInfo != null)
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
            // Same lookup as GetQueryText, but returns the Description field, or an empty string
            // when the item is not found.
            QueryManagerInfo objQueryManagerInfo = objQueryManager.GetItem(int.Parse(id));
            if (objQueryManagerInfo != null)
            {
                s = objQueryManagerInfo.Description;
            }

            return s;
        } 
        /// <summary>
        /// Serializes any object to a JSON string with JavaScriptSerializer.
        /// </summary>
        public static string ToJSON(object obj)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);

        }
    }
}
