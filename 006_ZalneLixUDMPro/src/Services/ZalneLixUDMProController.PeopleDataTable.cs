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
        [HttpPost]
        [AllowAnonymous]
        public JsonResult<DataTableResponse> GetPeopleDataTable(DataTableDnnModel model)
        {

            var dataTableResponseList = new List<object>();


            var audmOtherClass = new DataTableGetPeople();

            int count = 0;
            int countAll = 0;
            var dnnFunc = new DataTableGetDnn();

            try
            {
                string dataType = globalOptionsRepo.GetOption(model.CurrentModuleId, "UserData").Value;

                if (model.CategoryName == "-1")
                {
                    model.CategoryName = "";
                }

                if (dataType == "dnn")
                {
                    model.PortalId = PortalSettings.PortalId;
                    var roleSetting = globalOptionsRepo.GetOption(model.CurrentModuleId, "UsersRoleFilterName").Value;
                    model.RolesIds = roleSetting;


                    dataTableResponseList = dnnFunc.YourCustomSearchFunc(model, out count, out countAll);
                    var profileProperties = ProfileController.GetPropertyDefinitionsByPortal(model.PortalId, true, false);
                    foreach (dynamic userids in dataTableResponseList)
                    {
                        //need to add profile properties dynamically to list

                        UserInfo dmnuser = UserController.GetUserById(model.PortalId, userids.UserId);
                        if (dmnuser != null)
                        {
                            ProfileController.GetUserProfile(ref dmnuser);

                            userids.PeopleId = userids.UserId;
                            userids.UserIdWithPortalId = userids.UserId + "_" + model.PortalId;

                            userids.UserName = dmnuser.Username;
                            userids.AffiliateId = dmnuser.AffiliateID;
                            userids.CreatedByUserID = dmnuser.CreatedByUserID;
                            userids.CreatedOnDate = dmnuser.CreatedOnDate.ToShortDateString();
                            userids.Email = dmnuser.Email;
                            userids.DisplayName = dmnuser.DisplayName;
                            userids.IsAuthorized = dmnuser.Membership.Approved;
                            userids.IsDeleted = dmnuser.Membership.IsDeleted;
                            userids.LastActiveDate = dmnuser.Membership.LastActivityDate.ToShortDateString();
                            userids.LastIPAddress = dmnuser.LastIPAddress;
                            userids.LastModifiedOnDate = dmnuser.LastModifiedOnDate.ToShortDateString();
                            userids.LowerEmail = dmnuser.Email.ToLower();
                            userids.LastLockOutDate = dmnuser.Membership.LastLockoutDate.ToShortDateString();
                            userids.LastLoginDate = dmnuser.Membership.LastLoginDate.ToShortDateString();
                            userids.LastPasswordChange = dmnuser.Membership.LastPasswordChangeDate.ToShortDateString();
                            userids.Country = dmnuser.Profile.Country;

                            foreach (ProfilePropertyDefinition p in profileProperties)
                            {
                                ProfilePropertyDefinition profile = dmnuser.Profile.GetProperty(p.PropertyName);

                                if (profile != null && !String.IsNullOrWhiteSpace(profile.PropertyValue) && p.PropertyName != "Country")
                                {
                                    Utils.AddProperty(userids, p.PropertyName, profile.PropertyValue);
                                }
                                else if (p.PropertyName != "Country")
                                {
                                    Utils.AddProperty(userids, p.PropertyName, "");
                                }
                            }

                            userids.FirstName = dmnuser.FirstName;
                            userids.LastName = dmnuser.LastName;

                            userids.Photo = "<img src='" + WebUtility.HtmlEncode(dmnuser.Profile.PhotoURL) + "' style='max-width: 50px !important;'>";

                            //actions
                            string editBtn;
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowEditBtn").Value))
                            {
                                editBtn = "<a href='" + WebUtility.HtmlEncode(model.Url) + "/edituserid/" + userids.UserId + "/editportalid/" + model.PortalId + "/editmoduleid/" + model.CurrentModuleId + "'>" +
                                                        "<span class='glyphicon glyphicon-pencil editUser' userId='" + userids.UserId + "' style='cursor:pointer'>" +
                                                        "</span></a>";
                            }
                            else
                            {
                                editBtn = "";
                            }
                            userids.EditButton = editBtn;

                            string detailBtn;
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowDetailBtn").Value))
                            {
                                detailBtn = "<span class='glyphicon glyphicon-user detailBtn' data-peopleid='" + userids.UserId + "' style='cursor:pointer'>" +
                                                       "</span>";
                            }
                            else
                            {
                                detailBtn = "";
                            }
                            userids.DetailButton = detailBtn;

                            string galleryBtn;
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowGalleryBtn").Value) && galleryRepo.CheckIfExist(userids.UserId, true))
                            {
                                galleryBtn = "<span class='glyphicon glyphicon-picture galleryBtn' data-peopleid='" + userids.UserId + "' data-name='" + WebUtility.HtmlEncode(userids.FirstName + " " +
                                                    userids.LastName) + "' style='cursor:pointer'>" +
                                                       "</span>";
                            }
                            else
                            {
                                galleryBtn = "";
                            }
                            userids.GalleryButton = galleryBtn;

                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "EnableGoogleMaps").Value) &&
                                !String.IsNullOrWhiteSpace(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLat").Value) &&
                                !String.IsNullOrWhiteSpace(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLng").Value))
                            {
                                string lat = "";
                                string lng = "";
                                var userFields = userids as IDictionary<string, object>;
                                if (userFields.ContainsKey(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLat").Value))
                                {
                                    lat = userFields[globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLat").Value].ToString();
                                }
                                if (userFields.ContainsKey(globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLng").Value))
                                {
                                    lng = userFields[globalOptionsRepo.GetOption(model.CurrentModuleId, "MapsLng").Value].ToString();
                                }

                                if (String.IsNullOrWhiteSpace(lat) || String.IsNullOrWhiteSpace(lng))
                                {
                                    userids.MapButton = "";
                                }
                                else
                                {
                                    string mapBtn = "<span class='glyphicon glyphicon-map-marker mapBtn' data-peopleid='" + userids.UserId + "' data-lat='" + WebUtility.HtmlEncode(lat) + "' data-lng='" + WebUtility.HtmlEncode(lng) + "' style='cursor:pointer'>" +
                                                               "</span>";
                                    userids.MapButton = mapBtn;
                                }
                            }
                            else
                            {
                                userids.MapButton = "";
                            }

                            var files = filesRepo.GetAllByPeopleId(userids.UserId, true);
                            if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowFilesBtn").Value) && files.Count > 0)
                            {
                                string fileBtn = "<span class='glyphicon glyphicon-file fileBtn' data-id='" + userids.UserId + "' style='cursor:pointer'>" +
                                                           "</span>";
                                userids.FilesButton = fileBtn;
                            }
                            else
                            {
                                userids.FilesButton = "";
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

                dataTableResponseList = audmOtherClass.YourCustomSearchFunc(model, out count, out countAll);

                foreach (dynamic userids in dataTableResponseList)
                {

                    //actions
                    string editBtn;
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowEditBtn").Value))
                    {
                        editBtn = "<span class='glyphicon glyphicon-pencil editBtn' data-peopleid='" + userids.PeopleId + "' style='cursor:pointer'>" +
                                                       "</span>";
                    }
                    else
                    {
                        editBtn = "";
                    }
                    userids.EditButton = editBtn;

                    string detailBtn;
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowDetailBtn").Value))
                    {
                        detailBtn = "<span class='glyphicon glyphicon-user detailBtn' data-peopleid='" + userids.PeopleId + "' style='cursor:pointer'>" +
                                               "</span>";
                    }
                    else
                    {
                        detailBtn = "";
                    }
                    userids.DetailButton = detailBtn;

                    string galleryBtn;
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowGalleryBtn").Value) && galleryRepo.CheckIfExist(userids.PeopleId, false))
                    {
                        galleryBtn = "<span class='glyphicon glyphicon-picture galleryBtn' data-peopleid='" + userids.PeopleId + "' data-name='" + WebUtility.HtmlEncode(userids.FirstName + " " +
                                            userids.LastName) + "' style='cursor:pointer'>" +
                                               "</span>";
                    }
                    else
                    {
                        galleryBtn = "";
                    }
                    userids.GalleryButton = galleryBtn;

                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "EnableGoogleMaps").Value) && userids.LAT > 0)
                    {
                        string mapBtn = "<span class='glyphicon glyphicon-map-marker mapBtn' data-peopleid='" + userids.PeopleId + "' data-lat='" + userids.LAT + "' data-lng='" + userids.LNG + "' style='cursor:pointer'>" +
                                                   "</span>";
                        userids.MapButton = mapBtn;
                    }
                    else
                    {
                        userids.MapButton = "";
                    }

                    var files = filesRepo.GetAllByPeopleId(userids.PeopleId, false);
                    if (Convert.ToBoolean(globalOptionsRepo.GetOption(model.CurrentModuleId, "ShowFilesBtn").Value) && files.Count > 0)
                    {
                        string fileBtn = "<span class='glyphicon glyphicon-file fileBtn' data-id='" + userids.PeopleId + "' style='cursor:pointer'>" +
                                                   "</span>";
                        userids.FilesButton = fileBtn;
                    }
                    else
                    {
                        userids.FilesButton = "";
                    }

                    userids.Photo = "<img src='" + WebUtility.HtmlEncode(Convert.ToString(userids.Photo)) + "' style='max-width: 50px !important;'>";

                }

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
