using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.AdvancedScheduler;
using ZalneLix.QueryManager.QMActions;
using ZalneLix.QueryManager.QMActions.Business;
using ZalneLix.Tests;

namespace ZalneLix.QueryManager.Tests
{
    /// <summary>
    /// The Query Manager in the host, on the port its trial address names: the licence server refuses, so the module's
    /// own view shows the expiry and keeps only its licence control; the tests of the jobs begin behind it, through the
    /// module's other controls (which DNN opens by their keys), its service, its classes and the scheduler task.
    /// </summary>
    public class QueryManagerTests : IClassFixture<QueryManagerTests.QueryManagerSite>
    {
        public class QueryManagerSite : HostSite
        {
            public readonly HttpClient Client;
            public readonly ModuleInfo Module;

            public QueryManagerSite()
            {
                // The alias's port; the licence server that the part's AssemblyInfo names answers on the app.config's LicenseServerPort.
                Client = Serve(8080);
                Module = new ModuleController().GetModuleByDefinition(1, "ZalneLix Query Manager");
                Execute("INSERT INTO Roles (PortalID, RoleName) VALUES (1, 'Members'), (1, 'Former')");
            }

            public int AddUser(string name, string role)
            {
                Execute("INSERT INTO Users (Username, DisplayName, Email) VALUES (@name, @name, CONCAT(@name, '@127.0.0.1'))", "@name", name);
                int userId = Scalar("SELECT MAX(UserID) FROM Users");
                Execute("INSERT INTO UserPortals (UserId, PortalId) VALUES (@user, 1)", "@user", userId);
                Execute("INSERT INTO UserRoles (UserID, RoleID) SELECT @user, RoleID FROM Roles WHERE RoleName = @role", "@user", userId, "@role", role);
                return userId;
            }

            public void Execute(string sql, params object[] nameValues)
            {
                SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, sql, Parameters(nameValues));
            }

            public int Scalar(string sql, params object[] nameValues)
            {
                return Convert.ToInt32(SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text, sql, Parameters(nameValues)));
            }

            private static SqlParameter[] Parameters(object[] nameValues)
            {
                SqlParameter[] parameters = new SqlParameter[nameValues.Length / 2];
                for (int i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = new SqlParameter((string)nameValues[2 * i], nameValues[2 * i + 1]);
                }
                return parameters;
            }

            public string Get(string url)
            {
                return Get(Client, url);
            }

            public string Url(string control)
            {
                return ControlUrl(Module, control);
            }

            public string Field(string name)
            {
                return FieldName(Module, name);
            }
        }

        private readonly QueryManagerSite _site;

        public QueryManagerTests(QueryManagerSite site)
        {
            _site = site;
        }

        private string PostBack(string url, string page, string eventTarget, params string[] nameValues)
        {
            return WebForm.PostBack(_site.Client, url, page, eventTarget == "" ? "" : _site.Field(eventTarget), nameValues);
        }

        private int AddQuery(string name, string text)
        {
            string url = _site.Url("Edit");
            PostBack(url, _site.Get(url), "cmdUpdate", _site.Field("tbxQueryName"), name, _site.Field("tbxQueryDescription"), "", _site.Field("tbxQueryText"), text);
            return _site.Scalar("SELECT QueryId FROM ZalneLix_QM_Queries WHERE Name = @name", "@name", name);
        }

        [Fact]
        public void ModuleViewIsRefusedByTheLicenceServerAndKeepsItsLicenceControl()
        {
            string url = _site.Url(null);
            string view = _site.Get(url);

            Assert.Contains("ZalneLix QueryManager license is expired", view);
            Assert.DoesNotContain("lbxQueries", view);
            Assert.Contains("Evaluation has expired for domain", view);

            string page = PostBack(url, view, "", _site.Field("_ctlSEOLicense$_txtLicenseKey"), "1048576", _site.Field("_ctlSEOLicense$_btnCheck"), "Check");
            Assert.Contains("Please register your license", page);
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_QueryManager_LicenseDomains"));
        }

        [Fact]
        public void QueriesAreAddedRenamedServedAndDeleted()
        {
            int queryId = AddQuery("Mailing list", "SELECT UserID AS UserId FROM Users");

            // A second query of that name is refused.
            string url = _site.Url("Edit");
            string refused = PostBack(url, _site.Get(url), "cmdUpdate", _site.Field("tbxQueryName"), "Mailing list", _site.Field("tbxQueryText"), "SELECT 1");
            Assert.Contains("Another query already has this name.", refused);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_QM_Queries WHERE Name = 'Mailing list'"));

            url = _site.Url("Edit") + "&QueryId=" + queryId;
            string edit = _site.Get(url);
            Assert.Contains("SELECT UserID AS UserId FROM Users", edit);
            PostBack(url, edit, "cmdUpdate", _site.Field("tbxQueryName"), "Newsletter", _site.Field("tbxQueryDescription"), "Who gets the newsletter");

            HttpResponseMessage response = _site.Client.PostAsync("DesktopModules/ZalneLix.QueryManager/UI/CheckService.asmx/GetQueryDescription",
                new StringContent("{\"id\":\"" + queryId + "\"}", Encoding.UTF8, "application/json")).Result;
            Assert.Equal("{\"d\":\"Who gets the newsletter\"}", response.Content.ReadAsStringAsync().Result);

            // The module's list, where a query is deleted, is behind the licence: the controller it calls deletes it.
            _site.RunInWebApp(new QueryDelete(queryId).Run);
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_QM_Queries WHERE QueryId = @id", "@id", queryId));
        }

        [Fact]
        public void QueryTextIsServedToTheAdministratorsAndNotToOtherUsers()
        {
            int queryId = AddQuery("Administrators only", "SELECT UserID AS UserId FROM Users");
            Func<string> queryText = () => _site.Client.PostAsync("DesktopModules/ZalneLix.QueryManager/UI/CheckService.asmx/GetQueryText",
                new StringContent("{\"id\":\"" + queryId + "\"}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            Assert.Equal("{\"d\":\"SELECT UserID AS UserId FROM Users\"}", queryText());

            // The signed-in user as a plain registered user, out of the portal's Administrators role.
            string administrators = "FROM Users u, Roles r WHERE u.Username = 'admin' AND r.PortalID = 1 AND r.RoleName = 'Administrators'";
            _site.Execute("DELETE FROM UserRoles WHERE (UserID, RoleID) IN (SELECT u.UserID, r.RoleID " + administrators + ")");
            try
            {
                Assert.Equal("{\"d\":\"\"}", queryText());
            }
            finally
            {
                _site.Execute("INSERT INTO UserRoles (UserID, RoleID) SELECT u.UserID, r.RoleID " + administrators);
            }
        }

        [Serializable]
        private class QueryDelete
        {
            private readonly int _queryId;

            public QueryDelete(int queryId)
            {
                _queryId = queryId;
            }

            public object Run()
            {
                new Business.QueryManagerController().Delete(_queryId);
                return null;
            }
        }

        [Fact]
        public void DefinedActionIsSavedWithItsScheduleCopiedDisabledAndDeletedWithIt()
        {
            int queryId = AddQuery("Former members", "SELECT UserID AS UserId FROM Users");
            string url = _site.Url("EditActions");
            string page = _site.Get(url);
            page = PostBack(url, page, "ddlChooseAction", _site.Field("ddlChooseAction"), _site.Scalar("SELECT ActionId FROM ZalneLix_QM_Actions WHERE Symbol = 'ROLES'").ToString());
            page = PostBack(url, page, "QMAEditors$QMARolesEditor$lbtnAddToSet", _site.Field("QMAEditors$QMARolesEditor$lbxRoles"), _site.Scalar("SELECT RoleID FROM Roles WHERE RoleName = 'Members'").ToString());
            page = PostBack(url, page, "ASEdit$cbxEnabled", _site.Field("ASEdit$cbxEnabled"), "on");
            PostBack(url, page, "cmdUpdate", _site.Field("tbxActionQueryName"), "Make members", _site.Field("ddlChooseQuery"), queryId.ToString(),
                _site.Field("ASEdit$ScheduleKind"), "rbtRepeat", _site.Field("ASEdit$txtRepeat"), "2", _site.Field("ASEdit$ddlRepeat"), "h");

            int actionQueryId = _site.Scalar("SELECT ActionQueryId FROM ZalneLix_QM_ActionsQueries WHERE Name = 'Make members'");
            string actionParams = (string)SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text,
                "SELECT ActionParams FROM ZalneLix_QM_ActionsQueries WHERE ActionQueryId = " + actionQueryId);
            Assert.Contains("<param name=\"Members\" value=\"True\" />", actionParams);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_AS_Schedules WHERE ObjectParams = @id AND Enabled = 1 " +
                "AND NextStart BETWEEN NOW() + INTERVAL 119 MINUTE AND NOW() + INTERVAL 121 MINUTE", "@id", actionQueryId.ToString()));

            url = _site.Url("ViewActions");
            PostBack(url, _site.Get(url), "btnCopyActionQuery", _site.Field("lbxActionsQueries"), actionQueryId.ToString());
            int copyId = _site.Scalar("SELECT ActionQueryId FROM ZalneLix_QM_ActionsQueries WHERE Name = 'Make members 1'");
            Assert.Equal(0, _site.Scalar("SELECT Enabled FROM ZalneLix_AS_Schedules WHERE ObjectParams = @id", "@id", copyId.ToString()));

            PostBack(url, _site.Get(url), "btnDeleteActionQuery", _site.Field("lbxActionsQueries"), copyId.ToString());
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_QM_ActionsQueries WHERE ActionQueryId = @id", "@id", copyId));
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_AS_Schedules WHERE ObjectParams = @id", "@id", copyId.ToString()));
        }

        /// <summary>A per-row action on the rows of the users given, run in the web application.</summary>
        [Serializable]
        private class ActionRun
        {
            private readonly string _symbol;
            private readonly string _actionParams;
            private readonly int[] _userIds;

            public ActionRun(string symbol, string actionParams, params int[] userIds)
            {
                _symbol = symbol;
                _actionParams = actionParams;
                _userIds = userIds;
            }

            public object Run()
            {
                DataTable rows = new DataTable();
                rows.Columns.Add("UserId", typeof(int));
                rows.Columns.Add("Username", typeof(string));
                foreach (int userId in _userIds)
                {
                    rows.Rows.Add(userId, DotNetNuke.Entities.Users.UserController.GetUserById(1, userId).Username);
                }
                QueryManagerActionsQueriesInfo actionQuery = new QueryManagerActionsQueriesInfo();
                actionQuery.PortalId = 1;
                actionQuery.ActionParams = "<config><param name=\"ZalneLix.QMActions.ActionVersion\" value=\"1\" />" + _actionParams + "</config>";
                return QMAActionsFactory.GetAction(_symbol).DoAction(rows, actionQuery);
            }
        }

        private int RoleCount(int userId, string role)
        {
            return _site.Scalar("SELECT COUNT(*) FROM UserRoles ur JOIN Roles r ON r.RoleID = ur.RoleID WHERE ur.UserID = @user AND r.RoleName = @role",
                "@user", userId, "@role", role);
        }

        [Fact]
        public void RolesActionSetsAndRemovesTheRolesOfEachRow()
        {
            int ann = _site.AddUser("ann", "Former");
            int ben = _site.AddUser("ben", "Members");

            object error = _site.RunInWebApp(new ActionRun("ROLES", "<param name=\"Members\" value=\"True\" /><param name=\"Former\" value=\"False\" />", ann, ben).Run);

            Assert.Equal("", error);
            Assert.Equal(1, RoleCount(ann, "Members"));
            Assert.Equal(0, RoleCount(ann, "Former"));
            Assert.Equal(1, RoleCount(ben, "Members"));
            Assert.Equal("", _site.RunInWebApp(new ActionRun("NOACTION", "", ann).Run));
        }

        [Fact]
        public void EmailActionMailsEachRowWithItsColumnsFilledIn()
        {
            int cid = _site.AddUser("cid", "Members");
            string mail = Path.Combine(_site.WebRoot, "App_Data", "Mail");

            object error = _site.RunInWebApp(new ActionRun("EMAIL", "<param name=\"ToAddress\" value=\"${Username}@127.0.0.1\" /><param name=\"CcAddress\" value=\"\" />" +
                "<param name=\"BccAddress\" value=\"\" /><param name=\"FromAddress\" value=\"admin@127.0.0.1\" />" +
                "<param name=\"Subject\" value=\"Hello ${Username}\" /><param name=\"EmailBody\" value=\"Your id is ${UserId}\" />", cid).Run);

            Assert.Equal("", error);
            string message = Directory.GetFiles(mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("To: cid@127.0.0.1"));
            Assert.Contains("Subject: Hello cid", message);
        }

        [Fact]
        public void DeleteUserActionSparesSuperUsersUnlessAskedTo()
        {
            int dan = _site.AddUser("dan", "Members");
            int eve = _site.AddUser("eve", "Members");
            _site.Execute("UPDATE Users SET IsSuperUser = 1 WHERE UserID = @user", "@user", eve);

            object error = _site.RunInWebApp(new ActionRun("DELETEUSER", "<param name=\"Notify\" value=\"False\" /><param name=\"DeleteAdmin\" value=\"False\" />", dan, eve).Run);

            Assert.Equal("", error);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM Users WHERE UserID = @user AND IsDeleted = 1", "@user", dan));
            Assert.Equal(0, _site.Scalar("SELECT COUNT(*) FROM Users WHERE UserID = @user AND IsDeleted = 1", "@user", eve));
        }

        [Fact]
        public void SchedulerTaskRunsTheDueJobAndMailsItsError()
        {
            int queryId = AddQuery("Scheduled", "SELECT UserID AS UserId FROM Users");
            _site.RunInWebApp(delegate { ZalneLix.QM.Tools.GlobalSettingsController.SetSettingValue("EmailForErrorsNotify", "errors@127.0.0.1"); return null; });
            _site.Execute("INSERT INTO ZalneLix_QM_ActionsQueries (PortalId, ActionId, QueryId, ActionParams, Name) " +
                "SELECT 1, ActionId, @query, '<config />', 'Nightly' FROM ZalneLix_QM_Actions WHERE Symbol = 'NOACTION'", "@query", queryId);
            int actionQueryId = _site.Scalar("SELECT ActionQueryId FROM ZalneLix_QM_ActionsQueries WHERE Name = 'Nightly'");
            _site.Execute("INSERT INTO ZalneLix_AS_Schedules (StartingParams, NextStart, Enabled, ObjectParams, ObjectClassPath, ObjectAssemblyName) " +
                "VALUES ('<config><param name=\"ScheduleKind\" value=\"R\" /><param name=\"RepeatValue\" value=\"1\" /><param name=\"RepeatUnit\" value=\"d\" /></config>', " +
                "NOW() - INTERVAL 1 MINUTE, 1, @params, 'ZalneLix.QueryManager.QMActions.QMASchedulerClient', 'ZalneLix.QueryManager')", "@params", actionQueryId.ToString());

            Assert.True(_site.RunTask("ZalneLix.AdvancedScheduler.ASDNNSchedulerClient"));

            // The job's query runs on its own SqlConnection (SQL Server), which this machine has not: the job fails, keeps
            // its next start for the next run, records the error and mails it.
            string errorMessage = (string)SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text,
                "SELECT ErrorMessage FROM ZalneLix_AS_Schedules WHERE ObjectParams = '" + actionQueryId + "'");
            Assert.StartsWith("ZalneLix.QueryManager.QMActions.QMASchedulerClient: Error running specified query.", errorMessage);
            Assert.Equal(1, _site.Scalar("SELECT COUNT(*) FROM ZalneLix_AS_Schedules WHERE ObjectParams = @id AND NextStart < NOW()", "@id", actionQueryId.ToString()));
            Assert.Contains(Directory.GetFiles(Path.Combine(_site.WebRoot, "App_Data", "Mail"), "*.eml").Select(File.ReadAllText),
                m => m.Contains("To: errors@127.0.0.1") && m.Contains("Error occured when performing scheduled action"));
        }

        [Fact]
        public void SchedulerTaskGoesOnPastAJobWhoseAssemblyIsGone()
        {
            int queryId = AddQuery("After a removed module", "SELECT UserID AS UserId FROM Users");
            _site.Execute("INSERT INTO ZalneLix_QM_ActionsQueries (PortalId, ActionId, QueryId, ActionParams, Name) " +
                "SELECT 1, ActionId, @query, '<config />', 'Weekly' FROM ZalneLix_QM_Actions WHERE Symbol = 'NOACTION'", "@query", queryId);
            int actionQueryId = _site.Scalar("SELECT ActionQueryId FROM ZalneLix_QM_ActionsQueries WHERE Name = 'Weekly'");
            string config = "<config><param name=\"ScheduleKind\" value=\"R\" /><param name=\"RepeatValue\" value=\"1\" /><param name=\"RepeatUnit\" value=\"d\" /></config>";
            // A job left by a module whose assembly has been removed, due before the job after it.
            _site.Execute("INSERT INTO ZalneLix_AS_Schedules (StartingParams, NextStart, Enabled, ObjectParams, ObjectClassPath, ObjectAssemblyName) " +
                "VALUES (@config, NOW() - INTERVAL 1 MINUTE, 1, 'gone', 'ZalneLix.Removed.Client', 'ZalneLix.Removed')", "@config", config);
            _site.Execute("INSERT INTO ZalneLix_AS_Schedules (StartingParams, NextStart, Enabled, ObjectParams, ObjectClassPath, ObjectAssemblyName) " +
                "VALUES (@config, NOW() - INTERVAL 1 MINUTE, 1, @params, 'ZalneLix.QueryManager.QMActions.QMASchedulerClient', 'ZalneLix.QueryManager')",
                "@config", config, "@params", actionQueryId.ToString());
            try
            {
                Assert.True(_site.RunTask("ZalneLix.AdvancedScheduler.ASDNNSchedulerClient"));

                Assert.Contains("ZalneLix.Removed", (string)SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text,
                    "SELECT ErrorMessage FROM ZalneLix_AS_Schedules WHERE ObjectParams = 'gone'"));
                // The job after it has run (its query fails on this machine, as in the test above).
                Assert.StartsWith("ZalneLix.QueryManager.QMActions.QMASchedulerClient: Error running specified query.", (string)SqlHelper.ExecuteScalar(
                    DataProvider.Instance().ConnectionString, CommandType.Text, "SELECT ErrorMessage FROM ZalneLix_AS_Schedules WHERE ObjectParams = '" + actionQueryId + "'"));
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_AS_Schedules WHERE ObjectParams IN ('gone', @params)", "@params", actionQueryId.ToString());
            }
        }
    }
}
