/*
 * Handles a person's gallery (uploaded files, video links and tags), deletion of people records,
 * and rendering of the module's display templates. A gallery row's PeopleId holds either a portal
 * user id or a people record id, depending on the module's "UserData" option, and IsDnn records
 * which. Reads filter on that flag accordingly. SaveGalleryContent reads form fields and files
 * from the current HTTP request, creates or updates the row, stores any upload in the portal's
 * gallery folder, then syncs the tag links. The template endpoints read a template name from a
 * module option, pass request values to TemplateItemParser as named parameters, and return the
 * HTML in an AddEditResponse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Entities;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Exceptions = DotNetNuke.Services.Exceptions.Exceptions;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using System.Web.Http;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Multipart form endpoint that requires edit permission on the module. All input comes
        /// from form fields and files on the current request rather than a bound model.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage SaveGalleryContent()
        {
            var response = new AddEditResponse();
            
            try
            {
                // AttachedTo is the owner id (user id or people id). ContentId is the gallery row
                // being edited, or 0 for a new one.
                var attachedTo = GetIntValueFromRequest("AttachedTo");
                var contentId = GetIntValueFromRequest("ContentId");
                var moduleId = GetIntValueFromRequest("ModuleId");
                var url = GetStringValueFromRequest("TxtYouTube");
                var contentType = GetStringValueFromRequest("ContentType");
                var description = GetStringValueFromRequest("Description");
                var tags = GetStringValueFromRequest("Tags");

                var tagList = new List<int>();
                var theEntityId = 0;

                // theEntityId starts as the edited row's id and is replaced by the id of any newly
                // inserted row; the tag sync at the end works on this id.
                theEntityId = contentId;
                // Tags arrive as comma-separated tag ids: "3,7" gives [3, 7], "5" gives [5], and
                // an empty string gives no tags. A non-numeric piece throws and ends in the catch
                // block.
                if (tags.Contains(","))
                {
                    tagList = tags.Split(',').ToList().Select(int.Parse).ToList();
                }
                else if (!string.IsNullOrWhiteSpace(tags))
                {

                    tagList.Add(Convert.ToInt32(tags));

                }

                // ElementId echoes the owner id back to the client.
                response.ElementId = attachedTo;


                // Video links are stored in the "embed/" form, e.g. ".../watch?v=abc" becomes
                // ".../embed/abc"; PopulateGallery reverses this for editing.
                if (contentType == "url")
                {
                    if (contentId > 0)
                    {
                        var gallery = galleryRepo.GetItem(contentId);
                        gallery.Content = url.Replace("watch?v=", "embed/");
                        gallery.PeopleId = attachedTo;
                        gallery.ContentType = contentType;
                        gallery.Description = description;
                        galleryRepo.UpdateItem(gallery);
                        theEntityId = gallery.EntityId;
                    }
                    else
                    {
                        var gallery = new UDMGallery();


                        gallery.PeopleId = attachedTo;
                        gallery.Content = url.Replace("watch?v=", "embed/");
                        gallery.ContentType = contentType;
                        gallery.Description = description;
                        // A new row is flagged IsDnn when the module stores portal users, which is
                        // what the read endpoints filter on.
                        var option = globalOptionsRepo.GetOption(moduleId, "UserData");
                        if (option.Value == "dnn")
                        {
                            gallery.IsDnn = true;
                        }
                        galleryRepo.InsertItem(gallery);
                        // Tags for a new link row are inserted here. The final sync then finds
                        // these links already present and does not insert them again.
                        foreach (var tag in tagList)
                        {
                            var tagM = new UDMGalleryTag();
                            tagM.GalleryId = gallery.EntityId;
                            tagM.TagId = tag;
                            galleryTagRepo.InsertItem(tagM);
                            theEntityId = gallery.EntityId;
                        }

                    }
                }


                // When an existing row is edited, its owner, type and description are rewritten
                // whatever the content type.
                if (contentId > 0)
                {
                    var gallery = galleryRepo.GetItem(contentId);
                    gallery.PeopleId = attachedTo;
                    gallery.ContentType = contentType;
                    gallery.Description = description;
                    galleryRepo.UpdateItem(gallery);
                }


                var fileName = "";




                // Uploaded files are handled one at a time. The file name starts from the owner's
                // first and last name, read from the portal user or the people record according to
                // the "UserData" option.
                for (var i = 0; i < System.Web.HttpContext.Current.Request.Files.Count; i++)
                {

                    var option = globalOptionsRepo.GetOption(moduleId, "UserData");
                    if (option.Value == "dnn")
                    {
                        var user = UserController.GetUserById(PortalSettings.PortalId, attachedTo);
                        fileName = user.FirstName + "_" + user.LastName;

                    }
                    else
                    {
                        var peopleR = peopleRepo.GetItem(attachedTo);
                        fileName = peopleR.FirstName + "_" + peopleR.LastName;
                    }
                    var hpf = System.Web.HttpContext.Current.Request.Files[i];

                    if (hpf != null)
                    {
                        var extension = Path.GetExtension(hpf.FileName);
                        // The extension must be on the host's allowed-extension whitelist;
                        // otherwise the exception ends the request in the catch block, with its
                        // message in the response.
                        if (!DotNetNuke.Entities.Host.Host.AllowedExtensionWhitelist.IsAllowedExtension(extension))
                        {
                            throw new InvalidOperationException("The file type " + extension + " is not allowed.");
                        }

                        // Editing reuses the existing row. A new upload inserts a row first, so
                        // the generated id can go into the file name.
                        if (contentId > 0)
                        {
                            var gallery = galleryRepo.GetItem(contentId);
                            gallery.PeopleId = attachedTo;
                            gallery.ContentType = contentType;
                            gallery.Description = description;
                            galleryRepo.UpdateItem(gallery);
                            theEntityId = gallery.EntityId;
                        }
                        else
                        {
                            var gallery = new UDMGallery();
                            gallery.PeopleId = attachedTo;
                            gallery.ContentType = contentType;
                            gallery.Description = description;
                            if (option.Value == "dnn")
                            {
                                gallery.IsDnn = true;
                            }
                            galleryRepo.InsertItem(gallery);
                            theEntityId = gallery.EntityId;
                        }

                        // The file name is the owner name plus the row id plus the original
                        // extension, e.g. "First_Last_42.jpg" for row 42.
                        fileName = fileName + "_" + theEntityId + extension;


                        var portalSettings = Globals.GetPortalSettings();
                        var portalId = portalSettings.PortalId;



                        // The target is the module's Gallery folder for the current portal, as
                        // resolved by Utils.GetFolder.
                        var destination = Path.Combine(Utils.GetFolder("ZalneLix.UDM_Pro/Gallery", portalId).PhysicalPath, fileName);

                        hpf.SaveAs(destination);

                        // The stored content is the part of the physical path from "\Portals"
                        // onward. For example, "C:\site\Portals\0\...\First_Last_42.jpg" becomes
                        // "\Portals\0\...\First_Last_42.jpg". RemoveGallery later uses the last
                        // segment of this path to find the file.
                        var arrPath = destination.Split(new[] { "\\Portals" }, StringSplitOptions.None);
                        var filePath = "\\Portals" + arrPath[1];


                        // The row is re-read by id, and its Content is set to that relative path.
                        var galleryResult = galleryRepo.GetItem(theEntityId);
                        galleryResult.Content = filePath;
                        galleryRepo.UpdateItem(galleryResult);
                    }
                    response.OK = true;
                }





                // Tag sync: ids sent in the request but not yet linked are inserted, and linked
                // tags missing from the request are deleted, so the links end up matching the
                // request.
                var validateTags = galleryTagRepo.GetAllByGalleryId(theEntityId);

                foreach (var item in tagList)
                {

                    if (!validateTags.Where(q => q.TagId == item).Any())
                    {
                        var tag = new UDMGalleryTag();
                        tag.GalleryId = theEntityId;
                        tag.TagId = item;
                        galleryTagRepo.InsertItem(tag);
                    }

                }

                // When the request list is empty, every existing link for the row is removed.
                foreach (var tag in validateTags)
                {

                    if (tagList.Count() > 0 && tagList.Contains(tag.TagId))
                    {

                    }
                    else
                    {
                        galleryTagRepo.DeleteItem(tag);
                    }

                }


                response.OK = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and their message is returned with OK false, still under HTTP
                // 200.
                Exceptions.LogException(ex);
                response.Message = ex.Message;
                response.OK = false;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Anonymous listing of one owner's gallery rows. The IsDnn filter keeps portal-user items
        /// and people-record items apart even when their ids coincide.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage PopulateGalleryTable(GalleryRequest request)
        {
            var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");


            var galleryContent = new List<UDMGallery>();

            if (option.Value == "dnn")
            {
                galleryContent = galleryRepo.GetItems().Where(q => q.PeopleId == request.AttachedTo && q.IsDnn == true).ToList();

            }
            else
            {
                galleryContent = galleryRepo.GetItems().Where(q => q.PeopleId == request.AttachedTo && q.IsDnn == false).ToList();
            }

            foreach (var galleryItem in galleryContent)
            {
                // Each row gets its tag names joined with ", ", e.g. "Travel, Work".
                var tags = tagsRepo.GetAllByGalleryId(galleryItem.EntityId).Select(q => q.TagName);

                galleryItem.GalleryTags = string.Join(", ", tags);
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(galleryContent));
        }
        /// <summary>
        /// Loads one gallery row for editing; in "dnn" mode the row must also be flagged IsDnn.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateGallery(GalleryRequest request)
        {
            var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
            var galleryContent = new UDMGallery();

            if (option.Value == "dnn")
            {
                galleryContent = galleryRepo.GetItems().Where(q => q.EntityId == request.ContentId && q.IsDnn == true).FirstOrDefault();
            }
            else
            {
                galleryContent = galleryRepo.GetItem(request.ContentId);
            }



            // Video links are turned back from the "embed/" form to the "watch?v=" form for the
            // editor.
            if (galleryContent.ContentType == "url")
            {
                galleryContent.Content = galleryContent.Content.Replace("embed/", "watch?v=");
            }
            // Tag ids are attached only when the row has any; otherwise GalleryTagIds keeps
            // whatever the entity holds by default.
            var galleryTags = galleryTagRepo.GetAllByGalleryId(request.ContentId).Select(q => q.TagId).ToList();
            if (galleryTags.Count > 0)
            {
                galleryContent.GalleryTagIds = new List<int>();
                galleryContent.GalleryTagIds = galleryTags;
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(galleryContent));
        }
        /// <summary>
        /// Deletes a gallery row together with its file. The file is found by taking the last
        /// backslash-separated segment of Content and looking for it in the portal's gallery
        /// folder.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage RemoveGallery(GalleryRequest request)
        {
            var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
            var galleryContent = new UDMGallery();

            if (option.Value == "dnn")
            {
                galleryContent = galleryRepo.GetItems().Where(q => q.EntityId == request.ContentId && q.IsDnn == true).FirstOrDefault();
            }
            else
            {
                galleryContent = galleryRepo.GetItem(request.ContentId);
            }
            var fileToDelete = galleryContent.Content.Split('\\').Last();
            var portalSettings = Globals.GetPortalSettings();
            var portalId = portalSettings.PortalId;
            var pathFile = Path.Combine(Utils.GetFolder("ZalneLix.UDM_Pro/Gallery", portalId).PhysicalPath, fileToDelete);

            // A missing file is skipped, and the row is still deleted.
            if (File.Exists(pathFile))
            {
                File.Delete(pathFile);
            }
            galleryRepo.DeleteItem(galleryContent);

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }
        /// <summary>
        /// Deletes a people record and its dependent data in this order: the import setting,
        /// gallery tag links, gallery rows, files, and finally the record itself.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PeopleRemove(PeopleRequest request)
        {

            var people = peopleRepo.GetItem(request.PeopleId);
            if (people.DnnUserId > 0)
            {
                // A record linked to a portal user also drops the import setting for that user
                // within the record's module.
                var dnnImport = importSettingsRepo.GetItems().Where(q => q.UserId == people.DnnUserId && q.ModuleId == people.ModuleId).FirstOrDefault();
                if (dnnImport != null)
                {
                    importSettingsRepo.DeleteItem(dnnImport);
                }
                
            }

            // Each gallery row is removed after its tag links.
            var galleryContent = galleryRepo.GetItems().Where(q => q.PeopleId == people.EntityId).ToList();
            foreach (var gallery in galleryContent)
            {

                var tags = galleryTagRepo.GetAllByGalleryId(gallery.EntityId);
                foreach (var tag in tags)
                {
                    galleryTagRepo.DeleteItem(tag);
                }
                galleryRepo.DeleteItem(gallery.EntityId);

            }



            // Files attached to the person are deleted through the files repository.
            var files = filesRepo.GetAllByPeopleId(people.EntityId, false);
            foreach (var file in files)
            {
                filesRepo.DeleteItem(file);

            }


            peopleRepo.DeleteItem(people);

            // Closes the gap in OrderId: every remaining record with a higher OrderId moves down
            // by one, so deleting order 3 of 5 turns 4 and 5 into 3 and 4. This runs over all
            // records returned by GetItems, not only those in the deleted record's module.
            var items = peopleRepo.GetItems().Where(q => q.OrderId > people.OrderId).ToList();
            foreach (var item in items)
            {
                item.OrderId--;
                peopleRepo.UpdateItem(item);
            }


            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }
        /// <summary>
        /// Returns one person's data as a list of key/value pairs, reading the repository result as
        /// a string-keyed dictionary. Null values become empty strings.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage PopulatePeople(PeopleRequest request)
        {

            var people = peopleRepo.GetPeopleCustomDataByPeopleId(request.PeopleId) as IDictionary<string, object>;

            var obj = new List<DictClass>();
            for (int i = 0; i < people.Keys.Count(); i++)
            {
                obj.Add(new DictClass
                {
                    Key = people.Keys.ElementAt(i),
                    Value = people.Values.ElementAt(i) != null ? people.Values.ElementAt(i).ToString() : ""
                });
            }



            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(obj));
        }
        /// <summary>
        /// Lists all people records of the requested module.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage DdlPopulateAttachment(RequestInfo request)
        {
            var activeModuleId = request.ModuleId;
            var people = peopleRepo.GetItems().Where(q => q.ModuleId == activeModuleId).ToList();

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(people));




        }

        /// <summary>
        /// Renders the template named by the module's "DetailTemplateName" option, passing dataId
        /// and moduleId. An empty option leaves HtmlResult unset but still reports OK true.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage DetailTemplate(DetailTemplateRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                string templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "DetailTemplateName").Value;

                if (!String.IsNullOrEmpty(templateName))
                {
                    var portalId = Globals.GetPortalSettings().PortalId.ToString();


                    var requestParams = new System.Collections.Specialized.NameValueCollection();
                    requestParams.Add("dataId", request.PeopleId.ToString());
                    requestParams.Add("moduleId", request.ModuleId.ToString());

                    if (!String.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParseSVTemplateEx(templateName, requestParams, ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings(), true);
                    }

                }

                response.OK = true;
            }

            catch (Exception ex)
            {
                // A failure is logged and returns OK false, because OK is only set to true after
                // rendering completes.
                Exceptions.LogException(ex);
                var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// The search template is rendered through ParsePVTemplate, with the user looked up by the
        /// request's identity name and a newly created Page.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage SearchTemplate()
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                string templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "FilterTemplateName").Value;

                if (!String.IsNullOrEmpty(templateName))
                {
                    UserInfo user = UserController.GetUserByName(HttpContext.Current.User.Identity.Name);
                    Page page = new Page();




                    if (!String.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParsePVTemplate(templateName, user, page);
                    }

                }

                response.OK = true;
            }

            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Same flow as SearchTemplate, using the "EditTemplateName" option.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage EditTemplate()
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                string templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "EditTemplateName").Value;

                if (!String.IsNullOrEmpty(templateName))
                {
                    UserInfo user = UserController.GetUserByName(HttpContext.Current.User.Identity.Name);
                    Page page = new Page();




                    if (!String.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParsePVTemplate(templateName, user, page);
                    }

                }

                response.OK = true;
            }

            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Renders the data list template for one page of filtered people; the total match count
        /// decides whether the requested page exists.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage DataTemplate(DetailTemplateRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {
                // A category of "-1" means no category filter.
                if (request.CategoryName == "-1")
                {
                    request.CategoryName = "";
                }


                // Counts the matching people using the same filters that are passed to the
                // template; the first three arguments are passed empty.
                response.AmountInfo = peopleRepo.CountFilteredPeopleView("", "", "", request.Skip, request.Take, request.FirstFilterSearch, request.SecondFilterSearch,
                    request.ThirdFilterSearch, request.OperatorFirstFilter, request.OperatorSecondFilter, request.OperatorThirdFilter,
                    request.InputFirstFilter, request.InputSecondFilter, request.InputThirdFilter, request.CategoryName, request.ModuleId, ActiveModule.ModuleID, PortalSettings.PortalId);


                // Page clamping example: with 23 matches, Skip 20 and Take 10, Take becomes 3.
                // With Skip 30, Take becomes -7, and the method returns OK false with no HTML.
                if (request.Skip + request.Take > response.AmountInfo)
                {
                    request.Take = response.AmountInfo - request.Skip;
                    if (request.Take < 0)
                    {
                        response.OK = false;
                        return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                    }

                }
                // Sort order defaults to "asc", and the sort column defaults to "UserId" for
                // portal users or "OrderId" for people records. Non-blank request values replace
                // both.
                string sortOrder = "asc";
                if (!String.IsNullOrWhiteSpace(request.SortOrder))
                {
                    sortOrder = request.SortOrder;

                }
                string orderBy = "";
                var option = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "UserData");
                if (option.Value == "dnn")
                {

                    orderBy = "UserId";
                }
                else
                {
                    orderBy = "OrderId";
                }
                if (!String.IsNullOrWhiteSpace(request.OrderBy))
                {
                    orderBy = request.OrderBy;

                }








                string templateName = "";

                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "DataTemplateName").Value;
                if (!String.IsNullOrEmpty(templateName))
                {
                    var portalId = Globals.GetPortalSettings().PortalId.ToString();


                    // All paging, sort, filter, category, module and portal values are passed to
                    // the template as named string parameters.
                    var requestParams = new System.Collections.Specialized.NameValueCollection();
                    requestParams.Add("Take", request.Take.ToString());
                    requestParams.Add("Skip", request.Skip.ToString());
                    requestParams.Add("SortOrder", sortOrder);
                    requestParams.Add("OrderBy", orderBy);

                    requestParams.Add("firstFilter", request.FirstFilterSearch);
                    requestParams.Add("secondFilter", request.SecondFilterSearch);
                    requestParams.Add("thirdFilter", request.ThirdFilterSearch);

                    requestParams.Add("operatorFirstFilter", request.OperatorFirstFilter);
                    requestParams.Add("operatorSecondFilter", request.OperatorSecondFilter);
                    requestParams.Add("operatorThirdFilter", request.OperatorThirdFilter);

                    requestParams.Add("inputFirstFilter", request.InputFirstFilter);
                    requestParams.Add("inputSecondFilter", request.InputSecondFilter);
                    requestParams.Add("inputThirdFilter", request.InputThirdFilter);

                    requestParams.Add("categoryName", request.CategoryName);
                    requestParams.Add("moduleId", request.ModuleId.ToString());
                    requestParams.Add("currentModuleId", ActiveModule.ModuleID.ToString());
                    requestParams.Add("portalId", PortalSettings.PortalId.ToString());

                    if (!String.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParseSVTemplateEx(templateName, requestParams, ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings(), true);
                    }

                }


                response.OK = true;


            }

            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Renders the "GalleryTemplateName" template for one person and tag, passing PeopleId,
        /// TagId and ModuleId.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage GalleryTemplate(DetailTemplateRequest request)
        {
            AddEditResponse response = new AddEditResponse();
            response.OK = false;
            try
            {

                string templateName = "";
                templateName = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "GalleryTemplateName").Value;

                if (!String.IsNullOrEmpty(templateName))
                {
                    var portalId = Globals.GetPortalSettings().PortalId.ToString();


                    var requestParams = new System.Collections.Specialized.NameValueCollection();
                    requestParams.Add("PeopleId", request.PeopleId.ToString());
                    requestParams.Add("TagId", request.TagId.ToString());
                    requestParams.Add("ModuleId", request.ModuleId.ToString());

                    if (!String.IsNullOrEmpty(templateName))
                    {
                        response.HtmlResult = TemplateItemParser.ParseSVTemplateEx(templateName, requestParams, ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings(), true);
                    }

                }
                response.OK = true;
            }

            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

    }
}
