/*
 * Serves the dashboard's user statistics. Three chart endpoints pass a date range and a
 * day-or-month grouping to the users repository, and a fourth gathers four user counts. Each
 * handler first checks with CanAccessPortal that the caller may see the requested portal, then
 * replaces the id with Utils.PortalGroup's result before querying. Errors are logged and answered
 * with status 200 and a JSON body, while a refused portal gets a bare 403.
 */
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Tools;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection.Emit;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.UI;

namespace ZalneLix.UMS_Pro.Services
{
    public class DashboardController : DnnApiController
    {
        public const string ServicePath = "/DesktopModules/ZalneLix.UMS_Pro/API/ZalneLixUMSPro";
        /// <summary>
        /// One repository per controller instance, made in the constructor and shared by every
        /// handler serving that request.
        /// </summary>
        private readonly IUsersRepository usersRepo;
        public DashboardController()
        {
            usersRepo = new UsersRepository();
        }

        /// <summary>
        /// Superusers may query any portal, and everyone else only the portal of the current
        /// request. For example, a non-superuser browsing portal 0 who asks for portal 2 is
        /// refused.
        /// </summary>
        private bool CanAccessPortal(int portalId)
        {
            return UserInfo.IsSuperUser || portalId == PortalSettings.PortalId;
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage UsersChart(DashboardRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                if (!CanAccessPortal(request.PortalId))
                    return Request.CreateResponse(HttpStatusCode.Forbidden);
                // Remapping comes after the access check, so access is judged on the id the client
                // sent while the query uses the replaced one.
                request.PortalId = Utils.PortalGroup(request.PortalId);
                // Start date, end date and DayOrMonth are passed through without checks here. The
                // serialized repository result is the whole reply.
                var users = usersRepo.UsersCreatedBetweenDates(request.PortalId, request.StartDate, request.EndDate, request.DayOrMonth);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(users));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage UsersActiveChart(DashboardRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                if (!CanAccessPortal(request.PortalId))
                    return Request.CreateResponse(HttpStatusCode.Forbidden);
                request.PortalId = Utils.PortalGroup(request.PortalId);
                // Same pattern as UsersChart, asking the repository for active users in the range
                // instead of newly created ones.
                var users = usersRepo.UsersActiveBetweenDates(request.PortalId, request.StartDate, request.EndDate, request.DayOrMonth);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(users));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage UsersActivePercChart(DashboardRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                if (!CanAccessPortal(request.PortalId))
                    return Request.CreateResponse(HttpStatusCode.Forbidden);
                request.PortalId = Utils.PortalGroup(request.PortalId);
                // Same pattern again, returning whatever the repository's percentage query
                // produces for the range.
                var users = usersRepo.UsersActivePercBetweenDates(request.PortalId, request.StartDate, request.EndDate, request.DayOrMonth);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(users));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage CountInformations(DashboardRequest request)
        {
            // DashboardResponse is filled field by field. If one count throws, the exception is
            // logged and the reply still carries the counts set before it, with the rest left at
            // their defaults.
            DashboardResponse response = new DashboardResponse();
            try
            {
                if (!CanAccessPortal(request.PortalId))
                    return Request.CreateResponse(HttpStatusCode.Forbidden);
                request.PortalId             = Utils.PortalGroup(request.PortalId);
                response.AdminUsers          = usersRepo.CountAdmins(request.PortalId);
                response.LockedOutUsers      = usersRepo.CountLockOutUsers(request.PortalId);
                response.SuperUsers          = usersRepo.CountSuperUsers(request.PortalId);
                response.UnauthorizedUsers   = usersRepo.CountUnauthorizedUsers(request.PortalId);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
    }
}
