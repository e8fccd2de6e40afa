/*
 * Carries one message's addresses, subject and body, and sends it through DotNetNuke's
 * Mail.SendEmail when the parameterless DoWork runs, so it can serve as a thread start.
 */
using System;
using System.Web.Mail;

using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;

namespace ZalneLix.UDM.Utils
{
    public class EmailSender
    {
        public string SenderEmail
        {
            get;
            set;
        }

        public string RecipientEmail
        {
            get;
            set;
        }

        public string MailSubject
        {
            get;
            set;
        }

        public string MailBody
        {
            get;
            set;
        }

        public void DoWork()
        {
            try
            {
                // Any exception from the send is caught and discarded, so a failure never escapes
                // the worker thread and is not reported to the page.
                Mail.SendEmail(SenderEmail, RecipientEmail, MailSubject, MailBody);
            }
            catch (Exception )
            {
            }
        }
    }
}
