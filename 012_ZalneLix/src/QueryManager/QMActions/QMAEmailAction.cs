/*
 * Sends one email per row of a query result, filling ${ColumnName} placeholders in the stored
 * addresses, subject and body with that row's values. DoAction checks that the stored action
 * parameters are version "1" and hands them to DoAction_v1. DoAction_v1 reads the host SMTP
 * settings once, then builds and sends each mail. The return value is empty on success, or else
 * the error text with the progress markers collected so far.
 */
using System;
using System.Web;
using System.Text;

using System.Data;

using DotNetNuke.Services.Mail;

using ZalneLix.QueryManager.QMActions.Business;
using Prinorex.MooTools;

namespace ZalneLix.QueryManager.QMActions
{
    public class QMAEmailAction : IQMAAction
    {
        private void DoAction_v1(DataTable dataToProcessInAction, MooXmlStringList actionParams)
        {
            // The SMTP settings come from the DotNetNuke host, not from the action parameters, and
            // are shared by every row.
            string SMTPServer = DotNetNuke.Entities.Host.Host.SMTPServer;
            string SMTPAuthentication = DotNetNuke.Entities.Host.Host.SMTPAuthentication;
            string SMTPUsername = DotNetNuke.Entities.Host.Host.SMTPUsername;
            string SMTPPassword = DotNetNuke.Entities.Host.Host.SMTPPassword;

            string ToAddress = actionParams.GetParamValue("ToAddress");
            string CcAddress = actionParams.GetParamValue("CcAddress");
            string BccAddress = actionParams.GetParamValue("BccAddress");
            string FromAddress = actionParams.GetParamValue("FromAddress");
            string Subject = actionParams.GetParamValue("Subject");
            string EmailBody = actionParams.GetParamValue("EmailBody");

            string newToAddress;
            string newCcAddress;
            string newBccAddress;
            string newFromAddress;
            string newSubject;
            string newEmailBody;

            foreach (DataRow dataRow in dataToProcessInAction.Rows)
            {
                // Each row starts again from the stored templates, so no value from an earlier row
                // is left in the next mail.
                newToAddress = ToAddress;
                newCcAddress = CcAddress;
                newBccAddress = BccAddress;
                newFromAddress  = FromAddress;
                newSubject  = Subject;
                newEmailBody = EmailBody;
                
                foreach (DataColumn dataColumn in dataToProcessInAction.Columns)
                {
                    // Example: a column named Email turns "${Email}" in any field into that row's
                    // Email value; a database null becomes an empty string.
                    string searchStr = "${" + dataColumn.ColumnName + "}";
                    string replaceStr = dataRow.ItemArray[dataColumn.Ordinal].ToString();

                    newToAddress = newToAddress.Replace(searchStr, replaceStr);
                    newCcAddress = newCcAddress.Replace(searchStr, replaceStr);
                    newBccAddress = newBccAddress.Replace(searchStr, replaceStr);
                    newFromAddress = newFromAddress.Replace(searchStr, replaceStr);
                    newSubject = newSubject.Replace(searchStr, replaceStr);
                    newEmailBody = newEmailBody.Replace(searchStr, replaceStr);
                }

                // Resolve extra parameters in email body
                foreach (DataColumn dataColumn in dataToProcessInAction.Columns)
                {
                    // A value inserted by the first pass may itself hold a placeholder. Take
                    // columns Name then Greeting, with a body of "${Greeting}" and a Greeting
                    // value of "Hi ${Name}": the first pass leaves "Hi ${Name}" because Name was
                    // already handled, and this pass puts in the name. Only the body gets this
                    // pass, and it resolves just one more level.
                    string searchStr = "${" + dataColumn.ColumnName + "}";
                    string replaceStr = dataRow.ItemArray[dataColumn.Ordinal].ToString();

                    newEmailBody = newEmailBody.Replace(searchStr, replaceStr);
                }

                // A failed send is dropped without any log, and the next row is still mailed.
                try
                {
                    DotNetNuke.Services.Mail.Mail.SendMail(newFromAddress, newToAddress, newCcAddress, newBccAddress,
                        DotNetNuke.Services.Mail.MailPriority.Normal, newSubject, DotNetNuke.Services.Mail.MailFormat.Text,
                        System.Text.Encoding.UTF8, newEmailBody, "", SMTPServer, SMTPAuthentication, SMTPUsername, SMTPPassword);
                }
                catch { }
            }
        }

        public string DoAction(System.Data.DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo)
        {
            string debugLOG = "QMAEmailAction\r\n";
            try
            {
                MooXmlStringList actionParams = new MooXmlStringList();
                debugLOG += "Before actionParams.SetText";
                actionParams.SetText(aqInfo.ActionParams);
                debugLOG += "After actionParams.SetText";
                debugLOG += "Before actionParams.GetParamValue";
                string actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");
                debugLOG += "After actionParams.GetParamValue";

                // Versions other than "1" are refused before any mail is built.
                if (actionVersion == "1")
                {
                    debugLOG += "Before DoAction_v1";
                    DoAction_v1(dataToProcessInAction, actionParams);
                    debugLOG += "After DoAction_v1";
                }
                else
                    return "QMAEmailAction: Unknown action data version";
            }
            catch (Exception ex)
            {
                return ex.Message + ". debugLOG: " + debugLOG;
            }
            return "";
        }
    }
}
