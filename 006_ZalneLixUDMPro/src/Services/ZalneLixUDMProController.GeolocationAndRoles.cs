/*
 * Serves three Web API calls for the module: an administrator-only batch that fills missing
 * latitude and longitude profile values for every portal user by geocoding their address, a
 * per-user lookup of stored coordinates, and an anonymous list of portal roles. Module options
 * read through globalOptionsRepo decide three things: which profile properties hold the
 * coordinates, which Google API key is used, and whether people data lives in DNN profiles or in
 * peopleRepo. Each method wraps its work in a try block and answers HTTP 200 with the
 * JSON-serialized response object as a string body, so callers must check OK and Message rather
 * than the status code.
 */
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Web.Api;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        #region API

        /// <summary>
        /// Walks every user of the current portal. For each user whose latitude profile property is
        /// empty or "0" and whose City is set, it geocodes country, city, street and postal code
        /// and writes both coordinates back. The count in the message covers only users actually
        /// saved.
        /// </summary>
        [HttpPost]
        [DnnAuthorize(StaticRoles = "Administrators")]  
        public HttpResponseMessage UpdateDnnGeolocation(GlobalOptionRequest request)
        {
            var response = new AddEditResponse();
            try
            {
                var updatedUsers = 0;
                // Property definitions are loaded once and reused for every user; the loop below
                // only uses them to find the definition whose name equals the configured latitude
                // property.
                var profileData = ProfileController.GetPropertyDefinitionsByPortal(PortalSettings.PortalId, true, false);
                var userIds = Tools.Extensions.ToList<UserInfo>(UserController.GetUsers(PortalSettings.PortalId)).Select(q => q.UserID);
                // Names of the profile properties that hold latitude and longitude, taken from the
                // options of the module given in the request.
                var latField = globalOptionsRepo.GetOption(request.ModuleId, "MapsLat").Value;
                var lngField = globalOptionsRepo.GetOption(request.ModuleId, "MapsLng").Value;

                var googleApi = globalOptionsRepo.GetOption(request.ModuleId, "GoogleApi").Value;
                // Without a key nothing can be geocoded, so the call stops before touching any
                // user and reports OK false.
                if (String.IsNullOrWhiteSpace(googleApi))
                {
                    response.Message = "Google Api Key is not provided.";
                    response.OK = false;
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                foreach (var userId in userIds) 
                {
                    var user = UserController.GetUserById(PortalSettings.PortalId, userId);
                    if (user != null)
                    {
                        // Loads the user's profile properties so that GetProperty and the City,
                        // Street, Country and PostalCode values used below are filled in.
                        ProfileController.GetUserProfile(ref user);

                        foreach (ProfilePropertyDefinition field in profileData)
                        {
                            var userField = user.Profile.GetProperty(field.PropertyName);
                            // Only the latitude definition triggers work; longitude is written
                            // alongside it by name, so a user is processed at most once per
                            // matching definition.
                            if (field.PropertyName == latField && userField != null)
                            {
                                // A stored "0" counts as missing, so users holding a zero latitude
                                // are geocoded again, while any other existing value is left
                                // untouched.
                                if (String.IsNullOrWhiteSpace(userField.PropertyValue) || userField.PropertyValue == "0")
                                {
                                    if (!String.IsNullOrWhiteSpace(user.Profile.City)) 
                                    {
                                        var coordinates = Utils.GetGeolocation(user.Profile.Country, user.Profile.City, user.Profile.Street, user.Profile.PostalCode, googleApi);
                                        if (coordinates.Count > 0) { 
                                            // A returned "0" becomes an empty string; for example,
                                            // lat "0" gives "" and the user is skipped below. A
                                            // missing "lat" key gives null, which is skipped as
                                            // well.
                                            var lat = coordinates.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault() != "0" ? coordinates.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault() : "";
                                            var lng = coordinates.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault() != "0" ? coordinates.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault() : "";
                                            if (!String.IsNullOrWhiteSpace(lat))
                                            {
                                                updatedUsers++;
                                                user.Profile.SetProfileProperty(field.PropertyName, lat);
                                                // Longitude is saved even when it came back empty,
                                                // as long as latitude is present.
                                                user.Profile.SetProfileProperty(lngField, lng);
                                                ProfileController.UpdateUserProfile(user);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                response.OK = true;
                response.Message = "Geolocation has been updated for " + updatedUsers + " Users.";
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                // OK is not set here, so it keeps the value AddEditResponse starts with; the
                // exception text goes back as the message.
                response.Message = ex.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
        }


        /// <summary>
        /// Returns the stored coordinates of one person to any signed-in user. With the UserData
        /// option "dnn", ElementId is a DNN user ID and the values come from the configured profile
        /// properties. Otherwise ElementId is a people ID and LAT and LNG come from that person's
        /// custom data row.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]  
        public HttpResponseMessage GetLocationForUser(AddEditRequest request)
        {
            var response = new AddEditResponse();
            try
            {
                if (globalOptionsRepo.GetOption(request.ModuleId, "UserData").Value == "dnn")
                {
                    var user = UserController.GetUserById(PortalSettings.PortalId, request.ElementId);
                    var latField = globalOptionsRepo.GetOption(request.ModuleId, "MapsLat").Value;
                    var lngField = globalOptionsRepo.GetOption(request.ModuleId, "MapsLng").Value;
                    // Both property names must be configured before any profile is read; otherwise
                    // the call returns OK false with a hint.
                    if (String.IsNullOrWhiteSpace(latField) || String.IsNullOrWhiteSpace(lngField))
                    {
                        response.OK = false;
                        response.Message = "Please set profile property for latitude and longitude in Module Options.";
                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                    }
                    response.OK = true;
                    response.Lat = user.Profile.GetPropertyValue(latField);
                    response.Lng = user.Profile.GetPropertyValue(lngField);
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
                else
                {
                    dynamic people = peopleRepo.GetPeopleCustomDataByPeopleId(request.ElementId);
                    // LAT and LNG are members of the dynamic row and are cast to string as they
                    // stand.
                    response.Lat = (string)people.LAT;
                    response.Lng = (string)people.LNG;
                    response.OK = true;
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
        }


        /// <summary>
        /// Lists every role of the effective portal as name and ID pairs, and is open to anonymous
        /// callers.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage GetRoles()
        {
            var response = new GetRolesResponse();
            response.OK = false;
            try
            {
                // Roles are read for the portal ID returned by GetEffectivePortalId rather than
                // for PortalSettings.PortalId directly.
                var effectivePortalId = PortalController.GetEffectivePortalId(PortalSettings.PortalId);
                var roles = ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(effectivePortalId).ToList();
                // Only RoleName and RoleID are copied into UDMRoleInfo, so no other role data is
                // returned.
                response.Roles = new List<UDMRoleInfo>();
                foreach (RoleInfo role in roles)
                {
                    var r = new UDMRoleInfo();
                    r.RoleName = role.RoleName;
                    r.RoleID = role.RoleID;
                    response.Roles.Add(r);
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.Message = ex.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
        }



        #endregion
    }
}
