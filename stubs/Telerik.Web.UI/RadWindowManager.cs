// Stand-in for Telerik's RadWindowManager: the popup-window host that part 004 puts on its pages for the media players.
// It renders a plain div carrying its size and behaviours (hidden unless VisibleOnPageLoad); no client script.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [Flags]
    public enum WindowBehaviors
    {
        None = 0,
        Resize = 1,
        Minimize = 2,
        Close = 4,
        Pin = 8,
        Maximize = 16,
        Move = 32,
        Reload = 64
    }

    public class RadWindowManager : WebControl
    {
        public bool VisibleOnPageLoad { get; set; }
        public bool VisibleStatusbar { get; set; }
        public bool DestroyOnClose { get; set; }
        public bool ShowContentDuringLoad { get; set; }
        public string Skin { get; set; }
        public WindowBehaviors Behaviors { get; set; }

        public RadWindowManager() : base(HtmlTextWriterTag.Div)
        {
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute("data-behaviors", Behaviors.ToString());
            if (!string.IsNullOrEmpty(Skin))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadWindow_" + Skin);
            }
            if (!VisibleOnPageLoad)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
        }
    }
}
