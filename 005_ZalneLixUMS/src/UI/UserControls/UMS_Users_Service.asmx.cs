/*
 * Serves paged user lists and manages a per-session set of checked users for a grid in the
 * user-management module, through script-callable web methods. GetRecords and GridAllCommand both
 * turn a pipe-separated filter string into up to three search criteria with setSearchVariables.
 * They resolve the template's include and exclude roles with getRoles, then call
 * DataProvider.SearchUsers. GetRecords builds one HTML-ready row per user for the visible columns.
 * GridAllCommand and SessionUser add or remove user keys in the "DNNMUMS_CheckedUsers" session
 * string, which GetCheckedUsers returns. All methods rely on session values (portal, tab, locale,
 * template) that the hosting page must set before the grid calls in.
 */
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Services;
using System.Web.Services;

using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using ZalneLix.UMS.Tools;
using DotNetNuke.Security.Roles;

namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// Marked as a ScriptService so the grid's client script can call the WebMethods below; every
    /// method needs session state because all context comes from Session.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    public class UMS_UsersService : System.Web.Services.WebService
    {


        #region Web Service Method

        /// <summary>
        /// Returns one page of users for the grid. SortField, PageSize, CurrentPageIndex and
        /// SortOrder come from the grid, and CustomParameter carries the filters followed by the
        /// search type and the template name.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public GridWebServiceSelectResponse GetRecords(
            GridWebServiceSelectRequest request)
        {
            try
            {
                GridWebServiceSelectResponse response = new GridWebServiceSelectResponse();
               // Without a portal in session there is nothing to search, so an empty response (no
               // items, zero count) goes back instead of an error.
               if (Session["DNNMUMS_CurrentPortalID"]==null)
                {
                    return response;
                }

                int totalrecords = 0;
                string searchName = null, searchValue = null, searchOperator = null;

                string searchName1 = null, searchValue1 = null, searchOperator1 = null;
                string searchName2 = null, searchValue2 = null, searchOperator2 = null;
                int searchProfile = 0;
                int searchProfile1 = 0;
                int searchProfile2 = 0;
                // Portal and tab IDs are stored as strings in session; tabID is used only to build
                // the edit links.
                int portalID = int.Parse(Session["DNNMUMS_CurrentPortalID"].ToString());
                int tabID = int.Parse(Session["DNNMUMS_CurrentTabID"].ToString());
                string orderBy = "userid";
                string searchType = "AND";
                Permission p = new Permission();
              // The permission set is loaded per portal and is checked later for each row to
              // decide whether the edit column appears.
              Permission permission = p.LoadPermission(portalID);
             
                // The signed-in user is looked up by login name in the current portal; both the
                // superuser filter and the edit permission depend on this user.
                UserInfo currentuser = UserController.GetUserByName(portalID, Context.User.Identity.Name);

                // No template in session means no column or role configuration, so null is
                // returned here, unlike the empty response above.
                if (currentTemplate == null)
                    return null;

                // The grid column keys use "___" in place of spaces, for example
                // "LastLogin___Date" becomes "Last Login Date" and "Some___Field" becomes "Some
                // Field", while "LastModifiedOnDate" passes through unchanged.
                if (!String.IsNullOrEmpty(request.SortField))
                    orderBy = request.SortField == "LastLogin___Date" ?
                        "Last Login Date" :
                        request.SortField == "Create___Date" ? "Create Date" :  request.SortField=="LastModifiedOnDate"?"LastModifiedOnDate":  request.SortField.Replace("___", " ");


                // Expected shape, as in GridAllCommand:
                // "UserName;Operator1;test0|Email;Operator10;test1|Last Login
                // Date;Operator13;|AND|TemplateName"; the last part is the template name and the
                // one before it is AND/OR.
                string[] colFilter = request.CustomParameter.Split('|');

                // Always skip the last part
                for (int iLocal = 0; iLocal < colFilter.Length - 1; iLocal++)
                {
                    // Only the first three parts become criteria; with five parts, index 3 (the
                    // search type) reaches the switch but matches no case, and the template name
                    // is never visited.
                    switch (iLocal)
                    {
                        case 0:
                            setSearchVariables(colFilter[iLocal], ref searchName, ref searchValue, ref searchOperator, ref searchProfile);
                            break;
                        case 1:
                            setSearchVariables(colFilter[iLocal], ref searchName1, ref searchValue1, ref searchOperator1, ref searchProfile1);
                            break;
                        case 2:
                            setSearchVariables(colFilter[iLocal], ref searchName2, ref searchValue2, ref searchOperator2, ref searchProfile2);
                            break;
                    }
                }

                // With a single part there is no search type or template name, so the default
                // "AND" and the session template remain.
                if (colFilter.Length > 1)
                {
                    searchType = colFilter[colFilter.Length - 2];
                    string templateName = colFilter[colFilter.Length - 1];
                    // A found template replaces the session template through the setter, so later
                    // calls such as GridAllCommand use the same configuration.
                    Template template = Template.LoadTemplate(templateName);
                    if (template != null)
                        currentTemplate = template;
                }

                DAL.DataProvider tempDataProvider = DAL.DataProvider.Instance();

                // The include list falls back to the Registered Users role when empty, but the
                // exclude list does not, which is why the flags differ.
                string roles=getRoles(portalID, currentTemplate.IncludeRoles,true);
                string excluderoles=getRoles(portalID, currentTemplate.ExcludeRoles,false);
                // The page index is zero-based in the grid and one-based for SearchUsers, hence
                // the +1.
                ArrayList fullrecords = tempDataProvider.SearchUsers(
                    portalID, searchName, searchValue, searchProfile, searchOperator,
                    searchName1, searchValue1, searchProfile1, searchOperator1,
                    searchName2, searchValue2, searchProfile2, searchOperator2,
                    searchType, request.CurrentPageIndex + 1, request.PageSize,
                    orderBy, "userid", "userid", request.SortOrder, ref totalrecords,
                    roles, excluderoles);
                // The total row count is read from the @recordcount parameter of the provider's
                // command after the search and replaces whatever SearchUsers wrote to
                // totalrecords.
                totalrecords =Convert.ToInt32(tempDataProvider.Command().Parameters["@recordcount"].Value);
                // Prepare the Generic List to hold all values
                List<System.Collections.ArrayList> pagedRecords = new List<ArrayList>();

                // VisibleColumns holds entries for all portals, separated by "|"; only entries for
                // this portal are kept.
                string[] cols = currentTemplate.VisibleColumns.Split('|');
                int countvisibleColumns = 0;
                ArrayList visibleColumns = new ArrayList();
                // For portal 3 the key is "p3_vis_", so an entry such as "p3_vis_Email" selects
                // the Email column.
                string portalKey = "p" + portalID + "_vis_";
                foreach (string col in cols)
                {
                    if (col.Contains(portalKey))
                    {
                        visibleColumns.Add(col);
                        countvisibleColumns++;
                    }
                }

                // An empty selection for this portal falls back to the three basic columns so the
                // grid never renders without data columns.
                if (countvisibleColumns == 0) // Always show User name, Display Name and Email Address
                {
                    visibleColumns.Add(portalKey + "User Name");
                    visibleColumns.Add(portalKey + "Display Name");
                    visibleColumns.Add(portalKey + "Email");
                }

                // Iterate through Record and generate output...
                foreach (UserInfo user in fullrecords)
                {
                    // Superusers are listed only to a superuser; other users are shown to everyone
                    // who reaches this point.
                    if (currentuser.IsSuperUser || !user.IsSuperUser)
                    {
                        // Each row starts with an empty first cell, followed by the optional edit
                        // link, the roles link, the user ID and then the visible columns in
                        // template order.
                        ArrayList userRecord = new ArrayList() { string.Empty };

                        // Edit Column
                        if (permission.GetPermission(UMS.Tools.Consts.Actions.UsersEdit, currentuser.UserID, portalID) || currentuser.IsSuperUser)
                        {
                            // The edit link returns to the current tab with edituserid and
                            // editportalid query values, which the page uses to open that user.
                            string editURL = DotNetNuke.Common.Globals.NavigateURL(tabID, "", new string[] { "edituserid=" + user.UserID, "editportalid=" + user.PortalID });
                            // This cell is added only when the user may edit, so rows for a viewer
                            // without UsersEdit permission have one cell fewer.
                            userRecord.Add("<a href=\"" + editURL + "\" >" + "<img src=\"" + DotNetNuke.Common.Globals.ResolveUrl("~/images/eip_edit.png") + "\" /></a>");
                        }
                                                                                                
                        // CR0006
                        userRecord.Add("<a href=\"" + DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/ZalneLix.UMS/UI/") +
                                    "UserRoles.aspx?userid=" + user.UserID + "&portalid=" + user.PortalID +
                                    "\" onclick=\"return hs.htmlExpand(this, { objectType: 'iframe', width:400, height:250 } )\"" + ">" + "<img src=\"" + DotNetNuke.Common.Globals.ResolveUrl("~/images/icon_users_16px.gif") + "\" /></a>");

                        // The user ID is placed before the visible columns so the grid can
                        // identify rows whatever columns are chosen.
                        userRecord.Add(user.UserID);

                        foreach (string s in visibleColumns)
                        {
                            if (s.Contains(portalKey))
                            {
                                // Stripping the portal key leaves the column name, for example
                                // "p0_vis_Display Name" becomes "Display Name".
                                string s1 = s.Replace(portalKey, "");

                                switch (s1)
                                {
                                    case "User Name":
                                        userRecord.Add(System.Web.HttpUtility.HtmlEncode(user.Username));
                                        break;
                                    case "Display Name":
                                        userRecord.Add(System.Web.HttpUtility.HtmlEncode(user.DisplayName));
                                        break;
                                    case "Email":
                                        userRecord.Add(System.Web.HttpUtility.HtmlEncode(user.Email));
                                        break;
                                    case "Create Date":
                                        // Dates are rendered with the session locale through
                                        // formatDate, not HTML-encoded.
                                        userRecord.Add(formatDate(user.Membership.CreatedDate));
                                        break;
                                    case "LastLogin Date":
                                        userRecord.Add(formatDate(user.Membership.LastLoginDate));
                                        break;
                                    case "LastModifiedOnDate":
                                        try
                                        {
                                            // The last-modified date is fetched per user with a
                                            // separate provider call, so this column adds one
                                            // lookup for each row.
                                            DateTime lastmodified = DAL.DataProvider.Instance().GetLastModifiedDate(user.UserID);
                                            userRecord.Add(formatDate(lastmodified));
                                        }
                                        catch (Exception exc)
                                        {
                                            
                                        }
                                        // Show Last Modified here. User could have updated his profile etc
                                        break;
                                    case "IsDeleted":
                                        // Boolean columns are rendered as "True"/"False" text.
                                        userRecord.Add(user.IsDeleted.ToString());
                                        break;
                                    case "IsAuthorized":
                                        userRecord.Add(user.Membership.Approved.ToString());
                                        break;
                                    default:
                                        // Any other column name is read as a profile property of
                                        // that name and HTML-encoded before it goes into the grid.
                                        userRecord.Add(System.Web.HttpUtility.HtmlEncode(user.Profile.GetPropertyValue(s1)));
                                        break;
                                }
                            }
                        }
                        pagedRecords.Add(userRecord);
                    }
                }
                response.Items = pagedRecords;
                response.RecordCount = totalrecords;

                return response;
            }
            catch (Exception ex)
            {
                
                // The exception is logged through the platform's logger and then rethrown, so the
                // client call still fails.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Parses one criterion "Name;OperatorN;Value" into the ref outputs. For example,
        /// "Email;Operator10;test1" gives searchName "Email", operator "!edw", value "test1" and
        /// profile 0.
        /// </summary>
        private void setSearchVariables(string filter, ref string searchName, ref string searchValue, ref string searchOperator, ref int searchProfile)
        {
            // An empty part leaves all outputs as they were, which keeps the caller's nulls and
            // zero for an unused criterion.
            if (String.IsNullOrEmpty(filter))
                return;

            string[] colValue = filter.Split(';');

            // Exactly three fields are required; any other count leaves the outputs untouched, so
            // the criterion is ignored.
            if (colValue.GetUpperBound(0) != 2) return;
            searchName = colValue[0];
            searchValue = colValue[2];

            // Operator codes map to the tokens SearchUsers expects; an unknown code leaves
            // searchOperator as it was, normally null.
            switch (colValue[1])
            {
                case "Operator1":
                    searchOperator = "=";
                    break;
                case "Operator2":
                    searchOperator = "!=";
                    break;
                case "Operator3":
                    searchOperator = ">";
                    break;
                case "Operator4":
                    searchOperator = ">=";
                    break;
                case "Operator5":
                    searchOperator = "<";
                    break;
                case "Operator6":
                    searchOperator = "<=";
                    break;
                case "Operator7":
                    searchOperator = "bgw";
                    break;
                case "Operator8":
                    searchOperator = "!bgw";
                    break;
                case "Operator9":
                    searchOperator = "edw";
                    break;
                case "Operator10":
                    searchOperator = "!edw";
                    break;
                case "Operator11":
                    searchOperator = "like";
                    break;
                case "Operator12":
                    searchOperator = "!lke";
                    break;
                case "Operator13":
                    searchOperator = "ept";
                    // The two "ept" operators do not use the typed value, so it is forced to "0"
                    // and never reaches the clear check below.
                    searchValue = "0";
                    break;
                case "Operator14":
                    searchOperator = "!ept";
                    searchValue = "0";
                    break;
            }

            // The client sends "_#CLEAR#_" to drop a criterion; name and value become null while
            // the operator and profile keep what was set.
            if (searchValue == "_#CLEAR#_")
            {
                searchName = null;
                searchValue = null;
                return;
            }

            // These are built-in user fields rather than profile properties; profile 0 marks them,
            // and the date fields switch to 2 below.
            if (searchName == "User Name" || searchName == "Display Name" || searchName == "Email" || searchName == "Create Date"
                || searchName == "LastLogin Date" || searchName== "IsAuthorized" || searchName== "LastModifiedOnDate")
            {
                searchProfile = 0;
                if (searchName == "Create Date" || searchName == "LastLogin Date" || searchName=="LastModifiedOnDate")
                {
                    searchProfile = 2;
                    try
                    {
                        string locale = "en-US";
                        if (Session["DNNMUMS_CurrentLocale"] != null)
                            locale = Session["DNNMUMS_CurrentLocale"].ToString();

                        CultureInfo provider = new CultureInfo(locale);
                        // The typed date is parsed with the session locale, defaulting to en-US,
                        // and rewritten as yyyy-MM-dd; if parsing fails with a FormatException the
                        // raw text is passed on unchanged.
                        DateTime dtUsers = DateTime.Parse(searchValue, provider);
                        searchValue = dtUsers.ToString("yyyy-MM-dd");
                    }
                    catch (FormatException)
                    { }
                }
                // Spaces are removed to form the field name passed to the provider, so "LastLogin
                // Date" becomes "LastLoginDate" and "IsAuthorized" becomes "Authorised".
                searchName = searchName.Replace(" ", "");
                if (searchName == "IsAuthorized")
                    searchName = "Authorised";
            }
            else if (searchName == "IsDeleted")
            {
                // IsDeleted and IsLocked each get their own profile code (4 and 5); every other
                // name is treated as a profile property (1).
                searchProfile = 4;
            }
            else if (searchName == "IsLocked")
            {
                searchProfile = 5;
            }
            else
                searchProfile = 1;
        }

        /// <summary>
        /// Session-backed template shared by all calls of this session; the getter returns null
        /// until a template is stored, and Session.Add replaces any earlier value under the same
        /// key.
        /// </summary>
        private Template currentTemplate
        {
            get
            { return (Session["DNNMUMS_CurrentUserTemplate"] == null) ? 
                null : (Template)Session["DNNMUMS_CurrentUserTemplate"]; }
            set
            { Session.Add("DNNMUMS_CurrentUserTemplate", value); }
        }
        /// <summary>
        /// Builds a "|"-delimited list of role IDs for the portal from template entries of the form
        /// "p{portal}_r{id}". For portal 0, "p0_r5|p1_r7|p0_r9" gives "|5|9|".
        /// </summary>
        private string getRoles(int portalID, string roles, bool addDefault)
        {
            
                // The list starts and ends with "|" so each ID can be matched as "|id|".
                string onlyroles = "|";
                string[] roleArray = roles.Split('|');
                foreach (string role in roleArray)
                {
                    if (role.Contains("p" + portalID + "_r"))
                    {
                        onlyroles += role.Replace("p" + portalID + "_r", "") + "|";
                    }
                }
                // Only "|" means no role of this portal was listed in the template.
                if(onlyroles=="|")
                {
                    // CR0034 Exclude Registered Users Role
                    RoleController rolecontroller = new RoleController();
                    if(addDefault)
                    {
                        // For the include list, an empty selection falls back to the Registered
                        // Users role; if that role is not found the result stays "|".
                        RoleInfo roleInfo = rolecontroller.GetRoleByName(portalID, "Registered Users");
                        if (roleInfo != null)
                            onlyroles += roleInfo.RoleID + "|";
                    }
                }
                return onlyroles;
        }

        /// <summary>
        /// Toggles a single user in the checked set: "|5|" with userID "5" becomes "|", and with
        /// "7" becomes "|5|7|".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SessionUser(string userID)
        {
            // A missing session value starts the set as "|" so the "|id|" match works from the
            // first entry.
            string users = Session["DNNMUMS_CheckedUsers"] != null ? 
                Session["DNNMUMS_CheckedUsers"].ToString() : "|";

            if (users.Contains("|" + userID + "|"))
                users = users.Replace("|" + userID + "|", "|");
            else
                users = users + userID + "|";

            Session["DNNMUMS_CheckedUsers"] = users;
        }

        /// <summary>
        /// Selects or clears every user that matches the filters, not just the visible page, and
        /// returns the updated checked set.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GridAllCommand(string ret, bool select)
        {
            /* ret consists of the following for 3 search criteria:
             * UserName;Operator1;test0|Email;Operator10;test1|Last Login Date;Operator13;|AND|Template:pX
             * If select == false, then unselect all users that match the criteria
             * If select == true, then select all users that match the criteria
             */
            int totalrecords = 0;
            string searchName = null, searchValue = null, searchOperator = null;

            string searchName1 = null, searchValue1 = null, searchOperator1 = null;
            string searchName2 = null, searchValue2 = null, searchOperator2 = null;
            int searchProfile = 0;
            int searchProfile1 = 0;
            int searchProfile2 = 0;
            // Unlike GetRecords, there is no check for a missing portal ID before parsing it here.
            int portalID = int.Parse(Session["DNNMUMS_CurrentPortalID"].ToString());
            string orderBy = "userid";
            string searchType = "AND";

            if (currentTemplate == null)
                return null;

                string[] colFilter = ret.Split('|');

                // All parts are visited here, but only indices 0 to 2 match a case, so the search
                // type and template parts are skipped by the switch.
                for (int iLocal = 0; iLocal < colFilter.Length; iLocal++)
                {
                    switch (iLocal)
                    {
                        case 0:
                            setSearchVariables(colFilter[iLocal], ref searchName, ref searchValue, ref searchOperator, ref searchProfile);
                            break;
                        case 1:
                            setSearchVariables(colFilter[iLocal], ref searchName1, ref searchValue1, ref searchOperator1, ref searchProfile1);
                            break;
                        case 2:
                            setSearchVariables(colFilter[iLocal], ref searchName2, ref searchValue2, ref searchOperator2, ref searchProfile2);
                            break;
                    }
                }

                if (colFilter.Length > 1)
                {
                    // The search type is still read from the second-to-last part; the template
                    // name in the last part is not loaded here, so the session template set by
                    // GetRecords applies.
                    searchType = colFilter[colFilter.Length - 2];
                }

                DAL.DataProvider tempDataProvider = DAL.DataProvider.Instance();

                string roles = getRoles(portalID, currentTemplate.IncludeRoles, true);
                string excluderoles = getRoles(portalID, currentTemplate.ExcludeRoles, false);
                // Page 1 with page size 0 and a fixed ascending order is passed so SearchUsers
                // returns the matching users for this call.
                ArrayList fullrecords = tempDataProvider.SearchUsers(
                    portalID, searchName, searchValue, searchProfile, searchOperator,
                    searchName1, searchValue1, searchProfile1, searchOperator1,
                    searchName2, searchValue2, searchProfile2, searchOperator2,
                    searchType, 1, 0,
                    orderBy, "userid", "userid", "ASC", ref totalrecords,
                    roles, excluderoles);

            // Copy session....
            string users = Session["DNNMUMS_CheckedUsers"] != null ?
                Session["DNNMUMS_CheckedUsers"].ToString() : "|";
            // Adding or removing users from the session...
            foreach (UserInfo user in fullrecords)
            {
                // Keys here combine user and portal, so user 12 in portal 0 turns "|" into
                // "|12_0|", and the Contains checks prevent duplicates on select.
                if (select)
                {
                    // add...
                    if (!users.Contains("|" + user.UserID + "_" + portalID + "|"))
                        users += user.UserID + "_" + portalID + "|";
                }
                else
                {
                    // remove
                    if (users.Contains("|" + user.UserID + "_" + portalID + "|"))
                        users = users.Replace("|" + user.UserID + "_" + portalID + "|", "|");
                }
            }

            // The updated set is saved back to session and also returned so the client can refresh
            // its check marks without another call.
            Session["DNNMUMS_CheckedUsers"] = users;
            return users;
        }

        /// <summary>
        /// Returns the raw "|"-delimited checked set, or an empty string when nothing has been
        /// stored in this session.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetCheckedUsers()
        {
            if (Session["DNNMUMS_CheckedUsers"] != null)
                return Session["DNNMUMS_CheckedUsers"].ToString();
            else
                return string.Empty;
        }
        #endregion

        [WebMethod(EnableSession = true)]
        private string formatDate(IConvertible date)
        {
            string locale = "en-US";
            if (Session["DNNMUMS_CurrentLocale"] != null)
                locale = Session["DNNMUMS_CurrentLocale"].ToString();
            CultureInfo provider = new CultureInfo(locale);

            return date.ToString(provider); ;
        }
    }
}
