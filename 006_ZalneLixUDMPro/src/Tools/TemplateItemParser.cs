/*
 * Renders DNN templates into HTML. It replaces bracketed tokens such as [USERNAME] or [SP_Title]
 * with values from a user, a data row, the request, the portal or a carousel item, and it drops
 * bracketed blocks whose condition fails. The public Parse*Template methods load a named template
 * object and may register its head scripts. They can run its ListSource as a stored procedure or
 * as text SQL, taking parameters from the user, the portal settings, profile data or URL
 * parameters, then render the header, one item plus separator per row, and the footer. All
 * rendering goes through replaceExpressionsTokensEx, either directly with a row or through
 * ParseTemplate, which flattens line breaks and passes no row. User values come from getFieldValue
 * and row values from getFieldValueFromDataRow, where an SP_ prefix is removed before a
 * case-insensitive column lookup; the only shared mutable state is the cached user page URL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using ZalneLix.UDM_Pro.Data;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Framework.JavaScriptLibraries;
using DataProvider = ZalneLix.UDM_Pro.Data.DataProvider;
namespace ZalneLix.UDM_Pro.Tools
{
    /// <summary>
    /// Every member is static, so the class is never instantiated for rendering, and its one
    /// mutable static field is shared by all requests running in the same application domain.
    /// </summary>
    public class TemplateItemParser
    {
        /// <summary>
        /// Relative folder pattern whose single {0} placeholder is filled through string.Format.
        /// </summary>
        public const string BackgroundImageFolderPath = "Questions/{0}";
        protected const string ObjectLessToken = "no_object";

        // List of expression tokens
        private static readonly string[] expressionTokens = new[] { "ISAUTHENTICATED", "ISNOTAUTHENTICATED",
            "HASCOORDINATES", "HASNOCOORDINATES", "HASVALUE", "HASNOVALUE", "HASVALUES", "ISINROLE", "ISNOTINROLE",
            "HASIMAGES", "HASNOIMAGES", "HASREVIEWS", "HASNOREVIEWS", "ISOWNER",
            "ISFIRMMEMBER", "ISFIRMMANAGER", "ISFIRMOWNER", "EXPRESSION", "CanbeAddedAsFriend", "IsCurrentUser",
            "IsNotCurrentUser", "IsNotOwner"};
        /// <summary>
        /// Base URL of the portal's user profile page. The first userProfileURL call fills it, and
        /// every later call reuses it whatever portal or request that call serves.
        /// </summary>
        private static string _urlUserPage;

        #region New template method
        /// <summary>
        /// Public entry point for rendering text without a data row. Null or empty text gives an
        /// empty string in both branches. A null user returns the text with newline characters
        /// turned into spaces and every token left in place. With a user, the same flattened text
        /// goes to replaceExpressionsTokensEx together with the optional carousel item, carousel
        /// id, URL parameters and item count.
        /// </summary>
        public static string ParseTemplate(string pTemplateText, UserInfo uInfo, CarouselImageItem carouselImageItem = null, string carouselId = "", System.Collections.Specialized.NameValueCollection urlParams = null, int numberOfItems = 0)
        {
            // Without a user no token can be resolved. Callers such as ParsePVTemplate, when
            // handed no user, therefore emit their templates with the raw bracketed tokens still
            // in them.
            if (uInfo == null)
            {
                if (string.IsNullOrEmpty(pTemplateText))
                    return string.Empty;
                pTemplateText = pTemplateText.Replace("\n", " ");
                pTemplateText = pTemplateText.Replace("\r\n", " ");
                return pTemplateText;
            }
            else
            {
                if (string.IsNullOrEmpty(pTemplateText))
                    return string.Empty;

                pTemplateText = pTemplateText.Replace("\n", " ");
                pTemplateText = pTemplateText.Replace("\r\n", " ");

                // The row argument is null, so row-column tokens such as [SP_Title] emit nothing
                // unless a profile property of the same name exists. Row-based tokens like
                // SP_EXPRESSION leave their blocks untouched, while user, request, portal and
                // carousel tokens resolve normally.
                return replaceExpressionsTokensEx(pTemplateText, uInfo, null, carouselImageItem, carouselId, urlParams, numberOfItems);
            }

        }

        /// <summary>
        /// Resolves a field name against the user, ignoring case. A profile property definition
        /// with that name wins, and its value is read only when ListController finds a DataType
        /// list entry for the definition's DataType. Without such a definition, the public
        /// properties of the UserInfo object are searched by name through reflection and the match
        /// is converted with ToString. Unknown names, missing list entries and empty values all
        /// come back as an empty string, so callers never see null.
        /// </summary>
        private static string getFieldValue(string objCustomField, UserInfo uInfo)
        {
            string objResult = string.Empty;
            // The name is lowercased once here and compared against lowercased property names
            // below, which makes [firstname], [FirstName] and [FIRSTNAME] equivalent.
            string fieldName = objCustomField.ToLower();

            // SingleOrDefault throws InvalidOperationException when two profile properties have
            // the same name ignoring case. Profile property names must therefore be unique in that
            // sense for a token to resolve.
            ProfilePropertyDefinition prop = ((from ProfilePropertyDefinition x in uInfo.Profile.ProfileProperties
                                               where x.PropertyName.ToLower() == fieldName
                                               select x)).SingleOrDefault();

            if (prop != null)
            {
                ListController lc = new ListController();
                // The DataType id of the definition must have an entry in the DataType list. When
                // it has none, the method returns an empty string even though the user holds a
                // value for the property.
                ListEntryInfo listInfo = lc.GetListEntryInfo("DataType", prop.DataType);
                if (listInfo != null)
                {
                    objResult = uInfo.Profile.GetPropertyValue(prop.PropertyName);
                }
            }
            else
            {
                // Fallback for built-in user fields. A token such as [Email] that is not a profile
                // property is matched against UserInfo's public property names, ignoring case, and
                // read by reflection.
                System.Reflection.PropertyInfo prop2 = ((from x in uInfo.GetType().GetProperties().OfType<System.Reflection.PropertyInfo>()
                                                         where x.Name.ToLower() == fieldName
                                                         select x)).SingleOrDefault();
                if (prop2 != null)
                {
                    objResult = prop2.GetValue(uInfo, null).ToString();
                }
            }

            // Normalises a null result to empty so callers can call Trim, Length or Split on the
            // returned value without a null test.
            if (string.IsNullOrEmpty(objResult))
                objResult = string.Empty;

            return objResult;
        }

        /// <summary>
        /// Reads a row column by token name. The name is lowercased and stripped of an SP_ prefix,
        /// then looked up in dictCols, which maps lowercased column names to the real ones. For
        /// example SP_Price becomes price and reads a Price column. A name with no column returns
        /// an empty string. Inside replaceExpressionsTokensEx the map is empty when there is no
        /// row, so every lookup then returns empty without touching the null row.
        /// </summary>
        private static string getFieldValueFromDataRow(string objCustomField, System.Data.DataRow row, Dictionary<string, string> dictCols)
        {
            if (dictCols.ContainsKey(replaceSPPrefix(objCustomField.ToLower())))
            {
                // A null cell comes back from the DataRow indexer as DBNull, whose ToString is an
                // empty string, so null columns read as empty text.
                return row[dictCols[replaceSPPrefix(objCustomField.ToLower())]].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a profile link as the cached user page URL followed by /userId/ and the id. User
        /// 42 gives the cached URL plus /userId/42.
        /// </summary>
        private static string userProfileURL(int userId)
        {
            if (string.IsNullOrEmpty(_urlUserPage))
            {
                // NavigateURL for the current portal's UserTabId is computed only on the first
                // call. Later calls use the stored value even if they run for another portal.
                _urlUserPage = Globals.NavigateURL(ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings().UserTabId);
            }
            return _urlUserPage + "/" + string.Format("userId/{0}", userId);
        }

        /// <summary>
        /// Collects the distinct bracketed field tokens of a template in order of first appearance.
        /// The pattern allows one word, optional whitespace and an optional second word, so
        /// [Email], [SP_Title] and [First Name] match. [HASVALUE:Email] does not match because of
        /// the colon. Tokens whose inner text equals an entry of expressionTokens, ignoring case,
        /// are left out.
        /// </summary>
        private static List<string> getFieldsFromTemplate(string templateText)
        {
            List<string> fields = new List<string>();
            // Used only as a set of tokens already returned. Its key and value are the same
            // bracketed text, so repeated occurrences are skipped.
            Dictionary<string, string> fields2 = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(templateText))
            {
                Regex SearchField = new Regex(@"\[\w+\s*\w*\]");
                Match mSearchField = SearchField.Match(templateText);
                while (mSearchField.Success)
                {
                    // Removes both brackets so the inner text can be compared with the expression
                    // keyword list.
                    string clearTextTag = mSearchField.Value.Replace("[", "").Replace("]", "");
                    bool exists = expressionTokens.Any(x => x.ToLower() == clearTextTag.ToLower());
                    // The non-short-circuit | evaluates both tests. Either a duplicate or an
                    // expression keyword moves straight to the next match without adding anything.
                    if (fields2.ContainsKey(mSearchField.Value) | exists)
                    {
                        mSearchField = mSearchField.NextMatch();
                        continue;
                    }

                    fields.Add(mSearchField.Value);
                    fields2.Add(mSearchField.Value, mSearchField.Value);
                    mSearchField = mSearchField.NextMatch();
                }
            }
            return fields;
        }

        /// <summary>
        /// Core renderer for every template in the class. Splitting on both bracket characters
        /// leaves literal text at even indices and token text at odd indices. The loop therefore
        /// walks in steps of two, appends each literal, then handles the token after it. A block
        /// token whose condition fails hides its content by advancing i one piece at a time until
        /// templateArray[i + 1] is the closing token; the next i += 2 then lands on the literal
        /// after that closing tag. Closing tokens reached normally fall to the default case and
        /// emit nothing.
        /// </summary>
        private static string replaceExpressionsTokensEx(string strSourceText, UserInfo uInfo, System.Data.DataRow row,
            CarouselImageItem carouselImageItem = null, string carouselId = "", System.Collections.Specialized.NameValueCollection urlParams = null,
            int pNumberOfItems = 0)
        {
            // A null user yields an empty string, not the untouched template as in ParseTemplate.
            // List renderers whose user lookup found nobody therefore produce empty items.
            if (strSourceText == null || uInfo == null)
            {
                return string.Empty;
            }

            // Collects literal text and token output in order. Every value is appended as stored,
            // without HTML encoding.
            System.Text.StringBuilder result = new System.Text.StringBuilder("");

            // Worked example: "Hi [USERNAME]!" splits into "Hi ", "USERNAME" and "!". A stray
            // closing bracket in literal text shifts this parity, and the text after it is read as
            // a token, so literal brackets must be escaped as described below.
            string[] templateArray = strSourceText.Split("[]".ToCharArray());
            Dictionary<string, string> cols = new Dictionary<string, string>();

            // The column map is built only when a row exists. With no row it stays empty, which
            // makes every row-column lookup below return empty instead of touching the null row.
            if (row != null)
            {
                foreach (DataColumn col in row.Table.Columns)
                {
                    // Keys are lowercased column names mapped to the real names. When two columns
                    // differ only in case, the first one wins and the other cannot be reached by
                    // token.
                    if (!cols.ContainsKey(col.ColumnName.ToLower()))
                    {
                        cols.Add(col.ColumnName.ToLower(), col.ColumnName);
                    }
                }
            }

            // The requesting user from the portal settings, as opposed to uInfo, the user being
            // rendered. CU_ISINROLE, CU_ISNOTINROLE and the userid keyword of SP_EXPRESSION test
            // this user.
            DotNetNuke.Entities.Users.UserInfo currentUser = Globals.GetPortalSettings().UserInfo;

            // Each pass consumes one literal and the token after it. Skip loops inside the cases
            // may move i further before the next i += 2.
            for (int i = 0; i <= templateArray.Length - 1; i += 2)
            {
                // Literal text may contain \{ and \} to output real brackets, because a bare
                // bracket would be taken as a token boundary by the split above.
                result.Append(templateArray[i].ToString().Replace(@"\{", "[").Replace(@"\}", "]"));  // Set content for every odd position of source text
                // String found [STRING]
                if (i < templateArray.Length - 1)   //Test for not to pass of source Length
                {
                    // Captured before any skip loop moves i, so the catch below can name the token
                    // that failed. It holds the uppercased token text.
                    string objarr = templateArray[i + 1].ToUpper();
                    try
                    {
                        // Uppercased token used in the default case to match profile property
                        // names, which are compared uppercased as well.
                        string clearField = templateArray[i + 1].ToUpper();
                        // Exact keywords are matched uppercased, so [username] and [UserName] both
                        // reach USERNAME. Tokens with arguments, such as HASVALUE:Email or
                        // FORMAT2=..., match no case here and are recognised by prefix in the
                        // default case.
                        switch (templateArray[i + 1].ToUpper())
                        {
                            // Carousel tokens read the item that ParseCVTemplate passes for each
                            // slide. When there is no item, as in the carousel header and footer,
                            // these tokens emit nothing.
                            case "CAROUSELLINK":
                                {
                                    if (carouselImageItem != null)
                                    {
                                        result.Append(carouselImageItem.Url);
                                    }
                                    break;
                                }
                            case "CAROUSELOPENLINKNEWBROWSER":
                                {
                                    if (carouselImageItem != null)
                                    {
                                        if (carouselImageItem.OpenLinkInNewBrowser)
                                        {
                                            // Emits a whole target attribute rather than a value,
                                            // so the token belongs inside a tag, as in an anchor
                                            // written with [CAROUSELOPENLINKNEWBROWSER] among its
                                            // attributes. Nothing is written when the flag is off.
                                            result.Append("target=\"_blank\"");
                                        }
                                    }
                                    break;
                                }
                            case "CAROUSELTITLE":
                                {
                                    if (carouselImageItem != null)
                                    {
                                        result.Append(carouselImageItem.Title);
                                    }
                                    break;
                                }
                            case "CAROUSELIMAGE":
                                {
                                    if (carouselImageItem != null)
                                    {
                                        result.Append(carouselImageItem.ImageUrl);
                                    }
                                    break;
                                }
                            case "CAROUSELID":
                                {
                                    // Emits the combined id built by ParseCVTemplate, for example
                                    // _4_512. Other callers of ParseTemplate leave it as the empty
                                    // default.
                                    result.Append(carouselId);
                                    break;
                                }
                            case "USERNAME":
                                {
                                    // Username of the user being rendered, which may differ from
                                    // the visitor on profile or list pages.
                                    result.Append(uInfo.Username);
                                    break;
                                }
                            case "USERID":
                                {
                                    // Id of the rendered user, converted to text by the
                                    // concatenation. USERIDLOGGEDINUSER gives the visitor's id
                                    // instead.
                                    result.Append("" + uInfo.UserID);
                                    break;
                                }
                            case "USERIDURL":
                                {
                                    // Link to the rendered user's profile page from
                                    // userProfileURL, for example the user page URL followed by
                                    // /userId/42.
                                    result.Append(userProfileURL(uInfo.UserID));
                                    break;
                                }
                            case "LOGIN":
                                {
                                    // Login link that returns the visitor to the current page.
                                    // Double quotes are removed from the raw URL, and anything
                                    // from ?returnurl= onward is cut off, so an earlier return
                                    // address is not carried into the new one. The remainder is
                                    // URL-encoded before Globals.LoginURL wraps it.
                                    string currentUrl = HttpContext.Current.Request.RawUrl.Replace("\"", "");
                                    if (currentUrl.IndexOf("?returnurl=") != -1)
                                    {
                                        // The search is case-sensitive, so only the lowercase form
                                        // ?returnurl= is cut away.
                                        currentUrl = currentUrl.Substring(0, currentUrl.IndexOf("?returnurl="));
                                    }
                                    currentUrl = HttpUtility.UrlEncode(currentUrl);
                                    result.Append(Globals.LoginURL(currentUrl, false));
                                    break;
                                }
                            case "USERIDLOGGEDINUSER":
                                {
                                    // Visitor's id, or nothing when the user controller returns no
                                    // current user.
                                    UserInfo loggedUser = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                    if (loggedUser != null)
                                    {
                                        result.Append("" + loggedUser.UserID);
                                    }
                                    else
                                    {
                                        result.Append("");
                                    }
                                    break;
                                }

                            case "SKINPATH":
                                {
                                    string skinPath = "";
                                    if (PortalSettings.Current != null)
                                    {
                                        // Backslashes become forward slashes and doubled slashes
                                        // are collapsed once. Outside a portal context the token
                                        // emits an empty string.
                                        skinPath = PortalSettings.Current.ActiveTab.SkinPath.Replace('\\', '/').Replace("//", "/");
                                    }
                                    result.Append(skinPath);
                                    break;
                                }
                            case "DISPLAYNAME":
                                {
                                    // Display name of the rendered user, appended as stored.
                                    result.Append(uInfo.DisplayName);
                                    break;
                                }

                            case "EMAIL":
                                {
                                    result.Append(uInfo.Email);
                                    break;
                                }

                            // Block token. For an anonymous request the loop advances i until
                            // templateArray[i + 1] is /ISAUTHENTICATED, so neither the block nor
                            // its closing tag is written. Worked example:
                            // [ISAUTHENTICATED]Hi[/ISAUTHENTICATED] splits into "",
                            // ISAUTHENTICATED, Hi, /ISAUTHENTICATED, "". Anonymous, i moves from 0
                            // to 2, and i += 2 resumes at index 4. Authenticated, nothing is
                            // written here and Hi renders normally.
                            case "ISAUTHENTICATED":
                                {
                                    // Nothing in the body changes this condition. It only decides
                                    // whether the block is skipped, and one of the two breaks ends
                                    // the loop.
                                    while (!HttpContext.Current.Request.IsAuthenticated)
                                    {
                                        // The closing tag is compared uppercased, so
                                        // [/isauthenticated] also closes the block.
                                        if (templateArray[i + 1].ToUpper() == "/ISAUTHENTICATED")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            // Stops at the last piece when no closing tag exists.
                                            // An unclosed block therefore hides everything up to
                                            // the end of the template.
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Mirror of ISAUTHENTICATED. The block is skipped for signed-in
                            // requests and shown to anonymous ones, and it closes with
                            // /ISNOTAUTHENTICATED.
                            case "ISNOTAUTHENTICATED":
                                {
                                    while (HttpContext.Current.Request.IsAuthenticated)
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISNOTAUTHENTICATED")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }

                            // Keeps the block only when the user's Geolocation field has a value.
                            // Because getFieldValue sits in the loop condition, it is called again
                            // on each pass of the skip loop.
                            case "HASCOORDINATES":
                                {
                                    while (string.IsNullOrEmpty(getFieldValue("Geolocation", uInfo)))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/HASCOORDINATES")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Inverse test on Geolocation. The block is shown only when the field
                            // is missing or empty.
                            case "HASNOCOORDINATES":
                                {
                                    while (!(string.IsNullOrEmpty(getFieldValue("Geolocation", uInfo))))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/HASNOCOORDINATES")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Keeps the block only when the user's Photo field, read through
                            // getFieldValue, is non-empty.
                            case "HASIMAGES":
                                {
                                    while (string.IsNullOrEmpty(getFieldValue("Photo", uInfo)))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/HASIMAGES")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Keeps the block only when Photo is missing or empty.
                            case "HASNOIMAGES":
                                {
                                    while (!(string.IsNullOrEmpty(getFieldValue("Photo", uInfo))))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/HASNOIMAGES")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Calls userHasReviews, which runs the
                            // ZB_UserProfile_CheckTestimonials procedure for the rendered user.
                            // Being in the loop condition, the call runs once per skipped piece.
                            case "HASREVIEWS":
                                {
                                    while (!userHasReviews(uInfo.UserID))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/HASREVIEWS")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Keeps the block only when userHasReviews returns false for the
                            // rendered user.
                            case "HASNOREVIEWS":
                                {
                                    while (userHasReviews(uInfo.UserID))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/HASNOREVIEWS")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #region ISFIRMMEMBER
                            // Keeps the block only when ZB_UserProfile_IsFirmMember returns a
                            // non-zero value for the rendered user. The closing tag /ISFIRMMEMBER
                            // is recognised in any letter case.
                            case "ISFIRMMEMBER":
                                {
                                    while (!userIsFirmMember(uInfo.UserID))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISFIRMMEMBER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISFIRMMEMBER

                            #region ISFIRMMANAGER
                            // Same pattern with userIsFirmManager. The block needs a
                            // /ISFIRMMANAGER closing tag.
                            case "ISFIRMMANAGER":
                                {
                                    while (!userIsFirmManager(uInfo.UserID))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISFIRMMANAGER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISFIRMMANAGER

                            #region ISFIRMOWNER
                            // Same pattern with userIsFirmOwner. The block needs a /ISFIRMOWNER
                            // closing tag.
                            case "ISFIRMOWNER":
                                {
                                    while (!userIsFirmOwner(uInfo.UserID))
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISFIRMOWNER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISFIRMOWNER
                            #region ISCURRENTUSER
                            // Keeps the block only when the requesting user is the user being
                            // rendered. The visitor's id is read once, before the skip loop
                            // starts.
                            case "ISCURRENTUSER":
                                {
                                    int currentUserId = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID;
                                    while (currentUserId != uInfo.UserID)
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISCURRENTUSER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISCURRENTUSER
                            #region ISNOTCURRENTUSER
                            // Inverse of ISCURRENTUSER. The block is hidden when the visitor and
                            // the rendered user share an id.
                            case "ISNOTCURRENTUSER":
                                {
                                    int currentUserId = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID;
                                    while (currentUserId == uInfo.UserID)
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISNOTCURRENTUSER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISNOTCURRENTUSER
                            #region ISOWNER
                            // Ownership is judged from the row, not from uInfo. The row's UserId
                            // column is compared with the requesting user's id.
                            case "ISOWNER":
                                {
                                    int userIdFromRow = -1;
                                    string sUserId = getFieldValueFromDataRow("UserId", row, cols);
                                    // TryParse overwrites the -1 with 0 when the cell is empty,
                                    // missing or not a number. Without a row, the visitor's id is
                                    // therefore compared with 0.
                                    int.TryParse(sUserId, out userIdFromRow);
                                    int currentUserId = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID;
                                    while (currentUserId != userIdFromRow)
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISOWNER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISOWNER
                            #region ISNOTOWNER
                            // Inverse of ISOWNER. It follows the same rule that an unreadable
                            // UserId becomes 0.
                            case "ISNOTOWNER":
                                {
                                    int userIdFromRow = -1;
                                    string sUserId = getFieldValueFromDataRow("UserId", row, cols);
                                    int.TryParse(sUserId, out userIdFromRow);
                                    int currentUserId = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID;
                                    while (currentUserId == userIdFromRow)
                                    {
                                        if (templateArray[i + 1].ToUpper() == "/ISNOTOWNER")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            #endregion ISNOTOWNER

                            // Name of the active page, or an empty string when there are no portal
                            // settings or no active tab.
                            case "PAGENAME":
                                {
                                    string result2 = string.Empty;
                                    PortalSettings pSettings = DotNetNuke.Common.Globals.GetPortalSettings();
                                    if (pSettings != null && pSettings.ActiveTab != null)
                                    {
                                        result2 = pSettings.ActiveTab.TabName;
                                    }
                                    result.Append(result2);
                                    break;
                                }

                            case "LOGOUT":
                                {
                                    // NavigateURL for the active tab with the Logoff control key.
                                    // The active tab is read without the null checks PAGENAME and
                                    // TABID use.
                                    string result2 = DotNetNuke.Common.Globals.NavigateURL(DotNetNuke.Common.Globals.GetPortalSettings().ActiveTab.TabID, "Logoff");
                                    result.Append(result2);
                                    break;
                                }

                            case "TABID":
                                {
                                    string result2 = string.Empty;
                                    PortalSettings pSettings = DotNetNuke.Common.Globals.GetPortalSettings();
                                    if (pSettings != null && pSettings.ActiveTab != null)
                                    {
                                        // Numeric id of the active tab as text, or empty outside a
                                        // portal context.
                                        result2 = pSettings.ActiveTab.TabID.ToString();
                                    }
                                    result.Append(result2);
                                    break;
                                }

                            case "GETBROWSERRETURNURL":
                                {
                                    if (HttpContext.Current != null && HttpContext.Current.Request != null)
                                    {
                                        string result2 = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host;
                                        if (HttpContext.Current.Request["returnurl"] != "")
                                        {
                                            result2 += HttpUtility.UrlDecode(HttpContext.Current.Request["returnurl"]);
                                        }
                                        result.Append(HttpUtility.UrlEncode(result2));
                                    }
                                    break;
                                }

                            case "DOMAINNAME":
                                {
                                    if (HttpContext.Current != null && HttpContext.Current.Request != null)
                                    {
                                        // Scheme and host only, without port or path.
                                        string hostName = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host;
                                        result.Append(hostName);
                                    }
                                    break;
                                }

                            // Exact USER_BIO token: the Biography field after
                            // Utils.StripTagsRegex, written only when the result is non-empty.
                            // USER_BIO:n in the default case adds a length limit.
                            case "USER_BIO":
                                {
                                    string result2 = getFieldValue("Biography", uInfo);
                                    result2 = Utils.StripTagsRegex(result2);
                                    if (!string.IsNullOrEmpty(result2))
                                    {
                                        result.Append(result2);
                                    }
                                    break;
                                }
                            case "YEAR":
                                {
                                    // Year of the server clock. Unlike CURRENTDATE, it is not
                                    // converted to the portal's time zone.
                                    result.Append("" + DateTime.Now.Year);
                                    break;
                                }
                            // Keeps the block only when the row's IsPrint column parses as true.
                            // bool.TryParse accepts True or true, which is what a bit column's
                            // ToString gives, but not 1. Here the closing tag is built from the
                            // token as written and compared case-sensitively, so [IsPrint] needs
                            // [/IsPrint].
                            case "ISPRINT":
                                {
                                    string bInputValue = getFieldValueFromDataRow("IsPrint", row, cols);
                                    bool bIsPrint = false;
                                    if (!string.IsNullOrEmpty(bInputValue))
                                    {
                                        bool.TryParse(bInputValue, out bIsPrint);
                                    }
                                    // The closing tag is '/' plus the token as written, so its
                                    // letter case must match the opening tag.
                                    string classEndTag = "/" + templateArray[i + 1];
                                    while (!bIsPrint)
                                    {
                                        if (templateArray[i + 1] == classEndTag)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Same rule as ISPRINT, applied to the IsElectronic column.
                            case "ISELECTRONIC":
                                {
                                    string bInputValue = getFieldValueFromDataRow("IsElectronic", row, cols);
                                    bool bIsElectronic = false;
                                    if (!string.IsNullOrEmpty(bInputValue))
                                    {
                                        bool.TryParse(bInputValue, out bIsElectronic);
                                    }
                                    string classEndTag = "/" + templateArray[i + 1];
                                    while (!bIsElectronic)
                                    {
                                        if (templateArray[i + 1] == classEndTag)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Keeps the block only when both IsPrint and IsElectronic parse as
                            // true. Either one missing, unparsable or false hides the block.
                            case "ISPRINTANDELECTRONIC":
                                {
                                    string bInputValueE = getFieldValueFromDataRow("IsElectronic", row, cols);
                                    string bInputValueP = getFieldValueFromDataRow("IsPrint", row, cols);
                                    bool bIsPrint = false;
                                    if (!string.IsNullOrEmpty(bInputValueP))
                                    {
                                        bool.TryParse(bInputValueP, out bIsPrint);
                                    }
                                    bool bIsElectronic = false;
                                    if (!string.IsNullOrEmpty(bInputValueE))
                                    {
                                        bool.TryParse(bInputValueE, out bIsElectronic);
                                    }
                                    string classEndTag = "/" + templateArray[i + 1];
                                    while (!(bIsElectronic && bIsPrint))
                                    {
                                        if (templateArray[i + 1] == classEndTag)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            i++;
                                            if (i >= (templateArray.Length - 1))
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Handles everything that is not an exact keyword: braced text, a
                            // profile property, a row column, or a parameterised token recognised
                            // by prefix. The checks below all run in sequence on the same token.
                            // When one of them skips a block, i has moved, and the later checks
                            // see the closing tag, which none of them matches.
                            default:
                                {

                                    string strResult = string.Empty;

                                    // Braced tokens are an escape: [{x}] outputs [x]. This lets a
                                    // template emit bracketed text, even a whole token, without
                                    // resolving it.
                                    if (templateArray[i + 1].StartsWith("{") && templateArray[i + 1].EndsWith("}"))
                                    {
                                        result.Append(templateArray[i + 1].Replace("{", "[").Replace("}", "]"));
                                    }
                                    // Just a token
                                    if (uInfo.Profile.ProfileProperties.OfType<ProfilePropertyDefinition>().Where(x => x.PropertyName.ToUpper() == clearField).SingleOrDefault() != null)
                                    {
                                        // Profile properties are matched by uppercased name, so
                                        // [firstname] resolves FirstName. A profile property wins
                                        // over a row column with the same name.
                                        result.Append(getFieldValue(clearField, uInfo));
                                    }
                                    else
                                    {
                                        // Reached only when no profile property matched. The
                                        // token, lowercased and stripped of an SP_ prefix, is
                                        // looked up as a column, so [SP_Title] and [title] both
                                        // read a Title column.
                                        if (row != null)
                                        {
                                            // DB field value
                                            string tempededToParse = templateArray[i + 1].ToLower();
                                            tempededToParse = replaceSPPrefix(tempededToParse);
                                            if (cols.ContainsKey(tempededToParse))
                                            {
                                                strResult = row[cols[tempededToParse]].ToString();
                                                result.Append(strResult);
                                            }
                                        }
                                    }

                                    // Controls
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("SHOWDATERANGE="))
                                    {
                                        // Expects SHOWDATERANGE=a=M/d=a=M/d=a=M/d=a=M/d. After
                                        // splitting on '=', the four dates sit at positions 2, 4,
                                        // 6 and 8, and the parts at 1, 3, 5 and 7 are never read.
                                        // Fewer than nine parts raise IndexOutOfRangeException,
                                        // which the catch reports with the token.
                                        var dRange = templateArray[i + 1].Split('=');
                                        var startDate1 = dRange[2];
                                        var endDate1 = dRange[4];
                                        var startDate2 = dRange[6];
                                        var endDate2 = dRange[8];

                                        DateTime ddt = DateTime.Now;
                                        // The current year is appended and the result parsed as
                                        // M/d/yyyy with the invariant culture, so 3/1 becomes 1
                                        // March of this year. A malformed date throws
                                        // FormatException.
                                        DateTime start1 = DateTime.ParseExact(startDate1 + "/" + ddt.Year, "M/d/yyyy", CultureInfo.InvariantCulture);
                                        DateTime end1 = DateTime.ParseExact(endDate1 + "/" + ddt.Year, "M/d/yyyy", CultureInfo.InvariantCulture);

                                        DateTime start2 = DateTime.ParseExact(startDate2 + "/" + ddt.Year, "M/d/yyyy", CultureInfo.InvariantCulture);
                                        DateTime end2 = DateTime.ParseExact(endDate2 + "/" + ddt.Year, "M/d/yyyy", CultureInfo.InvariantCulture);

                                        // Keeps the block when the current time falls in either
                                        // range. With ranges 3/1–4/30 and 10/1–12/31, it shows on
                                        // 15 April and hides on 4 July. A range whose end precedes
                                        // its start in the same year never matches.
                                        if (!(ddt >= start1 && ddt <= end1
                                            || ddt >= start2 && ddt <= end2))
                                        {
                                            // In every default-case block, the closing tag is '/'
                                            // plus the opening token exactly as written, arguments
                                            // included, compared case-sensitively.
                                            // [HASVALUE:Email] therefore closes with
                                            // [/HASVALUE:Email].
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // IfCurrentPage
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("ISCURRENTPAGE:"))
                                    {
                                        // The id list starts after the 14 characters of
                                        // ISCURRENTPAGE:, so ISCURRENTPAGE:21,35 yields 21,35.
                                        // Entries that are not integers are ignored. Without
                                        // portal settings or an active tab nothing matches, and
                                        // the block is hidden.
                                        string idPages = templateArray[i + 1].Substring(14, templateArray[i + 1].Length - 14);
                                        int pageId = -1;
                                        bool result2 = false;
                                        PortalSettings pSettings = DotNetNuke.Common.Globals.GetPortalSettings();
                                        string[] pageIDs = idPages.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                        for (int j = 0; j < pageIDs.Length; j++)
                                        {
                                            var pIdText = pageIDs[j];
                                            if (int.TryParse(pIdText, out pageId) && (pSettings != null && pSettings.ActiveTab != null))
                                            {
                                                // Stops at the first id equal to the active tab id.
                                                // With active tab 35, the list 21,35 matches on its
                                                // second entry.
                                                result2 = (pSettings.ActiveTab.TabID == pageId);
                                                if (result2)
                                                    break;
                                            }
                                        }
                                        // No matching id hides the block until the closing tag,
                                        // which repeats the full id list.
                                        if (!result2)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // IsNotCurrentPage
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("ISNOTCURRENTPAGE:"))
                                    {
                                        // 17 is the length of ISNOTCURRENTPAGE:. The id matching
                                        // is the same as for ISCURRENTPAGE, but the block is
                                        // hidden on a match instead of a miss.
                                        string idPages = templateArray[i + 1].Substring(17, templateArray[i + 1].Length - 17);
                                        int pageId = -1;
                                        bool result2 = false;
                                        PortalSettings pSettings = DotNetNuke.Common.Globals.GetPortalSettings();
                                        string[] pageIDs = idPages.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                        for (int j = 0; j < pageIDs.Length; j++)
                                        {
                                            var pIdText = pageIDs[j];
                                            if (int.TryParse(pIdText, out pageId) && (pSettings != null && pSettings.ActiveTab != null))
                                            {
                                                result2 = (pSettings.ActiveTab.TabID == pageId);
                                                if (result2)
                                                    break;
                                            }
                                        }
                                        if (result2)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // Carousels
                                    if (templateArray[i + 1].ToUpper().StartsWith("CAROUSELISACTIVE"))
                                    {
                                        // Any token starting with CAROUSELISACTIVE opens a block
                                        // kept only for an active carousel item. Outside a
                                        // carousel item, for example in the header or footer, the
                                        // block is hidden.
                                        var active = false;
                                        if (carouselImageItem != null)
                                        {
                                            active = carouselImageItem.Active;
                                        }
                                        if (!active)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // CurrentDate
                                    if (templateArray[i + 1].ToUpper().StartsWith("CURRENTDATE="))
                                    {
                                        // CURRENTDATE=format uses the text after the first '=' as
                                        // a .NET date format, for example CURRENTDATE=dd/MM/yyyy.
                                        // Anything after a second '=' is not used.
                                        var cDataFormat = templateArray[i + 1].Split('=');

                                        // ConvertTime treats this Unspecified value as a time in
                                        // the given source zone, Utc, and converts it to the
                                        // portal's configured time zone.
                                        DateTime displayUtc = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified);

                                        DateTime displayTime = TimeZoneInfo.ConvertTime(
                                        displayUtc,
                                        TimeZoneInfo.Utc,
                                        DotNetNuke.Common.Globals.GetPortalSettings().TimeZone);

                                        result.Append(displayTime.ToString(cDataFormat[1]));
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // Has Value
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("HASVALUE:"))
                                    {
                                        // 9 is the length of HASVALUE:. The named field is looked
                                        // up first as a row column after SP_ removal, then as the
                                        // member type description from the stored procedure, then
                                        // on the user. HASVALUES: cannot match this prefix because
                                        // its ninth character is S, not a colon.
                                        string property = templateArray[i + 1].Substring(9, templateArray[i + 1].Length - 9);
                                        var value = string.Empty;

                                        if (cols.ContainsKey(replaceSPPrefix(property.ToLower())))
                                        {
                                            value = getFieldValueFromDataRow(property, row, cols);
                                        }
                                        else if (property.ToLower() == "member_type_description")
                                        {
                                            value = getMemberTypeDescription(uInfo.UserID);
                                        }
                                        else
                                        {
                                            value = getFieldValue(property, uInfo);
                                        }

                                        if (string.IsNullOrEmpty(value))
                                        {
                                            value = string.Empty;
                                        }

                                        // Whitespace-only values count as empty, so a field
                                        // holding only spaces hides the block.
                                        if (string.IsNullOrEmpty(value.Trim()))
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // Has any Value
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("HASVALUES:"))
                                    {
                                        // 10 is the length of HASVALUES:. Each comma-separated
                                        // field is read from the row when a column matches,
                                        // otherwise from the user; member_type_description gets no
                                        // special lookup here. The block stays when at least one
                                        // value is non-empty.
                                        string properties = templateArray[i + 1].Substring(10, templateArray[i + 1].Length - 10);
                                        Dictionary<string, string> dProperties = new Dictionary<string, string>();

                                        string[] aProperties = properties.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                        for (int j = 0; j < aProperties.Length; j++)
                                        {
                                            string property = aProperties[j];
                                            // Keys are compared case-sensitively, so a field
                                            // listed twice with the same spelling is read once.
                                            if (!dProperties.ContainsKey(property))
                                            {
                                                if (cols.ContainsKey(replaceSPPrefix(property.ToLower())))
                                                {
                                                    dProperties.Add(property, getFieldValueFromDataRow(property, row, cols));
                                                }
                                                else
                                                {
                                                    dProperties.Add(property, getFieldValue(property, uInfo));
                                                }
                                            }
                                        }

                                        var result2 = false;

                                        foreach (KeyValuePair<string, string> kp in dProperties)
                                        {
                                            // Logical OR over all collected values. Unlike
                                            // HASVALUE, a whitespace-only value counts as present.
                                            result2 = result2 || (!string.IsNullOrEmpty(kp.Value));
                                        }

                                        if (!result2)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // Has No Value
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("HASNOVALUE:"))
                                    {
                                        // 11 is the length of HASNOVALUE:. It uses the same
                                        // three-step lookup as HASVALUE, and the block is hidden
                                        // as soon as the trimmed value is non-empty.
                                        string property = templateArray[i + 1].Substring(11, templateArray[i + 1].Length - 11);
                                        var value = string.Empty;

                                        if (cols.ContainsKey(replaceSPPrefix(property.ToLower())))
                                        {
                                            value = getFieldValueFromDataRow(property, row, cols);
                                        }
                                        else if (property.ToLower() == "member_type_description")
                                        {
                                            value = getMemberTypeDescription(uInfo.UserID);
                                        }
                                        else
                                        {
                                            value = getFieldValue(property, uInfo);
                                        }

                                        if (!string.IsNullOrEmpty(value.Trim()))
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // IsInRole
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("ISINROLE:"))
                                    {
                                        // ISINROLE:Role or ISINROLE:RoleA,RoleB tests the rendered
                                        // user. A superuser always sees the block. For others,
                                        // membership in any one listed role keeps it.
                                        string property = templateArray[i + 1].Substring(9, templateArray[i + 1].Length - 9);
                                        if (!uInfo.IsSuperUser)
                                        {
                                            // A single role skips the split. In a list, empty
                                            // entries such as the gap in A,,B are dropped before
                                            // testing.
                                            if (property.Contains(","))
                                            {
                                                string[] roles = property.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                bool rolesResult = false;
                                                foreach (string role in roles)
                                                {
                                                    if (uInfo.IsInRole(role))
                                                    {
                                                        rolesResult = true;
                                                        break;
                                                    }
                                                }
                                                if (!rolesResult)
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (!uInfo.IsInRole(property))
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // IsNotInRole
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("ISNOTINROLE:"))
                                    {
                                        // ISNOTINROLE: hides the block when the rendered user
                                        // belongs to any listed role. Superusers always see it,
                                        // because the whole test is skipped for them.
                                        string property = templateArray[i + 1].Substring(12, templateArray[i + 1].Length - 12);
                                        if (!uInfo.IsSuperUser)
                                        {
                                            if (property.Contains(","))
                                            {
                                                string[] roles = property.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                bool rolesResult = false;
                                                foreach (string role in roles)
                                                {
                                                    if (uInfo.IsInRole(role))
                                                    {
                                                        rolesResult = true;
                                                        break;
                                                    }
                                                }
                                                if (rolesResult)
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (uInfo.IsInRole(property))
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // CU_IsInRole
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("CU_ISINROLE:"))
                                    {
                                        // CU_ISINROLE: applies the ISINROLE test to the requesting
                                        // user from the portal settings instead of the rendered
                                        // user. 12 is the prefix length, and ISINROLE: does not
                                        // match this token because of the CU_ in front.
                                        string property = templateArray[i + 1].Substring(12, templateArray[i + 1].Length - 12);
                                        if (!currentUser.IsSuperUser)
                                        {
                                            if (property.Contains(","))
                                            {
                                                string[] roles = property.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                bool rolesResult = false;
                                                foreach (string role in roles)
                                                {
                                                    if (currentUser.IsInRole(role))
                                                    {
                                                        rolesResult = true;
                                                        break;
                                                    }
                                                }
                                                if (!rolesResult)
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (!currentUser.IsInRole(property))
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // CU_IsNotInRole
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("CU_ISNOTINROLE:"))
                                    {
                                        // CU_ISNOTINROLE: hides the block when the requesting user
                                        // holds any listed role, with superusers exempt. 15 is the
                                        // prefix length.
                                        string property = templateArray[i + 1].Substring(15, templateArray[i + 1].Length - 15);
                                        if (!currentUser.IsSuperUser)
                                        {
                                            if (property.Contains(","))
                                            {
                                                string[] roles = property.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                bool rolesResult = false;
                                                foreach (string role in roles)
                                                {
                                                    if (currentUser.IsInRole(role))
                                                    {
                                                        rolesResult = true;
                                                        break;
                                                    }
                                                }
                                                if (rolesResult)
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (currentUser.IsInRole(property))
                                                {
                                                    string classEndTag = "/" + templateArray[i + 1];
                                                    while (!(templateArray[i + 1] == classEndTag))
                                                    {
                                                        if (templateArray[i + 1] == classEndTag)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            i++;
                                                            if (i >= (templateArray.Length - 1))
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Expressions					
                                    ////////////////////////////////////////////////////////////
                                    // Expression
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("EXPRESSION:"))
                                    {
                                        // EXPRESSION:field:op:value. The text after the
                                        // 11-character prefix is split on ':'. Anything other than
                                        // exactly three parts hides the block, so a value that
                                        // contains ':' cannot be compared.
                                        string[] expression = templateArray[i + 1].Substring(11, templateArray[i + 1].Length - 11).Split(new char[] { ':' });
                                        if (expression.Length != 3)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                            // continue jumps to the for loop's i += 2 and skips
                                            // the remaining default-case checks for this token.
                                            continue;
                                        }

                                        string exp1Param = expression[0];
                                        string exp2Param = expression[1];
                                        string exp3Param = expression[2];

                                        string value = "";

                                        // The field is read from the user only, never from the
                                        // row; SP_EXPRESSION is the row-based form. Two
                                        // pseudo-fields override the lookup: USERIDLOGGEDINUSER
                                        // gives the visitor's id, and NUMBER_OF_ITEMS gives
                                        // pNumberOfItems.
                                        value = getFieldValue(exp1Param, uInfo);
                                        if (exp1Param.ToUpper() == "USERIDLOGGEDINUSER")
                                        {
                                            UserInfo loggedUser = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                            if (loggedUser != null)
                                            {
                                                value = "" + loggedUser.UserID;
                                            }
                                        }

                                        // NUMBER_OF_ITEMS
                                        if (exp1Param.ToUpper() == "NUMBER_OF_ITEMS")
                                        {
                                            // Only the FV renderers pass a count, and only for
                                            // their header. Everywhere else this value is 0.
                                            value = pNumberOfItems.ToString();
                                        }

                                        var result2 = false;
                                        // A comma makes the right side a list. With =, the result
                                        // is true when any entry equals the field ignoring case;
                                        // with != and <>, when none does; with a numeric operator,
                                        // when the field satisfies the comparison for at least one
                                        // entry. For example EXPRESSION:Country:=:US,CA keeps the
                                        // block for CA.
                                        if (exp3Param.Contains(","))
                                        {
                                            string[] values = exp3Param.Split(',');
                                            switch (exp2Param)
                                            {
                                                case "=":
                                                    foreach (string val in values)
                                                    {
                                                        if (val.ToLower() == value.ToLower())
                                                        {
                                                            result2 = true;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                case "!=":
                                                case "<>":
                                                    result2 = true;
                                                    foreach (string val in values)
                                                    {
                                                        if (val.ToLower() == value.ToLower())
                                                        {
                                                            result2 = false;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                case "<":
                                                    foreach (string value1 in values)
                                                    {
                                                        // Both sides must pass VisualBasic IsNumeric. A
                                                        // decimal such as 2.5 passes that test, but
                                                        // Convert.ToInt32 then throws FormatException, and
                                                        // the catch reports it against the token.
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(value1) &&
                                                            Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                            Convert.ToInt32(value) < Convert.ToInt32(value1))
                                                        {
                                                            result2 = true;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                case "<=":
                                                    foreach (string value2 in values)
                                                    {
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(value2) &&
                                                            Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                            Convert.ToInt32(value) <= Convert.ToInt32(value2))
                                                        {
                                                            result2 = true;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                case ">":
                                                    foreach (string value3 in values)
                                                    {
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(value3) &&
                                                            Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                            Convert.ToInt32(value) > Convert.ToInt32(value3))
                                                        {
                                                            result2 = true;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                case ">=":
                                                    foreach (string value4 in values)
                                                    {
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(value4) &&
                                                            Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                            Convert.ToInt32(value) >= Convert.ToInt32(value4))
                                                        {
                                                            result2 = true;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Single value: = and != compare as text ignoring
                                            // case. The numeric operators compare whole numbers
                                            // and are false when either side is not numeric.
                                            // EXPRESSION:NUMBER_OF_ITEMS:>:0 in an FV header with
                                            // three rows gives 3 > 0 and keeps the block.
                                            switch (exp2Param)
                                            {
                                                case "=":
                                                    if (exp3Param.ToLower() == value.ToLower())
                                                    {
                                                        result2 = true;
                                                    }
                                                    break;
                                                case "!=":
                                                case "<>":
                                                    if (exp3Param.ToLower() != value.ToLower())
                                                    {
                                                        result2 = true;
                                                    }
                                                    break;
                                                case "<":
                                                    if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                    {
                                                        if (Convert.ToInt32(value) < Convert.ToInt32(exp3Param))
                                                        {
                                                            result2 = true;
                                                        }
                                                    }
                                                    break;
                                                case "<=":
                                                    if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                    {
                                                        if (Convert.ToInt32(value) <= Convert.ToInt32(exp3Param))
                                                        {
                                                            result2 = true;
                                                        }
                                                    }
                                                    break;
                                                case ">":
                                                    if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                    {
                                                        if (Convert.ToInt32(value) > Convert.ToInt32(exp3Param))
                                                        {
                                                            result2 = true;
                                                        }
                                                    }
                                                    break;
                                                case ">=":
                                                    if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                    {
                                                        if (Convert.ToInt32(value) >= Convert.ToInt32(exp3Param))
                                                        {
                                                            result2 = true;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }

                                        // A false comparison, or an operator none of the cases
                                        // knows, hides the block until the closing tag
                                        // /EXPRESSION:field:op:value.
                                        if (!(result2))
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }


                                    ////////////////////////////////////////////////////////////
                                    // FORMAT
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("FORMAT:"))
                                    {
                                        // FORMAT:kind:field:format, split on ':'. The kinds are
                                        // DATE, URLDECODE, URLENCODE and HTMLDECODE, matched
                                        // uppercased, and any other kind writes nothing. Because
                                        // of the split, a date format cannot contain a colon;
                                        // FORMAT2 splits on '=' and allows one.
                                        string[] formatExpression = templateArray[i + 1].Split(new char[] { ':' });
                                        switch (formatExpression[1].ToUpper())
                                        {
                                            case "DATE":
                                                try
                                                {
                                                    // The field comes from the row when a column matches
                                                    // after SP_ removal, otherwise from the user.
                                                    // FORMAT:DATE:SP_Created:yyyy-MM-dd reads a Created
                                                    // column and writes it in that format.
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + Convert.ToDateTime(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]]).ToString(formatExpression[3]));
                                                    else
                                                        result.Append("" + Convert.ToDateTime(getFieldValue(formatExpression[2], uInfo)).ToString(formatExpression[3]));
                                                }
                                                catch
                                                {
                                                    // On any conversion or format error, the raw value
                                                    // from getFieldValue is written instead. That lookup
                                                    // reads the user, not the row, so a failing row
                                                    // column yields empty unless the user has a field of
                                                    // that name.
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "URLDECODE":
                                                try
                                                {
                                                    // URLDECODE needs no fourth part; only the kind and
                                                    // the field are read.
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + HttpUtility.UrlDecode(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(HttpUtility.UrlDecode(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "URLENCODE":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + HttpUtility.UrlEncode(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(HttpUtility.UrlEncode(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "HTMLDECODE":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + HttpUtility.HtmlDecode(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(HttpUtility.HtmlDecode(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                        }
                                    }
                                    // FORMAT2=DATE=SP_DateEstablished=dd/MM/yyyy
                                    // FORMAT2=CURRENCY=SP_WebRestaurantMenuPrice=C2
                                    if (templateArray[i + 1].ToUpper().StartsWith("FORMAT2="))
                                    {
                                        string[] formatExpression = templateArray[i + 1].Split(new char[] { '=' });
                                        switch (formatExpression[1].ToUpper())
                                        {
                                            case "CURRENCY":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + Convert.ToDouble(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]]).ToString(formatExpression[3]));
                                                    else
                                                        result.Append("" + Convert.ToDouble(getFieldValue(formatExpression[2], uInfo)).ToString(formatExpression[3]));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "DATE":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + Convert.ToDateTime(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]]).ToString(formatExpression[3]));
                                                    else
                                                        result.Append("" + Convert.ToDateTime(getFieldValue(formatExpression[2], uInfo)).ToString(formatExpression[3]));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "URLDECODE":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + HttpUtility.UrlDecode(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(HttpUtility.UrlDecode(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "URLENCODE":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + HttpUtility.UrlEncode(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(HttpUtility.UrlEncode(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "HTMLDECODE":
                                                try
                                                {
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + HttpUtility.HtmlDecode(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(HttpUtility.HtmlDecode(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                            case "USPHONE":
                                                try
                                                {
                                                    // USPHONE keeps only the digits and formats exactly
                                                    // ten of them, so 555.123.4567 becomes (555)
                                                    // 123-4567. Any other digit count comes out as bare
                                                    // digits.
                                                    if (cols.ContainsKey(replaceSPPrefix(formatExpression[2].ToLower())))
                                                        result.Append("" + phoneNumberFormatUS(row[cols[replaceSPPrefix(formatExpression[2].ToLower())]].ToString()));
                                                    else
                                                        result.Append(phoneNumberFormatUS(getFieldValue(formatExpression[2], uInfo)));
                                                }
                                                catch
                                                {
                                                    result.Append(getFieldValue(formatExpression[2], uInfo));
                                                }
                                                break;
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    // Has Role
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("HASROLE="))
                                    {
                                        // HASROLE=column=role. The 8-character prefix is removed
                                        // and the rest split on '='. Anything other than two parts
                                        // hides the block and moves on to the next literal.
                                        string[] roleExpresion = templateArray[i + 1].Substring(8, templateArray[i + 1].Length - 8).Split(new char[] { '=' });
                                        if (roleExpresion.Length != 2)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                            continue;
                                        }

                                        string exp1Param = roleExpresion[0];
                                        string exp2Param = roleExpresion[1];

                                        // The named column must hold a user id. An empty or
                                        // missing value makes Convert.ToInt32 throw below, which
                                        // the catch reports with the token.
                                        string userIdFromRow = getFieldValueFromDataRow(exp1Param, row, cols);

                                        UserInfo userInfo = ServiceLocator<IUserController, UserController>.Instance.GetUserById(DotNetNuke.Common.Globals.GetPortalSettings().PortalId, Convert.ToInt32(userIdFromRow));

                                        bool res = false;

                                        if (userInfo != null)
                                        {
                                            // A user who cannot be found in the current portal
                                            // counts as not having the role, and the block is
                                            // hidden.
                                            res = userInfo.IsInRole(exp2Param);
                                        }

                                        if (!(res))
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // friendlyurl:20:%2fProfile%2fUser:102:SP_WebRestaurantMenuItemId
                                    if (templateArray[i + 1].ToUpper().StartsWith("FRIENDLYURL:"))
                                    {
                                        // FRIENDLYURL:tabId:paramName:valueField:titleField. The
                                        // URL starts from ApplicationURL of the tab, then gets
                                        // &paramName= and the value of valueField.
                                        // Globals.FriendlyUrl turns it into a friendly URL whose
                                        // page name is titleField after Utils.formatTitle and
                                        // lowercasing. Both fields come from the row when a column
                                        // matches, otherwise from the user.
                                        string[] fUrl = templateArray[i + 1].Split(new char[] { ':' });

                                        // The second part must parse as an integer tab id, or
                                        // Convert.ToInt32 throws and the catch names the token.
                                        TabInfo u = new TabController().GetTab(Convert.ToInt32(fUrl[1]));

                                        string title = "";
                                        if (cols.ContainsKey(replaceSPPrefix(fUrl[4].ToLower())))
                                            title = row[cols[replaceSPPrefix(fUrl[4].ToLower())]].ToString();
                                        else
                                            title = getFieldValue(fUrl[4], uInfo);

                                        string webDetailUrl = Globals.ApplicationURL(u.TabID);
                                        webDetailUrl = webDetailUrl + "&" + fUrl[2] + "=";
                                        if (cols.ContainsKey(replaceSPPrefix(fUrl[3].ToLower())))
                                            webDetailUrl += row[cols[replaceSPPrefix(fUrl[3].ToLower())]].ToString();
                                        else
                                            webDetailUrl += getFieldValue(fUrl[3], uInfo);

                                        string newUrl = Globals.FriendlyUrl(u, webDetailUrl, Utils.formatTitle(title).ToLower(), Globals.GetPortalSettings());
                                        result.Append(newUrl);
                                    }

                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("MEMBER_TYPE_DESCRIPTION")) // MEMBER_TYPE_DESCRIPTION
                                    {
                                        // Prefix test, so any token starting with
                                        // MEMBER_TYPE_DESCRIPTION writes the description. Nothing
                                        // is written when the stored procedure returns no row.
                                        string[] member_type_description = templateArray[i + 1].Split(new char[] { ':' });
                                        string value = getMemberTypeDescription(uInfo.UserID);
                                        if (!(string.IsNullOrEmpty(value)))
                                        {
                                            result.Append(value);
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("MEMBER_TYPE_LIST")) // MEMBER_TYPE_LIST
                                    {
                                        string[] member_type_list = templateArray[i + 1].Split(new char[] { ':' });
                                        // MEMBER_TYPE_LIST:type hides the block when the user's
                                        // list type differs from type, ignoring case. A user with
                                        // no list type always sees the block. A token without
                                        // :type throws IndexOutOfRangeException only when a list
                                        // type exists.
                                        string value = getMemberTypeListType(uInfo.UserID);
                                        if (!(string.IsNullOrEmpty(value)))
                                        {
                                            if (member_type_list[1].ToUpper() != value.ToUpper())
                                            {
                                                string classEndTag = "/" + templateArray[i + 1];
                                                while (!(templateArray[i + 1] == classEndTag))
                                                {
                                                    if (templateArray[i + 1] == classEndTag)
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        i++;
                                                        if (i >= (templateArray.Length - 1))
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("CONVERT_LOCAL_TIME=")) // CONVERT_LOCAL_TIME
                                    {
                                        // CONVERT_LOCAL_TIME=field=format. The stored date is read
                                        // from the row or the user, taken as UTC, converted to the
                                        // rendered user's preferred time zone and formatted. An
                                        // empty or unparsable value makes Convert.ToDateTime
                                        // throw, which the catch reports.
                                        string[] convertLocalTime = templateArray[i + 1].Split('=');
                                        TabController tab = new TabController();

                                        DateTime input;
                                        if (cols.ContainsKey(replaceSPPrefix(convertLocalTime[1].ToLower())))
                                            input = Convert.ToDateTime(row[cols[replaceSPPrefix(convertLocalTime[1].ToLower())]]);
                                        else
                                            input = Convert.ToDateTime(getFieldValue(convertLocalTime[1], uInfo));

                                        // TimeZoneInfo.Utc is the source zone, so a stored 12:00
                                        // becomes 14:00 for a user whose preferred zone is two
                                        // hours ahead at that date.
                                        DateTime targetTime = TimeZoneInfo.ConvertTime(input, TimeZoneInfo.Utc, uInfo.Profile.PreferredTimeZone);

                                        string strTime = targetTime.ToString(convertLocalTime[2]);

                                        result.Append(strTime);
                                    }
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("USER_BIO:")) // USER_BIO
                                    {
                                        // USER_BIO:n writes the Biography field, after
                                        // Utils.StripTagsRegex, cut to at most n characters;
                                        // USER_BIO:100 on a 250-character text keeps the first
                                        // 100. A missing or non-numeric n writes nothing. The
                                        // exact USER_BIO token is handled by its own case.
                                        string[] userBioLimit = templateArray[i + 1].Split(new char[] { ':' });
                                        if (userBioLimit.Count() > 1)
                                        {
                                            int limit = 0;
                                            if (int.TryParse(userBioLimit[1], out limit))
                                            {
                                                string st = getFieldValue("Biography", uInfo);
                                                st = Utils.StripTagsRegex(st);
                                                if (st.Length > limit)
                                                {
                                                    st = st.Substring(0, limit);
                                                }
                                                result.Append(st);
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("USER_SEARCHTERM:")) // USER_SEARCHTERM
                                    {
                                        // USER_SEARCHTERM:n splits the SearchTerms field on
                                        // commas. With more than n terms, the first n are written,
                                        // each followed by ", ", so a,b,c with n = 2 gives "a, b,
                                        // ". Otherwise all terms are joined, giving "a, b, c" for
                                        // n = 3. Terms are not trimmed.
                                        string[] userSearchTermLimit = templateArray[i + 1].Split(new char[] { ':' });
                                        if (userSearchTermLimit.Count() > 1)
                                        {
                                            int limit = 0;
                                            if (int.TryParse(userSearchTermLimit[1], out limit))
                                            {
                                                string[] st = getFieldValue("SearchTerms", uInfo).Split(new char[] { ',' });
                                                if (st.Count() > limit)
                                                {
                                                    string st2 = "";
                                                    for (int j = 0; j < limit; j++)
                                                    {
                                                        st2 += st[j] + ", ";
                                                    }
                                                    result.Append(st2);
                                                }
                                                else
                                                {
                                                    string st2 = string.Join(", ", st);
                                                    result.Append(st2);
                                                }
                                            }
                                        }
                                    }
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("CONTENTLIMIT=")) // CONTENTLIMIT
                                    {
                                        // CONTENTLIMIT=field=n cuts the field to n characters.
                                        // CONTENTLIMIT=SP_Summary=80 writes at most 80 characters
                                        // of the Summary column. An unparsable n becomes 0, so
                                        // nothing is written.
                                        string[] convertLocalContent = templateArray[i + 1].Split('=');
                                        TabController tab = new TabController();

                                        string input = "";
                                        if (cols.ContainsKey(replaceSPPrefix(convertLocalContent[1].ToLower())))
                                            input = row[cols[replaceSPPrefix(convertLocalContent[1].ToLower())]].ToString();
                                        else
                                            input = getFieldValue(convertLocalContent[1], uInfo);

                                        int limit = 0;
                                        int.TryParse(convertLocalContent[2], out limit);
                                        if (input.Length > limit)
                                        {
                                            input = input.Substring(0, limit);
                                        }

                                        result.Append(input);
                                    }
                                    ////////////////////////////////////////////////////////////
                                    if (templateArray[i + 1].ToUpper().StartsWith("CONTENTLIMIT_EXPRESSION"))
                                    {
                                        // CONTENTLIMIT_EXPRESSION:column:op:n compares the
                                        // character length of a row column with n and keeps the
                                        // block when the comparison holds; a 120-character column
                                        // with :>:100 is shown. The column is read only from the
                                        // row, so without a row its length is 0.
                                        string[] convertLocalContent = templateArray[i + 1].Split(':');
                                        var columnName = convertLocalContent[1];
                                        var exprecion = convertLocalContent[2];
                                        var contentLimitVal = convertLocalContent[3];

                                        // getFieldValueFromDataRow never returns null, so Length
                                        // is always defined. A missing column counts as length 0.
                                        int length = getFieldValueFromDataRow(columnName, row, cols).Length;

                                        int contentLimit = 0;
                                        int.TryParse(contentLimitVal, out contentLimit);

                                        dynamic result22 = false;
                                        switch (exprecion)
                                        {
                                            case "=":
                                                if (contentLimit == length)
                                                {
                                                    result22 = true;
                                                }
                                                break;
                                            case "!=":
                                            case "<>":
                                                if (contentLimit != length)
                                                {
                                                    result22 = true;
                                                }
                                                break;
                                            case "<":
                                                if (length < contentLimit)
                                                {
                                                    result22 = true;
                                                }
                                                break;
                                            case "<=":
                                                if (length <= contentLimit)
                                                {
                                                    result22 = true;
                                                }
                                                break;
                                            case ">":
                                                if (length > contentLimit)
                                                {
                                                    result22 = true;
                                                }
                                                break;
                                            case ">=":
                                                if (length >= contentLimit)
                                                {
                                                    result22 = true;
                                                }
                                                break;
                                        }

                                        if (!result22)
                                        {
                                            string classEndTag = "/" + templateArray[i + 1];
                                            while (!(templateArray[i + 1] == classEndTag))
                                            {
                                                if (templateArray[i + 1] == classEndTag)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    if (i >= (templateArray.Length - 1))
                                                        break;
                                                }
                                            }
                                        }
                                    }



                                    /*STORED PROCEDURE EXPRESSIONS*/
                                    if (row != null)
                                    {
                                        // SP_EXPRESSION:field:op:value reads the field from the
                                        // row. Otherwise it follows EXPRESSION, including the
                                        // three-part rule and the USERIDLOGGEDINUSER and
                                        // NUMBER_OF_ITEMS overrides. Without a row this token is
                                        // ignored and its block renders. EXPRESSION: is not a
                                        // prefix of this token, so both never fire together.
                                        if (templateArray[i + 1].ToUpper().StartsWith("SP_EXPRESSION:"))
                                        {
                                            string[] expression = templateArray[i + 1].Substring(14, templateArray[i + 1].Length - 14).Split(new char[] { ':' });
                                            if (expression.Length != 3)
                                            {
                                                string classEndTag = "/" + templateArray[i + 1];
                                                while (!(templateArray[i + 1] == classEndTag))
                                                {
                                                    if (templateArray[i + 1] == classEndTag)
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        i++;
                                                        if (i >= (templateArray.Length - 1))
                                                            break;
                                                    }
                                                }
                                                continue;
                                            }

                                            string exp1Param = expression[0];
                                            string exp2Param = expression[1];
                                            string exp3Param = expression[2];

                                            string value = "";

                                            // An unknown column yields an empty value, which makes
                                            // = fail and != succeed against any non-empty
                                            // comparison value.
                                            value = getFieldValueFromDataRow(exp1Param, row, cols);
                                            if (exp1Param.ToUpper() == "USERIDLOGGEDINUSER")
                                            {
                                                UserInfo loggedUser = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                                if (loggedUser != null)
                                                {
                                                    value = "" + loggedUser.UserID;
                                                }
                                            }

                                            // NUMBER_OF_ITEMS
                                            if (exp1Param.ToUpper() == "NUMBER_OF_ITEMS")
                                            {
                                                value = pNumberOfItems.ToString();
                                            }

                                            var result2 = false;
                                            // The list form uses whole-number comparisons, like
                                            // EXPRESSION, and its right-hand entries are taken
                                            // literally, without the keyword resolution used for a
                                            // single value.
                                            if (exp3Param.Contains(","))
                                            {
                                                string[] values = exp3Param.Split(',');
                                                switch (exp2Param)
                                                {
                                                    case "=":
                                                        foreach (string val in values)
                                                        {
                                                            if (val.ToLower() == value.ToLower())
                                                            {
                                                                result2 = true;
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    case "!=":
                                                    case "<>":
                                                        result2 = true;
                                                        foreach (string val in values)
                                                        {
                                                            if (val.ToLower() == value.ToLower())
                                                            {
                                                                result2 = false;
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    case "<":
                                                        foreach (string value1 in values)
                                                        {
                                                            if (Microsoft.VisualBasic.Information.IsNumeric(value1) &&
                                                                Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                                Convert.ToInt32(value) < Convert.ToInt32(value1))
                                                            {
                                                                result2 = true;
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    case "<=":
                                                        foreach (string value2 in values)
                                                        {
                                                            if (Microsoft.VisualBasic.Information.IsNumeric(value2) &&
                                                                Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                                Convert.ToInt32(value) <= Convert.ToInt32(value2))
                                                            {
                                                                result2 = true;
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    case ">":
                                                        foreach (string value3 in values)
                                                        {
                                                            if (Microsoft.VisualBasic.Information.IsNumeric(value3) &&
                                                                Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                                Convert.ToInt32(value) > Convert.ToInt32(value3))
                                                            {
                                                                result2 = true;
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    case ">=":
                                                        foreach (string value4 in values)
                                                        {
                                                            if (Microsoft.VisualBasic.Information.IsNumeric(value4) &&
                                                                Microsoft.VisualBasic.Information.IsNumeric(value) &&
                                                                Convert.ToInt32(value) >= Convert.ToInt32(value4))
                                                            {
                                                                result2 = true;
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // For a single value, the right side may name data
                                                // too. The keyword userid becomes the requesting
                                                // user's id, and a value starting with sp_ is read
                                                // from the row. SP_EXPRESSION:SP_OwnerId:=:userid
                                                // therefore keeps the block for rows whose OwnerId
                                                // is the visitor's id.
                                                if (exp3Param.ToLower() == "userid")
                                                {
                                                    exp3Param = currentUser.UserID.ToString();
                                                }

                                                if (exp3Param.ToLower().StartsWith("sp_"))
                                                {
                                                    exp3Param = getFieldValueFromDataRow(exp3Param, row, cols);
                                                }
                                                switch (exp2Param)
                                                {
                                                    case "=":
                                                        if (exp3Param.ToLower() == value.ToLower())
                                                        {
                                                            result2 = true;
                                                        }
                                                        break;
                                                    case "!=":
                                                    case "<>":
                                                        if (exp3Param.ToLower() != value.ToLower())
                                                        {
                                                            result2 = true;
                                                        }
                                                        break;
                                                    case "<":
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                        {
                                                            if (Convert.ToDouble(value) < Convert.ToDouble(exp3Param))
                                                            {
                                                                result2 = true;
                                                            }
                                                        }
                                                        break;
                                                    case "<=":
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                        {
                                                            if (Convert.ToDouble(value) <= Convert.ToDouble(exp3Param))
                                                            {
                                                                result2 = true;
                                                            }
                                                        }
                                                        break;
                                                    case ">":
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                        {
                                                            if (Convert.ToDouble(value) > Convert.ToDouble(exp3Param))
                                                            {
                                                                result2 = true;
                                                            }
                                                        }
                                                        break;
                                                    case ">=":
                                                        if (Microsoft.VisualBasic.Information.IsNumeric(exp3Param) && Microsoft.VisualBasic.Information.IsNumeric(value))
                                                        {
                                                            if (Convert.ToDouble(value) >= Convert.ToDouble(exp3Param))
                                                            {
                                                                result2 = true;
                                                            }
                                                        }
                                                        break;
                                                }
                                            }

                                            if (!(result2))
                                            {
                                                string classEndTag = "/" + templateArray[i + 1];
                                                while (!(templateArray[i + 1] == classEndTag))
                                                {
                                                    if (templateArray[i + 1] == classEndTag)
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        i++;
                                                        if (i >= (templateArray.Length - 1))
                                                            break;
                                                    }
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
                        // Any failure while handling a token is rethrown as a plain Exception. Its
                        // message carries the uppercased token and the original message, and the
                        // original exception is not attached as InnerException.
                        throw new Exception(string.Format("An exception occured for token: {0}, error message: {1}: ", objarr, ex.Message));
                    }
                }

            }

            return result.ToString();
        }
        #endregion

        #region Parsers for Templates
        /// <summary>
        /// Parse a DV Template (detail/userprofile)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="uInfo">User profile for this instance</param>
        /// <returns>Parsed result</returns>
        public static string ParseDVTemplate(string pTemplateName, UserInfo uInfo, PortalSettings prSettings, bool hideIfEmpty)
        {
            // All three inputs are required. If any one is missing, the method returns an empty
            // string before the template is loaded.
            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null || prSettings == null)
                return string.Empty;

            var dTpl = DetailTemplate.LoadTemplate(pTemplateName);
            // ShowProfileUser renders header, item plus separator, and footer once for the given
            // user, and the list source never runs.
            if (dTpl.ShowProfileUser)
            {
                return ParseTemplate(dTpl.Header, uInfo) + ParseTemplate(dTpl.Item + dTpl.Separator, uInfo) + ParseTemplate(dTpl.Footer, uInfo);
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(dTpl.ListSource.CommandText))
                {
                    // Stored procedure parameters are passed by position in the template's order.
                    // UrlData values come from Utils.GetObjPropertyValue on the user with the
                    // parameter's Name, and PortalData values come from the portal settings the
                    // same way. A parameter with any other source adds nothing and shifts the
                    // later positions.
                    if (dTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in dTpl.ListSource.Parameters)
                        {
                            if (prm.Source == "UrlData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(uInfo, prm.Name));
                            }
                            else if (prm.Source == "PortalData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(dTpl.ListSource.CommandText, spParams.ToArray()));

                    }
                    else if (dTpl.ListSource.CommandType == "Text")
                    {
                        // The whole command text is lowercased, string literals included. Each
                        // @name, compared lowercased, is then replaced by toSqlLiteral of the
                        // matching value.
                        string commText = dTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in dTpl.ListSource.Parameters)
                        {
                            if (param.Source == "UrlData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(uInfo, param.Name)));
                            }
                            else if (param.Source == "PortalData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                            }
                        }

                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                // The header is rendered before the emptiness checks, but the early returns below
                // discard it.
                string result = ParseTemplate(dTpl.Header, uInfo);

                // Without command text, items stays null. With hideIfEmpty that returns NoData;
                // without it, header and footer render around no items.
                if (items == null && hideIfEmpty)
                    return dTpl.NoData;

                if (items != null)
                {
                    // Zero rows with hideIfEmpty return an empty string in this overload, not
                    // NoData as for a null result.
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return string.Empty;


                    foreach (DataRow item in items.Rows)
                    {
                        // Items go straight to replaceExpressionsTokensEx with their row. Row
                        // columns resolve there, and line breaks in Item are kept, unlike the
                        // header and footer, which pass through ParseTemplate.
                        result += replaceExpressionsTokensEx(dTpl.Item + dTpl.Separator, uInfo, item);
                    }
                }

                result += ParseTemplate(dTpl.Footer, uInfo);

                return result;
            }
        }

        /// <summary>
        /// Parse a DV Template (detail/userprofile)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="urlParams">Url params</param>
        /// <returns>Parsed result</returns>
        public static string ParseDVTemplate(string pTemplateName, System.Collections.Specialized.NameValueCollection urlParams, PortalSettings prSettings, Page pageInput, bool hideIfEmpty)
        {
            // URL-driven detail rendering. Head scripts are registered on the page first, when a
            // page is given. The rendered user is then chosen from the template flags and the
            // userid parameter.
            if (string.IsNullOrEmpty(pTemplateName) || urlParams == null || prSettings == null)
                return string.Empty;

            var dTpl = DetailTemplate.LoadTemplate(pTemplateName);
            if (pageInput != null && !string.IsNullOrEmpty(dTpl.HeadScript))
            {
                ParseTemplateHeadScripts(dTpl.HeadScript, pageInput);
            }

            var hasUserIdParam = false;

            if (dTpl.ShowProfileUser)
            {
                string result = string.Empty;

                // UseCurrentLoggedUser takes precedence over a userid parameter. With no current
                // user, the result is only the footer.
                if (dTpl.UseCurrentLoggedUser)
                {
                    UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    if (currentUserInfo != null)
                    {
                        result = ParseTemplate(dTpl.Header, currentUserInfo);
                        result += ParseTemplate(dTpl.Item + dTpl.Separator, currentUserInfo);
                        parseMetaTokens(pageInput, currentUserInfo, dTpl.MetaTitle, dTpl.MetaDescription, dTpl.MetaKeywords, null);
                    }
                }
                else
                {
                    // A userid that fails to parse becomes 0 through TryParse and is looked up as
                    // such. An unknown id leaves only the footer.
                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        UserInfo uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        if (uInfo != null)
                        {
                            result = ParseTemplate(dTpl.Header, uInfo);
                            result += ParseTemplate(dTpl.Item + dTpl.Separator, uInfo);
                            // Page meta tags are filled from the same user the body was rendered
                            // for.
                            parseMetaTokens(pageInput, uInfo, dTpl.MetaTitle, dTpl.MetaDescription, dTpl.MetaKeywords, null);
                        }
                    }
                    else
                    {
                        if (dTpl.UseCurrentLoggedUser)
                        {
                            UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                            if (currentUserInfo != null)
                            {
                                result += ParseTemplate(dTpl.Item + dTpl.Separator, currentUserInfo);
                                parseMetaTokens(pageInput, currentUserInfo, dTpl.MetaTitle, dTpl.MetaDescription, dTpl.MetaKeywords, null);
                            }
                        }
                        else
                            return string.Empty;
                    }
                }

                // The footer is appended as stored, without token replacement, in both the profile
                // and list paths of this overload.
                result += dTpl.Footer;
                return result;
            }
            else
            {

                DataTable items = null;
                if (!string.IsNullOrEmpty(dTpl.ListSource.CommandText))
                {
                    if (dTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in dTpl.ListSource.Parameters)
                        {
                            // UrlData parameters name their query key in Value. If the key is
                            // missing and that Value is userid, the visitor's id is used when
                            // UseCurrentLoggedUser is set, otherwise null. If that visitor is
                            // null, nothing is added and later positions shift.
                            if (prm.Source == "UrlData")
                            {
                                if (urlParams[prm.Value] != null)
                                {
                                    spParams.Add(urlParams[prm.Value]);
                                }
                                else if (prm.Value.ToLower() == "userid" && urlParams["userid"] == null)
                                {
                                    if (dTpl.UseCurrentLoggedUser)
                                    {
                                        UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                        if (currentUserInfo != null)
                                        {
                                            spParams.Add(currentUserInfo.UserID);
                                        }
                                    }
                                    else
                                    {
                                        spParams.Add(null);
                                    }
                                }
                                else
                                {
                                    spParams.Add(null);
                                }
                            }
                            else if (prm.Source == "PortalData")
                            {
                                // A PortalData parameter named userid marks the list as based on
                                // the portal's user. The rendered user below then comes from
                                // prSettings.UserId instead of the userid query value.
                                if (prm.Name.ToLower() == "userid")
                                {
                                    hasUserIdParam = true;
                                }
                                spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(dTpl.ListSource.CommandText, spParams.ToArray()));
                    }
                    else if (dTpl.ListSource.CommandType == "Text")
                    {
                        string commText = dTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in dTpl.ListSource.Parameters)
                        {
                            if (param.Source == "UrlData")
                            {
                                if (urlParams[param.Value] != null)
                                {
                                    // Text commands read the query value by the parameter's Value.
                                    // A missing key is substituted as the empty literal ''.
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Value]));
                                }
                                else
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                                }
                            }
                            else if (param.Source == "PortalData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                string result = string.Empty;

                // A null result without hideIfEmpty skips the header as well, so the output is
                // only the raw footer.
                if (items == null && hideIfEmpty)
                    return dTpl.NoData;

                UserInfo uInfo = null;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return dTpl.NoData;

                    // Rows are rendered for the user named by the userid query value, unless a
                    // PortalData userid parameter exists. In that case the portal's user is used,
                    // falling back to prSettings.UserInfo. Failing both, the visitor is used when
                    // UseCurrentLoggedUser is set. If uInfo stays null, every item renders empty
                    // and the header, via ParseTemplate, comes out with its tokens unreplaced.
                    if (urlParams["userid"] != null && !hasUserIdParam)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                    }
                    else if (hasUserIdParam)
                    {
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, prSettings.UserId);
                        if (uInfo == null)
                        {
                            uInfo = prSettings.UserInfo;
                        }
                    }
                    else if (dTpl.UseCurrentLoggedUser)
                    {
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    }

                    result = ParseTemplate(dTpl.Header, uInfo);

                    foreach (DataRow item in items.Rows)
                    {
                        result += replaceExpressionsTokensEx(dTpl.Item + dTpl.Separator, uInfo, item);
                        // Meta tags are set for every row. setPageMeta replaces an existing tag of
                        // the same name, so with several rows the last row's values remain.
                        parseMetaTokens(pageInput, uInfo, dTpl.MetaTitle, dTpl.MetaDescription, dTpl.MetaKeywords, item);
                    }
                }

                result += dTpl.Footer;

                return result;
            }



        }

        /// <summary>
        /// Parse a PV Template (gallery)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <returns>Parsed result</returns>
        public static string ParsePVTemplate(string pTemplateName, UserInfo uInfo, Page pageInput)
        {
            // Only the name is checked. A null user makes ParseTemplate return header, item and
            // footer with their tokens left in place.
            if (string.IsNullOrEmpty(pTemplateName))
                return string.Empty;

            var pTpl = PageTemplate.LoadTemplate(pTemplateName);
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScript))
            {
                ParseTemplateHeadScripts(pTpl.HeadScript, pageInput);
            }
            // HeadScriptInject is inserted as one inline script element. HeadScript, above it, is
            // treated as a list of file references.
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScriptInject))
            {
                ParseTemplateHeadScriptsInject(pTpl.HeadScriptInject, pageInput);
            }

            // A page template has no data source. Header, item and footer are each parsed
            // separately for the user and joined.
            return ParseTemplate(pTpl.Header, uInfo) + ParseTemplate(pTpl.Item, uInfo) + ParseTemplate(pTpl.Footer, uInfo);
        }

        /// <summary>
        /// Parse a CV Template (Carousel)
        /// </summary>
        /// <param name="pTemplateName">Template Name</param>
        /// <param name="uInfo">User info</param>
        /// <param name="pageInput">Page instance</param>
        /// <returns>Parsed template</returns>
        public static string ParseCVTemplate(string pTemplateName, UserInfo uInfo, Page pageInput, string carouselId)
        {
            // Carousel templates need a user. Without one, or without a name, nothing is rendered.
            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null)
                return string.Empty;

            var pTpl = CarouselTemplate.LoadTemplate(pTemplateName);
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScript))
            {
                ParseTemplateHeadScripts(pTpl.HeadScript, pageInput);
            }
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScriptInject))
            {
                ParseTemplateHeadScriptsInject(pTpl.HeadScriptInject, pageInput);
            }

            // Combined id, so template CarouselId 4 and carouselId 512 give _4_512. Every
            // ParseTemplate call below passes it, and [CAROUSELID] emits it.
            string carouselRandomizedId = string.Format("_{0}_{1}", pTpl.CarouselId, carouselId);

            string result = string.Empty;

            // Active images come first, then the rest by ViewOrder. The indicator list and the
            // slides walk this same list with the same validity test, so indicator n points to
            // slide n.
            var carouselImagesActive = pTpl.Images.ToList().OrderByDescending(x => x.Active).ThenBy(x => x.ViewOrder).ToList();

            result += "<ol class=\"carousel-indicators\">\r\n";
            var ctLi = 0;
            foreach (var x in carouselImagesActive)
            {
                var isValid = false;
                isValid = x.Visible;
                // An image counts only when it is Visible and today lies between DateStart and
                // DateStop, both inclusive. A null bound is not checked.
                if (x.DateStart != null)
                {
                    isValid = isValid && DateTime.Today >= Convert.ToDateTime(x.DateStart);
                }
                if (x.DateStop != null)
                {
                    isValid = isValid && DateTime.Today <= Convert.ToDateTime(x.DateStop);
                }
                if (isValid)
                {
                    // data-target holds a literal [CarouselId] token. It is resolved when the
                    // header, into which this list is inserted, is parsed with the combined id.
                    result += string.Format("<li data-target=\"#TopCarouselHP[CarouselId]\" data-slide-to=\"{0}\" {1}></li>\r\n", ctLi, x.Active ? "class=\"active\"" : "");
                    // Counts only valid images, so data-slide-to runs 0, 1, 2 without gaps for
                    // hidden or expired ones.
                    ctLi++;
                }
            }
            result += "</ol>\r\n";

            // The generated list replaces [CarouselIndicators] in the header, matched ignoring
            // case, before the header goes through ParseTemplate. The header gets no carousel
            // item, so per-slide tokens in it emit nothing.
            result = ParseTemplate(Regex.Replace(pTpl.Header, "\\[CarouselIndicators\\]", result, RegexOptions.IgnoreCase), uInfo, null, carouselRandomizedId);

            foreach (var x in carouselImagesActive)
            {
                var isValid = false;
                isValid = x.Visible;
                if (x.DateStart != null)
                {
                    isValid = isValid && DateTime.Today >= Convert.ToDateTime(x.DateStart);
                }
                if (x.DateStop != null)
                {
                    isValid = isValid && DateTime.Today <= Convert.ToDateTime(x.DateStop);
                }
                if (isValid)
                {
                    // Each valid image renders the Item template with itself as the carousel item.
                    // This feeds CAROUSELLINK, CAROUSELTITLE, CAROUSELIMAGE,
                    // CAROUSELOPENLINKNEWBROWSER and CAROUSELISACTIVE.
                    result += ParseTemplate(pTpl.Item, uInfo, x, carouselRandomizedId);
                }
            }

            result += ParseTemplate(pTpl.Footer, uInfo, null, carouselRandomizedId);

            return result;
        }

        /// <summary>
        /// Parse a BV Template (Bar)
        /// </summary>
        /// <param name="pTemplateName">Template Name</param>
        /// <param name="uInfo">User info</param>
        /// <param name="pageInput">Page instance</param>
        /// <returns>Parsed template</returns>
        public static string ParseBVTemplate(string pTemplateName, UserInfo uInfo, Page pageInput)
        {
            // Bar templates need a name and a user. Header, item and footer are rendered with no
            // data source, after any head scripts are registered.
            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null)
                return string.Empty;

            var pTpl = BarTemplate.LoadTemplate(pTemplateName);
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScript))
            {
                ParseTemplateHeadScripts(pTpl.HeadScript, pageInput);
            }
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScriptInject))
            {
                ParseTemplateHeadScriptsInject(pTpl.HeadScriptInject, pageInput);
            }

            return ParseTemplate(pTpl.Header, uInfo) + ParseTemplate(pTpl.Item, uInfo) + ParseTemplate(pTpl.Footer, uInfo);
        }

        /// <summary>
        /// Parse a BV Template (Bar)
        /// </summary>
        /// <param name="pTemplate">Template</param>
        /// <param name="uInfo">User info</param>
        /// <param name="pageInput">Page instance</param>
        /// <returns>Parsed template</returns>
        public static string ParseBVTemplate(BarTemplate pTemplate, UserInfo uInfo, Page pageInput)
        {
            // Overload for a BarTemplate the caller has already loaded. It renders the same way
            // without calling LoadTemplate.
            if (pTemplate == null || uInfo == null)
                return string.Empty;

            var pTpl = pTemplate;
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScript))
            {
                ParseTemplateHeadScripts(pTpl.HeadScript, pageInput);
            }
            if (pageInput != null && !string.IsNullOrEmpty(pTpl.HeadScriptInject))
            {
                ParseTemplateHeadScriptsInject(pTpl.HeadScriptInject, pageInput);
            }

            return ParseTemplate(pTpl.Header, uInfo) + ParseTemplate(pTpl.Item, uInfo) + ParseTemplate(pTpl.Footer, uInfo);
        }

        /// <summary>
        /// Add the scripts that contents the template to the head of page
        /// </summary>
        /// <param name="pTemplateText"></param>
        /// <param name="pageInput"></param>
        public static void ParseTemplateHeadScripts(string pTemplateText, Page pageInput)
        {
            if (string.IsNullOrEmpty(pTemplateText))
                return;

            // Each non-empty line of the text is one reference, handed to the platform's client
            // resource manager.
            string[] scriptTags = pTemplateText.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string tag in scriptTags)
            {
                // The Client Resource Management (CRM) only supports explicit JS files or CSS files (filename.ext).
                // In many cases we use a server script tag ie. Page.aspx?name=something
                // In that case the CRM failes and throws an exception.
                // So, only tags that reference a .css or .js file are registered
                if (tag.ToLower().Contains(".css"))
                {
                    // The .css test runs first, so a line mentioning both extensions is registered
                    // as a stylesheet. The extension may appear anywhere in the line, not only at
                    // its end.
                    ClientResourceManager.RegisterStyleSheet(pageInput, tag);
                }
                else if (tag.ToLower().Contains(".js"))
                {
                    ClientResourceManager.RegisterScript(pageInput, tag);
                }
            }
        }

        /// <summary>
        /// Add the scripts that contents the template to the head of page
        /// </summary>
        /// <param name="pTemplateText"></param>
        /// <param name="pageInput"></param>
        public static void ParseTemplateHeadScriptsInject(string pTemplateText, Page pageInput)
        {
            // The whole text becomes the body of one inline script element in the page head.
            IncludeJSScript(pageInput, pTemplateText);
        }

        /// <summary>
        /// Appends a script element with the given body to the page head. page.Header is null
        /// unless the page's head element runs at the server, and this method then throws
        /// NullReferenceException.
        /// </summary>
        public static void IncludeJSScript(Page page, string script)
        {
            HtmlGenericControl js = new HtmlGenericControl("script");
            js.Attributes.Add("type", "text/javascript");
            js.InnerHtml = script;
            page.Header.Controls.Add(js);
        }

        /// <summary>
        /// Parse a SV Template (DDR)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="uInfo">User profile for thic instance</param>
        /// <returns>Parsed result</returns>
        public static string ParseSVTemplate(string pTemplateName, UserInfo uInfo, PortalSettings prSettings, bool hideIfEmpty)
        {
            // Site detail rendering for a given user. It follows ParseDVTemplate's user-based
            // overload and adds ProfileData as a parameter source for stored procedures.
            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null || prSettings == null)
                return string.Empty;

            var sdTpl = SiteDetailTemplate.LoadTemplate(pTemplateName);
            if (sdTpl.ShowProfileUser)
            {
                return ParseTemplate(sdTpl.Header, uInfo) + ParseTemplate(sdTpl.Item + sdTpl.Separator, uInfo) + ParseTemplate(sdTpl.Footer, uInfo);
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(sdTpl.ListSource.CommandText))
                {
                    if (sdTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in sdTpl.ListSource.Parameters)
                        {
                            if (prm.Source == "UrlData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(uInfo, prm.Name));
                            }
                            else if (prm.Source == "PortalData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                            }
                            else if (prm.Source == "ProfileData")
                            {
                                // ProfileData parameters read the visitor's profile property named
                                // by Value. Text that parses as a Guid is passed as a Guid,
                                // anything else as the string. Without a visitor nothing is added,
                                // and the later positions shift.
                                UserInfo currentUser = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                if (currentUser != null)
                                {
                                    Guid g;
                                    if (Guid.TryParse(currentUser.Profile.GetPropertyValue(prm.Value), out g))
                                        spParams.Add(g);
                                    else
                                        spParams.Add(currentUser.Profile.GetPropertyValue(prm.Value));
                                }
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(sdTpl.ListSource.CommandText, spParams.ToArray()));

                    }
                    else if (sdTpl.ListSource.CommandType == "Text")
                    {
                        string commText = sdTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in sdTpl.ListSource.Parameters)
                        {
                            if (param.Source == "UrlData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(uInfo, param.Name)));
                            }
                            else if (param.Source == "PortalData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                            }
                        }

                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                string result = ParseTemplate(sdTpl.Header, uInfo);

                // Unlike the DV overload, both a null result and zero rows return NoData when
                // hideIfEmpty is set.
                if (items == null && hideIfEmpty)
                    return sdTpl.NoData;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return sdTpl.NoData;


                    foreach (DataRow item in items.Rows)
                    {
                        result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                    }
                }

                result += ParseTemplate(sdTpl.Footer, uInfo);

                return result;
            }
        }

        /// <summary>
        /// Parse a SV Template (SDR detail)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="urlParams">Url params</param>
        /// <returns>Parsed result</returns>
        public static string ParseSVTemplate(string pTemplateName, System.Collections.Specialized.NameValueCollection urlParams,
            PortalSettings prSettings, Page pageInput, bool hideIfEmpty)
        {
            // Any exception from loading or rendering is rethrown with the template name in
            // brackets before the message, as in [Products]: followed by the original text.
            try
            {
                if (string.IsNullOrEmpty(pTemplateName) || urlParams == null || prSettings == null)
                    return string.Empty;

                var sdTpl = SiteDetailTemplate.LoadTemplate(pTemplateName);
                if (pageInput != null && !string.IsNullOrEmpty(sdTpl.HeadScript))
                {
                    ParseTemplateHeadScripts(sdTpl.HeadScript, pageInput);
                }

                if (sdTpl.ShowProfileUser)
                {
                    string result = string.Empty;

                    // User selection matches the URL-based ParseDVTemplate: the visitor when
                    // UseCurrentLoggedUser is set, otherwise the user from the userid parameter.
                    // Meta tags follow the chosen user.
                    if (sdTpl.UseCurrentLoggedUser)
                    {
                        UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                        if (currentUserInfo != null)
                        {
                            result = ParseTemplate(sdTpl.Header, currentUserInfo);
                            result += ParseTemplate(sdTpl.Item + sdTpl.Separator, currentUserInfo);
                            parseMetaTokens(pageInput, currentUserInfo, sdTpl.MetaTitle, sdTpl.MetaDescription, sdTpl.MetaKeywords, null);
                        }
                    }
                    else
                    {
                        if (urlParams["userid"] != null)
                        {
                            int userId = -1;
                            int.TryParse(urlParams["userid"], out userId);
                            UserInfo uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                            if (uInfo != null)
                            {
                                result = ParseTemplate(sdTpl.Header, uInfo);
                                result += ParseTemplate(sdTpl.Item + sdTpl.Separator, uInfo);
                                parseMetaTokens(pageInput, uInfo, sdTpl.MetaTitle, sdTpl.MetaDescription, sdTpl.MetaKeywords, null);
                            }
                        }
                        else
                        {
                            if (sdTpl.UseCurrentLoggedUser)
                            {
                                UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                if (currentUserInfo != null)
                                {
                                    result += ParseTemplate(sdTpl.Item + sdTpl.Separator, currentUserInfo);
                                    parseMetaTokens(pageInput, currentUserInfo, sdTpl.MetaTitle, sdTpl.MetaDescription, sdTpl.MetaKeywords, null);
                                }
                            }
                            else
                                return string.Empty;
                        }
                    }

                    // The footer is appended without token replacement.
                    result += sdTpl.Footer;
                    return result;
                }
                else
                {

                    DataTable items = null;
                    if (!string.IsNullOrEmpty(sdTpl.ListSource.CommandText))
                    {
                        if (sdTpl.ListSource.CommandType == "StoredProcedure")
                        {
                            List<object> spParams = new List<object>();
                            foreach (Parameter prm in sdTpl.ListSource.Parameters)
                            {
                                if (prm.Source == "UrlData")
                                {
                                    if (urlParams[prm.Value] != null)
                                    {
                                        spParams.Add(urlParams[prm.Value]);
                                    }
                                    else if (prm.Name.ToLower() == "userid" && urlParams["userid"] == null)
                                    {
                                        // Here the fallback to the visitor applies to a parameter
                                        // whose Name is userid. The DV method tests Value instead.
                                        if (sdTpl.UseCurrentLoggedUser)
                                        {
                                            UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                            if (currentUserInfo != null)
                                            {
                                                spParams.Add(currentUserInfo.UserID);
                                            }
                                        }
                                        else
                                        {
                                            spParams.Add(null);
                                        }
                                    }
                                    else
                                    {
                                        spParams.Add(null);
                                    }
                                }
                                else if (prm.Source == "PortalData")
                                {
                                    spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                                }
                                else if (prm.Source == "ProfileData")
                                {
                                    UserInfo currentUser = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                    if (currentUser != null)
                                    {
                                        Guid g;
                                        if (Guid.TryParse(currentUser.Profile.GetPropertyValue(prm.Value), out g))
                                            spParams.Add(g);
                                        else
                                            spParams.Add(currentUser.Profile.GetPropertyValue(prm.Value));
                                    }
                                }
                            }
                            items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(sdTpl.ListSource.CommandText, spParams.ToArray()));

                        }
                        else if (sdTpl.ListSource.CommandType == "Text")
                        {
                            string commText = sdTpl.ListSource.CommandText.ToLower();
                            foreach (Parameter param in sdTpl.ListSource.Parameters)
                            {
                                if (param.Source == "UrlData")
                                {
                                    // The Text path reads the query value by the parameter's Name,
                                    // while the stored procedure path above reads it by Value.
                                    if (urlParams[param.Name] != null)
                                    {
                                        commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Name]));
                                    }
                                    else
                                    {
                                        commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                                    }
                                }
                                else if (param.Source == "PortalData")
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                                }
                            }

                            items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                        }
                    }

                    string result = string.Empty;

                    // A null result without hideIfEmpty produces only the raw footer, because the
                    // header is rendered inside the non-null branch.
                    if (items == null && hideIfEmpty)
                        return sdTpl.NoData;

                    UserInfo uInfo = null;

                    if (items != null)
                    {
                        if (items.Rows.Count == 0 && hideIfEmpty)
                            return sdTpl.NoData;

                        // The rendered user comes from the userid query value when present,
                        // otherwise from the visitor if UseCurrentLoggedUser is set. It stays null
                        // otherwise, and replaceExpressionsTokensEx then returns empty text for
                        // header and items.
                        if (urlParams["userid"] != null)
                        {
                            int userId = -1;
                            int.TryParse(urlParams["userid"], out userId);
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        }
                        else if (sdTpl.UseCurrentLoggedUser)
                        {
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                        }

                        // The header is rendered against the first row, so it can show column
                        // values such as a title. Zero rows with hideIfEmpty false make Rows[0]
                        // throw, which the catch reports with the template name.
                        result = replaceExpressionsTokensEx(sdTpl.Header, uInfo, items.Rows[0]);

                        foreach (DataRow item in items.Rows)
                        {
                            result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                            // Meta tags are updated per row; the last row's values remain on the
                            // page.
                            parseMetaTokens(pageInput, uInfo, sdTpl.MetaTitle, sdTpl.MetaDescription, sdTpl.MetaKeywords, item);
                        }
                    }

                    result += sdTpl.Footer;

                    return result;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("[" + pTemplateName + "]: " + exc.Message);
            }
        }

        /// <summary>
        /// Parse a SV Template (SDR detail)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="urlParams">Url params</param>
        /// <returns>Parsed result</returns>
        public static string ParseSVTemplateEx(string pTemplateName, System.Collections.Specialized.NameValueCollection urlParams,
            PortalSettings prSettings, bool hideIfEmpty)
        {
            // The gallery repository is used only by the DNN user-data branch below, to fill
            // GalleryId for each row.
            UDMGalleryRepository gRepo = new UDMGalleryRepository();
            // No portal settings check here. The user and list paths read prSettings.PortalId, so
            // callers must pass settings whenever those paths run.
            if (string.IsNullOrEmpty(pTemplateName) || urlParams == null)
                return string.Empty;

            var sdTpl = SiteDetailTemplate.LoadTemplate(pTemplateName);

            if (sdTpl.ShowProfileUser)
            {
                string result = string.Empty;

                if (sdTpl.UseCurrentLoggedUser)
                {
                    UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    if (currentUserInfo != null)
                    {
                        result = ParseTemplate(sdTpl.Header, currentUserInfo);
                        // Only this call passes urlParams on to the renderer. The other user paths
                        // render without them.
                        result += ParseTemplate(sdTpl.Item + sdTpl.Separator, currentUserInfo, null, "", urlParams);
                    }
                }
                else
                {
                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        UserInfo uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        if (uInfo != null)
                        {
                            result = ParseTemplate(sdTpl.Header, uInfo);
                            result += ParseTemplate(sdTpl.Item + sdTpl.Separator, uInfo);
                        }
                    }
                    else
                    {
                        if (sdTpl.UseCurrentLoggedUser)
                        {
                            UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                            if (currentUserInfo != null)
                            {
                                result += ParseTemplate(sdTpl.Item + sdTpl.Separator, currentUserInfo);
                            }
                        }
                        else
                            return string.Empty;
                    }
                }

                result += sdTpl.Footer;
                return result;
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(sdTpl.ListSource.CommandText))
                {
                    if (sdTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in sdTpl.ListSource.Parameters)
                        {
                            if (prm.Source == "UrlData")
                            {
                                // UrlData parameters read the query key named by Value, with the
                                // same userid fallback on Name as in ParseSVTemplate.
                                if (urlParams[prm.Value] != null)
                                {
                                    spParams.Add(urlParams[prm.Value]);
                                }
                                else if (prm.Name.ToLower() == "userid" && urlParams["userid"] == null)
                                {
                                    if (sdTpl.UseCurrentLoggedUser)
                                    {
                                        UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                        if (currentUserInfo != null)
                                        {
                                            spParams.Add(currentUserInfo.UserID);
                                        }
                                    }
                                    else
                                    {
                                        spParams.Add(null);
                                    }
                                }
                                else
                                {
                                    spParams.Add(null);
                                }
                            }
                            else if (prm.Source == "PortalData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(sdTpl.ListSource.CommandText, spParams.ToArray()));

                    }
                    else if (sdTpl.ListSource.CommandType == "Text")
                    {
                        string commText = sdTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in sdTpl.ListSource.Parameters)
                        {
                            if (param.Source == "UrlData")
                            {
                                if (urlParams[param.Value] != null)
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Value]));
                                }
                                else
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                                }
                            }
                            else if (param.Source == "PortalData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                            }
                        }

                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                string result = string.Empty;

                if (items == null && hideIfEmpty)
                {
                    // Before NoData is returned, a currentModuleId query value replaces every
                    // [SP_ModuleId] in it. This changes NoData on the loaded template object
                    // itself.
                    if (urlParams.AllKeys.Contains("currentModuleId"))
                    {
                        string currentModuleId = urlParams.GetValues("currentModuleId").FirstOrDefault().ToString();
                        sdTpl.NoData = sdTpl.NoData.Replace("[SP_ModuleId]", currentModuleId);
                    }
                    return sdTpl.NoData;
                }

                UserInfo uInfo = null;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return sdTpl.NoData;

                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                    }
                    else if (sdTpl.UseCurrentLoggedUser)
                    {
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    }

                    // The header goes through ParseTemplate with no row, unlike ParseSVTemplate,
                    // which renders it against the first row.
                    result = ParseTemplate(sdTpl.Header, uInfo);
                    GlobalOptionsRepository goRepo = new GlobalOptionsRepository();
                    // The user-data branch runs when a moduleId query key is present and the
                    // UserData option stored for the module in currentModuleId is dnn. Both keys
                    // are read, so the query must carry currentModuleId as well.
                    if (urlParams.AllKeys.Contains("moduleId") && goRepo.GetOption(Convert.ToInt32(urlParams.GetValues("currentModuleId").FirstOrDefault()), Consts._c_Sett_UserData).Value == "dnn")
                    {
                        // Get all the properties.

                        int moduleId = Convert.ToInt32(urlParams.GetValues("moduleId").FirstOrDefault());

                        // Profile property definitions of the portal. They are used both to add
                        // one column per property and to copy each user's values into the rows.
                        var properties = ProfileController.GetPropertyDefinitionsByPortal(prSettings.PortalId, true, false);

                        // Extra string columns for user data, added to the result table.
                        // DataColumnCollection.Add throws DuplicateNameException if the query
                        // already returned a column with any of these names.
                        items.Columns.Add("UserName", typeof(string));
                        items.Columns.Add("AffiliateID", typeof(string));
                        items.Columns.Add("CreatedByUserID", typeof(string));
                        items.Columns.Add("CreatedOnDate", typeof(string));
                        items.Columns.Add("Email", typeof(string));
                        items.Columns.Add("DisplayName", typeof(string));
                        items.Columns.Add("IsAuthorized", typeof(string));
                        items.Columns.Add("IsDeleted", typeof(string));
                        items.Columns.Add("LastActiveDate", typeof(string));
                        items.Columns.Add("LastIPAddress", typeof(string));
                        items.Columns.Add("LastModifiedOnDate", typeof(string));
                        items.Columns.Add("LastLockOutDate", typeof(string));
                        items.Columns.Add("LastLoginDate", typeof(string));
                        items.Columns.Add("LastPasswordChange", typeof(string));
                        items.Columns.Add("FirstName", typeof(string));
                        items.Columns.Add("LastName", typeof(string));
                        items.Columns.Add("PortalId", typeof(string));
                        items.Columns.Add("GalleryId", typeof(string));
                        items.Columns.Add("ModuleId", typeof(string));

                        foreach (ProfilePropertyDefinition profile in properties)
                        {
                            // A profile property gets a column only when none of that name exists
                            // yet. A query column with the same name is kept and filled from the
                            // profile only where its cell is null.
                            if (!items.Columns.Contains(profile.PropertyName))
                            {
                                items.Columns.Add(profile.PropertyName, typeof(string));
                            }

                        }

                        foreach (DataRow item in items.Rows)
                        {
                            // Each row must carry a UserId column. Its user is loaded with the
                            // profile and copied into the added columns, and the row is rendered
                            // only inside this block, after its columns are filled.
                            if (item["UserId"] != null)
                            {
                                var usrInfo = UserController.GetUserById(prSettings.PortalId, Convert.ToInt32(item["UserId"].ToString()));
                                ProfileController.GetUserProfile(ref usrInfo);
                                item["UserName"] = usrInfo.Username;
                                item["AffiliateId"] = usrInfo.AffiliateID;
                                item["CreatedByUserID"] = usrInfo.CreatedByUserID;
                                item["CreatedOnDate"] = usrInfo.CreatedOnDate.ToShortDateString();
                                item["Email"] = usrInfo.Email;
                                item["DisplayName"] = usrInfo.DisplayName;
                                // Booleans are stored as the text True or False, and dates through
                                // ToShortDateString in the server culture, since all added columns
                                // are strings.
                                item["IsAuthorized"] = usrInfo.Membership.Approved;
                                item["IsDeleted"] = usrInfo.Membership.IsDeleted;
                                item["LastActiveDate"] = usrInfo.Membership.LastActivityDate.ToShortDateString();
                                item["LastIPAddress"] = usrInfo.LastIPAddress;
                                item["LastModifiedOnDate"] = usrInfo.LastModifiedOnDate.ToShortDateString();
                                item["LastLockOutDate"] = usrInfo.Membership.LastLockoutDate.ToShortDateString();
                                item["LastLoginDate"] = usrInfo.Membership.LastLoginDate.ToShortDateString();
                                item["LastPasswordChange"] = usrInfo.Membership.LastPasswordChangeDate.ToShortDateString();
                                item["FirstName"] = usrInfo.FirstName;
                                item["LastName"] = usrInfo.LastName;
                                // Photo and Country have no fixed column above. They must come
                                // from profile properties with those names or from the query,
                                // because assigning to a missing column throws ArgumentException.
                                item["Photo"] = usrInfo.Profile.PhotoURL;
                                item["PortalId"] = prSettings.PortalId;
                                item["ModuleId"] = moduleId;
                                item["Country"] = usrInfo.Profile.Country;

                                var gallery = gRepo.GetGalleryByPeopleId(usrInfo.UserID, true).FirstOrDefault();
                                // First gallery GetGalleryByPeopleId returns for the user, or 0
                                // when there is none.
                                item["GalleryId"] = gallery != null ? gallery.EntityId : 0;

                                foreach (ProfilePropertyDefinition profile in properties)
                                {
                                    ProfilePropertyDefinition property = usrInfo.Profile.GetProperty(profile.PropertyName);

                                    // Profile values only fill cells that are still null, so a
                                    // value from the query wins. A missing or blank profile value
                                    // turns a null cell into an empty string.
                                    if (property != null && !string.IsNullOrWhiteSpace(property.PropertyValue) && item.IsNull(profile.PropertyName))
                                    {
                                        item[profile.PropertyName] = property.PropertyValue;
                                    }
                                    else if (item.IsNull(profile.PropertyName))
                                    {
                                        item[profile.PropertyName] = "";
                                    }
                                }
                                // Rendered with the uInfo chosen above, not with the row's own
                                // user. The row's added columns carry that user's data for column
                                // tokens.
                                result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                            }
                        }
                    }
                    else
                    {
                        // Without the DNN user-data option, rows render as the query returned
                        // them.
                        foreach (DataRow item in items.Rows)
                        {
                            result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                        }
                    }
                }

                result += sdTpl.Footer;

                return result;
            }
        }

        /// <summary>
        /// Parse a SV Template 
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="urlParams">Url params</param>
        /// <returns>Parsed result</returns>
        public static string ParseSVTemplateWithTotalRows(string pTemplateName, System.Collections.Specialized.NameValueCollection urlParams,
            PortalSettings prSettings, bool hideIfEmpty, string columnNameTotalRows, out int TotalRows)
        {
            // TotalRows stays 0 unless rows are rendered and columnNameTotalRows names a column of
            // the result.
            TotalRows = 0;
            if (string.IsNullOrEmpty(pTemplateName) || urlParams == null)
                return string.Empty;

            var sdTpl = SiteDetailTemplate.LoadTemplate(pTemplateName);

            if (sdTpl.ShowProfileUser)
            {
                string result = string.Empty;

                if (sdTpl.UseCurrentLoggedUser)
                {
                    UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    if (currentUserInfo != null)
                    {
                        result = ParseTemplate(sdTpl.Header, currentUserInfo);
                        result += ParseTemplate(sdTpl.Item + sdTpl.Separator, currentUserInfo);
                    }
                }
                else
                {
                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        UserInfo uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        if (uInfo != null)
                        {
                            result = ParseTemplate(sdTpl.Header, uInfo);
                            result += ParseTemplate(sdTpl.Item + sdTpl.Separator, uInfo);
                        }
                    }
                    else
                    {
                        if (sdTpl.UseCurrentLoggedUser)
                        {
                            UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                            if (currentUserInfo != null)
                            {
                                result += ParseTemplate(sdTpl.Item + sdTpl.Separator, currentUserInfo);
                            }
                        }
                        else
                            return string.Empty;
                    }
                }

                result += sdTpl.Footer;
                return result;
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(sdTpl.ListSource.CommandText))
                {
                    if (sdTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in sdTpl.ListSource.Parameters)
                        {
                            if (prm.Source == "UrlData")
                            {
                                if (urlParams[prm.Value] != null)
                                {
                                    spParams.Add(urlParams[prm.Value]);
                                }
                                else if (prm.Name.ToLower() == "userid" && urlParams["userid"] == null)
                                {
                                    if (sdTpl.UseCurrentLoggedUser)
                                    {
                                        UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                        if (currentUserInfo != null)
                                        {
                                            spParams.Add(currentUserInfo.UserID);
                                        }
                                    }
                                    else
                                    {
                                        spParams.Add(null);
                                    }
                                }
                                else
                                {
                                    spParams.Add(null);
                                }
                            }
                            else if (prm.Source == "PortalData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(sdTpl.ListSource.CommandText, spParams.ToArray()));

                    }
                    else if (sdTpl.ListSource.CommandType == "Text")
                    {
                        string commText = sdTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in sdTpl.ListSource.Parameters)
                        {
                            if (param.Source == "UrlData")
                            {
                                if (urlParams[param.Value] != null)
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Value]));
                                }
                                else
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                                }
                            }
                            else if (param.Source == "PortalData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                            }
                        }

                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                string result = string.Empty;

                // A null result without hideIfEmpty produces only the raw footer.
                if (items == null && hideIfEmpty)
                    return sdTpl.NoData;

                UserInfo uInfo = null;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return sdTpl.NoData;

                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        // TryParse leaves 0 for text that is not a number. The fallback to the
                        // visitor therefore applies only when the query value is literally -1.
                        if (userId != -1)
                        {
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        }
                        else
                        {
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                        }
                    }
                    else if (sdTpl.UseCurrentLoggedUser)
                    {
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    }

                    result = ParseTemplate(sdTpl.Header, uInfo);

                    foreach (DataRow item in items.Rows)
                    {
                        if (!(string.IsNullOrEmpty(columnNameTotalRows)))
                        {
                            if (items.Columns.Contains(columnNameTotalRows))
                            {
                                // Overwritten for every row, so the last row's value is returned.
                                // Convert.ToInt32 of a DBNull cell throws InvalidCastException.
                                TotalRows = Convert.ToInt32(item[columnNameTotalRows]);
                            }
                        }
                        result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                    }
                }

                result += sdTpl.Footer;

                return result;
            }
        }

        /// <summary>
        /// Parse a SV Template for output emailing
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="uInfo">User infor</param>
        /// <returns>Parsed result</returns>
        public static string ParseSVTemplateForEmail(string pTemplateName, UserInfo uInfo, bool hideIfEmpty, out string emailSubject)
        {
            // Cleared first so the out value is set even on the early return below.
            emailSubject = string.Empty;

            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null)
                return string.Empty;

            var sdTpl = SiteDetailTemplate.LoadTemplate(pTemplateName);

            // The subject is parsed from EmailSubject against the user before the body, whatever
            // path the body takes.
            emailSubject = ParseTemplate(sdTpl.EmailSubject, uInfo);

            if (sdTpl.ShowProfileUser)
            {
                return ParseTemplate(sdTpl.Header, uInfo) + ParseTemplate(sdTpl.Item + sdTpl.Separator, uInfo) + ParseTemplate(sdTpl.Footer, uInfo);
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(sdTpl.ListSource.CommandText))
                {
                    if (sdTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in sdTpl.ListSource.Parameters)
                        {
                            if (prm.Source == "UrlData")
                            {
                                // Only UrlData parameters are used, each read from the user
                                // through Utils.GetObjPropertyValue by Name. PortalData and other
                                // sources add nothing.
                                spParams.Add(Utils.GetObjPropertyValue(uInfo, prm.Name));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(sdTpl.ListSource.CommandText, spParams.ToArray()));

                    }
                    else if (sdTpl.ListSource.CommandType == "Text")
                    {
                        string commText = sdTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in sdTpl.ListSource.Parameters)
                        {
                            if (param.Source == "UrlData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(uInfo, param.Name)));
                            }
                        }

                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                // The header is rendered before the emptiness checks, and both early returns
                // discard it in favour of NoData.
                string result = ParseTemplate(sdTpl.Header, uInfo);

                if (items == null && hideIfEmpty)
                    return sdTpl.NoData;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return sdTpl.NoData;


                    foreach (DataRow item in items.Rows)
                    {
                        result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                    }
                }

                result += ParseTemplate(sdTpl.Footer, uInfo);

                return result;
            }
        }

        /// <summary>
        /// Parse a SV Template for output emailing
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="uInfo">User infor</param>
        /// <returns>Parsed result</returns>
        public static string ParseSVTemplateForEmailUrlParams(string pTemplateName, UserInfo uInfo, bool hideIfEmpty, out string emailSubject, System.Collections.Specialized.NameValueCollection urlParams)
        {
            emailSubject = string.Empty;

            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null)
                return string.Empty;

            var sdTpl = SiteDetailTemplate.LoadTemplate(pTemplateName);

            // The subject is parsed against the given user, like the body's header and footer.
            emailSubject = ParseTemplate(sdTpl.EmailSubject, uInfo);

            if (sdTpl.ShowProfileUser)
            {
                return ParseTemplate(sdTpl.Header, uInfo) + ParseTemplate(sdTpl.Item + sdTpl.Separator, uInfo) + ParseTemplate(sdTpl.Footer, uInfo);
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(sdTpl.ListSource.CommandText))
                {
                    if (sdTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in sdTpl.ListSource.Parameters)
                        {
                            // Parameters are matched by Name in urlParams whatever their Source.
                            // urlParams is indexed without a null test, so the list path needs a
                            // collection.
                            if (urlParams[prm.Name] != null)
                            {
                                spParams.Add(urlParams[prm.Name]);
                            }
                            else if (prm.Name.ToLower() == "userid" && urlParams["userid"] == null)
                            {
                                if (sdTpl.UseCurrentLoggedUser)
                                {
                                    UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                    if (currentUserInfo != null)
                                    {
                                        spParams.Add(currentUserInfo.UserID);
                                    }
                                }
                                else
                                {
                                    spParams.Add(null);
                                }
                            }
                            else
                            {
                                spParams.Add(null);
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(sdTpl.ListSource.CommandText, spParams.ToArray()));

                    }
                    else if (sdTpl.ListSource.CommandType == "Text")
                    {
                        string commText = sdTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in sdTpl.ListSource.Parameters)
                        {
                            // Text commands use the same Name-based lookup, and a missing key
                            // becomes the empty literal ''.
                            if (urlParams[param.Name] != null)
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Name]));
                            }
                            else
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                            }
                        }

                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                string result = ParseTemplate(sdTpl.Header, uInfo);

                if (items == null && hideIfEmpty)
                    return sdTpl.NoData;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return sdTpl.NoData;


                    foreach (DataRow item in items.Rows)
                    {
                        result += replaceExpressionsTokensEx(sdTpl.Item + sdTpl.Separator, uInfo, item);
                    }
                }

                result += ParseTemplate(sdTpl.Footer, uInfo);

                return result;
            }
        }
        #endregion

        #region Common helpers
        /// <summary>
        /// Quotes a value as a SQL string literal
        /// </summary>
        /// <param name="value">Value to quote</param>
        /// <returns>Quoted literal with embedded quotes escaped</returns>
        private static string toSqlLiteral(object value)
        {
            // Wraps the value in single quotes after doubling any embedded ones, so O'Neil becomes
            // 'O''Neil'. Null gives '' because Convert.ToString returns an empty string for it.
            // Other objects use their ToString form.
            return string.Format("'{0}'", Convert.ToString(value).Replace("'", "''"));
        }

        /// <summary>
        /// Checks if user has reviews
        /// </summary>
        /// <param name="pUserId">User Id</param>
        /// <returns>True if user has reviews</returns>
        private static bool userHasReviews(int pUserId)
        {
            int result = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // ExecuteSingleOrDefault gives the first value, or 0 when no row comes back, so no
                // result counts as false.
                result = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "ZB_UserProfile_CheckTestimonials", pUserId);
            }

            return result != 0;
        }

        /// <summary>
        /// Checks if user is owner
        /// </summary>
        /// <param name="pUserId">User Id</param>
        /// <returns>True if user owns a published firm</returns>
        private static bool userIsFirmOwner(int pUserId)
        {
            int result = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // Same shape as userHasReviews: any non-zero single value from
                // ZB_UserProfile_IsFirmOwner means true.
                result = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "ZB_UserProfile_IsFirmOwner", pUserId);
            }

            return result != 0;
        }

        /// <summary>
        /// Checks if user is firm member
        /// </summary>
        /// <param name="pUserId">User Id</param>
        /// <returns>True if user is member</returns>
        private static bool userIsFirmMember(int pUserId)
        {
            int result = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // Same shape with ZB_UserProfile_IsFirmMember; zero or no row means false.
                result = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "ZB_UserProfile_IsFirmMember", pUserId);
            }

            return result != 0;
        }

        /// <summary>
        /// Checks if user is firm manager
        /// </summary>
        /// <param name="pUserId">User Id</param>
        /// <returns>True if user is firm manager</returns>
        private static bool userIsFirmManager(int pUserId)
        {
            int result = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // Same shape with ZB_UserProfile_IsFirmManager; zero or no row means false.
                result = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "ZB_UserProfile_IsFirmManager", pUserId);
            }

            return result != 0;
        }

        /// <summary>
        /// Get the specified folder
        /// </summary>
        /// <param name="path">Specified folder path</param>
        /// <returns>An instance of folder</returns>
        private static IFolderInfo GetFolder(string path)
        {
            // Returns the folder at the relative path in the current portal, creating it when
            // FolderExists reports none. Each call reads the portal settings again.
            if (DotNetNuke.ComponentModel.ComponentBase<IFolderManager, FolderManager>.Instance.FolderExists(Globals.GetPortalSettings().PortalId, path))
                return DotNetNuke.ComponentModel.ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(Globals.GetPortalSettings().PortalId, path);
            else
                return DotNetNuke.ComponentModel.ComponentBase<IFolderManager, FolderManager>.Instance.AddFolder(Globals.GetPortalSettings().PortalId, path);
        }

        /// <summary>
        /// Checks if user firm is published
        /// </summary>
        /// <param name="userFirmId">User firm ID</param>
        /// <returns>True if firm is published</returns>
        private static bool userFirmIsPublished(int userFirmId)
        {
            int result = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // Takes a firm id, not a user id, unlike the helpers above. Any non-zero result
                // means the firm is published.
                result = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "ZB_UserProfile_IsFirmPublished", userFirmId);
            }

            return result != 0;
        }

        private static string replaceSPPrefix(string inStr)
        {
            string outStr = inStr;

            // The prefix match ignores case, so sp_Title and SP_Title both become Title. Only one
            // prefix is removed, and names shorter than three characters pass through unchanged.
            if (outStr.ToLower().StartsWith("SP_".ToLower()))
            {
                outStr = outStr.Substring(3, outStr.Length - 3);
            }
            return outStr;
        }

        private static bool isValidUSPhone(string Phone)
        {
            string inputPhone = Phone;
            try
            {
                if (string.IsNullOrEmpty(inputPhone))
                {
                    return false;
                }
                // Accepts ten digits in 3-3-4 groups, with optional parentheses around the first
                // group and an optional -, ., ● or space between groups. Null or empty input is
                // false.
                System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex("^\\(?([0-9]{3})\\)?[-.● ]?([0-9]{3})[-.● ]?([0-9]{4})$"); return regex.IsMatch(inputPhone);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static string phoneNumberFormatUS(string pTelephone)
        {
            // Empty input returns an empty string without running the pattern.
            if (string.IsNullOrEmpty(pTelephone))
            {
                return "";
            }
            string Phone = pTelephone;
            // Keeps digits only. Exactly ten digits become (555) 123-4567; eleven, as in
            // 15551234567, do not match and come back unchanged as digits.
            Phone = string.Join("", Phone.Where(char.IsDigit));

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\(?(\d{3})\)?[- .]?(\d{3})[- .]?(\d{4})$");
            Phone = regex.Replace(Phone, "($1) $2-$3");
            return Phone;
        }

        /// <summary>
        /// Returns the member type description for pUserId
        /// </summary>
        private static string getMemberTypeDescription(int pUserId)
        {
            string result = string.Empty;
            // Reads MemberDescription from the first row ZB_UserProfile_GetMemberType_Description
            // returns for the user, or returns empty when there is no row.
            DataTable data = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure("ZB_UserProfile_GetMemberType_Description", pUserId));
            if (data.Rows.Count > 0)
            {
                result = data.Rows[0]["MemberDescription"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns the list type for pUserId
        /// </summary>
        private static string getMemberTypeListType(int pUserId)
        {
            string result = string.Empty;
            // Reads ListType from the first row ZB_UserProfile_GetMemberType_ListType returns, or
            // returns empty when there is no row.
            DataTable data = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure("ZB_UserProfile_GetMemberType_ListType", pUserId));
            if (data.Rows.Count > 0)
            {
                result = data.Rows[0]["ListType"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Parse the template text for meta tokens
        /// </summary>
        /// <param name="pageInput"></param>
        /// <param name="pUInfo"></param>
        /// <param name="metaTitle"></param>
        /// <param name="metaDesc"></param>
        /// <param name="metaKeywords"></param>
        private static void parseMetaTokens(Page pageInput, UserInfo pUInfo, string metaTitle, string metaDesc, string metaKeywords, DataRow row)
        {
            // Does nothing without a page or a user. For each non-empty meta template, the text is
            // first rendered against the user alone. Only if that gives nothing and a row is
            // supplied is it rendered again with the row, and the result passes through
            // Utils.StripTagsRegex before it is stored.
            if (pageInput != null && pUInfo != null)
            {
                #region Page metas
                if (!string.IsNullOrEmpty(metaTitle))
                {
                    // ParseTemplate has no row, so a title made only of column tokens renders
                    // empty here and triggers the row pass. A title such as "Title: [SP_Name]"
                    // keeps "Title: " and never reads the row.
                    string tVal = Utils.StripTagsRegex(ParseTemplate(metaTitle, pUInfo));
                    if (string.IsNullOrEmpty(tVal) && row != null)
                    {
                        tVal = Utils.StripTagsRegex(replaceExpressionsTokensEx(metaTitle, pUInfo, row));
                    }
                    // The title is also written to the page's Title through a cast to CDefault.
                    // pageInput must be a CDefault, or the cast throws InvalidCastException.
                    setPageMeta("title", tVal);
                    ((CDefault)pageInput).Title = tVal;
                }
                if (!string.IsNullOrEmpty(metaDesc))
                {
                    string tVal = Utils.StripTagsRegex(ParseTemplate(metaDesc, pUInfo));
                    if (string.IsNullOrEmpty(tVal) && row != null)
                    {
                        tVal = Utils.StripTagsRegex(replaceExpressionsTokensEx(metaDesc, pUInfo, row));
                    }
                    setPageMeta("description", tVal);
                }
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    string tVal = Utils.StripTagsRegex(ParseTemplate(metaKeywords, pUInfo));
                    if (string.IsNullOrEmpty(tVal) && row != null)
                    {
                        tVal = Utils.StripTagsRegex(replaceExpressionsTokensEx(metaKeywords, pUInfo, row));
                    }
                    setPageMeta("keywords", tVal);
                }
                #endregion
            }
        }

        /// <summary>
        /// Add/update the DNN page meta tag
        /// </summary>
        /// <param name="metaName">Meta name</param>
        /// <param name="metaContent">Meta content</param>
        /// <param name="httpContext">http context</param>
        /// <returns></returns>
        public static void setPageMeta(string metaName, string metaContent, HttpContext httpContext = null)
        {
            if (string.IsNullOrWhiteSpace(metaName))
            {
                return;
            }
            // Null content throws, while an empty string is accepted and written.
            if (metaContent == null)
            {
                throw new Exception("Dynamic Meta tag content can not be null. Pl pass a valid meta tag content");
            }

            if (httpContext == null)
            {
                httpContext = HttpContext.Current;
            }

            // Works on the page serving the current request, taken from the handler, not on a page
            // the caller holds. A handler that is not a Page throws.
            var page = httpContext.Handler as Page;
            if (page != null)
            {
                // An existing meta element whose Name matches ignoring case is removed first, so
                // each name appears once. The new element sets both http-equiv and name to
                // metaName.
                var metaControl = page.Header.Controls.OfType<HtmlMeta>().Where(ctrls => ctrls.Name.Equals(metaName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                if (metaControl != null)
                {
                    // If the html meta tag exists remove and re-add if
                    page.Header.Controls.Remove(metaControl);
                }
                metaControl = new HtmlMeta();
                metaControl.HttpEquiv = metaName;
                metaControl.Name = metaName;
                metaControl.Content = metaContent;
                page.Header.Controls.Add(metaControl);
            }
            else
            {
                throw new Exception("Web page handler context could not be obtained");
            }
        }

        /// <summary>
        /// Parse a form Template (FVTemplateModel)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="urlParams">Url params</param>
        /// <returns>Parsed result</returns>
        public static string ParseFVTemplate(string pTemplateName, System.Collections.Specialized.NameValueCollection urlParams,
            PortalSettings prSettings, Page pageInput, bool hideIfEmpty)
        {
            try
            {
                if (string.IsNullOrEmpty(pTemplateName) || urlParams == null || prSettings == null)
                    return string.Empty;

                // Form templates follow the URL-based ParseSVTemplate flow. The one difference is
                // in how the header is rendered, below.
                var fTpl = FormTemplate.LoadTemplate(pTemplateName);
                if (pageInput != null && !string.IsNullOrEmpty(fTpl.HeadScript))
                {
                    ParseTemplateHeadScripts(fTpl.HeadScript, pageInput);
                }

                if (fTpl.ShowProfileUser)
                {
                    string result = string.Empty;

                    if (fTpl.UseCurrentLoggedUser)
                    {
                        UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                        if (currentUserInfo != null)
                        {
                            result = ParseTemplate(fTpl.Header, currentUserInfo);
                            result += ParseTemplate(fTpl.Item + fTpl.Separator, currentUserInfo);
                            parseMetaTokens(pageInput, currentUserInfo, fTpl.MetaTitle, fTpl.MetaDescription, fTpl.MetaKeywords, null);
                        }
                    }
                    else
                    {
                        if (urlParams["userid"] != null)
                        {
                            int userId = -1;
                            int.TryParse(urlParams["userid"], out userId);
                            UserInfo uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                            if (uInfo != null)
                            {
                                result = ParseTemplate(fTpl.Header, uInfo);
                                result += ParseTemplate(fTpl.Item + fTpl.Separator, uInfo);
                                parseMetaTokens(pageInput, uInfo, fTpl.MetaTitle, fTpl.MetaDescription, fTpl.MetaKeywords, null);
                            }
                        }
                        else
                        {
                            if (fTpl.UseCurrentLoggedUser)
                            {
                                UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                if (currentUserInfo != null)
                                {
                                    result += ParseTemplate(fTpl.Item + fTpl.Separator, currentUserInfo);
                                    parseMetaTokens(pageInput, currentUserInfo, fTpl.MetaTitle, fTpl.MetaDescription, fTpl.MetaKeywords, null);
                                }
                            }
                            else
                                return string.Empty;
                        }
                    }

                    result += fTpl.Footer;
                    return result;
                }
                else
                {

                    DataTable items = null;
                    if (!string.IsNullOrEmpty(fTpl.ListSource.CommandText))
                    {
                        if (fTpl.ListSource.CommandType == "StoredProcedure")
                        {
                            List<object> spParams = new List<object>();
                            foreach (Parameter prm in fTpl.ListSource.Parameters)
                            {
                                if (prm.Source == "UrlData")
                                {
                                    // UrlData parameters read the query key named by Value. The
                                    // userid fallback is triggered by Name, as in ParseSVTemplate.
                                    if (urlParams[prm.Value] != null)
                                    {
                                        spParams.Add(urlParams[prm.Value]);
                                    }
                                    else if (prm.Name.ToLower() == "userid" && urlParams["userid"] == null)
                                    {
                                        if (fTpl.UseCurrentLoggedUser)
                                        {
                                            UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                            if (currentUserInfo != null)
                                            {
                                                spParams.Add(currentUserInfo.UserID);
                                            }
                                        }
                                        else
                                        {
                                            spParams.Add(null);
                                        }
                                    }
                                    else
                                    {
                                        spParams.Add(null);
                                    }
                                }
                                else if (prm.Source == "PortalData")
                                {
                                    spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                                }
                            }
                            items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(fTpl.ListSource.CommandText, spParams.ToArray()));

                        }
                        else if (fTpl.ListSource.CommandType == "Text")
                        {
                            string commText = fTpl.ListSource.CommandText.ToLower();
                            foreach (Parameter param in fTpl.ListSource.Parameters)
                            {
                                if (param.Source == "UrlData")
                                {
                                    // Text commands read query values by the parameter's Name and
                                    // substitute '' for a missing key.
                                    if (urlParams[param.Name] != null)
                                    {
                                        commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Name]));
                                    }
                                    else
                                    {
                                        commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                                    }
                                }
                                else if (param.Source == "PortalData")
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                                }
                            }

                            items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                        }
                    }

                    string result = string.Empty;

                    // A null result without hideIfEmpty produces only the raw footer.
                    if (items == null && hideIfEmpty)
                        return fTpl.NoData;

                    UserInfo uInfo = null;

                    if (items != null)
                    {
                        if (items.Rows.Count == 0 && hideIfEmpty)
                            return fTpl.NoData;

                        if (urlParams["userid"] != null)
                        {
                            int userId = -1;
                            int.TryParse(urlParams["userid"], out userId);
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        }
                        else if (fTpl.UseCurrentLoggedUser)
                        {
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                        }

                        // The header gets the number of rows as numberOfItems, so
                        // [EXPRESSION:NUMBER_OF_ITEMS:>:0] hides header parts for an empty list.
                        // Items are rendered with the default count 0.
                        result = ParseTemplate(fTpl.Header, uInfo, null, "", null, items.Rows.Count);

                        foreach (DataRow item in items.Rows)
                        {
                            result += replaceExpressionsTokensEx(fTpl.Item + fTpl.Separator, uInfo, item);
                            parseMetaTokens(pageInput, uInfo, fTpl.MetaTitle, fTpl.MetaDescription, fTpl.MetaKeywords, item);
                        }
                    }

                    result += fTpl.Footer;

                    return result;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("[" + pTemplateName + "]: " + exc.Message);
            }
        }

        /// <summary>
        /// Form template rendered for a given user. ShowProfileUser renders it once for that user.
        /// Otherwise the list source runs with UrlData values from the user and PortalData values
        /// from the portal settings, the header sees the row count, and each row renders the item
        /// and separator.
        /// </summary>
        public static string ParseFVTemplate(string pTemplateName, UserInfo uInfo, PortalSettings prSettings, bool hideIfEmpty)
        {
            if (string.IsNullOrEmpty(pTemplateName) || uInfo == null || prSettings == null)
                return string.Empty;

            var fTpl = FormTemplate.LoadTemplate(pTemplateName);
            if (fTpl.ShowProfileUser)
                return
                    ParseTemplate(fTpl.Header, uInfo) + ParseTemplate(fTpl.Item + fTpl.Separator, uInfo) + ParseTemplate(fTpl.Footer, uInfo);

            DataTable items = null;
            if (!string.IsNullOrEmpty(fTpl.ListSource.CommandText))
            {
                if (fTpl.ListSource.CommandType == "StoredProcedure")
                {
                    var spParams = new List<object>();
                    foreach (var prm in fTpl.ListSource.Parameters)
                    {
                        if (prm.Source == "UrlData")
                            spParams.Add(Utils.GetObjPropertyValue(uInfo, prm.Name));
                        else if (prm.Source == "PortalData")
                            spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                    }

                    items = Globals.ConvertDataReaderToDataTable(
                        DataProvider.Instance().ExecuteStoredProcedure(fTpl.ListSource.CommandText, spParams.ToArray())
                        );

                }
                else if (fTpl.ListSource.CommandType == "Text")
                {
                    var commText = fTpl.ListSource.CommandText.ToLower();
                    foreach (var param in fTpl.ListSource.Parameters)
                    {
                        if (param.Source == "UrlData")
                            commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(uInfo, param.Name)));
                        else if (param.Source == "PortalData")
                            commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                    }

                    items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                }
            }

            // The count is 0 when there is no result, so header expressions on NUMBER_OF_ITEMS
            // treat a missing source like an empty one.
            var result = ParseTemplate(fTpl.Header, uInfo, null, "", null, items != null ? items.Rows.Count : 0);

            if (items == null && hideIfEmpty)
                return fTpl.NoData;

            if (items != null)
            {
                // Zero rows with hideIfEmpty return NoData, as a null result does.
                if (items.Rows.Count == 0 && hideIfEmpty)
                    return fTpl.NoData;


                foreach (DataRow item in items.Rows)
                {
                    result += replaceExpressionsTokensEx(fTpl.Item + fTpl.Separator, uInfo, item);
                }
            }

            result += ParseTemplate(fTpl.Footer, uInfo);

            return result;
        }

        /// <summary>
        /// Parse a FV Template (products/items list)
        /// </summary>
        /// <param name="pTemplateName">Template name</param>
        /// <param name="urlParams">Url params</param>
        /// <returns>Parsed result</returns>
        public static string ParseFVTemplateEx(string pTemplateName, System.Collections.Specialized.NameValueCollection urlParams,
            PortalSettings prSettings, bool hideIfEmpty)
        {
            // Needs a name and URL parameters. Portal settings are read later for user lookups and
            // PortalData parameters.
            if (string.IsNullOrEmpty(pTemplateName) || urlParams == null)
                return string.Empty;

            var saTpl = FormTemplate.LoadTemplate(pTemplateName);
            if (saTpl.ShowProfileUser)
            {
                string result = string.Empty;

                if (saTpl.UseCurrentLoggedUser)
                {
                    UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    if (currentUserInfo != null)
                    {
                        result = ParseTemplate(saTpl.Header, currentUserInfo);
                        // Only this user path passes urlParams to the renderer.
                        result += ParseTemplate(saTpl.Item + saTpl.Separator, currentUserInfo, null, "", urlParams);
                    }
                }
                else
                {
                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        UserInfo uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        if (uInfo != null)
                        {
                            result = ParseTemplate(saTpl.Header, uInfo);
                            result += ParseTemplate(saTpl.Item + saTpl.Separator, uInfo);
                        }
                    }
                    else
                    {
                        if (saTpl.UseCurrentLoggedUser)
                        {
                            UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                            if (currentUserInfo != null)
                            {
                                result += ParseTemplate(saTpl.Item + saTpl.Separator, currentUserInfo);
                            }
                        }
                        else
                            return string.Empty;
                    }
                }

                result += saTpl.Footer;
                return result;
            }
            else
            {
                DataTable items = null;
                if (!string.IsNullOrEmpty(saTpl.ListSource.CommandText))
                {
                    if (saTpl.ListSource.CommandType == "StoredProcedure")
                    {
                        List<object> spParams = new List<object>();
                        foreach (Parameter prm in saTpl.ListSource.Parameters)
                        {
                            // When the template defines DefaultFilterIds, the parameter named
                            // filterids is forced to them with a trailing comma, so 3,7 becomes
                            // 3,7,. This replaces any value the URL carried and writes into the
                            // caller's collection, which therefore must be writable.
                            if (!string.IsNullOrEmpty(saTpl.DefaultFilterIds))
                            {
                                if (prm.Name.ToLower() == "filterids")
                                    urlParams[prm.Value] = saTpl.DefaultFilterIds.EndsWith(",") ? saTpl.DefaultFilterIds : saTpl.DefaultFilterIds + ",";
                            }
                            if (prm.Source == "UrlData")
                            {
                                if (urlParams[prm.Value] != null)
                                {
                                    spParams.Add(urlParams[prm.Value]);
                                }
                                else if (prm.Name.ToLower() == "userid" && urlParams["userid"] == null)
                                {
                                    if (saTpl.UseCurrentLoggedUser)
                                    {
                                        UserInfo currentUserInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                                        if (currentUserInfo != null)
                                        {
                                            spParams.Add(currentUserInfo.UserID);
                                        }
                                    }
                                    else
                                    {
                                        spParams.Add(null);
                                    }
                                }
                                else
                                {
                                    spParams.Add(null);
                                }
                            }
                            else if (prm.Source == "PortalData")
                            {
                                spParams.Add(Utils.GetObjPropertyValue(prSettings, prm.Name));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteStoredProcedure(saTpl.ListSource.CommandText, spParams.ToArray()));
                    }
                    else if (saTpl.ListSource.CommandType == "Text")
                    {
                        string commText = saTpl.ListSource.CommandText.ToLower();
                        foreach (Parameter param in saTpl.ListSource.Parameters)
                        {
                            if (!string.IsNullOrEmpty(saTpl.DefaultFilterIds))
                            {
                                // The same default is applied for Text commands, before the
                                // parameter is substituted.
                                if (param.Name.ToLower() == "filterids")
                                    urlParams[param.Value] = saTpl.DefaultFilterIds.EndsWith(",") ? saTpl.DefaultFilterIds : saTpl.DefaultFilterIds + ",";
                            }

                            if (param.Source == "UrlData")
                            {
                                if (urlParams[param.Value] != null)
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(urlParams[param.Value]));
                                }
                                else
                                {
                                    commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(""));
                                }
                            }
                            else if (param.Source == "PortalData")
                            {
                                commText = commText.Replace("@" + param.Name.ToLower(), toSqlLiteral(Utils.GetObjPropertyValue(prSettings, param.Name)));
                            }
                        }
                        items = Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ExecuteQuery(commText));
                    }
                }

                string result = string.Empty;

                // A null result without hideIfEmpty produces only the raw footer.
                if (items == null && hideIfEmpty)
                    return saTpl.NoData;

                UserInfo uInfo = null;

                if (items != null)
                {
                    if (items.Rows.Count == 0 && hideIfEmpty)
                        return saTpl.NoData;

                    if (urlParams["userid"] != null)
                    {
                        int userId = -1;
                        int.TryParse(urlParams["userid"], out userId);
                        // Only the query value -1 selects the visitor. Any other text parses to a
                        // user id, or to 0 when it is not a number.
                        if (userId != -1)
                        {
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetUser(prSettings.PortalId, userId);
                        }
                        else
                        {
                            uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                        }
                    }
                    else if (saTpl.UseCurrentLoggedUser)
                    {
                        uInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
                    }

                    // The header sees the row count for NUMBER_OF_ITEMS; the items do not.
                    result = ParseTemplate(saTpl.Header, uInfo, null, "", null, items.Rows.Count);

                    foreach (DataRow item in items.Rows)
                    {
                        result += replaceExpressionsTokensEx(saTpl.Item + saTpl.Separator, uInfo, item);
                    }
                }

                // The footer is appended without token replacement.
                result += saTpl.Footer;

                return result;
            }
        }
        #endregion
    }
}
