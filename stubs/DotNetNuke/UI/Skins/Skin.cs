// Stand-in for DNN's skin messages: a message box shown above the module, in the page's message place (or at the top of
// the page's form, or of the control, where the page has none).
using System.Web;
using System.Web.UI;
using DotNetNuke.UI.Skins.Controls;

namespace DotNetNuke.UI.Skins
{
    public class Skin
    {
        public static void AddModuleMessage(Control control, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            Control target = control.Page == null ? null : control.Page.FindControl("MessagePlaceHolder");
            target = target ?? (control is Page ? (Control)((Page)control).Form : control);
            target.Controls.AddAt(0, GetModuleMessageControl("", message, moduleMessageType));
        }

        /// <summary>A message box with its heading.</summary>
        public static Control GetModuleMessageControl(string heading, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            return new LiteralControl("<div class=\"dnnFormMessage dnnForm" + moduleMessageType + "\">" + (heading == "" ? "" : "<h3>" + HttpUtility.HtmlEncode(heading) + "</h3>")
                + HttpUtility.HtmlEncode(message) + "</div>");
        }
    }
}

namespace DotNetNuke.UI.Skins.Controls
{
    public class ModuleMessage
    {
        public enum ModuleMessageType
        {
            GreenSuccess,
            YellowWarning,
            RedError,
            BlueInfo
        }
    }
}
