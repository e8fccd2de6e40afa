/*
 * Base class for module controls that turn an XML template into per-user HTML for a user
 * directory. LoadMyTemplate reads a template file into _mainTemplate and _userTemplate, and
 * getFieldsFromTemplate pulls the bracketed tokens out of a template text. ProcessTemplate takes
 * that token list and replaces each token with one user's data: core user fields, profile
 * properties with list-typed renderers, roles, vCard and dynamic questions. The detail-view
 * helpers build links to a portal page found by name, and give a link only while the module's
 * dv_detailview setting is "1".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using DotNetNuke;
using DotNetNuke.Entities;
using DotNetNuke.Common;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Scheduling;
using System.Net.Mail;
using System.Transactions;
using DotNetNuke.Common.Lists;
using System.Collections.Generic;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;

using ZalneLix.UserDirectoryManager.Utilities;

namespace ZalneLix.UserDirectoryManager
{
    /// <summary>
    /// Inherits PortalModuleBase, so PortalId, UserId, UserInfo, Settings, TabModuleId and
    /// LocalResourceFile come from the hosting DNN module.
    /// </summary>
    public class BasePage : PortalModuleBase
    {
        /// <summary>
        /// Name of the portal page that DetailViewLink and DetailViewFieldLink pass to
        /// AddUserDetailLink.
        /// </summary>
        protected string _detailViewTabName = "";
        /// <summary>
        /// Outer and per-user template text, set together by LoadMyTemplate; both stay null until a
        /// load succeeds, and each becomes "" when its XML node is absent.
        /// </summary>
        protected string _mainTemplate;
        protected string _userTemplate;

        #region Load Template

        /// <summary>
        /// Load the template.
        /// </summary>
        /// <param name="pTemplateName">Template name.</param>
        /// <remarks>
        /// </remarks>
        protected void LoadMyTemplate(string pTemplateName)
        {
            // An empty path makes the two-argument overload look in the templates folder next to
            // the control.
            LoadMyTemplate(pTemplateName, string.Empty);
        }

        protected void LoadMyTemplate(string pTemplateName, string path)
        {
            // A null name returns at once and leaves both template fields as they were.
            if (pTemplateName == null) return;
            //get and fill template
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                // ResolveUrl makes the path relative to this control and MapPath turns it into a
                // disk path; e.g. name "grid.xml" with no path loads templates\grid.xml under the
                // control's folder.
                if (string.IsNullOrEmpty(path))
                    xmlDoc.Load(Server.MapPath(ResolveUrl("templates\\" + pTemplateName)));
                else
                    xmlDoc.Load(Server.MapPath(ResolveUrl(path + "\\" + pTemplateName)));
            }
            catch
            {
                // Any load failure, such as a missing file or malformed XML, shows a red module
                // message and returns, so the template fields keep whatever they held before.
                string errorMessage = Localization.GetString("ErrorOnLoadTemplate", LocalResourceFile);
                Skin.AddModuleMessage(this, errorMessage, ModuleMessage.ModuleMessageType.RedError);
                return;
            }

            // The root element must be <template>; its maintemplate and usertemplate children
            // supply the text, defaulting to "" when a child is missing.
            XmlNode tn = xmlDoc.SelectSingleNode("template");
            _mainTemplate = XmlUtils.GetNodeValue(tn, "maintemplate", "");
            _userTemplate = XmlUtils.GetNodeValue(tn, "usertemplate", "");
        }
        #endregion

        #region Process User Template

        /// <summary>
        /// Process the template.
        /// </summary>
        /// <param name="templateText">Template text.</param>
        /// <remarks>
        /// </remarks>
        protected string ProcessTemplate(string templateText, ArrayList fields, UserInfo userInfo, Hashtable settings, bool formatEmail)
        {
            // Walks the tokens in order and replaces every copy of each token in the text at once,
            // so a repeated token is filled on its first visit. Each token also looks at the token
            // before it: after Detail_Link, Search or EmailForm it is first wrapped in a link and
            // then filled by the switch.
            string sfield;
            // Null on the first pass, so none of the previous-token checks can match for index 0.
            string sfieldbefore = null;
            ArrayList questions=null;
            QuestionController qc = new QuestionController();

            bool UDM_Email_Form_Captcha;
            string UDM_Email_Form_Sender;
            bool UDM_Email_Form_SenderOnOff;

            string tmpUserTemplate = templateText;

            //profile definitions
            ProfilePropertyDefinitionCollection defs = ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false);

            //list controller
            ListController lc = new ListController();

            // Thumbnail size for the Photo token; int.Parse throws if either setting is not an
            // integer string, which fails the whole call.
            int widthThumb = int.Parse(Utils.GetSettings("UDM_Thumb_Width", settings));
            int heightThumb = int.Parse(Utils.GetSettings("UDM_Thumb_Height", settings));

            //dr data
            if (Utils.IsDRIntegrate(userInfo.PortalID) != 0)
            {
                // Loaded once per call and only when this check is non-zero; the DR_ branch
                // repeats the same check before reading the list.
                questions = qc.GetQuestions();

            }

            for (int i = 0; i < fields.Count; i++)
            {
                // Token with brackets stripped, e.g. "[Display Name]" becomes "Display Name", the
                // form the switch cases and profile names are matched against.
                sfield = fields[i].ToString().Replace("[", "").Replace("]", "");
                // Holds the previous token's name, which lets the marker tokens below act on the
                // token that follows them.
                if (i > 0) sfieldbefore = fields[i - 1].ToString().Replace("[", "").Replace("]", "");

                //Detail Link to other then Profile
                if (sfieldbefore == "Detail_Link" && settings["dv_detailview"] != null
                    && settings["dv_detailview"].ToString() == "1")
                {
                    // With detail view on, the token after Detail_Link is replaced by
                    // Utils.GetDetailLink output, which receives the token text; the switch below
                    // then still runs on that same token.
                    tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetDetailLink(userInfo.UserID, PortalId, Utils.GetGridVeiwSettings(), false, fields[i].ToString()));
                }

                // Example: with template "[Search] [City]", at i=1 "[City]" becomes an anchor
                // whose text is still "[City]", and the default branch then puts the City value
                // inside that link.
                if (sfieldbefore == "Search")
                {
                    // The placeholder is kept as the link text, so the switch below replaces it
                    // with this user's value, and a click passes that shown text to the callback.
                    tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "<a href=\"#\" onclick=\"runCallBackFromField('" +
                        sfield + "', this.textContent || this.innerText); return false;\">" + fields[i] + "</a>");
                }

                if (sfieldbefore == "EmailForm")
                {
                    // bool.Parse throws unless the captcha setting reads True or False in any
                    // case, while Convert.ToBoolean below turns a null string into false.
                    UDM_Email_Form_Captcha = bool.Parse(Utils.GetSettings("UDM_Email_Form_Captcha", settings));
                    UDM_Email_Form_Sender = Utils.GetSettings("UDM_Email_Form_Sender", settings);
                    UDM_Email_Form_SenderOnOff = Convert.ToBoolean(Utils.GetSettings("UDM_Email_Form_SenderOnOff", settings));

                    // The link opens EmailForm.aspx in an iframe through the page's hs.htmlExpand
                    // script, passing the target user, portal, viewing user, sender options and
                    // TabModuleId; the token stays as the link body for the switch to fill.
                    tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "<a href=\"" +
                        Globals.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/") + "EmailForm.aspx?userid=" +
                        userInfo.UserID + "&portalid=" + userInfo.PortalID +
                        "&curruser=" + UserId + "&captcha=" + UDM_Email_Form_Captcha.ToString() + "&sender=" + UDM_Email_Form_Sender + "&senderon=" + UDM_Email_Form_SenderOnOff.ToString() + "&tabmoduleid=" + TabModuleId + "\" onclick=\"return hs.htmlExpand(this, { objectType: 'iframe', allowSizeReduction: true } )\">" + fields[i] + "</a>");

                    // For an Email token after EmailForm, the HTML-encoded address goes inside the
                    // link instead of Utils.FormatEmail output; formatEmail is a by-value
                    // parameter, so it stays false only for the rest of this call.
                    if (sfield == "Email") formatEmail = false;
                }

                switch (sfield)
                {
                    // Core user fields: names and email are HTML-encoded, while the numeric id and
                    // dates are written as they are.
                    case "UserID":
                         tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), userInfo.UserID.ToString());
                         break;
                       
                    case "User Name":
                        tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.Username));
                        break;

                    case "Display Name":
                         tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.DisplayName));
                        break;

                    case "Email":
                        if (formatEmail)
                        {
                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.FormatEmail(userInfo.Email));
                        }
                        else
                        {
                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.Email));
                        }
                        break;
                       

                    case "Create Date":
                         // DateTime.ToString without a format, so the output follows the current
                         // thread culture.
                         tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), userInfo.Membership.CreatedDate.ToString());
                        break;
                       

                    case "LastLogin Date":
                       tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), userInfo.Membership.LastLoginDate.ToString());
                        break;
                        
                    case "Photo":
                         tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetDNNPhotoCode(userInfo, widthThumb, heightThumb));
                        break;
                        

                    default:

                        // Tokens not named above are resolved in this order: icons, Detail_Link,
                        // roles, vCard, dynamic questions, then profile properties; marker tokens
                        // like Search or EmailForm also reach the profile lookup here.
                        if (sfield == "Detail_Icon" && settings["dv_detailview"] != null
                            && settings["dv_detailview"].ToString() == "1")
                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetDetailLink(userInfo.UserID, PortalId, Utils.GetGridVeiwSettings(), true, string.Empty));
                        else if (sfield == "MyProfile_Icon")
                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetMyProfileLink(userInfo.UserID.ToString()));
                        else if (sfield == "Detail_Link" && settings["dv_detailview"] != null && settings["dv_detailview"].ToString() == "1")
                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "");
                        else if (sfield == "UserRoles")
                        {
                            string userRoles = Utils.GetUserRoles(userInfo.UserID, PortalId,
                                Localization.GetString("RoleSeparator.Text", LocalResourceFile), settings);
                            // Roles come joined by the localized RoleSeparator.Text; a null or
                            // empty result removes the token.
                            tmpUserTemplate = string.IsNullOrEmpty(userRoles) ? tmpUserTemplate.Replace(fields[i].ToString(), "") : tmpUserTemplate.Replace(fields[i].ToString(), userRoles);
                        }                       
                        else if (sfield == "vCard")
                        {
                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetVCardLink(userInfo.UserID, PortalId,settings, true, String.Empty));
                        }
                       
                        else if (sfield.Contains("DR_"))
                        {
                            if (Utils.IsDRIntegrate(userInfo.PortalID) != 0)
                            {
                                foreach (QuestionInfo qi in questions)
                                {
                                    // Both sides turn spaces into underscores, e.g. token
                                    // "[DR_Favorite Color]" and question "Favorite Color" both
                                    // give "Favorite_Color". When no question matches, the token
                                    // is left in the text.
                                    if (sfield.Replace("DR_", "").Replace(" ", "_") != qi.Question.Replace(" ", "_"))
                                        continue;

                                    // A null answer removes the token; otherwise the stored
                                    // Response is HTML-encoded.
                                    tmpUserTemplate = qc.GetQuestionValue(qi.DynamicQuestionID, userInfo.UserID) != null ?
                                    tmpUserTemplate.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(qc.GetQuestionValue(qi.DynamicQuestionID, userInfo.UserID).Response))
                                    :
                                    tmpUserTemplate.Replace(fields[i].ToString(), "");

                                }
                            }
                            else
                            {
                                // With the integration check at zero, every question token is
                                // removed.
                                tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "");
                            }
                        }
                        else // Profile Data
                        {
                            // Anything else is looked up as a profile property of this portal by
                            // name; when no definition is found the token is removed.
                            ProfilePropertyDefinition def = defs.GetByName(sfield);

                            // The value is shown when CheckSecurityVisible passes for the viewed
                            // user against the current viewer and the administrator role, or when
                            // the profile-view-permission setting is anything but "1"; otherwise
                            // the token is blanked.
                            if (def != null)
                            {
                                //Check if  prop Visible (profile view settings) and PropSecurity 
                                if (Utils.CheckSecurityVisible(def.PropertyName, userInfo, UserInfo, PortalSettings.AdministratorRoleName) || (Utils.GetSettings(Const._sett_Profile_View_Perm, settings) != "1"))
                                {
                                    string value = userInfo.Profile.GetPropertyValue(def.PropertyName);
                                    // ToUpper makes the WEBSITE match case-insensitive; an empty
                                    // value removes the token instead of going to
                                    // HtmlUtils.FormatWebsite.
                                    if (def.PropertyName.ToUpper() == "WEBSITE")
                                    {
                                        tmpUserTemplate = string.IsNullOrEmpty(value) ? tmpUserTemplate.Replace(fields[i].ToString(), "") : tmpUserTemplate.Replace(fields[i].ToString(), HtmlUtils.FormatWebsite(value));
                                    }
                                    else
                                    {
                                        // The property's DataType id is looked up in the DNN lists
                                        // and the entry's Value picks the renderer; a missing
                                        // entry falls through to plain encoded text.
                                        ListEntryInfo lei = lc.GetListEntryInfo(def.DataType);
                                        if ((lei != null) && (lei.Value == "MyPix"))
                                        {
                                            string photoLinks = Utils.GetPhotosLinks(userInfo, settings);
                                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), photoLinks);
                                        }
                                        else if ((lei != null) && (lei.Value == "ZalneLix UDM PhotoUpload") && (value != null) && (value != string.Empty))
                                        {
                                            // The stored value is treated as a relative URL,
                                            // resolved by ResolveUrl and attribute-encoded for
                                            // src; an empty value skips this branch and ends up as
                                            // "".
                                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "<img src=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(value)) + "\"></img>");
                                        }
                                        else if ((lei != null) && (lei.Value == "MyVideo"))
                                        {
                                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetVidLinks(userInfo));
                                        }
                                        else if ((lei != null) && (lei.Value == "MyAudio"))
                                        {
                                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), Utils.GetAudLinks(userInfo));
                                        }
                                        else if ((lei != null) && (lei.Value == "RichText"))
                                        {
                                            // RichText keeps its markup but passes through
                                            // InputFilter with NoScripting; a null value is kept,
                                            // and Replace with null simply removes the token.
                                            string richText = string.IsNullOrEmpty(value) ? value : new PortalSecurity().InputFilter(value, PortalSecurity.FilterFlag.NoScripting);
                                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), richText);
                                        }
                                        else
                                        {
                                            // All other property values are HTML-encoded, so a
                                            // null value leaves the token removed.
                                            tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(value));
                                        }
                                    }
                                }
                                else
                                {
                                    tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "");
                                }
                            }
                            else
                            {
                                tmpUserTemplate = tmpUserTemplate.Replace(fields[i].ToString(), "");
                            }
                        }
                        break;
                }
            }

            return tmpUserTemplate;
        }

        /// <summary>
        /// Collects tokens in order of appearance, duplicates included; null or empty text gives an
        /// empty list.
        /// </summary>
        protected ArrayList getFieldsFromTemplate(string templateText)
        {
            ArrayList fields = new ArrayList();
            if (!string.IsNullOrEmpty(templateText))
            {
                // One word, or two words split by optional whitespace, with underscores as word
                // characters: "[UserID]", "[Display Name]" and "[DR_Favorite Color]" match, "[Date
                // of Birth]" does not.
                Regex r = new Regex(@"\[\w+\s*\w*\]");

                for (Match m = r.Match(templateText); m.Success; m = m.NextMatch())
                {
                    fields.Add(m.Value);
                }
            }
            return fields;
        }

        #endregion


        #region UserDetailView

        /// <summary>
        /// Adds the user detail link.
        /// </summary>
        /// <returns>
        /// Link
        /// </returns>
        /// <remarks>
        /// </remarks>
        protected string AddUserDetailLink(string userId, string tabName)
        {
            // Scans every tab in the portal, and the last non-deleted tab whose name equals
            // tabName wins; with no match, the new TabInfo made here supplies its TabID as is.
            TabController tc = new TabController();
            TabInfo ti = new TabInfo();
            TabCollection tci = tc.GetTabsByPortal(this.PortalId);
            foreach (KeyValuePair<int, TabInfo> kvp in tci)
            {
                TabInfo item = kvp.Value;
                if (item.TabName == tabName && !item.IsDeleted)
                    ti = item;
            }
            // Reads the module's own Settings, not a table passed in; while detail view is off it
            // returns null, which the two helpers below turn into "".
            if (Settings["dv_detailview"] != null && Settings["dv_detailview"].ToString() == "1")
            {
                // Builds the page URL with the user id as the "id" query value.
                return Globals.NavigateURL(ti.TabID, "", "id=" + userId);
            }
            return null;
        }

        protected string DetailViewLink(int userId)
        {
            // Icon link whose image path images/user.gif is resolved against the control's folder.
            string _link = AddUserDetailLink(userId.ToString(), _detailViewTabName);
            if (!string.IsNullOrEmpty(_link))
                return "<a href=\"" + _link + "\"><img style=\"border:0px\" src=\"" + ResolveUrl("images/user.gif") + "\"></a>";
            else
                return string.Empty;
        }

        protected string DetailViewFieldLink(int userId)
        {
            string _link = AddUserDetailLink(userId.ToString(), _detailViewTabName);
            // Returns only the opening anchor tag, so the caller must write the closing </a> after
            // the link text.
            return !string.IsNullOrEmpty(_link) ? "<a href=\"" + _link + "\">" : string.Empty;

        }

        #endregion

    }
}
