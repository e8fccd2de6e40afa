/*
 * Serves a form that emails one portal member. On load, the page reads the module settings named
 * in the query string to decide whether to show the captcha and which sender address to use. On
 * postback, the send handler runs after load and uses the two fields load sets. It builds the mail
 * and starts a background thread to send it. The query string supplies the recipient, portal and
 * current user ids.
 */
using System;
using System.Collections;
using System.Threading;
using System.Web.UI.WebControls;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI.Skins;

using ZalneLix.UDM.Utils;
using ZalneLix.UserDirectoryManager.Utilities;

#pragma warning disable 612, 618

namespace ZalneLix.UDM.GridView
{

    public partial class EmailForm : System.Web.UI.Page
    {

        protected LinkButton _lnkSend;
        protected System.Web.UI.HtmlControls.HtmlTableRow _trMailFrom;
        protected TextBox _txbMailFrom;
        protected TextBox _txbSubject;
        protected TextBox _txbMessage;
        protected System.Web.UI.HtmlControls.HtmlTableRow _trCaptcha;
        protected DotNetNuke.UI.WebControls.CaptchaControl _ctlCaptcha;

        //This call is required by the ASP.NET Web Form Designer.
        protected override void OnInit(EventArgs e)
        {
            //
            //CODEGEN: This method call is required by the ASP.NET Web Form Designer
            //Do not modify it using the code editor.
            //
            InitializeComponent();
            
            base.OnInit(e);
        }
        
        /// <summary>
        /// Wires both handlers; without this neither the load step nor sending runs.
        /// </summary>
        private void InitializeComponent()
        {
            Load += page_Load;
            _lnkSend.Click += _lnkSend_Click;
        }

        /// <summary>
        /// Set by page_Load on every request and read by the send handler, so they hold values only
        /// after load.
        /// </summary>
        private string _senderEmail;
        private bool emailFormSenderOnOff = false;

        private void page_Load(object sender, System.EventArgs e)
        {
            // The sender, and a visitor's captcha, are the settings of the module that the link names, not the link's values.
            int tabModuleId;
            // An absent or non-numeric id leaves tabModuleId at 0, and the settings for id 0 are
            // read.
            int.TryParse(Request.QueryString["tabmoduleid"], out tabModuleId);
            Hashtable settings = new ModuleController().GetTabModuleSettings(tabModuleId);

            // Shown when the link asks for it or, for anonymous visitors, when the module setting
            // is true; bool.Parse throws if the captcha query value is missing or not a boolean.
            _trCaptcha.Visible = bool.Parse(Request.QueryString["captcha"]) || (!Request.IsAuthenticated && bool.Parse(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Email_Form_Captcha, settings)));

            _senderEmail = ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Email_Form_Sender, settings);
            emailFormSenderOnOff = Convert.ToBoolean(ZalneLix.UserDirectoryManager.Utilities.Utils.GetSettings(Const._sett_Email_Form_SenderOnOff, settings));
        }



        protected void _lnkSend_Click(object sender, EventArgs e)
        {
            if (_trCaptcha.Visible && _ctlCaptcha.IsValid == false) return;

            // A visitor who is not signed in sends as no member: from the address typed (or the module's sender).
            var currentUserId = Request.IsAuthenticated ? int.Parse(Request.QueryString["curruser"]) : -1;
            var mailToUserId = int.Parse(Request.QueryString["userid"]);
            var portalId = int.Parse(Request.QueryString["portalid"]);

            var mailFromAddress = _txbMailFrom.Text;

            // The module sender wins, then the signed-in member's own address, then the typed
            // text; for example, with the switch off and curruser 5 signed in, member 5's email is
            // used and the box is ignored.
            if (emailFormSenderOnOff)
            {
                mailFromAddress = _senderEmail;
            }
            else
            {
                if (currentUserId != -1)
                {
                    var u = new UserController();
                    var userInfo = u.GetUser(portalId, currentUserId);
                    mailFromAddress = userInfo.Email;
                }
            }

            var userInfoMailTo = UserController.GetUserById(portalId, mailToUserId);

            var emailSender = new EmailSender();
            emailSender.MailBody = _txbMessage.Text;
            emailSender.MailSubject = _txbSubject.Text;
            emailSender.RecipientEmail = userInfoMailTo.Email;
            emailSender.SenderEmail = mailFromAddress;

            // The thread is not awaited, so the page returns and closes the popup without knowing
            // whether sending succeeded.
            var thread = new Thread(emailSender.DoWork);
            thread.Start();

            Page.ClientScript.
                RegisterClientScriptBlock(GetType(),
                                          "CloseMailForm",
                                          "<script type=\"text/javascript\">parent.window.hs.close();</script>");

            _txbMailFrom.Text = string.Empty;
            _txbMessage.Text = string.Empty;
            _txbSubject.Text = string.Empty;
        }
    }
}
