/*
 * Web API actions that copy DNN user profile values into the module's people records, and that
 * serve the search operator and search option settings used to build search boxes. The two update
 * actions read the stored Google API key and find each person's import record, which holds a
 * portal, a user and a comma-separated field mapping. They then pull values from the DNN user
 * through Utils.GetUserData in a fixed field order, geocode the address when possible, and save
 * through peopleRepo. The search actions read per-module rows from searchOperatorsRepo and
 * searchOptionsRepo and split the stored comma-separated operator strings into lists. Every action
 * returns a JSON string inside an HTTP 200 response; the update actions do so even when they fail.
 */
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;
using DotNetNuke.Entities.Users;
using DotNetNuke.Web.Api;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        /// <summary>
        /// Refreshes one people record from its linked DNN user, identified by request.PeopleId. It
        /// needs an authenticated caller.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage UpdateDnnPeople(AddEditRequest request)
        {

            // Returned only when the refresh does not happen: on an exception, or when the user,
            // import record or person is missing. In those cases the response object is the one
            // serialized.
            AddEditResponse response = new AddEditResponse();
            try
            {
                // An empty key turns off geocoding below.
                string GoogleApi = "";
                GoogleApi = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "GoogleApi").Value;

                UDMPeople people = peopleRepo.GetItem(request.PeopleId);
                // The first import row whose PeopleId matches links this person to a DNN portal
                // and user.
                UDMDnnImport import = importSettingsRepo.GetItems().Where(q => q.PeopleId == request.PeopleId).FirstOrDefault();

                UserInfo user = UserController.GetUserById(import.PortalId, import.UserId);

                // Mapping position i names the user field that feeds target field i. For example,
                // a mapping starting "FirstName,LastName,Email" sends the user's FirstName
                // property to people.FirstName. It needs at least 19 entries; a shorter list
                // throws at the first missing index, and the catch below turns that into a failure
                // response.
                List<string> data = import.Mapping.Split(',').ToList<string>();
                if (user != null && import != null && people != null)
                {
                    // Indices 0 to 18 are a fixed order that must match the order in which the
                    // mapping string was saved. Reordering either side shifts every field.
                    people.FirstName = Utils.GetUserData(user, data[0]);
                    people.LastName = Utils.GetUserData(user, data[1]);
                    people.Email = Utils.GetUserData(user, data[2]);
                    people.Address1 = Utils.GetUserData(user, data[3]);
                    people.Address2 = Utils.GetUserData(user, data[4]);
                    people.City = Utils.GetUserData(user, data[5]);
                    people.Country = Utils.GetUserData(user, data[6]);
                    people.State = Utils.GetUserData(user, data[7]);
                    people.ZipCode = Utils.GetUserData(user, data[8]);
                    people.Phone1 = Utils.GetUserData(user, data[9]);
                    people.Phone2 = Utils.GetUserData(user, data[10]);
                    people.Mobile = Utils.GetUserData(user, data[11]);
                    people.Website = Utils.GetUserData(user, data[12]);
                    people.Skype = Utils.GetUserData(user, data[13]);
                    people.Twitter = Utils.GetUserData(user, data[14]);
                    people.Facebook = Utils.GetUserData(user, data[15]);
                    people.LinkedIn = Utils.GetUserData(user, data[16]);
                    people.Speciality = Utils.GetUserData(user, data[17]);
                    people.Photo = Utils.GetUserData(user, data[18]);

                    Dictionary<string, string> profile = new Dictionary<string, string>();
                    // Geocoding runs only when an API key, a city and a first address line are all
                    // present. Otherwise LAT and LNG keep their stored values.
                    if (!string.IsNullOrWhiteSpace(GoogleApi) && !string.IsNullOrWhiteSpace(people.City) && !string.IsNullOrWhiteSpace(people.Address1))
                    {
                        profile = Utils.GetGeolocation(people.Country, people.City, people.Address1, people.ZipCode, GoogleApi);
                        // An empty result leaves the coordinates unchanged. A non-empty one must
                        // hold both "lat" and "lng" values that parse as decimals.
                        if (profile.Count > 0)
                        {
                            people.LAT = decimal.Parse(profile.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault());
                            people.LNG = decimal.Parse(profile.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault());
                        }
                    }
                    // The person is saved even when geocoding was skipped, so mapped profile
                    // changes are stored either way.
                    peopleRepo.UpdateItem(people);
                    // On success the body is the serialized person, not an AddEditResponse.
                    // Callers must handle both shapes.
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(people));
                }
            }
            catch (Exception e)
            {
                response.OK = false;
                response.Message = e.StackTrace;
            }
            // A failed refresh still answers with HTTP 200, so callers must check OK in the body.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Runs the same refresh for every person linked to a DNN user (DnnUserId greater than
        /// zero). It uses the same mapping and geocoding rules as UpdateDnnPeople.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage UpdateAllDnnPeople(AddEditRequest request)
        {

            AddEditResponse response = new AddEditResponse();
            try
            {
                string GoogleApi = "";
                GoogleApi = globalOptionsRepo.GetOption(ActiveModule.ModuleID, "GoogleApi").Value;

                // ToList takes a snapshot first, so saving records during the loop does not change
                // the set being walked.
                foreach (UDMPeople people in peopleRepo.GetItems().Where(q => q.DnnUserId > 0).ToList())
                {
                    // The import list is fetched again and scanned for each person. A person with
                    // no import row is skipped and does not stop the batch.
                    UDMDnnImport import = importSettingsRepo.GetItems().Where(q => q.PeopleId == people.EntityId).FirstOrDefault();
                    if (import == null)
                        continue;

                    UserInfo user = UserController.GetUserById(import.PortalId, import.UserId);
                    // Each person's own mapping is used, so people imported with different
                    // mappings are filled from different user fields.
                    List<string> data = import.Mapping.Split(',').ToList<string>();
                    if (user != null && import != null)
                    {
                        people.FirstName = Utils.GetUserData(user, data[0]);
                        people.LastName = Utils.GetUserData(user, data[1]);
                        people.Email = Utils.GetUserData(user, data[2]);
                        people.Address1 = Utils.GetUserData(user, data[3]);
                        people.Address2 = Utils.GetUserData(user, data[4]);
                        people.City = Utils.GetUserData(user, data[5]);
                        people.Country = Utils.GetUserData(user, data[6]);
                        people.State = Utils.GetUserData(user, data[7]);
                        people.ZipCode = Utils.GetUserData(user, data[8]);
                        people.Phone1 = Utils.GetUserData(user, data[9]);
                        people.Phone2 = Utils.GetUserData(user, data[10]);
                        people.Mobile = Utils.GetUserData(user, data[11]);
                        people.Website = Utils.GetUserData(user, data[12]);
                        people.Skype = Utils.GetUserData(user, data[13]);
                        people.Twitter = Utils.GetUserData(user, data[14]);
                        people.Facebook = Utils.GetUserData(user, data[15]);
                        people.LinkedIn = Utils.GetUserData(user, data[16]);
                        people.Speciality = Utils.GetUserData(user, data[17]);
                        people.Photo = Utils.GetUserData(user, data[18]);

                        Dictionary<string, string> profile = new Dictionary<string, string>();
                        if (!string.IsNullOrWhiteSpace(GoogleApi) && !string.IsNullOrWhiteSpace(people.City) && !string.IsNullOrWhiteSpace(people.Address1))
                        {
                            profile = Utils.GetGeolocation(people.Country, people.City, people.Address1, people.ZipCode, GoogleApi);
                            if (profile.Count > 0)
                            {
                                people.LAT = decimal.Parse(profile.Where(q => q.Key == "lat").Select(q => q.Value).FirstOrDefault());
                                people.LNG = decimal.Parse(profile.Where(q => q.Key == "lng").Select(q => q.Value).FirstOrDefault());
                            }
                        }

                        // Each person is saved as soon as it is processed. An exception later in
                        // the loop leaves earlier saves in place, and the response reports failure
                        // for the whole batch.
                        peopleRepo.UpdateItem(people);
                    }
                }
                // OK is set only after every eligible person has been processed without an
                // exception.
                response.OK = true;
            }
            catch (Exception e)
            {
                response.OK = false;
                response.Message = e.StackTrace;
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Returns the fixed list of 14 filter operator labels, in display order. No login is
        /// needed.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage GetFilterOperators()
        {
            // Must stay identical to the DefaultOperators list in SearchOperators, because both
            // serve the same set of labels.
            List<string> operators = new List<string>() { "equals", "does not equal", "is greater than", "is greater than or equal to", "is less than", "is less than or equal to", "begins with", "does not begin with", "ends with", "does not end with", "contains", "does not contain", "is empty", "is not empty" };


            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(operators));
        }



        /// <summary>
        /// Returns the full operator list together with the operators enabled for each of the three
        /// search boxes of request.ModuleId.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage SearchOperators(AddEditRequest request)
        {


            SearchOptionsResponse response = new SearchOptionsResponse();
            response.DefaultOperators = new List<string>() { "equals", "does not equal", "is greater than", "is greater than or equal to", "is less than", "is less than or equal to", "begins with", "does not begin with", "ends with", "does not end with", "contains", "does not contain", "is empty", "is not empty" };

            // The first settings row for the module is used. A module with no row makes the next
            // lines throw, since nothing here catches the exception.
            response.SearchOperators = searchOperatorsRepo.GetItems().Where(q => q.ModuleId == request.ModuleId).FirstOrDefault();
            // Each stored value is a comma-separated string. For example, "equals,contains"
            // becomes ["equals","contains"], and an empty string becomes a list holding one empty
            // entry.
            response.Search1OperatorsList = response.SearchOperators.Search1Operators.Split(',').ToList<string>();
            response.Search2OperatorsList = response.SearchOperators.Search2Operators.Split(',').ToList<string>();
            response.Search3OperatorsList = response.SearchOperators.Search3Operators.Split(',').ToList<string>();

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }


        /// <summary>
        /// Builds everything the public search view needs for one module: which of the three boxes
        /// to show, each box's operators, and each box's selectable fields.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage SearchOptionsUserView(AddEditRequest request)
        {

            SearchOptionsResponse response = new SearchOptionsResponse();
            // The module's "UserData" option selects the field source. Only the exact value "dnn"
            // picks DNN profile fields; any other value picks the module's own fields.
            GlobalOptions options = globalOptionsRepo.GetOption(request.ModuleId, "UserData");

            response.SearchOperators = searchOperatorsRepo.GetItems().Where(q => q.ModuleId == request.ModuleId).FirstOrDefault();
            // The Search1 to Search3 flags on the operator row decide whether each box is shown.
            response.ShowSearch1 = response.SearchOperators.Search1;
            response.ShowSearch2 = response.SearchOperators.Search2;
            response.ShowSearch3 = response.SearchOperators.Search3;

            // The operator lists are split the same way as in SearchOperators.
            response.Search1OperatorsList = response.SearchOperators.Search1Operators.Split(',').ToList<string>();
            response.Search2OperatorsList = response.SearchOperators.Search2Operators.Split(',').ToList<string>();
            response.Search3OperatorsList = response.SearchOperators.Search3Operators.Split(',').ToList<string>();

            if (options.Value == "dnn")
            {
              
                // SearchOptions holds every field from the chosen source for this module, ordered
                // by OrderId, whether or not any box uses it.
                response.SearchOptions = searchOptionsRepo.GetItems().Where(q => q.IsDnn && q.ModuleId == request.ModuleId).OrderBy(q => q.OrderId).ToList();

                // Each box list keeps only the fields flagged for that box and reduces them to
                // Name and Header. It follows the same OrderId order as the full list.
                response.Search1OptionsList = searchOptionsRepo.GetItems().Where(q => q.IsDnn && q.ModuleId == request.ModuleId && q.Search1).OrderBy(q=>q.OrderId)
                                                               .Select(q => new SearchOptionsList { Name = q.Name, Header = q.Header })
                                                               .ToList<SearchOptionsList>();

                response.Search2OptionsList = searchOptionsRepo.GetItems().Where(q => q.IsDnn && q.ModuleId == request.ModuleId && q.Search2).OrderBy(q => q.OrderId)
                                                              .Select(q => new SearchOptionsList { Name = q.Name, Header = q.Header })
                                                              .ToList<SearchOptionsList>();

                response.Search3OptionsList = searchOptionsRepo.GetItems().Where(q => q.IsDnn && q.ModuleId == request.ModuleId && q.Search3).OrderBy(q => q.OrderId)
                                                              .Select(q => new SearchOptionsList { Name = q.Name, Header = q.Header })
                                                              .ToList<SearchOptionsList>();
            }
            else
            {
                // Same four queries as the "dnn" branch, with IsDnn negated, so a field belongs to
                // only one of the two sources.
                response.SearchOptions = searchOptionsRepo.GetItems().Where(q => !q.IsDnn && q.ModuleId == request.ModuleId).OrderBy(q => q.OrderId).ToList();
                response.Search1OptionsList = searchOptionsRepo.GetItems().Where(q =>  !q.IsDnn && q.ModuleId == request.ModuleId && q.Search1).OrderBy(q => q.OrderId)
                                                               .Select(q => new SearchOptionsList { Name = q.Name, Header = q.Header })
                                                               .ToList<SearchOptionsList>(); 
                
                response.Search2OptionsList = searchOptionsRepo.GetItems().Where(q => !q.IsDnn && q.ModuleId == request.ModuleId && q.Search2).OrderBy(q => q.OrderId)
                                                              .Select(q => new SearchOptionsList { Name = q.Name, Header = q.Header })
                                                              .ToList<SearchOptionsList>(); 

                response.Search3OptionsList = searchOptionsRepo.GetItems().Where(q => !q.IsDnn && q.ModuleId == request.ModuleId && q.Search3).OrderBy(q => q.OrderId)
                                                              .Select(q => new SearchOptionsList { Name = q.Name, Header = q.Header })
                                                              .ToList<SearchOptionsList>();
            }
            // This action returns whatever was built. Errors thrown above are not turned into a
            // failure response here.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }

    }
}
