/*
 * Drives the UMS module's queries screen, mapping template screen and import screen through full
 * postbacks, then checks the effects in the database and in files under the web root. SaveQuery
 * and DefineQueryAction each start from a freshly fetched page and chain postbacks, so each
 * answer's hidden fields feed the next request. They then return the new row's id by looking it up
 * by name, taking the first match, so each test uses names of its own. The assertions on user-name
 * suffixes follow from the fixture's nine users, whose e-mail domains alternate between odd and
 * even numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.UMS.Tests
{
    /// <summary>
    /// The UMS module's query-actions (a stored query bound to an action, run now), its mapping template editor and
    /// the import screen's form templates, through their screens' postbacks as a browser sends them.
    /// </summary>
    public partial class UmsTests
    {
        /// <summary>Saves a query on the queries screen; returns its id.</summary>
        private static string SaveQuery(HttpClient client, string name, string text)
        {
            // Ctr prefixes the module's control path, so with a module id of 412 the update link
            // becomes "ctr412$ctlQM_Queries$_lnkUpdate".
            string prefix = Ctr("$ctlQM_Queries$");
            // The page is fetched first so the postback carries its current hidden fields; the
            // hidden query id is posted as -1 with an empty description.
            WebForm.PostBack(client, MainUrl("tabQueries"), Get(client, MainUrl("tabQueries")), prefix + "_lnkUpdate", prefix + "_hfQueryID", "-1",
                prefix + "_txbQueryName", name, prefix + "_txbQueryDescription", "", prefix + "_txbQueryText", text);
            // Scalar returns an object, turned into a string because the callers post the id back
            // as a form value.
            return UmsSite.Scalar("SELECT QueryId FROM ZalneLix_UMS_Queries WHERE Name = @p0", name).ToString();
        }

        /// <summary>
        /// Defines a query-action: "add", the action chosen (its list posts back and shows the action's editor), the
        /// editor's fields, then "update"; returns its id.
        /// </summary>
        private static string DefineQueryAction(HttpClient client, string name, string queryId, int action, params string[] editorFields)
        {
            string prefix = Ctr("$ctlQueries_2$");
            // Every later step posts on the page returned by the step before it, so the editor's
            // state built up across postbacks is kept.
            string page = WebForm.PostBack(client, MainUrl("tabQueries"), Get(client, MainUrl("tabQueries")), prefix + "_cmdAddActionQuery");
            // The action list is both the event target and a posted field, because choosing an
            // action is itself the postback that renders that action's editor.
            page = WebForm.PostBack(client, MainUrl("tabQueries"), page, prefix + "_ddlChooseAction", prefix + "_ddlChooseAction", action.ToString());
            // With no editor fields this extra postback is skipped, as for action 4 in
            // QueryActionAddedAfterEditingAnotherIsANewOne.
            if (editorFields.Length > 0)
            {
                // The event target is empty because the editor fields carry the control that
                // raises the event, such as an image button's .x and .y coordinates.
                page = WebForm.PostBack(client, MainUrl("tabQueries"), page, "", editorFields);
            }
            // The name and the chosen query go with the update itself, on the page that already
            // holds the chosen action and its editor.
            WebForm.PostBack(client, MainUrl("tabQueries"), page, prefix + "_lnkUpdate", prefix + "_txbActionQueryName", name, prefix + "_ddlChooseQuery", queryId);
            return UmsSite.Scalar("SELECT ActionQueryId FROM ZalneLix_UMS_ActionsQueries WHERE Name = @p0", name).ToString();
        }

        /// <summary>
        /// Selects one query-action in the list box on a fresh page and presses the named command;
        /// the command is appended to the prefix, so it starts with an underscore.
        /// </summary>
        private static void PostQueryActionCommand(HttpClient client, string command, string actionQueryId)
        {
            string prefix = Ctr("$ctlQueries_2$");
            WebForm.PostBack(client, MainUrl("tabQueries"), Get(client, MainUrl("tabQueries")), prefix + command, prefix + "_lbxActionsQueries", actionQueryId);
        }

        [Fact]
        public void QueryActionAddsTheQueryRowsUsersToARoleAndIsCopiedAndDeleted()
        {
            HttpClient client = _site.Client();
            // The role is inserted straight into the database in portal 1, and its id is read back
            // for the roles editor's list.
            UmsSite.Execute("INSERT INTO Roles (PortalID, RoleName) VALUES (1, 'Odd members')");
            string roleId = UmsSite.Scalar("SELECT RoleID FROM Roles WHERE RoleName = 'Odd members'").ToString();
            string queryId = SaveQuery(client, "odd ids", "SELECT UserID AS UserId FROM Users WHERE Email LIKE '%@odd.test'");
            // The roles editor: the role chosen in the portal's roles, moved to the roles to add (an image button).
            string editor = Ctr("$ctlQueries_2$_ctlActionEditors$ctlRolesEditor$");
            // Action 3 is posted with the roles editor's fields: the role selected in its list,
            // plus image-button coordinates, so the server sees a click on the add button.
            string id = DefineQueryAction(client, "odd to role", queryId, 3,
                editor + "_lbxRoles", roleId, editor + "_imbAddToSet.x", "4", editor + "_imbAddToSet.y", "4");

            // The action runs at once through the execute command, not through the scheduler.
            PostQueryActionCommand(client, "_cmdExecuteActionQuery", id);

            // SUBSTRING from position 5 drops the "user" prefix, so user3 gives "3". The odd
            // addresses belong to users 1, 3, 5, 7 and 9, five users, which is exactly the trial's
            // limit for one action.
            Assert.Equal("1,3,5,7,9", UmsSite.Scalar("SELECT GROUP_CONCAT(SUBSTRING(u.Username, 5) ORDER BY u.Username) FROM UserRoles ur " +
                "JOIN Users u ON u.UserID = ur.UserID WHERE ur.RoleID = @p0", roleId));

            // A copy takes the next free name and the same action; deleting it leaves the original.
            PostQueryActionCommand(client, "_cmdCopyActionQuery", id);
            // The copy is found by its derived name "odd to role 1" and by the same ActionParams
            // as the original, which proves the action's settings were copied too.
            object copy = UmsSite.Scalar("SELECT ActionQueryId FROM ZalneLix_UMS_ActionsQueries WHERE Name = 'odd to role 1' AND ActionParams = " +
                "(SELECT ActionParams FROM ZalneLix_UMS_ActionsQueries WHERE ActionQueryId = @p0)", id);
            Assert.NotNull(copy);
            PostQueryActionCommand(client, "_cmdDeleteActionQuery", copy.ToString());
            // After the delete, only one name starting "odd to role" remains, so only the copy was
            // removed.
            Assert.Equal(1L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM ZalneLix_UMS_ActionsQueries WHERE Name LIKE 'odd to role%'")));
        }

        [Fact]
        public void ScheduledForceUpdatePasswordQueryActionFlagsTheQueryRowsUsers()
        {
            HttpClient client = _site.Client();
            string queryId = SaveQuery(client, "even ids", "SELECT UserID AS UserId FROM Users WHERE Email LIKE '%@even.test'");
            // Scheduled once, due since midnight: the advanced scheduler's task runs it.
            DefineQueryAction(client, "even must change password", queryId, 4, OnceToday(Ctr("$ctlQueries_2$ctlASEdit$")));
            // LIKE 'user_' matches user1 to user9 only, one character after "user"; none is
            // flagged before the task runs, so defining the action does not run it.
            Assert.Equal(0L, Convert.ToInt64(UmsSite.Scalar("SELECT COUNT(*) FROM Users WHERE UpdatePassword = 1 AND Username LIKE 'user_'")));

            // RunTask runs the advanced scheduler's client by type name and must report success.
            Assert.True(_site.RunTask("ZalneLix.UMS.AdvancedScheduler.ASDNNSchedulerClient"));

            // The even addresses belong to users 2, 4, 6 and 8, which are now flagged.
            Assert.Equal("2,4,6,8", UmsSite.Scalar("SELECT GROUP_CONCAT(SUBSTRING(Username, 5) ORDER BY Username) FROM Users WHERE UpdatePassword = 1 AND Username LIKE 'user_'"));
        }

        [Fact]
        public void QueryActionAddedAfterEditingAnotherIsANewOne()
        {
            HttpClient client = _site.Client();
            // The query matches no rows, so running either action would change no user.
            string queryId = SaveQuery(client, "no ids", "SELECT UserID AS UserId FROM Users WHERE 1 = 0");
            string first = DefineQueryAction(client, "first action", queryId, 4);
            string prefix = Ctr("$ctlQueries_2$");
            string url = MainUrl("tabQueries");
            // One is opened for editing and left with cancel; then "add" on the same page.
            string page = WebForm.PostBack(client, url, Get(client, url), prefix + "_cmdEditActionQuery", prefix + "_lbxActionsQueries", first);
            page = WebForm.PostBack(client, url, page, prefix + "_lnkCancel");
            page = WebForm.PostBack(client, url, page, prefix + "_cmdAddActionQuery");
            page = WebForm.PostBack(client, url, page, prefix + "_ddlChooseAction", prefix + "_ddlChooseAction", "4");
            // The second action is added on the page left behind by the cancel, not on a fresh
            // one.
            WebForm.PostBack(client, url, page, prefix + "_lnkUpdate", prefix + "_txbActionQueryName", "second action", prefix + "_ddlChooseQuery", queryId);

            // The first action keeps its name, so the update did not overwrite the action opened
            // earlier; the second name exists as its own row.
            Assert.Equal("first action", UmsSite.Scalar("SELECT Name FROM ZalneLix_UMS_ActionsQueries WHERE ActionQueryId = @p0", first));
            Assert.NotNull(UmsSite.Scalar("SELECT ActionQueryId FROM ZalneLix_UMS_ActionsQueries WHERE Name = 'second action'"));
        }

        [Fact]
        public void MappingTemplateIsSavedFromASampleFileLoadedBackAndDeleted()
        {
            HttpClient client = _site.Client();
            string prefix = Ctr("$ctlMappingTemplatesEx$");
            string url = MainUrl("tabMappingTemplates");
            // The new-template command returns the page that holds the file upload and the
            // store-fields link.
            string page = WebForm.PostBack(client, url, Get(client, url), prefix + "_cmdNewMappingTemplate");
            // The sample file's header gives the columns to map.
            MultipartFormDataContent content = new MultipartFormDataContent();
            // The page's fields are copied into a multipart body with the store-fields link as
            // event target, because the file has to travel as a file part.
            foreach (KeyValuePair<string, string> field in WebForm.PostBackFields(page, prefix + "_lnkStoreFields"))
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            // The header gives five columns in order, Login 0, Mail 1, Name 2, Pwd 3 and Given 4;
            // the second line is one data row.
            content.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("Login,Mail,Name,Pwd,Given\r\nu,m,n,p,g\r\n")), prefix + "_fuMappingFile", "sample.csv");
            // This request is posted directly rather than through WebForm.PostBack, because it
            // needs the multipart body.
            page = client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
            // The mappings are posted as column indexes: user name to 0 (Login), e-mail to 1
            // (Mail), display name to 2, password to 3 and the first property row to 4 (Given).
            WebForm.PostBack(client, url, page, prefix + "_lnkSaveTemplate", prefix + "_txbTemplateName", "people", prefix + "_cblImportModes$0", "U",
                prefix + "_ddlMapUserName", "0", prefix + "_ddlMapEmail", "1", prefix + "_ddlMapDisplayName", "2", prefix + "_ddlMapPassword", "3",
                prefix + "_dlMapProperties$ctl00$_ddlMapField", "4");
            // The saved template is a file named after the template, with the .tpl extension, in
            // the MappingImportEx folder.
            string file = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.UMS/Templates/MappingImportEx/people.tpl");
            Assert.Contains("<TargetField>Email</TargetField>", File.ReadAllText(file));

            // Editing loads the file back from the template list by its name.
            page = WebForm.PostBack(client, url, Get(client, url), prefix + "_cmdEditMappingTemplate", prefix + "_lbxMappingTemplates", "people");
            Assert.Contains("value=\"people\" name=\"" + prefix + "_txbTemplateName\"", page);
            // In the e-mail list, one leading option comes before the file's columns, which follow
            // in header order, and Mail at index 1 is selected.
            Assert.Matches("name=\"" + Regex.Escape(prefix + "_ddlMapEmail") + "\"[^>]*>\\s*<option[^>]*>[^<]*</option>\\s*<option value=\"0\">Login</option>\\s*" +
                "<option selected=\"selected\" value=\"1\">Mail</option>", page);
            // In the property row's list, five options with a value come before Given, which is
            // selected at value 4.
            Assert.Matches("name=\"" + Regex.Escape(prefix + "_dlMapProperties$ctl00$_ddlMapField") + "\"[^>]*>(\\s*<option value[^>]*>[^<]*</option>){5}\\s*" +
                "<option selected=\"selected\" value=\"4\">Given</option>", page);

            WebForm.PostBack(client, url, Get(client, url), prefix + "_cmdDeleteMappingTemplate", prefix + "_lbxMappingTemplates", "people");
            // Deleting the template from the list removes its file.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ImportFormTemplateIsSavedLoadedRenamedAndDeleted()
        {
            HttpClient client = _site.Client();
            string form = Ctr("$ctlImport$");
            // The template controls sit inside the import control, so their names add
            // "tmplImport$" to the import form's prefix.
            string prefix = form + "tmplImport$";
            string url = MainUrl("tabImport");
            // The new template is saved together with the form's current values: the authorised
            // box checked, the user-name suffix "_copy" and a package size of 7.
            WebForm.PostBack(client, url, Get(client, url), prefix + "_cmdAddNewTemplate", prefix + "_txtNewTemplate", "mine",
                form + "cbImportAuthorized", "on", form + "txtImportSuffixUserName", "_copy", form + "_txtPackageSize", "7");
            string folder = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.UMS/Templates/ImportExport/tmplImport");
            // The template is stored as an XML file named after it in the tmplImport folder.
            Assert.True(File.Exists(Path.Combine(folder, "mine.xml")));

            // Chosen in the templates list (it posts back), the template fills the form.
            string page = Get(client, url);
            // The option's value is found by its text "mine", since the list's values are not
            // known in advance; with no match it would be an empty string.
            string value = Regex.Match(page, "<option value=\"([^\"]*)\">mine</option>").Groups[1].Value;
            page = WebForm.PostBack(client, url, page, prefix + "_cmbTemplateList", prefix + "_cmbTemplateList", value);
            Assert.Matches("name=\"" + Regex.Escape(form + "cbImportAuthorized") + "\" checked=\"checked\"", page);
            Assert.Contains("value=\"_copy\" name=\"" + form + "txtImportSuffixUserName\"", page);
            Assert.Contains("value=\"7\" name=\"" + form + "_txtPackageSize\"", page);

            // The templates' list: rename, then delete.
            string grid = prefix + "_grdTemplateFiles$ctl01$";
            page = WebForm.PostBack(client, url, page, prefix + "_cmdManageTemplates");
            // The same control is posted twice: the first answer holds the file-name box, and the
            // second postback sends "theirs" in it.
            page = WebForm.PostBack(client, url, page, grid + "ctl02");
            WebForm.PostBack(client, url, page, grid + "ctl02", grid + "_txtTemplateFileName", "theirs");
            // Only "theirs.xml" is left in the folder, so the rename kept the .xml extension and
            // replaced the old file.
            Assert.Equal(new string[] { "theirs.xml" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
            // The management list is opened again on a fresh page, so the delete works on the
            // renamed file's row.
            page = WebForm.PostBack(client, url, Get(client, url), prefix + "_cmdManageTemplates");
            WebForm.PostBack(client, url, page, grid + "cmdDeleteTemplate");
            // The folder ends empty, so nothing is left behind for later tests.
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
