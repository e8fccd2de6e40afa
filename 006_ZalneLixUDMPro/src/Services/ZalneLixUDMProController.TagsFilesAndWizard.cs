/*
 * Web API endpoints for a DNN module that manage tags, per-person file attachments, the people
 * wizard and column settings. Each action reads a posted request object or form fields, works
 * through the controller's repository fields, and returns a JSON string. That string is wrapped in
 * a 200 OK response, even when an exception is caught. Files that get uploaded are saved under
 * portal folders resolved by Utils.GetFolder, and the database keeps a path that starts at
 * "\Portals". Several actions pick their lookup rule from the module's "UserData" option: when it
 * equals "dnn", only file rows flagged IsDnn are used.
 */
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Services.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace ZalneLix.UDM_Pro.Services
{
	public partial class ZalneLixUDMProController : DotNetNuke.Web.Api.DnnApiController
	{
		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage GetAllTags()
		{
			try
			{
				// The whole tag list is materialized and serialized with no module filter.
				var tags = tagsRepo.GetItems().ToList();
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(tags));
			}
			catch (Exception exc)
			{
				// Exceptions are serialized whole into the body with status OK, so callers must
				// tell success from failure by the shape of the JSON.
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(exc));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage SaveTag(ZalneLix.UDM_Pro.Domain.TagsRequest request)
		{
			try
			{
				// A positive TagId means an edit of an existing tag; zero or a negative value
				// creates a new one.
				if (request.TagId > 0)
				{
					var tag = tagsRepo.GetItem(request.TagId);
					tag.TagName = request.TagName;
					tagsRepo.UpdateItem(tag);
				}
				else
				{
					UDMTags tag = new UDMTags();
					tag.TagName = request.TagName;
					tagsRepo.InsertItem(tag);

					// After an insert the new tag object itself is returned, while an edit falls
					// through and returns the literal true.
					return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(tag));
				}
			}
			catch (Exception exc)
			{
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(exc));
			}

			return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage DeleteTag(ZalneLix.UDM_Pro.Domain.TagsRequest request)
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				// Links between this tag and galleries are loaded first, so the caller can be
				// warned before they are removed.
				var galleryTags = galleryTagRepo.GetAllByTagId(request.TagId).ToList();

				// Without DeleteWithConnections, a linked tag is refused with OK false. For
				// example, links to galleries 3 and 5 give "...ids: 3, 5. Please confirm...", and
				// the client can resend with the flag set.
				if (galleryTags.Count() > 0 && !request.DeleteWithConnections)
				{
					responseMessage.Message = $"Tag has attached Gallery with ids: {string.Join(", ", galleryTags.Select(q => q.GalleryId))}. Please confirm if you still want to delete this tag.";
					responseMessage.OK = false;
					return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
				}

				if (request.TagId > 0)
				{
					// Link rows are deleted before the tag itself, so no gallery link is left
					// pointing at a missing tag.
					foreach (var galleryTag in galleryTags)
					{
						galleryTagRepo.DeleteItem(galleryTag);
					}

					var tag = tagsRepo.GetItem(request.TagId);
					tagsRepo.DeleteItem(tag);

					responseMessage.OK = true;
					responseMessage.Message = "Tag has been deleted.";
				}

				// When TagId is not positive, nothing is deleted and the response keeps its
				// default OK and Message values.
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
			catch (Exception exc)
			{
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(exc));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage GetAllFiles(ZalneLix.UDM_Pro.Domain.FilesRequest request)
		{
			try
			{
				List<UDMFiles> files = new List<UDMFiles>();

				// The "UserData" option of the module selects which set of file rows is listed;
				// the boolean passed to GetAllByPeopleId carries that choice.
				if (globalOptionsRepo.GetOption(request.ModuleId, "UserData").Value == "dnn")
				{
					files = filesRepo.GetAllByPeopleId(request.PeopleId, true);
				}
				else
				{
					files = filesRepo.GetAllByPeopleId(request.PeopleId, false);
				}

				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(files));
			}
			catch (Exception exc)
			{
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(exc));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage GetFile(ZalneLix.UDM_Pro.Domain.FilesRequest request)
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				UDMFiles files = new UDMFiles();

				if (globalOptionsRepo.GetOption(request.ModuleId, "UserData").Value == "dnn")
				{
					// In "dnn" mode the id is matched against EntityId among IsDnn rows only, and
					// FirstOrDefault yields null when nothing matches; otherwise a plain lookup by
					// key is used.
					files = filesRepo.GetItems().Where(q => q.EntityId == request.FileId && q.IsDnn).FirstOrDefault();
				}
				else
				{
					files = filesRepo.GetItem(request.FileId);
				}

				responseMessage.OK = true;
				// On success the body is the file object or null, not the AddEditResponse; that
				// wrapper is only serialized on failure.
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(files));
			}
			catch (Exception exc)
			{
				responseMessage.Message = exc.Message;
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.Edit)]
		public HttpResponseMessage RemoveFile(ZalneLix.UDM_Pro.Domain.FilesRequest request)
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				UDMFiles files = new UDMFiles();

				if (globalOptionsRepo.GetOption(request.ModuleId, "UserData").Value == "dnn")
				{
					files = filesRepo.GetItems().Where(q => q.EntityId == request.FileId && q.IsDnn).FirstOrDefault();
				}
				else
				{
					files = filesRepo.GetItem(request.FileId);
				}

				// A file that is not found is skipped, and the call still reports OK true.
				if (files != null)
				{
					filesRepo.DeleteItem(files);
				}

				responseMessage.OK = true;
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
			catch (Exception exc)
			{
				responseMessage.Message = exc.Message;
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.Edit)]
		public HttpResponseMessage SaveFile()
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				// The values come from multipart form fields instead of a bound model, because the
				// same request carries the uploaded files.
				int peopleId, fileId, moduleId;
				string title, description;

				peopleId = GetIntValueFromRequest("PeopleId");
				fileId = GetIntValueFromRequest("FileId");
				moduleId = GetIntValueFromRequest("ModuleId");

				title = GetStringValueFromRequest("Title");
				description = GetStringValueFromRequest("Description");

				var useDnnFile = globalOptionsRepo.GetOption(moduleId, "UserData");


				// With an existing fileId, only Title and Description are updated here. Any upload
				// that follows replaces the stored file for that same id.
				if (fileId > 0)
				{
					var file = filesRepo.GetItem(fileId);
					file.Title = title;
					file.Description = description;
					filesRepo.UpdateItem(file);

					fileId = file.EntityId;
					responseMessage.OK = true;
				}

				for (int i = 0; i < HttpContext.Current.Request.Files.Count; i++)
				{
					string filename = "";
					var file = HttpContext.Current.Request.Files[i];
					if (file != null)
					{
						// With no id yet, the first upload creates the record and takes its
						// EntityId. Later uploads in the same request then reuse that id, so they
						// share one record and one base filename.
						if (fileId <= 0)
						{
							var udmFile = new UDMFiles();
							udmFile.PeopleId = peopleId;
							udmFile.Title = title;
							udmFile.Description = description;
							udmFile.FilePath = "";
							if (useDnnFile.Value == "dnn")
							{
								udmFile.IsDnn = true;
							}
							filesRepo.InsertItem(udmFile);

							fileId = udmFile.EntityId;
						}

						// The stored name is the record id plus the original extension. For
						// example, id 42 with "report.pdf" gives "42.pdf", so a new upload with
						// the same extension overwrites the old file.
						filename = fileId.ToString() + Path.GetExtension(file.FileName);

						int portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
						string physicalPath = Path.Combine(Utils.GetFolder("ZalneLix.UDM_Pro/Files", portalId).PhysicalPath, filename);

						file.SaveAs(physicalPath);
						// The stored path keeps everything from the first "\Portals" onward. For
						// example, "C:\site\Portals\0\ZalneLix.UDM_Pro\Files\42.pdf" becomes
						// "\Portals\0\ZalneLix.UDM_Pro\Files\42.pdf".
						string relativePath = @"\Portals" + physicalPath.Split(new string[] { @"\Portals" }, StringSplitOptions.None)[1];

						// The record is read again by id before FilePath is set, which covers both
						// the updated record and the newly inserted one.
						var updateUDMFile = filesRepo.GetItem(fileId);
						updateUDMFile.FilePath = relativePath;

						filesRepo.UpdateItem(updateUDMFile);
					}
					responseMessage.OK = true;
				}

			}
			catch (Exception exc)
			{
				// Failures are logged through DNN and returned as OK false with the exception
				// message, and the response is still sent with status OK.
				Exceptions.LogException(exc);
				responseMessage.Message = exc.Message;
				responseMessage.OK = false;
			}
			return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage SavePeopleWizard()
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				string obj = GetStringValueFromRequest("data");
				// The same JSON is parsed twice: into UDMPeople for typed checks, and into an
				// ExpandoObject so that every posted key, including custom columns, can be saved.
				UDMPeople peopleObject = JsonConvert.DeserializeObject<UDMPeople>(obj);


				IDictionary<string, object> DynamicJsonObj = (IDictionary<string, object>)JsonConvert.DeserializeObject<ExpandoObject>(obj,
					new ExpandoObjectConverter());
				List<ZalneLix.UDM_Pro.Domain.DictClass> saveDict = new List<ZalneLix.UDM_Pro.Domain.DictClass>();


				// Each top-level JSON property becomes a key/value pair with its value turned into
				// a string, and a null value stays null.
				for (int i = 0; i < DynamicJsonObj.Keys.Count(); i++)
				{
					saveDict.Add(new ZalneLix.UDM_Pro.Domain.DictClass()
					{
						Key = DynamicJsonObj.Keys.ElementAt(i),
						Value = DynamicJsonObj.Values.ElementAt(i)?.ToString()
					});
				}

				var duplicatedPeople = peopleRepo.GetItems().Where(q => q.ModuleId == peopleObject.ModuleId && q.FirstName == peopleObject.FirstName
																		&& q.LastName == peopleObject.LastName && q.Email == peopleObject.Email).FirstOrDefault();

				// The duplicate check applies only to new people (EntityId <= 0). A match needs
				// the same module, first name, last name and email.
				if (peopleObject.EntityId <= 0 && duplicatedPeople != null)
				{
					responseMessage.OK = false;
					responseMessage.Message = $"Person with first name: {peopleObject.FirstName}, last name: {peopleObject.LastName}, email: {peopleObject.Email} " +
											  $"already exists in this Module data.";
					return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
				}

				#region Geolocation

				string apiKey = "";

				// The API key is read with CurrentModuleId, while the duplicate check and the save
				// use ModuleId.
				apiKey = globalOptionsRepo.GetOption(peopleObject.CurrentModuleId, "GoogleApi").Value;

				var geo = new Dictionary<string, string>();

				// Geocoding runs only when a non-blank key is set; otherwise geo stays empty and
				// no LAT/LNG pairs are added.
				if (!string.IsNullOrWhiteSpace(apiKey))
				{
					geo = Utils.GetGeolocation(peopleObject.Country, peopleObject.City, peopleObject.Address1, peopleObject.ZipCode, apiKey);
				}

				// The "lat" and "lng" strings are passed through decimal.Parse before they are
				// stored. A missing key gives null, and decimal.Parse throws on null, which sends
				// the request to the catch block.
				if (geo.Count > 0)
				{
					saveDict.Add(new ZalneLix.UDM_Pro.Domain.DictClass()
					{
						Key = "LAT",
						Value = decimal.Parse(geo.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault()).ToString()
					});
					saveDict.Add(new ZalneLix.UDM_Pro.Domain.DictClass()
					{
						Key = "LNG",
						Value = decimal.Parse(geo.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault()).ToString()
					});
				}
				#endregion

				// Select is lazy, so ToList is what forces the lambdas to run and rewrite the URL
				// values in place through Utils.urlChanger; without ToList nothing would change.
				saveDict.Where(q => q.Key == "Website").Select(q => { q.Value = Utils.urlChanger(q.Value); return q; }).ToList();
				saveDict.Where(q => q.Key == "Twitter").Select(q => { q.Value = Utils.urlChanger(q.Value); return q; }).ToList();
				saveDict.Where(q => q.Key == "Facebook").Select(q => { q.Value = Utils.urlChanger(q.Value); return q; }).ToList();
				saveDict.Where(q => q.Key == "LinkedIn").Select(q => { q.Value = Utils.urlChanger(q.Value); return q; }).ToList();

				// Existing people are updated from the key/value list alone; the ModuleId decides
				// where the data goes.
				if (peopleObject.EntityId > 0)
				{
					peopleRepo.UpdateCustomData(saveDict, peopleObject.ModuleId);
					responseMessage.Message = "Edited Person: " + peopleObject.FirstName + " " + peopleObject.LastName;
				}
				else
				{
					// A new person is placed after the highest OrderId in the module, or gets 1 if
					// the module is empty. For example, existing orders 1, 4 and 7 give 8.
					int orderId = peopleRepo.GetItems().Where(q => q.ModuleId == peopleObject.ModuleId).Count() > 0 ?
								  peopleRepo.GetItems().Where(q => q.ModuleId == peopleObject.ModuleId).OrderBy(q => q.OrderId).Select(q => q.OrderId).Last() + 1 : 1;
					saveDict.Add(new ZalneLix.UDM_Pro.Domain.DictClass()
					{
						Key = "OrderId",
						Value = orderId.ToString()
					});

					peopleRepo.InsertCustomData(saveDict, peopleObject.ModuleId);
					// After the insert the person is read back by that OrderId to get the
					// generated EntityId. The photo upload below and ElementId both depend on
					// this.
					peopleObject = peopleRepo.GetPeopleByOrderId(orderId, peopleObject.ModuleId);

					responseMessage.Message = "Created new Person: " + peopleObject.FirstName + " " + peopleObject.LastName;

				}

				responseMessage.ElementId = peopleObject.EntityId;

				for (int i = 0; i < HttpContext.Current.Request.Files.Count; i++)
				{
					// The photo name joins the entity id, FilesButton and last name, and
					// Path.GetFileName drops any directory part. The extension of the upload is
					// added below.
					string filename = Path.GetFileName(peopleObject.EntityId + peopleObject.FilesButton + peopleObject.LastName);
					var file = HttpContext.Current.Request.Files[i];
					if (file != null)
					{
						filename += Path.GetExtension(file.FileName);

						int portalId = DotNetNuke.Common.Globals.GetPortalSettings().PortalId;
						string physicalPath = Path.Combine(Utils.GetFolder("ZalneLix.UDM_Pro/Gallery", portalId).PhysicalPath, filename);

						file.SaveAs(physicalPath);
						// Photo is set to the path from "\Portals" onward, and then the whole
						// person object is saved again.
						peopleObject.Photo = @"\Portals" + physicalPath.Split(new string[] { @"\Portals" }, StringSplitOptions.None)[1];


						peopleRepo.UpdateItem(peopleObject);
					}
				}

				responseMessage.OK = true;
			}

			catch (Exception exc)
			{
				Exceptions.LogException(exc);
				responseMessage.Message = exc.Message;
				responseMessage.OK = false;
			}
			return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage GetSumamryData(ZalneLix.UDM_Pro.Domain.AddEditRequest request)
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();

			try
			{
				var summaryResponse = new ZalneLix.UDM_Pro.Domain.SummaryResponse();

				DataTable peopleDT;
				// Only the first row of the returned table is read. Every column becomes one
				// key/value pair, so summary fields follow the table's column names.
				peopleDT = peopleRepo.GetPeopleDT(request.PeopleId);

				summaryResponse.PeopleData = new List<ZalneLix.UDM_Pro.Domain.DictClass>();

				for (int i = 0; i < peopleDT.Columns.Count; i++)
				{
					summaryResponse.PeopleData.Add(new ZalneLix.UDM_Pro.Domain.DictClass()
					{
						Key = peopleDT.Columns[i].ColumnName,
						Value = peopleDT.Rows[0][i].ToString()
					});
				}


				// Gallery items and files are both loaded with the flag set to false.
				summaryResponse.GalleryData = galleryRepo.GetGalleryByPeopleId(request.PeopleId, false);

				summaryResponse.FilesData = filesRepo.GetAllByPeopleId(request.PeopleId, false);

				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(summaryResponse));
			}
			catch (Exception exc)
			{
				responseMessage.Message = exc.Message;
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage GetTablePeopleColumns()
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				var columns = tablesRepo.GetItems();

				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(columns));
			}
			catch (Exception exc)
			{
				responseMessage.Message = exc.Message;

				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
		}

		[HttpPost]
		[DotNetNuke.Web.Api.DnnAuthorize]
		public HttpResponseMessage DisableColumn(ZalneLix.UDM_Pro.Domain.AddEditRequest request)
		{
			var responseMessage = new ZalneLix.UDM_Pro.Domain.AddEditResponse();
			try
			{
				// ElementId names the column record. Grid and search settings are then matched by
				// module and by that column's name.
				var columnInfo = tablesRepo.GetItem(request.ElementId);
				var settingsInfo = gridViewSettingsRepo.GetItems().Where(q => q.ModuleId == request.ModuleId && q.Name == columnInfo.ColumnName).FirstOrDefault();
				var seachInfo = searchOptionsRepo.GetItems().Where(q => q.ModuleId == request.ModuleId && q.Name == columnInfo.ColumnName).FirstOrDefault();
				// The call flips IsDisabled and sets both visibility flags to the opposite of the
				// new disabled state, which keeps the three records in step.
				if (columnInfo.IsDisabled)
				{
					columnInfo.IsDisabled = false;
					responseMessage.Message = $"Column: {columnInfo.ColumnName} has been enabled.";
					settingsInfo.Visibility = true;
					seachInfo.Visibility = true;
				}
				else
				{
					columnInfo.IsDisabled = true;
					responseMessage.Message = $"Column: {columnInfo.ColumnName} has been disabled.";
					settingsInfo.Visibility = false;
					seachInfo.Visibility = false;
				}
				// All three records are written back: the column, the grid setting and the search
				// setting.
				tablesRepo.UpdateItem(columnInfo);
				gridViewSettingsRepo.UpdateItem(settingsInfo);
				searchOptionsRepo.UpdateItem(seachInfo);
				responseMessage.OK = true;
				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
			catch (Exception exc)
			{
				responseMessage.Message = exc.Message;

				return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(responseMessage));
			}
		}


	}
}
