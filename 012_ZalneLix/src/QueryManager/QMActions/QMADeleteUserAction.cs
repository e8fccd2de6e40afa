/*
 * Deletes the portal users listed in a query result. DoAction checks the action version in the
 * stored parameters; for version "1", DoAction_v1 walks the rows and hands each UserId to
 * DeleteUser. A problem with a single row or user is written to the event log and skipped, so the
 * other rows are still processed. DoAction returns an empty string on success and an error text
 * otherwise.
 */
using System;
using System.Web;

using System.Data;

using ZalneLix.QueryManager.QMActions.Business;
using Prinorex.MooTools;


namespace ZalneLix.QueryManager.QMActions
{
    public class QMADeleteUserAction : IQMAAction
    {
        private void DoAction_v1(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)
        {
            MooXmlStringList xmlList = new MooXmlStringList();
            xmlList.SetText(aqInfo.ActionParams);

            int UserId;
            foreach (DataRow dataRow in dataToProcessInAction.Rows)
            {
                try
                {
                    // A missing UserId column, a database null or non-numeric text all throw here,
                    // and the row is skipped.
                    UserId = Int32.Parse(dataRow["UserId"].ToString());
                }
                catch
                {
                    Tools.Utils.LogEvent(this.ToString(), "UserId field not found.");
                    continue;
                }

                DeleteUser(aqInfo.PortalId, UserId, xmlList);
            }

        }
			
		void DeleteUser(int portalId, int userId, MooXmlStringList xmlList)
		{
			try
			{
                // A flag counts as set only when its value is exactly "True", as written by
                // bool.ToString; any other text, including "true", means false.
                bool Notify = (xmlList.GetParamValue("Notify") == true.ToString());
                bool DeleteAdmin = (xmlList.GetParamValue("DeleteAdmin") == true.ToString());

                DotNetNuke.Entities.Users.UserInfo UserInfo = DotNetNuke.Entities.Users.UserController.GetUserById(portalId, userId);
                if (UserInfo != null)
                {
                    // Notify and DeleteAdmin go straight to the DotNetNuke user deletion; a false
                    // result is logged, not thrown.
                    bool Result = DotNetNuke.Entities.Users.UserController.DeleteUser(ref UserInfo, Notify, DeleteAdmin);
                    if (Result == false)
                    {
                        Tools.Utils.LogEvent(this.ToString(), "User not deleted (UserID=" + userId.ToString() + ")");
                    }
                }
                else
                    Tools.Utils.LogEvent(this.ToString(), "User not found (UserID=" + userId.ToString() + ")");
            }
			catch(Exception ex)
			{
                Tools.Utils.LogEvent(this.ToString(), "Error deleting user (UserID=" + userId.ToString() + "): " + ex.Message);
			}
		}

        public string DoAction(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)
        {
            // Progress markers are appended as each step runs and returned with an exception
            // message, which shows which step failed.
            string debugLOG = "QMADeleteUserAction\r\n";
            try
            {
                MooXmlStringList actionParams = new MooXmlStringList();
                debugLOG += "Before actionParams.SetText";
                actionParams.SetText(aqInfo.ActionParams);
                debugLOG += "After actionParams.SetText";
                debugLOG += "Before actionParams.GetParamValue";
                string actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");
                debugLOG += "After actionParams.GetParamValue";

                // Any version other than "1", including a missing one, is refused without touching
                // the rows.
                if (actionVersion == "1")
                {
                    debugLOG += "Before DoAction_v1";
                    DoAction_v1(dataToProcessInAction, aqInfo);
                    debugLOG += "After DoAction_v1";
                }
                else
                    return "QMADeleteUserAction: Unknown action data version";
            }
            catch(Exception ex)
            {
                return ex.Message + ". debugLOG: " + debugLOG;
            }
            return "";
        }
    }
}
