/*
 * Backs the admin views over portal user accounts. A DataTables endpoint lists users with
 * checkbox, edit-link, photo and location columns, and flags users already imported as people
 * records. Other endpoints read and save one account's core fields, and list the column names
 * available for mapping people fields to profile fields. Reading and saving a single account both
 * pass through CanManageDnnUser, which limits who may touch which account. Most responses are JSON
 * strings serialized with Json.NET inside an OK message; the grid instead returns a typed JSON
 * result.
 */
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Models;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Grid endpoint: paging and search come from the model, and the counts come from the
        /// search helper's out parameters.
        /// </summary>
        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public System.Web.Http.Results.JsonResult<DataTableDnnUsersResponse> GetDnnUsers(DataTablesDnnUsersModel model)
        {
            var allUsers = new List<UserModel>();
            TableDnnUsersAjax dataTable = new TableDnnUsersAjax();
            int recFiltered = 0;
            int RecordsTotal = 0;

            try
            {
                allUsers = dataTable.YourCustomSearchFunc(model, out recFiltered, out RecordsTotal);
                // Collects the DnnUserId of every people record linked to an account (DnnUserId >
                // 0), so rows can be flagged as imported.
                var impUsers = peopleRepo.GetItems().Where(q => q.DnnUserId > 0).Select(q => q.DnnUserId).ToList();
                // Read once, because the caller's superuser status decides the edit link on every
                // row.
                bool IsSuperUser = UserInfo.IsSuperUser;
                foreach (var account in allUsers)
                {
                    // Each row is re-read using its own PortalId and UserId, so rows from
                    // different portals resolve against their own portal.
                    UserInfo dnnUser = UserController.GetUserById(account.PortalId, account.UserId);
                    account.Checkbox = "<input class='form-check-input-lg userCheck' type='checkbox' userId='" + account.UserId + "_" + account.PortalId + "'>";
                    // Edit link rules: a superuser gets a link on every row, and an Administrators
                    // member gets one on all but superuser accounts. Anyone else gets none. The
                    // IsSuperUser check further down overrides these branches for superusers.
                    if (dnnUser.IsSuperUser && !IsSuperUser)
                    {
                        account.Edit = "";
                    }
                    else if (UserInfo.IsInRole("Administrators"))
                    {
                        // The edit URL is the page URL plus
                        // /edituserid/{id}/editportalid/{portal}, e.g.
                        // "/users/edituserid/7/editportalid/0".
                        account.Edit = "<a href='" + model.Url + "/edituserid/" + account.UserId + "/editportalid/" + account.PortalId + "'><span class='glyphicon glyphicon-pencil editUser' userId='" + account.UserId + "' style='cursor:pointer'></span></a>";
                    }
                    else
                    {
                        account.Edit = "";
                    }
                    if (IsSuperUser)
                    {
                        account.Edit = "<a href='" + model.Url + "/edituserid/" + account.UserId + "/editportalid/" + account.PortalId + "'><span class='glyphicon glyphicon-pencil editUser' userId='" + account.UserId + "' style='cursor:pointer'></span></a>";
                    }
                    // The profile picture URL is requested at 100x100; the img tag caps the
                    // displayed width at 50px.
                    var photoUrl = DotNetNuke.Framework.ServiceLocator<IUserController, UserController>.Instance.GetUserProfilePictureUrl(dnnUser.UserID, 100, 100);
                    account.Photo = "<img src='" + photoUrl + "' style='max-width: 50px !important;'>";
                    // Names from the search row are kept unless blank, in which case the profile
                    // names fill them in. Country, state and city always come from the profile.
                    account.FirstName = string.IsNullOrWhiteSpace(account.FirstName) ? dnnUser.Profile.FirstName : account.FirstName;
                    account.LastName = string.IsNullOrWhiteSpace(account.LastName) ? dnnUser.Profile.LastName : account.LastName;
                    account.Country = dnnUser.Profile.Country;
                    account.State = dnnUser.Profile.Region;
                    account.City = dnnUser.Profile.City;

                    // Flags rows whose user id appears among the linked people records.
                    if (impUsers.Contains(account.UserId))
                    {
                        account.IsImported = true;
                    }
                }


                return Json(new DataTableDnnUsersResponse
                {
                    draw = model.draw,
                    recordsTotal = RecordsTotal,
                    recordsFiltered = recFiltered,
                    data = allUsers
                });

            }
            catch (Exception)
            {
                // On failure the grid still receives the draw token and any rows and counts
                // gathered so far.
                return Json(new DataTableDnnUsersResponse
                {
                    draw = model.draw,
                    recordsTotal = RecordsTotal,
                    recordsFiltered = recFiltered,
                    data = allUsers
                });

            }
        }

        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage CheckAllUsers(DataTablesDnnUsersModel model)
        {
            // Returns whatever the repository yields for the search text and portal, serialized to
            // a JSON string.
            DnnUsersRepository db = new DnnUsersRepository();
            var items = db.CheckAllUsers(model.search2, model.PortalId);
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(items));
        }



        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetDnnUserData(AddEditRequest request)
        {
            // The account is looked up in the requested portal. A missing account fails the
            // permission check and yields 403.
            var dnnUser = UserController.GetUserById(request.PortalId, request.UserId);
            if (!CanManageDnnUser(dnnUser))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }
            var response = new UserInfoResponse();
            response.UserName = dnnUser.Username;
            response.FirstName = dnnUser.FirstName;
            response.LastName = dnnUser.LastName;
            response.DisplayName = dnnUser.DisplayName;
            response.Email = dnnUser.Email;
            response.CreateDateStr = dnnUser.CreatedOnDate.ToShortDateString();
            // LastActivityDateStr is filled from the last login date.
            response.LastActivityDateStr = dnnUser.Membership.LastLoginDate.ToShortDateString();
            response.LastPassChangeStr = dnnUser.Membership.LastPasswordChangeDate.ToShortDateString();
            response.LastLockOutDateStr = dnnUser.Membership.LastLockoutDate.ToShortDateString();
            response.LastModifiedDateStr = dnnUser.LastModifiedOnDate.ToShortDateString();
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveDnnUser(UserInfoResponse request)
        {
            // Uses the same permission gate as reading.
            var dnnUser = UserController.GetUserById(request.PortalId, request.UserId);
            if (!CanManageDnnUser(dnnUser))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }
            dnnUser.FirstName = request.FirstName;
            dnnUser.LastName = request.LastName;
            dnnUser.Email = request.Email;
            dnnUser.DisplayName = request.DisplayName;
            // Names, email and display name are saved before the password and username steps, so
            // those saves have already happened if a later step throws.
            UserController.UpdateUser(request.PortalId, dnnUser);


            // A blank password leaves the password unchanged. Otherwise a reset token is issued on
            // the user object and spent at once to set the new password, which sets it without
            // needing the old one.
            if (!string.IsNullOrWhiteSpace(request.Password))
            {
                UserController.ResetPasswordToken(dnnUser);
                var resetToken = dnnUser.PasswordResetToken.ToString();
                UserController.ChangePasswordByToken(request.PortalId, dnnUser.Username, request.Password, resetToken);
            }

            // The username change runs last, and only when the submitted name differs from the
            // stored one.
            if (dnnUser.Username != request.UserName)
            {
                UserController.ChangeUsername(request.UserId, request.UserName);
            }


            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        /// <summary>
        /// Permission rules: a null target is never manageable. A superuser may manage any account,
        /// and any user may manage their own. Otherwise the caller must be in Administrators and
        /// the target must not be a superuser.
        /// </summary>
        private bool CanManageDnnUser(UserInfo target)
        {
            if (target == null)
            {
                return false;
            }
            if (UserInfo.IsSuperUser || target.UserID == UserInfo.UserID)
            {
                return true;
            }
            return !target.IsSuperUser && UserInfo.IsInRole("Administrators");
        }

        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage MappingTableData()
        {
            var response = new MappingTableResponse();
            // Fixed people columns offered for mapping; custom column names from the module's
            // table definitions are appended after them.
            response.PeopleTableColumns = new List<string> {
                    "FirstName",
                    "LastName",
                    "Email",
                    "Address1",
                    "Address2",
                    "City",
                    "Country",
                    "State",
                    "ZipCode",
                    "Phone1",
                    "Phone2",
                    "Mobile",
                    "Website",
                    "Skype",
                    "Twitter",
                    "Facebook",
                    "LinkedIn",
                    "Speciality",
                    "Photo",
            };

            //add custom columns

            var customCols = tablesRepo.GetItems().Where(q => q.IsCustom).ToList();
            foreach (var col in customCols)
            {
                response.PeopleTableColumns.Add(col.ColumnName);
            }

            // The profile side starts with three account fields, then every profile property
            // definition of the current portal is appended by name.
            response.ProfileTableColumns = new List<string> {
                    "UserName",
                    "DisplayName",
                    "Email"
            };


            response.ProfileTableColumns.AddRange(ProfileController.GetPropertyDefinitionsByPortal(base.PortalSettings.PortalId, false, false).Cast<ProfilePropertyDefinition>().Select(q => q.PropertyName));

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));

        }


    }





}
