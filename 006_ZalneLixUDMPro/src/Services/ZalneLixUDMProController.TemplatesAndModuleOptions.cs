/*
 * Web API endpoints for one module: they render configured templates to HTML, build map location
 * lists for people, read and write the module stylesheet, renumber people, point one module
 * instance at another's data, and list countries. Most endpoints look up per-module settings
 * through globalOptionsRepo by option name and read or change people through peopleRepo. Each
 * return sends HTTP 200 with the result already turned into a JSON string. Where a try block is
 * present, failure is reported through the OK and Message fields rather than the status code.
 * ChangeModule and GetModuleIdSettings share the "ModuleId" option, written by one and read by the
 * other.
 */
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Renders the template named by the GalleryTagTemplateName option for one person. PeopleId
        /// and ModuleId from the request are passed into the parser as settings.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage GalleryTagTemplate(DetailTemplateRequest request)
        {
            // OK starts false and becomes true only when the try block finishes, so a thrown
            // exception leaves it false.
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                var templateName = "";
                // The option is read for ActiveModule, the module the call is routed to, not for
                // request.ModuleId; request.ModuleId only travels to the parser as a setting.
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "GalleryTagTemplateName").Value;
                if (!string.IsNullOrEmpty(templateName))
                {
                    var portalId = Globals.GetPortalSettings().PortalId.ToString();
                    var settings = new NameValueCollection();
                    settings.Add("PeopleId", request.PeopleId.ToString());
                    settings.Add("ModuleId", request.ModuleId.ToString());
                    if (!string.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParseSVTemplateEx(templateName, settings, PortalController.Instance.GetCurrentPortalSettings(), true);
                    }
                }
                // An empty template name still ends with OK true and HtmlResult unset, so the
                // caller gets success with no HTML.
                response.OK = true;
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed. The client sees OK false and receives no
                // message text.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                if (exc.InnerException != null)
                {
                    var errName = exc.InnerException.Message;
                }
                else
                {
                    var errName = exc.Message;
                }
            }
            // The response object is serialized by JsonConvert first, so the body carries it as
            // one JSON string.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Same flow as GalleryTagTemplate, but the template name comes from the FilesTemplateName
        /// option.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage FilesTemplate(DetailTemplateRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                var templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "FilesTemplateName").Value;
                if (!string.IsNullOrEmpty(templateName))
                {
                    var portalId = Globals.GetPortalSettings().PortalId.ToString();
                    var settings = new NameValueCollection();
                    settings.Add("PeopleId", request.PeopleId.ToString());
                    settings.Add("ModuleId", request.ModuleId.ToString());
                    if (!string.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParseSVTemplateEx(templateName, settings, PortalController.Instance.GetCurrentPortalSettings(), true);
                    }
                }
                response.OK = true;
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                if (exc.InnerException != null)
                {
                    var errName = exc.InnerException.Message;
                }
                else
                {
                    var errName = exc.Message;
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Same flow, using the CategoryListTemplateName option. The settings collection stays
        /// empty, so no person or module values reach the parser.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage CategoryListTemplate(DetailTemplateRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                var templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "CategoryListTemplateName").Value;
                if (!string.IsNullOrEmpty(templateName))
                {
                    var portalId = Globals.GetPortalSettings().PortalId.ToString();
                    var settings = new NameValueCollection();
                    if (!string.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParseSVTemplateEx(templateName, settings, PortalController.Instance.GetCurrentPortalSettings(), true);
                    }
                }
                response.OK = true;
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                if (exc.InnerException != null)
                {
                    var errName = exc.InnerException.Message;
                }
                else
                {
                    var errName = exc.Message;
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Renders the MapTemplateName template through ParsePVTemplate. That parser takes the
        /// current user and a page object instead of a settings collection.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage MapTemplate()
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                var templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "MapTemplateName").Value;
                if (!string.IsNullOrEmpty(templateName))
                {
                    // The user is resolved from the name of the authenticated identity on the
                    // current HTTP context.
                    var currUser = UserController.GetUserByName(HttpContext.Current.User.Identity.Name);
                    // A new, unattached Page instance is created only to satisfy the parser's page
                    // parameter.
                    var page = new System.Web.UI.Page();
                    if (!string.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParsePVTemplate(templateName, currUser, page);
                    }
                }
                response.OK = true;
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                if (exc.InnerException != null)
                {
                    var errName = exc.InnerException.Message;
                }
                else
                {
                    var errName = exc.Message;
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage GetLocationInfo(LocationRequest request)
        {
            // LocationRequest serves as both the input and the output shape; PeopleList collects
            // the entries.
            var response = new LocationRequest();
            try
            {
                response.PeopleList = new List<object>();
                // The portal's profile property definitions are loaded once and scanned for each
                // user to find the coordinate properties.
                var properties = ProfileController.GetPropertyDefinitionsByPortal(PortalSettings.PortalId, true, false);
                if (globalOptionsRepo.GetOption(request.ModuleId, "UserData").Value == "dnn")
                {
                    var linkedLat = globalOptionsRepo.GetOption(request.ModuleId, "MapsLat").Value;
                    var linkedLng = globalOptionsRepo.GetOption(request.ModuleId, "MapsLng").Value;
                    // UsersRoleFilterName holds comma-separated role ids. For example, "3, 7"
                    // loses its spaces to become "3,7", and a user passes if a user role is found
                    // for 3 or for 7. A blank filter keeps every user that is found, and an entry
                    // that is not an integer matches nothing.
                    var rolesIds = globalOptionsRepo.GetOption(request.ModuleId, "UsersRoleFilterName").Value;
                    foreach (var pplId in request.PeopleIdArray)
                    {
                        dynamic item = new System.Dynamic.ExpandoObject();
                        var user = UserController.GetUserById(PortalSettings.PortalId, pplId);
                        // Only the users the module lists (those of its role filter, as its grid reads them).
                        if (user != null && (string.IsNullOrWhiteSpace(rolesIds) || rolesIds.Replace(" ", "").Split(',').Any(r => { int roleId; return int.TryParse(r, out roleId) && new RoleController().GetUserRole(PortalSettings.PortalId, user.UserID, roleId) != null; })))
                        {
                            // The profile is loaded into the user before the profile fields below
                            // are read.
                            ProfileController.GetUserProfile(ref user);
                            item.FirstName = user.Profile.FirstName;
                            item.LastName = user.Profile.LastName;
                            item.City = user.Profile.City;
                            item.Address1 = user.Profile.Street;
                            item.Email = user.Email;
                            item.Phone = user.Profile.Telephone;
                            item.EntityId = user.UserID;

                            var downloadStaticGeo = Convert.ToBoolean(globalOptionsRepo.GetOption(request.ModuleId, "MapsDownloadGeoForDnn").Value);
                            // MapsLat and MapsLng name the profile properties that hold the
                            // coordinates. Their values are copied to the expando as LAT and LNG
                            // only when non-blank, so a user without coordinates gets an entry
                            // with no LAT or LNG members.
                            foreach (ProfilePropertyDefinition definition in properties)
                            {
                                var prop = user.Profile.GetProperty(definition.PropertyName);
                                if (definition.PropertyName == linkedLat && prop != null && !string.IsNullOrWhiteSpace(prop.PropertyValue))
                                {
                                    Utils.AddProperty(item, "LAT", prop.PropertyValue);
                                }
                                if (definition.PropertyName == linkedLng && prop != null && !string.IsNullOrWhiteSpace(prop.PropertyValue))
                                {
                                    Utils.AddProperty(item, "LNG", prop.PropertyValue);
                                }
                            }
                            response.PeopleList.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (var pplId in request.PeopleIdArray)
                    {
                        // In this branch every requested id is added as peopleRepo returns it,
                        // with no role filter.
                        response.PeopleList.Add(peopleRepo.GetItem(pplId));
                    }
                }
            }
            catch (Exception exc)
            {
                response.Message = exc.Message;
                response.OK = false;
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Looks up one person by ElementId and returns the record together with its LAT and LNG as
        /// strings. Any exception ends up in Message with OK false.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage FindDataFromList(LocationRequest request)
        {
            var response = new LocationRequest();
            try
            {
                response.PeopleInfo = peopleRepo.GetItem(request.ElementId);
                response.lat = response.PeopleInfo.LAT.ToString();
                response.lng = response.PeopleInfo.LNG.ToString();
            }
            catch (Exception exc)
            {
                response.Message = exc.Message;
                response.OK = false;
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Returns the text of module.css in the module's folder under DesktopModules.
        /// </summary>
        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateCssEditor()
        {
            var response = new AddEditResponse();
            var file = System.Web.Hosting.HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/");
            file = file + "module.css";
            try
            {
                if (File.Exists(file))
                {
                    // The text is rebuilt line by line with "\n" after every line. For example,
                    // lines "a" and "b" come back as "a\nb\n", so CRLF endings become LF.
                    var lines = System.IO.File.ReadAllLines(file);
                    foreach (var line in lines)
                    {
                        response.Message = response.Message + line + "\n";
                    }
                }
                // When the file does not exist, Message is left as constructed and OK is still
                // true.
                response.OK = true;
            }
            catch (Exception e)
            {
                response.OK = false;
                response.Message = e.Message;
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Overwrites module.css with request.Message and echoes the request object back as the
        /// response.
        /// </summary>
        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveCssEditor(AddEditResponse request)
        {
            var file = System.Web.Hosting.HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/");
            file = file + "module.css";
            try
            {
                // The write happens only when module.css already exists; a missing file is not
                // created, yet the reply still says "CSS saved.".
                if (File.Exists(file))
                {
                    File.WriteAllText(file, request.Message);
                }
                request.OK = true;
                request.Message = "CSS saved.";
            }
            catch (Exception e)
            {
                request.OK = false;
                request.Message = e.Message;
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(request));
        }
        /// <summary>
        /// Gives people new OrderId values from pairs of old and new ids within one module.
        /// </summary>
        [System.Web.Http.HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage SaveOrder(OrderRequest request)
        {
            // Every person is fetched by old order id before any update. Updating inside the same
            // loop would break swaps: with pairs 1→2 and 2→1, the first update gives person A
            // order 2, so the lookup for old id 2 could return A instead of B.
            var people = new List<UDMPeople>();
            foreach (var item in request.OrderList)
            {
                var peopleFromOldOrder = peopleRepo.GetPeopleByOrderId(item.OldOrderId, request.ModuleId);
                people.Add(peopleFromOldOrder);
            }
            foreach (var item in people)
            {
                // Each person's new id comes from the first pair whose OldOrderId equals the order
                // id the person was fetched with.
                item.OrderId = request.OrderList.Where(q => q.OldOrderId == item.OrderId).FirstOrDefault().NewOrderId;
                peopleRepo.UpdateItem(item);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        /// <summary>
        /// Stores ActiveModuleId under the "ModuleId" option of request.ModuleId.
        /// GetModuleIdSettings reads the same option back.
        /// </summary>
        [System.Web.Http.HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage ChangeModule(ModuleChangeRequest request)
        {
            globalOptionsRepo.UpdateData(request.ModuleId, "ModuleId", request.ActiveModuleId.ToString());
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetModuleIdSettings(ModuleChangeRequest request)
        {
            // The stored value is returned as the raw option string.
            var response = globalOptionsRepo.GetOption(request.ModuleId, "ModuleId").Value;
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Lists module instances with titles for a selection list.
        /// </summary>
        [System.Web.Http.HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage DdlPopulateModuleIds(ModuleChangeRequest request)
        {
            var response = new List<ModuleDict>();
            var moduleController = new ModuleController();
            int desktopModId = 0;
            // Only the first instance found is used, and only its DesktopModuleID. If the portal
            // has no instance, desktopModId stays 0 and is passed on as 0.
            var moduleInfos = moduleController.GetModulesByDefinition(DotNetNuke.Common.Globals.GetPortalSettings().PortalId, "ZalneLix.UDM_Pro");
            foreach (ModuleInfo mod in moduleInfos)
            {
                desktopModId = mod.DesktopModuleID;
                break;
            }
            response = ZalneLix.UDM_Pro.Tools.Utils.GetAllModuleIdsWithTitle(desktopModId);
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Returns the country entries from DNN's Lists table, ordered by their Text column.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.AllowAnonymous]
        public HttpResponseMessage GetCountries()
        {
            var countries = new List<CountryRegionResponse>();

            using (var context = DotNetNuke.Data.DataContext.Instance())
            {
                // DataContext replaces the {databaseOwner}{objectQualifier} tokens with the site's
                // schema and table prefix. Result columns are mapped by name onto
                // CountryRegionResponse.
                var result = context.ExecuteQuery<CountryRegionResponse>(System.Data.CommandType.Text, "select * from {databaseOwner}{objectQualifier}Lists  where ListName='Country' order by Text");
                var response = result.ToList();
                // The response is built inside the using block, so the results are materialized by
                // ToList before the context is disposed.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
        }
    }
}
