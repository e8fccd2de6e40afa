using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.UMS.Tests
{
    /// <summary>
    /// The UMS module in the host: its main view, the users search, bulk actions, roles, security, audit and licence,
    /// through its pages and ASMX services as a browser and the pages' scripts use them. The licence server refuses,
    /// so the product runs as a trial (at most five users an action) and registration fails.
    /// </summary>
    public partial class UmsTests : IClassFixture<UmsTests.UmsSite>
    {
        public class UmsSite : HostSite
        {
            public UmsSite()
            {
                Serve();
                // Nine portal users: the trial limit is five an action.
                for (int i = 1; i <= 9; i++)
                {
                    Execute("INSERT INTO Users (Username, DisplayName, Email, CreatedOnDate, Password) VALUES (@p0, @p1, @p2, NOW(), 'secret')",
                        "user" + i, "User " + i, "user" + i + (i % 2 == 0 ? "@even.test" : "@odd.test"));
                    Execute("INSERT INTO UserPortals (UserId, PortalId) SELECT UserID, 1 FROM Users WHERE Username = @p0", "user" + i);
                    Execute("INSERT INTO UserRoles (UserID, RoleID) SELECT u.UserID, r.RoleID FROM Users u, Roles r WHERE u.Username = @p0 AND r.RoleName = 'Registered Users'", "user" + i);
                }
                // The administrators may do every action (the security service grants them, as the Security screen does).
                HttpClient client = Client();
                Get(client, MainUrl(null));
                Service(client, "UMS_SecurityService", "GetPermission", "{\"action\":\"UsersEdit\"}");
                Service(client, "UMS_SecurityService", "SetPermission", "{\"actions\":[\"BulkActionsSetLockedOut\",\"BulkActionsSendEmailMessage\",\"BulkActionsDeleteUsers\"," +
                    "\"RolesAdding\",\"RolesDuplicating\",\"RolesEditing\",\"RolesDeleting\",\"UsersAdding\",\"UsersRemoving\",\"UsersUpdatexpire\",\"AuditView\"],\"roleID\":\"role_1_1\",\"allow\":true}");
                Service(client, "UMS_SecurityService", "SavePerm", "{}");
            }

            public HttpClient Client()
            {
                return Serve();
            }

            public static void Execute(string sql, params object[] values)
            {
                SqlParameter[] parameters = new SqlParameter[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    parameters[i] = new SqlParameter("@p" + i, values[i]);
                }
                SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
            }

            public static object Scalar(string sql, params object[] values)
            {
                SqlParameter[] parameters = new SqlParameter[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    parameters[i] = new SqlParameter("@p" + i, values[i]);
                }
                return SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
            }

            public static int UserId(string username)
            {
                return Convert.ToInt32(Scalar("SELECT UserID FROM Users WHERE Username = @p0", username));
            }

            public static DataTable Table(string sql, params object[] values)
            {
                SqlParameter[] parameters = new SqlParameter[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    parameters[i] = new SqlParameter("@p" + i, values[i]);
                }
                return SqlHelper.ExecuteDataset(DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters).Tables[0];
            }
        }

        private readonly UmsSite _site;

        public UmsTests(UmsSite site)
        {
            _site = site;
        }

        /// <summary>The UMS module (other parts' pages may come before its own).</summary>
        private static DotNetNuke.Entities.Modules.ModuleInfo Module
        {
            get { return new DotNetNuke.Entities.Modules.ModuleController().GetModuleByDefinition(1, "ZalneLix UMS"); }
        }

        /// <summary>A field of the module's controls: ctr{module}$name.</summary>
        private static string Ctr(string name)
        {
            return "ctr" + Module.ModuleID + name;
        }

        private static string MainUrl(string tab)
        {
            return "Default.aspx?tabid=" + Module.TabID + (tab == null ? "" : "&tab=" + tab);
        }

        private static string Get(HttpClient client, string url)
        {
            HttpResponseMessage response = client.GetAsync(url).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            return body;
        }

        /// <summary>Calls a method of one of the module's ASMX services with JSON, as the page's script does; returns its answer.</summary>
        private static string Service(HttpClient client, string service, string method, string json)
        {
            HttpResponseMessage response = client.PostAsync("DesktopModules/ZalneLix.UMS/UI/UserControls/" + service + ".asmx/" + method,
                new StringContent(json, Encoding.UTF8, "application/json")).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            return body;
        }

        /// <summary>Checks the users in the grid (the page clears the checks when it is loaded).</summary>
        private static void Check(HttpClient client, params string[] usernames)
        {
            foreach (string username in usernames)
            {
                Service(client, "UMS_UsersService", "SessionUser", "{\"userID\":\"" + UmsSite.UserId(username) + "_1\"}");
            }
        }

        private static string ButtonValue(string page, string name)
        {
            Match button = Regex.Match(page, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>");
            Assert.True(button.Success, name + " is not on the page");
            return Regex.Match(button.Value, "value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string RunAction(HttpClient client, string page, string radio, params string[] nameValues)
        {
            string prefix = Ctr("$ctlActions$");
            string[] fields = new string[nameValues.Length + 4];
            fields[0] = prefix + radio;
            fields[1] = radio;
            fields[2] = prefix + "_btnExecuteAction";
            fields[3] = ButtonValue(page, prefix + "_btnExecuteAction");
            for (int i = 0; i < nameValues.Length; i++)
            {
                fields[4 + i] = i % 2 == 0 ? prefix + nameValues[i] : nameValues[i];
            }
            return WebForm.PostBack(client, MainUrl(null), page, "", fields);
        }

        [Fact]
        public void MainViewShowsTheTabsSubControlsAndTheTrialBanner()
        {
            HttpClient client = _site.Client();
            string page = Get(client, MainUrl("tabUsers"));

            Assert.Contains("id=\"" + Ctr("_ctlUsers__grdUsers") + "\"", page);
            Assert.Contains("name=\"" + Ctr("$ctlActions$_btnExecuteAction") + "\"", page);
            // No domain is registered: the main view marks the session as a trial, and the users screen shows its banner.
            Assert.Contains("id=\"" + Ctr("_ctlUsers__tblTrial") + "\"", page);
            Assert.DoesNotContain("ctlRoles", page);
            Assert.Contains("ctlRoles", Get(client, MainUrl("tabRoles")));
        }

        [Fact]
        public void UsersSearchFindsTheMatchingUsersOfThePortalPageByPage()
        {
            HttpClient client = _site.Client();
            Get(client, MainUrl("tabUsers"));

            // Email ends with "even.test" (Operator9), sorted by user name, two a page.
            string first = Service(client, "UMS_UsersService", "GetRecords", "{\"request\":{\"CurrentPageIndex\":0,\"PageSize\":2,\"SortField\":\"User___Name\"," +
                "\"SortOrder\":\"DESC\",\"CustomParameter\":\"Email;Operator9;even.test|AND|Default\"}}");
            Assert.Contains("\"RecordCount\":4", first);
            Assert.Contains("\"user8\"", first);
            Assert.Contains("\"user6\"", first);
            Assert.DoesNotContain("\"user4\"", first);
            string second = Service(client, "UMS_UsersService", "GetRecords", "{\"request\":{\"CurrentPageIndex\":1,\"PageSize\":2,\"SortField\":\"User___Name\"," +
                "\"SortOrder\":\"DESC\",\"CustomParameter\":\"Email;Operator9;even.test|AND|Default\"}}");
            Assert.Contains("\"user4\"", second);
            Assert.Contains("\"user2\"", second);
            Assert.DoesNotContain("\"user1\"", second + first);

            // "Select all matching" checks every user that the search finds.
            string all = Service(client, "UMS_UsersService", "GridAllCommand", "{\"ret\":\"Email;Operator9;even.test|AND|Default\",\"select\":true}");
            Assert.Contains("|" + UmsSite.UserId("user2") + "_1|", all);
            Assert.Contains("|" + UmsSite.UserId("user8") + "_1|", all);
            Assert.DoesNotContain("|" + UmsSite.UserId("user1") + "_1|", all);
        }

        [Fact]
        public void UsersSearchConditionsJoinByTheOperatorAndRolesFilter()
        {
            HttpClient client = _site.Client();
            Get(client, MainUrl("tabUsers"));
            string criteria = "User Name;Operator1;user3|Display Name;Operator11;er 5|";

            string all = Service(client, "UMS_UsersService", "GetRecords", "{\"request\":{\"CurrentPageIndex\":0,\"PageSize\":20,\"SortField\":\"\",\"SortOrder\":\"ASC\"," +
                "\"CustomParameter\":\"" + criteria + "AND|Default\"}}");
            string any = Service(client, "UMS_UsersService", "GetRecords", "{\"request\":{\"CurrentPageIndex\":0,\"PageSize\":20,\"SortField\":\"\",\"SortOrder\":\"ASC\"," +
                "\"CustomParameter\":\"" + criteria + "OR|Default\"}}");

            Assert.Contains("\"RecordCount\":0", all);
            Assert.Contains("\"RecordCount\":2", any);
            Assert.Contains("\"user3\"", any);
            Assert.Contains("\"user5\"", any);
        }

        [Fact]
        public void BulkActionsLockAndMailTheCheckedUsersAtMostFiveOnATrial()
        {
            HttpClient client = _site.Client();
            string page = Get(client, MainUrl("tabUsers"));
            Check(client, "user1", "user2", "user3", "user4", "user5", "user6", "user7");

            string result = RunAction(client, page, "_rbActionLockedOut", "_chkLockedOut", "on");

            Assert.DoesNotContain("Application Exception", result);
            Assert.Equal(5L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM Users WHERE LockedOut = 1")));
            Assert.Equal(0L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM Users WHERE LockedOut = 1 AND Username IN ('user6', 'user7')")));

            // An e-mail through a saved template of the portal, to each checked user, by the DNN stand-in's mail (a pickup folder).
            string templates = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.UMS/Templates/Email/1");
            Directory.CreateDirectory(templates);
            File.WriteAllText(Path.Combine(templates, "Hello.tpl"), "<?xml version=\"1.0\"?><EmailTemplate><EmailSubject>Hello [Display Name]</EmailSubject>" +
                "<EmailContent_x0020_>Dear [User Name]</EmailContent_x0020_></EmailTemplate>");
            string mail = Path.Combine(_site.WebRoot, "App_Data/Mail");
            int before = Directory.GetFiles(mail).Length;
            page = Get(client, MainUrl("tabUsers"));
            Check(client, "user8", "user9");

            RunAction(client, page, "_rbActionSendEmail", "_ddlEmailTemplates", "Hello");

            string[] sent = Directory.GetFiles(mail);
            Assert.Equal(before + 2, sent.Length);
            string all = string.Join("\n", Array.ConvertAll(sent, File.ReadAllText));
            Assert.Contains("To: user8@even.test", all);
            Assert.Contains("Subject: Hello User 9", all);
        }

        [Fact]
        public void RolesTreeGroupsRolesAndTheirUsers()
        {
            HttpClient client = _site.Client();
            Get(client, MainUrl("tabRoles"));

            Service(client, "UMS_RolesService", "RenameNode", "{\"nodeID\":\"portal_1_newgroup\",\"newName\":\"Staff\"}");
            int groupId = Convert.ToInt32(UmsSite.Scalar("SELECT RoleGroupID FROM RoleGroups WHERE RoleGroupName = 'Staff'"));
            Service(client, "UMS_RolesService", "RenameNode", "{\"nodeID\":\"group_1_" + groupId + "_newrole\",\"newName\":\"Editors\"}");
            string tree = Service(client, "UMS_RolesService", "buildRolesTree", "{\"request\":{\"Node\":{\"ID\":\"group_1_" + groupId + "\"},\"CustomParameter\":\"noedit\"}}");
            int roleId = Convert.ToInt32(UmsSite.Scalar("SELECT RoleID FROM Roles WHERE RoleName = 'Editors'"));
            Assert.Contains("\"ID\":\"role_1_" + roleId + "\"", tree);

            Service(client, "UMS_RolesService", "MenuAction", "{\"nodes\":[\"role_1_" + roleId + "\"],\"command\":\"Duplicate\"}");
            Service(client, "UMS_RolesService", "RenameNode", "{\"nodeID\":\"role_1_" + roleId + "\",\"newName\":\"Writers\"}");
            Get(client, MainUrl("tabRoles"));
            Check(client, "user8", "user9");
            string added = Service(client, "UMS_RolesService", "ExecuteAction", "{\"action\":\"2\",\"nodeID\":\"role_1_" + roleId + "\",\"date1\":\"\",\"date2\":\"12/31/2030\"}");

            Assert.Contains("Users added to Role.", added);
            Assert.Equal("Writers", UmsSite.Scalar("SELECT RoleName FROM Roles WHERE RoleID = @p0", roleId));
            Assert.Equal(2L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM UserRoles WHERE RoleID = @p0 AND ExpiryDate = '2030-12-31'", roleId)));
            int copyId = Convert.ToInt32(UmsSite.Scalar("SELECT RoleID FROM Roles WHERE RoleGroupID = @p0 AND RoleID <> @p1", groupId, roleId));
            Service(client, "UMS_RolesService", "MenuAction", "{\"nodes\":[\"role_1_" + copyId + "\"],\"command\":\"Delete\"}");
            Assert.Equal(1L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM Roles WHERE RoleGroupID = @p0", groupId)));

            string roles = Get(client, "DesktopModules/ZalneLix.UMS/UI/UserRoles.aspx?userid=" + UmsSite.UserId("user8") + "&portalid=1");
            Assert.Contains("Writers", roles);
            Assert.Contains("Registered Users", roles);
        }

        [Fact]
        public void MovingUsersOfTheRolesPortalAddsThemToTheRole()
        {
            HttpClient client = _site.Client();
            UmsSite.Execute("INSERT INTO Roles (PortalID, RoleName) VALUES (1, 'Movers')");
            int roleId = Convert.ToInt32(UmsSite.Scalar("SELECT RoleID FROM Roles WHERE RoleName = 'Movers'"));
            Get(client, MainUrl("tabRoles"));
            Check(client, "user2", "user3");

            string moved = Service(client, "UMS_RolesService", "ExecuteAction", "{\"action\":\"4\",\"nodeID\":\"role_1_" + roleId + "\",\"date1\":\"\",\"date2\":\"\"}");

            Assert.Contains("Users moved to Role.", moved);
            Assert.Equal(2L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM UserRoles WHERE RoleID = @p0", roleId)));
        }

        [Fact]
        public void GrantingAPermissionThatTheRoleHoldsKeepsIt()
        {
            HttpClient client = _site.Client();
            Get(client, MainUrl("tabRoles"));
            Service(client, "UMS_SecurityService", "GetPermission", "{\"action\":\"RolesEditing\"}");

            Service(client, "UMS_SecurityService", "SetPermission", "{\"actions\":[\"RolesEditing\"],\"roleID\":\"role_1_1\",\"allow\":true}");

            Assert.Contains("1_1|", Service(client, "UMS_SecurityService", "GetPermission", "{\"action\":\"RolesEditing\"}"));
        }

        [Fact]
        public void AuditProvidersWriteTheChangesOnceSwitchedOn()
        {
            HttpClient client = _site.Client();
            string page = Get(client, MainUrl("tabAdmin"));
            WebForm.PostBack(client, MainUrl("tabAdmin"), page, "", Ctr("$ctlAuditSettings$_cmdEnableAudit"), ButtonValue(page, Ctr("$ctlAuditSettings$_cmdEnableAudit")));
            string config = File.ReadAllText(Path.Combine(_site.WebRoot, "web.config"));
            Assert.Contains("type=\"ZalneLix.UMS.Audit.UMSMembershipProvider, ZalneLix.UMS\"", config);
            Assert.Contains("type=\"ZalneLix.UMS.Audit.UMSRoleProvider, ZalneLix.UMS\"", config);

            Get(client, MainUrl("tabRoles"));
            Check(client, "user1", "user6", "user7");
            Service(client, "UMS_RolesService", "ExecuteAction", "{\"action\":\"2\",\"nodeID\":\"role_1_1\",\"date1\":\"\",\"date2\":\"\"}");
            _site.RunInWebApp(RenameUser3);

            Assert.Equal(1L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Audit_UserRole WHERE RoleId = 1 AND UserId = @p0 AND IsRoleAdded = 1", UmsSite.UserId("user1"))));
            Assert.Equal("New Name", UmsSite.Scalar("SELECT FieldValueNew FROM ZalneLix_UMS_Audit_Users WHERE FieldName = 'DisplayName' AND UserId = @p0", UmsSite.UserId("user3")));
            string audit = Get(client, MainUrl("tabAdmin"));
            Assert.Matches("user3.*DisplayName.*User 3.*New Name", Regex.Replace(audit, "<[^>]*>", " "));
            // A grid's filter (here on its user name) reaches its own grid alone.
            string filtered = WebForm.PostBack(client, MainUrl("tabAdmin"), audit, Ctr("$ctlAuditSettings$dgRoles"), "__EVENTARGUMENT", "Filter$Username",
                Ctr("$ctlAuditSettings$dgRoles$Filter$Username"), "user6");
            string rolesGrid = Regex.Match(filtered, "dgRoles\".*?</table>", RegexOptions.Singleline).Value;
            Assert.Contains(">user6<", rolesGrid);
            Assert.DoesNotContain(">user1<", rolesGrid);
            Assert.Matches("user3.*DisplayName", Regex.Replace(filtered, "<[^>]*>", " "));
            // The audit's Web API (its route mapper's route), as the grids' DataTables script asks it: a GET without a body.
            Func<int, string> rows = start =>
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "DesktopModules/ZalneLix.UMS/API/UMS/GetRolesAudit?draw=1&start=" + start + "&length=2&auditPortal=1");
                request.Content = new ByteArrayContent(new byte[0]);
                return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            };
            Assert.Contains("[\\\"user1\\\",\\\"Administrators\\\",\\\"1\\\"", rows(0) + rows(2));
            // DataTables' start is a row: the third row is on the second page; the count is the rows'.
            Assert.DoesNotContain("\\\"data\\\":[]", rows(2));
            Assert.Contains("\\\"recordsTotal\\\":" + UmsSite.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_Audit_UserRole"), rows(0));
        }

        [Fact]
        public void AuditWebApiAnswersAFailedSearchAsAServerErrorWithoutItsDetails()
        {
            HttpClient client = _site.Client();
            Get(client, MainUrl("tabAdmin"));
            // No portal chosen: the search fails.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "DesktopModules/ZalneLix.UMS/API/UMS/GetUsersAudit?draw=1&start=0&length=2&auditPortal=");
            request.Content = new ByteArrayContent(new byte[0]);
            HttpResponseMessage response = client.SendAsync(request).Result;

            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.DoesNotContain("StackTrace", response.Content.ReadAsStringAsync().Result);
        }

        private static object RenameUser3()
        {
            UserInfo user = UserController.GetUserByName(1, "user3");
            user.DisplayName = "New Name";
            UserController.UpdateUser(1, user);
            return null;
        }

        [Fact]
        public void LicenceRegistrationIsRefused()
        {
            HttpClient client = _site.Client();
            string page = Get(client, MainUrl("tabLicence"));
            Assert.Contains("Evaluation has expired", page);

            string result = WebForm.PostBack(client, MainUrl("tabLicence"), page, "", Ctr("$ctlUILicence$_txtLicenseKey"), "ABCD-1234",
                Ctr("$ctlUILicence$_btnCheck"), ButtonValue(page, Ctr("$ctlUILicence$_btnCheck")));

            // The licence server (https) does not know the key.
            Assert.Contains("Please register your license at:", result);
            Assert.Equal(0L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_LicenseDomains")));
        }
    }
}
