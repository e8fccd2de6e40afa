using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalneLix.Tests;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Tools;

namespace ZalneLix.UDM_Pro.Tests
{
    /// <summary>
    /// The User Directory Manager Pro module in the host: its view and screens as pages, its Web API as the page's script
    /// calls it (POSTs of JSON with DNN's ModuleId/TabId headers). The signed-in user is the portal's administrator, made
    /// a host account (the actions without an authorize attribute are for hosts only).
    /// </summary>
    public class UDMProTests : IClassFixture<UDMProTests.UDMProSite>
    {
        /// <summary>A module id whose options are the People table's (UserData "people"); the view's module lists DNN users.</summary>
        private const int PeopleModule = 9002;
        private const int OptionsModule = 9003;
        private const int LinkedModule = 9004;

        public class UDMProSite : HostSite
        {
            public readonly HttpClient Client;
            public readonly ModuleInfo Module;
            public readonly int JaneId;

            public UDMProSite()
            {
                Client = Serve();
                Module = new ModuleController().GetModuleByDefinition(1, "ZalneLix.UDM_Pro");
                Sql("UPDATE Users SET IsSuperUser = 1 WHERE Username = 'admin'");
                Sql("INSERT INTO Users (Username, DisplayName, Email, FirstName, LastName) VALUES ('jane', 'Jane Doe', 'jane@127.0.0.1', 'Jane', 'Doe')");
                JaneId = Convert.ToInt32(Scalar("SELECT UserID FROM Users WHERE Username = 'jane'"));
                Sql("INSERT INTO UserPortals (UserId, PortalId) VALUES (" + JaneId + ", 1)");
                // The view seeds the module's options, columns and search panel.
                Get("Default.aspx?tabid=" + Module.TabID);
                RunInWebApp(delegate
                {
                    Utils.setDefaultSettings(PeopleModule);
                    Utils.setDefaultTableManagement(PeopleModule);
                    new GlobalOptionsRepository().UpdateData(PeopleModule, "UserData", "people");
                    return null;
                });
            }

            public void Sql(string sql)
            {
                SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, sql);
            }

            public object Scalar(string sql)
            {
                return SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text, sql);
            }

            public string Get(string url)
            {
                HttpResponseMessage response = Client.GetAsync(url).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                return body;
            }

            /// <summary>POSTs to the module's API as its script does; the answer's JSON (the actions send it as a JSON string).</summary>
            public JToken Post(string action, string json)
            {
                return Send(action, new StringContent(json, Encoding.UTF8, "application/json"));
            }

            public JToken Send(string action, HttpContent content)
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "DesktopModules/ZalneLix.UDM_Pro/API/ZalneLixUDMPro/" + action);
                request.Headers.Add("ModuleId", Module.ModuleID.ToString());
                request.Headers.Add("TabId", Module.TabID.ToString());
                request.Content = content;
                HttpResponseMessage response = Client.SendAsync(request).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, action + ": " + body);
                JToken result = JToken.Parse(body);
                return result.Type == JTokenType.String ? JToken.Parse((string)result) : result;
            }
        }

        private readonly UDMProSite _site;

        public UDMProTests(UDMProSite site)
        {
            _site = site;
        }

        private int AddPerson(string firstName, string lastName, string city)
        {
            return AddPerson(PeopleModule, firstName, lastName, city);
        }

        private int AddPerson(int module, string firstName, string lastName, string city)
        {
            JToken added = _site.Post("AddNewPeople", "{\"PeopleId\":0,\"ModuleId\":" + module + ",\"FirstName\":\"" + firstName + "\",\"LastName\":\"" + lastName +
                "\",\"Email\":\"" + firstName.ToLower() + "@127.0.0.1\",\"City\":\"" + city + "\",\"Country\":\"Norway\"}");
            Assert.True((bool)added["OK"], added.ToString());
            return (int)added["ElementId"];
        }

        private JArray AdminGrid(string search)
        {
            return (JArray)_site.Post("GetDataTable", "{\"draw\":1,\"start\":0,\"length\":50,\"columns\":[{\"data\":\"OrderId\"}],\"order\":[{\"column\":0,\"dir\":\"asc\"}]," +
                "\"search\":{\"value\":\"" + search + "\"},\"ModuleId\":" + PeopleModule + ",\"CurrentModuleId\":" + PeopleModule + ",\"CategoryId\":0,\"Url\":\"/p\"}")["data"];
        }

        [Fact]
        public void ViewRendersTheMainTemplateForTheSignedInUser()
        {
            string page = _site.Get("Default.aspx?tabid=" + _site.Module.TabID);
            Assert.Contains("<div class=\"udmDirectory\"><p class=\"udmWelcome\">admin</p>", page);
            Assert.Equal("MainTemplateView", (string)_site.Post("GetGlobalOption", "{\"ModuleId\":" + _site.Module.ModuleID + ",\"Name\":\"MainTemplateName\"}")["Value"]);
        }

        [Fact]
        public void PeopleAreAddedOrderedAndRemovedInTheAdminGrid()
        {
            int first = AddPerson("Olav", "Berg", "Tromso");
            int second = AddPerson("Kari", "Berg", "Tromso");
            Assert.Equal(new[] { "Olav", "Kari" }, AdminGrid("Berg").Select(p => (string)p["FirstName"]).ToArray());

            JArray grid = AdminGrid("Berg");
            int olavOrder = (int)grid[0]["OrderId"], kariOrder = (int)grid[1]["OrderId"];
            _site.Post("SaveOrder", "{\"ModuleId\":" + PeopleModule + ",\"OrderList\":[{\"OldOrderId\":" + olavOrder + ",\"NewOrderId\":" + kariOrder + "},{\"OldOrderId\":" + kariOrder + ",\"NewOrderId\":" + olavOrder + "}]}");
            Assert.Equal(new[] { "Kari", "Olav" }, AdminGrid("Berg").Select(p => (string)p["FirstName"]).ToArray());

            _site.Post("PeopleRemove", "{\"PeopleId\":" + second + ",\"ModuleId\":" + PeopleModule + "}");
            Assert.Equal(new[] { first }, AdminGrid("Berg").Select(p => (int)p["PeopleId"]).ToArray());
        }

        [Fact]
        public void PeopleAreListedWithTheirPhotoAndLocation()
        {
            int person = AddPerson("Tove", "Lie", "Bergen");
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(person.ToString()), "PeopleId");
            form.Add(new StringContent("Tove"), "FirstName");
            form.Add(new StringContent("Lie"), "LastName");
            form.Add(new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), "file", "face.png");
            JToken saved = _site.Send("SavePeoplePhoto", form);
            Assert.True((bool)saved["OK"], saved.ToString());

            JToken listed = _site.Post("PopulateDataTable", "{\"CategoryId\":0,\"ModuleId\":" + PeopleModule + "}");
            Assert.True((bool)listed["OK"], listed.ToString());
            Assert.Equal("\\Portals\\1\\ZalneLix.UDM_Pro\\Gallery\\" + person + "_ToveLie.png", (string)listed["peopleList"].Single(p => (int)p["EntityId"] == person)["Photo"]);
            Assert.Equal("0", (string)_site.Post("GetLocationForUser", "{\"ModuleId\":" + PeopleModule + ",\"ElementId\":" + person + "}")["Lat"]);
        }

        [Fact]
        public void WizardSavesAPersonWhoseEmptyFieldsComeAsNull()
        {
            string module = PeopleModule.ToString();
            JToken added = Wizard("{\"EntityId\":0,\"ModuleId\":" + module + ",\"CurrentModuleId\":" + module + ",\"CategoryId\":0,\"FirstName\":\"Eva\",\"LastName\":\"Moe\"," +
                "\"Email\":\"eva@127.0.0.1\",\"Skype\":null}");
            Assert.Equal("Created new Person: Eva Moe", (string)added["Message"]);
        }

        [Fact]
        public void CustomColumnIsAddedRenamedFilledByTheWizardAndTheImportAndDeleted()
        {
            // The view's module, whose grid and search panel the view seeded.
            string module = _site.Module.ModuleID.ToString();
            JToken added = _site.Post("AddEditColumn", "{\"ColumnId\":0,\"ModuleId\":" + module + ",\"ColumnName\":\"Shoe Size\",\"MaxLength\":10}");
            Assert.True((bool)added["OK"], added.ToString());
            JToken column = ((JArray)_site.Post("GetCustomFields", "{\"ModuleId\":" + module + "}")).Single();
            JToken renamed = _site.Post("AddEditColumn", "{\"ColumnId\":" + column["EntityId"] + ",\"ModuleId\":" + module + ",\"ColumnName\":\"Shoe Size EU\",\"MaxLength\":20}");
            Assert.True((bool)renamed["OK"], renamed.ToString());
            Assert.Equal("varchar(20)", _site.Scalar("SELECT COLUMN_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'ZalneLix_UDM_Pro_People' AND COLUMN_NAME = 'Shoe_Size_EU'"));

            string person = "\"ModuleId\":" + module + ",\"CurrentModuleId\":" + module + ",\"CategoryId\":0,\"FirstName\":\"Marit\",\"LastName\":\"Dahl\",\"Email\":\"marit@127.0.0.1\"";
            added = Wizard("{\"EntityId\":0," + person + ",\"Shoe_Size_EU\":\"39\"}");
            Assert.Equal("Created new Person: Marit Dahl", (string)added["Message"]);
            Wizard("{\"EntityId\":" + added["ElementId"] + "," + person + ",\"Shoe_Size_EU\":\"40\"}");
            Assert.Equal("40", _site.Scalar("SELECT Shoe_Size_EU FROM ZalneLix_UDM_Pro_People WHERE PeopleId = " + added["ElementId"]));

            // Jane imported into the People table, her user name in the custom column.
            string import = "{\"UserIds\":[\"" + _site.JaneId + "_1\"],\"CategoryId\":0,\"ModuleId\":" + module + ",\"ProfileList\":[\"DisplayName\",\"UserName\",\"Email\"" +
                string.Concat(Enumerable.Repeat(",\"City\"", 16)) + ",\"UserName\"]}";
            Assert.True((bool)_site.Post("StartImport", import)["OK"]);
            Assert.Equal("jane", _site.Scalar("SELECT Shoe_Size_EU FROM ZalneLix_UDM_Pro_People WHERE DnnUserId = " + _site.JaneId));
            // Imported again, the person is updated in place.
            _site.Sql("UPDATE ZalneLix_UDM_Pro_People SET Shoe_Size_EU = '' WHERE DnnUserId = " + _site.JaneId);
            Assert.True((bool)_site.Post("StartImport", import)["OK"]);
            Assert.Equal("jane", _site.Scalar("SELECT Shoe_Size_EU FROM ZalneLix_UDM_Pro_People WHERE DnnUserId = " + _site.JaneId));

            Assert.True((bool)_site.Post("DeleteColumn", "{\"ModuleId\":" + module + ",\"ElementId\":" + column["EntityId"] + "}")["OK"]);
            Assert.Empty((JArray)_site.Post("GetCustomFields", "{\"ModuleId\":" + module + "}"));
            Assert.Null(_site.Scalar("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'ZalneLix_UDM_Pro_People' AND COLUMN_NAME = 'Shoe_Size_EU'"));
        }

        /// <summary>The person wizard's save: its form field "data" holds the person's JSON.</summary>
        private JToken Wizard(string json)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(json), "data");
            JToken saved = _site.Send("SavePeopleWizard", form);
            Assert.True((bool)saved["OK"], saved.ToString());
            return saved;
        }

        [Fact]
        public void CategoriesAreAddedOnceAndRemoved()
        {
            Assert.True((bool)_site.Post("AddNewCategory", "{\"CategoryId\":0,\"CategoryName\":\"Partners\",\"CategoryDescription\":\"Firm partners\"}")["OK"]);
            JToken again = _site.Post("AddNewCategory", "{\"CategoryId\":0,\"CategoryName\":\"Partners\"}");
            Assert.False((bool)again["OK"]);
            Assert.Contains("already exist", (string)again["Message"]);

            JToken category = ((JArray)_site.Post("DdlPopulateCategory", "{}")).Single(c => (string)c["CategoryName"] == "Partners");
            _site.Post("CategoryRemove", "{\"CategoryId\":" + category["EntityId"] + ",\"Delete\":true}");
            Assert.DoesNotContain(((JArray)_site.Post("DdlPopulateCategory", "{}")), c => (string)c["CategoryName"] == "Partners");
        }

        [Fact]
        public void CategoryDescriptionIsEditedKeepingItsName()
        {
            Assert.True((bool)_site.Post("AddNewCategory", "{\"CategoryId\":0,\"CategoryName\":\"Suppliers\",\"CategoryDescription\":\"Firm suppliers\"}")["OK"]);
            JToken category = ((JArray)_site.Post("DdlPopulateCategory", "{}")).Single(c => (string)c["CategoryName"] == "Suppliers");
            JToken edited = _site.Post("AddNewCategory", "{\"CategoryId\":" + category["EntityId"] + ",\"CategoryName\":\"Suppliers\",\"CategoryDescription\":\"Our suppliers\"}");
            Assert.True((bool)edited["OK"], edited.ToString());
            Assert.Equal("Our suppliers", (string)_site.Post("PopulateCategory", "{\"CategoryId\":" + category["EntityId"] + "}")["CategoryDescription"]);
        }

        [Fact]
        public void GalleryUploadsGoToThePortalFolderWithTheirTagsAndRefuseOtherFileTypes()
        {
            int person = AddPerson("Ingrid", "Lund", "Bodo");
            int tag = (int)_site.Post("SaveTag", "{\"TagId\":0,\"TagName\":\"Portrait\"}")["EntityId"];

            JToken saved = _site.Send("SaveGalleryContent", Upload(person, tag, "face.png"));
            Assert.True((bool)saved["OK"], saved.ToString());
            JToken item = ((JArray)_site.Post("PopulateGalleryTable", "{\"AttachedTo\":" + person + ",\"ModuleId\":" + PeopleModule + "}")).Single();
            JToken gallery = _site.Post("PopulateGallery", "{\"ContentId\":" + item["EntityId"] + ",\"ModuleId\":" + PeopleModule + "}");
            string fileName = "Ingrid_Lund_" + item["EntityId"] + ".png";
            Assert.Equal("\\Portals\\1\\ZalneLix.UDM_Pro\\Gallery\\" + fileName, (string)gallery["Content"]);
            Assert.Equal(new[] { tag }, gallery["GalleryTagIds"].Select(t => (int)t).ToArray());
            Assert.True(File.Exists(Path.Combine(_site.WebRoot, "Portals", "1", "ZalneLix.UDM_Pro", "Gallery", fileName)));

            JToken refused = _site.Send("SaveGalleryContent", Upload(person, tag, "run.exe"));
            Assert.False((bool)refused["OK"]);
            Assert.Contains("The file type .exe is not allowed.", (string)refused["Message"]);
        }

        private static object SeedOptionsModule()
        {
            Utils.setDefaultSettings(OptionsModule);
            return null;
        }

        private static object SeedLinkedModule()
        {
            Utils.setDefaultSettings(LinkedModule);
            return null;
        }

        private static HttpContent Upload(int person, int tag, string fileName)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(person.ToString()), "AttachedTo");
            form.Add(new StringContent("0"), "ContentId");
            form.Add(new StringContent(PeopleModule.ToString()), "ModuleId");
            form.Add(new StringContent("image"), "ContentType");
            form.Add(new StringContent("Upload"), "Description");
            form.Add(new StringContent(tag.ToString()), "Tags");
            form.Add(new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), "file", fileName);
            return form;
        }

        /// <summary>SaveFile's form for a person's file; without a file name it sends no upload.</summary>
        private static HttpContent FileForm(int person, object fileId, string title, string description, string fileName)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(person.ToString()), "PeopleId");
            form.Add(new StringContent(fileId.ToString()), "FileId");
            form.Add(new StringContent(PeopleModule.ToString()), "ModuleId");
            form.Add(new StringContent(title), "Title");
            form.Add(new StringContent(description), "Description");
            if (fileName != null)
                form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF")), "file", fileName);
            return form;
        }

        [Fact]
        public void FilesAreSavedListedAndRemoved()
        {
            int person = AddPerson("Nils", "Holm", "Alta");
            Assert.True((bool)_site.Send("SaveFile", FileForm(person, 0, "CV", "Resume", "cv.pdf"))["OK"]);

            string request = "{\"ModuleId\":" + PeopleModule + ",\"PeopleId\":" + person + "}";
            JToken file = ((JArray)_site.Post("GetAllFiles", request)).Single();
            Assert.Equal("CV", (string)file["Title"]);
            Assert.True(File.Exists(Path.Combine(_site.WebRoot, ((string)file["FilePath"]).TrimStart('\\').Replace('\\', '/'))));

            _site.Post("RemoveFile", "{\"ModuleId\":" + PeopleModule + ",\"FileId\":" + file["EntityId"] + "}");
            Assert.Empty((JArray)_site.Post("GetAllFiles", request));
        }

        [Fact]
        public void FileTitleIsEditedWithoutANewUpload()
        {
            int person = AddPerson("Siri", "Vik", "Narvik");
            Assert.True((bool)_site.Send("SaveFile", FileForm(person, 0, "CV", "Resume", "cv.pdf"))["OK"]);
            string request = "{\"ModuleId\":" + PeopleModule + ",\"PeopleId\":" + person + "}";
            JToken file = ((JArray)_site.Post("GetAllFiles", request)).Single();

            Assert.True((bool)_site.Send("SaveFile", FileForm(person, file["EntityId"], "Diploma", "Master", null))["OK"]);
            Assert.Equal("Diploma", (string)((JArray)_site.Post("GetAllFiles", request)).Single()["Title"]);
        }

        [Fact]
        public void ColumnsAreMadeOptionalAndDisabled()
        {
            JToken email = ((JArray)_site.Post("GetAllFields", "{\"ModuleId\":" + _site.Module.ModuleID + "}")).Single(c => (string)c["ColumnName"] == "Email");
            string request = "{\"ModuleId\":" + _site.Module.ModuleID + ",\"ElementId\":" + email["EntityId"] + "}";
            _site.Post("DisableColumn", request);
            JToken column = _site.Post("PopulateColumn", request);
            Assert.True((bool)column["IsDisabled"]);
        }

        [Fact]
        public void SearchPanelOperatorsAreSaved()
        {
            int module = _site.Module.ModuleID;
            Assert.True((bool)_site.Post("SaveOperators", "{\"ModuleId\":" + module + ",\"Search1OperatorsList\":[\"equals\",\"contains\"],\"Search2OperatorsList\":[\"is empty\"],\"Search3OperatorsList\":null}"));
            JToken view = _site.Post("SearchOptionsUserView", "{\"ModuleId\":" + module + "}");
            Assert.Equal(new[] { "equals", "contains" }, view["Search1OperatorsList"].Select(o => (string)o).ToArray());
            Assert.Equal(new[] { "is empty" }, view["Search2OperatorsList"].Select(o => (string)o).ToArray());
        }

        [Fact]
        public void SearchPanelSlotsAreSavedBeforeTheViewHasSeededTheOperators()
        {
            int module = _site.Module.ModuleID;
            _site.Sql("DELETE FROM ZalneLix_UDM_Pro_SearchOperators WHERE ModuleId = " + module);
            _site.Sql("DELETE FROM ZalneLix_UDM_Pro_SearchOptions WHERE ModuleId = " + module);
            JToken options = _site.Post("SearchOptions", "{\"ModuleId\":" + module + "}");
            options["ModuleId"] = module;
            options["SearchOptions"][0]["Header"] = "Given name";
            options["ShowSearch1"] = true;
            options["ShowSearch2"] = false;
            options["ShowSearch3"] = true;
            Assert.True((bool)_site.Post("SaveOptions", options.ToString()));
            JToken view = _site.Post("SearchOptionsUserView", "{\"ModuleId\":" + module + "}");
            Assert.Equal(new[] { true, false, true }, new[] { (bool)view["ShowSearch1"], (bool)view["ShowSearch2"], (bool)view["ShowSearch3"] });
            Assert.Contains("equals", view["Search1OperatorsList"].Select(o => (string)o));
            // The default field list that was shown is stored as submitted.
            Assert.Equal("Given name", (string)_site.Post("SearchOptions", "{\"ModuleId\":" + module + "}")["SearchOptions"][0]["Header"]);
        }

        [Fact]
        public void ModuleOptionsAreSavedAndLoaded()
        {
            int module = OptionsModule;
            _site.RunInWebApp(SeedOptionsModule);
            _site.Post("SaveSettings", "{\"ModuleId\":" + module + ",\"SettingsData\":{\"UserData\":\"people\",\"ModuleId\":" + module + ",\"CategoryName\":-1," +
                "\"MainTemplate\":\"MainTemplateView\",\"DataTemplate\":\"GridViewTemplate\",\"SearchGridView\":true,\"FilterTemplate\":\"FilterTemplateView\"," +
                "\"DetailTemplate\":\"-1\",\"EditTemplate\":\"-1\",\"CategoryTemplate\":\"-1\",\"GoogleMapsApi\":\"\",\"GoogleMapsInitial\":\"\",\"GoogleMapsTemplate\":\"-1\"," +
                "\"UserProfileLat\":\"-1\",\"UserProfileLng\":\"-1\",\"ShowEditBtn\":true,\"GalleryTemplate\":\"-1\",\"GalleryTagTemplate\":\"-1\",\"FilesTemplate\":\"-1\",\"UsersRoleFilterName\":\"2\"}}");
            Dictionary<string, string> options = ((JArray)_site.Post("LoadSettings", "{\"ModuleId\":" + module + "}")).ToDictionary(o => (string)o["Name"], o => (string)o["Value"]);
            Assert.Equal("people", options["UserData"]);
            Assert.Equal("True", options["SearchGridView"]);
            Assert.Equal("2", options["UsersRoleFilterName"]);

            JToken option = _site.Post("GetGlobalOption", "{\"ModuleId\":" + module + ",\"Name\":\"ShowEditBtn\"}");
            _site.Post("SaveGlobalOption", "{\"ModuleId\":" + module + ",\"GlobalOptionId\":" + option["EntityId"] + ",\"Name\":\"ShowEditBtn\",\"Value\":\"False\"}");
            Assert.Equal("False", (string)_site.Post("GetGlobalOption", "{\"ModuleId\":" + module + ",\"Name\":\"ShowEditBtn\"}")["Value"]);
        }

        [Fact]
        public void GlobalOptionIsChangedAndTheSaveAnswersOk()
        {
            string option = "{\"ModuleId\":" + PeopleModule + ",\"Name\":\"MapsInitial\"";
            JToken stored = _site.Post("GetGlobalOption", option + "}");
            JToken saved = _site.Post("SaveGlobalOption", option + ",\"GlobalOptionId\":" + stored["EntityId"] + ",\"Value\":\"Oslo\"}");
            Assert.True((bool)saved["OK"], saved.ToString());
            Assert.Equal("Oslo", (string)_site.Post("GetGlobalOption", option + "}")["Value"]);
        }

        [Fact]
        public void MapLocatesTheUsersTheModuleLists()
        {
            // The view's module lists the administrators (role 1): the admin, not Jane.
            JToken located = _site.Post("GetLocationInfo", "{\"ModuleId\":" + _site.Module.ModuleID + ",\"PeopleIdArray\":[1," + _site.JaneId + "]}");
            Assert.Equal(new[] { 1 }, located["PeopleList"].Select(p => (int)p["EntityId"]).ToArray());
        }

        [Fact]
        public void FrontEndGridFiltersPeopleByTheSearchPanelAndListsDnnUsersOfTheRole()
        {
            AddPerson("Sigrid", "Aas", "Molde");
            AddPerson("Sverre", "Aas", "Kirkenes");
            string grid = "{\"draw\":3,\"start\":0,\"length\":10,\"columns\":[{\"data\":\"FirstName\"}],\"order\":[{\"column\":0,\"dir\":\"desc\"}],\"CategoryName\":\"-1\"," +
                "\"ModuleId\":" + PeopleModule + ",\"CurrentModuleId\":" + PeopleModule + ",\"Url\":\"/p\",\"firstFilter\":\"LastName\",\"operatorFirstFilter\":\"equals\",\"inputFirstFilter\":\"Aas\"";
            JToken both = _site.Post("GetPeopleDataTable", grid + "}");
            Assert.Equal(new[] { "Sverre", "Sigrid" }, both["data"].Select(p => (string)p["FirstName"]).ToArray());
            JToken molde = _site.Post("GetPeopleDataTable", grid + ",\"secondFilter\":\"City\",\"operatorSecondFilter\":\"begins with\",\"inputSecondFilter\":\"Mol\"}");
            Assert.Equal(1, (int)molde["recordsFiltered"]);
            Assert.Equal("Sigrid", (string)molde["data"][0]["FirstName"]);

            // The view's module lists DNN users of its role filter (the administrators, role 1): not Jane.
            JToken users = _site.Post("GetPeopleDataTable", "{\"draw\":1,\"start\":0,\"length\":10,\"CategoryName\":\"-1\",\"ModuleId\":" + _site.Module.ModuleID +
                ",\"CurrentModuleId\":" + _site.Module.ModuleID + ",\"Url\":\"/p\"}");
            Assert.Equal(new[] { "admin" }, users["data"].Select(u => (string)u["UserName"]).ToArray());
        }

        [Fact]
        public void TemplatesRenderTheUsersAndTheSearchPanel()
        {
            // The view's module lists DNN users: the data template counts the portal's users, as its list reads them.
            JToken data = _site.Post("DataTemplate", "{\"ModuleId\":" + _site.Module.ModuleID + ",\"Skip\":0,\"Take\":10,\"CategoryName\":\"-1\",\"OrderBy\":\"UserName\",\"SortOrder\":\"desc\"}");
            Assert.Contains("<li>Jane Doe jane@127.0.0.1</li><li>admin admin@127.0.0.1</li>", (string)data["HtmlResult"]);
            Assert.Equal("<form class=\"udmFilter\"><input type=\"text\" name=\"udmSearch\" /></form>", (string)_site.Post("SearchTemplate", "{}")["HtmlResult"]);
        }

        [Fact]
        public void DnnUsersAreListedForImport()
        {
            Assert.Equal(new[] { "1_1", _site.JaneId + "_1" }, ((JArray)_site.Post("CheckAllUsers", "{\"search2\":\"\",\"PortalId\":1}")).Select(u => (string)u).ToArray());
            Assert.Equal(new[] { _site.JaneId + "_1" }, ((JArray)_site.Post("CheckAllUsers", "{\"search2\":\"doe\",\"PortalId\":1}")).Select(u => (string)u).ToArray());
            // The import browser's page counts the portal's users (its SQL's "count (u.UserId)").
            Assert.Equal(2, (int)_site.Post("GetDnnUsers", "{\"draw\":1,\"start\":0,\"length\":10,\"PortalId\":1,\"search\":{\"value\":\"\"},\"columns\":[{\"data\":\"UserName\"}],\"order\":[{\"column\":0,\"dir\":\"asc\"}]}")["recordsTotal"]);
        }

        [Fact]
        public void DnnAccountIsEditedAndGetsTheNewPassword()
        {
            _site.Post("SaveDnnUser", "{\"UserId\":" + _site.JaneId + ",\"PortalId\":1,\"UserName\":\"jane\",\"FirstName\":\"Janet\",\"LastName\":\"Dale\"," +
                "\"DisplayName\":\"Janet Dale\",\"Email\":\"janet@127.0.0.1\",\"Password\":\"N3w-secret\"}");
            JToken user = _site.Post("GetDnnUserData", "{\"UserId\":" + _site.JaneId + ",\"PortalId\":1}");
            Assert.Equal("Janet Dale", (string)user["DisplayName"]);
            Assert.Equal("janet@127.0.0.1", (string)user["Email"]);
            Assert.NotNull(_site.Scalar("SELECT LastPasswordChangeDate FROM Users WHERE UserID = " + _site.JaneId + " AND Password IS NOT NULL AND PasswordResetToken IS NULL") as DateTime?);
            _site.Post("SaveDnnUser", "{\"UserId\":" + _site.JaneId + ",\"PortalId\":1,\"UserName\":\"jane\",\"FirstName\":\"Jane\",\"LastName\":\"Doe\",\"DisplayName\":\"Jane Doe\",\"Email\":\"jane@127.0.0.1\"}");
        }

        [Fact]
        public void ModuleLinkingKeepsTheModuleChosen()
        {
            int module = LinkedModule;
            _site.RunInWebApp(SeedLinkedModule);
            _site.Post("ChangeModule", "{\"ModuleId\":" + module + ",\"ActiveModuleId\":" + _site.Module.ModuleID + "}");
            Assert.Equal(_site.Module.ModuleID.ToString(), (string)_site.Post("GetModuleIdSettings", "{\"ModuleId\":" + module + "}"));
            JToken modules = _site.Post("DdlPopulateModuleIds", "{}");
            Assert.Equal(_site.Module.ModuleID, (int)modules.Single()["ModuleId"]);
        }

        [Fact]
        public void LookupsListCountriesRegionsRolesAndPortals()
        {
            _site.Sql("INSERT INTO Lists (ListName, Value, Text) VALUES ('Country', 'NO', 'Norway')");
            int norway = Convert.ToInt32(_site.Scalar("SELECT EntryID FROM Lists WHERE ListName = 'Country' AND Value = 'NO'"));
            _site.Sql("INSERT INTO Lists (ListName, Value, Text, ParentID) VALUES ('Region', '03', 'Oslo', " + norway + ")");
            Assert.Equal("Norway", (string)((JArray)_site.Post("GetCountries", "{}")).Single()["Text"]);
            Assert.Equal("Oslo", (string)((JArray)_site.Post("GetStatesByCountry", "{\"CountryId\":" + norway + "}")).Single()["Text"]);
            Assert.Equal(new[] { "Administrators", "Registered Users" }, _site.Post("GetRoles", "{}")["Roles"].Select(r => (string)r["RoleName"]).ToArray());
            Assert.Equal("ZalneLix", (string)((JArray)_site.Post("PopulatePortalId", "{}")).Single()["PortalName"]);
        }

        [Fact]
        public void CssEditorSavesTheModuleStyleSheet()
        {
            string css = File.ReadAllText(Path.Combine(_site.WebRoot, "DesktopModules", "ZalneLix.UDM_Pro", "module.css"));
            Assert.Equal(css, (string)_site.Post("PopulateCssEditor", "{}")["Message"]);
            _site.Post("SaveCssEditor", "{\"Message\":\".udmDirectory { color: navy; }\"}");
            Assert.Equal(".udmDirectory { color: navy; }", File.ReadAllText(Path.Combine(_site.WebRoot, "DesktopModules", "ZalneLix.UDM_Pro", "module.css")));
            _site.Post("SaveCssEditor", "{\"Message\":" + new JValue(css).ToString(Newtonsoft.Json.Formatting.None) + "}");
        }

        [Fact]
        public void TemplateHistoryListsTheLoggedVersionsAndTheSchemaFileDownloads()
        {
            Assert.Equal(HttpStatusCode.OK, _site.Client.GetAsync("DesktopModules/ZalneLix.UDM_Pro/API/ZalneLixUDMPro/DownloadSchemaFile").Result.StatusCode);
            _site.RunInWebApp(delegate
            {
                new UDMTemplateRepository().LogTemplateChange("MainTemplateView.ppl", 1, 1);
                new UDMTemplateRepository().LogTemplateChange("MainTemplateView.ppl", 1, 2);
                return null;
            });
            JArray history = (JArray)_site.Post("GetTemplateHistory", "{\"TemplateName\":\"MainTemplateView\",\"Type\":\"pv\"}");
            Assert.Equal(new[] { 2, 1 }, history.Select(h => (int)h["VersionNumber"]).ToArray());
            Assert.Equal("admin", (string)history[0]["UpdatedByUsername"]);
        }

        [Fact]
        public void SettingsAndContactsScreensSaveWhatIsEnteredAndOpenAgain()
        {
            string url = "Default.aspx?tabid=" + _site.Module.TabID + "&mid=" + _site.Module.ModuleID + "&ctl=";
            string field = "ctr" + _site.Module.ModuleID + "$";
            WebForm.PostBack(_site.Client, url + "ModuleSettings", _site.Get(url + "ModuleSettings"), field + "_btnSave",
                field + "_ddlMainTemplate", "MainTemplateView", field + "_txtGoogleApi", "maps-key", field + "_chkShowEditBtn", "on");
            string settings = _site.Get(url + "ModuleSettings");
            Assert.Matches("_ddlMainTemplate\">\\s*<option value=\"\">Please select</option>\\s*<option selected=\"selected\" value=\"MainTemplateView\"", settings);
            Assert.Contains("value=\"maps-key\"", settings);
            Assert.Contains("name=\"" + field + "_chkShowEditBtn\" checked=\"checked\"", settings);

            WebForm.PostBack(_site.Client, url + "ModuleContacts", _site.Get(url + "ModuleContacts"), field + "_btnSave", field + "_txtGoogleApi", "contacts-key");
            Assert.Contains("value=\"contacts-key\"", _site.Get(url + "ModuleContacts"));
        }

        [Fact]
        public void ProfileEditorSavesTheEditedUsersProfileAndTheViewListsTheTokens()
        {
            string url = "Default.aspx?tabid=" + _site.Module.TabID + "&edituserid=" + _site.JaneId + "&editportalid=1";
            string page = _site.Get(url);
            Assert.Contains("[City]<br/>", page);
            string editor = "ctr" + _site.Module.ModuleID + "$_ctlUserProfileEdit$";
            WebForm.PostBack(_site.Client, url, page, "", editor + "_ctlProfile$City", "Hamar", editor + "_btnUpdateProfile", "Update");
            Assert.Equal("Hamar", _site.Scalar("SELECT p.PropertyValue FROM UserProfile p JOIN ProfilePropertyDefinition d ON d.PropertyDefinitionID = p.PropertyDefinitionID " +
                "WHERE p.UserID = " + _site.JaneId + " AND d.PropertyName = 'City'"));
        }

        [Fact]
        public void LicenceScreenShowsTheRefusal()
        {
            string url = "Default.aspx?tabid=" + _site.Module.TabID + "&mid=" + _site.Module.ModuleID + "&ctl=ModuleLicense";
            string page = _site.Get(url);
            Assert.Contains("for domain: 127.0.0.1:18006", page);
            page = WebForm.PostBack(_site.Client, url, page, "", "ctr" + _site.Module.ModuleID + "$_txtLicenseKey", "KEY-1", "ctr" + _site.Module.ModuleID + "$_btnCheck", "Register");
            Assert.DoesNotContain("is registered!", page);
            // The screen opens again with the key kept, still refused; offline registration asks for its keys.
            page = _site.Get(url);
            Assert.Contains("value=\"KEY-1\"", page);
            Assert.Contains("for domain: 127.0.0.1:18006", page);
            page = WebForm.PostBack(_site.Client, url, page, "", "ctr" + _site.Module.ModuleID + "$_chkOffline", "on", "ctr" + _site.Module.ModuleID + "$_btnCheck", "Register");
            Assert.Contains("Please enter the offline key of your licence.", page);
            Assert.Equal(0L, Convert.ToInt64(_site.Scalar("SELECT COUNT(*) FROM UDM_Pro_LicenseDomains")));
        }

        [Fact]
        public void TemplateTokensTakeTheUserAndProfileValuesAndSkipWhatTheyGuard()
        {
            _site.Sql("INSERT INTO ZB_UserProfile_FirmMembers (FirmId, UserId, MemberRole) VALUES (1, 1, 'Owner')");
            string parsed = (string)_site.RunInWebApp(delegate
            {
                HttpContext.Current.Items["PortalSettings"] = new PortalSettings(1);
                UserInfo user = UserController.GetUserById(1, 1);
                user.Profile.SetProfileProperty("City", "Hamar");
                return TemplateItemParser.ParseTemplate("[USERNAME]#[USERID]:[DISPLAYNAME] [CITY][NOSUCHTOKEN] \\{X\\}[ISAUTHENTICATED] in[/ISAUTHENTICATED]" +
                    "[HASREVIEWS] reviewed[/HASREVIEWS][ISFIRMOWNER] owner[/ISFIRMOWNER]", user);
            });
            Assert.Equal("admin#1:admin Hamar [X] owner", parsed);
        }

        [Fact]
        public void NotEqualExpressionWithAListShowsItsBlockOnlyForValuesOutsideTheList()
        {
            string parsed = (string)_site.RunInWebApp(delegate
            {
                HttpContext.Current.Items["PortalSettings"] = new PortalSettings(1);
                return TemplateItemParser.ParseTemplate("[EXPRESSION:USERNAME:<>:admin,jane]listed[/EXPRESSION:USERNAME:<>:admin,jane]" +
                    "[EXPRESSION:USERNAME:<>:jane,joe]not listed[/EXPRESSION:USERNAME:<>:jane,joe]", UserController.GetUserById(1, 1));
            });
            Assert.Equal("not listed", parsed);
        }
    }
}
