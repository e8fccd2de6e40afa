// Stand-in for DNN's Mail: sends through System.Net.Mail with the host's SMTP settings (system.net/mailSettings,
// a pickup folder on this machine in the host's configuration).
using System.Net.Mail;

namespace DotNetNuke.Services.Mail
{
    public partial class Mail
    {
        /// <summary>Sends the message; returns "" when it was sent, else the error.</summary>
        public static string SendMail(string mailFrom, string mailTo, string cc, string subject, string body, string attachment, string bodyType,
            string smtpServer, string smtpAuthentication, string smtpUsername, string smtpPassword)
        {
            try
            {
                MailMessage message = new MailMessage(mailFrom, mailTo, subject, body);
                if (!string.IsNullOrEmpty(cc))
                {
                    message.CC.Add(cc);
                }
                message.IsBodyHtml = bodyType == "HTML";
                Client().Send(message);
                return string.Empty;
            }
            catch (System.Exception exc)
            {
                return exc.Message;
            }
        }

        public static void SendEmail(string fromAddress, string toAddress, string subject, string body)
        {
            SendMail(fromAddress, toAddress, string.Empty, subject, body, string.Empty, "TEXT", string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>DNN's account message of the type to the user, from the portal's address: the user's name (and password for a reminder).</summary>
        public static string SendMail(DotNetNuke.Entities.Users.UserInfo user, MessageType msgType, DotNetNuke.Entities.Portals.PortalSettings settings)
        {
            string body = "User name: " + user.Username;
            if (msgType == MessageType.PasswordReminder || msgType == MessageType.UserRegistrationPrivateNoApprovalRequired)
            {
                body += "\r\nPassword: " + DotNetNuke.Security.Membership.MembershipProvider.Instance().GetPassword(user, string.Empty);
            }
            return SendMail(settings.Email, user.Email, string.Empty, settings.PortalName + ": " + msgType, body, string.Empty, "TEXT", string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// A client with the site's settings; Mono's does not take the delivery method (a pickup folder) from them itself.
        /// They are read outside the current request: Mono maps the settings' path through it, which a scheduled task's
        /// simulated request cannot.
        /// </summary>
        private static SmtpClient Client()
        {
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            System.Web.HttpContext.Current = null;
            SmtpClient client;
            System.Net.Configuration.SmtpSection smtp;
            try
            {
                client = new SmtpClient();
                smtp = System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp") as System.Net.Configuration.SmtpSection;
            }
            finally
            {
                System.Web.HttpContext.Current = context;
            }
            if (smtp != null && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
            }
            return client;
        }
    }
}
