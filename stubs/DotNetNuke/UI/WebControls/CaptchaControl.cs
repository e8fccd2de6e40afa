// Stand-in for DNN's CaptchaControl: shows a random code (as text, where DNN draws it) and a box; the post is valid when
// the box holds the code shown with the page before (kept in the session).
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DotNetNuke.UI.WebControls
{
    public class CaptchaControl : WebControl
    {
        private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public int CaptchaLength { get; set; }

        private string SessionKey
        {
            get { return "CaptchaControl_" + UniqueID; }
        }

        public bool IsValid
        {
            get
            {
                string shown = Page.Session[SessionKey] as string;
                string entered = Page.Request.Form[UniqueID];
                return shown != null && entered != null && string.Equals(shown, entered.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            Random random = new Random();
            char[] code = new char[CaptchaLength > 0 ? CaptchaLength : 6];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = Letters[random.Next(Letters.Length)];
            }
            Page.Session[SessionKey] = new string(code);
            writer.Write("<span class=\"CaptchaCode\">" + new string(code) + "</span> <input type=\"text\" name=\"" + HttpUtility.HtmlAttributeEncode(UniqueID) + "\" />");
        }
    }
}
