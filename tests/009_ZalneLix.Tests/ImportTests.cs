/*
 * Tests drive the external-source membership import module through a hosted site whose source is a
 * table in the host's own database. The class fixture starts the site, finds the module on portal
 * 1, builds a SQL Server style connection string to that database and creates the people table
 * that tests fill. The tests post back the module's screen, call the import handler directly with
 * query-string settings, run CreateUser inside the web application and run the scheduled task.
 * They check results with SQL on the user, profile, role and schedule tables, and by reading the
 * mail files and the import log. xUnit builds one fixture for the whole class, so people rows,
 * users and schedules persist from test to test, and each test uses logins and template names the
 * others do not use.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.ExtSrcMembershipImportLogic;
using ZalneLix.Tests;

namespace ZalneLix.ExtSrcMembershipImport.Tests
{
    /// <summary>
    /// The import module in the host: its source is a table of the test database, reached through the SQL Server
    /// connection string that the screen takes (the host's SqlHelper runs it on MariaDB).
    /// </summary>
    public class ImportTests : IClassFixture<ImportTests.ImportSite>
    {
        /// <summary>
        /// Built once before the first test, in this order: serve the site, find the module, build
        /// the source string, create the people table, create the log folder.
        /// </summary>
        public class ImportSite : HostSite
        {
            public readonly HttpClient Client;
            public readonly ModuleInfo Module;
            public readonly string Source;
            public readonly string LogFolder;

            public ImportSite()
            {
                Client = Serve();
                // Looks up the module by its definition's friendly name on portal 1; its TabID
                // gives the screen URL and its ModuleID gives the posted field names.
                Module = new ModuleController().GetModuleByDefinition(1, "ZalneLix External Source Membership Import");
                // The database name comes from the host's own connection string, so the import
                // source points at the same database as the people table created below.
                DbConnectionStringBuilder host = new DbConnectionStringBuilder();
                host.ConnectionString = DataProvider.Instance().ConnectionString;
                // Uses SQL Server keys (Data Source, Initial Catalog) because the screen's
                // connection string box takes that form.
                Source = "Data Source=127.0.0.1;Initial Catalog=" + host["Database"] + ";User ID=zalnelix;Password=zalnelix";
                // The column names are the ones the tests map: login, pwd, first, mail and town;
                // AddPerson always sets last to a fixed value.
                Execute("CREATE TABLE people (login VARCHAR(50), pwd VARCHAR(50), first VARCHAR(50), last VARCHAR(50), mail VARCHAR(100), town VARCHAR(50))");
                // Ends with a separator because callers append file names by plain concatenation,
                // as in LogFolder + "exceptions.txt".
                LogFolder = Path.Combine(WebRoot, "import-log") + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(LogFolder);
            }

            public void Execute(string sql, params SqlParameter[] parameters)
            {
                // Runs on the host's connection string, which is the same database the import
                // reads as its source.
                SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
            }

            public object Scalar(string sql, params SqlParameter[] parameters)
            {
                return SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
            }

            /// <summary>
            /// Blocks on the async calls. The response body is the assertion message, so a server
            /// error page appears in the test output.
            /// </summary>
            public string Get(string url)
            {
                HttpResponseMessage response = Client.GetAsync(url).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                return body;
            }
        }

        /// <summary>One source row given to CreateUser in the web application, as the import loop gives it.</summary>
        [Serializable]
        public class RowImport
        {
            /// <summary>
            /// The login put in the one source row; the e-mail is derived from it.
            /// </summary>
            public string UserName;
            /// <summary>
            /// Decides what CreateUser does when the login already exists on portal 1.
            /// </summary>
            public ImportLogic.DuplicatesImportType Rule;
            /// <summary>
            /// The folder where the logic writes exceptions.txt.
            /// </summary>
            public string LogFolder;

            /// <summary>
            /// Sets the mapping to the three columns of a one-row table, positions a reader on that
            /// row and returns CreateUser's result. With the "_s" username suffix, ImportWithSuffix
            /// turns "admin" into "admin_s". The password suffix is left empty because the row's
            /// password is long.
            /// </summary>
            public object Run()
            {
                // Run executes outside a page request, so portal 1's settings go under the
                // HttpContext item key where DNN looks for the current portal's settings.
                HttpContext.Current.Items["PortalSettings"] = new PortalSettings(1);
                ImportLogic logic = new ImportLogic(LogFolder);
                logic.PortalId = 1;
                logic.UserName = "login";
                logic.Email = "mail";
                logic.Password = "pwd";
                logic.PasswordSufix = "";
                logic.UsernameSufix = "_s";
                logic.AuthorizedOnOff = true;
                logic.DuplicatesType = Rule;
                DataTable rows = new DataTable();
                rows.Columns.Add("login");
                rows.Columns.Add("mail");
                rows.Columns.Add("pwd");
                rows.Rows.Add(UserName, UserName + "@example.test", "longpassword");
                IDataReader reader = rows.CreateDataReader();
                // Moves to the only row; CreateUser reads the reader's current row.
                reader.Read();
                return logic.CreateUser(reader, false);
            }
        }

        private readonly ImportSite _site;

        public ImportTests(ImportSite site)
        {
            _site = site;
        }

        /// <summary>
        /// The page of the tab that holds the module.
        /// </summary>
        private string ScreenUrl
        {
            get { return "Default.aspx?tabid=" + _site.Module.TabID; }
        }

        /// <summary>
        /// The unique name DNN WebForms gives a control inside the module's container. With
        /// ModuleID 370, "txtSql" becomes "ctr370$txtSql".
        /// </summary>
        private string Field(string name)
        {
            return "ctr" + _site.Module.ModuleID + "$" + name;
        }

        /// <summary>
        /// Passes the last page's HTML, the control name raising the event and name/value pairs for
        /// the fields to set.
        /// </summary>
        private string PostBack(string page, string eventTarget, params string[] nameValues)
        {
            return WebForm.PostBack(_site.Client, ScreenUrl, page, eventTarget, nameValues);
        }

        private void AddPerson(string login, string pwd, string first, string mail, string town)
        {
            // Parameters keep quotes in values from breaking the statement. last is always 'X'.
            _site.Execute("INSERT INTO people (login, pwd, first, last, mail, town) VALUES (@login, @pwd, @first, 'X', @mail, @town)",
                new SqlParameter("@login", login), new SqlParameter("@pwd", pwd), new SqlParameter("@first", first), new SqlParameter("@mail", mail), new SqlParameter("@town", town));
        }

        private bool UserExists(string username)
        {
            // True only when exactly one user with that name belongs to portal 1.
            return Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM Users u JOIN UserPortals up ON up.UserId = u.UserID WHERE up.PortalId = 1 AND u.Username = @name",
                new SqlParameter("@name", username))) == 1;
        }

        private string MailTo(string address)
        {
            // Returns the first .eml file whose text holds "To: " + address, or null. GetFiles
            // gives no set order, so with several messages to one address any one of them may come
            // back.
            foreach (string file in Directory.GetFiles(Path.Combine(_site.WebRoot, "App_Data/Mail"), "*.eml"))
            {
                string message = File.ReadAllText(file);
                if (message.Contains("To: " + address))
                {
                    return message;
                }
            }
            return null;
        }

        private static string Hex(string text)
        {
            // Each character's code becomes lowercase hex with at least two digits, so "AB"
            // becomes "4142". The handler test sends its SQL this way.
            return string.Concat(text.Select(c => ((int)c).ToString("x2")).ToArray());
        }

        [Fact]
        public void ScreenReadsTheSourceSchemaIntoTheMappingLists()
        {
            // Sends the connection string and a two-column query with the schema link, which fills
            // the mapping lists from the query's columns.
            string page = PostBack(_site.Get(ScreenUrl), Field("lnbGetSchema"), Field("txtConnectionString"), _site.Source, Field("txtSql"), "SELECT login, mail FROM people");

            // Singleline lets .*? cross line breaks and stop at the first closing tag, so only the
            // username list's options are taken.
            string users = Regex.Match(page, "<select[^>]*ddlUserN.*?</select>", RegexOptions.Singleline).Value;
            Assert.Contains("value=\"login\"", users);
            Assert.Contains("value=\"mail\"", users);
            // town is not in the query, so it must not be offered.
            Assert.DoesNotContain("town", users);
        }

        [Fact]
        public void HandlerImportsTheRowsWithProfileRolesNotificationAndLog()
        {
            AddPerson("hwells", "wellspass", "Herbert", "hw@example.test", "Bromley");
            AddPerson("jverne", "jv", "Jules", "jv@example.test", "Nantes");
            // Role id of portal 1's Administrators, put in the roles XML below.
            int administrators = Convert.ToInt32(_site.Scalar("SELECT RoleID FROM Roles WHERE PortalID = 1 AND RoleName = 'Administrators'"));
            // The screen's session holds the result's text.
            _site.Get(ScreenUrl);

            // un, pass, fn, email and city name the source columns, and the assertions below show
            // city filling the City profile property. sql is the Hex form of the query, dpl
            // carries the duplicates rule and the username suffix, and path is the log folder.
            string result = _site.Get("DesktopModules/ZalneLix.ExtSrcMembershipImport/esmiah.ashx?un=login&pass=pwd&fn=first&email=mail&city=town&loc=en-US&time=60" +
                "&cs=" + HttpUtility.UrlEncode(_site.Source) + "&sql=" + Hex("SELECT * FROM people WHERE login IN ('hwells', 'jverne')") +
                "&dbType=MSSQLServer&pid=1&ntf=True&rndpass=False&auth=True&psfx=_long1&dpl=" + HttpUtility.UrlEncode("3;_h") +
                "&roles=" + HttpUtility.UrlEncode("<ROLES><ROLE ROLEID=\"" + administrators + "\" /></ROLES>") + "&path=" + HttpUtility.UrlEncode(_site.LogFolder));

            // Both selected rows are imported; the handler answers with plain text.
            Assert.Equal("2 users imported.", result);
            // Rule 3 (import with suffix) gives every imported name the suffix.
            Assert.True(UserExists("hwells_h"));
            Assert.True(UserExists("jverne_h"));
            // The first row's town column ends up as the City profile value of the suffixed user.
            Assert.Equal("Bromley", _site.Scalar("SELECT p.PropertyValue FROM UserProfile p JOIN ProfilePropertyDefinition d ON d.PropertyDefinitionID = p.PropertyDefinitionID " +
                "JOIN Users u ON u.UserID = p.UserID WHERE u.Username = 'hwells_h' AND d.PropertyName = 'City'"));
            // The role from the roles XML is given to each imported user.
            Assert.Equal(1L, Convert.ToInt64(_site.Scalar("SELECT COUNT(*) FROM UserRoles ur JOIN Users u ON u.UserID = ur.UserID WHERE u.Username = 'jverne_h' AND ur.RoleID = @role",
                new SqlParameter("@role", administrators))));
            // DNN's system message, not its key.
            Assert.Contains("Subject: ZalneLix: your account", MailTo("hw@example.test"));
            // The log line names the source login without the suffix.
            Assert.Contains("Info  -> User: \"jverne\" succesfull added", File.ReadAllText(_site.LogFolder + "exceptions.txt"));
        }

        [Fact]
        public void CreateUserHandlesAnExistingUserByItsDuplicatesRule()
        {
            // Uses a login that already exists on portal 1, so each rule meets a duplicate.
            RowImport import = new RowImport();
            import.UserName = "admin";
            import.LogFolder = _site.LogFolder;

            import.Rule = ImportLogic.DuplicatesImportType.DoNotImport;
            // -2 is what CreateUser returns for a skipped duplicate; this check must run before
            // ImportWithSuffix creates admin_s.
            Assert.Equal(-2, (int)_site.RunInWebApp(import.Run));
            Assert.False(UserExists("admin_s"));

            import.Rule = ImportLogic.DuplicatesImportType.ExportToFile;
            // ExportToFile also skips the user, returning -2, but writes the row to the log.
            Assert.Equal(-2, (int)_site.RunInWebApp(import.Run));
            string log = File.ReadAllText(_site.LogFolder + "exceptions.txt");
            // The exported row's field ends with CRLF.
            Assert.Contains("Username: admin\r\n", log);
            Assert.Contains("Info  -> User: \"admin\" already exist!", log);

            import.Rule = ImportLogic.DuplicatesImportType.ImportWithSuffix;
            // A positive return is the new user's id.
            Assert.True((int)_site.RunInWebApp(import.Run) > 0);
            Assert.True(UserExists("admin_s"));
        }

        [Fact]
        public void ScheduledImportSendsTheSavedImportToTheHandler()
        {
            // A password shorter than the minimum takes the password suffix, which the schedule has to carry.
            AddPerson("gorwell", "go", "George", "go@example.test", "Motihari");
            // Fetching the schema for a one-row query fills the mapping lists that the schedule
            // postbacks below choose from.
            string page = PostBack(_site.Get(ScreenUrl), Field("lnbGetSchema"), Field("txtConnectionString"), _site.Source, Field("txtSql"), "SELECT * FROM people WHERE login = 'gorwell'");
            // "Import with suffix" without its suffix: the screen says so, and schedules nothing.
            Assert.Contains("Please set username's suffix", PostBack(page, Field("cmdAddImportToSchedule"), Field("Duplicates"), "rbImportWithSuffix", Field("txtTimeLapseI"), "1"));
            // The refused postback leaves the host's Schedule table without a row of the task's
            // type.
            Assert.Equal(0, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM Schedule WHERE TypeFullName LIKE '%SchedulerSQLLDAP%'")));
            // Posts from the schema page again, not from the refusal, and sets the column mapping,
            // the password suffix for the short password and a one-unit time lapse.
            page = PostBack(page, Field("cmdAddImportToSchedule"), Field("ddlUserN"), "login", Field("ddlPass"), "pwd", Field("ddlEmail"), "mail",
                Field("tbPassSuffix"), "_sched1", Field("txtTimeLapseI"), "1");
            // A second import scheduled: each schedule runs with its own settings.
            AddPerson("ahuxley", "ahuxleypass", "Aldous", "ah@example.test", "Godalming");
            // Second schedule with its own SQL and no password suffix; its row's password is long
            // enough.
            PostBack(page, Field("cmdAddImportToSchedule"), Field("txtSql"), "SELECT * FROM people WHERE login = 'ahuxley'", Field("ddlUserN"), "login",
                Field("ddlPass"), "pwd", Field("ddlEmail"), "mail", Field("txtTimeLapseI"), "1");

            // One run of the scheduled task; both users existing shows each schedule used its own
            // SQL and suffix.
            Assert.True(_site.RunTask("ZalneLix.ExtSrcMembershipImport.ScheduledTasks.SchedulerSQLLDAP"));
            Assert.True(UserExists("gorwell"));
            Assert.True(UserExists("ahuxley"));
        }

        [Fact]
        public void TemplatesControlSavesLoadsRenamesAndDeletesTheForm()
        {
            // Saves the current form, connection string and SQL included, as a template named
            // tpl1.
            string page = PostBack(_site.Get(ScreenUrl), Field("ManageTemplates1$cmdAddNewTemplate"), Field("txtConnectionString"), _site.Source,
                Field("txtSql"), "SELECT login FROM people", Field("ManageTemplates1$txtNewTemplate"), "tpl1");
            // The template file may be anywhere under the web root, so TemplateFile searches every
            // folder.
            Assert.NotNull(TemplateFile("tpl1"));

            page = _site.Get(ScreenUrl);
            // The list option whose value ends in tpl1.xml; the value is HTML-encoded in the
            // markup.
            string option = Regex.Match(page, "<option value=\"([^\"]*tpl1\\.xml)\"").Groups[1].Value;
            // Selecting the template posts back through the list itself, with the decoded value
            // the list holds.
            page = PostBack(page, Field("ManageTemplates1$cmbTemplateList"), Field("ManageTemplates1$cmbTemplateList"), WebUtility.HtmlDecode(option));
            Assert.Equal(_site.Source, WebForm.Fields(page)[Field("txtConnectionString")]);
            // Trim, because a textarea's posted text can carry a leading line break.
            Assert.Equal("SELECT login FROM people", WebForm.Fields(page)[Field("txtSql")].Trim());

            page = PostBack(page, Field("ManageTemplates1$cmdManageTemplates"));
            // Opens the templates grid, then clicks the Rename link of its only row.
            page = PostBack(page, GridCommand(page, "Rename"));
            // The rename textbox's full generated name, taken from the page because it depends on
            // the grid row.
            string name = Regex.Match(page, "name=\"([^\"]*txtTemplateFileName)\"").Groups[1].Value;
            // Update with the new name renames the file, so the old file is gone.
            page = PostBack(page, GridCommand(page, "Update"), name, "tpl2");
            Assert.Null(TemplateFile("tpl1"));
            Assert.NotNull(TemplateFile("tpl2"));

            // Delete removes the file itself.
            PostBack(page, GridCommand(page, "Delete"));
            Assert.Null(TemplateFile("tpl2"));
        }

        [Fact]
        public void TemplatesGridLeavesTheRenameRowOnCancel()
        {
            string page = PostBack(_site.Get(ScreenUrl), Field("ManageTemplates1$cmdAddNewTemplate"), Field("txtSql"), "SELECT login FROM people",
                Field("ManageTemplates1$txtNewTemplate"), "tpl3");
            // This test never deletes through the grid, so finally removes the template file.
            try
            {
                page = PostBack(page, Field("ManageTemplates1$cmdManageTemplates"));
                page = PostBack(page, GridCommand(page, "Rename"));
                Assert.Contains("txtTemplateFileName", page);

                page = PostBack(page, GridCommand(page, "Cancel"));
                Assert.DoesNotContain("txtTemplateFileName", page);
                // A Rename link is back after cancel; GridCommand gives "" when none is found.
                Assert.NotEqual("", GridCommand(page, "Rename"));
            }
            finally
            {
                File.Delete(TemplateFile("tpl3"));
            }
        }

        private string TemplateFile(string name)
        {
            // First file with that name anywhere under the web root, or null.
            return Directory.GetFiles(_site.WebRoot, name + ".xml", SearchOption.AllDirectories).FirstOrDefault();
        }

        private static string GridCommand(string page, string text)
        {
            // Matches an anchor whose href calls __doPostBack with a grdTemplateFiles target and
            // an empty argument, with single quotes encoded as &#39; and link text exactly text.
            // It returns that target, or "" when nothing matches.
            return Regex.Match(page, "__doPostBack\\(&#39;([^&]*grdTemplateFiles[^&]*)&#39;,&#39;&#39;\\)\">" + text + "<").Groups[1].Value;
        }

        [Fact]
        public void LdapImportAddsTheDirectoryUsersToThePortal()
        {
            // The directory server lives only for this test and is disposed at the end of the
            // using block.
            using (LdapServer ldap = new LdapServer())
            {
                // Switching the source to LDAP is a postback of its radio button.
                string page = PostBack(_site.Get(ScreenUrl), Field("rbLDAP"), Field("Source"), "rbLDAP");
                // The domain box takes host:port followed by the base DN; rbPassRnd has passwords
                // generated instead of read.
                page = PostBack(page, Field("lnbLDAPImport"), Field("tbDomain"), "127.0.0.1:" + ldap.Port + "/dc=zalnelix,dc=test",
                    Field("tbDomainUser"), "cn=admin,dc=zalnelix,dc=test", Field("tbDomainUserPass"), "secret", Field("LDAPPass"), "rbPassRnd");

                // The directory holds one user, who is added to portal 1 and sent a notification.
                Assert.Contains("1 users imported.", page);
                Assert.True(UserExists("lcroft"));
                Assert.NotNull(MailTo("lara@example.test"));
            }
        }
    }
}
