// Stand-in for the ComponentArt-style CallBack: a request that names it (Cart_{id}_Callback, with the parameter in
// Cart_{id}_Callback_Param) raises its Callback event when the CallBack renders (inside the page's form, so the answer
// may hold form controls), and what the handler writes to the output is the answer.
using System;
using System.IO;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public class CallBackEventArgs : EventArgs
    {
        private readonly string _parameter;
        private readonly HtmlTextWriter _output;

        public CallBackEventArgs(string parameter, HtmlTextWriter output)
        {
            _parameter = parameter;
            _output = output;
        }

        public string Parameter
        {
            get { return _parameter; }
        }

        public HtmlTextWriter Output
        {
            get { return _output; }
        }
    }

    public class CallBack : ZalneLix.UDM.ComponentArt.Web.UI.WebControl
    {
        public delegate void CallbackEventHandler(object sender, CallBackEventArgs e);

        public event CallbackEventHandler Callback;

        /// <summary>Whether this request is a callback of this control.</summary>
        public bool IsCallback
        {
            get { return Context != null && Context.Request.Params["Cart_" + GetSaneId() + "_Callback"] != null; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (IsCallback && Callback != null)
            {
                StringWriter answer = new StringWriter();
                Callback(this, new CallBackEventArgs(Context.Request.Params["Cart_" + GetSaneId() + "_Callback_Param"], new HtmlTextWriter(answer)));
                Context.Response.Clear();
                Context.Response.Write(answer.ToString());
                Context.Response.End();
                return;
            }
            base.Render(writer);
        }
    }
}
