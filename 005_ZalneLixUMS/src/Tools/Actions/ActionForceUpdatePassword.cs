/*
 * Runs the force-password-update action over the rows a query-action produced. DoAction checks the
 * stored parameter version, then doAction_v1 flags each row's user so the password must be
 * changed, logging and skipping any row it cannot resolve.
 */
using System;
using System.Data;
using Prinorex.MooTools;
using DotNetNuke.Entities.Users;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.Actions
{
    /// <summary>
    /// Makes the portal user named by each row's UserId column update the password at the next login.
    /// </summary>
    public class ActionForceUpdatePassword : IQMAAction
    {
        public const string C_ACTIONFORCEUPDATEPASSWORD_VERSION = "1";

        private void doAction_v1(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            int userId;
            foreach (DataRow dr in dataToProcessInAction.Rows)
            {
                // The column check is repeated for every row, so a result without a UserId column
                // logs one event per row; non-numeric values are skipped the same way.
                if (!dataToProcessInAction.Columns.Contains("UserId") || !int.TryParse(dr["UserId"].ToString(), out userId))
                {
                    Utils.LogEvent(ToString(), "UserId field not found.");
                    continue;
                }
                // The user is looked up only in the query-action's portal, so an id from another
                // portal is logged as not found.
                UserInfo userInfo = new UserController().GetUser(aqInfo.PortalId, userId);
                if (userInfo == null)
                {
                    Utils.LogEvent(ToString(), "User not found (UserID=" + userId + ")");
                    continue;
                }
                userInfo.Membership.UpdatePassword = true;
                // Saving is required here; setting the flag alone changes only the in-memory
                // object.
                UserController.UpdateUser(aqInfo.PortalId, userInfo);
            }
        }

        /// <summary>
        /// Returns an empty string on success, otherwise an error text. Only parameters stored with version "1" are run.
        /// </summary>
        public string DoAction(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            // Rows updated before an exception stay updated, because the error only becomes the
            // returned message.
            try
            {
                MooXmlStringList actionParams = new MooXmlStringList();
                actionParams.SetText(aqInfo.ActionParams);
                if (actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion") != C_ACTIONFORCEUPDATEPASSWORD_VERSION)
                {
                    return "QMAForceUpdatePasswordAction: Unknown action data version";
                }
                doAction_v1(dataToProcessInAction, aqInfo);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
    }
}
