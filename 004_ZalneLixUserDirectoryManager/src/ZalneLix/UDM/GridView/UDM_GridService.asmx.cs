/*
 * Serves one page of user-directory rows to a client grid through an ASP.NET script web method.
 * The grid page must first store the tab module ID, portal ID, user ID, admin role name, column
 * list and locale in session; GetRecords reads them back. It then loads that module's settings and
 * turns up to three pipe-separated search terms plus sort settings into one paged stored-procedure
 * call. Each returned user ID becomes one row of cell values, some built as HTML by
 * getUserEditLink and getMyProfileLink. When no portal settings are current,
 * CreateNewPortalSettings builds them from portal and tab data and registers them on the
 * HttpContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using ZalneLix.UserDirectoryManager;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using Telerik.Web.UI;
using System.Linq;
using System.Web.Script.Services;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.UserDirectoryManager.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;

namespace ZalneLix.UDM.GridView
{
    /// <summary>
    /// Returns the user directory grid rows to the client grid.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    public class UDM_GridService : System.Web.Services.WebService
    {

        // -------------------------------------------------------------
        /// <summary>
        /// The method is available via Web Service.  It reads data from the database and returns
        /// rows that match various conditions, in this case column filters.  
        /// </summary>
        /// <param name="request">Client request telling the web service which rows to return.</param>
        /// <returns>Client response containing rows.</returns>
        [WebMethod(EnableSession = true)]
        public GridWebServiceSelectResponse GetRecords(GridWebServiceSelectRequest request)
        {
            try
            {
                // This can be null when the service request carries no portal context, which is
                // why the session portal ID is checked a few lines below.
                PortalSettings _portalSettings = PortalController.Instance.GetCurrentPortalSettings();

                GridWebServiceSelectResponse response = new GridWebServiceSelectResponse();

                // The client's raw search string is saved to session here, before the admin-search
                // setting below can replace it, so the session always keeps what the client sent.
                Session[Const._sess_Grid_Params] = request.CustomParameter;

                // Session values are parsed with ToString, so a missing key throws; the catch
                // block below logs the error and rethrows it to the client.
                int currentTabModuleID = int.Parse(Session[Const._sess_Grid_TabModuleID].ToString());

                ModuleController _moduleSetting = new ModuleController();

                Hashtable HashSettings = _moduleSetting.GetTabModuleSettings(currentTabModuleID);

                int totalRecords = 0;

                string search1operator = null;
                string search2operator = null;
                string search3operator = null;

                string search1name = null;
                string search2name = null;
                string search3name = null;

                string search1value = null;
                string search2value = null;
                string search3value = null;

                int search1profile = 0;
                int search2profile = 0;
                int search3profile = 0;

                int portalID = int.Parse(Session[Const._sess_Grid_PortalID].ToString());
                // The returned settings are not kept here; the call is made so that
                // CreateNewPortalSettings stores them in HttpContext.Current.Items.
                if (_portalSettings == null)
                    CreateNewPortalSettings(portalID);

                int currentUserID = int.Parse(Session[Const._sess_Grid_UserID].ToString());

                string adminRoleName = Session[Const._sess_Grid_AdministratorRoleName].ToString();

                UserInfo currentUser = UserController.GetUserById(portalID, currentUserID);

                string photoKey = ZalneLix.UserDirectoryManager.Utilities.Utils.GetPropertyNameByDataType(portalID, "MyPix");
                string vidKey = ZalneLix.UserDirectoryManager.Utilities.Utils.GetPropertyNameByDataType(portalID, "MyVideo");
                string audKey = ZalneLix.UserDirectoryManager.Utilities.Utils.GetPropertyNameByDataType(portalID, "MyAudio");

                // Both thumbnail settings must hold integers, or int.Parse throws; they size the
                // cell built for the "Photo" column.
                int thumbWidth = int.Parse(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("UDM_Thumb_Width", HashSettings));
                int thumbHeight = int.Parse(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("UDM_Thumb_Height", HashSettings));

                // When admin search is enabled ("1"), the client's search string is replaced by
                // the stored "SearchAdmin" setting.
                if (ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Allow_AdminSearch, HashSettings) == "1")
                    request.CustomParameter = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("SearchAdmin", HashSettings);

                // With search-on-load turned off and no search string, the method returns null
                // instead of an empty response, so the grid gets no rows.
                if ((ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_SearchOnLoad, HashSettings) == "0") && string.IsNullOrEmpty(request.CustomParameter))
                    return null;

                string searchoper = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_SearchOperator, HashSettings);
                string order1 = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_Order1, HashSettings);
                string order2 = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_Order2, HashSettings);
                string order3 = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_Order3, HashSettings);
                string order1Type = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_Order1Type, HashSettings);
                string order2Type = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_Order2Type, HashSettings);
                string order3Type = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Grid_Order3Type, HashSettings);
                string links = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Detail_Link, HashSettings);

                //---email form settings--
                string emailFormField = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("UDM_Email_Form_Field", HashSettings);
                // bool.Parse throws unless the setting reads "true" or "false" in any case, while
                // Convert.ToBoolean two lines down turns a null string into false.
                bool emailFormCaptcha = bool.Parse(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("UDM_Email_Form_Captcha", HashSettings));
                string emailFormSender = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("UDM_Email_Form_Sender", HashSettings);
                bool emailFormSenderOn = System.Convert.ToBoolean(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings("UDM_Email_Form_SenderOnOff", HashSettings));

                ArrayList gridColumns = Session[Const._sess_Grid_Columns] as ArrayList;
                // The client sends sort fields with "___" in place of spaces, and a field is only
                // used if its spaced name is in the session column list. For example,
                // "Create___Date" must match the column "Create Date".
                if (!string.IsNullOrEmpty(request.SortField) && gridColumns != null && gridColumns.Contains(request.SortField.Replace("___", " ")))
                {
                    string sortfield;
                    switch (request.SortField)
                    {
                        case "LastLogin___Date": sortfield = "Last Login Date";
                            break;
                        case "Create___Date": sortfield = "Create Date";
                            break;
                        default: sortfield = request.SortField.Replace("___", " "); 
                            break;
                    }
                    // The client's sort column becomes the first order key and the configured keys
                    // move down one place. The configured third key is dropped, so with settings
                    // A, B, C and client sort X the order is X, A, B.
                    order3 = order2;
                    order2 = order1;
                    order1 = sortfield;
                }
                                                          
                #region GET CURRENT LOCALE
                // Used when the session holds no locale; it is passed to SetSearchVariables for
                // each search term.
                string currentLocale = "en-US";
                if (Session[Const._sess_Current_Locale] != null)
                    currentLocale = Session[Const._sess_Current_Locale].ToString();
                #endregion

                // Each '|' piece is one search term. Only the first three are read by the switch
                // below; extra pieces are ignored, and an empty string skips the loop.
                string[] args = string.IsNullOrEmpty(request.CustomParameter) ? new string[0] : request.CustomParameter.Split('|');

                for (int i = 0; i < args.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            // SetSearchVariables fills the slot's name, value, operator and
                            // profile from the term. For country and region names, compared
                            // case-insensitively, the value is then set again from the raw term by
                            // the LINQ lookup helpers.
                            ZalneLix.UserDirectoryManager.Utilities.Utils.SetSearchVariables(args[i], ref search1name, ref search1value, ref search1operator, ref search1profile, currentLocale);
                            if (!string.IsNullOrEmpty(search1name))
                            {
                                if (search1name.ToLower() == "country")
                                {
                                    ZalneLix.UserDirectoryManager.Utilities.Utils.setCountrySearchValueByLINQ(args[i], ref search1value);
                                }
                                if (search1name.ToLower() == "region")
                                {
                                    ZalneLix.UserDirectoryManager.Utilities.Utils.setRegionSearchValueByLINQ(args[i], ref search1value);
                                }
                            }
                        break;
                        case 1:
                        // Same steps as slot one, writing into the second slot.
                        ZalneLix.UserDirectoryManager.Utilities.Utils.SetSearchVariables(args[i], ref search2name, ref search2value, ref search2operator, ref search2profile, currentLocale);
                        if (!string.IsNullOrEmpty(search2name))
                        {
                            if (search2name.ToLower() == "country")
                                ZalneLix.UserDirectoryManager.Utilities.Utils.setCountrySearchValueByLINQ(args[i], ref search2value);
                            if (search2name.ToLower() == "region")
                            {
                                ZalneLix.UserDirectoryManager.Utilities.Utils.setRegionSearchValueByLINQ(args[i], ref search2value);
                            }
                        }
                        break;
                        case 2:
                        // Same steps as slot one, writing into the third slot.
                        ZalneLix.UserDirectoryManager.Utilities.Utils.SetSearchVariables(args[i], ref search3name, ref search3value, ref search3operator, ref search3profile, currentLocale);
                        if (!string.IsNullOrEmpty(search3name))
                        {
                            if (search3name.ToLower() == "country")
                                ZalneLix.UserDirectoryManager.Utilities.Utils.setCountrySearchValueByLINQ(args[i], ref search3value);
                            if (search3name.ToLower() == "region")
                            {
                                ZalneLix.UserDirectoryManager.Utilities.Utils.setRegionSearchValueByLINQ(args[i], ref search3value);
                            }
                        }
                        break;
                    }
                }

                // Filled slots are moved forward so the procedure's first slot is used first. For
                // example, values ("", "A", "B") become "A", "B" in slots one and two, while slot
                // three keeps its own values.
                if (string.IsNullOrEmpty(search1value) && !string.IsNullOrEmpty(search2value))
                {
                    search1name = search2name;
                    search1value = search2value;
                    search1operator = search2operator;
                    search1profile = search2profile;
                    search2name = search3name;
                    search2value = search3value;
                    search2operator = search3operator;
                    search2profile = search3profile;
                }
                else if (string.IsNullOrEmpty(search1value) && !string.IsNullOrEmpty(search3value))
                {
                    search1name = search3name;
                    search1value = search3value;
                    search1operator = search3operator;
                    search1profile = search3profile;
                }

                DataProvider provider = DataProvider.Instance();

                // The client page index is zero-based and the procedure's is one-based, so page 0
                // is sent as 1. The requested sort direction goes with the three order keys.
                System.Data.IDataReader dr = provider.MDPro_GetUsersQuick(portalID, 
                                                                search1name, search1value, search1profile, search1operator, 
                                                                search2name, search2value, search2profile, search2operator, 
                                                                search3name, search3value, search3profile, search3operator, 
                                                                searchoper, request.CurrentPageIndex + 1, 
                                                                request.PageSize, currentTabModuleID,
                                                                order1, order2, order3, request.SortOrder,
                                                                ref totalRecords, order1Type, order2Type, order3Type);

                // The reader is closed before the output parameter is read, because ADO.NET only
                // fills a command's output parameters once its reader is closed.
                ArrayList arrUsers = ZalneLix.UserDirectoryManager.Utilities.Utils.GetUserIDsFromDataReader(dr);
                dr.Close();
            
                // The user IDs of the current page are kept in session for later requests.
                Session[Const._sess_Grid_Users] = arrUsers;

                // The total count comes from the command's @recordcount output parameter and
                // replaces whatever the ref argument returned.
                totalRecords = System.Convert.ToInt32(provider.Command().Parameters["@recordcount"].Value);

                List<ArrayList> recordList = new List<ArrayList>();
                ArrayList columns = Session[Const._sess_Grid_Columns] as ArrayList;

                    // Each row starts with the user's ID, then one value per session column in the
                    // same order, so the client sees column values shifted by one. If the column
                    // list is missing, rows hold only the ID.
                    foreach(int userID in arrUsers)
                    {
                        // The user is loaded again by ID, one lookup per row.
                        UserInfo user = UserController.GetUserById(portalID, userID);
                        ArrayList list = new ArrayList();
                        list.Add(user.UserID);

                        if (columns != null)
                            foreach (string column in columns)
                            {
                                string strValue = string.Empty;
                                // The first matching branch wins. Edit, detail, profile, vCard,
                                // photo, video and audio columns get special cells. A column named
                                // "Email" that is also the email-form field gets the raw address,
                                // and every other column gets its profile value.
                                if (column == Const._col_Edit)
                                    strValue = getUserEditLink(user.UserID, portalID, currentUser, adminRoleName, HashSettings);
                                else if (column == Const._col_Detail)
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetDetailLink(userID, portalID, HashSettings, true, string.Empty);
                                else if (column == Const._col_FusionLink)
                                    strValue = getMyProfileLink(userID, HashSettings);
                                else if (column == Const._col_VCard)
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetVCardLink(userID, portalID, HashSettings, true, string.Empty);
                                else if (column == photoKey)
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetPhotoLink(user, HashSettings);
                                else if (column == vidKey)
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetVidLinks(user);
                                else if (column == "Photo")
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetDNNPhotoCode(user, thumbWidth, thumbHeight);
                                else if (column == audKey)
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetAudLinks(user);
                                else
                                    if (column == "Email" && column == emailFormField) strValue = user.Email;
                                else strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetProfValue(column, user, HashSettings);

                                // links should be after "MyPRofile" since "MyPRofile" is already the link value
                                if (column == links)
                                {
                                    // This runs after the cell value is computed, so the
                                    // configured link column wraps that value, including one that
                                    // is already a profile link, in a detail link.
                                    strValue = ZalneLix.UserDirectoryManager.Utilities.Utils.GetDetailLink(userID, portalID, HashSettings, false, strValue);
                                }
                                if (column == emailFormField)
                                {
                                    // Wraps the cell in a link to the module's EmailForm.aspx,
                                    // with the recipient, portal, sender, captcha and tab module
                                    // in the query string. The onclick opens it through
                                    // hs.htmlExpand in an iframe. It runs after the detail-link
                                    // step, so a column that is both gets nested links.
                                    strValue = "<a href=\"" + DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/") +
                                                 "EmailForm.aspx?userid=" + user.UserID + "&portalid=" + user.PortalID + "&curruser=" + currentUserID +
                                                 "&captcha=" + emailFormCaptcha.ToString() + "&sender=" + emailFormSender + "&senderon=" + emailFormSenderOn.ToString() + "&tabmoduleid=" + currentTabModuleID + "\"" +
                                                 " onclick=\"return hs.htmlExpand(this, { objectType: 'iframe', allowSizeReduction: true } )\">" + strValue + "</a>";
                                }
                                // Every column adds exactly one value, possibly empty, so cells
                                // stay lined up with the column list.
                                list.Add(strValue);
                            }

                        recordList.Add(list);
                    }

                    // RecordCount is the total across all pages, not the number of rows in Items,
                    // so the client can page.
                    response.Items = recordList;
                    response.RecordCount = totalRecords;
                    return response;
            }
            catch (Exception ex)
            {

                // The exception is logged through the DotNetNuke exception service and then thrown
                // again, so the client still sees a failure.
                Exceptions.LogException(ex);
                throw ex;
            }
            

        }
        //-------------------------------



        private static string getUserEditLink(Int32 userID, Int32 portalID, UserInfo currUser, string adminRoleName, Hashtable settings)
        {
            // A configured value of -1 means no edit tab has been chosen; a value that is not an
            // integer makes int.Parse throw.
            int userEditTID = int.Parse(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_UserEdit_TabID, settings));

            // if edit user tab does not exist, select it automatically
            if (userEditTID == -1)
            {
                // Falls back to a tab named "UDM EditUser" and uses it only if it exists and is
                // not deleted. If none is found, the ID stays -1 and no link is made.
                TabController tc = new TabController();
                TabInfo tab = tc.GetTabByName("UDM EditUser", portalID);
                if (tab != null && !tab.IsDeleted)
                    userEditTID = tab.TabID;
            }

            // check if current user has edit access

            if (ZalneLix.UserDirectoryManager.Utilities.Utils.CheckEdit(userID.ToString(), currUser, adminRoleName, settings))
                return (userEditTID != -1) ? "<a href = '" + DotNetNuke.Common.Globals.NavigateURL(userEditTID, "", "userid=" + userID) + "' ><img border='0' src='" + DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/images/edit.gif") + "' /></a>" : string.Empty;
            else
                return string.Empty;
        }

        /// <summary>
        /// Points to the portal's user profile tab, taken from the current portal settings, with a
        /// userId parameter, and shows the profile image as the link.
        /// </summary>
        private static string getMyProfileLink(Int32 userID, IDictionary settings)
        {
            string selectedMyTabIdSettings = string.Empty;
            string addParam = "userId=" + userID;
            selectedMyTabIdSettings = DotNetNuke.Common.Globals.GetPortalSettings().UserTabId.ToString();
            return "<a href=\"" + DotNetNuke.Common.Globals.NavigateURL((int.Parse(selectedMyTabIdSettings)), "", addParam) + "\">" +
                "<img src = \"" + DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/images/myprofile.gif") + "\" border=\"0\" /></a>";
        }

        /// <summary>
        /// Builds a PortalSettings for the given portal without a page request. It copies the
        /// portal record, picks an active tab and stores the result in HttpContext.Current.Items
        /// under "PortalSettings".
        /// </summary>
        public static PortalSettings CreateNewPortalSettings(Int32 portalId)
        {      
            PortalSettings _portalSettings = new PortalSettings();
            PortalController pc = new PortalController();
            TabController tc = new TabController();
            PortalAliasController pac = new PortalAliasController();

            PortalAliasInfo pa = null;

            // Only the first alias the collection enumerates is kept; with no aliases the
            // PortalAlias stays null, and no HttpContext can be built further down.
            PortalAliasCollection pac_aliasCollection = pac.GetPortalAliasByPortalID(portalId);
            if (pac_aliasCollection != null && pac_aliasCollection.Count > 0)
            {
                foreach (string key in pac_aliasCollection.Keys)
                {
                    pa = pac_aliasCollection[key];
                    break;
                }
            }

            PortalInfo pi = pc.GetPortal(portalId);
            // With no portal record the settings keep their defaults, including PortalId, which
            // the tab lookup below then uses.
            if (pi != null)
            {
                _portalSettings.PortalAlias = pa;
                _portalSettings.PortalId = pi.PortalID;
                _portalSettings.PortalName = pi.PortalName;
                _portalSettings.LogoFile = pi.LogoFile;
                _portalSettings.FooterText = pi.FooterText;
                _portalSettings.ExpiryDate = pi.ExpiryDate;
                _portalSettings.UserRegistration = pi.UserRegistration;
                _portalSettings.BannerAdvertising = pi.BannerAdvertising;
                _portalSettings.Currency = pi.Currency;
                _portalSettings.AdministratorId = pi.AdministratorId;
                _portalSettings.Email = pi.Email;
                _portalSettings.HostFee = pi.HostFee;
                _portalSettings.HostSpace = pi.HostSpace;
                _portalSettings.PageQuota = pi.PageQuota;
                _portalSettings.UserQuota = pi.UserQuota;
                _portalSettings.AdministratorRoleId = pi.AdministratorRoleId;
                _portalSettings.AdministratorRoleName = pi.AdministratorRoleName;
                _portalSettings.RegisteredRoleId = pi.RegisteredRoleId;
                _portalSettings.RegisteredRoleName = pi.RegisteredRoleName;
                _portalSettings.Description = pi.Description;
                _portalSettings.KeyWords = pi.KeyWords;
                _portalSettings.BackgroundFile = pi.BackgroundFile;
                _portalSettings.GUID = pi.GUID;
                _portalSettings.SiteLogHistory = pi.SiteLogHistory;
                _portalSettings.AdminTabId = pi.AdminTabId;
                _portalSettings.SuperTabId = pi.SuperTabId;
                _portalSettings.SplashTabId = pi.SplashTabId;
                _portalSettings.HomeTabId = pi.HomeTabId;
                _portalSettings.LoginTabId = pi.LoginTabId;
                _portalSettings.UserTabId = pi.UserTabId;
                _portalSettings.DefaultLanguage = pi.DefaultLanguage;
                _portalSettings.HomeDirectory = pi.HomeDirectory;
                _portalSettings.Pages = pi.Pages;
                _portalSettings.Users = pi.Users;

                // Defaults
                if (DotNetNuke.Common.Utilities.Null.IsNull(_portalSettings.HostSpace))
                {
                    _portalSettings.HostSpace = 0;
                }
                if (DotNetNuke.Common.Utilities.Null.IsNull(_portalSettings.DefaultLanguage))
                {
                    _portalSettings.DefaultLanguage = DotNetNuke.Services.Localization.Localization.SystemLocale;
                }

                // Replaces the copied HomeDirectory with an application-relative path. For
                // example, an application path of "" and a home directory of "Portals/0" give
                // "/Portals/0/".
                _portalSettings.HomeDirectory = DotNetNuke.Common.Globals.ApplicationPath + "/" + pi.HomeDirectory + "/";
            }

            TabInfo objTab = null;
            bool currentPageFound = true;
            foreach (KeyValuePair<int, TabInfo> kvp in tc.GetTabsByPortal(_portalSettings.PortalId))
            {
                // Tabs are cloned so the changes below apply only to this settings object.
                objTab = kvp.Value.Clone();

                // Put tab in 999 because it is still an admin tab
                if (objTab.TabOrder == 0)
                {
                    // A tab order of 0 is moved to 999 so it sorts after ordered tabs.
                    objTab.TabOrder = 999;
                }

                // Null start and end dates become the widest range, so date checks never hide the
                // tab.
                if (DotNetNuke.Common.Utilities.Null.IsNull(objTab.StartDate))
                {
                    objTab.StartDate = DateTime.MinValue;
                }
                if (DotNetNuke.Common.Utilities.Null.IsNull(objTab.EndDate))
                {
                    objTab.EndDate = DateTime.MaxValue;
                }

                // The flag is cleared after the first match, so ActiveTab is the first tab
                // enumerated that is the home tab or has an ID above the admin tab's.
                if (pi != null)
                    if ((currentPageFound == true) &&
                        ((objTab.TabID == pi.HomeTabId) || (objTab.TabID > pi.AdminTabId)))
                    {
                        _portalSettings.ActiveTab = objTab;
                        currentPageFound = false;
                    }
            }

            // With no match, ActiveTab falls back to the last tab enumerated, or null if the
            // portal has no tabs.
            if (_portalSettings.ActiveTab == null) _portalSettings.ActiveTab = objTab;
            foreach (KeyValuePair<int, TabInfo> kvp in tc.GetTabsByPortal(DotNetNuke.Common.Utilities.Null.NullInteger))
            {
                TabInfo allTab = kvp.Value.Clone();

                // adjust Tab fields for "All" Tabs
                allTab.PortalID = _portalSettings.PortalId;
                allTab.StartDate = DateTime.MinValue;
                allTab.EndDate = DateTime.MaxValue;
            }

            // Defaults
            if (System.Web.HttpContext.Current == null)
            {
                if (_portalSettings.PortalAlias != null)
                {
                    string domain = _portalSettings.PortalAlias.HTTPAlias;
                    string page = string.Empty;

                    System.Web.Hosting.SimpleWorkerRequest workerRequest = new System.Web.Hosting.SimpleWorkerRequest(domain, page, null);
                    System.Web.HttpContext.Current = new System.Web.HttpContext(workerRequest);
                }
            }
            if (System.Web.HttpContext.Current != null)
            {
                // Items.Add throws if "PortalSettings" is already present, so this should only run
                // when no settings were stored for the request.
                System.Web.HttpContext.Current.Items.Add("PortalSettings", _portalSettings);
            }

            return _portalSettings;
        }
    }
}
