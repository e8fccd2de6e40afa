using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Serialization;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;

namespace ZalneLix.UserDirectoryManager.Utilities
{
    /// <summary>
    /// Shared helpers of the directory's controls, services and pages: settings, search criteria,
    /// profile fields and the links and cards built for one user.
    /// </summary>
    public static class Utils
    {
        #region Operators

        /// <summary>The operators offered in the search rows: the list value and the operator the query takes.</summary>
        private static readonly string[,] _operators = new string[,]
        {
            { "is equal", "=" },
            { "contains", "like" },
            { "not equal", "<>" },
            { "greater than", ">" },
            { "greater or equal", ">=" },
            { "less than", "<" },
            { "less or equal", "<=" },
            { "not contains", "nlk" },
            { "starts with", "sw" },
            { "ends with", "ew" },
            { "not starts with", "nsw" },
            { "not ends with", "new" },
            { "is empty", "null" },
            { "is not empty", "nnul" }
        };

        /// <summary>
        /// Fills the operator list of search row index with the operators that the module's settings
        /// leave on (prefix + index + "Op" + n, "False" turns one off; none set: all on).
        /// </summary>
        public static void BuildOperators(ListControl ddl, string prefix, Hashtable settings, int index)
        {
            ddl.Items.Clear();
            for (int i = 1; i <= _operators.GetLength(0); i++)
            {
                object enabled = settings[prefix + index + "Op" + i];
                if (enabled != null && enabled.ToString() != true.ToString())
                    continue;
                ddl.Items.Add(new ListItem(GetGlobalResource("Operator" + i + ".Text"), _operators[i - 1, 0]));
            }
        }

        /// <summary>Checks the operator boxes from the module's settings (all checked where none is set).</summary>
        public static void LoadOperatorsSettings(Hashtable settings, CheckBoxList cbl, string prefix)
        {
            foreach (ListItem item in cbl.Items)
            {
                object value = settings[operatorKey(item.Value, prefix)];
                item.Selected = value == null || value.ToString() == true.ToString();
            }
        }

        /// <summary>Stores the operator boxes as module settings.</summary>
        public static void UpdateOperatorsSettings(ModuleController controller, int moduleId, CheckBoxList cbl, string prefix)
        {
            foreach (ListItem item in cbl.Items)
            {
                controller.UpdateModuleSetting(moduleId, operatorKey(item.Value, prefix), item.Selected.ToString());
            }
        }

        private static string operatorKey(string value, string prefix)
        {
            return value.StartsWith(prefix) ? value : prefix + value;
        }

        /// <summary>
        /// Reads one "field;operator;value" criterion of a search request into the query's name,
        /// value, operator and field kind (0 a user column, 1 a profile property, 2 a date column).
        /// The clear marker (an empty box) and a malformed criterion leave no criterion.
        /// </summary>
        public static void SetSearchVariables(string filter, ref string searchName, ref string searchValue, ref string searchOperator, ref int searchProfile, string locale)
        {
            if (string.IsNullOrEmpty(filter))
                return;

            string[] parts = filter.Split(';');
            if (parts.Length != 3)
                return;

            searchName = parts[0];
            searchOperator = parts[1];
            searchValue = parts[2];

            for (int i = 0; i < _operators.GetLength(0); i++)
            {
                if (_operators[i, 0] == searchOperator)
                    searchOperator = _operators[i, 1];
            }

            if (searchValue.EndsWith("_#CLEAR#_"))
            {
                searchName = null;
                searchValue = null;
                return;
            }

            switch (searchName)
            {
                case "User Name":
                case "Display Name":
                case "Email":
                case "UserID":
                    searchProfile = 0;
                    searchName = searchName.Replace(" ", "");
                    break;
                case "Create Date":
                case "LastLogin Date":
                    searchProfile = 2;
                    searchName = searchName.Replace(" ", "");
                    // The visitor writes the date as the page's culture writes it; a value that is
                    // no date is searched as it is.
                    DateTime date;
                    if (DateTime.TryParse(searchValue, new CultureInfo(string.IsNullOrEmpty(locale) ? "en-US" : locale), DateTimeStyles.None, out date))
                        searchValue = date.ToString("yyyy-MM-dd");
                    break;
                default:
                    searchProfile = 1;
                    break;
            }
        }

        /// <summary>Puts the code of the country named in a "Country;operator;value" criterion in place of the name.</summary>
        public static void setCountrySearchValueByLINQ(string filter, ref string searchValue)
        {
            searchValue = listValueByText("Country", null, searchValue);
        }

        /// <summary>Puts the code of the region named in a "Region;operator;value" criterion in place of the name.</summary>
        public static void setRegionSearchValueByLINQ(string filter, ref string searchValue)
        {
            searchValue = listValueByText("Region", null, searchValue);
        }

        private static string listValueByText(string listName, string parentKey, string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            ListController lc = new ListController();
            foreach (ListEntryInfo entry in lc.GetListEntryInfoItems(listName, parentKey))
            {
                if (string.Compare(entry.Text, text, StringComparison.OrdinalIgnoreCase) == 0)
                    return entry.Value;
            }
            return text;
        }

        #endregion

        #region Settings

        /// <summary>The module setting, else its default (Const._sett_DefaultValues), else "".</summary>
        public static string GetSettings(string key, Hashtable settings)
        {
            if (settings != null && settings[key] != null)
                return settings[key].ToString();
            string value;
            return Const._sett_DefaultValues.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static object GetSettings(string key, object defaultValue, Hashtable settings)
        {
            return settings != null && settings[key] != null ? settings[key] : defaultValue;
        }

        /// <summary>The tab module settings of the grid that this session shows (empty where there is none).</summary>
        public static Hashtable GetGridVeiwSettings()
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.Session == null || context.Session[Const._sess_Grid_TabModuleID] == null)
                return new Hashtable();
            return new ModuleController().GetTabModuleSettings(int.Parse(context.Session[Const._sess_Grid_TabModuleID].ToString()));
        }

        public static bool IsEditEnabled(Hashtable settings)
        {
            return settings["AllowEdit"] != null && settings["AllowEdit"].ToString() == "1";
        }

        /// <summary>The module of the Dynamic Registration questions on the current portal, or 0 when there is none.</summary>
        public static int IsDRIntegrate()
        {
            PortalSettings ps = PortalController.GetCurrentPortalSettings();
            return ps == null ? 0 : IsDRIntegrate(ps.PortalId);
        }

        public static int IsDRIntegrate(int portalId)
        {
            ModuleInfo module = new ModuleController().GetModuleByDefinition(portalId, "Dynamic Registration");
            return module == null ? 0 : module.ModuleID;
        }

        public static void SelectControlValue(ListControl ctl, string value)
        {
            ListItem item = ctl.Items.FindByValue(value);
            if (item != null)
            {
                ctl.ClearSelection();
                item.Selected = true;
            }
        }

        #endregion

        #region Profile fields

        private static readonly string[] _userColumns = { "User Name", "Display Name", "Email", "Create Date", "LastLogin Date" };

        /// <summary>
        /// The caption of a column: the portal's profile resource text (ProfileProperties_name) where
        /// the portal has one, else the name.
        /// </summary>
        public static string GetColumnLocalized(string columnName, int portalId, HttpContext context)
        {
            string resFile = "~/Admin/Users/App_LocalResources/Profile.ascx.Portal-" + portalId + ".resx";
            if (context != null && File.Exists(context.Server.MapPath(resFile)))
            {
                string value = Localization.GetString("ProfileProperties_" + columnName, resFile);
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return columnName;
        }

        /// <summary>The fields a search or a column list offers: the user columns, the profile properties and the DR questions (name, caption).</summary>
        public static DataTable BuildDataSource(bool addUserId, int portalId)
        {
            DataTable ret = new DataTable();
            ret.Columns.Add(new DataColumn("name", typeof(string)));
            ret.Columns.Add(new DataColumn("localization", typeof(string)));
            if (addUserId)
                ret.Rows.Add("userid", "UserID");
            HttpContext context = HttpContext.Current;
            foreach (string column in _userColumns)
                ret.Rows.Add(column, GetColumnLocalized(column, portalId, context));
            foreach (ProfilePropertyDefinition ppd in ProfileController.GetPropertyDefinitionsByPortal(portalId, false, false))
                ret.Rows.Add(ppd.PropertyName, GetColumnLocalized(ppd.PropertyName, portalId, context));
            if (IsDRIntegrate(portalId) != 0)
            {
                foreach (QuestionInfo question in new QuestionController().GetQuestions())
                    ret.Rows.Add("DR_" + question.Question.Replace(" ", "_"), "DR_" + question.Question.Replace(" ", "_"));
            }
            return ret;
        }

        /// <summary>Fills the field list of search row index with the fields that the settings leave searchable (chksf{index}_name).</summary>
        public static void BuildProfileNames(ListControl ddl, int index, int portalId, Hashtable settings, HttpContext context)
        {
            ddl.Items.Clear();
            foreach (DataRow row in BuildDataSource(false, portalId).Rows)
            {
                object searchable = settings["chksf" + index + "_" + row[0]];
                if (searchable != null && searchable.ToString() != true.ToString())
                    continue;
                ddl.Items.Add(new ListItem(row[1].ToString(), row[0].ToString()));
            }
        }

        /// <summary>The template fields of the portal: the user columns, Photo and the profile properties.</summary>
        public static void BuildFieldTemplate(ListItemCollection items, int portalId)
        {
            items.Add(new ListItem("UserID", "UserID"));
            foreach (string column in _userColumns)
                items.Add(new ListItem(column, column));
            items.Add(new ListItem("Photo", "Photo"));
            foreach (ProfilePropertyDefinition ppd in ProfileController.GetPropertyDefinitionsByPortal(portalId, false, false))
                items.Add(new ListItem(ppd.PropertyName, ppd.PropertyName));
        }

        /// <summary>Shows the template fields, one "[field]" a line, in the panel.</summary>
        public static void BuildTemplateFields(Panel panel, int portalId)
        {
            ListItemCollection items = new ListItemCollection();
            BuildFieldTemplate(items, portalId);
            foreach (ListItem item in items)
                panel.Controls.Add(new LiteralControl("<div class=\"normal\">[" + item.Text + "]</div>"));
        }

        /// <summary>The name of the portal's first profile property of the data type (a list entry value such as MyVideo), or "".</summary>
        public static string GetPropertyNameByDataType(int portalId, string dataType)
        {
            ListController lc = new ListController();
            foreach (ProfilePropertyDefinition ppd in ProfileController.GetPropertyDefinitionsByPortal(portalId, false, false))
            {
                ListEntryInfo entry = lc.GetListEntryInfo(ppd.DataType);
                if (entry != null && entry.Value == dataType)
                    return ppd.PropertyName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills the value suggestions of a search row with the values that the portal's users hold
        /// in the field (when the module suggests values), after the "Select value..." item.
        /// </summary>
        public static void BindPropValues(DropDownList ddl, string fieldName, Hashtable settings)
        {
            ddl.Items.Clear();
            ddl.Visible = settings["SuggestingValues"] != null && settings["SuggestingValues"].ToString() == "1";
            if (!ddl.Visible || string.IsNullOrEmpty(fieldName))
                return;
            ddl.Items.Add(new ListItem("Select value...", "Select value..."));
            PortalSettings ps = PortalController.GetCurrentPortalSettings();
            ArrayList values = new ArrayList();
            foreach (UserInfo user in UserController.GetUsers(ps.PortalId))
            {
                string value = GetProfValue(fieldName, user, settings);
                if (!string.IsNullOrEmpty(value) && !values.Contains(value))
                    values.Add(value);
            }
            values.Sort();
            foreach (string value in values)
                ddl.Items.Add(new ListItem(value, value));
        }

        /// <summary>Shows the calendar link of a search row where the chosen field is a date.</summary>
        public static void BindCalendar(DropDownList field, DropDownList op, TextBox value, HyperLink calendar, string resFile)
        {
            bool isDate = field.SelectedValue == "Create Date" || field.SelectedValue == "LastLogin Date";
            if (!isDate && field.SelectedItem != null)
            {
                PortalSettings ps = PortalController.GetCurrentPortalSettings();
                ProfilePropertyDefinition ppd = ProfileController.GetPropertyDefinitionsByPortal(ps.PortalId, false, false).GetByName(field.SelectedValue);
                if (ppd != null)
                {
                    ListEntryInfo entry = new ListController().GetListEntryInfo(ppd.DataType);
                    isDate = entry != null && (entry.Value == "Date" || entry.Value == "DateTime");
                }
            }
            calendar.Visible = isDate;
            if (isDate)
                calendar.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(value);
        }

        /// <summary>Whether the viewer may see the user's profile property (its visibility, or the viewer is the user or an administrator).</summary>
        public static bool CheckSecurityVisible(string propertyName, UserInfo user, UserInfo viewer, string adminRoleName)
        {
            if (viewer != null && (viewer.UserID == user.UserID || viewer.IsSuperUser || viewer.IsInRole(adminRoleName)))
                return true;
            ProfilePropertyDefinition ppd = ProfileController.GetPropertyDefinitionsByPortal(user.PortalID, false, false).GetByName(propertyName);
            if (ppd == null)
                return false;
            switch (ppd.DefaultVisibility)
            {
                case UserVisibilityMode.AllUsers:
                    return true;
                case UserVisibilityMode.MembersOnly:
                    return viewer != null && viewer.UserID != -1;
                default:
                    return false;
            }
        }

        /// <summary>A grid cell of the user: a user column, a DR answer or a profile property.</summary>
        public static string GetProfValue(string column, UserInfo user, Hashtable settings)
        {
            switch (column)
            {
                case "UserID":
                    return user.UserID.ToString();
                case "User Name":
                    return user.Username;
                case "Display Name":
                    return user.DisplayName;
                case "Email":
                    return user.Email;
                case "Create Date":
                    return user.Membership.CreatedDate.ToString("yyyy-MM-dd HH:mm");
                case "LastLogin Date":
                    return user.Membership.LastLoginDate.ToString("yyyy-MM-dd HH:mm");
            }
            if (column.StartsWith("DR_"))
            {
                QuestionController qc = new QuestionController();
                foreach (QuestionInfo question in qc.GetQuestions())
                {
                    if ("DR_" + question.Question.Replace(" ", "_") != column)
                        continue;
                    QuestionInfo answer = qc.GetQuestionValue(question.DynamicQuestionID, user.UserID);
                    return answer == null ? string.Empty : answer.Response;
                }
                return string.Empty;
            }
            return user.Profile.GetPropertyValue(column);
        }

        /// <summary>The names of the user's roles, joined by the separator; with the roles setting on (chkuserrole), only the chosen ones (chk_role_name).</summary>
        public static string GetUserRoles(int userId, int portalId, string separator, Hashtable settings)
        {
            bool filter = settings["chkuserrole"] != null && settings["chkuserrole"].ToString() == true.ToString();
            StringBuilder sb = new StringBuilder();
            foreach (string role in new RoleController().GetRolesByUser(userId, portalId))
            {
                if (filter && (settings["chk_role_" + role] == null || settings["chk_role_" + role].ToString() != true.ToString()))
                    continue;
                if (sb.Length > 0)
                    sb.Append(separator);
                sb.Append(HttpUtility.HtmlEncode(role));
            }
            return sb.ToString();
        }

        /// <summary>Whether the viewer may edit the user: editing on, and the viewer an administrator or the user.</summary>
        public static bool CheckEdit(string userId, UserInfo viewer, string adminRoleName, Hashtable settings)
        {
            if (!IsEditEnabled(settings) || viewer == null || viewer.UserID == -1)
                return false;
            return viewer.IsSuperUser || viewer.IsInRole(adminRoleName) || viewer.UserID.ToString() == userId;
        }

        /// <summary>The user ids of the query's rows, in order.</summary>
        public static ArrayList GetUserIDsFromDataReader(IDataReader dr)
        {
            ArrayList ids = new ArrayList();
            while (dr.Read())
                ids.Add(Convert.ToInt32(dr["UserID"]));
            return ids;
        }

        /// <summary>Copies the column (its name with spaces written "___") of source into target, row by row; a column source lacks is left out.</summary>
        public static void AddNewColumn(string columnName, DataTable target, DataTable source)
        {
            string name = columnName.Replace(" ", "___");
            DataColumn col = source.Columns[name];
            if (col == null || target.Columns[name] != null)
                return;
            target.Columns.Add(new DataColumn(name, col.DataType) { Caption = col.Caption });
            for (int i = 0; i < source.Rows.Count; i++)
            {
                if (target.Rows.Count <= i)
                    target.Rows.Add(target.NewRow());
                target.Rows[i][name] = source.Rows[i][name];
            }
        }

        #endregion

        #region Links

        /// <summary>The link to the user's detail page (the detail view tab of the settings): an icon, or the text as the link.</summary>
        public static string GetDetailLink(int userId, int portalId, Hashtable settings, bool icon, string text)
        {
            int tabId = int.Parse(GetSettings(Const._sett_DetailView_TabID, settings));
            if (tabId == -1)
                return icon ? string.Empty : text;
            string url = Globals.NavigateURL(tabId, "", "id=" + userId);
            return "<a href=\"" + url + "\">" + (icon ? "<img border=\"0\" src=\"" + Globals.ResolveUrl(Const._path_Module + "images/user.gif") + "\" />" : text) + "</a>";
        }

        /// <summary>The link to the user's vCard (VCardGenerator with the vCard template of the settings).</summary>
        public static string GetVCardLink(int userId, int portalId, Hashtable settings, bool icon, string text)
        {
            string url = Globals.ResolveUrl(Const._path_VCardGeneratr) + "?userid=" + userId + "&portalid=" + portalId + "&template=" + HttpUtility.UrlEncode(GetSettings(Const._sett_VCard_Template, settings));
            return "<a href=\"" + url + "\">" + (icon ? "<img border=\"0\" src=\"" + Globals.ResolveUrl(Const._path_Module + "images/vcard.gif") + "\" />" : text) + "</a>";
        }

        /// <summary>The link to the user's profile page of the portal, or "" where the portal has none.</summary>
        public static string GetMyProfileLink(string userId)
        {
            PortalSettings ps = PortalController.GetCurrentPortalSettings();
            if (ps == null || ps.UserTabId <= 0)
                return string.Empty;
            return "<a href=\"" + Globals.NavigateURL(ps.UserTabId, "", "userId=" + userId) + "\"><img src=\"" + Globals.ResolveUrl(Const._path_Module + "images/myprofile.gif") + "\" border=\"0\" /></a>";
        }

        /// <summary>The user's photo (the photo profile property) sized to the thumbnail settings, or the no-photo image.</summary>
        public static string GetDNNPhotoCode(UserInfo user, int width, int height)
        {
            string photo = user.Profile.GetPropertyValue("Photo");
            string src = string.IsNullOrEmpty(photo) ? Globals.ResolveUrl(Const._path_Module + "images/nophoto.gif") : Globals.ResolveUrl(photo);
            string size = (width > 0 ? " width=\"" + width + "\"" : "") + (height > 0 ? " height=\"" + height + "\"" : "");
            return "<img src=\"" + HttpUtility.HtmlAttributeEncode(src) + "\"" + size + " border=\"0\" />";
        }

        /// <summary>The user's first picture of the media property (MyPix), opening in the light box.</summary>
        public static string GetPhotoLink(UserInfo user, Hashtable settings)
        {
            string[] pictures = mediaValues(user, "MyPix");
            if (pictures.Length == 0)
                return string.Empty;
            return photoAnchor(user, pictures[0], settings);
        }

        /// <summary>All the user's pictures of the media property (MyPix), opening in the light box.</summary>
        public static string GetPhotosLinks(UserInfo user, Hashtable settings)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string picture in mediaValues(user, "MyPix"))
                sb.Append(photoAnchor(user, picture, settings));
            return sb.ToString();
        }

        private static string photoAnchor(UserInfo user, string picture, Hashtable settings)
        {
            string src = HttpUtility.HtmlAttributeEncode(Globals.ResolveUrl(picture));
            int width = int.Parse(GetSettings(Const._sett_Thumb_Width, settings));
            return "<a href=\"" + src + "\" rel=\"lightbox-" + user.UserID + "\"><img src=\"" + src + "\"" + (width > 0 ? " width=\"" + width + "\"" : "") + " border=\"0\" /></a>";
        }

        /// <summary>The links that open the user's videos (MyVideo) in the media window.</summary>
        public static string GetVidLinks(UserInfo user)
        {
            return mediaLinks(user, "MyVideo");
        }

        /// <summary>The links that open the user's audio (MyAudio) in the media window.</summary>
        public static string GetAudLinks(UserInfo user)
        {
            return mediaLinks(user, "MyAudio");
        }

        private static string mediaLinks(UserInfo user, string dataType)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string file in mediaValues(user, dataType))
            {
                sb.Append("<a href=\"javascript:void(0);\" onclick=\"window.radopen('" + HttpUtility.JavaScriptStringEncode(Globals.ResolveUrl(file)) + "', 'VidWindow'); return false;\">" +
                          HttpUtility.HtmlEncode(Path.GetFileName(file)) + "</a> ");
            }
            return sb.ToString();
        }

        /// <summary>The files of the user's media property of the data type (the property holds them separated by ';').</summary>
        private static string[] mediaValues(UserInfo user, string dataType)
        {
            string property = GetPropertyNameByDataType(user.PortalID, dataType);
            if (string.IsNullOrEmpty(property))
                return new string[0];
            return user.Profile.GetPropertyValue(property).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string FormatEmail(string email)
        {
            return HtmlUtils.FormatEmail(email);
        }

        #endregion

        #region vCard

        /// <summary>
        /// The user's vCard: the vCard template (templates/vCard/name) with each [field] filled as
        /// the directory's templates are (user columns and profile properties).
        /// </summary>
        public static string GenerateVcard(UserInfo user, string template, Hashtable settings)
        {
            if (string.IsNullOrEmpty(template))
                template = GetSettings(Const._sett_VCard_Template, settings);
            string text = File.ReadAllText(HttpContext.Current.Server.MapPath(Const._path_Module + "templates/vCard/" + Path.GetFileName(template)));
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"\[\w+\s*\w*\]");
            foreach (System.Text.RegularExpressions.Match m in r.Matches(text))
            {
                string field = m.Value.Trim('[', ']');
                text = text.Replace(m.Value, GetProfValue(field, user, settings));
            }
            return text;
        }

        #endregion

        #region Files and folders

        /// <summary>Lists the files of the folder with the extension (name as text and value).</summary>
        public static void BindDataFromFolder(ListControl lst, string folder, string extension, bool addEmpty)
        {
            lst.Items.Clear();
            if (addEmpty)
                lst.Items.Add(new ListItem("", ""));
            if (!Directory.Exists(folder))
                return;
            string[] files = Directory.GetFiles(folder, "*." + extension);
            Array.Sort(files);
            foreach (string file in files)
                lst.Items.Add(new ListItem(Path.GetFileName(file), Path.GetFileName(file)));
        }

        public static void DeleteTemplate(string name, string folder)
        {
            string file = Path.Combine(folder, Path.GetFileName(name));
            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>The application-relative path of a physical path of the site.</summary>
        public static string GetVirtualPath(string physicalPath)
        {
            string root = HttpRuntime.AppDomainAppPath.TrimEnd('\\', '/');
            string path = physicalPath.Substring(root.Length).Replace("\\", "/");
            return "~" + (path.StartsWith("/") ? path : "/" + path);
        }

        /// <summary>The folder of the exports (created when missing).</summary>
        public static string ReturnFolderPath(string subfolderName)
        {
            string folder = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UDM.GridView\\Export\\" + (string.IsNullOrEmpty(subfolderName) ? "" : subfolderName + "\\");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        }

        public static string ReturnLicenseFolderName()
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UDM.GridView\\Config\\";
        }

        public static string ReturnLicenseKeyFileName()
        {
            return ReturnLicenseFolderName() + Const._c_LicenseKeyFileName;
        }

        public static void Serialize(string file, object o)
        {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (StreamWriter sw = File.CreateText(file))
                serializer.Serialize(sw, o);
        }

        public static object Deserialize(string file, object o)
        {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (StreamReader sr = File.OpenText(file))
                return serializer.Deserialize(sr);
        }

        #endregion

        #region Aliases and resources

        /// <summary>The portal alias that the address starts with (the host, and a child portal's folder where there is one).</summary>
        public static string ReturnAliasFromUrl(string inputUrl, string pScheme, bool replaceScheme)
        {
            string alias = "";
            PortalAliasInfo first = null;
            foreach (string part in inputUrl.Split('/'))
            {
                if (part.Contains("http") || string.IsNullOrEmpty(part))
                    continue;
                alias = alias == "" ? part : alias + "/" + part;
                if (first == null)
                {
                    first = PortalAliasController.Instance.GetPortalAlias(alias);
                }
                else
                {
                    if (PortalAliasController.Instance.GetPortalAlias(alias) == null)
                        alias = alias.Substring(0, alias.Length - part.Length - 1);
                    break;
                }
            }
            if (replaceScheme)
                alias = alias.Replace(pScheme + "://", "");
            return alias;
        }

        public static string ReturnProperAlias(HttpRequest request)
        {
            return ReturnAliasFromUrl(request.Url.AbsoluteUri, request.Url.Scheme, true);
        }

        /// <summary>A text of the directory's shared resources (App_LocalResources/UDM_GlobalResources.resx).</summary>
        public static string GetGlobalResource(string key)
        {
            return Localization.GetString(key, Globals.ResolveUrl(Const._path_Module + "App_LocalResources/UDM_GlobalResources"));
        }

        #endregion
    }
}
