/*
 * Holds a list view configuration: visible columns, three sets of search fields and operators, a
 * predefined search, and role filters. It is stored as an XML .tpl file under the templates path.
 * LoadTemplate returns defaults when the file is missing, and SaveTemplate replaces any existing
 * file after creating the folder. CheckPermissionAccess lets everyone use the template when
 * PermissionRoles is empty. Otherwise it requires one of the user's roles to appear in that list.
 */
using System;
using System.Collections;


using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using System.Web;

using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;

namespace ZalneLix.UMS.Tools
{
    [Serializable()]
    public class Template
    {
        public string VisibleRoles ="AND";
        public string SearchOperators1 ="";
        public string SearchOperators2 = "";
        public string SearchOperators3 = "";
        public string VisibleColumns = "";
        public string Search1Fields = "";
        public string Search2Fields = "";
        public string Search3Fields = "";
        public string Allow_PredefSearch = "0";
        public string PredefSearch = "";
        public bool Search1Active = true;
        public bool Search2Active = true;
        public bool Search3Active = true;
        public string IncludeRoles = "";
        public string ExcludeRoles = "";
        public string TreeRoles = "";

        public string PermissionRoles = "";


        /// <summary>
        /// The file name is used as given, with ".tpl" appended; a missing file yields a new
        /// Template with the field defaults.
        /// </summary>
        public static Template LoadTemplate(string fileName)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._path_Templates + "/" + fileName + ".tpl");
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Template));
                FileStream stream = File.OpenRead(path);
                Template st = (Template)(serializer.Deserialize(stream));
                stream.Close();
                return st;
            }
            else
                return new Template();
        }

        public void SaveTemplate(string fileName)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._path_Templates + "/" + fileName + ".tpl");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            FileStream stream = File.Create(path);
            XmlSerializer serializer = new XmlSerializer(typeof(Template));
            serializer.Serialize(stream, this);
            stream.Close();
        }

        /// <summary>
        /// Each entry has the form "role_{portal}_{roleID}|". Example: with PermissionRoles
        /// "role_0_4|role_0_7|", a user holding role 7 of portal 0 gets true, and a user holding
        /// only role 2 gets false.
        /// </summary>
        public bool CheckPermissionAccess(int userID, int portalID)
        {
            if (String.IsNullOrEmpty(PermissionRoles))
            {
                return true;
            }
            else
            {
                RoleController rc = new RoleController();
                ArrayList roles = rc.GetUserRoles(portalID, userID);

                foreach (RoleInfo item in roles)
                {
                    if (PermissionRoles.Contains("role_" + item.PortalID + "_" + item.RoleID + "|"))
                        return true;
                }
                return false;
            }
        }
    }
}
