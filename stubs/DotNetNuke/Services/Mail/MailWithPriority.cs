// Stand-in for DNN's Mail, its full form (DNN 4/5): from, to, cc and bcc (lists split by ';' or ','), priority, body
// format and encoding, one attachment. Sent through System.Net.Mail with the host's SMTP settings (system.net/mailSettings
// of the web application: a pickup folder on this machine, where each message lands as an .eml file).
using System.Net.Mail;
using System.Text;

namespace DotNetNuke.Services.Mail
{
    public enum MailPriority
    {
        Normal,
        Low,
        High
    }

    public enum MailFormat
    {
        Text,
        Html
    }

    public partial class Mail
    {
        /// <summary>Sends the message; returns "" when it was sent, else the error.</summary>
        public static string SendMail(string mailFrom, string mailTo, string cc, string bcc, MailPriority priority, string subject, MailFormat bodyFormat,
            Encoding bodyEncoding, string body, string attachment, string smtpServer, string smtpAuthentication, string smtpUsername, string smtpPassword)
        {
            try
            {
                MailMessage message = new MailMessage();
                message.From = new MailAddress(mailFrom);
                AddAddresses(message.To, mailTo);
                AddAddresses(message.CC, cc);
                AddAddresses(message.Bcc, bcc);
                message.Priority = priority == MailPriority.High ? System.Net.Mail.MailPriority.High : priority == MailPriority.Low ? System.Net.Mail.MailPriority.Low : System.Net.Mail.MailPriority.Normal;
                message.Subject = subject;
                message.Body = body;
                message.BodyEncoding = bodyEncoding;
                message.IsBodyHtml = bodyFormat == MailFormat.Html;
                if (!string.IsNullOrEmpty(attachment))
                {
                    message.Attachments.Add(new Attachment(attachment));
                }
                Client().Send(message);
                return string.Empty;
            }
            catch (System.Exception exc)
            {
                return exc.Message;
            }
        }

        private static void AddAddresses(MailAddressCollection addresses, string list)
        {
            if (!string.IsNullOrEmpty(list))
            {
                addresses.Add(list.Replace(';', ','));
            }
        }
    }
}
