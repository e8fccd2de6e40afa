/*
 * Imports selected DNN users into the module's people table. It creates a row for users not yet
 * linked and overwrites the mapped fields of rows already linked through DnnUserId.
 * request.ProfileList is positional: entries 0 to 18 name the DNN source for the fixed people
 * columns in a fixed order, and entries from 19 on feed the custom columns in the order tablesRepo
 * returns them. When a Google API key, a city and a first address line are present, the address is
 * geocoded into LAT and LNG. After each person is written, an import settings record keyed by DNN
 * user ID stores the comma-joined mapping and the people ID, linking the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Web.Api;
using Formatting = Newtonsoft.Json.Formatting;
using System.Web.Http.Results;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Data.PetaPoco;

using System.Web;
namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Processes each entry of request.UserIds in turn inside one try block. An exception on
        /// any user stops the remaining users, while those already written stay written, and the
        /// response then carries OK false. Only callers with edit access to the module are allowed.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public HttpResponseMessage StartImport(ImportUsersRequest request)
        {
            AddEditResponse addEditResponse = new AddEditResponse();
            try
            {
                string GoogleAPIKey = "";

                // The key is read from the module the request is authorized against
                // (ActiveModule), while people rows are written for request.ModuleId.
                GoogleAPIKey = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "GoogleApi").Value;

                // ProfileList joined with commas, e.g. ["FirstName","LastName"] becomes
                // "FirstName,LastName"; this string is saved unchanged into each user's import
                // settings.
                string mapping = string.Join(",", request.ProfileList);
                int peopleId = 0;

                foreach (string user in request.UserIds)
                {
                    // Each entry has the form userId_portalId, for example "42_0" gives user 42 in
                    // portal 0; a missing part or a non-number throws and ends the import.
                    int userId = int.Parse(user.Split('_')[0].Trim());
                    int portalId = int.Parse(user.Split('_')[1].Trim());
                    UserInfo u = UserController.GetUserById(portalId, userId);

                    // Read before the existence check; in the update branch it is treated as a
                    // key-value dictionary of the person's columns.
                    dynamic peopleGroup = peopleRepo.GetPeopleCustomDataByUserId(userId);
                    // A person counts as already imported when any people item carries this DNN
                    // user ID, and that decides update versus insert.
                    if (peopleRepo.GetItems().Where(q => q.DnnUserId == userId).FirstOrDefault() != null)
                    {
                        var dict = peopleGroup as IDictionary<string, object>;
                        List<DictClass> newDictionary = new List<DictClass>();
                        // Copies the row's columns into DictClass pairs by position, turning
                        // values into strings and leaving null values null.
                        for (int i = 0; i < dict.Keys.Count(); i++)
                        {
                            newDictionary.Add(new DictClass()
                            {
                                Key = dict.Keys.ElementAt(i),
                                Value = dict.Values.ElementAt(i)?.ToString()
                            });
                        }
                        // Select is lazy, so ToList is what actually runs each assignment. Each
                        // line overwrites only the pair with that column name, and a column absent
                        // from the row is left untouched. ProfileList must therefore hold at least
                        // 19 entries.
                        newDictionary.Where(q => q.Key == "FirstName").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[0]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "LastName").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[1]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Email").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[2]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Address1").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[3]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Address2").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[4]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "City").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[5]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Country").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[6]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "State").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[7]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "ZipCode").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[8]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Phone1").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[9]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Phone2").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[10]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Mobile").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[11]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Website").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[12]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Skype").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[13]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Twitter").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[14]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Facebook").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[15]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "LinkedIn").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[16]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Speciality").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[17]); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "Photo").Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[18]); return q; }).ToList();
                        // Category and module come from the request, so re-importing moves an
                        // existing person to the chosen category and module.
                        newDictionary.Where(q => q.Key == "CategoryId").Select(q => { q.Value = request.CategoryId.ToString(); return q; }).ToList();
                        newDictionary.Where(q => q.Key == "ModuleId").Select(q => { q.Value = request.ModuleId.ToString(); return q; }).ToList();

                        string country = newDictionary.Where(q => q.Key == "Country").Select(q => q.Value).FirstOrDefault();
                        string city = newDictionary.Where(q => q.Key == "City").Select(q => q.Value).FirstOrDefault();
                        string address1 = newDictionary.Where(q => q.Key == "Address1").Select(q => q.Value).FirstOrDefault();
                        string zip = newDictionary.Where(q => q.Key == "ZipCode").Select(q => q.Value).FirstOrDefault();
                        Dictionary<string, string> geoLocation = new Dictionary<string, string>();
                        // Geocoding needs a key, a city and a first address line, while country
                        // and zip may be empty. When it is skipped, the row's existing LAT and LNG
                        // stay as they were.
                        if (!string.IsNullOrWhiteSpace(GoogleAPIKey) && !string.IsNullOrWhiteSpace(city) && !string.IsNullOrWhiteSpace(address1))
                        {
                            geoLocation = Utils.GetGeolocation(country, city, address1, zip, GoogleAPIKey);
                            if (geoLocation.Count > 0)
                            {
                                // decimal.Parse followed by ToString rewrites the returned text as
                                // a decimal in the server's current culture; a missing or
                                // non-numeric value throws and ends the import.
                                newDictionary.Where(q => q.Key == "LAT").Select(q => { q.Value = decimal.Parse(geoLocation.Where(t => t.Key == "lat").Select(t => t.Value).FirstOrDefault()).ToString(); return q; }).ToList();
                                newDictionary.Where(q => q.Key == "LNG").Select(q => { q.Value = decimal.Parse(geoLocation.Where(t => t.Key == "lng").Select(t => t.Value).FirstOrDefault()).ToString(); return q; }).ToList();
                            }
                        }

                        // Custom columns are matched to ProfileList entries by position from index
                        // 19, so the second custom column reads ProfileList[20]; only columns
                        // already present in the row are updated.
                        List<string> customFields = tablesRepo.GetItems().Where(q => q.IsCustom).Select(q => q.ColumnName).ToList();
                        for (int i = 0; i < customFields.Count(); i++)
                        {
                            newDictionary.Where(q => q.Key == customFields[i]).Select(q => { q.Value = Utils.GetUserData(u, request.ProfileList[i + 19]); return q; }).ToList();
                        }

                        peopleRepo.UpdateCustomData(newDictionary, request.ModuleId);
                        // The existing row's PeopleId, read from the same pairs, is the ID linked
                        // in the import settings.
                        peopleId = Convert.ToInt32(newDictionary.Where(q => q.Key == "PeopleId").FirstOrDefault().Value);
                    }
                    else
                    {
                        // New person: every fixed column is added explicitly, plus DnnUserId so
                        // that a later import of the same user takes the update branch.
                        List<DictClass> newUserList = new List<DictClass>();
                        newUserList.Add(new DictClass()
                        {
                            Key = "FirstName",
                            Value = Utils.GetUserData(u, request.ProfileList[0])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "LastName",
                            Value = Utils.GetUserData(u, request.ProfileList[1])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Email",
                            Value = Utils.GetUserData(u, request.ProfileList[2])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Address1",
                            Value = Utils.GetUserData(u, request.ProfileList[3])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Address2",
                            Value = Utils.GetUserData(u, request.ProfileList[4])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "City",
                            Value = Utils.GetUserData(u, request.ProfileList[5])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Country",
                            Value = Utils.GetUserData(u, request.ProfileList[6])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "State",
                            Value = Utils.GetUserData(u, request.ProfileList[7])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "ZipCode",
                            Value = Utils.GetUserData(u, request.ProfileList[8])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Phone1",
                            Value = Utils.GetUserData(u, request.ProfileList[9])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Phone2",
                            Value = Utils.GetUserData(u, request.ProfileList[10])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Mobile",
                            Value = Utils.GetUserData(u, request.ProfileList[11])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Website",
                            Value = Utils.GetUserData(u, request.ProfileList[12])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Skype",
                            Value = Utils.GetUserData(u, request.ProfileList[13])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Twitter",
                            Value = Utils.GetUserData(u, request.ProfileList[14])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Facebook",
                            Value = Utils.GetUserData(u, request.ProfileList[15])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "LinkedIn",
                            Value = Utils.GetUserData(u, request.ProfileList[16])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Speciality",
                            Value = Utils.GetUserData(u, request.ProfileList[17])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "Photo",
                            Value = Utils.GetUserData(u, request.ProfileList[18])
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "DnnUserId",
                            Value = userId.ToString()
                        });
                        // The next order number is the highest OrderId plus one, or 1 when there
                        // are no people. For OrderIds 3, 7 and 5, the sort gives 3, 5, 7 and the
                        // new value is 8.
                        int orderNumber = peopleRepo.GetItems().Count() > 0 ? peopleRepo.GetItems().OrderBy(q => q.OrderId).Select(q => q.OrderId).Last() + 1 : 1;
                        newUserList.Add(new DictClass()
                        {
                            Key = "OrderId",
                            Value = orderNumber.ToString()
                        });
                        newUserList.Add(new DictClass()
                        {
                            Key = "CategoryId",
                            Value = request.CategoryId.ToString()
                        });

                        newUserList.Add(new DictClass()
                        {
                            Key = "ModuleId",
                            Value = request.ModuleId.ToString()
                        });

                        // LAT and LNG pairs are added only when geocoding returns values;
                        // otherwise the insert carries no coordinate columns.
                        Dictionary<string, string> geoLocation = new Dictionary<string, string>();

                        string country = newUserList.Where(q => q.Key == "Country").Select(q => q.Value).FirstOrDefault();
                        string city = newUserList.Where(q => q.Key == "City").Select(q => q.Value).FirstOrDefault();
                        string address1 = newUserList.Where(q => q.Key == "Address1").Select(q => q.Value).FirstOrDefault();
                        string zip = newUserList.Where(q => q.Key == "ZipCode").Select(q => q.Value).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(GoogleAPIKey) && !string.IsNullOrWhiteSpace(city) && !string.IsNullOrWhiteSpace(address1))
                        {
                            geoLocation = Utils.GetGeolocation(country, city, address1, zip, GoogleAPIKey);
                            if (geoLocation.Count > 0)
                            {
                                newUserList.Add(new DictClass()
                                {
                                    Key = "LAT",
                                    Value = decimal.Parse(geoLocation.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault()).ToString()
                                });
                                newUserList.Add(new DictClass()
                                {
                                    Key = "LNG",
                                    Value = decimal.Parse(geoLocation.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault()).ToString()
                                });
                            }
                        }

                        // Each custom column gets a pair in the order tablesRepo lists it, reading
                        // ProfileList from index 19 on; with no custom columns nothing is added.
                        List<string> customFields = tablesRepo.GetItems().Where(q => q.IsCustom).Select(q => q.ColumnName).ToList();
                        for (int i = 0; i < customFields.Count(); i++)
                        {
                            newUserList.Add(new DictClass()
                            {
                                Key = customFields[i],
                                Value = Utils.GetUserData(u, request.ProfileList[i + 19])
                            });
                        }

                        peopleRepo.InsertCustomData(newUserList, request.ModuleId);
                        // The new row is found again by the order number just assigned within this
                        // module, which yields its EntityId as the people ID.
                        peopleId = peopleRepo.GetPeopleByOrderId(orderNumber, request.ModuleId).EntityId;
                    }

                    // There is one import settings record per DNN user ID. It is updated with the
                    // latest mapping and people ID, or created with the user's portal and the
                    // request's module.
                    var impSettings = importSettingsRepo.GetItems().Where(q => q.UserId == userId).FirstOrDefault();
                    if (impSettings != null)
                    {
                        impSettings.Mapping = mapping;
                        impSettings.PeopleId = peopleId;
                        importSettingsRepo.UpdateItem(impSettings);
                    }
                    else
                    {
                        UDMDnnImport import = new UDMDnnImport();
                        import.Mapping = mapping;
                        import.UserId = userId;
                        import.PortalId = portalId;
                        import.PeopleId = peopleId;
                        import.ModuleId = request.ModuleId;
                        importSettingsRepo.InsertItem(import);
                    }
                }
                addEditResponse.OK = true;
                // The count is the number of entries requested, since every entry either updated
                // or inserted a row by this point.
                addEditResponse.Message = request.UserIds.Count().ToString() + " Users has been Imported.";
            }
            catch (Exception ex)
            {
                addEditResponse.OK = false;
                // On failure the message carries the exception's stack trace rather than its
                // message text.
                addEditResponse.Message = ex.StackTrace;
            }

            // The response is always HTTP 200 with the serialized response as a string body, and
            // OK tells whether the import succeeded.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(addEditResponse));
        }
    }
}
