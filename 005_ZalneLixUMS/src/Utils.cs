/*
 * Static helpers for a DotNetNuke user-management module. They build field lists for drop-downs
 * and text templates, select items in list controls, and add or remove role memberships. They also
 * zip and unzip byte buffers, turn grid filter choices into condition strings, fill UserInfo
 * objects from data readers, and work out portal aliases and dated working folders. Most methods
 * stand alone but read HttpContext.Current or HttpRuntime, so they expect to run inside the web
 * application. The tab-to-alias map kept in the application cache is the one piece of state shared
 * across calls. ReturnProperAlias combines ReturnAliasFromUrl and ReturnPortalAliasByTabId, and
 * FillUserCollection reads every row through FillUserInfo.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace ZalneLix.UMS
{
    /// <summary>
    /// Declared abstract and holds only static members, so it is used through the type name and
    /// never instantiated directly.
    /// </summary>
    public abstract class Utils
    {
		#region DropDown Lists
        /// <summary>
        /// Writes val into column 0 and localizedVal into column 1, so ret needs at least two
        /// columns, as BuildDataSource creates them.
        /// </summary>
        public static void AddRow(string val, string localizedVal, DataTable ret)
        {
            DataRow r = ret.NewRow();
            r[0] = val;
            r[1] = localizedVal;
            ret.Rows.Add(r);
        }
        /// <summary>
        /// Rows come in a fixed order: six built-in user fields, then the portal's profile property
        /// names in the order the ProfileController returns them, then IsDeleted and IsAuthorized.
        /// </summary>
        public static DataTable BuildDataSource(bool addEmptyRow, int portalID)
        {
            DataTable ret = new DataTable("PROFILE_PROPERTIES");

            DataColumn dtc = new DataColumn("name", typeof(String));
            ret.Columns.Add(dtc);

            dtc = new DataColumn("localization", typeof(String));
            ret.Columns.Add(dtc);

            ProfilePropertyDefinitionCollection ppdc = ProfileController.GetPropertyDefinitionsByPortal(portalID, false, false);

            // These values must match the names SetSearchVariablesForPredefTemplate checks, such
            // as "User Name" and "LastLogin Date"; renaming one here makes a saved filter on it
            // fall into the profile-property branch.
            AddRow("User Name", "User Name", ret);
            AddRow("Display Name", "Display Name", ret);
            AddRow("Email", "Email", ret);
            AddRow("Create Date", "Create Date", ret);
            AddRow("LastLogin Date", "LastLogin Date", ret);
            AddRow("LastModifiedOnDate", "LastModifiedOnDate", ret);

            foreach (ProfilePropertyDefinition ppd in ppdc)
            {
                // A profile property's raw name serves as both value and text; unlike
                // GetProfileProperties, no localization is applied here.
                AddRow(ppd.PropertyName, ppd.PropertyName, ret);
            }
            // The value has no space while the display text has one; the value is the string later
            // compared in SetSearchVariablesForPredefTemplate.
            AddRow("IsDeleted", "Is Deleted", ret);
            AddRow("IsAuthorized", "Is Authorized", ret);
            return ret;
        }
        /// <summary>
        /// Replaces the list's items with every portal the PortalController returns; no text or
        /// value field is set here, so the control's own DataTextField and DataValueField decide
        /// what is shown.
        /// </summary>
        public static void BindPortals(DropDownList ddl)
        {
            PortalController pc = new PortalController();
            ddl.DataSource = pc.GetPortals();
            ddl.DataBind();
        }
        /// <summary>
        /// Assigns SelectedValue only when a matching item exists, because ASP.NET raises an
        /// exception for a value that is not in the list; otherwise the current selection is left
        /// as it is.
        /// </summary>
        public static void SelectDropDownValue(ListControl ddl, string value)
        {
            if (ddl.Items.FindByValue(value) != null)
            {
                ddl.SelectedValue = value;
            }
        }
		/// <summary>
		/// Builds an HTML list of placeholder tokens, one per line ending in "&lt;br /&gt;": portal
		/// tokens, user tokens, one token per profile property, then a "User Role:" block. For a
		/// portal with one property "City", "[City]&lt;br /&gt;" follows
		/// "[LastModifiedOnDate]&lt;br /&gt;", then a blank line and the role tokens.
		/// </summary>
		public static string BuildFieldTemplate(int portalId)
        {
            ProfilePropertyDefinitionCollection ppdc = ProfileController.GetPropertyDefinitionsByPortal(portalId, false, false);
            string templateFields = string.Empty;
            templateFields += "[PortalName]<br />";
            templateFields += "[PortalDescription]<br />";
            templateFields += "[PortalEmail]<br />";
            templateFields += "[UserID]<br />";
            templateFields += "[User Name]<br />";
            templateFields += "[Display Name]<br />";
            templateFields += "[Email]<br />";
            templateFields += "[Password] <font color='red'>*</font><br />";
            templateFields += "[Create Date]<br />";
            templateFields += "[LastLogin Date]<br />";
            templateFields += "[LastModifiedOnDate]<br />";
            foreach (ProfilePropertyDefinition ppd in ppdc)
            {
                templateFields += "[" + ppd.PropertyName + "]<br />";
            }
            templateFields += "<br />User Role:<br />";
            templateFields += "[URName_RN] *<br />";
            templateFields += "[URDescription_RN] *<br />";
            templateFields += "[UREffectiveDate_RN] *<br />";
            templateFields += "[URExpiryDate_RN] *<br />";
            return templateFields;
        }
        /// <summary>
        /// Puts a prompt item ahead of the template list, with text from the SelectTemplate
        /// resource and value "-1", then binds the combined list to the control.
        /// </summary>
        public static void BindEmailTemplates(string path, int portalID, ListControl ddl)
        {
            ArrayList templates = GetTemplates(path, portalID);
            templates.Insert(0, (new ListItem(GetGlobalResource("SelectTemplate"), "-1")));
            ddl.DataSource = templates;
            ddl.DataBind();
        }

        #endregion
        #region Common functions
        /// <summary>
        /// Any name already containing "~" is returned unchanged. Other names get the module's
        /// DesktopModules folder prefixed with backslashes, so "edit.gif" becomes that folder path
        /// ending in "\edit.gif". A null name throws when ToUpper is called.
        /// </summary>
        public static string FormatImageURL(string imageName)
        {
            string finalName = imageName;
            try
            {
                if (finalName.ToUpper().IndexOf("~") == -1)
                    finalName = "~\\DesktopModules\\ZalneLix.UMS\\" + finalName;
                return finalName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The portal ID is appended straight to templatesPath, so the path must end with a
        /// separator: "~/Templates/" and portal 3 map to "~/Templates/3/". A missing folder gives
        /// an empty list.
        /// </summary>
        public static ArrayList GetTemplates(string templatesPath, int portalID)
        {
            ArrayList alTemplates = new ArrayList();

            string portalTemplatesPath = System.Web.HttpContext.Current.Server.MapPath(templatesPath + portalID + "/");

            if (!Directory.Exists(portalTemplatesPath)) return alTemplates;

            string[] fileEntries = Directory.GetFiles(portalTemplatesPath);
            foreach (string fileName in fileEntries)
            {
                // Only ".tpl" files are kept, matched without regard to case. The name without its
                // extension is both text and value, in the order Directory.GetFiles returns them.
                if (Path.GetExtension(fileName).ToLower() == ".tpl")
                    alTemplates.Add(new ListItem(Path.GetFileNameWithoutExtension(fileName), Path.GetFileNameWithoutExtension(fileName)));
            }
            return alTemplates;
        }
        /// <summary>
        /// Throws when the role name is unknown in the portal, and does nothing when the user is
        /// not in the role, so calling it twice is harmless.
        /// </summary>
        public static void RemoveUserFromRole(int portalId, int userId, string roleName)
        {
            var rc = new RoleController();
            var ri = rc.GetRoleByName(portalId, roleName);
            if (ri == null)
                throw new Exception(String.Format("Role {0} not found in current portal", roleName));
            var ui = rc.GetUserRole(portalId, userId, ri.RoleID);
            if (ui != null)
                rc.DeleteUserRole(portalId, userId, ri.RoleID);
        }
        /// <summary>
        /// Throws for an unknown role name and adds the membership only when the user does not
        /// already hold it, so repeated calls never create duplicates.
        /// </summary>
        public static void AddUserToRole(int portalId, int userId, string roleName)
        {
            var rollController = new RoleController();
            var role = rollController.GetRoleByName(portalId, roleName);
            if (role == null)
                throw new Exception(String.Format("Role {0} not found in current portal", roleName));

            // GetUserRole returns null when the user is not in the role, and that is the only case
            // that reaches AddUserRole; both effective and expiry dates are passed as
            // Null.NullDate.
            RoleInfo roleInfo = rollController.GetUserRole(portalId, userId, role.RoleID);
            if (roleInfo == null)
                // specify expiry date as null (not as maxvalue) for avoiding DB NULL constraint violation 
                rollController.AddUserRole(portalId, userId, role.RoleID, Null.NullDate, Null.NullDate);
        }
        /// <summary>
        /// An unknown user name gives false instead of an error.
        /// </summary>
        public static bool UserIsSuperUser(int portalId, string userName)
        {
            bool superUser = false;

            UserInfo ui = UserController.GetUserByName(portalId, userName);
            if (ui != null)
                superUser = ui.IsSuperUser;
            return superUser;
        }
        /// <summary>
        /// Follows the first part of BuildDataSource's order but leaves out IsDeleted and
        /// IsAuthorized. The text is localized through GetColumnLocalized while the value stays the
        /// raw name, so values still match the names used elsewhere.
        /// </summary>
        public static ArrayList GetProfileProperties(int portalID)
        {
            ProfilePropertyDefinitionCollection ppdc = ProfileController.GetPropertyDefinitionsByPortal(portalID, false, false);
            ArrayList alProperties = new ArrayList();

            ListItem li = new ListItem(GetColumnLocalized("User Name", portalID), "User Name");
            alProperties.Add(li);

            li = new ListItem(GetColumnLocalized("Display Name", portalID), "Display Name");
            alProperties.Add(li);

            li = new ListItem(GetColumnLocalized("Email", portalID), "Email");
            alProperties.Add(li);

            li = new ListItem(GetColumnLocalized("Create Date", portalID), "Create Date");
            alProperties.Add(li);

            li = new ListItem(GetColumnLocalized("LastLogin Date", portalID), "LastLogin Date");
            alProperties.Add(li);

            li = new ListItem(GetColumnLocalized("LastModifiedOnDate", portalID), "LastModifiedOnDate");
            alProperties.Add(li);

            foreach (ProfilePropertyDefinition ppd in ppdc)
            {
                li = new ListItem(GetColumnLocalized(ppd.PropertyName, portalID), ppd.PropertyName);
                alProperties.Add(li);
            }
            return alProperties;
        }
        /// <summary>
        /// Looks for the portal's own profile resource file; for portal 0 this is
        /// "~/Admin/Users/App_LocalResources/Profile.ascx.Portal-0.resx", with keys like
        /// "ProfileProperties_City". The column name itself is returned when the file is missing or
        /// the entry is empty. Every call checks the disk once.
        /// </summary>
        public static string GetColumnLocalized(string columnName, int portalID)
        {
            string ret = columnName;
            string resFile = ("~/Admin/Users/App_LocalResources/Profile.ascx.Portal-" + portalID + ".resx");
            if (File.Exists(System.Web.HttpContext.Current.Server.MapPath(resFile)))
            {
                string val = Localization.GetString("ProfileProperties_" + columnName, resFile);
                if (!String.IsNullOrEmpty(val))
                    ret = val;
            }
            return ret;
        }
        /// <summary>
        /// Returns true for authenticated users. Other users are sent to Access Denied unless the
        /// URL contains "showlogin=1", matched with its case. Because the redirect ends the
        /// response, false is returned normally only in the showlogin case.
        /// </summary>
        public static bool CheckAuthorization(PortalModuleBase page)
        {
            if (System.Web.HttpContext.Current.User.Identity.IsAuthenticated)
                return true;
            if (page.Request.Url.ToString().IndexOf("showlogin=1") == -1)
                RedirectToAccessDenied(page);
            return false;
        }
        /// <summary>
        /// Joins the exception's source, message, target method and stack trace with "&lt;br&gt;"
        /// so the text can be shown as HTML.
        /// </summary>
        public static string GetErrorFullInfo(Exception ex)
        {
            return "SOURCE: " + ex.Source + "<br>MESSAGE: " + ex.Message + "<br>TARGETSITE: " + ex.TargetSite + "<br>STACKTRACE: " + ex.StackTrace;
        }
        
        #endregion
        #region Zip/Unzip
        /// <summary>
        /// buffers[i] must be a byte array and is stored under the name filesToZip[i], so
        /// filesToZip needs at least as many entries as buffers. The target folder is created when
        /// missing, and an existing ZIP file is overwritten by File.Create.
        /// </summary>
        public static long ZipFile(object[] buffers, string[] filesToZip, string fileZIP)
        {
            string pathZIP = Path.GetDirectoryName(fileZIP);
            if (!Directory.Exists(pathZIP))
            {
                Directory.CreateDirectory(pathZIP);
            }
            //  create ZIP file
            var zipStream = new ZipOutputStream(File.Create(fileZIP));
            // SharpZipLib levels run from 0 (store) to 9 (best compression).
            zipStream.SetLevel(6);  // 6: compression ratio
            for (var i = 0; i < buffers.Length; i++)
            {
                var buffer = (byte[])buffers[i];
                // add each file to ZIP
                zipStream.PutNextEntry(addFileToZip((byte[])buffers[i], filesToZip[i]));
                zipStream.Write(buffer, 0, buffer.Length);
            }

            // Finish writes the archive's closing directory, so it must come before Length is read
            // for the returned size to include it; Close then closes the file.
            zipStream.Finish();

            //return zip file size
            long size = zipStream.Length;
            zipStream.Close();
            return size;
        }
        /// <summary>
        /// Fills in the entry's size and CRC-32 from the whole buffer before the data is written,
        /// and stamps it with the current local time. The name is used as given, so a path in it
        /// becomes a folder path inside the archive.
        /// </summary>
        private static ZipEntry addFileToZip(byte[] buffer, string fileNameToZip)
        {
            var entry = new ZipEntry(fileNameToZip)
            {
                DateTime = DateTime.Now,
                Size = buffer.Length
            };
            var crc = new Crc32();
            crc.Reset();
            crc.Update(buffer);
            entry.Crc = crc.Value;
            return entry;

        }
        /// <summary>
        /// Throws ApplicationException when the file is missing. Files are extracted into the
        /// folder that holds the ZIP, and the entry names written are returned.
        /// </summary>
        public static string[] UnZipFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new ApplicationException("File zip not found in path: " + filePath);
            }
            string[] files;
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                files = UnZipFile(fileStream, Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar);
            }
            return files;
        }
        /// <summary>
        /// dirForFiles is joined to each name by plain concatenation, so it must end with a
        /// separator. Entries are flattened to their file name: "a/b/c.txt" is written as "c.txt".
        /// Same-named files from different folders overwrite each other, the last one winning.
        /// </summary>
        public static string[] UnZipFile(Stream stream, string dirForFiles)
        {
            var zipStream = new ZipInputStream(stream);

            ArrayList alFiles = new ArrayList();

            ZipEntry entry;

            while ((entry = zipStream.GetNextEntry()) != null)
            {
                string fileName = Path.GetFileName(entry.Name);

                // Every entry is recorded before the directory check, so folder entries appear in
                // the result as empty strings.
                alFiles.Add(fileName);

                // A folder entry's name ends with "/", so Path.GetFileName returns an empty string
                // and nothing is created for it.
                if (fileName == String.Empty)
                {
                    continue;       // is directory
                }
                // File.Create overwrites an existing file of the same name without warning.
                FileStream streamWriter = File.Create(dirForFiles + fileName);

                var data = new byte[2048];
                // Copies in 2048-byte chunks; Read returns 0 at the end of the current entry,
                // which ends this loop and moves on to the next entry.
                while (true)
                {
                    int size = zipStream.Read(data, 0, data.Length);
                    if (size > 0)
                        streamWriter.Write(data, 0, size);
                    else
                        break;
                }
                streamWriter.Close();
            }
            zipStream.Close();
            var files = new string[alFiles.Count];
            alFiles.CopyTo(files);
            return files;
        }


        #endregion
        #region Forms
        /// <summary>
        /// Finds the token "p{portalID}_o{index}_" and returns the text after it up to the next
        /// "|". With "p0_o1_ASC|p0_o2_DESC|", portal 0 and index 1, the substring starts at
        /// "p0_o1_ASC", the token is removed, and "ASC" is returned.
        /// </summary>
        public static string GetOrderOperatorFromTemplate(string templateField, int portalID, int index)
        {
            string operatorField = string.Empty;
            string operatorID = "p" + portalID + "_o" + index + "_";

            // When the template is empty or lacks the token, an empty string is returned.
            if (!string.IsNullOrEmpty(templateField) && templateField.Contains(operatorID))
            {
                operatorField = templateField.Substring(templateField.IndexOf(operatorID));
                operatorField = operatorField.Replace(operatorID, "");
                // A matched token with no "|" after it makes IndexOf return -1, and Remove then
                // throws ArgumentOutOfRangeException.
                operatorField = operatorField.Remove(operatorField.IndexOf("|"));
            }
            return operatorField;
        }
        /// <summary>
        /// Splits on "_" and parses the part at index, so "n_5_7" with index 2 gives 7. A
        /// non-numeric part throws FormatException, and an index past the last part throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static int GetIDFromNodeID(string nodeID, int index)
        {
            var IDs = nodeID.Split('_');
            return (int.Parse(IDs[index]));
        }
        /// <summary>
        /// Passing true ends the response, so code that follows this call in the caller does not
        /// run.
        /// </summary>
        public static void RedirectToAccessDenied(PortalModuleBase page)
        {
            page.Response.Redirect(Globals.NavigateURL("Access Denied"), true);
        }

        #endregion
        #region Miscellaneous
        /// <summary>
        /// Reads the key from the module's shared global resource file, resolved to an
        /// application-relative URL; the result is whatever Localization.GetString returns for that
        /// key.
        /// </summary>
        public static string GetGlobalResource(string key)
        {
            string localResourceFile = Globals.ResolveUrl("~/DesktopModules/ZalneLix.UMS/UI/App_LocalResources/UMS_GlobalResources");
            return Localization.GetString(key, localResourceFile);
        }
        /// <summary>
        /// Every entry is logged with the general-exception type whatever the source. source
        /// becomes the property name and message its value.
        /// </summary>
        public static void LogEvent(string source, string message)
        {
            EventLogController objEv = new EventLogController();
            LogInfo objEventLogInfo = new LogInfo();
            objEventLogInfo.LogTypeKey = EventLogController.EventLogType.GENERAL_EXCEPTION.ToString();
            
            objEventLogInfo.AddProperty(
                source,
                message);
            
            objEv.AddLog(objEventLogInfo);
            
        }
        /// <summary>
        /// A stored module setting wins. Otherwise the value comes from
        /// Consts._defaultModuleSettings, and a null there becomes an empty string.
        /// </summary>
        public static string GetModuleSettings(string key, Hashtable settings)
        {
            if (settings[key] != null)
            {
                return settings[key].ToString();
            }
            return Consts._defaultModuleSettings[key] ?? string.Empty;
        }
        #endregion
        /// <summary>
        /// Replaces every character that is invalid in file names or paths with "_", so "a:b|c"
        /// becomes "a_b_c". The set is escaped so it can sit inside a regex character class, and a
        /// null input throws.
        /// </summary>
        public static string CheckInvalidCharacters(string input)
        {
            string regexSearch = new string(Path.GetInvalidFileNameChars()) +
                                 new string(Path.GetInvalidPathChars());
            var r = new Regex(string.Format("[{0}]", Regex.Escape(regexSearch)));
            input = r.Replace(input, "_");

            return input;
        }
        /// <summary>
        /// Clears the current selection first so only one item ends up selected. When selVal is not
        /// found, false is returned and nothing stays selected, unlike SelectDropDownValue.
        /// </summary>
        public static bool ddlSelectItem(DropDownList ddl, string selVal)
        {
            ddl.ClearSelection();
            ListItem desiredItem = ddl.Items.FindByValue(selVal);
            if (desiredItem != null)
            {
                desiredItem.Selected = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same as ddlSelectItem but matches the item text exactly, with case.
        /// </summary>
        public static bool ddlSelectItemByText(DropDownList ddl, string selVal)
        {
            ddl.ClearSelection();
            ListItem desiredItem = ddl.Items.FindByText(selVal);
            if (desiredItem != null)
            {
                desiredItem.Selected = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Null or empty text returns false without clearing the current selection. Otherwise the
        /// first item whose text matches without regard to case (ToUpper in the current culture) is
        /// selected.
        /// </summary>
        public static bool ddlSelectItemByTextEx(DropDownList ddl, string selVal)
        {
            if (string.IsNullOrEmpty(selVal))
                return false;
            ddl.ClearSelection();
            var desiredItem = ddl.Items.Cast<ListItem>().FirstOrDefault(w => w.Text.ToUpper() == selVal.ToUpper());
            if (desiredItem != null)
            {
                desiredItem.Selected = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Does not clear earlier selections, so repeated calls add items to a multi-choice list.
        /// </summary>
        public static bool chklstSelectItem(CheckBoxList ddl, string selVal)
        {
            ListItem desiredItem = ddl.Items.FindByValue(selVal);
            if (desiredItem != null)
            {
                desiredItem.Selected = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// True only when web.config registers a profile provider named UMSProfileProvider under
        /// configuration/dotnetnuke/profiles/providers; it tests that the entry exists, not which
        /// provider is the default.
        /// </summary>
        public static bool CheckUMSEnabled()
        {
            string filePath = Globals.ApplicationMapPath + "\\web.config";
            var xdoc = new System.Xml.XmlDocument();
            // we cannot use standard "xdoc.Load(filePath);" here, 
            // cause it will lock that file, and it will be impossible to delete it (if changing from some other provider to UMS in the Providers section).
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                bool umsFound = false;
                xdoc.Load(fs);
                System.Xml.XmlNode nd = xdoc.SelectSingleNode("//configuration/dotnetnuke/profiles/providers/add[@name='UMSProfileProvider']");
                if (nd != null)
                {
                    umsFound = true;
                }
                return umsFound;
            }
            finally
            {
                // also we must ensure closing file stream
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Reads the reader to its end, passing false so FillUserInfo leaves it open between rows.
        /// Any error is logged and the users read so far are returned. The reader is always closed
        /// in the finally block.
        /// </summary>
        public static ArrayList FillUserCollection(int portalId, IDataReader dr)
        {
            var arr = new ArrayList();
            try
            {
                while (dr.Read())
                {
                    UserInfo ui = FillUserInfo(portalId, dr, false);
                    arr.Add(ui);
                }
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
            }
            finally
            {
                CBO.CloseDataReader(dr, true);
            }
            return arr; //return the collection
        }
        /// <summary>
        /// With closeDataReader false the caller has already moved to a row, and that row is used.
        /// With true, the method reads one row itself and fills the user only when the first column
        /// is named UserID. When nothing is filled, null is returned.
        /// </summary>
        private static UserInfo FillUserInfo(int portalId, IDataReader dr, bool closeDataReader)
        {
            UserInfo objUserInfo = null;

            try
            {
                var bConnectionOpen = true;

                if (closeDataReader)
                {
                    bConnectionOpen = false;
                    //The orginal datareader passed into the function may not be from the vw_Users view
                    //it may be a procedure such as Registration.FetchUser in the Portals module. We need to
                    //check that we really have a vw_Users datareader and not once from anohter query          
                    if (dr.Read())
                    {
                        if (string.Equals(dr.GetName(0), "UserID", StringComparison.InvariantCultureIgnoreCase))
                        {
                            bConnectionOpen = true;
                        }
                    }
                }
                if (bConnectionOpen)
                {
                    objUserInfo = new UserInfo();
                    //populate the UserInfo object
                    objUserInfo.PortalID = Null.SetNullInteger(dr["PortalID"]);
                    objUserInfo.IsSuperUser = Null.SetNullBoolean(dr["IsSuperUser"]);
                    objUserInfo.UserID = Null.SetNullInteger(dr["UserID"]);
                    objUserInfo.FirstName = Null.SetNullString(dr["FirstName"]);
                    objUserInfo.LastName = Null.SetNullString(dr["LastName"]);
                    objUserInfo.DisplayName = Null.SetNullString(dr["DisplayName"]);
                    // IsDeleted is read only when the reader's schema has that column, so result
                    // sets without it still load.
                    if (dr.GetSchemaTable().Select("ColumnName = 'IsDeleted'").Length > 0)
                        objUserInfo.IsDeleted = Null.SetNullBoolean(dr["IsDeleted"]);

                    objUserInfo.AffiliateID = Null.SetNullInteger(Null.SetNull(dr["AffiliateID"], objUserInfo.AffiliateID));
                    objUserInfo.Username = Null.SetNullString(dr["Username"]);
                    // Membership is loaded before the lines below set UpdatePassword and Approved
                    // from the row, so the row's values are the ones kept.
                    UserController.GetUserMembership(objUserInfo);
                    objUserInfo.Email = Null.SetNullString(dr["Email"]);
                    objUserInfo.Membership.UpdatePassword = Null.SetNullBoolean(dr["UpdatePassword"]);
                    // For superusers, Approved keeps what GetUserMembership loaded; only other
                    // users take it from the Authorised column.
                    if (!objUserInfo.IsSuperUser) objUserInfo.Membership.Approved = Null.SetNullBoolean(dr["Authorised"]);
                    // A row without a portal gets the portalId argument, so every returned user
                    // carries a portal.
                    if (objUserInfo.PortalID == Null.NullInteger)
                    {
                        objUserInfo.PortalID = portalId;
                    }
                }
            }
            finally
            {
                // The reader is closed only when closeDataReader is true, which keeps it open for
                // FillUserCollection's loop.
                CBO.CloseDataReader(dr, closeDataReader);
            }

            return objUserInfo;
        }
        /// <summary>
        /// Builds one condition in parentheses from a field, an operator name and a value. Single
        /// quotes in the value are doubled, so "Email", "Contains" and "o'neil" give "(Email LIKE
        /// '%o''neil%')". The field name goes in unchanged.
        /// </summary>
        public static string ParseDNNGridFilter(string searchField, string searchFilterOperator,string searchValue){
            
            if (searchValue != null)
                searchValue = searchValue.Replace("'", "''");

            switch (searchFilterOperator)
            {
                case "Contains":
                    return string.Format("({0} LIKE '%{1}%')", searchField, searchValue);
                case "DoesNotContain":
                    return string.Format("({0} NOT LIKE '%{1}%')", searchField, searchValue);
                case "StartsWith":
                    return string.Format("({0} LIKE '{1}%')", searchField, searchValue);
                case "EndsWith":
                    return string.Format("({0} LIKE '%{1}')", searchField, searchValue);
                case "EqualTo":
                    return string.Format("({0} = '{1}')", searchField, searchValue);
                case "NotEqualTo":
                    return string.Format("({0} <> '{1}')", searchField, searchValue);
                case "GreaterThan":
                    return string.Format("({0} > '{1}')", searchField, searchValue);
                case "LessThan":
                    return string.Format("({0} < '{1}')", searchField, searchValue);
                case "GreaterThanOrEqualTo":
                    return string.Format("({0} >= '{1}')", searchField, searchValue);
                case "LessThanOrEqualTo":
                    return string.Format("({0} <= '{1}')", searchField, searchValue);
                // The empty and null tests ignore searchValue and use only the field.
                case "IsEmpty":
                    return string.Format("({0} = '')", searchField);
                case "NotIsEmpty":
                    return string.Format("({0} <> '')", searchField);
                case "IsNull":
                    return string.Format("({0} IS NULL)", searchField);
                case "NotIsNull":
                    return string.Format("(NOT ({0} IS NULL))", searchField);
                // An unknown operator name gives an empty string, so the caller gets no condition.
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Combines the application root, the module folder, the configuration folder name from
        /// Consts and a fixed file name.
        /// </summary>
        public static string ReturnLicenseKeyFileName()
        {
            return System.Web.HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UMS\\" + ZalneLix.UMS.Tools.Consts._c_CONFIGURATION_FOLDERNAME + "\\umslic.rgv";
        }
        /// <summary>
        /// o is used only for its runtime type and must not be null; the newly read object is
        /// returned rather than filled into o.
        /// </summary>
        public static object Deserialize(string file, object o)
        {
            var s = new XmlSerializer(o.GetType());
            StreamReader sr = File.OpenText(file);
            o = s.Deserialize(sr);
            sr.Close();
            return o;
        }
        /// <summary>
        /// File.CreateText replaces any existing file, so the file holds only the newly serialized
        /// object.
        /// </summary>
        public static void Serialize(string file, object o)
        {
            var s = new XmlSerializer(o.GetType());
            StreamWriter fs = File.CreateText(file);
            s.Serialize(fs, o);
            fs.Flush();
            fs.Close();
        }
        /// <summary>
        /// Starts from the alias found in the request URL with the scheme removed. When a tabid
        /// query value parses, the tab's cached alias, lowercased, replaces it, provided it is not
        /// empty.
        /// </summary>
        public static string ReturnProperAlias(System.Web.HttpRequest request)
        {
            var alias = request.Url.AbsoluteUri;
            var tabId = -1;
            // TryParse sets 0 on failure, so tabId is set to Null.NullInteger, which is -1, to
            // skip the tab lookup below.
            if (!int.TryParse(request.QueryString["tabid"], out tabId))
                tabId = Null.NullInteger;
            var domain = ReturnAliasFromUrl(alias, request.Url.Scheme, true);
            
            if (tabId != -1)
            {
                var alias2 = ReturnPortalAliasByTabId(tabId).ToLower();
                if (!string.IsNullOrEmpty(alias2))
                    domain = alias2;
            }

            return domain;
        }
        public static string ReturnAliasFromUrl(string inputUrl, string pScheme, bool replaceScheme)
        {
            string alias = "";
            var urlParts = inputUrl.Split(Convert.ToChar("/"));
            PortalAliasInfo pai = null;
            PortalAliasInfo pai2 = null;

            if (urlParts.Length > 0)
            {
                foreach (var str in urlParts)
                {
                    if (!(str.Contains("http") | string.IsNullOrEmpty(str)))
                    {
                        if (alias == "")
                            alias = str;
                        else
                            alias = alias + "/" + str;

                        // Before any alias matches, each longer candidate replaces the lookup
                        // result, so an unmatched URL returns all its non-empty parts joined
                        // without the scheme.
                        if (pai == null)
                        {
                            pai = ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAlias(alias);
                        }
                        else
                        {
                            pai2 = ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAlias(alias);
                            if (pai2 != null)
                            {
                                break;
                            }
                            else
                            {
                                alias = alias.Replace("/" + str, "");
                                break;
                            }
                        }
                    }
                }
            }
            if (replaceScheme)
                alias = alias.Replace(pScheme + "://", "");

            return alias;
        }
        /// <summary>
        /// Returns the domain alias for a tab from a tab-to-alias map kept in the application
        /// cache. It is loaded from ZalneLix_UMS_GetDomainAliasByTabs and keyed by the tab ID as a
        /// string. A tab missing from a cached map forces a full reload, so an unknown tab reloads
        /// on every call and finally yields "".
        /// </summary>
        public static string ReturnPortalAliasByTabId(int tabId)
        {
            var hc = new System.Collections.Generic.Dictionary<string, string>();
            string s = tabId.ToString();

            if (System.Web.HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"] != null)
            {
                hc = (System.Collections.Generic.Dictionary<string, string>)System.Web.HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"];

                if (hc.ContainsKey(s))
                {
                    return hc[s];
                }
                else
                {
                    // The cached map is emptied and its cache entry removed so the reload below
                    // replaces both.
                    hc.Clear();
                    System.Web.HttpContext.Current.Cache.Remove("ZALNELIX_UMS_TabsPortalAlias_Cache");

                    IDataReader idr = DataProvider.Instance().ZalneLix_UMS_GetDomainAliasByTabs();
                    DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(idr);

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Dictionary.Add throws on a repeated TabID, so each tab must appear once
                        // in the result.
                        hc.Add(dr["TabID"].ToString(), dr["DomainAlias"].ToString());
                    }

                    // The map expires sixty minutes after it is loaded, with no sliding renewal.
                    var expire = System.DateTime.Now.AddMinutes(60);
                    // Added only when no other request has cached a map in the meantime.
                    if (System.Web.HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"] == null)
                        System.Web.HttpContext.Current.Cache.Add("ZALNELIX_UMS_TabsPortalAlias_Cache", hc, null, expire, System.TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                    if (hc.ContainsKey(s))
                    {
                        return hc[s];
                    }
                }
            }
            else
            {
                IDataReader idr = DataProvider.Instance().ZalneLix_UMS_GetDomainAliasByTabs();
                DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(idr);

                foreach (DataRow dr in dt.Rows)
                {
                    hc.Add(dr["TabID"].ToString(), dr["DomainAlias"].ToString());
                }

                var expire = System.DateTime.Now.AddMinutes(60);
                if (System.Web.HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"] == null)
                    System.Web.HttpContext.Current.Cache.Add("ZALNELIX_UMS_TabsPortalAlias_Cache", hc, null, expire, System.TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (hc.ContainsKey(s))
                {
                    return hc[s];
                }
            }

            return "";
        }
        /// <summary>
        /// Expects a bare file name. The format string has a space before the pattern, so
        /// "report.csv" becomes "report_", a space, eight digits for year, month and day, then
        /// ".csv".
        /// </summary>
        public static string ReturnFileNameWithTimestamp(string filenameIn)
        {
            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(filenameIn);
            string fileExtension = filenameIn.Replace(fileNameNoExt, "");
            return fileNameNoExt + "_" + string.Format("{0: yyyyMMdd}", System.DateTime.Now) + fileExtension;
        }
        /// <summary>
        /// Returns Download\&lt;subfolder&gt;\&lt;year&gt;\&lt;two-digit month&gt;\ under the
        /// module folder, creating it when missing; March gives "03". The path ends with a
        /// backslash so a file name can be appended.
        /// </summary>
        public static string ReturnFolderPath(string subfolderName)
        {
            string yearNumber;
            string month;
            string folder;
            yearNumber = DateTime.Now.Year.ToString();
            month = DateTime.Now.Month.ToString();
            if (DateTime.Now.Month < 10)
                month = "0" + month;
            folder = System.Web.HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UMS\\Download\\" + subfolderName + "\\" + yearNumber + "\\" + month + "\\";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            return folder;
        }
        /// <summary>
        /// Index 0 is treated like no selection, as a prompt item sits there, and any error also
        /// gives an empty string.
        /// </summary>
        public static string DdlGetSelectedText(DropDownList ddl)
        {
            try
            {
                if (ddl.SelectedIndex > 0)
                {
                    return ddl.Items[ddl.SelectedIndex].Text;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Same year and two-digit month layout as ReturnFolderPath, under the module's Logs
        /// folder.
        /// </summary>
        public static string ReturnLogsFolderPath()
        {
            string yearNumber;
            string month;
            string folder;
            yearNumber = DateTime.Now.Year.ToString();
            month = DateTime.Now.Month.ToString();
            if (DateTime.Now.Month < 10)
                month = "0" + month;
            folder = System.Web.HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UMS\\Logs\\" + yearNumber + "\\" + month + "\\";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            return folder;
        }
        /// <summary>
        /// Same layout again, under the module's ImportBackups folder.
        /// </summary>
        public static string ReturnImportBackupsFolderPath()
        {
            string yearNumber;
            string month;
            string folder;
            yearNumber = DateTime.Now.Year.ToString();
            month = DateTime.Now.Month.ToString();
            if (DateTime.Now.Month < 10)
                month = "0" + month;
            folder = System.Web.HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UMS\\ImportBackups\\" + yearNumber + "\\" + month + "\\";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            return folder;
        }
        /// <summary>
        /// filter must be "name;operator;value"; anything else, including a value that itself holds
        /// ";", leaves every ref argument unchanged. searchProfile becomes 0 for built-in user
        /// columns, 2 for their date columns, 4 for IsDeleted, 5 for IsLocked and 1 for any other
        /// name.
        /// </summary>
        public static void SetSearchVariablesForPredefTemplate(string filter, ref string searchName, ref string searchValue, ref string searchOperator, ref int searchProfile)
        {
            if (string.IsNullOrEmpty(filter))
                return;

            var splitFilter = filter.Split(';');
            if (splitFilter.Length != 3)
                return;

            searchName = splitFilter[0];
            searchValue = splitFilter[2];
            searchOperator = splitFilter[1];

            // The clear marker resets name and value but leaves the operator already set and
            // searchProfile as passed in.
            if (searchValue == "_#CLEAR#_")
            {
                searchName = null;
                searchValue = null;
                return;
            }

            if (searchName == "User Name" || searchName == "Display Name" || searchName == "Email" || searchName == "Create Date" || searchName == "LastLogin Date" || searchName == "IsAuthorized" || searchName == "LastModifiedOnDate")
            {
                searchProfile = 0;
                if (searchName == "Create Date" || searchName == "LastLogin Date" || searchName == "LastModifiedOnDate")
                {
                    searchProfile = 2;
                    // convert user friendly date into storage format 
                    // (otherwise, search will not work in this predefined case);
                    // a value that cannot be parsed is left as it is.
                    try
                    {
                        // the value is parsed as "en-US".
                        string cultureStr = "en-US";
                        var provider = new CultureInfo(cultureStr);
                        // Dates are read in US order, month first, and rewritten as "yyyy-MM-dd";
                        // only a FormatException is caught, leaving the text unchanged.
                        DateTime dt = DateTime.Parse(searchValue, provider);
                        searchValue = dt.ToString("yyyy-MM-dd");
                    }
                    catch (FormatException)
                    {
                    }
                }
                // Spaces are removed to give column names, so "LastLogin Date" becomes
                // "LastLoginDate", and IsAuthorized becomes the Authorised column that
                // FillUserInfo also reads.
                searchName = searchName.Replace(" ", "");
                if (searchName == "IsAuthorized")
                {
                    searchName = "Authorised";
                }
            }
            else
            {
                // IsDeleted and IsLocked return with their names unchanged.
                if (searchName == "IsDeleted")
                {
                    searchProfile = 4;
                    return;
                }

                if (searchName == "IsLocked")
                {
                    searchProfile = 5;
                    return;
                }

                searchProfile = 1;
            }
        }
    }
}
