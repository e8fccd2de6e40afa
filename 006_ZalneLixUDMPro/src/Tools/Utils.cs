/*
 * Static helpers used across the module, with no shared state, so each method can be called on its
 * own. Several read HttpContext.Current and only work inside a web request: the path helpers, the
 * IP lookup and tag stripping. Text helpers build page-name slugs: formatTitle runs
 * replaceNotAllowedChars and then ReplaceIllegalCharacters, so the second pass sees the first
 * pass's output. Other methods wrap DNN services (lists, profiles, folders, the data context) and
 * a Google Places lookup. setDefaultTableManagement and setDefaultSettings seed per-module rows
 * only when none exist, so a second call for the same module writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Contexts;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

namespace ZalneLix.UDM_Pro.Tools
{
    public class Utils
    {

        public static void ddlSelectItem(DropDownList ddl, string selVal)
        {
            // Clearing first leaves at most one item selected. When no item has selVal, nothing is
            // selected, and the DropDownList then renders its first item as selected.
            ddl.ClearSelection();
            ListItem listItem = ddl.Items.FindByValue(selVal);
            if (listItem != null)
            {
                listItem.Selected = true;
            }
        }

        /// <summary>
        /// Returns every bracketed token in template order, with brackets kept and duplicates
        /// repeated. A token is one word, optional whitespace and an optional second word. For
        /// example, "Hi [FirstName] [Last Name] [a b c]" yields "[FirstName]" and "[Last Name]"
        /// only. A null or empty template gives an empty list.
        /// </summary>
        public static List<string> GetFieldsFromTemplate(string templateText)
        {
            List<string> fieldsList = new List<string>();
            if (!string.IsNullOrEmpty(templateText))
            {
                //fields delimited with []
                Regex rx = new Regex(@"\[\w+\s*\w*\]");
                for (Match match = rx.Match(templateText); match.Success; match = match.NextMatch())
                {
                    fieldsList.Add(match.Value);
                }
            }
            return fieldsList;
        }

        /// <summary>
        /// Reads a public instance property by name, ignoring case. It returns the value's
        /// ToString(), or an empty string when the value is null. It returns null when anything
        /// throws: dInput is null, no such property exists (GetProperty returns null), or two
        /// properties differ only by case (ambiguous match). Callers must therefore tell null from
        /// empty.
        /// </summary>
        public static string GetObjPropertyValue(object dInput, string propertyName)
        {
            try
            {
                return dInput.GetType().GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(dInput, null)?.ToString() ?? string.Empty;
            }
            catch
            {
                return null;
            }
        }

        public static string GetSchoolNameById(int schoolId)
        {
            // The DNN data layer fills in the {databaseOwner}{objectQualifier} tokens and binds @0
            // to schoolId. With no matching row, ExecuteSingleOrDefault gives the default for
            // string, which is null.
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.ExecuteSingleOrDefault<string>(System.Data.CommandType.Text, "select SchoolName from {databaseOwner}{objectQualifier}AlriDex_Registration_LawSchools where LawSchoolId = @0", schoolId);
            }
        }

        public static string StripInvalidXmlCharacters(string str)
        {

            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            Regex keepValidChars = new Regex("[^\t\n\r -\uD7FF\uE000-\uFFFD]|([\uD800-\uDBFF](?![\uDC00-\uDFFF]))|((?<![\uD800-\uDBFF])[\uDC00-\uDFFF])");
            return keepValidChars.Replace(str, "");
        }

        public static string GetVirtualPath(string physicalPath)
        {
            // A leading "~" is dropped but the slash after it stays, so "~/Portals/0/a.jpg"
            // becomes "/Portals/0/a.jpg".
            if (physicalPath.StartsWith("~"))
            {
                physicalPath = physicalPath.Substring(1);
            }
            string root = HttpContext.Current.Server.MapPath("~/");
            // The site's physical root, for example "C:\site\", is removed wherever it occurs.
            // Backslashes then become URL slashes, so "C:\site\Portals\0\a.jpg" becomes
            // "Portals/0/a.jpg".
            physicalPath = physicalPath.Replace(root, "");
            physicalPath = physicalPath.Replace(@"\", "/");
            // Any value containing "http" anywhere is treated as an absolute URL and returned
            // without a host prefix.
            if (physicalPath.Contains("http"))
            {
                return physicalPath;
            }

            return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) +
                   HttpContext.Current.Request.ApplicationPath + "/" + physicalPath;
        }
        /// <summary>
        /// Same normalisation as GetVirtualPath, but it returns a root-relative path with exactly
        /// one leading slash instead of a full URL.
        /// </summary>
        public static string GetVirtualPathNoDomain(string physicalPath)
        {
            if (physicalPath.StartsWith("~"))
            {
                physicalPath = physicalPath.Substring(1);
            }
            string root = HttpContext.Current.Server.MapPath("~/");
            physicalPath = physicalPath.Replace(root, "");
            physicalPath = physicalPath.Replace(@"\", "/");
            if (physicalPath.Contains("http"))
            {
                return physicalPath;
            }

            // TrimStart removes every leading slash before one is added back. For example,
            // "~/Portals/0/a.jpg" becomes "/Portals/0/a.jpg", and "//x" becomes "/x".
            return "/" + physicalPath.TrimStart('/');
        }
        public static string GetVisitorIPAddress(bool GetLan = false)
        {
            // Sources are tried in order: the X-Forwarded-For header, then REMOTE_ADDR, then
            // UserHostAddress. The header value is returned as sent, so it can be a
            // comma-separated list of addresses.
            string visitorIPAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (String.IsNullOrEmpty(visitorIPAddress))
                visitorIPAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

            if (string.IsNullOrEmpty(visitorIPAddress))
                visitorIPAddress = HttpContext.Current.Request.UserHostAddress;

            // An empty result or the IPv6 loopback "::1" forces the lookup of the server's own
            // addresses below.
            if (string.IsNullOrEmpty(visitorIPAddress) || visitorIPAddress.Trim() == "::1")
            {
                GetLan = true;
                visitorIPAddress = string.Empty;
            }

            // Only reached when no address was found, because a non-empty address skips this block
            // even when GetLan was passed as true. Dns.GetHostName and GetHostEntry sit outside
            // the try blocks, so their exceptions reach the caller.
            if (GetLan && string.IsNullOrEmpty(visitorIPAddress))
            {
                //This is for Local(LAN) Connected ID Address
                string stringHostName = Dns.GetHostName();
                //Get Ip Host Entry
                IPHostEntry ipHostEntries = Dns.GetHostEntry(stringHostName);
                //Get Ip Address From The Ip Host Entry Address List
                IPAddress[] arrIpAddress = ipHostEntries.AddressList;

                try
                {
                    // Takes the second-to-last address of the host entry. With a single address
                    // the index is -1 and throws, which falls through to the first address.
                    visitorIPAddress = arrIpAddress[arrIpAddress.Length - 2].ToString();
                }
                catch
                {
                    try
                    {
                        visitorIPAddress = arrIpAddress[0].ToString();
                    }
                    catch
                    {
                        try
                        {
                            // Last resorts: a fresh GetHostAddresses lookup, then the IPv4
                            // loopback literal if that also has no entry.
                            arrIpAddress = Dns.GetHostAddresses(stringHostName);
                            visitorIPAddress = arrIpAddress[0].ToString();
                        }
                        catch
                        {
                            visitorIPAddress = "127.0.0.1";
                        }
                    }
                }
            }

            return visitorIPAddress;
        }

        /// <summary>
        /// Maps a region code to its display text from the portal's "Region" list. The match is on
        /// Value, ignores case and uses the trimmed input. Take(1) before SingleOrDefault keeps
        /// duplicate entries from throwing. An unmatched code comes back trimmed, and a null region
        /// throws on Trim.
        /// </summary>
        public static string GetRegionText(string region)
        {
            string resRegion = region.Trim();
            var listRegion = new ListController().GetListEntryInfoItems("Region").Where(l => l.Value.ToLower() == resRegion.ToLower()).Take(1).SingleOrDefault();
            if (listRegion != null)
            {
                resRegion = listRegion.Text;
            }
            return resRegion;
        }

        /// <summary>
        /// Builds a page file name. For example, "Tom &amp; Jerry's Café" becomes
        /// "Tom-&amp;-Jerry's-Café" (spaces), then "Tom-&amp;-Jerrys-Café" (apostrophe dropped),
        /// then "Tom---Jerrys-Café" (&amp; replaced). The second pass gives "Tom---Jerrys-Caf-" (é
        /// replaced), then "Tom-Jerrys-Caf-" (dashes collapsed), then "Tom-Jerrys-Caf" (trailing
        /// dash dropped). The result is "Tom-Jerrys-Caf.aspx". A null or empty title yields
        /// ".aspx".
        /// </summary>
        public static string formatTitle(string pTitle)
        {
            pTitle = replaceNotAllowedChars(pTitle, "-");
            pTitle = ReplaceIllegalCharacters(true, pTitle, "-");
            pTitle = pTitle + ".aspx";
            return pTitle;
        }

        public static string replaceNotAllowedChars(string input, string replaceChar)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            //preliminary 'Japan related' cleanup from file retrieval.
            input = System.Text.RegularExpressions.Regex.Replace(input, @"®", "");
            // Periods, parentheses, asterisks, the backtick and the registered mark are deleted
            // outright. The typographic quotes and the micro sign after them become replaceChar.
            input = System.Text.RegularExpressions.Regex.Replace(input, @"`", "");
            input = System.Text.RegularExpressions.Regex.Replace(input, @"\.", "");
            input = System.Text.RegularExpressions.Regex.Replace(input, @"\(", "");
            input = System.Text.RegularExpressions.Regex.Replace(input, @"\)", "");
            input = System.Text.RegularExpressions.Regex.Replace(input, @"\*", "");
            input = System.Text.RegularExpressions.Regex.Replace(input, @"’", replaceChar);
            input = System.Text.RegularExpressions.Regex.Replace(input, @"µ", replaceChar);
            input = System.Text.RegularExpressions.Regex.Replace(input, @"”", replaceChar);
            input = System.Text.RegularExpressions.Regex.Replace(input, @"„", replaceChar);
            input = System.Text.RegularExpressions.Regex.Replace(input, @"“", replaceChar);


            // "[L]" is removed before spaces are replaced. The "Log Viewer" rename also has to
            // happen while its space is still present.
            input = input.Replace("[L]", "").Replace("Log Viewer", "Event Viewer").Replace(" ", replaceChar);
            // Deletions run before substitutions, so "´", which appears in both classes, is always
            // deleted and never replaced.
            input = Regex.Replace(input, @"([\´\!\:\;\'\`\%\""])", "");
            input = Regex.Replace(input, @"([\´\&\$\+\,\/\=\?\@\~\#\<\>\\\.\\*])", replaceChar);
            return input;
        }

        /// <summary>
        /// Both replaceWith and tabName go into the regex patterns unescaped. Only "+" is escaped,
        /// and only for the trailing-character step. With replaceNonAlpha, every character outside
        /// ASCII letters, digits, "-", "+" and "_" is replaced first.
        /// </summary>
        public static string ReplaceIllegalCharacters(bool replaceNonAlpha, string tabName, string replaceWith)
        {
            if (replaceNonAlpha)
            {
                tabName = Regex.Replace(tabName, "[^A-Za-z0-9-+_]", replaceWith);
            }

            // Replacing with empty string?
            if (replaceWith != string.Empty)
            {
                // Replace multiple dashes with one
                tabName = Regex.Replace(tabName, @"[" + replaceWith + "]+", replaceWith);

                // Remove leading dash
                tabName = Regex.Replace(tabName, @"^" + replaceWith, "");

                // Remove ending dash
                if (replaceWith == "+")
                {
                    replaceWith = @"\+";
                }
                tabName = Regex.Replace(tabName, replaceWith + "$", "");
            }

            // These run after the collapsing above, so a "|" turned into a dash can create a new
            // run such as "a|-b" becoming "a--b". The {2,} pass below collapses that to "a-b".
            // With an empty replaceWith, "|" is simply deleted and the collapse is skipped.
            tabName = tabName.Replace("²", "");
            tabName = tabName.Replace("|", replaceWith);

            tabName = !string.IsNullOrEmpty(replaceWith) ? Regex.Replace(tabName, @"" + replaceWith + @"{2,}", replaceWith) : tabName;

            return tabName;
        }

        public static string StripTagsRegex(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // Entities are decoded first, so encoded tags such as "&lt;b&gt;" become real tags and
            // are removed too.
            String s = HttpContext.Current.Server.HtmlDecode(source);

            //Remove html tags
            return Regex.Replace(s, @"<.*?>", string.Empty);
        }

        /// <summary>
        /// Fills the literal with one "[PropertyName]&lt;br/&gt;" line for each profile property
        /// defined for the portal. That is the same bracket form GetFieldsFromTemplate extracts.
        /// Any earlier text is cleared first.
        /// </summary>
        public static void BindTokens(ref Literal _litTokens, int PortalId)
        {
            _litTokens.Text = string.Empty;
            const string sFormat = @"[{0}]<br/>";
            foreach (ProfilePropertyDefinition dr in ProfileController.GetPropertyDefinitionsByPortal(PortalId))
            {
                _litTokens.Text = _litTokens.Text + string.Format(sFormat, dr.PropertyName);
            }
        }

        /// <summary>
        /// Returns the portal folder at path, creating it through FolderManager when FolderExists
        /// reports it missing.
        /// </summary>
        public static IFolderInfo GetFolder(string path, int portalId)
        {
            FolderManager objFolderManager = new FolderManager();
            if (objFolderManager.FolderExists(portalId, path))
            {
                return objFolderManager.GetFolder(portalId, path);
            }

            return objFolderManager.AddFolder(portalId, path);
        }

        /// <summary>
        /// Queries the Google Places "find place from text" endpoint with city, street, postal code
        /// and country. Each part is URL-encoded and joined by "+", and the key is appended as
        /// given. The dictionary always has an "error" key on failure. ZERO_RESULTS gives "error"
        /// plus "lat" and "lng" set to "0". Success gives only "lat" and "lng" from the first
        /// candidate. Any exception, including a status with no candidates where indexing [0]
        /// fails, is logged and leaves only "error" with the exception text, so callers should
        /// check "error" first.
        /// </summary>
        public static Dictionary<string, string> GetGeolocation(string country, string city, string street, string postalCode, string googleApi)
        {
            Dictionary<string, string> geoLocation = new Dictionary<string, string>();
            //Create an address string
            string qString = @"https://maps.googleapis.com/maps/api/place/findplacefromtext/json?input=" + HttpUtility.UrlEncode(city) + "+" + HttpUtility.UrlEncode(street) + "+" + HttpUtility.UrlEncode(postalCode) + "+" + HttpUtility.UrlEncode(country) + "&inputtype=textquery&fields=formatted_address,geometry&key=" + googleApi;
            WebResponse response = null;

            try
            {
                WebRequest wrGeocodeRequest = WebRequest.Create(qString);
                response = wrGeocodeRequest.GetResponse();
                Stream dataStream = response.GetResponseStream();

                var sr = new StreamReader(dataStream);
                var rawData = sr.ReadToEnd();

                dynamic root = JsonConvert.DeserializeObject(rawData);
                if (root.status == "ZERO_RESULTS")
                {
                    geoLocation.Add("error", "zero_results");
                    geoLocation.Add("lat", "0");
                    geoLocation.Add("lng", "0");
                }
                else
                {
                    geoLocation.Add("lat", root.candidates[0].geometry.location.lat.ToString());
                    geoLocation.Add("lng", root.candidates[0].geometry.location.lng.ToString());
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                geoLocation.Add("error", ex.ToString());
            }
            finally
            {
                // The finally block also closes the response when an exception skipped the Close
                // above. The null check covers failures before a response was obtained.
                response?.Close();
            }
            return geoLocation;

        }


        /// <summary>
        /// Lists the module instances of one desktop module together with their titles. It leaves
        /// out instances that are deleted and also have no people records.
        /// </summary>
        public static List<ModuleDict> GetAllModuleIdsWithTitle(int desktopModuleId)
        {
            List<ModuleDict> moduleList = new List<ModuleDict>();
            ModuleController objModules = new ModuleController();
            using (IDataContext ctx = DataContext.Instance())
            {
                // The join on TabModules returns one row for each page placement of a module.
                // Distinct then applies ModuleDict's own equality to those rows.
                moduleList = ctx.ExecuteQuery<ModuleDict>(System.Data.CommandType.Text,
                    @"select m.ModuleID, tm.ModuleTitle from {databaseOwner}{objectQualifier}Modules m 
                inner join {databaseOwner}{objectQualifier}ModuleDefinitions md on m.ModuleDefID = md.ModuleDefID
                inner join {databaseOwner}{objectQualifier}TabModules tm on m.ModuleID = tm.ModuleID
                where md.DesktopModuleID = @0", desktopModuleId).Distinct().ToList();
            }

            var recordList = new List<int>();
            UDMPeopleRepository objRecords = new UDMPeopleRepository();
            // Collects each distinct ModuleId that has people records, so an instance with data is
            // kept even when it is deleted.
            if (objRecords.GetItems().Count() > 0)
            {
                recordList.AddRange(objRecords.GetItems().Select(q => q.ModuleId).Distinct().ToList());
            }

            var removeList = new List<ModuleDict>();
            //remove any without records and deleted
            foreach (var item in moduleList)
            {
                // Both conditions must hold for removal. A deleted module with records stays, and
                // so does a live module with none.
                if (!recordList.Contains(item.ModuleId) && objModules.GetModule(item.ModuleId).IsDeleted)
                {
                    removeList.Add(item);
                }
            }
            // Removal happens in a second loop because changing moduleList while the first foreach
            // enumerates it would throw InvalidOperationException.
            foreach (var item in removeList)
            {
                moduleList.Remove(item);
            }

            return moduleList;
        }

        /// <summary>
        /// Resolves one display value for a user. "Photo" gives the profile picture URL at 500x500.
        /// "UserName", "Email" and "DisplayName" come from UserInfo. Any other name is read as a
        /// profile property. Names compare case-sensitively, so "email" is looked up as a profile
        /// property. A null result becomes an empty string.
        /// </summary>
        public static string GetUserData(UserInfo userInfo, string propName)
        {
            string tempData = "";
            if (propName == "Photo")
            {
                tempData = ServiceLocator<IUserController, UserController>.Instance.GetUserProfilePictureUrl(userInfo.UserID, 500, 500);
                if (tempData != null)
                {
                    return tempData;
                }
                return "";
            }
            if (propName == "UserName" || propName == "Email" || propName == "DisplayName")
            {
                if (propName == "UserName")
                {
                    tempData = userInfo.Username;
                }
                if (propName == "Email")
                {
                    tempData = userInfo.Email;
                }
                if (propName == "DisplayName")
                {
                    tempData = userInfo.DisplayName;
                }
                if (tempData != null)
                {
                    return tempData;
                }

                return "";
            }
            tempData = userInfo.Profile.GetPropertyValue(propName);
            if (tempData != null)
            {
                return tempData;
            }

            return "";

        }


        /// <summary>
        /// Seeds the column definitions for a module, but only when moduleId is positive and the
        /// repository has no rows for it yet. A repeated call therefore inserts nothing. It inserts
        /// 18 text columns in this order. FirstName, LastName and Email are required, with a
        /// maximum length of 100. The rest are optional, with 200, except City and Country, which
        /// have 100. Each row is a new object given this module's id.
        /// </summary>
        public static void setDefaultTableManagement(int moduleId)
        {
            UDMTableManagementRepository objRecords = new UDMTableManagementRepository();
            var exists = objRecords.GetItems().Where(q => q.ModuleId == moduleId).Any();
            if (!exists && moduleId > 0)
            {
                UDMTableManagement record = new UDMTableManagement();
                record.ColumnName = "FirstName";
                record.DataType = "text";
                record.MaxLength = 100;
                record.IsDisabled = false;
                record.IsRequired = true;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);

                record = new UDMTableManagement();
                record.ColumnName = "LastName";
                record.DataType = "text";
                record.MaxLength = 100;
                record.IsDisabled = false;
                record.IsRequired = true;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);

                record = new UDMTableManagement();
                record.ColumnName = "Email";
                record.DataType = "text";
                record.MaxLength = 100;
                record.IsDisabled = false;
                record.IsRequired = true;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);


                record = new UDMTableManagement();
                record.ColumnName = "Address1";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Address2";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "City";
                record.DataType = "text";
                record.MaxLength = 100;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Country";
                record.DataType = "text";
                record.MaxLength = 100;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "State";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "ZipCode";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Phone1";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Phone2";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Mobile";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);

                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Website";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Skype";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Twitter";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Facebook";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "LinkedIn";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
                record = new UDMTableManagement();
                record = new UDMTableManagement();
                record.ColumnName = "Speciality";
                record.DataType = "text";
                record.MaxLength = 200;
                record.IsDisabled = false;
                record.IsRequired = false;
                record.ModuleId = moduleId;
                objRecords.InsertItem(record);
            }
        }

        public static string urlChanger(string url)
        {
            if (!string.IsNullOrWhiteSpace(url) && !url.Contains("https") && !url.Contains("http"))
            {
                url = "http://" + url;
            }
            return url;
        }

        /// <summary>
        /// Writes this module's default settings as string key/value pairs through SaveData, but
        /// only when the repository has no rows for moduleId. Flags are stored as "False", and the
        /// module id is stored as a setting of its own. The block writes 28 keys.
        /// </summary>
        public static void setDefaultSettings(int moduleId)
        {
            GlobalOptionsRepository objRecords = new GlobalOptionsRepository();
            var exists = objRecords.GetItems().Where(q => q.ModuleId == moduleId).Any();
            if (!exists)
            {
                objRecords.SaveData(moduleId, "ModuleId", moduleId.ToString());
                objRecords.SaveData(moduleId, "CategoryName", "-1");
                objRecords.SaveData(moduleId, "UserData", "dnn");
                objRecords.SaveData(moduleId, "MainTemplateName", "MainTemplateView");
                objRecords.SaveData(moduleId, "DataTemplateName", "GridViewTemplate");
                objRecords.SaveData(moduleId, "SearchGridView", "False");
                objRecords.SaveData(moduleId, "FilterTemplateName", "FilterTemplateView");
                objRecords.SaveData(moduleId, "DetailTemplateName", "-1");
                objRecords.SaveData(moduleId, "EditTemplateName", "-1");
                objRecords.SaveData(moduleId, "CategoryListTemplateName", "-1");
                objRecords.SaveData(moduleId, "EnableGoogleMaps", "False");
                objRecords.SaveData(moduleId, "GoogleApi", "");
                objRecords.SaveData(moduleId, "MapTemplateName", "-1");
                objRecords.SaveData(moduleId, "MapsLat", "-1");
                objRecords.SaveData(moduleId, "MapsLng", "-1");
                objRecords.SaveData(moduleId, "MapsInitial", "");
                objRecords.SaveData(moduleId, "MapsInitialLat", "");
                objRecords.SaveData(moduleId, "MapsInitialLng", "");
                objRecords.SaveData(moduleId, "MapsDownloadGeoForDnn", "False");
                objRecords.SaveData(moduleId, "ShowEditBtn", "False");
                objRecords.SaveData(moduleId, "ShowDetailBtn", "False");
                objRecords.SaveData(moduleId, "ShowGalleryBtn", "False");
                objRecords.SaveData(moduleId, "GalleryTemplateName", "-1");
                objRecords.SaveData(moduleId, "ShowFilesBtn", "False");
                objRecords.SaveData(moduleId, "FilesTemplateName", "-1");
                objRecords.SaveData(moduleId, "ShowGalleryTag", "False");
                objRecords.SaveData(moduleId, "GalleryTagTemplateName", "-1");
                objRecords.SaveData(moduleId, "UsersRoleFilterName", "1");
            }
        }

        public static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            //ExpandoObject supports IDictionary so we can extend it like this
            var expandoDict = expando as IDictionary<string, object>;
            // Works as an upsert: an existing property is overwritten, so the last value written
            // for a name wins.
            if (expandoDict.ContainsKey(propertyName))
                expandoDict[propertyName] = propertyValue;
            else
                expandoDict.Add(propertyName, propertyValue);
        }
    }
}
