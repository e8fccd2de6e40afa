/*
 * Deletes the portal users listed in a query result, one row at a time, as a query action.
 * DoAction checks the action version in the XML parameters and runs the version 1 handler. That
 * handler reads each row's UserId and calls deleteUser with the Notify and DeleteAdmin flags.
 * Per-user failures are logged rather than thrown, so one bad row does not stop the rest.
 */
using System;
using System.Data;
using Prinorex.MooTools;
using DotNetNuke.Entities.Users;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.Actions
{
    public class ActionDeleteUser : IQMAAction
    {
        /// <summary>
        /// DoAction accepts only this version value.
        /// </summary>
        public  const string C_ACTIONDELETEUSER_VERSION = "1";
        public  const string C_ACTIONDELETEUSER_NOTIFY = "Notify";
        public  const string C_ACTIONDELETEUSER_DELETEADMIN = "DeleteAdmin";
        public  const string	C_ACTION_DELETE_USER_SYMBOL = "DELETEUSER";

        private void doAction_v1(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            MooXmlStringList actionParams = new MooXmlStringList();
            actionParams.SetText(aqInfo.ActionParams);

            int UserId;

            // Iterate over the records in the source table
            foreach (DataRow dr in dataToProcessInAction.Rows)
            {
                // Get the user id for each user
                try
                {
                    // A missing column, a DBNull value (which becomes "") or non-integer text
                    // lands in the catch, and the row is skipped after logging.
                    UserId = int.Parse(dr["UserId"].ToString());
                }
                catch
                {
                    Utils.LogEvent(ToString(), "UserId field not found.");
                    continue;
                }

                //perform the delete
                deleteUser(aqInfo.PortalId, UserId, actionParams);
            }
        }

        private void deleteUser(int portalId, int userId, MooXmlStringList xmlList)
        {
            try
            {
                // The comparison is with "True" exactly, so "true" or "1" leaves the flag off.
                bool notify = xmlList.GetParamValue(ActionDeleteUser.C_ACTIONDELETEUSER_NOTIFY) == true.ToString();
                bool deleteAdmin = xmlList.GetParamValue(ActionDeleteUser.C_ACTIONDELETEUSER_DELETEADMIN) == true.ToString();

                // Get the user information class from the User ID
                var uc = new UserController();
                var userInfo = uc.GetUser(portalId, userId);
                if (userInfo != null)
                {
                    // A false result without an exception is only logged.
                    bool success = UserController.DeleteUser(ref userInfo, notify, deleteAdmin);
                    if (!success)
                    {
                        Utils.LogEvent(ToString(), "User not deleted (UserID=" + userId + ")");
                    }
                }
                else
                {
                    Utils.LogEvent(ToString(), "User not found (UserID=" + userId + ")");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller's loop continues with
                // the next user.
                Utils.LogEvent(ToString(), "Error deleting user (UserID=" + userId + "): " + ex.Message);
            }
        }

        public string DoAction(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            try
            {
            MooXmlStringList actionParams = new MooXmlStringList();
            actionParams.SetText(aqInfo.ActionParams);

            // The version entry is stored inside the same parameter XML as the action's own
            // settings.
            String actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");

            switch (actionVersion)
            {
                case C_ACTIONDELETEUSER_VERSION:
                    doAction_v1(dataToProcessInAction, aqInfo);
                    break;
                default:
                    // Returned to the caller as an error text; no rows are touched.
                    return "QMADeleteUserAction: Unknown action data version";
            }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // An empty string signals success; any exception message is returned instead of
            // thrown.
            return "";
        }
    }
}
