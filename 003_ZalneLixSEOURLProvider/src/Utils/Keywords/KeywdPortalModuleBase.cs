using System;
using System.Collections.Generic;
using System.Web.UI;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;

namespace ZalneLix.SEO.URLProvider.Utils.Keywords
{
    /// <summary>
    /// Module control whose page is a client-side (ASP.NET AJAX) component. The control is
    /// registered with the page's ScriptManager as a script control: the derived control adds
    /// its script files (AddScriptReferencesEvent), sets the component's client type and
    /// properties (AddScriptComponentDescriptorsEvent) and gives the texts the component shows
    /// (AddLocalizedMessagesEvent, handed to the component as its "Messages" property). Its
    /// methods marked [ControlMethod] are made callable from the client through DNN's ClientAPI.
    /// </summary>
    public class KeywdPortalModuleBase : PortalModuleBase, IScriptControl
    {
        #region Events

        public delegate void AddLocalizedMessagesEventHandler(Dictionary<string, string> Messages);
        public delegate void AddScriptComponentDescriptorsEventHandler(ScriptComponentDescriptor Descriptor);
        public delegate void AddScriptReferencesEventHandler(List<ScriptReference> References);

        public event AddLocalizedMessagesEventHandler AddLocalizedMessagesEvent;
        public event AddScriptComponentDescriptorsEventHandler AddScriptComponentDescriptorsEvent;
        public event AddScriptReferencesEventHandler AddScriptReferencesEvent;

        #endregion

        #region Protected Properties

        protected bool IsPostBack
        {
            get { return Page.IsPostBack; }
        }

        #endregion

        #region Event Handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DotNetNuke.UI.Utilities.ClientAPI.RegisterControlMethods(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ScriptManager scriptManager = getScriptManager();
            if (scriptManager != null)
            {
                scriptManager.RegisterScriptControl(this);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
            if (scriptManager != null && !DesignMode)
            {
                scriptManager.RegisterScriptDescriptors(this);
            }
            base.Render(writer);
        }

        #endregion

        #region IScriptControl

        IEnumerable<ScriptDescriptor> IScriptControl.GetScriptDescriptors()
        {
            // The derived control sets the client type; the control's id names the component.
            ScriptComponentDescriptor descriptor = new ScriptComponentDescriptor(GetType().FullName);
            descriptor.ID = ClientID;

            Dictionary<string, string> messages = new Dictionary<string, string>();
            if (AddLocalizedMessagesEvent != null)
            {
                AddLocalizedMessagesEvent(messages);
            }
            descriptor.AddProperty("Messages", messages);

            if (AddScriptComponentDescriptorsEvent != null)
            {
                AddScriptComponentDescriptorsEvent(descriptor);
            }
            return new ScriptDescriptor[] { descriptor };
        }

        IEnumerable<ScriptReference> IScriptControl.GetScriptReferences()
        {
            List<ScriptReference> references = new List<ScriptReference>();
            if (AddScriptReferencesEvent != null)
            {
                AddScriptReferencesEvent(references);
            }
            return references;
        }

        #endregion

        #region Private Methods

        private ScriptManager getScriptManager()
        {
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }
            return ScriptManager.GetCurrent(Page);
        }

        #endregion
    }
}
