/*
 * Serves three authenticated GET endpoints that return one page of audit history in the shape a
 * DataTables-style grid expects. Each action reads draw, start, length and auditPortal from the
 * raw query string and turns start and length into a page number. It asks the data provider for
 * that page of role, profile or user audit rows and flattens each row into an ordered string
 * array. The arrays are returned as a serialized JSON object with draw, recordsTotal,
 * recordsFiltered and data. Any failure inside the try block is logged and answered with a bare
 * 500.
 */
using ZalneLix.UMS.DAL;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data;

namespace ZalneLix.UMS.Services
{
    /// <summary>
    /// Web API controller whose actions share no state, so each request is handled on its own.
    /// </summary>
    public class UMSController : DnnApiController
    {
        /// <summary>
        /// Returns one page of user-role audit rows; the settings parameter is not read, and all
        /// inputs come from the query string.
        /// </summary>
        [DnnAuthorize()]
        [HttpGet]
        public HttpResponseMessage GetRolesAudit(Hashtable settings)
        {
            var i = 0;
            // The query string is read from HttpContext.Current, so these actions depend on
            // running under ASP.NET with a live HttpContext.
            var request = HttpContext.Current.Request;
            var drawQS = request.QueryString["draw"];
            // Integer division turns the row offset into a page index, for example start=20 and
            // length=10 give page 2. This runs before the try block, so a missing or non-numeric
            // start or length, or a length of 0, throws outside the handler below.
            var pageNoQs = int.Parse(request.QueryString["start"]) / int.Parse(request.QueryString["length"]);
            var numberRecordsToReturnQS = int.Parse(request.QueryString["length"]);
            var totRecsQS = "DATA";
            // Convert.ToInt32 below maps a missing auditPortal to 0; a non-numeric value throws
            // inside the try and yields a 500.
            var auditPortalQS = request.QueryString["auditPortal"];
            var data = new DAL.SqlDataProvider();

            try
            {
                // Passes the page size, the page index, a literal "DATA" and four empty strings.
                // The out parameter receives the full match count rather than the count of this
                // page.
                DataRowCollection rows = DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleGetAllSearch(
                numberRecordsToReturnQS, pageNoQs, out int totalRecords, 
                    totRecsQS
                    ,""
                    ,""
                    , ""
                    ,""
                    , Convert.ToInt32(auditPortalQS)
                ).Rows;

                var OT = new List<string[]>();
                for (i = 0; i < rows.Count; i++)
                {
                    // Column order is the grid's column order: user, role, added flag, date, then
                    // modifier.
                    var innerOT = new List<string>
                    {
                        rows[i]["UserName"].ToString(),
                        rows[i]["roleName"].ToString(),
                        rows[i]["isRoleAdded"].ToString(),
                        rows[i]["LastModifiedOnDate"].ToString(),
                        rows[i]["LastModifiedByuserName"].ToString()
                    };

                    OT.Add(innerOT.ToArray());
                }

                var iRowTot = totalRecords;
                var iFilterTot = totalRecords;
                // Echoes draw back as an integer string so the client can match replies to
                // requests. If draw is absent it becomes "1", and "07" becomes "7".
                var drawQSint = string.IsNullOrEmpty(drawQS) ? "1" : int.Parse(drawQS).ToString();
                // Both totals use the same count because no search filter is applied.
                var tempUsersPagedAccordingly = new { draw = drawQSint, recordsTotal = iRowTot, recordsFiltered = iFilterTot, data = OT.ToArray() };
                // The object is serialized to a string first, and that string is what content
                // negotiation writes as the body.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(tempUsersPagedAccordingly));
            
            }
            catch (Exception exc)
            {
                // The exception is logged through the platform's logger, and the client receives
                // only the status code.
                Exceptions.LogException(exc);
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Same flow as GetRolesAudit but over profile property changes, with six columns per row.
        /// </summary>
        [DnnAuthorize()]
        [HttpGet]
        public HttpResponseMessage GetProfilesAudit(Hashtable settings)
        {
            var i = 0;
            var request = HttpContext.Current.Request;
            var drawQS = request.QueryString["draw"];
            var pageNoQs = int.Parse(request.QueryString["start"]) / int.Parse(request.QueryString["length"]);
            var numberRecordsToReturnQS = int.Parse(request.QueryString["length"]);
            var totRecsQS = "DATA";
            var auditPortalQS = request.QueryString["auditPortal"];
            var data = new DAL.SqlDataProvider();

            try
            {
                DataRowCollection rows = DataProvider.Instance().ZalneLix_UMS_Audit_ProfileAllSearch(
                numberRecordsToReturnQS, pageNoQs, out int totalRecords,
                    totRecsQS
                    , ""
                    , ""
                    , ""
                    , ""
                    , Convert.ToInt32(auditPortalQS)
                ).Rows;

                var OT = new List<string[]>();
                for (i = 0; i < rows.Count; i++)
                {
                    // Order is user, property, old value, new value, modifier, date; the modifier
                    // comes before the date here, unlike the role audit.
                    var innerOT = new List<string>
                    {
                        rows[i]["UserName"].ToString(),
                        rows[i]["PropertyName"].ToString(),
                        rows[i]["PropertyValueOld"].ToString(),
                        rows[i]["PropertyValueNew"].ToString(),
                        rows[i]["LastModifiedByuserName"].ToString(),
                        rows[i]["LastModifiedOnDate"].ToString()
                    };

                    OT.Add(innerOT.ToArray());
                }

                var iRowTot = totalRecords;
                var iFilterTot = totalRecords;

                var drawQSint = string.IsNullOrEmpty(drawQS) ? "1" : int.Parse(drawQS).ToString();

                var tempUsersPagedAccordingly = new { draw = drawQSint, recordsTotal = iRowTot, recordsFiltered = iFilterTot, data = OT.ToArray() };
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(tempUsersPagedAccordingly));

            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }            
            
        }

        /// <summary>
        /// Same flow over changes to user fields, with six columns per row.
        /// </summary>
        [DnnAuthorize()]
        [HttpGet]
        public HttpResponseMessage GetUsersAudit(Hashtable settings)
        {
            var i = 0;
            var request = HttpContext.Current.Request;
            var drawQS = request.QueryString["draw"];
            // As in the other actions, a length of 0 or missing paging values throws here, before
            // the try block.
            var pageNoQs = int.Parse(request.QueryString["start"]) / int.Parse(request.QueryString["length"]);
            var numberRecordsToReturnQS = int.Parse(request.QueryString["length"]);
            var totRecsQS = "DATA";
            var auditPortalQS = request.QueryString["auditPortal"];
            var data = new DAL.SqlDataProvider();
            try
            {
                DataRowCollection rows = DataProvider.Instance().ZalneLix_UMS_Audit_UsersGetAllSearch(
                numberRecordsToReturnQS, pageNoQs, out int totalRecords,
                    totRecsQS
                    , ""
                    , ""
                    , ""
                    , ""
                    , Convert.ToInt32(auditPortalQS)
                ).Rows;

                var OT = new List<string[]>();
                for (i = 0; i < rows.Count; i++)
                {
                    // Order is user, field, old value, new value, modifier, date, matching the
                    // profile audit layout.
                    var innerOT = new List<string>
                    {
                        rows[i]["UserName"].ToString(),
                        rows[i]["FieldName"].ToString(),
                        rows[i]["FieldValueOld"].ToString(),
                        rows[i]["FieldValueNew"].ToString(),
                        rows[i]["LastModifiedByuserName"].ToString(),
                        rows[i]["LastModifiedOnDate"].ToString()
                    };

                    OT.Add(innerOT.ToArray());
                }

                var iRowTot = totalRecords;
                var iFilterTot = totalRecords;

                var drawQSint = string.IsNullOrEmpty(drawQS) ? "1" : int.Parse(drawQS).ToString();

                var tempUsersPagedAccordingly = new { draw = drawQSint, recordsTotal = iRowTot, recordsFiltered = iFilterTot, data = OT.ToArray() };
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(tempUsersPagedAccordingly));

            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }
        }
    }
}
