// Stand-in for DNN's exception handling: errors are written to the trace (the host's console) and, for a
// module that failed to load, shown in the module's place.
using System;
using System.Diagnostics;
using System.Web;
using System.Web.UI;

namespace DotNetNuke.Services.Exceptions
{
    public class Exceptions
    {
        public static void LogException(Exception exc)
        {
            Trace.TraceError(exc.ToString());
        }

        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            LogException(exc);
            ctrl.Controls.AddAt(0, new LiteralControl("<div class=\"dnnFormMessage dnnFormError\">Error: the module is currently unavailable. " +
                HttpUtility.HtmlEncode(exc.Message) + "</div>"));
        }
    }
}
