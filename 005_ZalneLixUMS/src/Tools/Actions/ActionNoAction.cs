/*
 * Handler for query actions that do nothing. It parses the parameters, accepts only version "1",
 * does no work and returns an empty string. Any other version returns an error text, and an
 * exception during parsing returns its message.
 */
using System;
using System.Data;
using Prinorex.MooTools;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.Actions
{
    public class ActionNoAction : IQMAAction
    {
        static private void doAction_v1()
        {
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
                case "1":
                    doAction_v1();
                    break;
                default:
                    return "QMANoAction: Unknown action data version";
            }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return "";
        }
    }
}
