/*
 * Serves the rows for a server-side data table of people, drawn from one of two sources chosen by
 * the module's UserData option: DNN portal users when it is "dnn", otherwise the module's own
 * people records. Each branch runs a search helper that returns one page of rows as dynamic
 * objects, along with filtered and total counts. It then changes every row in place, adding HTML
 * snippets for the edit, detail, gallery, map and files actions, each switched on by a per-module
 * option read through globalOptionsRepo. The DNN branch also copies account, membership and all
 * portal profile properties onto each row. Both branches, and the failure path, wrap the rows and
 * counts in a DataTableResponse.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Entities.Profile;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using System.Web.Http.Results;
using System.Dynamic;
using System.Collections;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Anonymous callers may use this, and it never reports failure through the status code:
        /// any exception falls to the catch below, which still returns a JsonResult with the draw
        /// value echoed and whatever rows and counts existed. Settings are read again from
        /// model.CurrentModuleId on every use. The search helpers fill count (rows after filtering)
        /// and countAll (rows before filtering) through out parameters.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public JsonResult<DataTableResponse> GetPeopleDataTable(DataTableDnnModel model)
        {

            // Starts empty so that an exception thrown before any search still returns an empty
            // data array.
            var dataTableResponseList = new List<object>();


            var peopleSource = new DataTableGetPeople();

            // Both counts start at zero and keep that value in the catch response if the search
            // never ran.
            int count = 0;
            int countAll = 0;
            var dnnFunc = new DataTableGetDnn();

            try
            {
                string dataType = globalOptionsRepo.GetOption(model.CurrentModuleId, "UserData").Value;

                // A category of "-1" becomes an empty string before either search sees it, so both
                // sources receive the same value when there is no category filter.
                if (model.CategoryName == "-1")
                {
                    model.CategoryName = "";
                }

                // Any other value, including an empty one, falls through to the module-people
                // branch further down.
                if (dataType == "dnn")
                {
                    // The portal always comes from the current request's PortalSettings, replacing
                    // any PortalId the client sent. The role filter comes from the module option,
                    // not from the request.
                    model.PortalId = PortalSettings.PortalId;
                    var roleSetting = globalOptionsRepo.GetOption(model.CurrentModuleId, "UsersRoleFilterName").Value;
                    model.RolesIds = roleSetting;


                    // Returns only the current page of rows. The foreach below changes those same
                    // row objects, so the list placed in the response already carries every added
                    // field.
                    dataTableResponseList = dnnFunc.YourCustomSearchFunc(model, out count, out countAll);
                    // Loaded once per request, not once per user, so every row gets the same set
                    // of profile columns from the loop below.
                    var profileProperties = ProfileController.GetPropertyDefinitionsByPortal(model.PortalId, true, false);
                    foreach (dynamic user in dataTableResponseList)
                    {
                        //need to add profile properties dynamically to list

                        UserInfo dnnUser = UserController.GetUserById(model.PortalId, user.UserId);
                        // A row whose user cannot be loaded keeps the shape the search returned,
                        // without the extra fields or action buttons, and still stays in the
                        // response.
                        if (dnnUser != null)
                        {
                            // Fills dnnUser.Profile so the property lookups below read stored
                            // profile values.
                            ProfileController.GetUserProfile(ref dnnUser);

                            user.PeopleId = user.UserId;
                            // Joins user and portal ids with an underscore; for example, user 42
                            // on portal 0 gives "42_0".
                            user.UserIdWithPortalId = user.UserId + "_" + model.PortalId;

                            user.UserName = dnnUser.Username;
                            user.AffiliateId = dnnUser.AffiliateID;
                            user.CreatedByUserID = dnnUser.CreatedByUserID;
                            // Dates are sent as short date strings in the current thread's
                            // culture, not as date values.
                            user.CreatedOnDate = dnnUser.CreatedOnDate.ToShortDateString();
                            user.Email = dnnUser.Email;
                            user.DisplayName = dnnUser.DisplayName;
                            user.IsAuthorized = dnnUser.Membership.Approved;
                            user.IsDeleted = dnnUser.Membership.IsDeleted;
                            user.LastActiveDate = dnnUser.Membership.LastActivityDate.ToShortDateString();
                            user.LastIPAddress = dnnUser.LastIPAddress;
                            user.LastModifiedOnDate = dnnUser.LastModifiedOnDate.ToShortDateString();
                            user.LowerEmail = dnnUser.Email.ToLower();
                            user.LastLockOutDate = dnnUser.Membership.LastLockoutDate.ToShortDateString();
                            user.LastLoginDate = dnnUser.Membership.LastLoginDate.ToShortDateString();
                            user.LastPasswordChange = dnnUser.Membership.LastPasswordChangeDate.ToShortDateString();
                            // Country is taken here from Profile.Country, which is why the loop
                            // below skips the property named Country.
                            user.Country = dnnUser.Profile.Country;

                            // Every portal profile property becomes a row field. It holds the
                            // profile value when that is set and not blank, and an empty string
                            // otherwise, so all rows share the same columns; for example, a user
                            // with no Biography still gets Biography set to "".
                            foreach (ProfilePropertyDefinition p in profileProperties)
                            {
                                ProfilePropertyDefinition profile = dnnUser.Profile.GetProperty(p.PropertyName);

                                if (profile != null && !String.IsNullOrWhiteSpace(profile.PropertyValue) && p.PropertyName != "Country")
                                {
                                    Utils.AddProperty(user, p.PropertyName, profile.PropertyValue);
                                }
                                else if (p.PropertyName != "Country")
                                {
                                    Utils.AddProperty(user, p.PropertyName, "");
                                }
                            }

                            user.FirstName = dnnUser.FirstName;
                            user.LastName = dnnUser.LastName;

                            // The photo URL is HTML-encoded before it goes into the src attribute.
                            user.Photo = "<img src='" + WebUtility.HtmlEncode(dnnUser.Profile.PhotoURL) + "' style='max-width: 50px !important;'>";

                            //actions
                            string editBtn;
                            // Each button option is passed to Convert.ToBoolean, so it must read
                            // as "true" or "false"; any other text throws and sends the request to
                            // the catch response. A disabled button becomes an empty string, so
                            // the column is always present.
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowEditBtn").Value))
                            {
                                // In this branch the edit action is a link made from model.Url
                                // plus user, portal and module path segments, for example
                                // Url/edituserid/42/editportalid/0/editmoduleid/7. Only model.Url
                                // is encoded.
                                editBtn = "<a href='" + WebUtility.HtmlEncode(model.Url) + "/edituserid/" + user.UserId + "/editportalid/" + model.PortalId + "/editmoduleid/" + model.CurrentModuleId + "'>" +
                                                        "<span class='glyphicon glyphicon-pencil editUser' userId='" + user.UserId + "' style='cursor:pointer'>" +
                                                        "</span></a>";
                            }
                            else
                            {
                                editBtn = "";
                            }
                            user.EditButton = editBtn;

                            string detailBtn;
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowDetailBtn").Value))
                            {
                                detailBtn = "<span class='glyphicon glyphicon-user detailBtn' data-peopleid='" + user.UserId + "' style='cursor:pointer'>" +
                                                       "</span>";
                            }
                            else
                            {
                                detailBtn = "";
                            }
                            user.DetailButton = detailBtn;

                            string galleryBtn;
                            // The second argument to CheckIfExist is true here, for DNN users, and
                            // false in the module-people branch.
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowGalleryBtn").Value) && galleryRepo.CheckIfExist(user.UserId, true))
                            {
                                galleryBtn = "<span class='glyphicon glyphicon-picture galleryBtn' data-peopleid='" + user.UserId + "' data-name='" + WebUtility.HtmlEncode(user.FirstName + " " +
                                                    user.LastName) + "' style='cursor:pointer'>" +
                                                       "</span>";
                            }
                            else
                            {
                                galleryBtn = "";
                            }
                            user.GalleryButton = galleryBtn;

                            // The map button needs Google Maps enabled and both MapsLat and
                            // MapsLng set. The values of those options are used as field names in
                            // the row; for example, MapsLat = "Latitude" reads the Latitude
                            // profile field added above.
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "EnableGoogleMaps").Value) &&
                                !String.IsNullOrWhiteSpace(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLat").Value) &&
                                !String.IsNullOrWhiteSpace(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLng").Value))
                            {
                                string lat = "";
                                string lng = "";
                                // Treats the dynamic row as a field dictionary so that names held
                                // in settings can be looked up. The profile loop ensures such a
                                // key exists, holding an empty string if unset, whenever the named
                                // property is defined for the portal.
                                var userFields = user as IDictionary<string, object>;
                                if (userFields.ContainsKey(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLat").Value))
                                {
                                    lat = userFields[globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLat").Value].ToString();
                                }
                                if (userFields.ContainsKey(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLng").Value))
                                {
                                    lng = userFields[globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLng").Value].ToString();
                                }

                                // A user with either coordinate blank gets an empty map button
                                // instead of a marker.
                                if (String.IsNullOrWhiteSpace(lat) || String.IsNullOrWhiteSpace(lng))
                                {
                                    user.MapButton = "";
                                }
                                else
                                {
                                    string mapBtn = "<span class='glyphicon glyphicon-map-marker mapBtn' data-peopleid='" + user.UserId + "' data-lat='" + WebUtility.HtmlEncode(lat) + "' data-lng='" + WebUtility.HtmlEncode(lng) + "' style='cursor:pointer'>" +
                                                               "</span>";
                                    user.MapButton = mapBtn;
                                }
                            }
                            else
                            {
                                user.MapButton = "";
                            }

                            // Files are looked up for every user. The button appears only when the
                            // option is on and at least one file exists.
                            var files = filesRepo.GetAllByPeopleId(user.UserId, true);
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowFilesBtn").Value) && files.Count > 0)
                            {
                                string fileBtn = "<span class='glyphicon glyphicon-file fileBtn' data-id='" + user.UserId + "' style='cursor:pointer'>" +
                                                           "</span>";
                                user.FilesButton = fileBtn;
                            }
                            else
                            {
                                user.FilesButton = "";
                            }
                        }

                    }

                    var data = new DataTableResponse
                    {
                        draw = model.draw,
                        recordsTotal = countAll,
                        recordsFiltered = count,
                        data = dataTableResponseList,
                    };

                    return Json(data);
                }

                // Module-people branch: the rows come from the module's own people data, and
                // PeopleId is the id placed in every button.
                dataTableResponseList = peopleSource.YourCustomSearchFunc(model, out count, out countAll);

                foreach (dynamic person in dataTableResponseList)
                {

                    //actions
                    string editBtn;
                    // Unlike the DNN branch, the edit action here is a span carrying
                    // data-peopleid, not a link.
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowEditBtn").Value))
                    {
                        editBtn = "<span class='glyphicon glyphicon-pencil editBtn' data-peopleid='" + person.PeopleId + "' style='cursor:pointer'>" +
                                                       "</span>";
                    }
                    else
                    {
                        editBtn = "";
                    }
                    person.EditButton = editBtn;

                    string detailBtn;
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowDetailBtn").Value))
                    {
                        detailBtn = "<span class='glyphicon glyphicon-user detailBtn' data-peopleid='" + person.PeopleId + "' style='cursor:pointer'>" +
                                               "</span>";
                    }
                    else
                    {
                        detailBtn = "";
                    }
                    person.DetailButton = detailBtn;

                    string galleryBtn;
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowGalleryBtn").Value) && galleryRepo.CheckIfExist(person.PeopleId, false))
                    {
                        galleryBtn = "<span class='glyphicon glyphicon-picture galleryBtn' data-peopleid='" + person.PeopleId + "' data-name='" + WebUtility.HtmlEncode(person.FirstName + " " +
                                            person.LastName) + "' style='cursor:pointer'>" +
                                               "</span>";
                    }
                    else
                    {
                        galleryBtn = "";
                    }
                    person.GalleryButton = galleryBtn;

                    // The map button depends only on LAT being greater than zero. LNG is written
                    // into its attribute without that check, and neither coordinate is
                    // HTML-encoded.
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "EnableGoogleMaps").Value) && person.LAT > 0)
                    {
                        string mapBtn = "<span class='glyphicon glyphicon-map-marker mapBtn' data-peopleid='" + person.PeopleId + "' data-lat='" + person.LAT + "' data-lng='" + person.LNG + "' style='cursor:pointer'>" +
                                                   "</span>";
                        person.MapButton = mapBtn;
                    }
                    else
                    {
                        person.MapButton = "";
                    }

                    var files = filesRepo.GetAllByPeopleId(person.PeopleId, false);
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowFilesBtn").Value) && files.Count > 0)
                    {
                        string fileBtn = "<span class='glyphicon glyphicon-file fileBtn' data-id='" + person.PeopleId + "' style='cursor:pointer'>" +
                                                   "</span>";
                        person.FilesButton = fileBtn;
                    }
                    else
                    {
                        person.FilesButton = "";
                    }

                    // Replaces the Photo field's URL with an img tag, so the returned Photo column
                    // holds HTML rather than the URL.
                    person.Photo = "<img src='" + WebUtility.HtmlEncode(Convert.ToString(person.Photo)) + "' style='max-width: 50px !important;'>";

                }

                // Same response shape as the DNN branch.
                var data1 = new DataTableResponse
                {
                    draw = model.draw,
                    recordsTotal = countAll,
                    recordsFiltered = count,
                    data = dataTableResponseList,
                };

                return Json(data1);
            }
            catch (Exception)
            {

                // The exception is discarded and the client gets the same response shape. If the
                // failure happened inside one of the loops, the page may be only partly filled in.
                var data1 = new DataTableResponse
                {
                    draw = model.draw,
                    recordsTotal = countAll,
                    recordsFiltered = count,
                    data = dataTableResponseList,
                };

                return Json(data1);
            }


        }
    }
}
