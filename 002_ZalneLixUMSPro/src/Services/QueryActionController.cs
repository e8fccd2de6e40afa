/*
 * Serves a DNN web API for stored SQL queries and the actions built on them. It saves, lists,
 * deletes and runs both, and it supplies the role and schedule data that an action needs. Every
 * endpoint is a POST behind DnnAuthorize. Each one reads the current portal and user, checks one
 * or more named module permissions, then calls the query, action or schedule repository and the
 * Utils helpers. Actions point at a query by QueryId, so a query cannot be deleted while an action
 * uses it, and deleting an action removes its schedule first. Every outcome, including denial and
 * exceptions, returns HTTP 200 with a JSON string body.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.ApplicationBlocks.Data;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using Permissions = ZalneLix.UMS_Pro.Tools.Permissions;
using Utils = ZalneLix.UMS_Pro.Tools.Utils;
using QAA = ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Tools;

namespace ZalneLix.UMS_Pro.Services
{
    /// <summary>
    /// Each endpoint builds its own response object, so the three repositories are the only state
    /// the controller holds between calls.
    /// </summary>
    public class QueryActionController : DnnApiController
    {
        /// <summary>
        /// Root of the module's service URL under DesktopModules. Because it is a const, any code
        /// that reads it gets the value fixed in at compile time.
        /// </summary>
        public const string ServicePath = "/DesktopModules/ZalneLix.UMS_Pro/API/ZalneLixUMSPro";

        /// <summary>
        /// Query store: it looks up items by QueryId, checks names for clashes, and gives the
        /// action endpoints an action's SQL text.
        /// </summary>
        private readonly IQueriesRepository queryRepo;
        private readonly IActionsRepository actionRepo;
        /// <summary>
        /// Schedule store, searched by ActionId here. SaveAction writes schedules through
        /// Utils.ScheduleSave, not through this field.
        /// </summary>
        private readonly IScheduleRepository scheduleActionRepo;

        /// <summary>
        /// Web API creates a new controller for each request, so each call works with fresh
        /// repository instances built here.
        /// </summary>
        public QueryActionController()
        {
            this.queryRepo = new QueriesRepository();
            this.actionRepo = new ActionsRepository();
            this.scheduleActionRepo = new ScheduleRepository();
        }

        /// <summary>
        /// Used by the read-only endpoints that accept several alternative permissions, where one
        /// matching permission is enough.
        /// </summary>
        private bool HasAnyPermission(params string[] actionNames)
        {
            int portalId = Globals.GetPortalSettings().PortalId;
            int loginUser = UserController.Instance.GetCurrentUserInfo().UserID;
            // Any stops at the first name whose lookup yields an entry with Included true. For
            // example, a user holding only "Query Execute" passes the three-name check in
            // GetAllQueries on the second lookup, and the third name is never queried. An empty
            // list returns false.
            return actionNames.Any(name => Permissions.GetPermissionByActionName(loginUser, portalId, name).Where(q => q.Included == true).FirstOrDefault() != null);
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage SaveQuery(QAA.QueryRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;
            try
            {
                PortalSettings portalSettings = Globals.GetPortalSettings();
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                int portalId = portalSettings.PortalId;
                int loginUser = currentUser.UserID;

                // Only "Query Add/Edit/Delete" allows saving. A missing or non-included entry
                // returns OK false with HTTP 200, not an error status, so clients must read OK.
                var permissions = Permissions.GetPermissionByActionName(loginUser, portalId, "Query Add/Edit/Delete").Where(q => q.Included == true).FirstOrDefault();

                if (permissions == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // A QueryId above zero means an edit of an existing query; zero or a negative
                // value creates a new one.
                if (request.QueryId > 0)
                {
                    Queries queryItem = queryRepo.GetItem(request.QueryId);

                    // The clash test lets a query keep its own name. Saving query "A" as "A"
                    // passes because the stored name matches, while renaming it to "B" fails if
                    // any query is already named "B". Name clashes are reported in Message, not
                    // ErrorMessage.
                    if (queryRepo.CheckIfQueryWithNameExist(request.QueryName) && queryItem.QueryName != request.QueryName)
                    {
                        ret.Message = "Query with that name: '" + request.QueryName + "' already exist, please use another name.";
                        ret.OK = false;
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                    }
                    queryItem.QueryName = request.QueryName;
                    queryItem.QueryText = request.QueryText;
                    queryItem.QueryDescription = request.QueryDescription;

                    // Only name, text and description are overwritten; any other stored fields of
                    // the item keep their values.
                    queryRepo.UpdateItem(queryItem);
                }
                else
                {
                    // A new query must have a name that no existing query uses.
                    if (queryRepo.CheckIfQueryWithNameExist(request.QueryName))
                    {
                        ret.Message = "Query with that name: '" + request.QueryName + "' already exist, please use another name.";
                        ret.OK = false;
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                    }

                    Queries queryItem = new Queries();

                    queryItem.QueryName = request.QueryName;
                    queryItem.QueryText = request.QueryText;
                    queryItem.QueryDescription = request.QueryDescription;

                    queryRepo.InsertItem(queryItem);
                }

                ret.OK = true;
            }
            catch (Exception exc)
            {
                // Any throw, such as a failed lookup or save, becomes OK false with the exception
                // text in ErrorMessage, after it is logged through DNN's exception service.
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
            }
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage DeleteQuery(QAA.QueryRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;

            try
            {
                PortalSettings portalSettings = Globals.GetPortalSettings();
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                int portalId = portalSettings.PortalId;
                int loginUser = currentUser.UserID;

                var permissions = Permissions.GetPermissionByActionName(loginUser, portalId, "Query Add/Edit/Delete").Where(q => q.Included == true).FirstOrDefault();

                if (permissions == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // Deletion is refused while any action references this QueryId. Only the first
                // such action is named in the message, even when several actions use the query.
                var actionItem = actionRepo.GetItems().Where(q => q.QueryId == request.QueryId).FirstOrDefault();

                if (actionItem != null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "Action with name: " + actionItem.ActionName + " has attached this query, please change query in this Action to be able to delete this query.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // The item is loaded first because DeleteItem takes the entity rather than an id.
                Queries item = queryRepo.GetItem(request.QueryId);
                queryRepo.DeleteItem(item);
                ret.OK = true;
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));

            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage GetAllQueries()
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;
            try
            {
                // Listing is allowed to anyone who may edit queries, execute queries, or edit
                // actions.
                if (!HasAnyPermission("Query Add/Edit/Delete", "Query Execute", "Actions Add/Edit/Duplicate/Delete"))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                var items = queryRepo.GetItems();
                // On success the body is the raw list of queries, but denial or failure returns an
                // AddEditResponse, so clients must tell the two shapes apart.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(items));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage GetQueryInfo(QAA.QueryRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();

            ret.OK = false;

            try
            {
                if (!HasAnyPermission("Query Add/Edit/Delete", "Query Execute", "Actions Add/Edit/Duplicate/Delete"))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                Queries item = queryRepo.GetItem(request.QueryId);
                // The same two-shape rule applies: a Queries object on success, an AddEditResponse
                // on denial or error.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(item));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage ExecuteQuery(QAA.QueryRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;
            try
            {
                PortalSettings portalSettings = Globals.GetPortalSettings();
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                int portalId = portalSettings.PortalId;
                int loginUser = currentUser.UserID;

                // Running a query needs "Query Execute" only, which is separate from the edit
                // permission.
                var permissions = Permissions.GetPermissionByActionName(loginUser, portalId, "Query Execute").Where(q => q.Included == true).FirstOrDefault();

                if (permissions == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                Queries item = queryRepo.GetItem(request.QueryId);
                // The request carries only the id, so what runs is the QueryText as saved, passed
                // unchanged to Utils.ExecuteSql.
                var result = Utils.ExecuteSql(item.QueryText);

                // The result table is rendered to HTML with "queryTableResult" as the second
                // argument and returned as markup in Message, not as structured data.
                ret.Message = Utils.ConvertDataTableToHTML(result, "queryTableResult");
                ret.OK = true;
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));

            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage QualifierInfo()
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();

            ret.OK = false;

            try
            {
                // Reads the database object qualifier from DNN's data provider.
                var myQualifier = DataProvider.Instance().ObjectQualifier;

                // A blank qualifier leaves OK false with no ErrorMessage. So here OK false with an
                // empty ErrorMessage means no qualifier is set, while a filled ErrorMessage means
                // an exception.
                if (!string.IsNullOrWhiteSpace(myQualifier))
                {
                    ret.Message = myQualifier;
                    ret.OK = true;
                }
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage SaveAction(QAA.ActionRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();

            ret.OK = false;

            try
            {
                PortalSettings portalSettings = Globals.GetPortalSettings();
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                int portalId = portalSettings.PortalId;
                int loginUser = currentUser.UserID;

                // Saving, copying and editing actions all need "Actions
                // Add/Edit/Duplicate/Delete".
                var permissions = Permissions.GetPermissionByActionName(loginUser, portalId, "Actions Add/Edit/Duplicate/Delete").Where(q => q.Included == true).FirstOrDefault();

                if (permissions == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // The value from Utils.PortalGroup replaces the incoming portal id before any
                // branch runs, so every stored action gets that mapped value.
                request.PortalId = Utils.PortalGroup(request.PortalId);
                if (request.ActionId > 0)
                {
                    Actions actionItem = actionRepo.GetItem(request.ActionId);

                    // Same name rule as queries: an action may keep its own name, but it cannot
                    // take a name another action already has.
                    if (actionRepo.CheckIfActionWithNameExist(request.ActionName) && actionItem.ActionName != request.ActionName)
                    {
                        ret.Message = "Action with name: '" + request.ActionName + "' already exist, please use another name.";
                        ret.OK = false;
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                    }

                    // Every editable field is overwritten from the request, including QueryId, so
                    // an edit can attach the action to a different query. AllowDeleteAdmin maps to
                    // DeleteAdmins, and RolesToRemove and RolesToSet map to the RoleIds fields.
                    actionItem.ActionName = request.ActionName;
                    actionItem.FromEmail = request.FromEmail;
                    actionItem.ToEmail = request.ToEmail;
                    actionItem.CCEmail = request.CCEmail;
                    actionItem.BCCEmail = request.BCCEmail;
                    actionItem.SubjectEmail = request.SubjectEmail;
                    actionItem.BodyEmail = request.BodyEmail;

                    actionItem.NotifyUser = request.NotifyUser;
                    actionItem.DeleteAdmins = request.AllowDeleteAdmin;
                    actionItem.RoleIdsToRemove = request.RolesToRemove;
                    actionItem.RoleIdsToSet = request.RolesToSet;
                    actionItem.QueryId = request.QueryId;
                    actionItem.ChoosenAction = request.ChoosenAction;
                    actionItem.PortalId = request.PortalId;

                    actionRepo.UpdateItem(actionItem);

                    // The schedule is written only when SchedulerEnabled is true; when it is
                    // false, nothing here touches an existing schedule. The edit path identifies
                    // the action by request.ActionId.
                    if (request.SchedulerEnabled)
                    {
                        Utils.ScheduleSave(request.ActionId, 0, request.DaysOfWeek, request.StartTime, request.EndTime, request.StartingDate, request.EndingDate,
                                                request.SpecifyWhen, request.NumberRepeat, request.RepeatPeriod, "queryAction");
                    }
                }
                else
                {
                    if (actionRepo.CheckIfActionWithNameExist(request.ActionName))
                    {
                        ret.Message = "Action with name: '" + request.ActionName + "' already exist, please use another name.";
                        ret.OK = false;
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                    }

                    // An IsCopy value above zero marks a duplicate. Both branches build a new
                    // Actions record from the request fields and insert it.
                    if (request.IsCopy > 0)
                    {
                        Actions actionItem = new Actions();

                        actionItem.ActionName = request.ActionName;
                        actionItem.FromEmail = request.FromEmail;
                        actionItem.ToEmail = request.ToEmail;
                        actionItem.CCEmail = request.CCEmail;
                        actionItem.BCCEmail = request.BCCEmail;
                        actionItem.SubjectEmail = request.SubjectEmail;
                        actionItem.BodyEmail = request.BodyEmail;

                        actionItem.NotifyUser = request.NotifyUser;
                        actionItem.DeleteAdmins = request.AllowDeleteAdmin;
                        actionItem.RoleIdsToRemove = request.RolesToRemove;
                        actionItem.RoleIdsToSet = request.RolesToSet;
                        actionItem.QueryId = request.QueryId;
                        actionItem.ChoosenAction = request.ChoosenAction;
                        actionItem.PortalId = request.PortalId;

                        actionRepo.InsertItem(actionItem);

                        if (request.SchedulerEnabled)
                        {
                            // New actions pass actionItem.ActionId, read after InsertItem, to
                            // Utils.ScheduleSave.
                            Utils.ScheduleSave(actionItem.ActionId, 0, request.DaysOfWeek, request.StartTime, request.EndTime, request.StartingDate, request.EndingDate,
                                                    request.SpecifyWhen, request.NumberRepeat, request.RepeatPeriod, "queryAction");
                        }
                    }
                    else
                    {
                        Actions actionItem = new Actions();

                        actionItem.ActionName = request.ActionName;
                        actionItem.FromEmail = request.FromEmail;
                        actionItem.ToEmail = request.ToEmail;
                        actionItem.CCEmail = request.CCEmail;
                        actionItem.BCCEmail = request.BCCEmail;
                        actionItem.SubjectEmail = request.SubjectEmail;
                        actionItem.BodyEmail = request.BodyEmail;

                        actionItem.NotifyUser = request.NotifyUser;
                        actionItem.DeleteAdmins = request.AllowDeleteAdmin;
                        actionItem.RoleIdsToRemove = request.RolesToRemove;
                        actionItem.RoleIdsToSet = request.RolesToSet;
                        actionItem.QueryId = request.QueryId;
                        actionItem.ChoosenAction = request.ChoosenAction;
                        actionItem.PortalId = request.PortalId;

                        actionRepo.InsertItem(actionItem);

                        if (request.SchedulerEnabled)
                        {
                            Utils.ScheduleSave(actionItem.ActionId, 0, request.DaysOfWeek, request.StartTime, request.EndTime, request.StartingDate, request.EndingDate,
                                                    request.SpecifyWhen, request.NumberRepeat, request.RepeatPeriod, "queryAction");
                        }
                    }
                }

                // Every path that was not rejected reaches this point. OK true covers the action
                // save and, when requested, the schedule save.
                ret.OK = true;
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage GetAllActions()
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;
            try
            {
                // Either action permission, edit or execute, allows listing.
                if (!HasAnyPermission("Actions Add/Edit/Duplicate/Delete", "Actions Execute"))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                var items = actionRepo.GetItems();
                // As with queries, success returns the raw list and failure returns an
                // AddEditResponse.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(items));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage GetActionInfo(QAA.ActionRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;

            try
            {
                if (!HasAnyPermission("Actions Add/Edit/Duplicate/Delete", "Actions Execute"))
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                // Returns the stored Actions record only; the client fetches schedule data
                // separately through PopulateSchedulerInfo.
                Actions item = actionRepo.GetItem(request.ActionId);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(item));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage DeleteAction(QAA.ActionRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();
            ret.OK = false;

            try
            {
                PortalSettings portalSettings = Globals.GetPortalSettings();
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                int portalId = portalSettings.PortalId;
                int loginUser = currentUser.UserID;

                var permissions = Permissions.GetPermissionByActionName(loginUser, portalId, "Actions Add/Edit/Duplicate/Delete").Where(q => q.Included == true).FirstOrDefault();

                if (permissions == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }


                // Both records are read before anything is deleted. The schedule goes first, so if
                // the action delete then throws, the action remains without its schedule.
                Actions actionItem = actionRepo.GetItem(request.ActionId);
                // Only the first schedule with this ActionId is removed.
                ScheduleInfo scheduleInfo = scheduleActionRepo.GetItems().Where(q => q.ActionId == request.ActionId).FirstOrDefault();

                if (scheduleInfo != null)
                    scheduleActionRepo.DeleteItem(scheduleInfo);

                actionRepo.DeleteItem(actionItem);
                ret.OK = true;
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage PopulateRoles(QAA.RolesRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();

            ret.OK = false;

            try
            {
                // Roles are read for the portal named in the request, which need not be the
                // current portal.
                var roles = RoleController.Instance.GetRoles(request.PortalId);
                List<RolesPopulateResponse> result = new List<RolesPopulateResponse>();

                foreach (RoleInfo ri in roles)
                {
                    // Each RoleInfo is reduced to four fields, so only the group, name, portal and
                    // role ids reach the client.
                    result.Add(new RolesPopulateResponse { GroupId = ri.RoleGroupID, RoleName = ri.RoleName, PortalId = ri.PortalID, RoleID = ri.RoleID });
                }

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage PopulateSchedulerInfo(QAA.ActionRequest request)
        {
            QAA.AddEditResponse ret = new QAA.AddEditResponse();

            ret.OK = false;

            try
            {
                // Returns the first schedule for the action. When there is none, the body is the
                // JSON literal null rather than an error.
                var item = scheduleActionRepo.GetItems().Where(q => q.ActionId == request.ActionId).FirstOrDefault();

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(item));
            }
            catch (Exception exc)
            {
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }

        [HttpPost, DnnAuthorize]
        public HttpResponseMessage ExecuteAction(QAA.ActionRequest request)
        {
            QAA.ExecuteActionResponse ret = new QAA.ExecuteActionResponse();

            ret.OK = false;
            // This preset text stays in the response whatever actionResult turns out to be, so OK
            // is the only field that tells success from failure.
            ret.ErrorMessage = "Something went wrong, please check your Query.";

            QueryAndActions qa = new QueryAndActions();

            try
            {
                PortalSettings portalSettings = Globals.GetPortalSettings();
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                int portalId = portalSettings.PortalId;
                int loginUser = currentUser.UserID;

                // Running an action needs "Actions Execute", independent of the query permissions.
                var permissions = Permissions.GetPermissionByActionName(loginUser, portalId, "Actions Execute").Where(q => q.Included == true).FirstOrDefault();

                if (permissions == null)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }

                Actions actionItem = actionRepo.GetItem(request.ActionId);

                // A QueryId of zero or less means no query is attached, and the action is refused
                // before any SQL runs.
                if (actionItem.QueryId <= 0)
                {
                    ret.OK = false;
                    ret.ErrorMessage = "Action don't have any query attached.";
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
                }
                Queries item = queryRepo.GetItem(actionItem.QueryId);
                // The action's query runs first, and its result table is the input that
                // Utils.ExecuteAction acts on.
                var queryTable = Utils.ExecuteSql(item.QueryText);

                bool actionResult = false;
                string tableHtml = "";
                // Utils.ExecuteAction returns the message text and reports success and the
                // rendered table through out parameters, so the call always overwrites the initial
                // values set above.
                ret.Message = Utils.ExecuteAction(queryTable, actionItem, out actionResult, out tableHtml);

                ret.OK = actionResult;
                ret.TableHtml = tableHtml;

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
            catch (Exception exc)
            {
                // The exception text replaces the preset message, and the exception is logged
                // before the response is returned.
                ret.OK = false;
                ret.ErrorMessage = "Something went wrong, error message: " + exc.Message;
                Exceptions.LogException(exc);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, JsonConvert.SerializeObject(ret));
            }
        }
    }
}
