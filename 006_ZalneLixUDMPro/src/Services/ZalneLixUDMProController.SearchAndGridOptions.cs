/*
 * Web API actions that read and save one module's search panel and grid column settings. Every
 * read and write selects rows by module id and by the IsDnn flag, which follows whether the
 * module's "UserData" global option equals "dnn". The two reads allow anonymous callers and return
 * JSON text in an OK response. The writes need an authenticated caller who passes
 * CanEditSearchModule, and they report a caught exception as serialized JSON, still with status
 * OK. SaveOptions and SaveOperators share the module's single search-operators row through
 * GetOrAddSearchOperators, which inserts that row on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
        #region Data Get Api(For Common DnnApi Moudle)
        /// <summary>
        /// Returns the module's stored search fields in OrderId order, together with the operator
        /// row and its three show flags. When nothing is stored, it returns a built default field
        /// list instead.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage SearchOptions(AddEditRequest request)
        {
            var searchOptionsobj = new SearchOptionsResponse();
            var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
            
            // The comparison is ordinal and case-sensitive, so only the exact value "dnn" selects
            // the IsDnn rows. Any other value selects the non-Dnn rows.
            if (option.Value == "dnn")
                searchOptionsobj.SearchOptions =
                    searchOptionsRepo.GetItems().Where(q => q.IsDnn == true && q.ModuleId == request.ModuleId).OrderBy(q => q.OrderId).ToList();
            else
                searchOptionsobj.SearchOptions =
                    searchOptionsRepo.GetItems().Where(q => q.IsDnn == false && q.ModuleId == request.ModuleId).OrderBy(q => q.OrderId).ToList();

            // FirstOrDefault takes whichever operator row the repository yields first for this
            // module.
            searchOptionsobj.SearchOperators =
                searchOperatorsRepo.GetItems().Where(q => q.ModuleId == request.ModuleId).FirstOrDefault();

            if (searchOptionsobj.SearchOperators == null)
            {
                // The new object is not stored. It only lets the show flags below be read, so a
                // later GetOrAddSearchOperators call will still insert a row for this module.
                searchOptionsobj.SearchOperators = new UDMSearchOperators();
            }

            searchOptionsobj.ShowSearch1 = searchOptionsobj.SearchOperators.Search1;
            searchOptionsobj.ShowSearch2 = searchOptionsobj.SearchOperators.Search2;
            searchOptionsobj.ShowSearch3 = searchOptionsobj.SearchOperators.Search3;

            // The default list has 19 fields numbered from 1 in list order, all hidden and
            // unsearchable. For example, "Email" at index 2 gets OrderId 3. These items carry no
            // ModuleId or IsDnn; SaveOptions assigns both when it first stores them.
            if (searchOptionsobj.SearchOptions.Count <= 0)
            {
                List<string> standardfields = new List<string>()
                    {"FirstName", "LastName", "Email", "Address1", "Address2", "City", "Country", "State", "ZipCode", "Phone1", "Phone2", "Mobile", "Website", "Skype", "Twitter", "Facebook", "LinkedIn", "Speciality","Photo"};
                searchOptionsobj.SearchOptions = new List<UDMSearchOptions>();
                for (int i = 0; i < standardfields.Count(); i++)
                {
                    UDMSearchOptions options = new UDMSearchOptions();
                    options.OrderId = i + 1;
                    options.Name = standardfields[i];
                    options.Visibility = false;
                    options.Header = standardfields[i];
                    options.Search1 = false;
                    options.Search2 = false;
                    options.Search3 = false;
                    searchOptionsobj.SearchOptions.Add(options);
                }
            }
            // The object is serialized here, so the response content is the JSON text as a string
            // rather than the object itself.
            string strserialization = JsonConvert.SerializeObject(searchOptionsobj);
            return Request.CreateResponse(HttpStatusCode.OK, strserialization);
        }
        
        /// <summary>
        /// Copies the submitted show flags onto the operator row and the submitted field settings
        /// onto the stored fields. Fields are matched by name, and the submitted list is inserted
        /// as new rows when the module has none stored yet.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveOptions(SearchOptionsResponse request)
        {
            // The permission check runs before any repository write. A missing module and a caller
            // without edit access both get Forbidden.
            if (!CanEditSearchModule(request.ModuleId))
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            try
            {
                // On a module's first save, this call inserts the row and the update right after
                // overwrites its show flags with the request's values.
                var temp = GetOrAddSearchOperators(request.ModuleId);
                temp.Search1 = request.ShowSearch1;
                temp.Search2 = request.ShowSearch2;
                temp.Search3 = request.ShowSearch3;
                searchOperatorsRepo.UpdateItem(temp);

                var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
                var searchOptions = new List<UDMSearchOptions>();
                if (option.Value == "dnn")
                    searchOptions = searchOptionsRepo.GetItems().Where(q => q.IsDnn == true && q.ModuleId ==request.ModuleId).ToList();
                else
                    searchOptions = searchOptionsRepo.GetItems().Where(q => q.IsDnn == false && q.ModuleId == request.ModuleId).ToList();
                

                // Each stored field looks up the submitted item with exactly the same Name. If a
                // stored name is missing from the request, the null result throws on the next
                // line. Rows updated before that point stay saved, and the exception is returned
                // by the catch below.
                for (int i = 0; i < searchOptions.Count; i++)
                {
                    var SearchOption = request.SearchOptions.Where(q => q.Name == searchOptions[i].Name).FirstOrDefault();
                    searchOptions[i].OrderId = SearchOption.OrderId;
                    searchOptions[i].Header = SearchOption.Header;
                    searchOptions[i].Visibility = SearchOption.Visibility;
                    searchOptions[i].Search1 = SearchOption.Search1;
                    searchOptions[i].Search2 = SearchOption.Search2;
                    searchOptions[i].Search3 = SearchOption.Search3;
                    searchOptionsRepo.UpdateItem(searchOptions[i]);
                }
                // A module with no stored options was shown the default list: the submitted list is stored.
                if (searchOptions.Count == 0)
                    foreach (var submitted in request.SearchOptions)
                    {
                        // Module id and data source come from the server rather than from the
                        // submitted items.
                        submitted.ModuleId = request.ModuleId;
                        submitted.IsDnn = option.Value == "dnn";
                        searchOptionsRepo.InsertItem(submitted);
                    }
                
            }
            catch (Exception e)
            {
                // A failure also answers with status 200, so a client tells success from failure
                // only by the body: serialized true or a serialized exception.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(e));
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        /// <summary>
        /// Looks the module up without a tab id and allows the edit only when the module exists and
        /// the current user has edit access to it.
        /// </summary>
        private bool CanEditSearchModule(int moduleId)
        {
            var module = new ModuleController().GetModule(moduleId, Null.NullInteger, false);
            return module != null && ModulePermissionController.HasModuleAccess(SecurityAccessLevel.Edit, "EDIT", module);
        }

        /// <summary>
        /// The module's search-panel row; a module whose view has not seeded it yet gets it as the view seeds it.
        /// </summary>
        private UDMSearchOperators GetOrAddSearchOperators(int moduleId)
        {
            // Returns the existing row, or inserts one with all three searches shown and every
            // condition allowed.
            var operators = searchOperatorsRepo.GetItems().Where(q => q.ModuleId == moduleId).FirstOrDefault();
            if (operators == null)
            {
                // The 14 condition names are stored as one comma-joined string, the same format
                // SaveOperators writes from the submitted lists.
                string conditionNames = string.Join(",", new List<string>() { "equals", "does not equal", "is greater than", "is greater than or equal to", "is less than", "is less than or equal to", "begins with", "does not begin with", "ends with", "does not end with", "contains", "does not contain", "is empty", "is not empty" });
                operators = new UDMSearchOperators();
                operators.ModuleId = moduleId;
                operators.Search1 = true;
                operators.Search2 = true;
                operators.Search3 = true;
                operators.Search1Operators = conditionNames;
                operators.Search2Operators = conditionNames;
                operators.Search3Operators = conditionNames;
                searchOperatorsRepo.InsertItem(operators);
            }
            return operators;
        }

        /// <summary>
        /// Applies a list of OldOrderId to NewOrderId pairs to the module's search fields.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveOptionsOrder(OrderRequest request)
        {
            if (!CanEditSearchModule(request.ModuleId))
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            try
            {
                var searchOptions = new List<UDMSearchOptions>();
                var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
                if (option.Value == "dnn")
                {
                    foreach (var item in request.OrderList)
                    {
                        // All affected rows are gathered before any is renumbered. Renumbering in
                        // a single pass could pick up a row that had just received another row's
                        // old number. For a swap of 1 and 2 with rows A at 1 and B at 2, both are
                        // loaded first, then A becomes 2 and B becomes 1.
                        var tempOptions = searchOptionsRepo.GetItems().Where(q => q.IsDnn == true && q.ModuleId == request.ModuleId && q.OrderId == item.OldOrderId).FirstOrDefault();
                        searchOptions.Add(tempOptions);
                    }
                    foreach (var item in searchOptions)
                    {
                        // The lookup uses the row's OrderId before it is changed, which is still
                        // the old number it was fetched by. If an OldOrderId matched no row, a
                        // null entry was added and this line throws into the catch.
                        item.OrderId = request.OrderList.Where(q => q.OldOrderId == item.OrderId).FirstOrDefault().NewOrderId;
                        searchOptionsRepo.UpdateItem(item);
                    }
                }

                else
                {
                    // Same two-pass renumbering as above, applied to the non-Dnn rows.
                    foreach (var item in request.OrderList)
                    {
                        var tempOptions = searchOptionsRepo.GetItems().Where(q => q.IsDnn == false && q.ModuleId == request.ModuleId && q.OrderId == item.OldOrderId).FirstOrDefault();
                        searchOptions.Add(tempOptions);
                    }
                    foreach (var item in searchOptions)
                    {
                        item.OrderId = request.OrderList.Where(q => q.OldOrderId == item.OrderId).FirstOrDefault().NewOrderId;
                        searchOptionsRepo.UpdateItem(item);
                    }
                }

            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(e));
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveOperators(SearchOptionsResponse request)
        {
            if (!CanEditSearchModule(request.ModuleId))
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            try
            {
                var operators = GetOrAddSearchOperators(request.ModuleId);
                // A missing list is stored as an empty string, so the row is always written even
                // when a list was not sent.
                operators.Search1Operators =string.Join(",", request.Search1OperatorsList ?? new List<string>());
                operators.Search2Operators = string.Join(",", request.Search2OperatorsList ?? new List<string>());
                operators.Search3Operators = string.Join(",", request.Search3OperatorsList ?? new List<string>());
                searchOperatorsRepo.UpdateItem(operators);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(e));
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        /// <summary>
        /// Returns the module's grid column rows in OrderId order. Unlike SearchOptions, it builds
        /// no default list, so a module with no rows gets an empty JSON array.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage GridColumnTableSettings(AddEditRequest request)
        {
            var gridSettings = new List<UDMGridViewSettings>();
            var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
            if (option.Value == "dnn")
                gridSettings = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn == true && q.ModuleId == request.ModuleId).OrderBy(q => q.OrderId).ToList();
            else
                gridSettings = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn == false  && q.ModuleId == request.ModuleId).OrderBy(q => q.OrderId).ToList();
           
            string strserialization = JsonConvert.SerializeObject(gridSettings);
            return Request.CreateResponse(HttpStatusCode.OK, strserialization);
        }


        /// <summary>
        /// Renumbers grid columns with the same gather-then-update approach as SaveOptionsOrder, so
        /// swapped order ids do not collide.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveGridViewOrder(OrderRequest request)
        {
            if (!CanEditSearchModule(request.ModuleId))
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            try
            {
                var gridSettings = new List<UDMGridViewSettings>();
                var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
                if (option.Value == "dnn")
                {
                    foreach (var item in request.OrderList)
                    {
                        var tempOptions = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn == true && q.ModuleId == request.ModuleId && q.OrderId == item.OldOrderId).FirstOrDefault();
                        gridSettings.Add(tempOptions);
                    }
                    foreach (var item in gridSettings)
                    {
                        // The row still holds its old OrderId here, which is how its pair in the
                        // request is found. A pair with no matching row left a null entry that
                        // throws into the catch.
                        item.OrderId = request.OrderList.Where(q => q.OldOrderId == item.OrderId).FirstOrDefault().NewOrderId;
                        gridViewSettingsRepo.UpdateItem(item);
                    }
                }

                else
                {
                    foreach (var item in request.OrderList)
                    {
                        var tempOptions = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn == false && q.ModuleId == request.ModuleId && q.OrderId == item.OldOrderId).FirstOrDefault();
                        gridSettings.Add(tempOptions);
                    }
                    foreach (var item in gridSettings)
                    {
                        item.OrderId = request.OrderList.Where(q => q.OldOrderId == item.OrderId).FirstOrDefault().NewOrderId;
                        gridViewSettingsRepo.UpdateItem(item);
                    }
                }
                
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(e));
            }
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        /// <summary>
        /// Copies only the column name and visibility from the submitted grid list onto stored rows
        /// matched by Name. Order is left to SaveGridViewOrder.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveGridViewSettings(SearchOptionsResponse request)
        {
            if (!CanEditSearchModule(request.ModuleId))
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            try
            {
                var option = globalOptionsRepo.GetOption(request.ModuleId, "UserData");
                var gridViewSettings = new List<UDMGridViewSettings>();
                if (option.Value == "dnn")
                    gridViewSettings = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn == true && q.ModuleId == request.ModuleId).ToList();
                else
                    gridViewSettings = gridViewSettingsRepo.GetItems().Where(q => q.IsDnn == false && q.ModuleId == request.ModuleId).ToList();
                
                // Only stored rows are updated and nothing is inserted, so a module with no grid
                // rows saves nothing. A stored name absent from the request throws on the next
                // line after earlier rows are already saved.
                for (int i = 0; i < gridViewSettings.Count; i++)
                {
                    var gridViewSetting = request.GridViewSettingsList.Where(q => q.Name == gridViewSettings[i].Name).FirstOrDefault();
                    gridViewSettings[i].ColumnName = gridViewSetting.ColumnName;
                    gridViewSettings[i].Visibility = gridViewSetting.Visibility;
                    gridViewSettingsRepo.UpdateItem(gridViewSettings[i]);
                }
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(e));
            }

            // Returned when every matched row was updated, including when the module had none.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(true));
        }

        #endregion
    }
}
