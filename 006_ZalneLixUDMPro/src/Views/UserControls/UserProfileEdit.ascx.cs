/*
 * Edits the profile of the user named by the edituserid and editportalid request values inside a
 * DNN profile editor. Page_Load registers client libraries and, when edituserid is present, calls
 * DataBind. DataBind filters the profile property definitions and binds them to _ctlProfile. The
 * update handler saves through ProfileController using that bound collection and then redirects to
 * the part of the current URL before "/edituserid". Every id is re-read from the request on each
 * access, and every user lookup goes back to the controller.
 */
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.UI.WebControls;
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class UserProfileEdit : UserModuleBase
    {
        /// <summary>
        /// One controller instance serves every user lookup this control makes during the request.
        /// </summary>
        private readonly UserController _usrCtrl = new UserController();

        /// <summary>
        /// Returns a fixed literal that does not depend on the module, portal or user.
        /// </summary>
        public string GetSettings
        {
            get
            {
                return "asdsasda";
            }
        }

        /// <summary>
        /// Runs on every request, postbacks included, so when edituserid is present DataBind has
        /// already set the editor's DataSource before the update click handler casts it back.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ServicesFramework.Instance.RequestAjaxScriptSupport();
            ServicesFramework.Instance.RequestAjaxAntiForgerySupport();
            JavaScript.RequestRegistration(CommonJs.DnnPlugins);
            JavaScript.RequestRegistration(CommonJs.Knockout);
            JavaScript.RequestRegistration(CommonJs.jQuery);
            JavaScript.RequestRegistration(CommonJs.jQueryUI);

            if (editUserID != -1)
            {
                DataBind();
            }
        }

        /// <summary>
        /// Returns the profile of the user found through edituserid and editportalid, or null when
        /// edituserid is absent or no user matches. When edituserid is given, editportalid must
        /// also be present and numeric, because int.Parse throws on null or non-numeric text.
        /// </summary>
        public UserProfile UserProfile
        {
            get {
                UserProfile userProfile = null;
                int id;
                int portalId;

                if (Request["edituserid"] != null)
                {
                    id = int.Parse(Request["edituserid"]);
                    portalId = int.Parse(Request["editportalid"]);
                    var userInfo = _usrCtrl.GetUser(portalId, id);

                    if (userInfo != null)
                    {
                        userProfile = userInfo.Profile;
                    }
                }
                return userProfile; 
            }
        }

        /// <summary>
        /// Skips deleted definitions and shows Image-type properties only to authenticated
        /// requests. For example, an anonymous visitor never gets a photo field, while a signed-in
        /// one sees every property that is not deleted.
        /// </summary>
        public override void DataBind()
        {
            if (editUserID != -1)
            {
                _ctlProfile.User = editUserInfo;
                var profileList = new ProfilePropertyDefinitionCollection();
                var listController = new ListController();
                var img = listController.GetListEntryInfo("DataType", "Image");

                foreach (ProfilePropertyDefinition d in editUserInfo.Profile.ProfileProperties)
                {
                    if (!d.Deleted)
                    {
                        if (Request.IsAuthenticated || d.DataType != img.EntryID)
                        {
                            profileList.Add(d);
                        }
                    }
                }
                _ctlProfile.DataSource = profileList;
                _ctlProfile.DataBind();
            }
            else
            {
                // Without a user id, the list comes from the definitions of a new UserProfile,
                // using the same filter, and no user is assigned to the editor.
                var profileList = new ProfilePropertyDefinitionCollection();
                var u = new UserProfile();
                var listController = new ListController();
                var img = listController.GetListEntryInfo("DataType", "Image");

                foreach (ProfilePropertyDefinition d in u.ProfileProperties)
                {
                    if (!d.Deleted)
                    {
                        if (Request.IsAuthenticated || d.DataType != img.EntryID)
                        {
                            profileList.Add(d);
                        }
                    }
                }
                _ctlProfile.DataSource = profileList;
                _ctlProfile.DataBind();
            }
        }

        /// <summary>
        /// -1 means "no user to edit" throughout this control; a value that is present but not
        /// numeric makes int.Parse throw.
        /// </summary>
        private int editUserID
        {
            get
            {
                if (Request["edituserid"] != null)
                {
                    return int.Parse(Request["edituserid"]);
                }
                return -1;
            }
        }

        private int editPortalID
        {
            get
            {
                if (Request["editportalid"] != null)
                {
                    return int.Parse(Request["editportalid"]);
                }
                return -1;
            }
        }

        /// <summary>
        /// Fetches the user again on every read, so each use is a separate lookup; the result is
        /// null when no id is given.
        /// </summary>
        private UserInfo editUserInfo
        {
            get
            {
                if (editUserID == -1)
                {
                    return null;
                }
                return _usrCtrl.GetUser(editPortalID, editUserID);
            }
        }

        /// <summary>
        /// Reloads the user into the editor and sets FirstName and LastName from the profile of a
        /// separately fetched copy. It then clears the whole data cache and saves with
        /// UpdateUserProfile, using the property collection DataBind bound earlier in this request.
        /// </summary>
        protected void _lnkUpdateProfile_Click(object sender, EventArgs e)
        {
            _ctlProfile.User = editUserInfo;

            UserInfo _editUser = UserController.GetUserById(editPortalID, editUserID);
            _ctlProfile.User.FirstName = _editUser.Profile.FirstName;
            _ctlProfile.User.LastName = _editUser.Profile.LastName;

            DataCache.ClearCache();
            var profileProperties = (ProfilePropertyDefinitionCollection)_ctlProfile.DataSource;
            _ctlProfile.User = ProfileController.UpdateUserProfile(_ctlProfile.User, profileProperties);

            string url = Request.RawUrl;
            // Keeps only the text before "/edituserid". For example,
            // /dir/tabid/55/edituserid/7/editportalid/0 becomes /dir/tabid/55, and a URL without
            // that segment is kept whole.
            url = url.Split(new string[] { "/edituserid" }, StringSplitOptions.None)[0].Trim();

            Response.Redirect(url);
        }

        /// <summary>
        /// Goes back to the listing URL with the same trimming as a save, without saving anything.
        /// </summary>
        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            string url = Request.RawUrl;
            url = url.Split(new string[] { "/edituserid" }, StringSplitOptions.None)[0].Trim();

            Response.Redirect(url);
        }
    }
}
