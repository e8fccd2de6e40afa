/*
 * Shared static helpers for a DotNetNuke user-management module. They resolve platform services
 * through the dependency provider, run SQL through DataProvider and DataContext, and render
 * DataTables as HTML strings. They also route bulk user actions to QueryAndActions, save and
 * advance schedule records, fill email templates with tokens, zip and unzip files, build dated
 * folder paths, read web.config provider entries, impersonate users, and map request URLs and tab
 * ids to portal aliases. Shared state is limited to the two static fields set through
 * DependencyProvider and an ASP.NET cache entry holding the tab-to-alias map. ScheduleSave creates
 * a schedule row that SchedulerNextStartCounter later advances, and ReturnProperAlias combines
 * ReturnAliasFromUrl with ReturnPortalAliasByTabId.
 */
using ZalneLix.Fusion.LS.Client;
using DotNetNuke.Abstractions.Application;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.IO.Compression;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Xml;
using Control = System.Web.UI.Control;
using ZalneLix.UMS_Pro.Components.Audit;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Models;
using Label = System.Web.UI.WebControls.Label;
using System.DirectoryServices;

namespace ZalneLix.UMS_Pro.Tools
{
    /// <summary>
    /// The class is static and non-generic, which lets it hold the IsBetweenDates extension method
    /// beside the plain helpers.
    /// </summary>
    public static class Utils
    {
        #region DotNetNuke

        /// <summary>
        /// Only the DependencyProvider setter writes this field. The getter does not read it and
        /// returns Startup.DependencyProvider instead.
        /// </summary>
        private static IServiceProvider dependencyProvider;
        /// <summary>
        /// Refreshed by OnDependencyProviderChanged each time the provider is assigned or raises
        /// PropertyChanged.
        /// </summary>
        private static IApplicationStatusInfo applicationStatusInfo;

        public static IServiceProvider DependencyProvider 
        {
            // Every service lookup in this class goes through Startup.DependencyProvider, whatever
            // was last assigned to the setter.
            get => Startup.DependencyProvider;
            // When the provider can raise PropertyChanged, the refresh is tied to that event and
            // runs on each change. Otherwise it runs once here with null arguments, which the
            // handler ignores.
            set
            {
                dependencyProvider = value;
                if (dependencyProvider is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += OnDependencyProviderChanged;
                }
                else
                {
                    OnDependencyProviderChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Null when no provider is available. GetRequiredService throws if INavigationManager is
        /// not registered. EmailTemplateTokens uses it to build the registration-tab URL.
        /// </summary>
        public static DotNetNuke.Abstractions.INavigationManager NavigationManager => DependencyProvider?.GetRequiredService<DotNetNuke.Abstractions.INavigationManager>();
        /// <summary>
        /// Physical application root. IsAuditEnable and EnableDisableAudit append the web.config
        /// file name to it.
        /// </summary>
        public static string ApplicationMapPath => DependencyProvider?.GetRequiredService<IApplicationStatusInfo>().ApplicationMapPath;


        /// <summary>
        /// Uses the registered IPortalAliasService only if it also implements
        /// IPortalAliasController. Otherwise, including when there is no provider, a new
        /// PortalAliasController is built on each access.
        /// </summary>
        public static IPortalAliasController PortalAliasController => (DependencyProvider?.GetRequiredService<IPortalAliasService>() as IPortalAliasController) ?? new PortalAliasController();

        /// <summary>
        /// Handler for the setter above. The sender and event arguments are never read.
        /// </summary>
        private static void OnDependencyProviderChanged(object sender, PropertyChangedEventArgs eventArguments)
        {
            applicationStatusInfo = DependencyProvider?.GetRequiredService<IApplicationStatusInfo>();
        }
        #endregion

        #region Get Token Value
        /// <summary>
        /// Splits a node id on underscores and parses the requested segment. For example,
        /// "role_12_5" with index 1 gives 12. A missing segment throws IndexOutOfRangeException and
        /// a non-numeric one throws FormatException.
        /// </summary>
        public static int GetIDFromNodeID(string nodeID, int index) => Int32.Parse(nodeID.Split('_')[index]);
        #endregion


        #region For Ajax Panel

        /// <summary>
        ///  ID=GetIntValueFromRequest("id");
        /// </summary>
        /// <param name="propertyName">Name of the Property</param>
        /// <returns>Property Value</returns>
        public static int GetIntValueFromRequest(string propertyName)
        {
            // Reads only posted form fields, not the query string. A field that is missing or
            // empty gives -1. Convert.ToInt32 turns "42" into 42 and throws FormatException on
            // text such as "abc".
            if (!String.IsNullOrEmpty(HttpContext.Current.Request.Form[propertyName]))
            {
                return Convert.ToInt32(HttpContext.Current.Request.Form[propertyName]);
            }
            else
            {
                return -1;
            }
        }

        #endregion


        #region ExecuteSql
        /// <summary>
        /// Runs the given SQL text through the platform's DataProvider and copies the result set
        /// into a DataTable.
        /// </summary>
        public static DataTable ExecuteSql(string query)
        {
            var dt = new DataTable();
            var dr = DataProvider.Instance().ExecuteSQL(query);
            // DataTable.Load reads the whole reader, so the returned table holds every row of the
            // first result set.
            dt.Load(dr);
            return dt;
        }
        #endregion

        #region GenerateHtmlTable
        /// <summary>
        /// Turn Datatable in Html Table
        /// </summary>
        /// <param name="dt">Your DataTable</param>
        /// <param name="tableId">Id of the Html Table</param>
        /// <returns></returns>
        public static string ConvertDataTableToHTML(DataTable dt, string tableId)
        {
            // The table id is the only attribute written. ExecuteAction passes "actionTableResult"
            // here.
            var html = "<table id='" + tableId + "'>";

            //add header row
            if (dt.Columns.Count == 0)
            {
                // A table with no columns gives an empty string instead of an empty table element,
                // so callers can check for "" to mean nothing to show.
                html = "";
                return html;
            }
            html += "<thead><tr>";
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Column names are HTML-encoded so names containing angle brackets or ampersands
                // render as text.
                html += "<th>" + HttpUtility.HtmlEncode(dt.Columns[i].ColumnName) + "</th>";
            }
            html += "</tr></thead><tbody>";
            //add rows
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                html += "<tr>";
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Cells are read by position and converted with ToString, so DBNull values
                    // become empty cells. Each value is HTML-encoded.
                    html += "<td>" + HttpUtility.HtmlEncode(dt.Rows[i][j].ToString()) + "</td>";
                }
                html += "</tr>";
            }
            html += "</tbody></table>";
            return html;
        }

        /// <summary>
        /// Instead of data rows, this builds a column picker with one row per column. Each row
        /// holds a running number, a textbox pre-filled with the column name so it can be renamed
        /// for export, and a checkbox to include the column. Column names are HTML-encoded before
        /// they go into class names and values.
        /// </summary>
        public static string ConvertDataTableToHTMLExportTemplates(DataTable dt, string tableId, int portalId)
        {
            string html = "<table id='" + tableId + "' class='table table-striped table-hover display nowrap' style='border-bottom: 1px solid #ddd;'>";

            //add header row

            if (dt.Columns.Count == 0)
            {
                html = "";
                return html;
            }
            html += "<thead><tr>";
            // The header's Check All button gets an id that includes the table id, so several
            // pickers on one page keep distinct ids.
            html += "<th>#</th><th>Column Name <span class='glyphicon glyphicon-info-sign' title='You can change column name for Export.'></span></th>\r\n                    " +
                        "<th style='text-align: center'><button type='button' class='btn btn-light btn-sm' id='exportCheckAll_" + tableId + "' style='text-align: center'>Check All</button></th></tr></thead><tbody>";
            //add rows
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                var columnName = HttpUtility.HtmlEncode(dt.Columns[i].ColumnName);
                // Class names join the table id and the column name, for example
                // inputRow_userDataTable_Email and checkboxRow_userDataTable_Email, so each
                // textbox and checkbox can be found by table and column.
                html += "<tr><td>" + (i + 1).ToString() + "</td><td><input type='text' class='form-control inputRow_" + tableId + "_" + columnName + "' value='" + columnName + "'></td><td style='text-align: center'><label class='switchActiveSmallChk'><input class='checkboxRow_" + tableId + "_" + columnName + "' type='checkbox' value='" + columnName + "'><span class='slider round'></span></label></td></tr>";
            }
            // Only the user table also offers the portal's profile properties that are not already
            // result columns.
            if (tableId == "userDataTable")
            {
                var profileList = GetProfileListByPortalId(portalId);
                // Numbering continues after the real columns. With 3 columns and profile
                // properties [FirstName, Photo], where FirstName is already a column, only Photo
                // is added, as row 4.
                var indexNumber = dt.Columns.Count;
                for (int i = 0; i < profileList.Count; i++)
                {
                    // DataColumnCollection.Contains ignores case, so a profile property differing
                    // from a column only in case is skipped.
                    if (!dt.Columns.Contains(profileList[i]))
                    {
                        indexNumber = indexNumber + 1;
                        var profileName = HttpUtility.HtmlEncode(profileList[i]);
                        html += "<tr><td>" + indexNumber.ToString() + "</td><td><input type='text' class='form-control inputRow_" + tableId + "_" + profileName + "' value='" + profileName + "'></td><td style='text-align: center'><label class='switchActiveSmallChk'><input class='checkboxRow_" + tableId + "_" + profileName + "' type='checkbox' value='" + profileName + "'><span class='slider round'></span></label></td></tr>";
                    }
                }
            }
            html += "</tbody></table>";
            return html;
        }
        #endregion

        /// <summary>
        /// Adds a user to a role in the given portal. It throws if the role id is not found there.
        /// Nothing happens if the user already holds the role, so repeated calls are harmless.
        /// </summary>
        public static void AddUserToRole(int portalId, int userId, int roleId)
        {
            var roleController = new RoleController();
            var role = roleController.GetRoleById(portalId, roleId);
            if (role == null)
            {
                throw new Exception(string.Format("Role with id: {0} not found in current portal", roleId));
            }
            var userRole = roleController.GetUserRole(portalId, userId, role.RoleID);
            if (userRole == null)
            {
                // Null.NullDate for both the effective and expiry dates adds the membership with
                // no start or end bound.
                roleController.AddUserRole(portalId, userId, role.RoleID, Null.NullDate, Null.NullDate);
            }
        }

        #region RemoveUserFromRole
        /// <summary>
        /// Checks that the role exists in the portal, then deletes the membership through
        /// UsersRepository by user id and role id. The portal id is used only for that check.
        /// </summary>
        public static void RemoveUserFromRole(int portalId, int userId, int roleId)
        {
            var roleController = new RoleController();
            var usersRepository = new UsersRepository();

            var role = roleController.GetRoleById(portalId, roleId);

            if (role == null)
            {
                throw new Exception(string.Format("Role with id: {0} not found in current portal", roleId));
            }
            usersRepository.RemoveUserFromRole(userId: userId, roleId: roleId);
        }
        #endregion


        /// <summary>
        /// Routes a bulk action to QueryAndActions based on ChoosenAction, which holds the id of
        /// the modal that launched it. IsWorking is true for every known action. TableHtml is
        /// filled only for query results. The returned message is empty for email sending and role
        /// switching.
        /// </summary>
        public static string ExecuteAction(DataTable dataTable, Actions action, out bool IsWorking, out string TableHtml)
        {
            string returnMsg = "";
            TableHtml = "";
            IsWorking = false;
           
            var qa = new QueryAndActions();

            switch (action.ChoosenAction)
            {
                case "emailSendingActionModal":
                    {
                        qa.SendEmail(dataTable, action);
                        IsWorking = true;
                        break;
                    }
                case "deleteUsersActionModal":
                    {
                        var numberOfUsers = qa.DeleteUser(dataTable, action);
                        IsWorking = true;
                        // The count comes from DeleteUser. For example, 3 gives "3 Users has been
                        // deleted."
                        returnMsg = numberOfUsers.ToString() + " Users has been deleted.";
                        break;
                    }
                case "rolesSwitchActionModal":
                    {
                        qa.RolesSwitch(dataTable, action);
                        IsWorking = true;
                        break;
                    }
                case "forceUpdatePassActionModal":
                    {
                        qa.ForceUpdatePassword(dataTable, action);
                        IsWorking = true;
                        returnMsg = "Force update password has been completed.";
                        break;
                    }
                default:
                    {
                        // An unknown action with a positive QueryId is treated as a plain query,
                        // and the already-filled table is rendered as the result. With no query
                        // id, the method returns an empty message and IsWorking stays false.
                        if (action.QueryId > 0)
                        {
                            
                            TableHtml = ConvertDataTableToHTML(dataTable, "actionTableResult");
                            returnMsg = "Query finished.";
                            IsWorking = true;
                        }
                      
                        break;
                    }
            }
            return returnMsg;
        }

        #region Schedule

        /// <summary>
        /// Creates or updates the schedule for one task and action pair. The combined start becomes
        /// both StartingDate and NextStart, and the schedule is always marked active. Type is
        /// written only when a new row is inserted.
        /// </summary>
        public static void ScheduleSave(int actionId, int taskId, List<int> DaysOfWeek, TimeSpan? StartTime, TimeSpan? EndTime, DateTime? StartingDate, DateTime? EndingDate, string SpecifyWhen, int NumberRepeat, string RepeatPeriod, string Type)
        {
            var scheduleRep = new ScheduleRepository();

            string daysOfWeekValues = "";
            // Days are stored comma-separated with a trailing comma. [1, 3, 5] becomes "1,3,5,"
            // and an empty list becomes "". SchedulerNextStartCounter splits with
            // RemoveEmptyEntries, which drops the trailing empty entry.
            if (DaysOfWeek.Count() > 0)
            {
                foreach (var dawOfWeek in DaysOfWeek)
                {
                    daysOfWeekValues = daysOfWeekValues +  dawOfWeek.ToString() + ",";
                }
            }
            // The time of day is added to the date. A date at midnight plus 09:30 becomes that
            // date at 09:30. If either part is null, the date is kept as passed (null stays null).
            if (StartTime != null && StartingDate != null)
                StartingDate = StartingDate + StartTime;
            if (EndTime != null && EndingDate != null)
                EndingDate = EndingDate + EndTime;

            // Task id and action id together identify a schedule. The first match is updated, so
            // saving again does not create a duplicate row.
            var schedule = scheduleRep.GetItems().Where(q => q.TaskId == taskId && q.ActionId == actionId).FirstOrDefault();
            if (schedule != null)
            {
                schedule.DaysOfWeek = daysOfWeekValues;
                schedule.StartingDate = StartingDate;
                schedule.EndingDate = EndingDate;
                schedule.SpecifyWhen = SpecifyWhen;
                schedule.NumberRepeat = NumberRepeat;
                schedule.RepeatPeriod = RepeatPeriod;
                // Saving resets NextStart to the new starting point, dropping any next run
                // computed earlier.
                schedule.NextStart = StartingDate;
                schedule.IsActive = true;

                scheduleRep.UpdateItem(schedule);
            }
            else
            {

                var scheduleNew = new ScheduleInfo
                {
                    DaysOfWeek = daysOfWeekValues,
                    StartingDate = StartingDate,
                    NextStart = StartingDate,
                    EndingDate = EndingDate,
                    SpecifyWhen = SpecifyWhen,
                    NumberRepeat = NumberRepeat,
                    RepeatPeriod = RepeatPeriod,
                    ActionId = actionId,
                    TaskId = taskId,
                    Type = Type,
                    IsActive = true
                };
                scheduleRep.InsertItem(scheduleNew);
            }

        }

        /// <summary>
        /// Returns true when the given schedule has a pending NextStart, and moves NextStart
        /// forward according to its SpecifyWhen mode. Only the queryAction, export and import types
        /// are handled. Any other type returns false without loading the schedule.
        /// </summary>
        public static bool SchedulerNextStartCounter(string scheduleType, int scheduleId)
        {
            bool hasBeenReady = false;

            if (scheduleType == "queryAction" || scheduleType == "export" || scheduleType == "import")
            {
                ActionsRepository actionRep = new ActionsRepository();
                ScheduleRepository scheduleRep = new ScheduleRepository();
                QueriesRepository queryRep = new QueriesRepository();

                var scheduleInfo = scheduleRep.GetItem(scheduleId);
                // A schedule whose NextStart is null is left unchanged and reported as not ready.
                // The schedulerOnce branch below sets that state.
                if (scheduleInfo.NextStart != null)
                {
                    hasBeenReady = true;
                    if (scheduleInfo.SpecifyWhen == "schedulerDay")
                    {
                        var currentDay = DateTime.Now.DayOfWeek;
                        int dayStart = 0;
                        // Parses the stored days into a sorted list of weekday numbers, where
                        // Sunday is 0 as in DayOfWeek. "5,1,3," becomes [1, 3, 5].
                        List<int> daysOfWeek = scheduleInfo.DaysOfWeek.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s.Trim())).OrderBy(s => s).ToList();
                        // Finds where the previous run's weekday sits in the list. The result is
                        // -1 if that weekday is not listed.
                        var nextStartDayIndex = daysOfWeek.FindIndex(q => q == (int)scheduleInfo.NextStart.Value.DayOfWeek);
                        if (nextStartDayIndex >= 0 && nextStartDayIndex < daysOfWeek.Count - 1)
                        {
                            // With [1, 3, 5] and a previous run on Wednesday (3), the next listed
                            // day is 5 (Friday).
                            dayStart = daysOfWeek[nextStartDayIndex + 1];
                        }
                        else
                        {
                            // Used for the last listed day, or for a weekday not in the list. The
                            // next later day is chosen, or the first day if there is none. A
                            // Friday (5) run wraps to 1 (Monday), and a Thursday (4) run gives 5.
                            // An empty list gives 0, which is Sunday.
                            dayStart = daysOfWeek.Where(q => q > (int)scheduleInfo.NextStart.Value.DayOfWeek).DefaultIfEmpty(daysOfWeek.FirstOrDefault()).First();
                        }
                        // The search starts tomorrow and walks forward until the weekday matches,
                        // so the result is one to seven days ahead and never today. It keeps the
                        // current time of day, not the original start time.
                        var dayFound = DateTime.Now.AddDays(1);
                        while ((int)dayFound.DayOfWeek != dayStart)
                        {
                            dayFound = dayFound.AddDays(1);
                        }
                        // In day mode, LastStart records the previously planned run time rather
                        // than the current time.
                        scheduleInfo.LastStart = scheduleInfo.NextStart;
                        scheduleInfo.NextStart = dayFound;
                        scheduleRep.UpdateItem(scheduleInfo);
                    }
                    if (scheduleInfo.SpecifyWhen == "schedulerRepeat")
                    {
                        // The next run counts from now, not from the previous NextStart. "Hours"
                        // with NumberRepeat 2 gives two hours from now. An unknown RepeatPeriod
                        // leaves NextStart unchanged but still records LastStart.
                        switch (scheduleInfo.RepeatPeriod)
                        {
                            case "Minutes":
                                scheduleInfo.NextStart = (DateTime.Now).AddMinutes(scheduleInfo.NumberRepeat);
                                break;
                            case "Hours":
                                scheduleInfo.NextStart = (DateTime.Now).AddHours(scheduleInfo.NumberRepeat);
                                break;
                            case "Days":
                                scheduleInfo.NextStart = (DateTime.Now).AddDays(scheduleInfo.NumberRepeat);
                                break;
                            case "Months":
                                scheduleInfo.NextStart = (DateTime.Now).AddMonths(scheduleInfo.NumberRepeat);
                                break;
                            case "Years":
                                scheduleInfo.NextStart = (DateTime.Now).AddYears(scheduleInfo.NumberRepeat);
                                break;
                        }
                        scheduleInfo.LastStart = DateTime.Now;
                        scheduleRep.UpdateItem(scheduleInfo);
                    }
                    // A one-time schedule is closed after it fires. A null NextStart and IsActive
                    // false make later calls return false.
                    if (scheduleInfo.SpecifyWhen == "schedulerOnce")
                    {
                        scheduleInfo.LastStart = DateTime.Now;
                        scheduleInfo.NextStart = null;
                        scheduleInfo.IsActive = false;
                        scheduleRep.UpdateItem(scheduleInfo);
                    }


                }



            }

            return hasBeenReady;
        }
        #endregion
        //Custom extension to check if date is between range
        public static bool IsBetweenDates(this DateTime input, DateTime date1, DateTime date2)
        {
            // Both ends are inclusive. If date1 is after date2, no input can satisfy both
            // comparisons, so the result is always false.
            return input >= date1 && input <= date2;
        }
        #region Replace tokens
        /// <summary>
        /// Fills an email template by replacing bracketed tokens in a fixed order. Portal tokens
        /// come first, then user, membership, profile property, role and URL tokens. String.Replace
        /// is case-sensitive, so each token must match its exact spelling. Because the built-in
        /// tokens are replaced first, a profile property with the same bracketed name, such as
        /// [Email], finds nothing left to replace.
        /// </summary>
        public static string EmailTemplateTokens(UserInfo user, int portalID, string content)
        {
            PortalController portalController = new PortalController();
            RoleController roleController = new RoleController();

            PortalInfo portalInfo = portalController.GetPortal(portalID);
            content = content.Replace("[PortalName]", portalInfo.PortalName);
            content = content.Replace("[PortalDescription]", portalInfo.Description);
            content = content.Replace("[PortalEmail]", portalInfo.Email);
            content = content.Replace("[UserID]", user.UserID.ToString());
            content = content.Replace("[UserName]", user.Username);
            content = content.Replace("[DisplayName]", user.DisplayName);
            content = content.Replace("[Email]", HtmlUtils.FormatEmail(user.Email));

            //Password replacement for auto password generation

            try
            {
                // GetPassword needs the password answer and can throw when the password cannot be
                // retrieved. In that case the token is blanked instead of failing the whole
                // template.
                content = content.Replace("[Password]", UserController.GetPassword(ref user, user.Membership.PasswordAnswer));
            }
            catch (Exception e)
            {
                content = content.Replace("[Password]", string.Empty);
            }
            content = content.Replace("[CreateDate]", user.Membership.CreatedDate.ToShortDateString());
            // The token spelling includes a space: [LastLogin Date].
            content = content.Replace("[LastLogin Date]", user.Membership.LastLoginDate.ToShortDateString());
            try
            {
                content = content.Replace("[LastModifiedOnDate]", user.LastModifiedOnDate.ToShortDateString());
            }
            catch (Exception e)
            {
                content = content.Replace("[LastModifiedOnDate]", string.Empty);
            }
            try
            {
                content = content.Replace("[LastModifiedOnDate]", user.LastModifiedOnDate.ToShortDateString());
            }
            catch (Exception e)
            {
                content = content.Replace("[LastModifiedOnDate]", string.Empty);
            }



            // Loads every profile property definition for the user's portal, so each
            // [PropertyName] token resolves to this user's stored value.
            var properties = ProfileController.GetPropertyDefinitionsByPortal(user.PortalID, false, false);

            //Properties replacement
            foreach (ProfilePropertyDefinition prop in properties)
            {
                content = content.Replace("[" + prop.PropertyName + "]", user.Profile.GetPropertyValue(prop.PropertyName));
            }

            // Role tokens are only looked up when the template contains "[UR", which avoids
            // loading roles for templates that do not use them.
            if (content.Contains("[UR"))
            {
                var roles = roleController.GetUserRoles(user, true);

                foreach (UserRoleInfo r in roles)
                {
                    var role = roleController.GetRoleById(r.PortalID, r.RoleID);
                    if (role != null)
                    {
                        // Role tokens carry the role name as a suffix. For a role named Editors,
                        // [URName_Editors] and [URDescription_Editors] are replaced only if the
                        // user holds that role. Tokens for roles the user lacks stay in the text.
                        content = content.Replace("[URName_" + role.RoleName + "]", role.RoleName);
                        content = content.Replace("[URDescription_" + role.RoleName + "]", role.Description);
                        if (r.EffectiveDate != Null.NullDate)
                        {
                            content = content.Replace("[UREffectiveDate_" + role.RoleName + "]", r.EffectiveDate.ToShortDateString() + " " + r.EffectiveDate.ToShortTimeString());
                        }
                        else
                        {
                            // An unset date (Null.NullDate) is written as "never". A set date is
                            // written as the short date followed by the short time.
                            content = content.Replace("[UREffectiveDate_" + role.RoleName + "]", "never");
                        }
                        if (r.ExpiryDate != Null.NullDate)
                        {
                            content = content.Replace("[URExpiryDate_" + role.RoleName + "]", r.ExpiryDate.ToShortDateString() + " " + r.ExpiryDate.ToShortTimeString());
                        }
                        else
                        {
                            content = content.Replace("[URExpiryDate_" + role.RoleName + "]", "never");
                        }
                    }
                }
            }
            if (content.ToLower().Contains("[portal:passwordreminderurl]"))
            {
                try
                {
                    // Uses the portal's primary alias. SingleOrDefault throws if more than one
                    // alias is marked primary, and the catch below rethrows that to the caller. If
                    // there is no primary alias, the token is left in place.
                    var portalAlias = PortalAliasController.GetPortalAliasesByPortalId(portalID).SingleOrDefault(x => x.IsPrimary);
                    if (portalAlias != null)
                    {
                        var passwordreminderurl = Globals.AddHTTP(portalAlias.HttpAlias);
                        // When the portal has a registration tab (RegisterTabId above
                        // Null.NullInteger), the URL for that tab replaces the plain alias
                        // address.
                        if (portalInfo.RegisterTabId > Null.NullInteger)
                        {
                            passwordreminderurl = NavigationManager.NavigateURL(portalInfo.RegisterTabId);
                        }
                        content = content.Replace("[Portal:PASSWORDREMINDERURL]", passwordreminderurl);
                    }
                }
                catch (Exception e)
                {
                    content = content.Replace("[Portal:PASSWORDREMINDERURL]", string.Empty);
                    throw;
                }
            }

            try
            {
                // The reset token is written in its Guid string form. Any failure blanks the
                // token.
                content = content.Replace("[Membership:PasswordResetToken]", user.PasswordResetToken.ToString());
            }
            catch (Exception e)
            {
                content = content.Replace("[Membership:PasswordResetToken]", string.Empty);
            }
            return content;
        }

        /// <summary>
        /// A fixed set of user and profile field names. A new list is built on every call, so
        /// callers can change their copy.
        /// </summary>
        public static List<String> UserDataFields()
        {
            return new List<String>
            {
                "AffiliateId",
                "Biography",
                "Cell",
                "Country",
                "CreatedOnDate",
                "DisplayName",
                "Email",
                "Facebook",
                "Fax",
                "FirstName",
                "IM",
                "IsAuthorized",
                "IsDeleted",
                "LastModifiedOnDate",
                "LastName",
                "LinkedIn",
                "LowerEmail",
                "MiddleName",
                "Photo",
                "PostalCode",
                "PreferredLocale",
                "PreferredTimeZone",
                "Region",
                "Skype",
                "Street",
                "Telephone",
                "Twitter",
                "Unit",
                "Username",
                "Website"
            };
        }

        #endregion

        #region (Get Custom Tables Created on DataBase)

        /// <summary>
        ///     <para>
        ///         Search in data base for custom tables created by the user. Will search for tables created
        ///         from the begging of
        ///         "ZalneLix_UMS_Pro_ExternalTableXXXXXXXXX"
        ///     </para>
        /// </summary>
        /// <returns></returns>
        public static List<CustomTable> GetCustomTables()
        {
            var customTables = new List<CustomTable>();
            using (var ctx = DataContext.Instance())
            {
                // The {databaseOwner} and {objectQualifier} placeholders are filled in by
                // DataContext before the stored procedure runs. Each result row is mapped onto a
                // CustomTable.
                customTables = ctx.ExecuteQuery<CustomTable>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ExternalTablesGetAll").ToList();
            }
            return customTables;
        }

        #endregion

        #region Check invalidChars
        public static string CheckInvalidCharacters(string input)
        {
            // Combines the file-name and path invalid character sets. Regex.Escape makes each
            // character a literal inside the character class.
            var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            Regex r = new Regex(String.Format("[{0}]", Regex.Escape(invalidChars)));
            // Each invalid character is replaced with an underscore. On Windows, "a/b:c.txt"
            // becomes "a_b_c.txt".
            input = r.Replace(input, "_");
            return input;
        }
        #endregion
        /// <summary>
        /// Zip the buffers into a file
        /// </summary>
        /// <param name="buffers"></param>
        /// <param name="filesToZip"></param>
        /// <param name="fileZIP"></param>
        /// <returns></returns>
        public static long ZipFile(Object[] buffers, string[] filesToZip, string fileZIP)
        {
            // fileZIP must include a directory part. Path.GetDirectoryName returns an empty string
            // for a bare file name, and creating that directory throws.
            string dirName = Path.GetDirectoryName(fileZIP);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            //SharpZip
            ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(fileZIP));
            // Compression level 6 on SharpZipLib's 0–9 scale.
            zipOutputStream.SetLevel(6);

            // buffers and filesToZip are parallel arrays. Entry i is named filesToZip[i] and holds
            // buffers[i], which must be a byte[]. Any other type throws InvalidCastException.
            for (int i = 0; i < buffers.Length; i++)
            {
                byte[] buffer = (byte[])buffers[i];
                zipOutputStream.PutNextEntry(addFileToZip(buffer, filesToZip[i]));
                zipOutputStream.Write(buffer, 0, buffer.Length);
            }

            // Finish writes the central directory. Reading Length after it gives the total archive
            // size in bytes, which is the return value.
            zipOutputStream.Finish();
            long zipSize = zipOutputStream.Length;
            zipOutputStream.Close();

            return zipSize;
        }
        /// <summary>
        /// Code for add file to zip
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="fileNameToZip"></param>
        /// <returns></returns>
        private static ZipEntry addFileToZip(byte[] buffer, string fileNameToZip)
        {
            // Builds the header for one entry, stamped with the current time. Size and CRC-32 are
            // computed from the whole buffer before any data is written, so the header already
            // carries them.
            ZipEntry zipEntry = new ZipEntry(fileNameToZip);
            zipEntry.DateTime = DateTime.Now;
            zipEntry.Size = buffer.Length;

            Crc32 crc32 = new Crc32();
            crc32.Reset();
            crc32.Update(buffer);
            zipEntry.Crc = crc32.Value;

            return zipEntry;
        }

        public static string GetErrorFullInfo(Exception ex)
        {
            // Joins source, message, target method and stack trace with <br> separators so the
            // text can be shown as HTML.
            return "SOURCE: " + ex.Source+"<br>MESSAGE: " + ex.Message+"<br>TARGETSITE: " + ex.TargetSite+"<br>STACKTRACE: " + ex.StackTrace;
        }

        /// <summary>
        /// Return Import Backups Folder Path
        /// </summary>
        /// <returns></returns>
        public static string ReturnImportBackupsFolderPath()
        {

            // The month is zero-padded to two digits, so in March the folder is
            // ...\ImportBackups\<year>\03\.
            var currentYear = DateTime.Now.Year.ToString();
            var currentMonth = DateTime.Now.Month.ToString();
            if (DateTime.Now.Month < 10)
            {
                currentMonth = "0" + currentMonth;
            }

            // The folder is created on demand. The returned path ends with a backslash, so callers
            // can append a file name directly.
            var downloadPath = HttpRuntime.AppDomainAppPath + @"\DesktopModules\ZalneLix.UMS_Pro\ImportBackups\" + currentYear + "\\" + currentMonth + "\\";
            if (!Directory.Exists(downloadPath))
            {
                Directory.CreateDirectory(downloadPath);
            }
            return downloadPath;
        }
        /// <summary>
        /// Return Logs Folder Path
        /// </summary>
        /// <returns></returns>
        public static string ReturnLogsFolderPath()
        {

            // Same year and month layout as the import backups, under a Logs folder.
            var currentYear = DateTime.Now.Year.ToString();
            var currentMonth = DateTime.Now.Month.ToString();
            if (DateTime.Now.Month < 10)
            {
                currentMonth = "0" + currentMonth;
            }

            var downloadPath = HttpRuntime.AppDomainAppPath + @"\DesktopModules\ZalneLix.UMS_Pro\Logs\" + currentYear + "\\" + currentMonth + "\\";
            if (!Directory.Exists(downloadPath))
            {
                Directory.CreateDirectory(downloadPath);
            }
            return downloadPath;
        }
        /// <summary>
        /// Extract zip in file path and return array of stream names
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string[] UnZipFile(string filePath)
        {
            // A missing file raises ApplicationException before anything is opened. Entries are
            // extracted into the archive's own directory, and the file stream is closed even if
            // extraction throws.
            if (!File.Exists(filePath))
            {
                throw new ApplicationException("File zip not found in path: " + filePath);
            }
            string[] filesNamesFound;
            FileStream fileStreamIn = File.OpenRead(filePath);
            try
            {
                filesNamesFound = UnZipFile(fileStreamIn, Path.GetDirectoryName(Path.GetFullPath(filePath)) + Path.DirectorySeparatorChar);
            }
            finally
            {
                fileStreamIn.Close();
            }

            return filesNamesFound;
        }
        /// <summary>
        /// Extract zip in file path and return array of stream names
        /// http://msdn.microsoft.com/en-us/library/system.io.filestream.aspx
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="dirForFiles"></param>
        /// <returns></returns>
        public static string[] UnZipFile(Stream stream, string dirForFiles)
        {
            // Directory structure inside the archive is dropped. Every entry is written straight
            // into dirForFiles, so two entries with the same file name in different folders end
            // with the second overwriting the first.
            ZipInputStream zipInputStream = new ZipInputStream(stream);
            ZipEntry zipEntry;
            ArrayList fileNamesExtracted = new ArrayList();

            //Loop all files in zip
            while ((zipEntry = zipInputStream.GetNextEntry()) != null)
            {
                //Get only name without path to extract to current dir
                string fileName = Path.GetFileName(zipEntry.Name);
                // Names are recorded before the empty-name check. Directory entries therefore add
                // "" to the returned array without writing a file.
                fileNamesExtracted.Add(fileName);

                if (fileName != string.Empty)
                {
                    //Extract
                    FileStream streamWriter = File.Create(dirForFiles + fileName);

                    //Write bytes
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        // Copies in 2048-byte chunks. Read returns 0 at the end of the current
                        // entry, which ends the copy for that entry.
                        int size = zipInputStream.Read(data, 0, data.Length);
                        if (size <= 0)
                        {
                            break;
                        }
                        streamWriter.Write(data, 0, size);
                    }
                    streamWriter.Close();
                }
            }
            zipInputStream.Close();

            //Return
            string[] filesNames = new string[fileNamesExtracted.Count];
            fileNamesExtracted.CopyTo(filesNames);
            return filesNames;
        }
        /// <summary>
        /// Checks if user has been edited
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static DateTime GetLastModifiedDate(int userid)
        {
            using (var ctx = DataContext.Instance())
            {
                // Reads a single DateTime from the module's stored procedure, using the user id as
                // its only parameter.
                return ctx.ExecuteScalar<DateTime>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_GetLastModifiedDate", userid);
            }
        }

        public static object GetPropValue(object src, string propName)
        {
            // Looks up a public instance property by name, ignoring case, so "email" matches
            // Email. If no such property exists, GetProperty returns null and the GetValue call
            // throws NullReferenceException.
            var returnObject = src.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance).GetValue(src, null);
            if (returnObject == null)
            {
                // A null property value becomes an empty string, so callers can format the result
                // without null checks.
                return "";
            }
            else
            {
                return returnObject;
            }
        }
        #region File path
        public static string ReturnFileNameWithTimestamp(string filenameIn)
        {
            string FileNameWithoutExt = Path.GetFileNameWithoutExtension(filenameIn);
            // The extension is found by removing the base name from the input, so this expects a
            // bare file name. "report.csv" gives ".csv".
            string ext = filenameIn.Replace(FileNameWithoutExt, "");
            // The format string keeps the space after the colon. "report.csv" becomes "report_",
            // then a space and the eight-digit date, then ".csv".
            return FileNameWithoutExt + "_" + string.Format("{0: yyyyMMdd}", DateTime.Now) + ext;
        }

        public static string ReturnFolderPath(string subfolderName)
        {

            var currentYear = DateTime.Now.Year.ToString();
            var currentMonth = DateTime.Now.Month.ToString();
            if (DateTime.Now.Month < 10)
            {
                currentMonth = "0" + currentMonth;
            }

            // Download paths are grouped by subfolder, then year, then zero-padded month. For
            // example, ...\Download\exports\<year>\07\.
            var downloadPath = HttpRuntime.AppDomainAppPath + @"\DesktopModules\ZalneLix.UMS_Pro\Download\" + subfolderName + "\\" + currentYear + "\\" + currentMonth + "\\";
            if (!Directory.Exists(downloadPath))
            {
                Directory.CreateDirectory(downloadPath);
            }
            return downloadPath;
        }
        #endregion

        #region Get Query Schema
        /// <summary>
        /// Runs the query on the given connection string and returns the column names of its first
        /// result set. ConvertDataReaderToDataTable also loads every row, so the whole result is
        /// read just to get the columns.
        /// </summary>
        public static List<string> SQLTableSchema(string sqlConnection, string sqlQuery)
        {
            List<string> columnsFound = new List<string>();

            using (SqlConnection sqlConn = new SqlConnection())
            {
                sqlConn.ConnectionString = sqlConnection;
                sqlConn.Open();
                using (SqlCommand cmd = new SqlCommand(sqlQuery, sqlConn))
                {
                    DataTable schemaTable = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(cmd.ExecuteReader());

                    var columns = schemaTable.Columns;
                    foreach (var column in columns)
                    {
                        // For an ordinary column, DataColumn.ToString returns ColumnName.
                        columnsFound.Add(column.ToString());
                    }
                }
            }
            return columnsFound;
        }

        /// <summary>
        /// Lists every attribute name found in the entries that match the LDAP filter, excluding
        /// objectclass and adspath. The list is distinct and sorted.
        /// </summary>
        public static List<string> LDAPTableSchema(string ldapPath, string userName, string password, string filter)
        {
            List<string> columnsFound = new List<string>();
            if (ldapPath.ToLower().Contains("ldap://")) { ldapPath = ldapPath.ToLower().Replace("ldap://", ""); }

            DirectoryEntry entry = null;

            // Credentials are used with a server bind only when both user name and password are
            // given. Otherwise the directory entry binds with the process's own identity.
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
            {
                entry = new DirectoryEntry("LDAP://" + ldapPath, userName, password, AuthenticationTypes.ServerBind);
            }
            else
            {
                entry = new DirectoryEntry("LDAP://" + ldapPath);
            }

            var searcher = new DirectorySearcher(entry);
            searcher.Filter = filter;
            // Collects attribute names across all results, so entries with different attributes
            // add together. One entry with {cn, mail, objectClass} and another with {cn, sn} give
            // [cn, mail, sn].
            foreach (SearchResult sr in searcher.FindAll())
            {
                foreach (var val in sr.Properties.PropertyNames)
                {
                    if (val.ToString().ToLower() != "objectclass" && val.ToString().ToLower() != "adspath")
                    {
                        columnsFound.Add(val.ToString());
                    }
                }
            }
            columnsFound = columnsFound.Distinct().OrderBy(q => q).ToList();
            return columnsFound;
        }
        #endregion


        #region FillUser

        ///<summary>
        /// Fills a UserInfo object from a Data Reader.
        /// <param name="dr">The Data Reader to use.</param>
        /// </summary>
        /// <returns></returns>
        public static ArrayList FillUserCollection(int portalId, IDataReader dr)
        {
            //Initialize the Category index
            var arr = new ArrayList();
            try
            {
                //Loop through the Recordset
                while (dr.Read())
                {
                    //fill the business object
                    var user = FillUserInfo(portalId, dr, false);
                    //add to the collection
                    arr.Add(user);
                }
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
            }
            finally
            {
                CBO.CloseDataReader(dr, true);
            }
            return arr;
        }

        #region FillUserInfo
        ///<summary>
        /// Fills a UserInfo object from a Data Reader.
        /// <param name="dr">The Data Reader to use.</param>
        /// <param name="closeDataReader">A flag that determines whether to close the datareader.</param>
        /// </summary>
        /// <returns></returns>
        private static UserInfo FillUserInfo(int portalId, IDataReader dr, bool closeDataReader)
        {
            UserInfo user = null;
            try
            {
                bool canContinue = true;
                if (closeDataReader)
                {
                    canContinue = false;
                    if ((dr.Read() && String.Equals(dr.GetName(0), "UserID", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        canContinue = true;
                    }
                }

                //Always advance the record pointer before attempting to fill
                //a business object, otherwise you'll get an exception.
                if (canContinue)
                {
                    user = new UserInfo();
                    user.PortalID = Null.SetNullInteger(dr["PortalID"]);
                    user.IsSuperUser = Null.SetNullBoolean(dr["IsSuperUser"]);
                    user.UserID = Null.SetNullInteger(dr["UserID"]);
                    user.FirstName = Null.SetNullString(dr["FirstName"]);
                    user.LastName = Null.SetNullString(dr["LastName"]);
                    user.DisplayName = Null.SetNullString(dr["DisplayName"]);
                    //If the Datareader contains an IsDeleted column the add this property
                    if (dr.GetSchemaTable().Select("ColumnName = 'IsDeleted'").Length != 0)
                    {
                        user.IsDeleted = Null.SetNullBoolean(dr["IsDeleted"]);
                    }
                    // Null.SetNull falls back to the object's current AffiliateID when the column
                    // holds DBNull.
                    user.AffiliateID = Null.SetNullInteger(Null.SetNull(dr["AffiliateID"], user.AffiliateID));

                    user.Username = Null.SetNullString(dr["Username"]);

                    //Populate the Membership Properties
                    UserController.GetUserMembership(user);

                    user.Email = Null.SetNullString(dr["Email"]);
                    user.Membership.UpdatePassword = Null.SetNullBoolean(dr["UpdatePassword"]);
                    // Superusers skip the Authorised column, so their Membership.Approved keeps
                    // the value set by GetUserMembership.
                    if (!user.IsSuperUser)
                    {
                        //Check whether the DataReader contains the Approved
                        user.Membership.Approved = Null.SetNullBoolean(dr["Authorised"]);
                    }

                    // A row without a portal id gets the portal id passed by the caller, so every
                    // returned user belongs to a portal.
                    if (user.PortalID == Null.NullInteger)
                    {
                        //this is a memberrole only user or a super user with userid/portalid less that 0
                        user.PortalID = portalId;
                    }
                }
            }
            finally
            {
                // Closes the reader only when this method opened the row itself (closeDataReader
                // true). In collection mode the reader stays open for the next row.
                CBO.CloseDataReader(dr, closeDataReader);
            }
            //Return the User
            return user;
        }
        #endregion

        /// <summary>
        /// Check if Audit is enable
        /// </summary>
        /// <returns></returns>
        public static bool IsAuditEnable(string providerName)
        {
            //Find path web.config from application root
            var webConfigPath = Utils.ApplicationMapPath + "\\web.config";

            var xDoc = new XmlDocument();

            //Open with read access
            var fileStream = new FileStream(webConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            bool isEnable = false;
            try
            {
                // Load using a stream to not blocked the file entire time
                xDoc.Load(fileStream);
                if (providerName == "UMSProProfileProvider")
                {
                    if (xDoc.SelectSingleNode("//configuration/dotnetnuke/profiles/providers/add[@name='UMSProProfileProvider']") != null)
                    {
                        isEnable = true;
                    }
                }
                else if (providerName == "UMSProRoleProvider")
                {
                    if (xDoc.SelectSingleNode("//configuration/dotnetnuke/roles/providers/add[@name='UMSProRoleProvider']") != null)
                    {
                        isEnable = true;
                    }
                }
                else if (providerName == "UMSProMembershipProvider")
                {
                    if (xDoc.SelectSingleNode("//configuration/dotnetnuke/members/providers/add[@name='UMSProMembershipProvider']") != null)
                    {
                        isEnable = true;
                    }
                }


            }
            finally
            {
                // Closes the stream even when loading or the XPath lookup throws, so web.config is
                // not kept open.
                fileStream.Close();
                fileStream.Dispose();
            }

            return isEnable;
        }

        /// <summary>
        /// Flips the named provider's registration in web.config and returns the new state. Before
        /// the change, web.config is copied to web.config.resx in the module's Config folder,
        /// replacing any earlier copy. If the provider is currently enabled, SaveConfig receives
        /// false and the method returns false.
        /// </summary>
        public static bool EnableDisableAudit(string providerName)
        {
            //Find path web.config from application root
            var webConfigPath = Utils.ApplicationMapPath + "\\web.config";

            string src = HttpRuntime.AppDomainAppPath + @"\DesktopModules\ZalneLix.UMS_Pro\Config\";
            if (!Directory.Exists(src))
            {

                Directory.CreateDirectory(src);
            }
            if (File.Exists(src + "\\web.config.resx"))
            {
                File.Delete(src + "\\web.config.resx");
            }
            File.Copy(webConfigPath, src + "\\web.config.resx", true);

            var provider = new WebConfigController();

            // The current state is read after the copy and before the save, so the value passed to
            // SaveConfig is always the opposite of what web.config held just before.
            var isEnabled = IsAuditEnable(providerName);

            provider.SaveConfig(!isEnabled, providerName);

            return !isEnabled;
        }



        #region Group Roles
        public static int PortalGroup(int portalId)
        {
            using (var ctx = DataContext.Instance())
            {
                // Returns the integer from the module's stored procedure for this portal's group
                // membership.
                return ctx.ExecuteScalar<int>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_CheckPortalGroup", portalId);
            }
        }
        #endregion

        public static List<string> GetProfileListByPortalId(int portalId)
        {
            using (var ctx = DataContext.Instance())
            {
                // Returns the property names defined for the portal.
                // ConvertDataTableToHTMLExportTemplates uses this list to offer extra export
                // columns.
                return ctx.ExecuteQuery<String>(System.Data.CommandType.Text, "select PropertyName from {databaseOwner}{objectQualifier}ProfilePropertyDefinition where PortalID = @0", portalId).ToList();
            }
        }

        public static void SetGlobalRoleGroup(int roleId)
        {
            using (var ctx = DataContext.Instance())
            {
                // A null RoleGroupID takes the role out of every role group.
                ctx.Execute(System.Data.CommandType.Text, "update {databaseOwner}{objectQualifier}Roles set RoleGroupID = null where roleid = @0", roleId);
            }
        }

        ///<summary>
        /// Logs off a user from the portal, and clears all user's Cookies.
        /// <code>
        ///     UserController.LogOff(portalSettings, userInfo);
        /// </code>
        /// </summary>
        /// <param name="portalSettings">An object representing the current instance of the portal.
        /// </param>
        /// <param name="userInfo">An object representing the current instance of the user.</param>
        public static void Logoff(UserInfo userInfo, PortalSettings portalSettings)
        {
            // Clears the cached data for the given user in this portal before signing out, so a
            // later login reloads the user. SignOut acts on the current request's session.
            if (userInfo != null)
            {
                DataCache.ClearUserCache(portalSettings.PortalId, userInfo.Username);
            }
            var portalSecurity = new PortalSecurity();
            portalSecurity.SignOut();
        }

        /// <summary>
        /// Signs the current session in as newUser. Superuser targets are always refused.
        /// Administrator targets are refused unless isSuperUser is true. On refusal the method
        /// returns false with a message and the session is left as it was.
        /// </summary>
        public static bool SwitchToUser(PortalSettings psSettings, UserInfo newUser, bool isSuperUser, int prevUserId
            , out string errorMessage)
        {
            errorMessage = "";
            var roleController = new RoleController();
            var userInfo = newUser;

            //Don't let anyone switch to superuser accounts
            if (userInfo.IsSuperUser)
            {
                errorMessage = "Switching to Superuser is unavailable.";
                return false;
            }



            //Don't let admins switch to other admin accounts
            var isTargetAdmin = (roleController.GetUserRole(psSettings.PortalId, userInfo.UserID, psSettings.AdministratorRoleId)) != null;

            bool isPrevUserAdmin = false;
            if (isTargetAdmin && !isSuperUser)
            {
                errorMessage = "Switching to Administrator is unavailable.";
                return false;
            }
            else
            {
                // Reaching this branch always sets the flag, so every request that passes the
                // checks continues with the switch.
                isPrevUserAdmin = true;
            }

            if (isPrevUserAdmin)
            {
                // Logoff receives the target user, so the target's cache entry is cleared before
                // the current session is signed out.
                Logoff(userInfo, psSettings);
                //Set Language based on user's preferred locale or portal default
                if (userInfo.Profile != null && userInfo.Profile.PreferredLocale != null)
                {
                    Localization.SetLanguage(userInfo.Profile.PreferredLocale);
                }
                else
                {
                    Localization.SetLanguage(psSettings.DefaultLanguage);
                }

                // Logs in as the target with an empty IP address. The final true asks for a
                // persistent login cookie.
                DotNetNuke.Entities.Users.UserController.UserLogin(psSettings.PortalId, userInfo, psSettings.PortalName, "", true);
            }
            return true;
        }

        /// <summary>
        /// Turn query to string
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="txtInfo"></param>
        /// <param name="portalId"></param>
        /// <returns></returns>
        public static List<string> GetListOfUserData(string dataType, string txtInfo, int portalId)
        {
            // Suggestion lookup that returns up to 10 usernames, emails or user ids from the given
            // portal containing txtInfo anywhere. An unknown dataType gives an empty list.
            List<string> userFound = new List<string>();

            switch (dataType)
            {
                case "byUserName":
                    using (var ctx = DataContext.Instance())
                    {

                        string sqlQuery = @"select top 10 u.username from {databaseOwner}{objectQualifier}Users u 
                            inner join {databaseOwner}{objectQualifier}UserPortals up on u.UserId = up.UserId
                            where up.PortalId = @0 and u.Username like @1";


                        // txtInfo is passed as a parameter wrapped in % on both sides, so "ann"
                        // matches "joanna". Any % or _ typed by the user also acts as a wildcard.
                        userFound = ctx.ExecuteQuery<string>(CommandType.Text, sqlQuery, portalId, "%" + txtInfo + "%").ToList();
                    }

                    break;
                case "byEmail":
                    using (var ctx = DataContext.Instance())
                    {
                        string sqlQuery = @"select top 10 u.email from {databaseOwner}{objectQualifier}Users u 
                            inner join {databaseOwner}{objectQualifier}UserPortals up on u.UserId = up.UserId
                            where up.PortalId = @0 and u.email like @1";

                        userFound = ctx.ExecuteQuery<string>(CommandType.Text, sqlQuery, portalId, "%" + txtInfo + "%").ToList();
                    }
                    break;
                case "byUserId":
                    using (var ctx = DataContext.Instance())
                    {
                        string sqlQuery = @"select top 10 u.userid from {databaseOwner}{objectQualifier}Users u 
                            inner join {databaseOwner}{objectQualifier}UserPortals up on u.UserId = up.UserId
                            where up.PortalId = @0 and u.userid like @1";

                        // The integer user id is compared with LIKE, so "12" also matches ids such
                        // as 112 and 1205.
                        userFound = ctx.ExecuteQuery<string>(CommandType.Text, sqlQuery, portalId, "%" + txtInfo + "%").ToList();
                    }
                    break;
            }

            return userFound;
        }

        #endregion

        #region Check if table exist in database
        public static bool CheckIfTableExist(string tableName)
        {
            using (var ctx = DataContext.Instance())
            {
                // ExecuteSingleOrDefault returns false when the procedure returns no row.
                return ctx.ExecuteSingleOrDefault<bool>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_CheckIfTableExist", tableName);
            }
        }
        #endregion

        #region Dynamic Model
        /// <summary>                           
        /// //https://stackoverflow.com/questions/51274398/c-sharp-build-custom-json-response   
        /// </summary>
        /// <param name="expando"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        public static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            // ExpandoObject implements IDictionary<string, object>, so properties can be added by
            // name at runtime. Existing keys are overwritten instead of passed to Add, which would
            // throw on a duplicate.
            var expandoDict = expando as IDictionary<string, object>;
            if (expandoDict.ContainsKey(propertyName))
                expandoDict[propertyName] = propertyValue;
            else
                expandoDict.Add(propertyName, propertyValue);
        }
        #endregion

        #region GetPortalAlias
        /// <summary>
        /// Return PortalAlias
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string ReturnProperAlias(HttpRequest request)
        {
            // Works out the alias from the full request URL, then lets the alias mapped to the
            // tabid query value take its place when one exists.
            string baseSite = request.Url.AbsoluteUri;
            int tabId = -1;
            if (!Int32.TryParse(request.QueryString["tabid"], out tabId))
            {
                // Null.NullInteger is -1, which the check below relies on when tabid is missing or
                // not numeric.
                tabId = Null.NullInteger;
            }
            string domainAlias = ReturnAliasFromUrl(baseSite, request.Url.Scheme, true);
            if (tabId != -1)
            {
                // The mapped alias is lowercased. An empty result leaves the URL-derived alias in
                // place.
                var domainAliasByTab = ReturnPortalAliasByTabId(tabId).ToLower();
                if (!string.IsNullOrEmpty(domainAliasByTab))
                {

                    domainAlias = domainAliasByTab;
                }
            }
            return domainAlias;
        }

        /// <summary>
        /// Rebuilds the alias from URL segments split on '/', skipping empty segments and any
        /// segment containing "http", such as "https:". It extends the candidate one segment at a
        /// time until the portal alias controller recognises it, then tries at most one more
        /// segment. If nothing matches, every remaining segment is joined.
        /// </summary>
        public static string ReturnAliasFromUrl(string inputUrl, string pScheme, bool replaceScheme)
        {
            string domain = "";
            string[] tAlias = inputUrl.Split(Convert.ToChar("/"));
            PortalAliasInfo alias = null;
            if (tAlias.Length > 0)
            {
                foreach (var part in tAlias.Where(q => !q.Contains("http") & !string.IsNullOrEmpty(q)))
                {
                    if (domain == "")
                    {
                        domain = part;
                    }
                    else
                    {
                        domain = domain + "/" + part;
                    }
                    if (alias == null)
                    {
                        alias = PortalAliasController.GetPortalAlias(domain);
                    }
                    else
                    {
                        if (PortalAliasController.GetPortalAlias(domain) != null)
                        {
                            // The longer candidate is also an alias, such as a language-specific
                            // "site.com/en", so it is kept and the search stops.
                            break;
                        }
                        else
                        {
                            // The longer candidate is not an alias, so the last segment is removed
                            // and the known alias "site.com" is returned.
                            domain = domain.Replace("/" + part, "");
                            break;
                        }
                    }
                }
            }
            if (replaceScheme)
                domain = domain.Replace(pScheme + "://", "");
            return domain;
        }

        /// <summary>
        /// Looks up the domain alias for a tab in a dictionary keyed by tab id string, kept in the
        /// ASP.NET cache for 60 minutes from when it was built. A tab not found in the cached map
        /// triggers a full reload from the stored procedure, so newly added tabs are found. If the
        /// tab is still missing after loading, the result is "".
        /// </summary>
        public static string ReturnPortalAliasByTabId(int tabId)
        {
            var tabsAlias = new Dictionary<string, string>();
            string sTabId = tabId.ToString();
            if (HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"] != null)
            {
                tabsAlias = (Dictionary<string, string>)HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"];
                if (tabsAlias.ContainsKey(sTabId))
                {
                    return tabsAlias[sTabId];
                }
                else
                {
                    // The cached map is cleared and the cache entry removed, so the rebuilt map
                    // replaces it completely.
                    tabsAlias.Clear();
                    HttpContext.Current.Cache.Remove("ZALNELIX_UMS_TabsPortalAlias_Cache");
                    using (var context = DataContext.Instance())
                    {
                        foreach (var siteMapUrl in context.ExecuteQuery<DomainAliasModel>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_GetDomainAliasByTabs").ToList())

                        {
                            // When the procedure returns several aliases for the same tab, the
                            // first one is kept.
                            if (!tabsAlias.ContainsKey(siteMapUrl.TabID.ToString()))
                            {
                                tabsAlias.Add(siteMapUrl.TabID.ToString(), siteMapUrl.DomainAlias);
                            }
                        }
                    }
                    var absoluteExpiration = System.DateTime.Now.AddMinutes(60);
                    // Cache.Add leaves an existing entry in place. The null check means another
                    // request's map stays in the cache if it was stored first, while this request
                    // still answers from its own freshly loaded map.
                    if (HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"] == null)
                    {
                        HttpContext.Current.Cache.Add("ZALNELIX_UMS_TabsPortalAlias_Cache", tabsAlias, null, absoluteExpiration, System.TimeSpan.Zero, CacheItemPriority.High, null);
                    }
                    if (tabsAlias.ContainsKey(sTabId))
                    {
                        return tabsAlias[sTabId];
                    }
                }
            }
            else
            {
                // No cached map exists yet, so it is loaded the same way as above and stored with
                // the same 60-minute absolute expiration and high priority.
                using (var context = DataContext.Instance())
                {
                    foreach (var siteMapUrl in context.ExecuteQuery<DomainAliasModel>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_GetDomainAliasByTabs").ToList())

                    {
                        if (!tabsAlias.ContainsKey(siteMapUrl.TabID.ToString()))
                        {
                            tabsAlias.Add(siteMapUrl.TabID.ToString(), siteMapUrl.DomainAlias);
                        }
                    }
                }
                var absoluteExpiration = System.DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache["ZALNELIX_UMS_TabsPortalAlias_Cache"] == null)
                {
                    HttpContext.Current.Cache.Add("ZALNELIX_UMS_TabsPortalAlias_Cache", tabsAlias, null, absoluteExpiration, System.TimeSpan.Zero, CacheItemPriority.High, null);
                }
                if (tabsAlias.ContainsKey(sTabId))
                {
                    return tabsAlias[sTabId];
                }
            }
            return "";
        }


        #endregion
    }
}
