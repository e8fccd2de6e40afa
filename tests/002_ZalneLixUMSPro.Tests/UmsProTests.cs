using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.UMS_Pro.Tests
{
    /// <summary>
    /// UMS Pro in the host: its page and licence screen, and its Web API as the page's script calls it (POSTs of JSON
    /// under DesktopModules/ZalneLix.UMS_Pro/API/), whose answers are JSON strings holding JSON. The signed-in user is the
    /// portal's administrator, who is no super user: the actions it may run are those the permission matrix gives its role.
    /// </summary>
    public class UmsProTests : IClassFixture<UmsProTests.UmsProSite>
    {
        public class UmsProSite : HostSite
        {
            public readonly HttpClient Client;
            public readonly ModuleInfo Module;

            public UmsProSite()
            {
                Client = Serve();
                Module = new ModuleController().GetModuleByDefinition(1, "ZalneLix UMS Pro");
            }

            /// <summary>The action's answer, parsed twice (CreateResponse serialises the JSON string the action made).</summary>
            public JToken Post(string action, string json)
            {
                HttpResponseMessage response = Client.PostAsync("DesktopModules/ZalneLix.UMS_Pro/API/" + action, new StringContent(json, Encoding.UTF8, "application/json")).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                JToken token = JToken.Parse(body);
                return token.Type == JTokenType.String ? JToken.Parse((string)token) : token;
            }

            /// <summary>Gives the portal's Administrators role (id 1) the permission matrix's action of that name.</summary>
            public void Grant(string actionName)
            {
                int actionId = Scalar("SELECT ActionId FROM ZalneLix_UMS_Pro_ActionsPermissions WHERE ActionName = '" + actionName.Replace("'", "''") + "'");
                Assert.True((bool)Post("Admin/SavePermission", "{\"PortalId\":1,\"ActionId\":" + actionId + ",\"RoleIds\":[1],\"Included\":true,\"Excluded\":false}")["OK"]);
            }

            /// <summary>
            /// Switches the module's profile provider back to DNN's: DNN saves the profile with each saved user, and the
            /// scheduled import's threads have no request for the provider's audit.
            /// </summary>
            public void ProfileProviderOff()
            {
                Grant("Audit View");
                Assert.False((bool)Post("AuditProvider/EnableDisableAudit", "{\"PortalId\":1,\"ProviderName\":\"UMSProProfileProvider\",\"ProfileList\":[]}")["OK"]);
            }

            /// <summary>Runs the work with the signed-in administrator taken out of the Administrators role (id 1): a plain registered user.</summary>
            public void AsPlainUser(Action work)
            {
                Execute("DELETE FROM UserRoles WHERE RoleID = 1 AND UserID = (SELECT UserID FROM Users WHERE Username = 'admin')");
                try
                {
                    work();
                }
                finally
                {
                    Execute("INSERT INTO UserRoles (UserID, RoleID) SELECT UserID, 1 FROM Users WHERE Username = 'admin'");
                }
            }

            public int Scalar(string sql)
            {
                return Convert.ToInt32(SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text, sql));
            }

            public string Text(string sql)
            {
                return Convert.ToString(SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text, sql));
            }

            public void Execute(string sql)
            {
                SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, sql);
            }
        }

        private readonly UmsProSite _site;

        public UmsProTests(UmsProSite site)
        {
            _site = site;
        }

        [Fact]
        public void MainViewShowsItsMenuAndTrialBannerAndTheLicenceScreenRefusesAKeyTheServerDoesNotKnow()
        {
            string page = _site.Client.GetStringAsync("Default.aspx?tabid=" + _site.Module.TabID).Result;
            Assert.Contains(">Module Settings</a>", page);
            Assert.Contains(">License</a>", page);
            // The licence server knows no trial: the trial banner module puts its notice on the site's pages.
            Assert.Contains("<div id=\"UMSProEvaluationNotice\"", page);

            string url = "Default.aspx?tabid=" + _site.Module.TabID + "&mid=" + _site.Module.ModuleID + "&ctl=ModuleLicense";
            page = _site.Client.GetStringAsync(url).Result;
            Assert.Contains("valuation", page);
            Assert.Contains("for domain: 127.0.0.1:8080", page);
            string field = "ctr" + _site.Module.ModuleID + "$";
            page = WebForm.PostBack(_site.Client, url, page, "", field + "_btnCheck", "Register", field + "_txtLicenseKey", "KEY-1");
            Assert.DoesNotContain("is registered!", page);
            page = WebForm.PostBack(_site.Client, url, page, "", field + "_btnCheck", "Register", field + "_txtLicenseKey", "KEY-1", field + "_chkOffline", "on");
            Assert.Contains("Enter the offline key", page);
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM UMS_Pro_LicenseDomains"));
        }

        [Fact]
        public void GeneratedUsersCountOnTheDashboardOnceTheMatrixAllowsTheGenerator()
        {
            JToken refused = _site.Post("Admin/GenerateUsers", "{\"Prefix\":\"gen\",\"Amount\":2,\"PortalId\":1}");
            Assert.Equal("You don't have permission.", (string)refused["ErrorMessage"]);

            _site.Grant("Enable User Generator");
            Assert.Equal("2 users(s) added", (string)_site.Post("Admin/GenerateUsers", "{\"Prefix\":\"gen\",\"Amount\":2,\"PortalId\":1}")["Message"]);
            Assert.Equal("0 users(s) added", (string)_site.Post("Admin/GenerateUsers", "{\"Prefix\":\"gen\",\"Amount\":2,\"PortalId\":1}")["Message"]);

            SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, "UPDATE Users SET LockedOut = 1 WHERE Username = 'gen0'");
            JToken counts = _site.Post("Dashboard/CountInformations", "{\"PortalId\":1}");
            Assert.Equal(1, (int)counts["LockedOutUsers"]);
            Assert.Equal(_site.Scalar("SELECT COUNT(DISTINCT UserID) FROM UserRoles WHERE RoleID = 1"), (int)counts["AdminUsers"]);
            JToken chart = _site.Post("Dashboard/UsersChart", "{\"PortalId\":1,\"StartDate\":\"" + DateTime.Now.AddDays(-1).ToString("s") + "\",\"EndDate\":\"" +
                DateTime.Now.AddDays(1).ToString("s") + "\",\"DayOrMonth\":false}");
            Assert.Equal(_site.Scalar("SELECT COUNT(*) FROM Users u JOIN UserPortals up ON up.UserId = u.UserID WHERE up.PortalId = 1 AND u.CreatedOnDate > NOW() - INTERVAL 1 DAY"),
                (int)chart.Sum(point => (decimal)point["UsersCount"]));
        }

        [Fact]
        public void UserSwitcherSwitchesToAUserButNotToAnAdministrator()
        {
            _site.Grant("Enable User Switcher");
            Assert.Equal("Switching to Administrator is unavailable.", (string)_site.Post("Admin/SwitchUser", "{\"DataType\":\"byUserName\",\"TxtInfo\":\"admin\",\"PortalId\":1}")["Message"]);
            Assert.Equal("Please select user from list.", (string)_site.Post("Admin/SwitchUser", "{\"DataType\":\"byUserId\",\"TxtInfo\":\"999\",\"PortalId\":1}")["Message"]);
            // The switcher's search list (its SQL's TOP 10).
            Assert.Equal("admin", (string)_site.Post("Admin/GetUsersList", "{\"DataType\":\"byUserName\",\"TxtInfo\":\"adm\",\"PortalId\":1}")[0]);
        }

        [Fact]
        public void SavedQueryActionGivesItsRowsTheRoleAndItsScheduleRunsAsATask()
        {
            _site.Grant("Query Add/Edit/Delete");
            _site.Grant("Actions Add/Edit/Duplicate/Delete");
            _site.Grant("Actions Execute");
            SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text,
                "INSERT INTO Users (Username, DisplayName, Email) VALUES ('qa1', 'qa1', 'qa1@example.com'); INSERT INTO UserPortals (UserId, PortalId) SELECT UserID, 1 FROM Users WHERE Username = 'qa1'");
            Assert.True((bool)_site.Post("QueryAction/SaveQuery", "{\"QueryId\":0,\"QueryName\":\"qa users\",\"QueryText\":\"select UserID from Users where Username = 'qa1'\"}")["OK"]);
            int queryId = _site.Scalar("SELECT QueryId FROM ZalneLix_UMS_Pro_QM_Queries WHERE QueryName = 'qa users'");
            Assert.True((bool)_site.Post("QueryAction/SaveAction", "{\"ActionId\":0,\"ActionName\":\"qa admins\",\"ChoosenAction\":\"rolesSwitchActionModal\",\"QueryId\":" + queryId +
                ",\"PortalId\":1,\"RolesToSet\":\"1\",\"RolesToRemove\":\"\",\"SchedulerEnabled\":true,\"SpecifyWhen\":\"schedulerRepeat\",\"NumberRepeat\":1,\"RepeatPeriod\":\"Days\",\"DaysOfWeek\":[]," +
                "\"StartingDate\":\"" + DateTime.Now.AddHours(-1).ToString("s") + "\"}")["OK"]);
            int actionId = _site.Scalar("SELECT ActionId FROM ZalneLix_UMS_Pro_Actions WHERE ActionName = 'qa admins'");
            // A second scheduled action gets a schedule of its own and leaves the first one's as it was.
            Assert.True((bool)_site.Post("QueryAction/SaveAction", "{\"ActionId\":0,\"ActionName\":\"qa later\",\"QueryId\":" + queryId + ",\"PortalId\":1,\"SchedulerEnabled\":true," +
                "\"SpecifyWhen\":\"schedulerOnce\",\"DaysOfWeek\":[],\"StartingDate\":\"" + DateTime.Now.AddDays(2).ToString("s") + "\"}")["OK"]);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Schedule s JOIN ZalneLix_UMS_Pro_Actions a ON a.ActionId = s.ActionId WHERE a.ActionName = 'qa later'"));

            Assert.True((bool)_site.Post("QueryAction/ExecuteAction", "{\"ActionId\":" + actionId + "}")["OK"]);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM UserRoles ur JOIN Users u ON u.UserID = ur.UserID WHERE u.Username = 'qa1' AND ur.RoleID = 1"));

            Assert.True(_site.RunTask("ZalneLix.UMS_Pro.Tools.Schedulers.SchedulerActions"));
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_ScheduleLog l JOIN ZalneLix_UMS_Pro_Schedule s ON s.ScheduleId = l.ScheduleId WHERE s.ActionId = " + actionId + " AND l.ErrorMessage = 'Success'"));
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Schedule WHERE ActionId = " + actionId + " AND NextStart > NOW()"));
        }

        [Fact]
        public void EmailActionSendsItsMailToTheCcAddressToo()
        {
            _site.Grant("Query Add/Edit/Delete");
            _site.Grant("Actions Add/Edit/Duplicate/Delete");
            _site.Grant("Actions Execute");
            Assert.True((bool)_site.Post("QueryAction/SaveQuery", "{\"QueryId\":0,\"QueryName\":\"mail admin\",\"QueryText\":\"select UserID, Email from Users where Username = 'admin'\"}")["OK"]);
            int queryId = _site.Scalar("SELECT QueryId FROM ZalneLix_UMS_Pro_QM_Queries WHERE QueryName = 'mail admin'");
            Assert.True((bool)_site.Post("QueryAction/SaveAction", "{\"ActionId\":0,\"ActionName\":\"mail with cc\",\"ChoosenAction\":\"emailSendingActionModal\",\"QueryId\":" + queryId +
                ",\"PortalId\":1,\"FromEmail\":\"from@example.com\",\"ToEmail\":\"${Email}\",\"CCEmail\":\"cc@example.com\",\"BCCEmail\":\"bcc@example.com\",\"SubjectEmail\":\"Action with cc\"," +
                "\"BodyEmail\":\"Hello ${UserID}\",\"DaysOfWeek\":[]}")["OK"]);
            int actionId = _site.Scalar("SELECT ActionId FROM ZalneLix_UMS_Pro_Actions WHERE ActionName = 'mail with cc'");

            Assert.True((bool)_site.Post("QueryAction/ExecuteAction", "{\"ActionId\":" + actionId + "}")["OK"]);
            string mail = System.IO.Directory.GetFiles(System.IO.Path.Combine(_site.WebRoot, "App_Data", "Mail"), "*.eml").Select(System.IO.File.ReadAllText).Single(text => text.Contains("Subject: Action with cc"));
            Assert.Contains("To: admin@127.0.0.1", mail);
            Assert.Contains("Cc: cc@example.com", mail);
        }

        [Fact]
        public void TheInternalKeyIsSavedByAnAdministratorButNotByAPlainUser()
        {
            Assert.True((bool)_site.Post("EUP/SaveSettings", "{\"InternalKey\":\"admin key\"}")["OK"]);
            string saved = _site.Text("SELECT SettingValue FROM ZalneLix_UMS_Pro_GlobalOptions WHERE SettingName = 'InternalKey'");
            Assert.Equal("admin key", Tools.CryptoHelper.Decrypt(saved));

            _site.AsPlainUser(() => Assert.Equal("You don't have permission.", (string)_site.Post("EUP/SaveSettings", "{\"InternalKey\":\"another key\"}")["ErrorMessage"]));
            Assert.Equal(saved, _site.Text("SELECT SettingValue FROM ZalneLix_UMS_Pro_GlobalOptions WHERE SettingName = 'InternalKey'"));
        }

        [Fact]
        public void SchedulesAreChangedAndRemovedByAnAdministratorButNotByAPlainUser()
        {
            _site.Execute("INSERT INTO ZalneLix_UMS_Pro_Schedule (StartingDate, SpecifyWhen, NumberRepeat, RepeatPeriod, Type, IsActive) VALUES (NOW(), 'schedulerOnce', 0, 'Days', 'export', 0)");
            int scheduleId = _site.Scalar("SELECT MAX(ScheduleId) FROM ZalneLix_UMS_Pro_Schedule");
            string schedule = "{\"ScheduleId\":" + scheduleId + ",\"Activate\":true,\"StartingDate\":\"" + DateTime.Now.AddDays(1).ToString("s") +
                "\",\"SpecifyWhen\":\"schedulerRepeat\",\"DaysOfWeek\":[],\"NumberRepeat\":2,\"RepeatPeriod\":\"Days\"}";
            _site.AsPlainUser(() =>
            {
                foreach (string action in new[] { "Admin/ActivateSchedule", "Admin/SaveSchedule", "Admin/RemoveSchedule" })
                {
                    Assert.Equal("You don't have permission.", (string)_site.Post(action, schedule)["ErrorMessage"]);
                }
            });
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Schedule WHERE ScheduleId = " + scheduleId + " AND IsActive = 0 AND NumberRepeat = 0"));

            Assert.True((bool)_site.Post("Admin/SaveSchedule", schedule)["OK"]);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Schedule WHERE ScheduleId = " + scheduleId + " AND IsActive = 1 AND NumberRepeat = 2"));
            Assert.True((bool)_site.Post("Admin/RemoveSchedule", schedule)["OK"]);
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Schedule WHERE ScheduleId = " + scheduleId));
        }

        [Fact]
        public void AnExportOfUsersAndRolesIsOneXmlDocument()
        {
            string xml = (string)_site.RunInWebApp(delegate
            {
                Components.ExportTemplate template = new Components.ExportTemplate
                {
                    ExportFields = new System.Collections.Generic.List<Tools.ExportField>
                    {
                        new Tools.ExportField { FieldName = "Username", Type = Tools.ExportFieldType.User, Included = true, OrderID = 1 },
                        new Tools.ExportField { FieldName = "RoleName", Type = Tools.ExportFieldType.Role, Included = true, OrderID = 2 }
                    }
                };
                string path = new Tools.ImportExport.XmlExportUtils().GenerateXml(new System.Collections.Generic.List<DotNetNuke.Entities.Users.UserInfo> { new DotNetNuke.Entities.Users.UserInfo { Username = "ana" } },
                    new System.Collections.Generic.List<DotNetNuke.Security.Roles.RoleInfo> { new DotNetNuke.Security.Roles.RoleInfo { RoleName = "Staff" } }, null, null, null, template);
                return System.IO.File.ReadAllText(path);
            });
            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Parse(xml);
            Assert.Equal("ana", (string)document.Root.Element("USERS").Element("Username"));
            Assert.Equal("Staff", (string)document.Root.Element("ROLES").Element("RoleName"));
        }

        [Fact]
        public void ExportAndEmailTemplatesAreSavedFoundAndDeleted()
        {
            _site.Grant("Editing Email Templates");
            Assert.True((bool)_site.Post("Admin/SaveExportTemplate", "{\"TemplateEdit\":\"-1\",\"TemplateName\":\"names\",\"ExportFields\":[{\"FieldName\":\"Username\",\"Type\":0,\"Included\":true,\"OrderID\":1}]}")["OK"]);
            Assert.Equal("Username", (string)_site.Post("Admin/GetExportTemplate", "{\"TemplateName\":\"names\"}")["ExportFields"][0]["FieldName"]);
            Assert.True((bool)_site.Post("Admin/DeleteExportTemplate", "{\"TemplateEdit\":\"names\"}")["OK"]);
            Assert.Empty(_site.Post("Admin/PopulateExportTemplates", "{}"));
            Assert.Contains("value='AffiliateID'", (string)_site.Post("Admin/PopulateExportColumns", "{\"TableId\":\"userDataTable\",\"PortalId\":1}")["HtmlResult"]);

            Assert.True((bool)_site.Post("Admin/EmailTemplateSave", "{\"TemplateName\":\"welcome\",\"TemplateType\":0,\"EmailSubject\":\"Hi\",\"EmailContent\":\"Hello [Username]\"}")["OK"]);
            Assert.Equal("Hello [Username]", (string)_site.Post("Admin/PopulateEmailTemplate", "{\"TemplateName\":\"welcome\",\"TemplateType\":0}")["_emailContent"]);
        }
        [Fact]
        public void ExtendedProfilesKeepTheChosenPropertyEncryptedAndItDecryptsBack()
        {
            _site.Grant("Enable Profile Provider");
            int cityId = _site.Scalar("SELECT PropertyDefinitionID FROM ProfilePropertyDefinition WHERE PortalID = 1 AND PropertyName = 'City'");
            _site.Execute("INSERT INTO Users (Username, DisplayName, Email) VALUES ('eup1', 'eup1', 'eup1@example.com'); INSERT INTO UserPortals (UserId, PortalId) SELECT UserID, 1 FROM Users WHERE Username = 'eup1'; " +
                "INSERT INTO UserProfile (UserID, PropertyDefinitionID, PropertyValue) SELECT UserID, " + cityId + ", 'Zagreb' FROM Users WHERE Username = 'eup1'");

            Assert.True((bool)_site.Post("EUP/SaveProfileProvider", "{\"PortalId\":1,\"EncryptProfilesList\":[" + cityId + "],\"AuditProfilesList\":[]}")["OK"]);
            Assert.True((bool)_site.Post("EUP/PopulatePortalsSettings", "{}")["PortalsList"][0]["IsEnabled"]);
            string stored = _site.Text("SELECT p.City FROM ZalneLix_UMS_Pro_UserProfile p JOIN Users u ON u.UserID = p.UserId WHERE u.Username = 'eup1'");
            Assert.NotEqual("Zagreb", stored);
            Assert.Equal("Zagreb", Tools.CryptoHelper.Decrypt(stored));
            Assert.NotEqual(Tools.CryptoHelper.Encrypt("Zagreb"), Tools.CryptoHelper.Encrypt("Zagreb"));
            Assert.Throws<System.Security.Cryptography.CryptographicException>(() => new Tools.CryptoHelper().Decrypt(stored, "another key"));

            // Switched off with the transfer, the values held only in the module's table go back into DNN's profiles.
            _site.Execute("DELETE p FROM UserProfile p JOIN Users u ON u.UserID = p.UserID WHERE u.Username = 'eup1' AND p.PropertyDefinitionID = " + cityId);
            _site.Post("EUP/SaveEupSettings", "{\"PortalId\":1,\"SettingName\":\"EUP_Portal_1\",\"SettingValue\":\"false\",\"TransferDataToDnn\":true}");
            Assert.Equal("Zagreb", _site.Text("SELECT p.PropertyValue FROM UserProfile p JOIN Users u ON u.UserID = p.UserID WHERE u.Username = 'eup1' AND p.PropertyDefinitionID = " + cityId));
            _site.ProfileProviderOff();
        }

        [Fact]
        public void ProfileSavesAreAuditedForTheListedPropertiesWhenTheirValueChanges()
        {
            _site.Grant("Enable Profile Provider");
            _site.Grant("Audit View");
            int cityId = _site.Scalar("SELECT PropertyDefinitionID FROM ProfilePropertyDefinition WHERE PortalID = 1 AND PropertyName = 'City'");
            _site.Post("EUP/SaveProfileProvider", "{\"PortalId\":1,\"EncryptProfilesList\":[],\"AuditProfilesList\":[\"" + cityId + "\"]}");

            string url = "Default.aspx?tabid=" + _site.Module.TabID + "&edituserid=1&viewuserid=1&viewportalid=1";
            string field = "ctr" + _site.Module.ModuleID + "$_ctlUserProfileView$";
            for (int i = 0; i < 2; i++)
            {
                WebForm.PostBack(_site.Client, url, HostSite.Get(_site.Client, url), "", field + "_btnUpdateProfile", "Update",
                    field + "_ctlProfile$City", "Split", field + "_ctlProfile$Telephone", "555");
            }
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Audit_Profile WHERE UserId = 1"));
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Audit_Profile WHERE UserId = 1 AND PropertyDefinitionID = " + cityId + " AND PropertyValueNew = 'Split'"));

            JToken grid = _site.Post("AuditProvider/GetProfileAuditTableData", "{\"draw\":3,\"start\":0,\"length\":10,\"search\":{\"value\":\"nothing like it\"},\"portalId\":1}");
            Assert.Equal(_site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Audit_Profile"), (int)grid["recordsTotal"]);
            Assert.Equal(0, (int)grid["recordsFiltered"]);
            grid = _site.Post("AuditProvider/GetProfileAuditTableData", "{\"draw\":4,\"start\":0,\"length\":10,\"search\":{\"value\":\"city\"},\"portalId\":1}");
            Assert.Contains(grid["data"], row => (string)row["UserName"] == "admin");
            _site.ProfileProviderOff();
        }

        [Fact]
        public void UserSavesAreAuditedForTheChosenFieldsOnceTheMembershipAuditIsOn()
        {
            _site.Execute("INSERT INTO Users (Username, DisplayName, Email, FirstName, LastName) VALUES ('aud1', 'aud1', 'aud1@example.com', 'Ana', 'Kos'); " +
                "INSERT INTO UserPortals (UserId, PortalId) SELECT UserID, 1 FROM Users WHERE Username = 'aud1'");
            int userId = _site.Scalar("SELECT UserID FROM Users WHERE Username = 'aud1'");
            _site.Grant("Audit View");
            Assert.True((bool)_site.Post("AuditProvider/EnableDisableAudit", "{\"PortalId\":1,\"ProviderName\":\"UMSProMembershipProvider\",\"LastName\":true}")["OK"]);

            // The profile editor saves a new last name: DNN saves the user through the membership provider that web.config names.
            string url = "Default.aspx?tabid=" + _site.Module.TabID + "&edituserid=" + userId + "&viewuserid=" + userId + "&viewportalid=1";
            string field = "ctr" + _site.Module.ModuleID + "$_ctlUserProfileView$";
            WebForm.PostBack(_site.Client, url, HostSite.Get(_site.Client, url), "", field + "_btnUpdateProfile", "Update",
                field + "_ctlProfile$FirstName", "Ana", field + "_ctlProfile$LastName", "Novak");
            // The switch turns it off again (the scheduled import's thread has no request for the audit's settings).
            Assert.False((bool)_site.Post("AuditProvider/EnableDisableAudit", "{\"PortalId\":1,\"ProviderName\":\"UMSProMembershipProvider\"}")["OK"]);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_Audit_Users WHERE UserId = " + userId));
            Assert.Equal("Novak", _site.Text("SELECT FieldValueNew FROM ZalneLix_UMS_Pro_Audit_Users WHERE UserId = " + userId + " AND FieldName = 'LastName'"));
        }

        [Fact]
        public void AnArchiveUnzipsIntoItsOwnFolder()
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "umspro-unzip-" + Guid.NewGuid().ToString("N"));
            string zip = System.IO.Path.Combine(folder, "users.zip");
            Tools.Utils.ZipFile(new object[] { Encoding.UTF8.GetBytes("Username\nana") }, new[] { "users.csv" }, zip);
            Assert.Equal(new[] { "users.csv" }, Tools.Utils.UnZipFile(zip));
            Assert.Equal("Username\nana", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "users.csv")));
            System.IO.Directory.Delete(folder, true);
        }

        [Fact]
        public void ScheduledImportAddsTheFilesUsersAndRolesAndUpdatesTheOnesThatExist()
        {
            string folder = System.IO.Path.Combine(_site.WebRoot, "DesktopModules", "ZalneLix.UMS_Pro", "Export");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "import1.xml"), "<IMPORT><ROLE><RoleName>Importers</RoleName></ROLE>" +
                "<USER><Username>imp1</Username><Email>imp1@example.com</Email><FirstName>Ana</FirstName></USER>" +
                "<USER><Username>admin</Username><Email>admin@127.0.0.1</Email><FirstName>Boss</FirstName></USER>" +
                "<USER_ROLE><Username>imp1</Username><RoleName>Importers</RoleName></USER_ROLE></IMPORT>");
            _site.Execute("INSERT INTO ZalneLix_UMS_Pro_Imports (FileName, UploadedDate, UploadedBy, PortalId, ImportMode, HandlingDuplicates, ImportExistsUpdateUserData, Authorized, GeneratePasswords) " +
                "VALUES ('import1.xml', NOW(), 1, 1, 7, 'U', 1, 1, 1); " +
                "INSERT INTO ZalneLix_UMS_Pro_Tasks (TaskCreatedDate, CreatedBy, TaskType, StartTime, PortalId, TaskStatus, ImportId, IsEnabled) VALUES (NOW(), 1, 'I', NOW(), 1, 'P', LAST_INSERT_ID(), 1); " +
                "INSERT INTO ZalneLix_UMS_Pro_Schedule (TaskId, StartingDate, SpecifyWhen, NumberRepeat, RepeatPeriod, NextStart, Type, IsActive) " +
                "VALUES (LAST_INSERT_ID(), NOW() - INTERVAL 1 HOUR, 'schedulerRepeat', 1, 'Days', NOW() - INTERVAL 1 MINUTE, 'import', 1)");

            Assert.True(_site.RunTask("ZalneLix.UMS_Pro.Tools.Schedulers.AdvSchedulerImport"));
            for (int i = 0; i < 60 && _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_ImportPackages WHERE Status = 1") == 0; i++)
            {
                System.Threading.Thread.Sleep(500);
            }
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM UserRoles ur JOIN Users u ON u.UserID = ur.UserID JOIN Roles r ON r.RoleID = ur.RoleID WHERE u.Username = 'imp1' AND r.RoleName = 'Importers' AND r.PortalID = 1"));
            Assert.Equal("Boss", _site.Text("SELECT FirstName FROM Users WHERE Username = 'admin'"));
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_ImportUsers WHERE UserName = 'admin' AND IsUserExists = 1 AND IsImported = 1"));
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Pro_ScheduleLog l JOIN ZalneLix_UMS_Pro_Schedule s ON s.ScheduleId = l.ScheduleId WHERE s.Type = 'import' AND l.ErrorMessage = 'Success'"));
        }
    }
}
