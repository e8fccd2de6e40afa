/*
 * Adds users to roles or removes them, for each row of a query result. DoAction accepts version
 * "1" or an empty version and runs doAction_v1, which reads each row's UserId and passes it to
 * changeRoles. changeRoles treats every parameter except the symbol and version entries as a role
 * name: "True" adds the user and "False" removes them. A bad row or value throws, which DoAction
 * turns into a returned message; changes already made stay.
 */
using System;
using System.Data;
using Prinorex.MooTools;
using System.Xml;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.Actions
{
    public class ActionRoles : IQMAAction
    {
        public const string C_ACTION_ROLES_SYMBOL = "ROLES";
        public  const string C_ACTIONROLES_VERSION = "1";

        private void doAction_v1(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            MooXmlStringList actionParams = new MooXmlStringList();
            actionParams.SetText(aqInfo.ActionParams);

            // Iterate over the records in the source table
            foreach (DataRow dr in dataToProcessInAction.Rows)
            {
                int UserId = 0;
                // Get the user id for each user
                try
                {
                    // Unlike the delete action, a missing or non-integer UserId stops the whole
                    // run instead of skipping the row.
                    UserId = int.Parse(dr["UserId"].ToString());
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(ToString() + ": UserId field not found.", ex);
                }
                changeRoles(aqInfo.PortalId, UserId, actionParams);
            }
        }

        public string DoAction(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            try
            {
            MooXmlStringList actionParams = new MooXmlStringList();
            actionParams.SetText(aqInfo.ActionParams);

            String actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");

            switch (actionVersion)
            {
                case C_ACTIONROLES_VERSION:
                // An empty version is handled like version 1.
                case "":
                    doAction_v1(dataToProcessInAction, aqInfo);
                    break;
                default:
                    return "QMARolesAction: Unknown action data version";
            }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return "";
        }

        #region Class utilities

        static private void changeRoles(int portalId, int userId, MooXmlStringList xmlList)
        {
            string actionTypeFieldName = xmlList.GetParamValue("ZalneLix.QMActions.ActionSymbol");
            // The symbol entry must be "ROLES" or empty; this check runs again for every user.
            if (actionTypeFieldName != C_ACTION_ROLES_SYMBOL && actionTypeFieldName != "")
            {
                throw new Exception("QMARoles: Invalid Data In DataBase");
            }

            foreach (XmlNode xn in xmlList)
            {
                // Each remaining parameter name is used directly as the role name.
                string roleName = xmlList.GetParamName(xn);
                if (roleName == "ZalneLix.QMActions.ActionSymbol")
                    continue;

                if (roleName == "ZalneLix.QMActions.ActionVersion")
                    continue;

                // Values must match "True" or "False" exactly. For example, a "Subscribers" entry
                // valued "False" removes the user from that role, while "yes" throws.
                if (xmlList.GetParamValue(xn) == true.ToString())
                {
                    Utils.AddUserToRole(portalId, userId, roleName);
                }
                else
                    if (xmlList.GetParamValue(xn) == false.ToString())
                    {
                        Utils.RemoveUserFromRole(portalId, userId, roleName);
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
