/*
 * Shows one user's profile in an editor and lets it be saved, choosing the user from the
 * viewuserid and viewportalid request values. Page_Load binds only when a user id is present, and
 * DataBind fills the profile editor with that user's non-deleted property definitions. When the
 * current user holds the lock-out permission, a lock/unlock button is shown. The save and lock
 * handlers reload the user through editUserInfo and clear the data cache, and save and return both
 * redirect to the users panel anchor.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Web.UI;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Tools;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.Framework;
using DotNetNuke.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using DotNetNuke.DependencyInjection;

#endregion

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The User control for displaying a profile
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class UserProfileView : UserModuleBase
    {
        /// <summary>
        /// Used by editUserInfo, which calls GetUser on it each time the property is read.
        /// </summary>
        private readonly UserController _usrCtrl = new UserController();
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // viewUserID returns -1 when the request has no viewuserid, so such a request binds
            // nothing on load.
            if (viewUserID != -1)
            {
                DataBind();
            }
        }

        /// <summary>
        /// Gets the UserProfile
        /// </summary>
        /// <value>A UserProfile object</value>
        public UserProfile UserProfile
        {
            get
            {
                // Stays null when User is null, so callers must check for null.
                UserProfile userProfile = null;
                if (User != null)
                {
                    userProfile = User.Profile;
                }
                return userProfile;
            }
        }

        public override void DataBind()
        {
            if (viewUserID != -1)
            {
                _ctlProfile.User = editUserInfo;
                ProfilePropertyDefinitionCollection col_ = new ProfilePropertyDefinitionCollection();
                // The Image entry's EntryID is compared with each property's DataType to find
                // image properties.
                ListEntryInfo imageType_ = new ListController().GetListEntryInfo("DataType", "Image");
                foreach (ProfilePropertyDefinition profProperty in editUserInfo.Profile.ProfileProperties)
                {
                    if (profProperty.Deleted) continue;

                    // Anonymous requests skip image-type properties, and deleted ones are always
                    // dropped.
                    if (!Request.IsAuthenticated && profProperty.DataType == imageType_.EntryID)
                        continue;

                    col_.Add(profProperty);
                }
                _ctlProfile.DataSource = col_;
                _ctlProfile.DataBind();
                // Any non-empty permission list for this action name enables the button.
                List<PermissionsInfo> logedPerm_ = Permissions.GetPermissionByActionName(ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().PortalID, "Lock Out/Unlock Out User From User's Details");

                if (logedPerm_ != null && logedPerm_.Count > 0)
                {                   
                    // The label shows the action the button will take: a locked-out user gets
                    // "Unlock User".
                    _btnLockUnlock.Text = editUserInfo.Membership.LockedOut ? "Unlock User" : "Lock User";
                    _btnLockUnlock.Visible = true;
                }
            }
            else
            {
                // With no user id, definitions come from a new UserProfile, and the editor's User
                // is not set on this path.
                ProfilePropertyDefinitionCollection col_ = new ProfilePropertyDefinitionCollection();
                UserProfile _profile = new UserProfile();
                ListEntryInfo imageType_ = new ListController().GetListEntryInfo("DataType", "Image");
                foreach (ProfilePropertyDefinition profProperty in _profile.ProfileProperties)
                {
                    if (profProperty.Deleted) continue;

                    if (!Request.IsAuthenticated && profProperty.DataType == imageType_.EntryID)
                        continue;

                    col_.Add(profProperty);
                }
                _ctlProfile.DataSource = col_;
                _ctlProfile.DataBind();
            }
        }
        #endregion
        private int viewUserID
        {
            get
            {
                if (Request["viewuserid"] != null)
                {
                    // int.Parse throws FormatException on a non-numeric value; "42" gives 42.
                    return int.Parse(Request["viewuserid"]);
                }
                return -1;
            }
        }
        private int viewPortalID
        {
            get
            {
                if (Request["viewportalid"] != null)
                {
                    return int.Parse(Request["viewportalid"]);
                }
                // When viewportalid is absent, -1 is what GetUser receives as the portal id.
                return -1;
            }
        }
        private UserInfo editUserInfo
        {
            get
            {
                // Every read without a viewuserid returns null; otherwise each read runs a new
                // GetUser lookup.
                if (viewUserID == -1)
                {
                    return null;
                }
                return _usrCtrl.GetUser(viewPortalID, viewUserID);
            }
        }

        protected void _lnkUpdateProfile_Click(object sender, EventArgs e)
        {
            // Update Profile
            _ctlProfile.User = editUserInfo;
            // A second load of the same user supplies the first and last names copied onto the
            // editor's user before saving.
            UserInfo objUser = DotNetNuke.Entities.Users.UserController.GetUserById(viewPortalID, viewUserID);
            _ctlProfile.User.FirstName = objUser.Profile.FirstName;
            _ctlProfile.User.LastName = objUser.Profile.LastName;
            // The whole data cache is cleared before the profile is saved.
            DataCache.ClearCache();
            // This is the collection that DataBind assigned, cast back to run the update.
            var properties = (ProfilePropertyDefinitionCollection)_ctlProfile.DataSource;
            _ctlProfile.User = ProfileController.UpdateUserProfile(_ctlProfile.User, properties);
            // After saving, the page redirects to the module URL with the users panel anchor.
            Response.Redirect(NavigationManager.NavigateURL() + "#UsersPanel");
        }

        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            Response.Redirect(NavigationManager.NavigateURL() + "#UsersPanel");
        }

        protected void OnLockUnlockClick(object sender, EventArgs eventArgs)
        {
            // The branch follows the lock state read at click time, and each editUserInfo read
            // reloads the user.
            if (editUserInfo.Membership.LockedOut)
            {
                UserController.UnLockUser(editUserInfo);
            }
            else
            {
                UsersRepository rep = new UsersRepository();
                rep.LockOutUser(editUserInfo.Username);
            }
            // The cache is cleared after either branch.
            DataCache.ClearCache();
        }

        /// <summary>
        /// Bound in DataBind and read back by the save handler.
        /// </summary>
        protected DotNetNuke.UI.WebControls.ProfileEditorControl _ctlProfile;
        protected System.Web.UI.WebControls.LinkButton _btnLockUnlock;
        protected System.Web.UI.WebControls.Button _btnUpdateProfile;
    }
}
