/*
 * Serves the module's admin screens as authenticated POST endpoints for five areas: email
 * templates, export templates, role permissions, schedules, and user generation or switching. Most
 * actions follow the same pattern. They build an AddEditResponse, check access where they need to,
 * call into Permissions, EmailTemplate, ExportTemplate, Utils or a repository, and return a 200
 * response carrying JSON text made by JsonConvert. Failures are logged through
 * Exceptions.LogException and reported only inside the body, never through the HTTP status. The
 * two table-data actions instead return JsonResult objects in the shape a DataTables grid expects.
 */
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Models;
using ZalneLix.UMS_Pro.Tools;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;

namespace ZalneLix.UMS_Pro.Services
{
    /// <summary>
    /// Every action carries DnnAuthorize, so only signed-in users reach them. Finer access is
    /// checked per action: either a named permission through Permissions.GetPermissionByActionName,
    /// or superuser or portal-administrator membership.
    /// </summary>
    public class AdminController : DnnApiController
    {
        public const string ServicePath = "/DesktopModules/ZalneLix.UMS_Pro/API/ZalneLixUMSPro";

        /// <summary>
        /// Read by GetPermissionTableInfo and SavePermission for the per-portal, per-action,
        /// per-role permission rows.
        /// </summary>
        private readonly IPermissionsRepository permissionsRepo;
        /// <summary>
        /// Used by the schedule actions to load, update and delete a schedule by its ScheduleId.
        /// </summary>
        private readonly IScheduleRepository scheduleRepo;

        /// <summary>
        /// Both repositories are built here rather than injected. Each controller instance
        /// therefore gets its own pair, and Web API creates a controller per request.
        /// </summary>
        public AdminController()
        {
            this.permissionsRepo = new PermissionsRepository();
            this.scheduleRepo = new ScheduleRepository();
        }

        /// <summary>
        /// Save Email Template Service.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage EmailTemplateSave(EmailTemplateRequest request)
        {
            // OK starts false so that every early return and every catch reports failure unless
            // the save completes.
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // Access is granted only when at least one permission entry returned for this
                // user, portal and action name has Included set. An empty list or entries that are
                // all not included both give the "no permission" reply.
                if (Permissions.GetPermissionByActionName(userId, portalId, "Editing Email Templates").Where(q => q.Included).FirstOrDefault() == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }
                // Reads the same current-portal id already fetched for the permission check, so
                // templates are always stored under the portal of the request, not one chosen by
                // the client.
                portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // The subject and content travel on a fresh EmailTemplate object. The name, portal
                // and type select where SaveTemplate writes them, with the request's integer
                // TemplateType cast directly to the enum.
                new EmailTemplate
                {
                    _emailContent = request.EmailContent,
                    _emailSubject = request.EmailSubject,
                }.SaveTemplate(request.TemplateName, portalId, (EmailTemplate.TemplateType)request.TemplateType);
                // The same message is returned whether SaveTemplate wrote a new template or
                // replaced one with this name.
                ret.Message = "Template with name: " + request.TemplateName + " has been created.";
                ret.OK = true;
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
        }

        /// <summary>
        /// Remove Email Template Service.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage EmailTemplateDelete(EmailTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                if (Permissions.GetPermissionByActionName(userId, portalId, "Editing Email Templates").Where(q => q.Included).FirstOrDefault() == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }
                // A blank or missing name skips the file work entirely, but the reply below still
                // reports OK with "template has been deleted".
                if (!String.IsNullOrWhiteSpace(request.TemplateName))
                {
                    portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                    // Path.GetFileName keeps only the last segment of the supplied name, so
                    // "x/Welcome" becomes "Welcome". For portal 0 the path is the template folder
                    // for the type, then "/0/Welcome.tpl", mapped to a physical path by the
                    // server.
                    var fullPath = HttpContext.Current.Server.MapPath(EmailTemplate.GetTemplatesPath((EmailTemplate.TemplateType)request.TemplateType) + "/" + portalId + "/" + System.IO.Path.GetFileName(request.TemplateName) + ".tpl");
                    // A missing file is not an error: the action still reports success, so
                    // deleting twice gives the same reply.
                    if (System.IO.File.Exists(fullPath))
                    {
                        System.IO.File.Delete(fullPath);
                    }
                }
                ret.OK = true;
                ret.Message = request.TemplateName + " template has been deleted.";
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Populate Email Templates select dropdown.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateEmailTemplatesSelect(EmailTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // No permission check precedes the listing; the result is whatever
                // LoadAllTemplates returns for the current portal and type, serialized as is
                // rather than wrapped in AddEditResponse.
                var items = EmailTemplate.LoadAllTemplates(portalId, (EmailTemplate.TemplateType)request.TemplateType);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(items));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Populate Email Template.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateEmailTemplate(EmailTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // Like the list action, this returns the loaded template object itself, so clients
                // must tell it apart from the error-shaped AddEditResponse produced by the catch.
                var templ = EmailTemplate.LoadTemplate(request.TemplateName, portalId, (EmailTemplate.TemplateType)request.TemplateType);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(templ));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Builds an HTML column picker for one source table, chosen by request.TableId, by running
        /// a query and passing the resulting DataTable to
        /// Utils.ConvertDataTableToHTMLExportTemplates with the table id and portal id.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateExportColumns(ExportTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                // An unrecognised TableId leaves this empty DataTable in place, so the converter
                // receives a table with no columns rather than an error being raised.
                var db = new System.Data.DataTable();
                switch (request.TableId)
                {
                    case "userDataTable":
                        // "top 1" limits the result to at most one row. Each '' AS name column
                        // adds a named column with an empty value, so user profile fields appear
                        // alongside the real Users columns in the export list.
                        db = Utils.ExecuteSql(@"select top 1 UserID, IsSuperUser, AffiliateID, DisplayName, CreatedOnDate, '' as LastLoginDate, '' as LastActivityDate,
                            '' as LastPasswordChangeDate, Username, '' as Password,
                            Email, '' as Prefix, FirstName, '' as MiddleName, LastName, '' as Biography, '' as Photo, '' as Telephone, '' as Cell, '' as Fax, '' as Website, '' as IM, '' as Twitter,
                            '' as Skype, '' as LinkedIn, '' as Facebook, '' as Unit, '' as Street, '' as City, '' as Country, '' as Region, '' as PostalCode, '' as PreferredTimeZone, '' as PreferredLocale
                             from {databaseOwner}{objectQualifier}Users ");
                        break;

                    case "roleDataTable":
                        db = Utils.ExecuteSql(@"
                            select top 1 RoleID, PortalID, RoleName, Description, ServiceFee, BillingFrequency, TrialPeriod, 
                            TrialFrequency, BillingPeriod, TrialFee, IsPublic, AutoAssignment
                            from {databaseOwner}{objectQualifier}Roles");
                        break;

                    case "userRoleDataTable":
                        db = Utils.ExecuteSql(@"
                            select top 1 ur.UserRoleID, ur.UserID, ur.RoleID, ur.ExpiryDate, ur.IsTrialUsed, r.RoleName, u.Username
                            from {databaseOwner}{objectQualifier}UserRoles ur
                            inner join {databaseOwner}{objectQualifier}Roles r on ur.RoleID = r.RoleId
                            inner join {databaseOwner}{objectQualifier}Users u on ur.UserID = u.UserID");
                        break;

                    case "profileDataTable":
                        // Unlike the other fixed queries this has no "top 1", so every profile
                        // property definition row is returned. DefaultVisibility is renamed to
                        // Visibility in the output.
                        db = Utils.ExecuteSql(@"
                            select DataType, DefaultValue, Length, ModuleDefId, PortalID, PropertyCategory, PropertyDefinitionId, PropertyName, Required,
                            ValidationExpression, ViewOrder, Visible, DefaultVisibility as Visibility
                            from {databaseOwner}{objectQualifier}ProfilePropertyDefinition");
                        break;

                    case "customDataTable":
                        // For the custom source the table name comes from TemplateName, not
                        // CustomTableName. It is concatenated into the SQL only after
                        // SafeTableName has accepted it; a rejected name throws and ends in the
                        // catch.
                        db = Utils.ExecuteSql("select * from " + SafeTableName(request.TemplateName));
                        break;
                }

                // Message echoes the TableId so the client can tell which table the returned HTML
                // belongs to.
                ret.HtmlResult = Utils.ConvertDataTableToHTMLExportTemplates(db, request.TableId, request.PortalId);
                ret.Message = request.TableId;
                ret.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Creates or replaces a named export template. TemplateEdit of "-1" means a new template;
        /// any other value names an existing template to replace.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveExportTemplate(ExportTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                // Both branches end in Save(request.TemplateName), so editing can also rename: the
                // old name in TemplateEdit is deleted and the fields are saved under the new name.
                if (request.TemplateEdit == "-1")
                {
                    var save = new ExportTemplate
                    {
                        CustomTableName = request.CustomTableName,
                        ExportFields = request.ExportFields
                    };
                    save.Save(request.TemplateName);
                }
                else
                {
                    var save = new ExportTemplate();
                    // The delete happens before the save. If Save then throws, the template named
                    // in TemplateEdit is already gone and the catch reports the error.
                    save.DeleteExportTemplate(request.TemplateEdit);
                    save.ExportFields = request.ExportFields;
                    save.CustomTableName = request.CustomTableName;
                    save.Save(request.TemplateName);
                }

                ret.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Deletes the export template named in TemplateEdit and echoes that name in Message so the
        /// client can drop it from its list.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage DeleteExportTemplate(ExportTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                // "-1" marks the placeholder for "no template selected". In that case nothing is
                // deleted and the reply keeps OK false with no error message.
                if (request.TemplateEdit != "-1")
                {
                    var delete = new ExportTemplate();
                    delete.DeleteExportTemplate(request.TemplateEdit);
                    ret.Message = request.TemplateEdit;
                    ret.OK = true;
                }
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Returns the result of Utils.GetCustomTables serialized directly, for the table chooser
        /// used by the custom export source.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateCustomTables()
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var result = Utils.GetCustomTables();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateCustomTable(ExportTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                // Same name check as the custom case in PopulateExportColumns, but the name here
                // comes from CustomTableName.
                var db = Utils.ExecuteSql("select * from " + SafeTableName(request.CustomTableName));
                // Passes -1 as the portal id and the fixed table id "customDataTable", whatever
                // the request holds, so the HTML is built as for the custom source.
                ret.HtmlResult = Utils.ConvertDataTableToHTMLExportTemplates(db, "customDataTable", -1);
                ret.Message = "customDataTable";
                ret.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateExportTemplates(ExportTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var et = new ExportTemplate();
                // The list is serialized as returned, with no wrapper and no permission check.
                var list = et.GetAllExportTemplates();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(list));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetExportTemplate(ExportTemplateRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var et = new ExportTemplate();
                // Looks the template up by TemplateName; the result is serialized as returned.
                var exportTemplate = et.GetExportTemplate(request.TemplateName);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(exportTemplate));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Gathers everything the permission grid needs for request.PortalId in one
        /// PermissionsResponse: all actions, that portal's roles, all portals, and the stored
        /// permission rows for that portal.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetPermissionTableInfo(PermissionsRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var response = new PermissionsResponse();
                // Actions are ordered by ActionType, so actions of the same type sit together in
                // the grid.
                response.ActionsPermission = Permissions.GetPermissionsActions().OrderBy(q => q.ActionType).ToList();
                response.RolesList = new List<UMSRoleInfo>();
                // Roles are reduced to id and name pairs so only those two fields are serialized
                // for each role.
                foreach (var r in DotNetNuke.Security.Roles.RoleController.Instance.GetRoles(request.PortalId).ToList())
                {
                    response.RolesList.Add(new UMSRoleInfo
                    {
                        RoleID = r.RoleID,
                        RoleName = r.RoleName
                    });
                }

                // The portal list is not filtered by request.PortalId; it feeds the "available
                // portals" choice used by SavePermission.
                response.PortalsList = DotNetNuke.Entities.Portals.PortalController.Instance.GetPortals();

                // GetItems loads every permission row and the portal filter is applied in memory.
                response.PermissionsList = permissionsRepo.GetItems().Where(q => q.PortalId == request.PortalId).ToList();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Writes permission rows for one action in one portal. With SavePortal set it stores the
        /// list of portals the action applies to; otherwise it marks the selected roles as included
        /// or excluded.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SavePermission(PermissionsRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var currentUser = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo();
                var ps = DotNetNuke.Common.Globals.GetPortalSettings();
                // Only superusers or members of the current portal's administrator role may change
                // permissions. Other users get the standard "no permission" reply.
                if (!currentUser.IsSuperUser && !currentUser.IsInRole(ps.AdministratorRoleName))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                PermissionsResponse response;

                // The portal-list branch only updates existing rows. It needs at least one role
                // row for this portal and action, which is why it answers "Please Select Roles
                // First." when there are none.
                if (request.SavePortal)
                {
                    var permissionList = permissionsRepo.GetItems().Where(q => q.PortalId == request.PortalId && q.ActionId == request.ActionId).ToList();
                    if (permissionList.Count() > 0)
                    {
                        foreach (var p in permissionList)
                        {
                            // Every row for the action gets the same PortalsList, so all roles of
                            // that action share one portal list.
                            if (request.AvailablePortal.Count > 0)
                            {
                                // The ids are joined with commas and every "-1," is removed. For
                                // example, [-1, 0, 3] gives "-1,0,3" and then "0,3". A trailing
                                // -1, as in [0, -1], has no comma after it and stays: "0,-1".
                                p.PortalsList = string.Join(",", request.AvailablePortal).Replace("-1,", "");
                            }
                            else
                            {
                                p.PortalsList = "";
                            }
                            permissionsRepo.UpdateItem(p);
                        }
                    }
                    else
                    {
                        ret.OK = false;
                        ret.ErrorMessage = "Please Select Roles First.";

                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                    }
                    ret.OK = true;
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }
                else
                {
                    // The reset calls run before any role is written, so after this request the
                    // included or excluded flags reflect the role list being saved now.
                    if (request.Included)
                    {
                        Permissions.ResetIncludedPermissionsByPortalAndAction(request.PortalId, request.ActionId);
                    }

                    if (request.Excluded)
                    {
                        Permissions.ResetExcludedPermissionsByPortalAndAction(request.PortalId, request.ActionId);
                    }

                    // The action is loaded once so that new rows copy its ActionId and ActionType.
                    var action = Permissions.GetPermissionsAction(request.ActionId);

                    // A null or empty RoleIds list returns the bare JSON value false instead of a
                    // response object, and leaves the resets above already applied.
                    if (request.RoleIds != null && request.RoleIds.Count() > 0)
                    {
                        foreach (var item in request.RoleIds)
                        {
                            // At most one row is expected per portal, action and role. An existing
                            // row is updated in place; otherwise a new one is inserted, so
                            // repeated saves do not duplicate rows.
                            var permission = permissionsRepo.GetItems().Where(q => q.PortalId == request.PortalId && q.ActionId == action.ActionId && q.RoleId == item).FirstOrDefault();

                            // Picks up a portal list already saved on any row of this action, so a
                            // newly added role inherits the portal list set earlier through the
                            // SavePortal branch.
                            string portalList = permissionsRepo.GetItems().Where(q => q.PortalId == request.PortalId && q.ActionId == action.ActionId && !String.IsNullOrWhiteSpace(q.PortalsList)).Select(q => q.PortalsList).FirstOrDefault();

                            if (permission != null)
                            {
                                permission.Included = request.Included;
                                permission.Excluded = request.Excluded;

                                permissionsRepo.UpdateItem(permission);
                            }
                            else
                            {
                                var newPermission = new PermissionsInfo
                                {
                                    ActionId = action.ActionId,
                                    ActionType = action.ActionType,
                                    PortalId = request.PortalId,
                                    RoleId = item,
                                    Included = request.Included,
                                    Excluded = request.Excluded
                                };

                                // Only a non-blank inherited list is copied; otherwise the new row
                                // keeps whatever PortalsList PermissionsInfo starts with.
                                if (!String.IsNullOrWhiteSpace(portalList))
                                {
                                    newPermission.PortalsList = portalList;
                                }

                                permissionsRepo.InsertItem(newPermission);
                            }
                        }
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(false));
                    }
                    response = new PermissionsResponse();
                    response.OK = true;
                    // Returns the rows for the action as they are after all the updates and
                    // inserts, so the grid can redraw from stored state.
                    response.PermissionsList = permissionsRepo.GetItems().Where(q => q.PortalId == request.PortalId && q.ActionId == request.ActionId).ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetPermissions(PermissionsRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // Permissions are resolved for the signed-in user and the current portal; only
                // ActionType is taken from the request.
                var response = Permissions.GetPermissions(userId, portalId, request.ActionType);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetAllPermissions(PermissionsRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // Same resolution as GetPermissions but across all actions, with nothing taken
                // from the request.
                var response = Permissions.GetAllPermissions(userId, portalId);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetPermissionByActionName(PermissionsRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // This is the lookup the guarded actions use internally, exposed so the client can
                // hide controls the server would refuse anyway.
                var response = Permissions.GetPermissionByActionName(userId, portalId, request.ActionName);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Reports OK true only for members of the current portal's administrator role. Unlike the
        /// schedule and permission writes, IsSuperUser is not checked here.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage CheckIfAdmin()
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var currentUser = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo();
                var ps = DotNetNuke.Common.Globals.GetPortalSettings();
                if (currentUser.IsInRole(ps.AdministratorRoleName))
                {
                    ret.OK = true;
                }
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Get Schedule Table Data.
        /// </summary>
        /// <param name="model">Schedule Model.</param>
        /// <returns>Schedule Model Data.</returns>
        [HttpPost]
        [DnnAuthorize]
        public JsonResult<ScheduleTableResponse> GetScheduleTableData(ScheduleResultsModel model)
        {
            // These locals are set before the try so the catch can still build a well-formed grid
            // reply.
            var data = new List<ScheduleInfo>();
            var ajaxModel = new DataTableAjaxSchedule();
            var recordsTotal = 0;
            var recordsFiltered = 0;
            try
            {
                // The search method fills the filtered and total counts through out parameters and
                // returns only the rows of the requested page.
                data = ajaxModel.YourCustomSearchFunc(model, out recordsFiltered, out recordsTotal);

                foreach (var item in data)
                {
                    // Each row gets ready-made HTML spans whose data-scheduleid carries the
                    // ScheduleId, so client click handlers know which schedule to act on.
                    item.EditButton = "<span class='glyphicon glyphicon-pencil editSchedule' data-scheduleid='" + item.ScheduleId + "' style='cursor:pointer'></span>";
                    // The active flag picks the class, scheduleDeactivate for an active row and
                    // scheduleActivate for an inactive one, along with a different background
                    // color for the round marker.
                    if (item.IsActive)
                    {
                        item.IsActiveButton = "<span class='scheduleDeactivate' data-scheduleid='" + item.ScheduleId + "' style='cursor:pointer; height: 20px; width: 20px; background-color: #66bb6a; border-radius: 50%; display: inline-block;'></span>";
                    }
                    else
                    {
                        item.IsActiveButton = "<span class='scheduleActivate' data-scheduleid='" + item.ScheduleId + "' style='cursor:pointer; height: 20px; width: 20px; background-color: #dc3545; border-radius: 50%; display: inline-block;'></span>";
                    }

                    item.LogButton = "<span class='glyphicon glyphicon-list-alt logSchedule' data-scheduleid='" + item.ScheduleId + "' style='cursor:pointer'></span>";
                    item.RemoveButton = "<span class='glyphicon glyphicon-remove removeSchedule' data-scheduleid='" + item.ScheduleId + "' style='cursor:pointer'></span>";
                }

                // draw is echoed from the request as the DataTables protocol requires, so the grid
                // can match this reply to its request.
                return Json(
                    new ScheduleTableResponse()
                    {
                        draw = model.draw,
                        recordsTotal = recordsTotal,
                        recordsFiltered = recordsFiltered,
                        data = data
                    });
            }
            catch
            {
                // Errors are swallowed without logging. If the search threw, data is still the
                // empty list, because the assignment never completed, and the grid shows no rows.
                return Json(
                       new ScheduleTableResponse()
                       {
                           draw = model.draw,
                           recordsTotal = recordsTotal,
                           recordsFiltered = recordsFiltered,
                           data = data
                       });
            }
        }

        /// <summary>
        /// Populates the Schedule for editing.
        /// </summary>
        /// <param name="request">Schedule Request.</param>
        /// <returns>Schedule Response.</returns>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateSchedule(ScheduleRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                // No access check applies here; the schedule is returned as the repository gives
                // it, including null for an unknown id.
                var schedule = this.scheduleRepo.GetItem(request.ScheduleId);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(schedule));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Activates a Schedule
        /// </summary>
        /// <param name="request">Schedule Request.</param>
        /// <returns>Schedule Response.</returns>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage ActivateSchedule(ScheduleRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var currentUser = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo();
                // Changing a schedule's state needs superuser or portal-administrator rights, the
                // same rule used by RemoveSchedule and SaveSchedule.
                if (!currentUser.IsSuperUser && !currentUser.IsInRole(DotNetNuke.Common.Globals.GetPortalSettings().AdministratorRoleName))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // An unknown ScheduleId yields a null schedule, and the property set that follows
                // throws into the catch.
                var schedule = this.scheduleRepo.GetItem(request.ScheduleId);
                schedule.IsActive = request.Activate;

                this.scheduleRepo.UpdateItem(schedule);
                ret.OK = true;

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Removes a Schedule
        /// </summary>
        /// <param name="request">Schedule Request.</param>
        /// <returns>Schedule Response.</returns>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage RemoveSchedule(ScheduleRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var currentUser = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo();
                if (!currentUser.IsSuperUser && !currentUser.IsInRole(DotNetNuke.Common.Globals.GetPortalSettings().AdministratorRoleName))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // The delete is keyed by id alone; the reply reports OK as soon as the call
                // returns.
                this.scheduleRepo.DeleteItem(request.ScheduleId);
                ret.OK = true;

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Updates an existing schedule from the edit form. It loads the schedule by id, overwrites
        /// its dates, active flag, days and repeat settings, and writes it back in one UpdateItem
        /// call.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveSchedule(ScheduleRequest request)
        {
            var ret = new AddEditResponse();
            ret.OK = false;
            try
            {
                var currentUser = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo();
                if (!currentUser.IsSuperUser && !currentUser.IsInRole(DotNetNuke.Common.Globals.GetPortalSettings().AdministratorRoleName))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                var schedule = this.scheduleRepo.GetItem(request.ScheduleId);

                // With a start time, the date and time are combined with the + operator and
                // NextStart is set to the same moment. Without one, only StartingDate changes and
                // NextStart keeps its stored value.
                if (request.StartTime != null)
                {
                    schedule.StartingDate = request.StartingDate + request.StartTime;
                    schedule.NextStart = request.StartingDate + request.StartTime;
                }
                else
                {
                    schedule.StartingDate = request.StartingDate;
                }

                // The end is built the same way as the start but never touches NextStart.
                if (request.EndTime != null)
                {
                    schedule.EndingDate = request.EndingDate + request.EndTime;
                }
                else
                {
                    schedule.EndingDate = request.EndingDate;
                }

                schedule.IsActive = request.Activate;

                // The days are stored as one string with a comma after each item. For example,
                // ["Mon", "Wed"] becomes "Mon,Wed,", and an empty list becomes "".
                var daysOfWeek = "";

                // A null DaysOfWeek makes this call fail and the save ends in the catch, with the
                // schedule loaded but not updated.
                if (request.DaysOfWeek.Count() > 0)
                {
                    foreach (var item in request.DaysOfWeek)
                    {
                        daysOfWeek = daysOfWeek + item + ",";
                    }
                }

                schedule.DaysOfWeek = daysOfWeek;
                schedule.SpecifyWhen = request.SpecifyWhen;
                schedule.NumberRepeat = request.NumberRepeat;
                schedule.RepeatPeriod = request.RepeatPeriod;
                this.scheduleRepo.UpdateItem(schedule);

                ret.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        /// <summary>
        /// Get Schedule Log Table Data.
        /// </summary>
        /// <param name="model">Schedule Log Model.</param>
        /// <returns>Schedule Log Model Data.</returns>
        [HttpPost]
        [DnnAuthorize]
        public JsonResult<ScheduleLogTableResponse> GetScheduleLogTableData(SchedulerLogResultsModel model)
        {
            var data = new List<ScheduleLogInfo>();
            var ajaxModel = new DataTableAjaxScheduleLog();
            var recordsTotal = 0;
            var recordsFiltered = 0;
            try
            {
                // Same paging contract as the schedule grid: the page rows are returned and both
                // counts come back through out parameters.
                data = ajaxModel.YourCustomSearchFunc(model, out recordsFiltered, out recordsTotal);

                return Json(
                    new ScheduleLogTableResponse()
                    {
                        draw = model.draw,
                        recordsTotal = recordsTotal,
                        recordsFiltered = recordsFiltered,
                        data = data
                    });
            }
            catch
            {
                // As with the schedule grid, failures are swallowed and the grid receives the
                // initial empty row list.
                return Json(
                       new ScheduleLogTableResponse()
                       {
                           draw = model.draw,
                           recordsTotal = recordsTotal,
                           recordsFiltered = recordsFiltered,
                           data = data
                       });
            }
        }

        /// <summary>
        /// Creates req.Amount test users in req.PortalId, named using req.Prefix, and reports how
        /// many were actually added.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GenerateUsers(GenerateUsersRequest req)
        {
            AddEditResponse ret = new AddEditResponse();
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                // Requires an included "Enable User Generator" permission for the current user in
                // the current portal.
                if (Permissions.GetPermissionByActionName(userId, portalId, "Enable User Generator").Where(q => q.Included).FirstOrDefault() == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }
                // OK is false from here on, so an exception inside the loop leaves the reply
                // marked as failed with ex.Message in Message.
                ret.OK = false;

                int usersAdded = 0;
                var userGenerator = new GenerateUsers()
                {
                    Amount = req.Amount,
                    Prefix = req.Prefix,
                    PortalId = req.PortalId
                };

                // An Amount of zero or less skips the loop and reports "0 users(s) added" with OK
                // true.
                for (var i = 0; i < userGenerator.Amount; i++)
                {
                    // Each call gets the running index, the prefix, the digit count of Amount (3
                    // for an Amount of 250) and the target portal. Only calls that return true are
                    // counted, so failed users are skipped silently.
                    if (userGenerator.GenerateUser(i, userGenerator.Prefix, userGenerator.Amount.ToString().Length, userGenerator.PortalId))
                    {
                        usersAdded++;
                    }
                }

                ret.OK = true;
                ret.Message = usersAdded.ToString() + " users(s) added";
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                ret.Message = ex.Message;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
        }

        /// <summary>
        /// Switches the session to another user found by username, email or id, after checking the
        /// "Enable User Switcher" permission. Failures and lookup misses are reported in Message,
        /// not ErrorMessage.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SwitchUser(UserSwitcherRequest request)
        {
            AddEditResponse ret = new AddEditResponse();
            try
            {
                var userId = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
                var portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
                if (Permissions.GetPermissionByActionName(userId, portalId, "Enable User Switcher").Where(q => q.Included).FirstOrDefault() == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                DotNetNuke.Entities.Users.UserInfo usr = null;
                // An unknown DataType matches no case and leaves usr null, which gets the same
                // "select user" message as a failed lookup.
                switch (request.DataType)
                {
                    case "byUserName":
                        // The username lookup takes no portal id, while the email and id lookups
                        // use request.PortalId.
                        usr = UserController.GetUserByName(request.TxtInfo);
                        break;

                    case "byEmail":
                        usr = UserController.GetUserByEmail(request.PortalId, request.TxtInfo);
                        break;

                    case "byUserId":
                        // A non-numeric TxtInfo makes Convert.ToInt32 throw, and the exception
                        // text reaches the client through the catch.
                        usr = UserController.GetUserById(request.PortalId, Convert.ToInt32(request.TxtInfo));
                        break;
                }

                if (usr == null)
                {
                    ret.Message = "Please select user from list.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                string errorMessage = "";

                // Passes the current portal settings, the target user, and the caller's superuser
                // flag and id from the controller's UserInfo. Utils.SwitchToUser decides whether
                // the switch is allowed and reports why not through errorMessage.
                if (Utils.SwitchToUser(PortalSettings, usr, UserInfo.IsSuperUser, UserInfo.UserID, out errorMessage))
                {
                    ret.OK = true;
                }
                else
                {
                    ret.Message = errorMessage;
                }
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                ret.Message = ex.Message;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetUsersList(UserSwitcherRequest request)
        {
            AddEditResponse ret = new AddEditResponse();
            try
            {
                var usersList = new List<string>();
                // The lookup runs on DataType, TxtInfo and PortalId, and the resulting list of
                // strings is serialized directly for the client's suggestion list.
                usersList = ZalneLix.UMS_Pro.Tools.Utils.GetListOfUserData(request.DataType, request.TxtInfo, request.PortalId);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(usersList));
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                ret.Message = ex.Message;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
        }

        /// <summary>
        /// Guards the table names that are concatenated into SQL by PopulateExportColumns and
        /// PopulateCustomTable.
        /// </summary>
        private static string SafeTableName(string tableName)
        {
            // The name must be one or more word characters, dots, square brackets or curly braces
            // and nothing else. So "dbo.[Orders]" and the {databaseOwner}{objectQualifier} tokens
            // pass, while anything with spaces, quotes or semicolons, an empty string, or null
            // throws ArgumentException.
            if (tableName == null || !Regex.IsMatch(tableName, @"^[\w\.\[\]\{\}]+$"))
            {
                throw new ArgumentException("Invalid table name.");
            }
            // An accepted name is returned unchanged, with no quoting or trimming added.
            return tableName;
        }
    }
}
