/*
 * Adds users to roles, or removes them, for each row of a query result. Every parameter other than
 * the action symbol and the version names a role, and its value of "True" or "False" decides
 * whether the user in the row's UserId column is added or removed. DoAction accepts an empty
 * version as well as "1", and DoAction_v1 walks the rows, calling ChangeRoles for each user. A bad
 * row or value stops the whole run. The error text returned by DoAction then carries the progress
 * markers of both methods.
 */
using System;
using System.Web;
using System.Xml;

using System.Data;

using ZalneLix.QueryManager.QMActions.Business;
using Prinorex.MooTools;


namespace ZalneLix.QueryManager.QMActions
{
    public class QMARolesAction : IQMAAction
    {
        #region Private Methods
        private void DoAction_v1(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)    
        {
            string debugLOG = "QMARolesAction-DoAction_v1\r\n";
            try
            {
                MooXmlStringList actionParams = new MooXmlStringList();
                debugLOG += "Before actionParams.SetText";
                actionParams.SetText(aqInfo.ActionParams);
                debugLOG += "After actionParams.SetText";
                foreach (DataRow dataRow in dataToProcessInAction.Rows)
                {
                    int userId;
                    try
                    {
                        // The marker records each row's raw UserId, so an error text shows which
                        // user was being handled.
                        debugLOG += "Before Int32.Parse - userid: " + dataRow["UserId"].ToString();
                        userId = Int32.Parse(dataRow["UserId"].ToString());
                        debugLOG += "After Int32.Parse";
                    }
                    catch (Exception ex)
                    {
                        // A bad or missing UserId ends the loop; changes already made for earlier
                        // rows remain.
                        throw new ApplicationException(this.ToString() + ": UserId field not found.", ex);
                    }
                    debugLOG += "Before ChangeRoles - userid: " + userId;
                    ChangeRoles(aqInfo.PortalId, userId, actionParams);
                    debugLOG += "After ChangeRoles";
                }
            }
            catch (Exception ex)
            {
                // The inner markers are folded into the message here, and DoAction appends its own
                // after them.
                throw new Exception(ex.Message + ". debugLOG: " + debugLOG);
            }
        }

        #endregion

        #region Public methods

        public string DoAction(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)
        {
            string debugLOG = "QMARolesAction\r\n";
            try
            {
                debugLOG += "Before actionParams.SetText";
                MooXmlStringList actionParams = new MooXmlStringList();
                actionParams.SetText(aqInfo.ActionParams);
                debugLOG += "After actionParams.SetText";
                string actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");
                debugLOG += "After actionParams.GetParamValue";

                // An empty version value is treated like "1".
                if (actionVersion == string.Empty || actionVersion == "1")
                {
                    debugLOG += "Before DoAction_v1";
                    DoAction_v1(dataToProcessInAction, aqInfo);
                    debugLOG += "After DoAction_v1";
                }
                else
                    return "QMARolesAction: Unknown action data version";
            }
            catch (Exception ex)
            {
                return ex.Message + ". debugLOG: " + debugLOG;
            }
            return "";
        }

        #endregion
        #region Private Methods

        private void ChangeRoles(int portalId, int userId, MooXmlStringList xmlList)
        {
            string actionSymbol = xmlList.GetParamValue("ZalneLix.QMActions.ActionSymbol");
            // An empty symbol passes as well as "ROLES"; any other symbol is refused before any
            // role changes, and this check runs again for every row.
            if (actionSymbol != "ROLES" && actionSymbol != string.Empty)
            {
                    throw new Exception("QMARoles: Invalid Data In DataBase");
            }

            // Example: parameters Editors=True and Guests=False add the user to Editors and remove
            // them from Guests, in the stored order.
            foreach (System.Xml.XmlNode node in xmlList)
            {
                string paramName = xmlList.GetParamName(node);
                if (paramName == "ZalneLix.QMActions.ActionSymbol" || paramName == "ZalneLix.QMActions.ActionVersion")
                {
                    continue;
                }

                 // Each value must be exactly "True" or "False" as written by bool.ToString;
                 // anything else throws, after the roles earlier in the list have already been
                 // changed.
                 if (xmlList.GetParamValue(node) == true.ToString())
                {
                    ZalneLix.QueryManager.Tools.Utils.AddUserToRole(portalId, userId, paramName);
                }
                else if (xmlList.GetParamValue(node) == false.ToString())
                {
                    ZalneLix.QueryManager.Tools.Utils.RemoveUserFromRole(portalId, userId, paramName);
                }
                else
                {
                    throw new Exception("QMARoles: Invalid Data In DataBase");
                }
            }
        }

        #endregion

    }

}
