/*
 * Renders one page of a portal user directory as HTML, for client script that calls the web
 * method. GetData parses a paged filter string and loads the module's settings. It asks
 * buildDataSource for the matching user ids and total count, then has buildXmlData fill the
 * module's template once per user through processTemplateEx. Last, it adds a pager whose links
 * call the client script again with a PAGE# prefix. The one settings hashtable goes through every
 * step and chooses the operator, page size, sort order, template, columns and display options. The
 * finished markup is HTML-decoded once before it is returned, which is why the token renderer
 * encodes user text twice.
 */
#region " Imports "

using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;

using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using ZalneLix.UserDirectoryManager;
using ZalneLix.UserDirectoryManager.Utilities;
using Microsoft.ApplicationBlocks.Data;

#endregion

namespace ZalneLix.UDM.DirectoryView
{
    // Here "Utils" would name the namespace ZalneLix.UDM.Utils; the service's helpers are the directory's.
    using Utils = ZalneLix.UserDirectoryManager.Utilities.Utils;

    #region " Usings "
    using System;
    using System.Web;
    using System.Web.UI;
    
    #endregion
    /// <summary>
    /// The ScriptService attribute lets ASP.NET AJAX client script call the WebMethods of this
    /// class with JSON, on top of plain SOAP requests.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    public class UDM_DirService : WebService
    {
        /// <summary>
        /// Returns a two-element array: the clientID passed in, and the markup for the requested
        /// page. param is a '|'-separated list of search filters and may start with "PAGE#n#" to
        /// ask for page n. The tabModuleID picks the module instance whose settings drive the whole
        /// request.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string[] GetData(string param, int tabModuleID, int portalID, int currUserID, string clientID)
        {
            // The tab-module settings are read once here and passed to every helper below, so each
            // request uses the current configuration.
            ModuleController modSettingsCtrl = new ModuleController();
            Hashtable settings = modSettingsCtrl.GetTabModuleSettings(tabModuleID);
            // When admin search is switched on, the stored "SearchAdmin" text is appended to the
            // caller's filter string before any parsing, so it is split into filters like the
            // rest.
            if (Utils.GetSettings(Const._sett_Allow_AdminSearch, settings) == "1") param += settings["SearchAdmin"].ToString();
            string search1name = null;
            string search2name = null;
            string search3name = null;
            string search1value = null;
            string search2value = null;
            string search3value = null;
            string search1operator = null;
            string search2operator = null;
            string search3operator = null;
            int search1profile = 0;
            int search2profile = 0;
            int search3profile = 0;
            // The main operator and page size come from settings and fall back to "OR" and 12 (see
            // getOperator and getPageSize).
            string mainOperator = getOperator(settings);
            int pageSize = getPageSize(settings);
            // pageIndex is 1-based; recordcount is filled by buildDataSource from the query's
            // output parameter.
            int pageIndex = 1;
            int recordcount = 0;
            // Pager links send a prefix such as "PAGE#3#rest": Substring(5) leaves "3#rest", the
            // text before the next '#' becomes pageIndex 3, and "rest" becomes the filter string.
            if (param.IndexOf("PAGE#") > -1)
            {
                string tmpstr = param.Substring(5);
                int tmppos = tmpstr.IndexOf("#");
                param = tmpstr.Substring(tmppos + 1);
                tmpstr = tmpstr.Substring(0, tmppos);
                pageIndex = int.Parse(tmpstr);
            }

            // extract search filters
            string[] filters = param.Split('|');
            // Only positions 0, 1 and 2 are read, so at most three filters apply and any further
            // ones are ignored; slots with no filter stay null or 0.
            for (int i = 0; i < filters.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // The helper fills name, value, operator and profile flag for slot 1 from
                        // the raw filter text and the current thread culture.
                        Utils.SetSearchVariables(filters[i], ref search1name, ref search1value, ref search1operator, ref search1profile, Thread.CurrentThread.CurrentCulture.ToString());
                        if (!string.IsNullOrEmpty(search1name))
                        {
                            // For country and region filters, the value is set again by a
                            // dedicated helper that reads the same raw filter text.
                            if (search1name.ToLower() == "country")
                            {
                                Utils.setCountrySearchValueByLINQ(filters[i], ref search1value);
                            }
                            if (search1name.ToLower() == "region")
                            {
                                Utils.setRegionSearchValueByLINQ(filters[i], ref search1value);
                            }
                        } 
                        break;
                    case 1:
                        
                        // Slot 2 goes through the same parse and country or region override as
                        // slot 1.
                        Utils.SetSearchVariables(filters[i], ref search2name, ref search2value, ref search2operator, ref search2profile, Thread.CurrentThread.CurrentCulture.ToString());
                        if (!string.IsNullOrEmpty(search2name))
                        {
                            if (search2name.ToLower() == "country") Utils.setCountrySearchValueByLINQ(filters[i], ref search2value);
                            if (search2name.ToLower() == "region")
                            {
                                Utils.setRegionSearchValueByLINQ(filters[i], ref search2value);
                            }
                        }
                        break;
                    case 2:
                        
                        // Slot 3 goes through the same parse and override again.
                        Utils.SetSearchVariables(filters[i], ref search3name, ref search3value, ref search3operator, ref search3profile, Thread.CurrentThread.CurrentCulture.ToString());
                        if (!string.IsNullOrEmpty(search3name))
                        {
                            if (search3name.ToLower() == "country") Utils.setCountrySearchValueByLINQ(filters[i], ref search3value);
                            if (search3name.ToLower() == "region")
                            {
                                Utils.setRegionSearchValueByLINQ(filters[i], ref search3value);
                            }
                        }
                        break;
                }
            }
            // If the first slot has no value, filled slots are moved up so the query always gets
            // its first criterion in slot 1. When slot 2 has a value, slots 2 and 3 move up one
            // place; otherwise, when only slot 3 has a value, it is copied into slot 1.
            if (string.IsNullOrEmpty(search1value))
            {
                if (!string.IsNullOrEmpty(search2value))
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
                else if (!string.IsNullOrEmpty(search3value))
                {
                    search1name = search3name;
                    search1value = search3value;
                    search1operator = search3operator;
                    search1profile = search3profile;
                }
            }

            // The first query uses the requested page; recordcount is returned by reference and is
            // used both by the check below and by the pager.
            DataTable ret = buildDataSource(search1name, search1value, search1operator, search1profile, search2name, search2value, search2operator, search2profile, search3name, search3value, search3operator, search3profile, mainOperator, pageSize, pageIndex, ref recordcount,portalID,tabModuleID, settings);
            // Example: 24 records with page size 12 and a request for page 3 gives 3 > 2 with
            // remainder 0, so page 1 is fetched again. With 0 records, 1 > 0 and remainder 0, so
            // page 1 is also fetched again.
            if (pageIndex > (recordcount / pageSize) && (recordcount % pageSize) == 0)
            {
                pageIndex = 1;
                ret = buildDataSource(search1name, search1value, search1operator, search1profile, search2name, search2value, search2operator, search2profile, search3name, search3value,search3operator, search3profile, mainOperator, pageSize, pageIndex, ref recordcount, portalID,tabModuleID, settings);
            }

            // buildXmlData returns null when no rows came back; string concatenation treats that
            // null as empty, so only the footer is sent.
            string xmldata = buildXmlData(ret.DefaultView, settings, portalID, currUserID, clientID,tabModuleID);

            xmldata += "<br><table class=\"DMDVFooter\" width='100%'><tr><td style=\"text-align:center;white-space:normal\">";
            // The client id is encoded once here and used in every pager link so it can sit inside
            // a quoted JavaScript argument within an href.
            string clientArg = toScriptArgument(clientID);
            // Pages are rounded up: 25 records at 12 per page gives 25/12 = 2, and the remainder 1
            // raises it to 3.
            int maxpage = (recordcount / pageSize);
            if ((recordcount%pageSize) > 0) maxpage++;
            // Out-of-range page numbers are shown as page 1 in the pager, even though the rows
            // above were fetched for the requested index.
            if (pageIndex > maxpage || pageIndex < 1) pageIndex = 1;
            if (maxpage > 1)
            {
                // Page links are shown in blocks of ten: pageIndex 13 gives startpage 1, so links
                // 11 to 20 appear (cut at maxpage) and 13 is bold, with no link.
                int startpage = (pageIndex - 1)/10;
                // Each link calls runCallBack with a "PAGE#n#" prefix, which GetData parses back
                // into pageIndex on the next request.
                if (pageIndex > 1) xmldata += "<a href=\"javascript:runCallBack('PAGE#" + (pageIndex - 1) + "#', '" + clientArg + "', " + tabModuleID + ", " + portalID + ", " + currUserID + ");\">" + Utils.GetGlobalResource("PreviousPage") + "</a>&nbsp;&nbsp;&nbsp;";

                // The loop stops early once a link number would pass maxpage, so the last block
                // may hold fewer than ten links.
                for (int i = 1; i <= 10; i++)
                {
                    if (((startpage*10)+i) > maxpage) break;
                    if (((startpage*10)+i) == pageIndex)
                        xmldata += "<a><b>" + ((startpage*10)+i) + "</b></a>&nbsp;";
                    else xmldata += "<a href=\"javascript:runCallBack('PAGE#" + ((startpage*10)+i) + "#', '" + clientArg + "', " + tabModuleID + ", " + portalID + ", " + currUserID + ");\">" + ((startpage*10)+i) + "</a>&nbsp;";
                }

                if (pageIndex < maxpage) xmldata += "&nbsp;&nbsp;&nbsp;<a href=\"javascript:runCallBack('PAGE#" + (pageIndex + 1) + "#', '" + clientArg + "', " + tabModuleID + ", " + portalID + ", " + currUserID + ");\">" + Utils.GetGlobalResource("NextPage") + "</a>";
            }
            // The jump box gets the id clientID + "_pageInput", so JumpToPage can find the input
            // from the same client argument; the id is attribute-encoded because it sits inside
            // markup.
            if ((maxpage) > 1)
                xmldata += "</td></tr><tr><td align='center'>Jump to page <input type='text' size='4' id='" + HttpUtility.HtmlAttributeEncode(clientID) + "_pageInput'>&nbsp;<a href=\"javascript:JumpToPage('" + clientArg + "', " + tabModuleID + ", " + portalID + ", " + currUserID + ");\">GO</a>";
            xmldata += "</td></tr></table>";

            // The client id is returned beside the markup so the caller can match the response to
            // its control.
            string[] retString = new string[2];
            retString[0] = clientID;
            retString[1] = xmldata;
            return retString;
        }


        // This method builds the Datasource
        private DataTable buildDataSource(string search1name, string search1value, string search1operator, int search1profile, string search2name, string search2value, string search2operator, int search2profile, string search3name, string search3value, string search3operator, int search3profile, string mainOperator, int pageSize, int pageIndex, ref int recordcount, int portalID, int tabModuleID, IDictionary settings)
        {
            //get the data from DB
            DataProvider provider = DataProvider.Instance();

            // The provider query gets the three filter slots, the main operator, paging, and three
            // sort keys with their types and direction, all taken from settings. It returns a
            // reader over the matching user ids for this page only.
            IDataReader dr = provider.MDPro_GetUsersQuick(portalID, search1name, search1value, search1profile, search1operator, search2name, search2value, search2profile, search2operator, search3name, search3value, search3profile, search3operator, mainOperator, pageIndex, pageSize, tabModuleID, getOrder(1, settings), getOrder(2, settings), getOrder(3, settings), getDirection(settings), ref recordcount, getOrderType(1, settings), getOrderType(2, settings), getOrderType(3, settings));
            // The reader must be closed before the output parameter is read, because ADO.NET fills
            // output parameters only after the reader is closed.
            ArrayList userList = Utils.GetUserIDsFromDataReader(dr);
            dr.Close();
            // @recordcount holds the total number of matches across all pages, which drives the
            // pager in GetData.
            recordcount = System.Convert.ToInt32(provider.Command().Parameters["@recordcount"].Value);

            //create the return datatable
            DataTable ret = new DataTable("");
            // Profile definitions for the portal add one column per property after the fixed
            // columns.
            ProfilePropertyDefinitionCollection portalProfile;
            portalProfile = ProfileController.GetPropertyDefinitionsByPortal(portalID, false, false);
            
            // Add the minimum columns
            addColumns("id", ret);
            addColumns("User Name", ret);
            addColumns("Display Name", ret);
            addColumns("Email", ret);
            addColumns("userrole", ret);
            // addColumns skips names that already exist, so a profile property named like a fixed
            // column (for example "Email") does not add a second column.
            foreach (ProfilePropertyDefinition ppd in portalProfile)
            {
                addColumns(ppd.PropertyName, ret);
            }
            
            // Each user gets a row in which only "id" is filled; the other columns stay empty, and
            // buildXmlData reads only the id.
            for (int i = 0; i < userList.Count; i++)
            {
                DataRow row = ret.NewRow();
                row["id"] = userList[i].ToString();
                ret.Rows.Add(row);
            }

            // data is the table that is actually returned; its columns are copied from ret in the
            // order set in the admin settings.
            DataTable data = new DataTable();
            
            // Sort and Add the Columns in the Order configured in Admin
            ArrayList myList = new ArrayList();
            IDictionaryEnumerator SettingsEnumerator = settings.GetEnumerator();
            while (SettingsEnumerator.MoveNext())
            {
                // Settings whose key starts with "txt" name display columns: the key "txtEmail"
                // stands for the column "Email".
                if (SettingsEnumerator.Key.ToString().Substring(0, 3) == "txt")
                {
                    SettingsObject tmps = new SettingsObject(SettingsEnumerator.Key.ToString(), SettingsEnumerator.Value.ToString());
                    myList.Add(tmps);
                }
            }
            // SettingsComparer sets the column order; sorting is skipped when no column settings
            // exist.
            if (myList.Count > 0)
            {
                SettingsComparer tmpstc = new SettingsComparer();
                myList.Sort(tmpstc);
            }
            string newCol;
            for (int i = 0; i < myList.Count; i++)
            {
                // The "txt" prefix is removed to get the column name that AddNewColumn copies from
                // ret into data.
                newCol = ((SettingsObject)myList[i]).Key.Substring(3);
                Utils.AddNewColumn(newCol,data,ret);
            }
            // "id" is always added last, so buildXmlData can look up each user whatever columns
            // were configured.
            Utils.AddNewColumn("id", data, ret);

            return data;
        }

        /// <summary>
        /// Builds the page body by repeating the main template and filling each of its [DATA] slots
        /// with one rendered user. Example: a main template with three [DATA] slots and seven users
        /// gives three copies holding 3, 3 and 1 users; the two slots left over become empty.
        /// </summary>
        private string buildXmlData(DataView dv, Hashtable settings, int portalID, int currUserID, string ctlID, int tabModuleID)
        {
            UserController userCtrl = new UserController();
            // Open current template
            string templatename = "default.tpl";
            // Falls back to "default.tpl" when the module has no template setting.
            if (settings["UDMTemplate"] != null) templatename = settings["UDMTemplate"].ToString();
            DirViewTemplate dt = DirViewTemplate.LoadTemplate(templatename);
            string templatetext;
            // The field list is worked out from the user template and passed along, but rendering
            // reads the tokens directly from the template text.
            ArrayList fields = getFieldsFromTemplate(dt._usertemplate);
            string retval = null;
            int max = dv.Count;
            int i = 0;

            // The number of [DATA] slots sets how many users each copy of the main template holds.
            int nrDataTags = getNrDataInMainTemplate(dt._maintemplate);

            // Each pass through the outer loop appends one more copy of the main template, then
            // fills its slots from the current row onward.
            while (i < max)
            {
                retval += dt._maintemplate;
                for (int k = 0; k < nrDataTags; k++)
                {
                    if (i >= max) break;
                    // Each row's id is parsed back to an int and loaded as a full UserInfo for
                    // this portal; every other column of the view is ignored.
                    UserInfo uInfo = userCtrl.GetUser(portalID, int.Parse(dv[i]["id"].ToString()));

                    string tmplusertext = dt._usertemplate;

                    // A detail-page field of "-1" means none. Otherwise that field's [token] in
                    // the user template is replaced with a detail link before general rendering,
                    // so processTemplateEx never sees it as a plain token.
                    if (dt._detailPageField != "-1")
                    {
                        string detailField = "[" + dt._detailPageField + "]";
                        tmplusertext = tmplusertext.Replace(detailField, Utils.GetDetailLink(uInfo.UserID, portalID, settings, false, detailField));
                    }

                    // The vCard field works the same way: "-1" turns it off, and any other value
                    // has its [token] replaced with a vCard link first.
                    if (dt._vcardField != "-1")
                    {
                        string detailField = "[" + dt._vcardField + "]";
                        tmplusertext = tmplusertext.Replace(detailField, Utils.GetVCardLink(uInfo.UserID, portalID, Utils.GetGridVeiwSettings(), false, detailField));
                    }

                    // Renders the remaining tokens of the user template for this user.
                    templatetext = processTemplateEx(tmplusertext, fields, uInfo, settings, dt._formatEmail, portalID, currUserID,ctlID, tabModuleID);
                    // Only the first [DATA] left in the text is replaced, so users fill slots in
                    // order across the copies of the main template.
                    retval = replaceFirst(retval, "[DATA]", templatetext);

                    i++;
                }

                // With no [DATA] in the main template, the inner loop never moves i forward; this
                // break stops the outer loop after a single copy.
                if (i == 0) break;
            }
            if (retval == null) return null;
            // Clears the [DATA] slots that no user filled in the last copy.
            retval = retval.Replace("[DATA]", "");

            // The single HTML decode here undoes one of the two encodings applied to display names
            // and profile values in processTemplateEx.
            return Server.HtmlDecode(retval);
        }

        private string processTemplate(string templateText, ArrayList fields, UserInfo userInfo, Hashtable settings, bool formatEmail, int portalID, int currUserID, string ctlID, int tabModuleID)
        {
            var field = "";
            string prevfield = null;
            var outputText = templateText;
            ArrayList UDMQuestions = null;
            
            QuestionController DControl = new QuestionController();
           
            ProfilePropertyDefinitionCollection portalProfile;
            portalProfile = ProfileController.GetPropertyDefinitionsByPortal(portalID, false, false);
            ListController listController = new ListController();

            int thumb_width = int.Parse(Utils.GetSettings("UDM_Thumb_Width", settings));
            int thumb_height = int.Parse(Utils.GetSettings("UDM_Thumb_Height", settings));

            if (Utils.IsDRIntegrate(userInfo.PortalID) != 0)
            {
                UDMQuestions = DControl.GetQuestions();
            }
            for (int i = 0; i < fields.Count; i++)
            {
                field = fields[i].ToString().Replace("[", "").Replace("]", "");
                if (i > 0) prevfield = fields[i - 1].ToString().Replace("[", "").Replace("]", "");

            if (prevfield == "Detail_Link")
            {
                if (settings["dv_detailview"] != null && settings["dv_detailview"].ToString() == "1")
                {
                    outputText = outputText.Replace(fields[i].ToString(), Utils.GetDetailLink(userInfo.UserID, portalID, settings, false, fields[i].ToString()));
                }
            }
            if (prevfield == "Search")
            {
                outputText = outputText.Replace(fields[i].ToString(), "<a href=\"javascript:runCallBackFromField('" + field + "','" + fields[i] + "', '" + toScriptArgument(ctlID) + "', " + tabModuleID + ", " + portalID + ", " + currUserID + ");\">" + fields[i] + "</a>");
            }
            if (prevfield == "EmailForm")
            {
                bool captcha = bool.Parse(Utils.GetSettings("UDM_Email_Form_Captcha", settings));
                string sender = Utils.GetSettings("UDM_Email_Form_Sender", settings);
                bool senderon = Convert.ToBoolean(Utils.GetSettings("UDM_Email_Form_SenderOnOff", settings));
                outputText = outputText.Replace(fields[i].ToString(), "<a href=\"" + Globals.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/") + "EmailForm.aspx?userid=" + userInfo.UserID + "&portalid=" + userInfo.PortalID + "&curruser=" + currUserID + "&captcha=" + captcha.ToString() + "&sender=" + sender + "&senderon=" + senderon.ToString() + "&tabmoduleid=" + tabModuleID + "\" onclick=\"return hs.htmlExpand(this, { objectType: 'iframe', allowSizeReduction: true } )\">" + fields[i] + "</a>");
                if (field == "Email") formatEmail = false;
            }

                switch (field)
                {
                    case "UserID":
                        outputText = outputText.Replace(fields[i].ToString(), userInfo.UserID.ToString());
                        break;
                    case "User Name":
                        outputText = outputText.Replace(fields[i].ToString(), userInfo.Username);
                        break;
                    case "Display Name":
                        outputText = outputText.Replace(fields[i].ToString(), userInfo.DisplayName);
                        break;
                    case "Email":
                        outputText = formatEmail ? outputText.Replace(fields[i].ToString(), Utils.FormatEmail(userInfo.Email)) : outputText.Replace(fields[i].ToString(), userInfo.Email);
                        break;
                    case "Create Date":
                        outputText = outputText.Replace(fields[i].ToString(), userInfo.Membership.CreatedDate.ToString());
                        break;
                    case "LastLogin Date":
                        outputText = outputText.Replace(fields[i].ToString(), userInfo.Membership.LastLoginDate.ToString());
                        break;
                    case "Photo":
                        outputText = outputText.Replace(fields[i].ToString(), Utils.GetDNNPhotoCode(userInfo, thumb_width, thumb_height));
                        break;
                    default:
                        if (field == "Detail_Icon" && settings["dv_detailview"] != null && settings["dv_detailview"].ToString() == "1")
                        {
                            outputText = outputText.Replace(fields[i].ToString(), Utils.GetDetailLink(userInfo.UserID, portalID, settings, true, string.Empty));
                        }
                        else
                            if (field == "MyProfile_Icon")
                            {
                                outputText = outputText.Replace(fields[i].ToString(), Utils.GetMyProfileLink(userInfo.UserID.ToString()));
                            }
                        else
                            if (field == "Detail_Link" && settings["dv_detailview"] != null && settings["dv_detailview"].ToString() == "1")
                            {
                                outputText = outputText.Replace(fields[i].ToString(), "");
                            }
                        else
                            if (field == "UserRoles")
                            {
                                string roles = Utils.GetUserRoles(userInfo.UserID, portalID, Utils.GetGlobalResource("RoleSeparator.Text"), settings);
                                outputText = string.IsNullOrEmpty(roles) ? outputText.Replace(fields[i].ToString(), "") : outputText.Replace(fields[i].ToString(), roles);

                            }
                            else
                                if (field == "vCard")
                                {
                                    outputText = outputText.Replace(fields[i].ToString(), Utils.GetVCardLink(userInfo.UserID, portalID, settings, true, string.Empty));
                                }
                                else
                                    if (field.Contains("DR_"))
                                    {
                                        if (Utils.IsDRIntegrate(userInfo.PortalID) != 0)
                                        {
                                            foreach (QuestionInfo qi in UDMQuestions)
                                            {
                                                if (field.Replace("DR_", "").Replace(" ", "_") == qi.Question.Replace(" ", "_"))
                                                {
                                                    outputText = (DControl.GetQuestionValue(qi.DynamicQuestionID, userInfo.UserID) != null ?
                                                        outputText.Replace(fields[i].ToString(), DControl.GetQuestionValue(qi.DynamicQuestionID, userInfo.UserID).Response) :
                                                        outputText.Replace(fields[i].ToString(), ""));
                                                }
                                            }
                                        }
                                        else outputText = outputText.Replace(fields[i].ToString(), "");

                                    }
                                    else
                                    {
                                        ProfilePropertyDefinition tmpppd = portalProfile.GetByName(field);
                                        if (tmpppd != null)
                                        {
                                            UserInfo requestUInfo = UserController.GetUserById(portalID, currUserID);
                                            PortalController pCtrl = new PortalController();
                                            PortalInfo cpInfo = pCtrl.GetPortal(portalID);
                                            if (Utils.CheckSecurityVisible(tmpppd.PropertyName, userInfo, requestUInfo, cpInfo.AdministratorRoleName) ||
                                                Utils.GetSettings(Const._sett_Profile_View_Perm, settings) != "1")
                                            {
                                                string value = userInfo.Profile.GetPropertyValue(tmpppd.PropertyName);

                                                if (tmpppd.PropertyName.ToUpper() == "WEBSITE")
                                                {
                                                    outputText = string.IsNullOrEmpty(value) ? outputText.Replace(fields[i].ToString(), "") : outputText.Replace(fields[i].ToString(), HtmlUtils.FormatWebsite(value));
                                                    break;
                                                }
                                                else
                                                {
                                                    ListEntryInfo datatype = listController.GetListEntryInfo(tmpppd.DataType);
                                                    if (datatype != null && datatype.Value == "MyPix")
                                                    {
                                                        string paths = Utils.GetPhotoLink(userInfo, settings);
                                                        outputText = outputText.Replace(fields[i].ToString(), paths);

                                                    }
                                                    else if (datatype != null && datatype.Value == "ZalneLix UDM PhotoUpload" && value != null && value != string.Empty)
                                                    {

                                                        string imgsize = string.Empty;

                                                        if (thumb_width > 0)
                                                        {
                                                            imgsize = imgsize + " width=\"" + thumb_width + "\"";
                                                        }
                                                        if (thumb_height > 0)
                                                        {
                                                            imgsize = imgsize + " height=\"" + thumb_height + "\"";
                                                        }

                                                        outputText = outputText.Replace(fields[i].ToString(), "<img src=\"" + Globals.ResolveUrl(value) + "\"" + imgsize + "></img>");
                                                    }
                                                    else if (datatype != null && datatype.Value == "MyVideo")
                                                    {
                                                        outputText = outputText.Replace(fields[i].ToString(),Utils.GetVidLinks(userInfo));
                                                    }
                                                    else if (datatype != null && datatype.Value == "MyAudio")
                                                    {
                                                         outputText = outputText.Replace(fields[i].ToString(), Utils.GetAudLinks(userInfo));
                                                    }
                                                    else outputText = outputText.Replace(fields[i].ToString(), value);
                                                }
                                            }
                                            else
                                            {
                                                outputText = outputText.Replace(fields[i].ToString(), "");
                                            }
                                        }
                                        else
                                        {
                                            outputText = outputText.Replace(fields[i].ToString(), "");
                                        }
                                    }
                        break;
                   }
            }

            return outputText;
        }

        /// <summary>
        /// Renders one user's template by splitting it on square brackets. The pieces at even
        /// indexes are literal text and those at odd indexes are token names, matched without
        /// regard to case. Tokens in the form [IsInRole:X] ... [/IsInRole:X] hide the text between
        /// them from the current visitor unless that visitor is in one of the listed roles.
        /// </summary>
        private string processTemplateEx(string strSourceText, ArrayList fields, UserInfo userInfo, Hashtable settings, bool formatEmail, int portalID, int currUserID, string ctlID, int tabModuleID)
        {
            ArrayList UDMQuestions = null;
            QuestionController DControl = new QuestionController();

            // Thumbnail sizes are parsed with int.Parse, so these settings must hold integers or
            // the call throws.
            int thumb_width = int.Parse(Utils.GetSettings("UDM_Thumb_Width", settings));
            int thumb_height = int.Parse(Utils.GetSettings("UDM_Thumb_Height", settings));

            // Questions are loaded once per user template only when the question integration is on
            // for the user's portal; DR_ tokens use this list.
            if (Utils.IsDRIntegrate(userInfo.PortalID) != 0)
            {
                UDMQuestions = DControl.GetQuestions();
            }
            //build result in stringBuilder starting with input  template to improve performance
            var sb = new StringBuilder("");
            
            // Example: "Hi [User Name]!" splits into "Hi ", "User Name", "!"; the loop then
            // appends "Hi ", the user name, and "!".
            var tmpFields = strSourceText.Split("[]".ToCharArray());
            // Role checks use the visitor of the current request, not the currUserID argument;
            // with no logged-in user an empty UserInfo is used.
            UserInfo currUser = UserController.GetCurrentUserInfo() ?? new UserInfo();
            // The step of 2 keeps i on literal pieces; the token for each piece, if any, is at i +
            // 1.
            for (int i = 0; i <= tmpFields.Length - 1; i += 2)
            {
                //append text between [...]
                sb.Append(tmpFields[i].ToString().Replace(@"\{", "[").Replace(@"\}", "]"));

                //handle token " [..] " 
                if (i < tmpFields.Length - 1)
                {
                    // The uppercased token is kept outside the try so the catch can name it in its
                    // message.
                    var strToken = tmpFields[i + 1].ToUpper();
                    try
                    {
                        var clearField = tmpFields[i + 1].ToUpper();

                            // Known built-in tokens are compared in uppercase, so "[user name]"
                            // and "[User Name]" render the same.
                            switch (tmpFields[i + 1].ToUpper())
                            {
                                case "USERID":
                                    sb.Append(userInfo.UserID.ToString());
                                    break;

                                case "USER NAME":
                                    sb.Append(userInfo.Username);
                                    break;

                                case "DISPLAY NAME":
                                    //encoded twice because the whole output is HTML-decoded once before it is returned
                                    sb.Append(HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(userInfo.DisplayName)));
                                    break;

                                case "EMAIL":
                                    sb.Append(formatEmail ? Utils.FormatEmail(userInfo.Email) : userInfo.Email);
                                    break;

                                case "CREATE DATE":
                                    sb.Append(userInfo.Membership.CreatedDate.ToString());
                                    break;

                                case "LASTLOGIN DATE":
                                    sb.Append(userInfo.Membership.LastLoginDate.ToString());
                                    break;

                                case "PHOTO":
                                    sb.Append(Utils.GetDNNPhotoCode(userInfo, thumb_width, thumb_height));
                                    break;

                          default:
                                    // The default branch handles icons, links, roles, vCard,
                                    // question tokens and profile properties in that order; the
                                    // first match wins, and a token that matches none adds
                                    // nothing.
                                    if (clearField == "Detail_Icon".ToUpper() && settings["dv_detailview"] != null && settings["dv_detailview"].ToString() == "1")
                                    {
                                        sb.Append(Utils.GetDetailLink(userInfo.UserID, portalID, settings, true, string.Empty));
                                    }
                                    else if (clearField == "MyProfile_Icon".ToUpper())
                                        {
                                            sb.Append(Utils.GetMyProfileLink(userInfo.UserID.ToString()));
                                        }
                                    else if (clearField == "Detail_Link".ToUpper() && settings["dv_detailview"] != null && settings["dv_detailview"].ToString() == "1")
                                    {
                                        sb.Append("");
                                    }
                                    else if (clearField == "UserRoles".ToUpper())
                                    {
                                        string roles = Utils.GetUserRoles(userInfo.UserID, portalID, Utils.GetGlobalResource("RoleSeparator.Text"), settings);
                                        sb.Append(string.IsNullOrEmpty(roles) ? "" : roles);
                                    }
                                    else if (clearField == "vCard".ToUpper())
                                    {
                                        sb.Append(Utils.GetVCardLink(userInfo.UserID, portalID, settings, true, string.Empty));
                                    }
                                    else
                                        if (clearField.Contains("DR_"))
                                        {
                                            
                                            // When the integration is off, a DR_ token renders as
                                            // empty text.
                                            if (Utils.IsDRIntegrate(userInfo.PortalID) != 0)
                                            {
                                                foreach (QuestionInfo qi in UDMQuestions)
                                                {
                                                    // Question text and token are compared after spaces
                                                    // become underscores, ignoring case: a token
                                                    // "DR_Favorite_Color" matches the question "Favorite
                                                    // Color".
                                                    if (string.Equals(clearField.Replace("DR_", "").Replace(" ", "_"), qi.Question.Replace(" ", "_"), StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        sb.Append(DControl.GetQuestionValue(qi.DynamicQuestionID, userInfo.UserID) != null ? DControl.GetQuestionValue(qi.DynamicQuestionID, userInfo.UserID).Response : "");
                                                    }
                                                }
                                            }
                                            else sb.Append("");
                                        }
                                        else // process part [....] as a profile field
                                        {
                                            // Profile properties are matched by their uppercased
                                            // name; SingleOrDefault throws if two properties
                                            // differ only in case, and the catch below wraps that
                                            // error.
                                            var tmpppd = userInfo.Profile.ProfileProperties
                                                .OfType<ProfilePropertyDefinition>()
                                                .SingleOrDefault(pd => pd.PropertyName.ToUpper() == clearField);

                                            if (tmpppd != null)
                                            {
                                                //encoded twice because the whole output is HTML-decoded once before it is returned
                                                sb.Append(HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(GetFieldValue(clearField, userInfo))));
                                            }
                                        }

                                    //Conditional Logic IsInRole
                                    if (tmpFields[i + 1].ToUpper().StartsWith("ISINROLE:"))
                                    {
                                        // The role list keeps its original case:
                                        // "[IsInRole:Admins,Staff]" gives "Admins,Staff".
                                        var token = tmpFields[i + 1].Substring(9, tmpFields[i + 1].Length - 9);
                                        //if portal administrator skip role-check
                                        if (!currUser.IsSuperUser)
                                        {
                                            //multiple roles allowed, check each one
                                            if (token.Contains(","))
                                            {
                                                // With a comma in the list, one matching role is
                                                // enough; empty entries such as those from a
                                                // trailing comma are dropped.
                                                var userRoles = token.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                var inRole = false;
                                                foreach (var userRole in userRoles)
                                                {
                                                    if (currUser.IsInRole(userRole))
                                                    {
                                                        inRole = true;
                                                        break;
                                                    }
                                                }
                                                // To skip, i advances one piece at a time until the
                                                // next piece is exactly "/" plus the opening token,
                                                // with the same case. The for step then lands on the
                                                // text after the closing token, so the parity of i
                                                // is kept. If the closing token is missing,
                                                // everything to the end is skipped.
                                                if (!inRole)
                                                {
                                                    //skip inner content
                                                    var endToken = "/" + tmpFields[i + 1];
                                                    while (i < tmpFields.Length - 1)
                                                    {
                                                        if (tmpFields[i + 1] == endToken) break;
                                                        else i++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A single role is checked directly and skips the
                                                // same way. When the role check passes, the closing
                                                // "[/IsInRole:X]" token later reaches the default
                                                // branch and adds nothing.
                                                if (!currUser.IsInRole(token))
                                                {
                                                    //skip inner content
                                                    var endToken = "/" + tmpFields[i + 1];
                                                    while (i < tmpFields.Length - 1)
                                                    {
                                                        if (tmpFields[i + 1] == endToken) break;
                                                        else i++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                           }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while rendering a token is raised again as a new Exception
                        // that names the uppercased token and the original message.
                        throw new Exception(string.Format("An exception occured for token: {0}, error message: {1}: ", strToken, ex.Message));
                    }
                }

            }

            return sb.ToString();
        }

        /// <summary>
        /// Resolves a field by name, ignoring case: it first looks for a profile property and, when
        /// none matches, for a public property of UserInfo read by reflection. Example:
        /// "DISPLAYNAME" finds no profile property but does find UserInfo.DisplayName. A name that
        /// matches neither gives an empty string.
        /// </summary>
        private static string GetFieldValue(string objCustomField, UserInfo uInfo)
        {
            string propertyValue = string.Empty;
            // attempt to retrieve property from custom field collection
            string propertyName = objCustomField.ToLower();
            // The name is lowercased, so callers may pass it in any case, such as the uppercased
            // token from processTemplateEx.
            var ppd = uInfo.Profile.ProfileProperties
                .OfType<ProfilePropertyDefinition>()
                .SingleOrDefault(x => x.PropertyName.ToLower() == propertyName);

            if (ppd != null)
            {
                propertyValue = uInfo.Profile.GetPropertyValue(ppd.PropertyName);
            }
            else
            {
                // Reflection covers only public properties of the user object's runtime type.
                Type impl = uInfo.GetType();
                PropertyInfo[] props = impl.GetProperties();
                var pinfo = props.OfType<PropertyInfo>().SingleOrDefault(x => x.Name.ToLower() == propertyName);
      
                if (pinfo != null)
                {
                    propertyValue = pinfo.GetValue(uInfo, null).ToString();
                }
            }
             
            // A null value from the profile store is turned into an empty string, so callers
            // always get a string back.
            if (string.IsNullOrEmpty(propertyValue)) propertyValue = string.Empty;
            return propertyValue;
        }

        /// <summary>
        /// Collects bracketed tokens in document order, duplicates included. The pattern allows one
        /// word, optional spaces, then an optional second word: "[Email]" and "[User Name]" match,
        /// but "[IsInRole:Admins]" does not, because ':' is not a word character.
        /// </summary>
        private static ArrayList getFieldsFromTemplate(string templateText)
        {
            var result = new ArrayList();
            if (!string.IsNullOrEmpty(templateText))
            {
                var regex = new Regex(@"\[\w+\s*\w*\]");

                for (var match = regex.Match(templateText); match.Success; match = match.NextMatch())
                {
                    result.Add(match.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts literal "[DATA]" occurrences, matching case; a null or empty template gives 0.
        /// </summary>
        private static int getNrDataInMainTemplate(string mainTemplate)
        {
            int nrResults = 0;

            if (!string.IsNullOrEmpty(mainTemplate))
            {
                var regex = new Regex(@"\[DATA\]");

                for (var match = regex.Match(mainTemplate); match.Success; match = match.NextMatch())
                {
                    nrResults++;
                }
            }
            return nrResults;
        }

        /// <summary>
        /// The value is first made safe to place in a JavaScript string literal and then
        /// percent-encoded for use inside an href; null becomes empty. Example: "my ctl" becomes
        /// "my%20ctl".
        /// </summary>
        private static string toScriptArgument(string value)
        {
            return Uri.EscapeDataString(HttpUtility.JavaScriptStringEncode(value ?? string.Empty));
        }

        /// <summary>
        /// Replaces only the first occurrence by limiting the StringBuilder replace to the range
        /// from 0 to the end of the first match. Example: in "a[DATA]b[DATA]" the first match is at
        /// 1, so the range is 0 to 7 and the second [DATA] is left alone.
        /// </summary>
        private static string replaceFirst(string text, string oldValue, string newValue)
        {
            var sb = new StringBuilder().Append(text);
            var pos = text.IndexOf(oldValue);
            return sb.Replace(oldValue, newValue, 0, pos + oldValue.Length).ToString();
        }

        /// <summary>
        /// Column names cannot hold spaces here, so each space becomes "___" ("User Name" becomes
        /// "User___Name") while the caption keeps the original name. A name that already exists is
        /// ignored.
        /// </summary>
        private static void addColumns(string colName, DataTable ret)
        {
            var clearcol=colName.Replace(" ","___");
            var column = new DataColumn(clearcol, typeof (string)) {Caption = colName};
            if (!ret.Columns.Contains(clearcol))
                ret.Columns.Add(column);
        }

        /// <summary>
        /// The operator that joins the search filters; "OR" when none is set.
        /// </summary>
        private static string getOperator(IDictionary settings)
        {
            return settings["searchoperator"] != null ? settings["searchoperator"].ToString() : "OR";
        }
        /// <summary>
        /// The first sort key is stored under "order" and defaults to "userid"; keys 2 and 3 are
        /// stored under "order2" and "order3" and default to empty.
        /// </summary>
        private string getOrder(int orderNo, IDictionary settings)
        {
            if (orderNo == 1)
                return settings["order"] != null ? settings["order"].ToString() : "userid";
            else
                return settings["order" + orderNo] != null ? settings["order" + orderNo].ToString() : string.Empty;


        }
        /// <summary>
        /// Looks up the sort-type setting key for the given position and defaults to "A" when the
        /// setting is missing; any other orderNo reads the empty key and so also gets "A".
        /// </summary>
        private string getOrderType(int orderNo, IDictionary settings)
        {
            string tmps = "";
            switch (orderNo)
            {
                case 1:
                    tmps = Const._sett_Grid_Order1Type;
                    break;
                case 2:
                    tmps = Const._sett_Grid_Order2Type;
                    break;
                case 3:
                    tmps = Const._sett_Grid_Order2Type;
                    break;
            }
            return settings[tmps] != null ? settings[tmps].ToString() : "A";
        
        }

        /// <summary>
        /// A missing or non-numeric "pagesize" setting falls back to 12 rows per page.
        /// </summary>
        private int getPageSize(IDictionary settings)
        {
            try
            {
                return int.Parse(settings["pagesize"].ToString());
            }
            catch
            {
                return 12;
            }
        }

        /// <summary>
        /// Sort direction for the query, "asc" unless the module sets "direction".
        /// </summary>
        private string getDirection(IDictionary settings)
        {
            return settings["direction"] != null ? settings["direction"].ToString() : "asc";
        }

    }
}
