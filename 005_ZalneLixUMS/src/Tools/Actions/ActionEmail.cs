/*
 * Sends one templated email per row of a query result as a query action. DoAction checks the
 * action version in the XML parameters and hands the parsed list to DoAction_v1. DoAction_v1 reads
 * the host SMTP settings once. For each row it copies the address, subject and body templates,
 * replaces every ${ColumnName} token with that row's value, and calls DotNetNuke's mail service. A
 * failed send is skipped for that row, while a failure before the loop ends the whole action with
 * its message.
 */
using System;
using System.Data;
using Prinorex.MooTools;
using System.Collections.Generic;
using DotNetNuke.Services.Mail;
using System.Text;
using DotNetNuke.Entities.Controllers;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.Actions
{
    public class ActionEmail : IQMAAction
    {
        public const string C_ACTIONEMAIL_VERSION = "1";
        public const string C_ACTION_EMAIL_SYMBOL = "EMAIL";
        /// <summary>
        /// Parameter names under which the address, subject and body templates are stored in the
        /// action's XML parameter list.
        /// </summary>
        public  const string   C_ACTIONEMAIL_TOADDRESS = "ToAddress";
        public  const string C_ACTIONEMAIL_CCADDRESS = "CcAddress";
        public  const string C_ACTIONEMAIL_BCCADDRESS = "BccAddress";
        public  const string C_ACTIONEMAIL_FROMADDRESS = "FromAddress";
		
        public  const string C_ACTIONEMAIL_SUBJECT = "Subject";
        public  const string C_ACTIONEMAIL_EMAILBODY = "EmailBody";

        private void DoAction_v1(DataTable dataToProcessInAction, MooXmlStringList actionParams)
        {
            // Dictionary indexing throws if a host setting key is absent, which DoAction turns
            // into a returned message before any mail is sent.
            Dictionary<string, string> hostSettings = HostController.Instance.GetSettingsDictionary();

            string smtpServer = hostSettings["SMTPServer"];
            string smtpAuth = hostSettings["SMTPAuthentication"];
            string smtpUser = hostSettings["SMTPUsername"];
            string smtpPass = hostSettings["SMTPPassword"];

            string toAddress_orig = actionParams.GetParamValue(C_ACTIONEMAIL_TOADDRESS);
            string ccAddress_orig = actionParams.GetParamValue(C_ACTIONEMAIL_CCADDRESS);
            string bccAddress_orig = actionParams.GetParamValue(C_ACTIONEMAIL_BCCADDRESS);
            string fromAddress_orig = actionParams.GetParamValue(C_ACTIONEMAIL_FROMADDRESS);
            string emailSubject_orig = actionParams.GetParamValue(C_ACTIONEMAIL_SUBJECT);
            string emailBody_orig = actionParams.GetParamValue(C_ACTIONEMAIL_EMAILBODY);

            foreach (DataRow dr in dataToProcessInAction.Rows)
            {
                // Fresh copies of the templates for each row, so tokens replaced for one row don't
                // carry over to the next.
                string toAddress = toAddress_orig;
                string ccAddress = ccAddress_orig;
                string bccAddress = bccAddress_orig;
                string fromAddress = fromAddress_orig;
                string emailSubject = emailSubject_orig;
                string emailBody = emailBody_orig;

                // Replace all ${paramName} entrys with the field value
                foreach (DataColumn dc in dataToProcessInAction.Columns)
                {
                    // Tokens are matched by exact column name, e.g. column "UserName" with value
                    // "user1" turns "Hi ${UserName}" into "Hi user1"; tokens with no matching
                    // column stay as typed.
                    string columnNameInParams = "${" + dc.ColumnName + "}";
                    // DBNull values become empty strings.
                    string columnValueInParams = dr.ItemArray[dc.Ordinal].ToString();

                    toAddress = toAddress.Replace(columnNameInParams, columnValueInParams);
                    ccAddress = ccAddress.Replace(columnNameInParams, columnValueInParams);
                    bccAddress = bccAddress.Replace(columnNameInParams, columnValueInParams);
                    fromAddress = fromAddress.Replace(columnNameInParams, columnValueInParams);
                    emailSubject = emailSubject.Replace(columnNameInParams, columnValueInParams);
                    emailBody = emailBody.Replace(columnNameInParams, columnValueInParams);
                }

                //Replace all ${fieldname} entrys with the field value
                foreach (DataColumn dc in dataToProcessInAction.Columns)
                {
                    string columnNameInParams = "${" + dc.ColumnName + "}";
                    string columnValueInParams = dr.ItemArray[dc.Ordinal].ToString();

                    emailBody = emailBody.Replace(columnNameInParams, columnValueInParams);
                }

                // Any exception from a send is discarded, so the loop moves on to the next row.
                try
                {
                    // The empty argument is the attachment; server and credentials come from the
                    // host settings read above.
                    Mail.SendMail(fromAddress, toAddress, ccAddress, bccAddress, MailPriority.Normal, 
                        emailSubject, MailFormat.Text, Encoding.UTF8, emailBody, "", smtpServer, smtpAuth, smtpUser , smtpPass);
                }
                catch { }
            }

        }

        public string DoAction(DataTable dataToProcessInAction, QueryActionInfo aqInfo)
        {
            try
            {
            MooXmlStringList actionParams = new MooXmlStringList();
            actionParams.SetText(aqInfo.ActionParams);

            // Only version "1" is handled; any other value returns an error text without sending.
            String actionVersion = actionParams.GetParamValue("ZalneLix.QMActions.ActionVersion");

            switch (actionVersion)
            {
                case C_ACTIONEMAIL_VERSION:
                    DoAction_v1(dataToProcessInAction, actionParams);
                    break;
                default:
                    return "QMAEmailAction: Unknown action data version";
            }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // An empty string means success.
            return "";
        }
    }
}
