/*
 * Does nothing with the rows it receives; DoAction only reads the stored action parameters and
 * checks their version. It returns an empty string for version "1" and a refusal text for any
 * other version. If the parameters can't be read, it returns the exception message with its
 * progress markers.
 */
using System;
using System.Web;

using System.Data;

using ZalneLix.QueryManager.QMActions.Business;
using Prinorex.MooTools;

namespace ZalneLix.QueryManager.QMActions
{
    /// <summary>
    /// Empty action for some testing
    /// </summary>
    public class QMANoAction : IQMAAction
    {
        /// <summary>
        /// Returns at once without reading the rows or the parameters.
        /// </summary>
        private void DoAction_v1(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)    
        {
            return ;
        }

        public string DoAction(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)
        {
            string debugLOG = "QMANoAction\r\n";
            try
            {
                MooXmlStringList actionParams = new MooXmlStringList();
                debugLOG += "Before actionParams.SetText";
                actionParams.SetText(aqInfo.ActionParams);
                debugLOG += "After actionParams.SetText";
                debugLOG += "Before actionParams.GetParamValue";
                string actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");
                debugLOG += "After actionParams.GetParamValue";

                if (actionVersion == "1")
                {
                    debugLOG += "Before DoAction_v1";
                    DoAction_v1(dataToProcessInAction, aqInfo);
                    debugLOG += "After DoAction_v1";
                }
                else
                    return "QMANoAction: Unknown action data version";
            }
            catch (Exception ex)
            {
                return ex.Message + ". debugLOG: " + debugLOG;
            }

            return "";
        }
    }
}
