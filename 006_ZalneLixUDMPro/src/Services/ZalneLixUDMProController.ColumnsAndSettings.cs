/*
 * Serves the Web API endpoints that manage the module's configurable columns and its settings.
 * Column endpoints keep four stores in step, all matched by module and column name: the column
 * record in tablesRepo, the column itself through peopleRepo, a grid view row and a search option
 * row. Deleting a column closes the gap in both OrderId sequences, and adding one appends to the
 * end of each. Settings endpoints read and write named string values per module through
 * globalOptionsRepo. Every endpoint returns HTTP 200 with a body serialized by JsonConvert, and a
 * caught exception becomes an AddEditResponse carrying only the exception message, so callers must
 * read OK and Message rather than the status code.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Security;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Flips IsRequired on the column record found by ElementId and saves it. For example, a
        /// column "Phone" with IsRequired true ends up false, with the message "Column: Phone has
        /// been set as not Required." The response reports which way the flag moved.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage RequiredColumn(AddEditRequest request)
        {
            var result = new AddEditResponse();
            try
            {
                var columnInfo = tablesRepo.GetItem(request.ElementId);
                
                if (columnInfo.IsRequired)
                {
                    columnInfo.IsRequired = false;
                    result.Message = "Column: " + columnInfo.ColumnName + " has been set as not Required.";
                }
                else
                {
                    columnInfo.IsRequired = true;
                    result.Message = "Column: " + columnInfo.ColumnName + " has been set to Required.";
                }

                // The flip is only held in memory until this update, so the message can name the
                // new state before it is persisted.
                tablesRepo.UpdateItem(columnInfo);

                result.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                // Only Message is set here, so the caller sees whatever OK value AddEditResponse
                // starts with and the exception text.
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Returns the column record itself on success but an AddEditResponse on failure, so the
        /// client has to tell the two JSON shapes apart.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateColumn(AddEditRequest request)
        {
            var result = new AddEditResponse();
            try
            {
                var columnInfo = tablesRepo.GetItem(request.ElementId);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(columnInfo));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Removes a column from every store in turn: the peopleRepo column, the tablesRepo record,
        /// then the grid view and search option rows, renumbering the OrderId values that followed
        /// each removed row.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage DeleteColumn(AddEditRequest request)
        {
            var result = new AddEditResponse();
            
            try
            {
                var columnInfo = tablesRepo.GetItem(request.ElementId);
                // The message is built from the record read just above. If any later step throws,
                // the catch overwrites it with the exception text.
                result.Message = "Field with name: " + columnInfo.ColumnName + " has been deleted.";
                // The peopleRepo column is removed by name before the record holding that name is
                // deleted.
                peopleRepo.DeleteColumn(columnInfo.ColumnName);
                tablesRepo.DeleteItem(columnInfo);
               
                // The grid view row is tied to the column only through Name equal to the column
                // name within this module.
                var gridView = gridViewSettingsRepo.GetItems()
                     .Where(q => q.ModuleId == request.ModuleId && q.Name == columnInfo.ColumnName)
                     .FirstOrDefault();

                gridViewSettingsRepo.DeleteItem(gridView);

                // Runs after the delete and uses the OrderId still held by the removed object. For
                // example, with rows ordered 1 to 5 and row 3 deleted, rows 4 and 5 become 3 and
                // 4, so the sequence stays contiguous.
                var elementsToUpdate = gridViewSettingsRepo.GetItems()
                .Where(q => q.ModuleId == request.ModuleId && q.OrderId > gridView.OrderId)
                .ToList();

                // reduce orderId
                foreach (var element in elementsToUpdate)
                {
                    element.OrderId--;
                    gridViewSettingsRepo.UpdateItem(element);
                }

                // The search option row is found the same way, by module and column name, and its
                // OrderId sequence is closed up in the same manner below.
                var searchOption = searchOptionsRepo.GetItems()
                    .Where(q => q.ModuleId == request.ModuleId && q.Name == columnInfo.ColumnName)
                    .FirstOrDefault();

                searchOptionsRepo.DeleteItem(searchOption);

                var elementsSearchToUpdate = searchOptionsRepo.GetItems()
               .Where(q => q.ModuleId == request.ModuleId && q.OrderId > searchOption.OrderId)
               .ToList();

                // reduce orderId
                foreach (var element in elementsSearchToUpdate)
                {
                    element.OrderId--;
                    searchOptionsRepo.UpdateItem(element);
                }
                
                // OK is only set once every store has been updated. Any exception along the way
                // goes to the catch instead.
                result.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }


        /// <summary>
        /// A ColumnId above zero edits an existing column. Zero or below adds a new one after a
        /// duplicate-name check.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage AddEditColumn(ColumnManagementRequest request)
        {
            var result = new AddEditResponse();
            // Keeps the previous name because columnInfo.ColumnName is overwritten below, while
            // the grid view and search option rows are still stored under the old name.
            string oldColumnName = "";

            try
            {
                if (request.ColumnId > 0)
                {
                    var columnInfo = tablesRepo.GetItem(request.ColumnId);
                    oldColumnName = columnInfo.ColumnName;
                    // Only the edit path normalizes the name. For example, "  First Name " becomes
                    // "First_Name": surrounding spaces are trimmed and inner spaces turn into
                    // underscores.
                    request.ColumnName = request.ColumnName.Trim().Replace(' ', '_').Trim();
                    // Renaming comes first because EditColumn is then called with the new name to
                    // apply MaxLength.
                    peopleRepo.EditColumnName(columnInfo.ColumnName, request.ColumnName);
                    peopleRepo.EditColumn(request.ColumnName, request.MaxLength);
                    columnInfo.ColumnName = request.ColumnName;
                    columnInfo.MaxLength = request.MaxLength;
                    columnInfo.IsRequired = request.IsRequired;
                    tablesRepo.UpdateItem(columnInfo);

                    // Looked up by the old name, then renamed so the grid keeps pointing at the
                    // column.
                    var gridView = gridViewSettingsRepo.GetItems()
                        .Where(q => q.ModuleId == request.ModuleId && q.Name == oldColumnName)
                        .FirstOrDefault();
                    gridView.Name = request.ColumnName;
                    gridViewSettingsRepo.UpdateItem(gridView);

                    // The search option row is renamed in the same way so searches still resolve
                    // after the rename.
                    var searchOption = searchOptionsRepo.GetItems()
                          .Where(q => q.ModuleId == request.ModuleId && q.Name == oldColumnName)
                          .FirstOrDefault();
                    searchOption.Name = request.ColumnName;
                    searchOptionsRepo.UpdateItem(searchOption);

                    result.Message = "Field has been updated.";
                }
                else
                {
                    // Duplicate names are checked through peopleRepo. On a match the method
                    // returns at once with OK false, and no store is changed.
                    if (peopleRepo.CheckIfColumnExist(request.ColumnName))
                    {
                        result.Message = "Field with that name already exist.";
                        result.OK = false;
                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
                    }

                    // New columns are recorded with DataType "text" and IsCustom true, and
                    // IsCustom is what GetCustomFields filters on.
                    peopleRepo.AddNewColumn(request.ColumnName, request.MaxLength);

                    var columnInfo = new UDMTableManagement();
                    
                    columnInfo.ColumnName = request.ColumnName;
                    columnInfo.MaxLength = request.MaxLength;
                    columnInfo.DataType = "text";
                    columnInfo.IsRequired = request.IsRequired;
                    columnInfo.IsCustom = true;
                    columnInfo.ModuleId = request.ModuleId;
                    tablesRepo.InsertItem(columnInfo);

                    result.Message = "Field has been added.";

                    // The new grid row is visible and takes the next OrderId after the module's
                    // current highest. For example, if the highest is 7, the new row gets 8.
                    var gridView = new UDMGridViewSettings();
                    gridView.ColumnName = request.ColumnName;
                    gridView.Name = request.ColumnName;
                    gridView.ModuleId = request.ModuleId;
                    gridView.Visibility = true;
                    gridView.OrderId = gridViewSettingsRepo.GetItems()
                       .Where(q => q.ModuleId == request.ModuleId)
                       .OrderBy(q => q.OrderId)
                       .LastOrDefault()
                       .OrderId + 1;
                    gridViewSettingsRepo.InsertItem(gridView);

                    // The new search option is visible, has all three Search flags on, and uses
                    // the column name as both Header and Name. Its OrderId is appended to the
                    // module's search sequence the same way as the grid row's.
                    var searchOption = new UDMSearchOptions();
                    searchOption.Header = request.ColumnName;
                    searchOption.Name = request.ColumnName;
                    searchOption.Search1 = true;
                    searchOption.Search2 = true;
                    searchOption.Search3 = true;
                    searchOption.Visibility = true;
                    searchOption.ModuleId = request.ModuleId;
                    searchOption.OrderId = searchOptionsRepo.GetItems()
                        .Where(q => q.ModuleId == request.ModuleId)
                        .OrderBy(q => q.OrderId)
                         .LastOrDefault()
                         .OrderId + 1;
                    searchOptionsRepo.InsertItem(searchOption);
                }
                result.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Returns only the module's records flagged IsCustom, which includes every column created
        /// through AddEditColumn.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetCustomFields(AddEditRequest request)
        {
            var result = new AddEditResponse();

            try
            {
                var results = tablesRepo.GetItems().Where(q => q.ModuleId == request.ModuleId && q.IsCustom).ToList();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(results));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Returns every column record of the module, custom or not.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetAllFields(AddEditRequest request)
        {
            var result = new AddEditResponse();

            try
            {
                var results = tablesRepo.GetItems().Where(q => q.ModuleId == request.ModuleId).ToList();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(results));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Needs Edit permission on the module, a stricter check than the DnnAuthorize endpoints,
        /// which only need a signed-in user. It writes each setting as a named string under
        /// request.ModuleId.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage SaveSettings(GlobalOptionRequest request)
        {
            var result = new AddEditResponse();
            try
            {
                // request.ModuleId picks the module the options belong to, while
                // SettingsData.ModuleId is just a value stored under the key "ModuleId". Keys
                // built with nameof match the property names, and the literal keys differ, such as
                // MainTemplate stored as "MainTemplateName", so readers must use the stored keys.
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.ModuleId), request.SettingsData.ModuleId.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.CategoryName), request.SettingsData.CategoryName.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.UserData), request.SettingsData.UserData.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "MainTemplateName", request.SettingsData.MainTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "DataTemplateName", request.SettingsData.DataTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "SearchGridView", request.SettingsData.SearchGridView.ToString()); 
                globalOptionsRepo.UpdateData(request.ModuleId, "FilterTemplateName", request.SettingsData.FilterTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "DetailTemplateName", request.SettingsData.DetailTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "EditTemplateName", request.SettingsData.EditTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "CategoryListTemplateName", request.SettingsData.CategoryTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.EnableGoogleMaps), request.SettingsData.EnableGoogleMaps.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "GoogleApi", request.SettingsData.GoogleMapsApi.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "MapsInitial", request.SettingsData.GoogleMapsInitial.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "MapsDownloadGeoForDnn", request.SettingsData.MapsDownloadGeoForDnn.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "MapTemplateName", request.SettingsData.GoogleMapsTemplate.ToString());
                // A null latitude or longitude is stored as an empty string rather than passed to
                // ToString.
                globalOptionsRepo.UpdateData(request.ModuleId, "MapsLat", request.SettingsData.UserProfileLat == null ? "" : request.SettingsData.UserProfileLat.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "MapsLng", request.SettingsData.UserProfileLng == null ? "" : request.SettingsData.UserProfileLng.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.ShowEditBtn), request.SettingsData.ShowEditBtn.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.ShowDetailBtn), request.SettingsData.ShowDetailBtn.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, nameof(request.SettingsData.ShowGalleryBtn), request.SettingsData.ShowGalleryBtn.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "GalleryTemplateName", request.SettingsData.GalleryTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "ShowGalleryTag", request.SettingsData.ShowGalleryTag.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "GalleryTagTemplateName", request.SettingsData.GalleryTagTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "ShowFilesBtn", request.SettingsData.ShowFilesBtn.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "FilesTemplateName", request.SettingsData.FilesTemplate.ToString());
                globalOptionsRepo.UpdateData(request.ModuleId, "UsersRoleFilterName", request.SettingsData.UsersRoleFilterName.ToString());

                // Geocoding only runs when maps are on and an API key was given. EnableGoogleMaps
                // is compared with the text "True", which is how a .NET bool prints true.
                if (request.SettingsData.EnableGoogleMaps.ToString() == "True" && !String.IsNullOrEmpty(request.SettingsData.GoogleMapsApi.ToString()))
                {
                    // Only the GoogleMapsInitial value is passed as the address, with the other
                    // address parts left empty, together with the API key.
                    var resultGeocode = Tools.Utils.GetGeolocation("", request.SettingsData.GoogleMapsInitial.ToString(), "", "", request.SettingsData.GoogleMapsApi.ToString());

                    // The result is read as key/value pairs: an "error" key means failure,
                    // otherwise "lat" and "lng" are taken by key, and FirstOrDefault yields null
                    // for either that is absent.
                    if (!resultGeocode.ContainsKey("error"))
                    {

                        var latS = resultGeocode.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault();
                        var lngS = resultGeocode.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault();

                        globalOptionsRepo.UpdateData(request.ModuleId, "MapsInitialLat", latS);
                        globalOptionsRepo.UpdateData(request.ModuleId, "MapsInitialLng", lngS);
                    }
                    else
                    {
                        // On a geocode error, MapsInitial is overwritten with a notice, replacing
                        // the value saved above. Any earlier MapsInitialLat and MapsInitialLng
                        // stay as they were.
                        globalOptionsRepo.UpdateData(request.ModuleId, "MapsInitial", "Sorry, but Geolocation for your address wasn't found.");
                    }
                }

                result.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Open to anonymous callers. Returns every option row stored for the module.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage LoadSettings(GlobalOptionRequest request)
        {
            var result = new AddEditResponse();
            try
            {
                var results = globalOptionsRepo.GetItems().Where(q => q.ModuleId == request.ModuleId).ToList();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(results));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// GlobalOptionId only chooses between update and insert. The row to update is found by
        /// module and Name, not by that id.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage SaveGlobalOption(GlobalOptionRequest request)
        {
            var result = new AddEditResponse();
            try
            {
                if (request.GlobalOptionId > 0)
                {
                    var option = globalOptionsRepo.GetItems()
                        .Where(q => q.ModuleId == request.ModuleId && q.Name == request.Name)
                        .FirstOrDefault();

                    // Only Value changes on an existing option, and its name and module stay as
                    // stored.
                    option.Value = request.Value;
                    globalOptionsRepo.UpdateItem(option);
                }
                else
                {
                    var option = new GlobalOptions();
                    option.ModuleId = request.ModuleId;
                    option.Name = request.Name;
                    option.Value = request.Value;

                    globalOptionsRepo.InsertItem(option);
                }

                result.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// The lookup by module and name is left to globalOptionsRepo.GetOption, and its result is
        /// serialized as returned.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetGlobalOption(GlobalOptionRequest request)
        {
            var result = new AddEditResponse();
            try
            {
                GlobalOptions returnResult = globalOptionsRepo.GetOption(request.ModuleId, request.Name);

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(returnResult));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Takes no request body and returns whatever PageTemplate.GetPageTemplates yields.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage LoadPageTemplates()
        {
            var result = new AddEditResponse();
            try
            {
                var templates = PageTemplate.GetPageTemplates();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(templates));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Takes no request body and returns the list from
        /// SiteDetailTemplate.GetSiteDetailTemplates.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage LoadDetailTemplates()
        {
            var result = new AddEditResponse();
            try
            {
                var templates = SiteDetailTemplate.GetSiteDetailTemplates();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(templates));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Collects the Name of every grid row flagged IsDnn across all modules, since no module
        /// filter is applied, and returns each name once.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetAllUserProfile()
        {
            var result = new AddEditResponse();

            try
            {
                var profiles = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn).Select(q => q.Name).Distinct().ToList();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(profiles));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Returns the custom columns reported by peopleRepo. No module filter is applied here.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetAllCustomColumns()
        {
            var result = new AddEditResponse();

            try
            {
                var columns = peopleRepo.GetCustomDataColumns();
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(columns));
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
        }
    }
}
