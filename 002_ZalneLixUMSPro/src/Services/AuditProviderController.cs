/*
 * Exposes authenticated Web API endpoints that let a client read and change per-portal audit
 * settings for users, profile properties and roles, switch audit providers on or off, and page
 * through stored audit records for tables. Every handler catches its own exceptions, logs them and
 * answers with HTTP 200 and a JSON string. Success or failure therefore travels in the body rather
 * than in the status code. Writes and table queries first pass HasAuditPermission for the
 * requested portal. Settings are loaded and saved under per-portal keys, each formed from a
 * constant followed by the portal id.
 */
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Components.Audit;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Models;
using ZalneLix.UMS_Pro.Tools;
using DotNetNuke.Common;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
namespace ZalneLix.UMS_Pro.Services
{
    /// <summary>
    /// Web API creates an instance per request, and the class keeps no state of its own. Each
    /// handler reads the current user and portal from the request context.
    /// </summary>
    public class AuditProviderController : DnnApiController
    {
        /// <summary>
        /// Base URL under which the module's service routes are reached; DashboardController
        /// declares the same value.
        /// </summary>
        public const string ServicePath = "/DesktopModules/ZalneLix.UMS_Pro/API/ZalneLixUMSPro";

        public AuditProviderController()
        {
        }

        /// <summary>
        /// Grants access when the current user has at least one "Audit View" permission entry
        /// marked Included for the given portal. Entries that are not Included are ignored, and an
        /// empty result means no access. The portal id is the one the caller sent, so it is checked
        /// before any remapping.
        /// </summary>
        private bool HasAuditPermission(int portalId)
        {
            return Permissions.GetPermissionByActionName(UserController.Instance.GetCurrentUserInfo().UserID, portalId, "Audit View")
                .Where(q => q.Included).FirstOrDefault() != null;
        }

        /// <summary>
        /// Lists the requested portal's profile property definitions as id and name pairs, with no
        /// audit permission check. On success the body is a JSON array of
        /// UMSPropertyDefinitionInfo. On failure it is an AddEditResponse with OK false, so callers
        /// must tell the two shapes apart.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage ProfileList(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                var definitions = new List<UMSPropertyDefinitionInfo>();

                // The cast assumes every element is a ProfilePropertyDefinition. An element of
                // another type would throw InvalidCastException and end in the error response.
                var items = ProfileController.GetPropertyDefinitionsByPortal(request.PortalId, false, false).Cast<ProfilePropertyDefinition>().ToList();
                foreach (var item in items)
                {                 
                    definitions.Add(new UMSPropertyDefinitionInfo
                    {
                        PropertyDefinitionId = item.PropertyDefinitionId,
                        PropertyName = item.PropertyName
                    });                  
                }
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(definitions));
            }
            catch (Exception ex)
            {
                response.OK = false;
                // The exception message is returned to the caller while the full exception is
                // logged; every handler below repeats this pattern.
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Overwrites the four user-field audit flags for the portal with the values in the
        /// request.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveUsersAuditSettings(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                // A permission failure is reported as OK false with a message and status 200, not
                // as 401 or 403.
                if (!HasAuditPermission(request.PortalId))
                {
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
                // For portal 3 the key is the constant followed by "3". Load and save must use the
                // same key so the write lands where the read came from.
                var settings = UserAuditSettings.LoadSettings(Consts._c_file_UsersAuditSettings + request.PortalId.ToString());
                // When LoadSettings returns null nothing is saved, yet the reply below still says
                // OK true.
                if (settings != null)
                {
                    settings.EnableDisplayName = request.DisplayName;
                    settings.EnableFirstName = request.FirstName;
                    settings.EnableLastName = request.LastName;
                    settings.EnableEmail = request.Email;
                    // PortalId is copied into the stored object so the saved record carries its
                    // own portal.
                    settings.PortalId = request.PortalId;
                    settings.SaveSettings(Consts._c_file_UsersAuditSettings + request.PortalId.ToString());
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Returns the stored user audit settings object as JSON, with no permission check for
        /// reading. When none exist the body is an AddEditResponse with OK true instead, so the
        /// reply has one of two shapes.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage LoadUsersAuditSettings(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                var settings = UserAuditSettings.LoadSettings(Consts._c_file_UsersAuditSettings + request.PortalId.ToString());
                if (settings != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(settings));
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));

            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Replaces the list of profile properties whose changes are audited for the portal.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveProfileAuditSettings(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                if (!HasAuditPermission(request.PortalId))
                {
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
                var settings = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + request.PortalId.ToString());
                if (settings != null)
                {
                    // The list is rebuilt from scratch as comma-terminated names: ["Email","City"]
                    // becomes "Email,City,", and an empty list becomes an empty string. A null
                    // ProfileList makes Count throw ArgumentNullException. That ends in the error
                    // response before SaveSettings runs, so nothing is stored.
                    settings.EnableProfileList = "";
                    for (var i = 0; i < request.ProfileList.Count<string>(); i++)
                    {
                        settings.EnableProfileList += request.ProfileList[i] + ",";
                    }                   
                    settings.PortalId = request.PortalId;
                    settings.SaveSettings(Consts._c_file_ProfileAuditSettings + request.PortalId.ToString());
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Returns the audited profile property names as a bare JSON array, not wrapped in an
        /// AddEditResponse.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage LoadProfileAuditSettings(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                var arrayList = new List<string>();
                var settings  = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + request.PortalId.ToString());
                if (settings != null)
                {
                    // Splitting the stored form keeps a trailing empty entry: "Email,City," yields
                    // ["Email","City",""], and an empty string yields [""]. A null stored list
                    // would throw here and produce the error response.
                    arrayList = settings.EnableProfileList.Split(',').ToList<string>();
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(arrayList));
                }
                response.OK = true;
                // With no stored settings the reply is an empty JSON array.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(arrayList));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Stores whether adding and removing users from roles are audited for the portal.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveRoleAuditSettings(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                if (!HasAuditPermission(request.PortalId))
                {
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
                var settings = RoleAuditSettings.LoadSettings(Consts._c_file_RolesAuditSettings + request.PortalId.ToString());
                if (settings != null)
                {
                    // Only PortalId and the two role flags are written; any other fields keep what
                    // LoadSettings returned.
                    settings.PortalId = request.PortalId;
                    settings.EnableAddUserRole = request.EnableAddUserRole;
                    settings.EnableDeleteUserRole = request.EnableDeleteUserRole;
                    settings.SaveSettings(Consts._c_file_RolesAuditSettings + request.PortalId.ToString());
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Returns the stored role audit settings as JSON with no permission check. When none exist
        /// it returns an AddEditResponse with OK true.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage LoadRoleAuditSettings(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                var settings = RoleAuditSettings.LoadSettings(Consts._c_file_RolesAuditSettings + request.PortalId.ToString());
                if (settings != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(settings));
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Reports in OK whether Utils.IsAuditEnable returns true for the named provider. Any
        /// authenticated user may ask, and the request's PortalId is not used.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage CheckIfAuditEnable(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                response.OK = Utils.IsAuditEnable(request.ProviderName);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Toggles the named provider through Utils.EnableDisableAudit and puts that result in OK.
        /// It then saves the settings sent with the request for that provider, exactly as the
        /// matching Save handler does.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage EnableDisableAudit(AuditRequest request)
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                if (!HasAuditPermission(request.PortalId))
                {
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
                response.OK = Utils.EnableDisableAudit(request.ProviderName);
                // The provider name picks which settings object is written, and an unknown name
                // toggles through Utils but saves nothing. Settings are saved whatever Utils
                // returned. If saving throws, the catch sets OK false even though the toggle has
                // already run.
                switch (request.ProviderName)
                {
                    case "UMSProProfileProvider":
                        var profileSettings = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + request.PortalId.ToString());
                        if (profileSettings != null)
                        {
                            profileSettings.EnableProfileList = "";
                            // A null ProfileList throws here, after the toggle, and the reply
                            // reports failure.
                            for (var i = 0; i < request.ProfileList.Count<string>(); i++)
                            {
                                profileSettings.EnableProfileList += request.ProfileList[i] + ",";
                            }
                            profileSettings.PortalId = request.PortalId;
                            profileSettings.SaveSettings(Consts._c_file_ProfileAuditSettings + request.PortalId.ToString());
                        }
                        break;
                    case "UMSProRoleProvider":
                        var roleSettings = RoleAuditSettings.LoadSettings(Consts._c_file_RolesAuditSettings + request.PortalId.ToString());
                        if (roleSettings != null)
                        {
                            roleSettings.PortalId = request.PortalId;
                            roleSettings.EnableAddUserRole = request.EnableAddUserRole;
                            roleSettings.EnableDeleteUserRole = request.EnableDeleteUserRole;
                            roleSettings.SaveSettings(Consts._c_file_RolesAuditSettings + request.PortalId.ToString());
                        }
                        break;
                    case "UMSProMembershipProvider":
                        var userSettings = UserAuditSettings.LoadSettings(Consts._c_file_UsersAuditSettings + request.PortalId.ToString());
                        if (userSettings != null)
                        {
                            userSettings.EnableDisplayName = request.DisplayName;
                            userSettings.EnableFirstName = request.FirstName;
                            userSettings.EnableLastName = request.LastName;
                            userSettings.EnableEmail = request.Email;
                            userSettings.PortalId = request.PortalId;
                            userSettings.SaveSettings(Consts._c_file_UsersAuditSettings + request.PortalId.ToString());
                        }
                        break;
                    default:
                        break;
                }
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Serves one page of user audit records. The reply echoes draw so the caller can match it
        /// to its request, and gives total and filtered counts beside the rows.
        /// </summary>
        [HttpPost] 
        [DnnAuthorize]
        public JsonResult<AuditUserResponse> GetUserAuditTableData(AuditProviderResultsModel model)
        {
            List<AuditUserInfo> UserList = new List<AuditUserInfo>();
            DataTableAjaxUserAudit users = new DataTableAjaxUserAudit();

            // Permission is checked on the portal id as sent. A refusal looks like an empty result
            // rather than an error.
            if (!HasAuditPermission(model.portalId))
            {
                return Json(new AuditUserResponse
                {
                    draw = model.draw,
                    recordsTotal = 0,
                    recordsFiltered = 0,
                    data = UserList
                });
            }

            int filteredResultsCount = 0;
            int totalResultsCount = 0;

            // The id is replaced by Utils.PortalGroup's result only after the permission check,
            // and the search runs with the replaced id.
            model.portalId = Utils.PortalGroup(model.portalId);
            try
            {
                // The search fills both counts through out parameters and returns the rows for the
                // page described by the model.
                UserList = users.YourCustomSearchFunc(model, out filteredResultsCount, out totalResultsCount);

                return Json(new AuditUserResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = UserList
                });
            }
            catch
            {
                // Failures are neither logged nor reported. The rows stay empty because the
                // assignment never completed. The counts stay 0 unless the search set its out
                // parameters before throwing, since out arguments write straight to these locals.
                return Json(new AuditUserResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = UserList
                });
            }
        }

        /// <summary>
        /// Same flow as GetUserAuditTableData: permission check, portal remapping, search, and an
        /// empty page on refusal or error, here for profile audit records.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public JsonResult<AuditProfileResponse> GetProfileAuditTableData(AuditProviderResultsModel model)
        {
            List<AuditProfileInfo> UserList = new List<AuditProfileInfo>();
            DataTableAjaxProfileAudit users = new DataTableAjaxProfileAudit();

            if (!HasAuditPermission(model.portalId))
            {
                return Json(new AuditProfileResponse
                {
                    draw = model.draw,
                    recordsTotal = 0,
                    recordsFiltered = 0,
                    data = UserList
                });
            }

            int filteredResultsCount = 0;
            int totalResultsCount    = 0;

            // Remapping again follows the permission check, so access is judged on the id the
            // client sent.
            model.portalId = Utils.PortalGroup(model.portalId);
            try
            {
                UserList = users.YourCustomSearchFunc(model, out filteredResultsCount, out totalResultsCount);

                return Json(new AuditProfileResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = UserList
                });
            }
            catch
            {
                // As above, an exception comes back as an empty or partial page without being
                // logged.
                return Json(new AuditProfileResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = UserList
                });
            }
        }

        /// <summary>
        /// Same flow as the two table handlers above, for records of users being added to or
        /// removed from roles.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public JsonResult<AuditUserRoleResponse> GetUserRoleAuditTableData(AuditProviderResultsModel model)
        {
            List<AuditUserRoleInfo> UserList = new List<AuditUserRoleInfo>();
            DataTableAjaxUserRoleAudit users = new DataTableAjaxUserRoleAudit();

            if (!HasAuditPermission(model.portalId))
            {
                return Json(new AuditUserRoleResponse
                {
                    draw = model.draw,
                    recordsTotal = 0,
                    recordsFiltered = 0,
                    data = UserList
                });
            }

            int filteredResultsCount = 0;
            int totalResultsCount = 0;

            // The search receives the remapped portal id, not the one the permission was checked
            // against.
            model.portalId = Utils.PortalGroup(model.portalId);
            try
            {
                UserList = users.YourCustomSearchFunc(model, out filteredResultsCount, out totalResultsCount);

                return Json(new AuditUserRoleResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = UserList
                });
            }
            catch
            {
                return Json(new AuditUserRoleResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = UserList
                });
            }
        }

        /// <summary>
        /// Tells the client whether the current user has audit access on the portal of the current
        /// request. That portal comes from the platform's portal settings rather than from any
        /// input, and the same Included rule as HasAuditPermission is applied.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PermissionForAuditProvider()
        {
            var response = new AddEditResponse();
            response.OK = false;

            try
            {
                var permission = Permissions.GetPermissionByActionName(UserController.Instance.GetCurrentUserInfo().UserID, Globals.GetPortalSettings().PortalId, "Audit View")
                    .Where(q => q.Included).FirstOrDefault();
                if (permission == null)
                {
                    response.OK = false;
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
    }
}
