/*
 * Serves a server-side DataTables request for the people grid. The module's "UserData" option
 * decides where rows come from: portal user accounts when it is "dnn", or the module's own people
 * records otherwise. A search helper supplies one page of rows plus the filtered and total counts.
 * Each row then gets display fields and HTML action-button markup before it is returned as a
 * draw/recordsTotal/recordsFiltered/data response. Every value placed inside an HTML attribute
 * passes through EncodeAttributeValue, and any exception still yields a well-formed response
 * rather than an error status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Results;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Web.Api;


namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// POST endpoint for any authenticated user. The model carries the DataTables paging and
        /// search state plus CurrentModuleId, which selects the module options read below.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public JsonResult<Domain.DataTableResponse> GetDataTable(Models.DataTableDnnModel model)
        {
            // These are declared before the try so the catch block can return them; they stay
            // empty and zero if the failure happens before the search runs.
            var records = new List<dynamic>();
            var ajax= new DataTableAjax();
            int filteredRecords = 0;
            int totalRecords = 0;
            var data = new DataTableGetDnn();
            try
            {
                // A "UserData" value of "dnn" means rows describe portal user accounts; any other
                // value uses the module's own people records.
                if (globalOptionsRepo.GetOption(model.CurrentModuleId, "UserData").Value == "dnn")
                {
                    // The portal id is taken from the current portal settings and overwrites
                    // whatever the client sent, so the search and the user lookups stay within
                    // this portal.
                    model.PortalId = PortalSettings.PortalId;

                    // The stored role filter option is handed to the search on the model, as
                    // stored.
                    var rolesId = globalOptionsRepo.GetOption(model.CurrentModuleId, "UsersRoleFilterName").Value;
                    model.RolesIds = rolesId;
                    // Returns the current page of rows as dynamic objects and sets both counts
                    // through the out parameters.
                    records = data.YourCustomSearchFunc(model, out filteredRecords, out totalRecords);

                    // Definitions are loaded once, outside the loop; every row gets one member per
                    // profile property definition of this portal.
                    var customFields = DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(model.PortalId, true, false);
                    foreach (var user in records)
                    {
                        // Each row is re-read as a full user by the UserId the search returned. A
                        // row whose user is not found keeps only the search's fields and gets no
                        // buttons.
                        DotNetNuke.Entities.Users.UserInfo dnnUser = DotNetNuke.Entities.Users.UserController.GetUserById(model.PortalId, user.UserId);
                        if (dnnUser != null)
                        {
                            // Loads the profile so the property lookups and PhotoURL below read
                            // filled values.
                            DotNetNuke.Entities.Profile.ProfileController.GetUserProfile(ref dnnUser);
                            // Composite key of user id and portal id, e.g. "12_0" for user 12 in
                            // portal 0.
                            user.UserIdWithPortalId = user.UserId + "_" + model.PortalId;
                            user.UserName = dnnUser.Username;
                            user.AffiliateId = dnnUser.AffiliateID;
                            user.CreatedByUserID = dnnUser.CreatedByUserID;
                            // Dates become short date strings in the server's current culture, so
                            // the grid receives text rather than date values.
                            user.CreatedOnDate = dnnUser.CreatedOnDate.ToShortDateString();
                            user.Email = dnnUser.Email;
                            user.DisplayName = dnnUser.DisplayName;
                            user.IsAuthorized= dnnUser.Membership.Approved;
                            user.IsDeleted = dnnUser.Membership.IsDeleted;
                            user.LastActiveDate = dnnUser.Membership.LastActivityDate.ToShortDateString();
                            user.LastIPAddress = dnnUser.LastIPAddress;
                            user.LastModifiedOnDate = dnnUser.LastModifiedOnDate.ToShortDateString();
                            user.LowerEmail = dnnUser.Email.ToLower();
                            user.LastLockOutDate = dnnUser.Membership.LastLockoutDate.ToShortDateString();
                            user.LastLoginDate = dnnUser.Membership.LastLoginDate.ToShortDateString();
                            user.LastPasswordChange = dnnUser.Membership.LastPasswordChangeDate.ToShortDateString();
                            // Each definition becomes a row member named after the property. Blank
                            // or missing values become "", so every row carries the same set of
                            // columns for the grid.
                            foreach (DotNetNuke.Entities.Profile.ProfilePropertyDefinition field in customFields)
                            {
                                var dnnProfileField = dnnUser.Profile.GetProperty(field.PropertyName);
                                if (dnnProfileField != null && !String.IsNullOrWhiteSpace(dnnProfileField.PropertyValue))
                                {
                                    Utils.AddProperty(user, field.PropertyName, dnnProfileField.PropertyValue);

                                }
                                else
                                {
                                    Utils.AddProperty(user, field.PropertyName, "");
                                }
                            }
                            user.FirstName = dnnUser.FirstName;
                            user.LastName = dnnUser.LastName;
                            // The edit link appends
                            // /edituserid/{id}/editportalid/{portal}/editmoduleid/{module} to the
                            // page URL from the request. For example, Url "/people", user 12,
                            // portal 0 and module 345 give
                            // "/people/edituserid/12/editportalid/0/editmoduleid/345" before
                            // encoding.
                            user.EditButton = "<a href='" + EncodeAttributeValue(model.Url + "/edituserid/" + user.UserId + "/editportalid/" + model.PortalId + "/editmoduleid/" + model.CurrentModuleId) + "'><span class='glyphicon glyphicon-pencil editUser' userId='" + EncodeAttributeValue(user.UserId) + "' style='cursor:pointer'></span></a>";
                            user.RemoveButton = "<span class='glyphicon glyphicon-remove removePeople' data-peopleid='" + EncodeAttributeValue(user.UserId) + "' style='cursor:pointer'></span>";
                            user.Photo = "<img src='" + EncodeAttributeValue(dnnUser.Profile.PhotoURL) + "' style='max-width: 50px !important;'>";
                            user.GalleryButton = "<span class='glyphicon glyphicon-picture editGallery' data-peopleid='" + EncodeAttributeValue(user.UserId) + "'  data-name='" + EncodeAttributeValue(user.FirstName + " " + user.LastName) + "' style='cursor:pointer'></span>";
                            user.FilesButton = "<span class='glyphicon glyphicon-file editFiles' data-peopleid='" + EncodeAttributeValue(user.UserId) + "'  data-name='" + EncodeAttributeValue(user.FirstName + " " + user.LastName) + "' style='cursor:pointer'></span>";
                        }
                    }
                    return Json(new Domain.DataTableResponse
                    {
                        draw = model.draw,
                        recordsTotal = totalRecords,
                        recordsFiltered = filteredRecords,
                        data = records
                    });
                    
                }
                else
                {
                    // In the non-"dnn" branch, rows are the module's own records keyed by
                    // PeopleId. Here the edit button is a plain span for the client script to
                    // handle, not a link.
                    records = ajax.YourCustomSearchFunc(model, out filteredRecords, out totalRecords);
                    foreach (dynamic item in records)
                    {
                        item.EditButton = "<span class='glyphicon glyphicon-pencil editPeople' data-peopleid='" + EncodeAttributeValue(item.PeopleId) + "' style='cursor:pointer'></span>";
                        item.RemoveButton = "<span class='glyphicon glyphicon-remove removePeople' data-peopleid='" + EncodeAttributeValue(item.PeopleId) + "' style='cursor:pointer'></span>";
                        // The stored photo path is wrapped in an img tag, so from here on Photo
                        // holds markup rather than a URL.
                        item.Photo = "<img src='" + EncodeAttributeValue(item.Photo) + "' style='max-width: 50px !important;'>";
                        item.GalleryButton = "<span class='glyphicon glyphicon-picture editGallery' data-peopleid='" + EncodeAttributeValue(item.PeopleId) + "'  data-name='" + EncodeAttributeValue(item.FirstName + " " + item.LastName) + "' style='cursor:pointer'></span>";
                        item.FilesButton = "<span class='glyphicon glyphicon-file editFiles' data-peopleid='" + EncodeAttributeValue(item.PeopleId) + "'  data-name='" + EncodeAttributeValue(item.FirstName + " " + item.LastName) + "' style='cursor:pointer'></span>";
                    }
                    return Json(new Domain.DataTableResponse
                    {
                        draw = model.draw,
                        recordsTotal = totalRecords,
                        recordsFiltered = filteredRecords,
                        data = records
                    });
                }

            }
            catch (Exception)
            {
                // A failure returns the same response shape with whatever rows and counts were
                // filled so far; the exception is discarded without logging.
                return Json(new Domain.DataTableResponse
                {
                    draw = model.draw,
                    recordsTotal = totalRecords,
                    recordsFiltered = filteredRecords,
                    data = records
                });
            }
        }

        /// <summary>
        /// Converts any value with Convert.ToString, so null becomes an empty string, then
        /// HTML-encodes it so quotes, angle brackets and ampersands become entities inside the
        /// single-quoted attributes.
        /// </summary>
        private static string EncodeAttributeValue(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
