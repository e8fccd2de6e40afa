/*
 * Exposes a module's web API actions on the DotNetNuke services framework. The actions render
 * templates for lists of ids, return template history, stream a schema workbook, and manage
 * categories, people and people photos through repository and folder-manager fields declared in
 * other parts of this partial class. Each action reads a posted model or form fields, calls a
 * repository, parser or helper, and serializes the result with JsonConvert before handing that
 * string to CreateResponse. The category and people editors catch failures and report them as an
 * AddEditResponse with OK false and a Message, still under status 200. The template-parsing
 * actions instead log the exception and rethrow it.
 */
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        #region SVParseItemForCustomParam

        /// <summary>
        /// Renders one template per posted id and joins the rendered pieces in request order into a
        /// single string. For Ids ["7","","9"] the empty entry is skipped, so the output is the
        /// render for 7 followed by the render for 9. A null Ids list yields an empty string.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage SVParseItemForCustomParam(SVParseItemRequest svParseItemRequest)
        {
            string source = string.Empty;

            try
            {
                if (svParseItemRequest.Ids != null)
                {
                    int itemPos = 0;
                    // Each iteration builds its own query collection, so the id placed under
                    // ParamName never leaks into the next item's render.
                    foreach (var itemId in svParseItemRequest.Ids)
                    {
                        try
                        {
                            itemPos++;
                            if (string.IsNullOrEmpty(itemId))
                                continue;

                            // The parser receives the portal id under "pId", the id under the
                            // caller-chosen ParamName, and the posted UserId under "userid", along
                            // with the current portal settings.
                            NameValueCollection queryString = new NameValueCollection();
                            queryString.Add("pId", svParseItemRequest.PortalId.ToString());
                            queryString.Add(svParseItemRequest.ParamName, itemId);
                            queryString.Add("userid", svParseItemRequest.UserId.ToString());
                            source += TemplateItemParser.ParseSVTemplateEx(svParseItemRequest.TemplateName, queryString, DotNetNuke.Framework.ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings(), true);
                        }
                        catch (Exception exc)
                        {
                            // Wraps the failure so the logged message names the id that broke; the
                            // outer catch then logs it and rethrows, so one bad id aborts the
                            // whole batch.
                            throw new Exception(string.Format("Exception occured for publicationId: {0}, Exception message: {1}", itemId, exc.Message));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Logging happens before the rethrow, so the failure is recorded even though the
                // client sees an error instead of partial output.
                Exceptions.LogException(exc);
                throw exc;
            }

            // Everything rendered so far is returned only when every id succeeded.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(source));
        }
        #endregion

        #region SVParseItemForDashboardContactDetails

        /// <summary>
        /// Works the same way as SVParseItemForCustomParam, but each id is treated as a user id.
        /// Entries that do not parse as an int are skipped, and the id itself, not a posted UserId,
        /// is passed as "userid".
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SVParseItemForDashboardContactDetails(SVParseItemRequest svParseItemRequest)
        {
            string source = string.Empty;

            try
            {
                if (svParseItemRequest.Ids != null)
                {
                    int itemPos = 0;
                    foreach (var itemId in svParseItemRequest.Ids)
                    {
                        try
                        {
                            itemPos++;
                            if (string.IsNullOrEmpty(itemId))
                                continue;

                            int userId;
                            // For Ids ["12","abc","15"] only 12 and 15 are rendered; "abc" is
                            // skipped without an error.
                            if (!int.TryParse(itemId, out userId))
                                continue;

                            NameValueCollection queryString = new NameValueCollection();
                            queryString.Add("pId", svParseItemRequest.PortalId.ToString());
                            queryString.Add(svParseItemRequest.ParamName, itemId);
                            // The template therefore renders contact details for the listed user
                            // rather than for the caller.
                            queryString.Add("userid", itemId);
                            source += TemplateItemParser.ParseSVTemplateEx(svParseItemRequest.TemplateName, queryString, DotNetNuke.Framework.ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings(), true);
                        }
                        catch (Exception exc)
                        {
                            throw new Exception(string.Format("Exception occured for publicationId: {0}, Exception message: {1}", itemId, exc.Message));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                throw exc;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(source));
        }
        #endregion

        /// <summary>
        /// Turns a short view-type code into a template file extension and returns the stored
        /// history for that file name as JSON.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage GetTemplateHistory(GetTemplateHistoryRequest getTemplateHistoryRequest)
        {
            string templateExtension = string.Empty;

            // For example, Type "lv" with TemplateName "main" looks up history for "main.lpl".
            switch (getTemplateHistoryRequest.Type)
            {
                case "bv":
                    templateExtension = ".bpl";
                    break;
                case "dv":
                    templateExtension = ".dpl";
                    break;
                case "lv":
                    templateExtension = ".lpl";
                    break;
                case "pv":
                    templateExtension = ".ppl";
                    break;
                case "sv":
                    templateExtension = ".spl";
                    break;
                case "fv":
                    templateExtension = ".fpl";
                    break;
                // An unknown or null type adds no extension, so the template name is looked up
                // exactly as posted.
                default:
                    templateExtension = string.Empty;
                    break;
            }

            // The repository receives the full file name; whatever list it returns is serialized
            // unchanged.
            List<UDMTemplateHistoryInfo> templatesToReturn = miTemplateRepository.HistoryGetAll(getTemplateHistoryRequest.TemplateName + templateExtension);

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(templatesToReturn));
        }

        #region Add New

        /// <summary>
        /// Reads an integer form field from the current HTTP request. A missing or empty field
        /// gives -1, and a non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        private static int GetIntValueFromRequest(string propertyName)
        {
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form[propertyName]))
            {
                return Convert.ToInt32(HttpContext.Current.Request.Form[propertyName]);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the raw form value, which is null when the field was not posted.
        /// </summary>
        private static string GetStringValueFromRequest(string propertyName)
        {
            return HttpContext.Current.Request.Form[propertyName];
        }

        /// <summary>
        /// Checks whether an absolute path lies under a folder by comparing prefixes
        /// case-insensitively. Callers pass paths already normalized with Path.GetFullPath.
        /// </summary>
        private static bool IsInsideFolder(string fullPath, string folderPath)
        {
            // The trailing separator keeps sibling folders from matching. With folder
            // "C:\P\Gallery", the path "C:\P\Gallery\1_AB.jpg" passes but "C:\P\GalleryX\a.jpg"
            // fails.
            string basePath = folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Returns the portal folder at the given path, creating it first when the folder manager
        /// reports that it does not exist.
        /// </summary>
        private IFolderInfo GetFolder(string path)
        {
            if (folderManager.FolderExists(PortalSettings.PortalId, path))
            {
                return folderManager.GetFolder(PortalSettings.PortalId, path);
            }
            else
            {
                return folderManager.AddFolder(PortalSettings.PortalId, path);
            }
        }
        #endregion

        /// <summary>
        /// Streams the workbook from the module's Templates folder as a download attachment, or
        /// answers 404 when the file is absent.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DownloadSchemaFile()
        {
            // Builds the physical path from the site root mapped by the server plus the module's
            // fixed Templates folder and file name.
            string filename = Path.Combine(HttpContext.Current.Server.MapPath("~/") + "/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/", "LandenSchema.xlsx");
            // The response starts as 404 and is replaced only when the file exists.
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound);

            if (File.Exists(filename))
            {
                response = new HttpResponseMessage(HttpStatusCode.OK);
                var stream = new FileStream(filename, FileMode.Open);
                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = "LandenSchema.xlsx";
            }

            return response;
        }

        #region



        /// <summary>
        /// Returns every category from the repository for a dropdown; the posted request is not
        /// read.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage DdlPopulateCategory(RequestInfo request)
        {
            var responseCategoriesList = new List<UDMCategory>();
            responseCategoriesList = categoryRepo.GetItems().ToList();
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseCategoriesList));
        }

        /// <summary>
        /// Returns the portal list as JSON.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulatePortalId()
        {
            var repo = new DnnUsersRepository();

            var responseContent = new List<PortalsListInfo>();
            responseContent = repo.GetPortalList();

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseContent));
        }


        /// <summary>
        /// Loads a single category by CategoryId so the client can fill an edit form.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateCategory(RequestInfo request)
        {
            var chosenCategoryToUpdate = categoryRepo.GetItem(request.CategoryId);
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(chosenCategoryToUpdate));
        }

        /// <summary>
        /// Deletes a category. With Delete set, it also removes every person whose CategoryId
        /// matches; otherwise it deletes only a category that no person uses.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage CategoryRemove(RequestInfo request)
        {
            var response = new AddEditResponse();
            var selectedCategory = categoryRepo.GetItem(request.CategoryId);

            // The cascade deletes the category first and then each of its people, one repository
            // call per person.
            if (request.Delete)
            {
                categoryRepo.DeleteItem(selectedCategory);
                var peopleByCategory = peopleRepo.GetItems().Where(q => q.CategoryId == request.CategoryId).ToList();
                foreach (var p in peopleByCategory)
                {
                    peopleRepo.DeleteItem(p);
                }
                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            else
            {
                // Refusal path: when any person still belongs to the category, nothing is deleted.
                if (peopleRepo.GetItems().Where(q => q.CategoryId == request.CategoryId).FirstOrDefault() == null)
                {
                    categoryRepo.DeleteItem(selectedCategory);
                    response.OK = true;
                }
                else
                {
                    response.OK = false;
                    // Message carries how many people use the category, as text. For example, "4"
                    // tells the client that four people would be orphaned.
                    response.Message = peopleRepo.GetItems().Where(q => q.CategoryId == request.CategoryId).Count().ToString();
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Inserts a new category, or updates an existing one when CategoryId is positive, after
        /// rejecting names that another category already uses.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage AddNewCategory(CategoryRequest request)
        {
            var response = new AddEditResponse();

            try
            {

                // Editing category 3 while keeping its own name passes this check. Renaming it to
                // a name held by another category fails with the "already exist" message.
                var alreadyExist = categoryRepo.GetItems().Where(q => q.CategoryName == request.CategoryName).FirstOrDefault();
                if (alreadyExist != null && !(request.CategoryId > 0 && categoryRepo.GetItem(request.CategoryId).CategoryName == request.CategoryName))
                {
                    response.Message = "Category with name: " + request.CategoryName + ", already exist in this module.";
                    response.OK = false;
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                if (request.CategoryId > 0)
                {
                    var chosenCategoryToUpdate = categoryRepo.GetItem(request.CategoryId);
                    // On update the name is stored trimmed; the description is stored as posted.
                    chosenCategoryToUpdate.CategoryName = request.CategoryName.Trim();
                    chosenCategoryToUpdate.CategoryDescription = request.CategoryDescription;

                    categoryRepo.UpdateItem(chosenCategoryToUpdate);
                }
                else
                {
                    // Any CategoryId of 0 or below creates a new category.
                    var categoryToAdd = new UDMCategory();
                    categoryToAdd.CategoryName = request.CategoryName;
                    categoryToAdd.CategoryDescription = request.CategoryDescription;

                    categoryRepo.InsertItem(categoryToAdd);
                }

                response.OK = true;

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.OK = false;

            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Lists the people for a category and module, ordered by OrderId so the table reflects the
        /// saved display order.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage PopulateDataTable(RequestInfo request)
        {
            var response = new AddEditResponse();
            try
            {
                response.peopleList = new List<UDMPeople>();
                // Ties in OrderId keep the order returned by the repository, because OrderBy is a
                // stable sort.
                response.peopleList = peopleRepo.GetPeoples(request.CategoryId, request.ModuleId).OrderBy(q => q.OrderId).ToList();
                response.OK = true;

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.OK = false;
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Returns every person whose ModuleId matches the request, unsorted, for a dropdown.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage DdlPopulatePeople(RequestInfo request)
        {
            var response = peopleRepo.GetItems().Where(q => q.ModuleId == request.ModuleId).ToList();
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Creates or updates a person. Coordinates come from a geolocation lookup run only when
        /// the module has a non-blank "GoogleApi" option, and the new or updated EntityId is
        /// returned in ElementId.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage AddNewPeople(PeopleRequest request)
        {
            var response = new AddEditResponse();

            try
            {
                var googleApiKey = "";
                // The option is read for the active module, which may differ from the posted
                // ModuleId stored on the person.
                googleApiKey = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "GoogleApi").Value;
                var queryResult = new Dictionary<string, string>();

                // Without a key, queryResult stays empty, so LAT and LNG are left unchanged on
                // update and unset on insert.
                if (!string.IsNullOrWhiteSpace(googleApiKey))
                {
                    queryResult = Utils.GetGeolocation(request.Country, request.City, request.Address1, request.ZipCode, googleApiKey);
                }

                if (request.PeopleId > 0)
                {
                    //update person
                    var personToUpdate = peopleRepo.GetItem(request.PeopleId);

                    personToUpdate.FirstName = request.FirstName;
                    personToUpdate.LastName = request.LastName;
                    personToUpdate.Email = request.Email;
                    personToUpdate.Address1 = request.Address1;
                    personToUpdate.Address2 = request.Address2;
                    personToUpdate.City = request.City;
                    personToUpdate.Country = request.Country;
                    personToUpdate.State = request.State;
                    personToUpdate.ZipCode = request.ZipCode;
                    personToUpdate.Phone1 = request.Phone1;
                    personToUpdate.Phone2 = request.Phone2;
                    personToUpdate.Mobile = request.Mobile;
                    personToUpdate.Website = !string.IsNullOrWhiteSpace(request.Website) ? !(request.Website.Contains("https") || request.Website.Contains("http")) ? "http://" + request.Website : request.Website : "";
                    personToUpdate.Skype = request.Skype;
                    personToUpdate.Twitter = !string.IsNullOrWhiteSpace(request.Twitter) ? !(request.Twitter.Contains("https") || request.Twitter.Contains("http")) ? "http://" + request.Twitter : request.Twitter : "";
                    personToUpdate.Facebook = !string.IsNullOrWhiteSpace(request.Facebook) ? !(request.Facebook.Contains("https") || request.Facebook.Contains("http")) ? "http://" + request.Facebook : request.Facebook : "";
                    personToUpdate.LinkedIn = !string.IsNullOrWhiteSpace(request.LinkedIn) ? !(request.LinkedIn.Contains("https") || request.LinkedIn.Contains("http")) ? "http://" + request.LinkedIn : request.LinkedIn : "";
                    personToUpdate.Speciality = request.Speciality;
                    personToUpdate.CategoryId = request.CategoryId;
                    personToUpdate.ModuleId = request.ModuleId;

                    // The coordinates are parsed from the "lat" and "lng" entries. If either is
                    // missing, decimal.Parse receives null and throws, and the catch reports OK
                    // false before anything is saved.
                    if (queryResult.Count > 0)
                    {
                        personToUpdate.LAT = decimal.Parse(queryResult.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault());
                        personToUpdate.LNG = decimal.Parse(queryResult.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault());
                    }

                    peopleRepo.UpdateItem(personToUpdate);

                    response.ElementId = personToUpdate.EntityId;
                }
                else
                {
                    // A person counts as a duplicate only when module, first name, last name and
                    // email all match exactly, which prevents inserting a second copy of that
                    // combination.
                    if (peopleRepo.GetItems().Where(q => q.ModuleId == request.ModuleId && q.FirstName == request.FirstName && q.LastName == request.LastName && q.Email == request.Email).FirstOrDefault() != null)
                    {
                        response.OK = false;
                        response.Message = "Person with first name: " + request.FirstName + ", last name: " + request.LastName + ", email: " + request.Email + " already exists in this Module data.";
                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                    }

                    //add person
                    var newPersonForAdd = new UDMPeople();

                    newPersonForAdd.FirstName = request.FirstName;
                    newPersonForAdd.LastName = request.LastName;
                    newPersonForAdd.Email = request.Email;
                    newPersonForAdd.Address1 = request.Address1;
                    newPersonForAdd.Address2 = request.Address2;
                    newPersonForAdd.City = request.City;
                    newPersonForAdd.Country = request.Country;
                    newPersonForAdd.State = request.State;
                    newPersonForAdd.ZipCode = request.ZipCode;
                    newPersonForAdd.Phone1 = request.Phone1;
                    newPersonForAdd.Phone2 = request.Phone2;
                    newPersonForAdd.Mobile = request.Mobile;
                    newPersonForAdd.Website = !string.IsNullOrWhiteSpace(request.Website) ? !(request.Website.Contains("https") || request.Website.Contains("http")) ? "http://" + request.Website : request.Website : "";
                    newPersonForAdd.Skype = request.Skype;
                    newPersonForAdd.Twitter = !string.IsNullOrWhiteSpace(request.Twitter) ? !(request.Twitter.Contains("https") || request.Twitter.Contains("http")) ? "http://" + request.Twitter : request.Twitter : "";
                    newPersonForAdd.Facebook = !string.IsNullOrWhiteSpace(request.Facebook) ? !(request.Facebook.Contains("https") || request.Facebook.Contains("http")) ? "http://" + request.Facebook : request.Facebook : "";
                    newPersonForAdd.LinkedIn = !string.IsNullOrWhiteSpace(request.LinkedIn) ? !(request.LinkedIn.Contains("https") || request.LinkedIn.Contains("http")) ? "http://" + request.LinkedIn : request.LinkedIn : "";
                    newPersonForAdd.Speciality = request.Speciality;
                    newPersonForAdd.CategoryId = request.CategoryId;
                    newPersonForAdd.Photo = "";
                    // The new person is placed after the highest OrderId among all items returned
                    // by GetItems, regardless of module. For example, existing OrderIds 1, 2 and 5
                    // give 6; an empty repository gives 1.
                    int personOrderId = peopleRepo.GetItems().Count() > 0 ? peopleRepo.GetItems().OrderBy(q => q.OrderId).Select(q => q.OrderId).Last() + 1 : 1;
                    newPersonForAdd.OrderId = personOrderId;
                    newPersonForAdd.ModuleId = request.ModuleId;

                    if (queryResult.Count > 0)
                    {
                        newPersonForAdd.LAT = decimal.Parse(queryResult.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault());
                        newPersonForAdd.LNG = decimal.Parse(queryResult.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault());
                    }

                    peopleRepo.InsertItem(newPersonForAdd);

                    // ElementId is read after InsertItem so the client receives the key assigned
                    // during the insert.
                    response.ElementId = newPersonForAdd.EntityId;
                }

                response.OK = true;
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.OK = false;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Saves the first uploaded file as the photo of the person named in the form. The photo is
        /// written to the portal Gallery folder, and its portal-relative path is recorded on that
        /// person.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SavePeoplePhoto()
        {
            var response = new AddEditResponse();

            try
            {
                var _peopleId = GetIntValueFromRequest("PeopleId");
                var _firstName = GetStringValueFromRequest("FirstName");
                var _lastName = GetStringValueFromRequest("LastName");
                // The file name comes from the form fields, for example PeopleId 5, FirstName
                // "Ann" and LastName "Li" give "5_AnnLi" plus the uploaded extension.
                string filename = _peopleId + "_" + _firstName + _lastName;

                // Indexing the file collection throws when no file was posted, and the catch turns
                // that into OK false.
                var uploadedPhoto = HttpContext.Current.Request.Files[0];

                if (uploadedPhoto != null)
                {
                    filename += Path.GetExtension(uploadedPhoto.FileName);
                    var portalId = Globals.GetPortalSettings().PortalId;

                    // Both paths are expanded to their full form, so any ".." segments from the
                    // form fields are resolved before the containment check.
                    string galleryPath = Path.GetFullPath(Utils.GetFolder("ZalneLix.UDM_Pro/Gallery", portalId).PhysicalPath);
                    string completePhotoPath = Path.GetFullPath(Path.Combine(galleryPath, filename));

                    // The save goes ahead only when the resolved path stays inside the gallery and
                    // the extension is in the host's allowed-extension list; otherwise nothing is
                    // written.
                    if (!IsInsideFolder(completePhotoPath, galleryPath) ||
                        !DotNetNuke.Entities.Host.Host.AllowedExtensionWhitelist.IsAllowedExtension(Path.GetExtension(completePhotoPath)))
                    {
                        response.Message = "Invalid photo file name.";
                        response.OK = false;
                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                    }

                    uploadedPhoto.SaveAs(completePhotoPath);

                    var peopleToUpdate = peopleRepo.GetItem(_peopleId);
                    // Keeps the part of the path after the first "\Portals" and writes it with
                    // backslashes. For example, "C:\web\Portals\0\Gallery\5_AnnLi.jpg" is stored
                    // as "\Portals\0\Gallery\5_AnnLi.jpg".
                    peopleToUpdate.Photo = "\\Portals" + completePhotoPath.Replace('/', '\\').Split(new string[] { "\\Portals" }, StringSplitOptions.None)[1];
                    peopleRepo.UpdateItem(peopleToUpdate);

                    response.OK = true;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.OK = false;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        #endregion
    }
}
