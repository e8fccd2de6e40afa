/*
 * A profile property editor that shows the video manager in place of a text box.
 * CreateChildControls replaces the base children with a ManageVideos control in profile mode for
 * the user of the enclosing module, and edit mode renders only those children. On every postback
 * the control registers for post data, clears Value and reports no change.
 */
using System;
using System.Web.UI;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Entities.Modules;
using System.Collections.Specialized;
using DotNetNuke.Entities.Users;

namespace ZalneLix.UserMediaComponents.MyVideo
{
    public class ProfileVideoUpload : EditControl, INamingContainer
    {

        protected bool _useHostDirectory;
        protected override string StringValue
        {
            get
            {
                return Value as string;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                Value = Value.ToString().Trim();
            }
        }

        protected bool UseHostDirectory
        {
            get
            {
                return _useHostDirectory;

            }
            set
            {
                _useHostDirectory = value;
            }
        }

        PortalModuleBase _portalModuleBase;

        public PortalModuleBase PortalModuleBase
        {
            get
            {
                if (_portalModuleBase == null)
                {
                    Control objParent = this;
                    // Walks up the parent chain until a PortalModuleBase is found and caches it,
                    // so the control must sit inside a module.
                    while (!(objParent is PortalModuleBase))
                    {
                        objParent = objParent.Parent;
                    }

                    _portalModuleBase = (PortalModuleBase)objParent;
                }
                return _portalModuleBase;
            }
        }

        protected override void RenderEditMode(HtmlTextWriter writer)
        {
            RenderChildren(writer);
            return;
        }

        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Children created by the base editor are cleared so the video manager is the only
            // child.
            Controls.Clear();

            var objVideoManager = (MyVideo.ManageVideos)TemplateControl.LoadControl("~/DesktopModules/ZalneLix.UserMediaComponents/MyVideo/ManageVideos.ascx");
            objVideoManager.Value = Value.ToString();
            var objModule = PortalModuleBase as UserModuleBase;
            objVideoManager.CurrentUser = objModule.User;
            objVideoManager.ID = "ManageVideos";
            objVideoManager.ProfileControl = true;

            Controls.Add(objVideoManager);

        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Registering makes LoadPostData run on every postback even though no form field
            // carries this control's ID.
            Page.RegisterRequiresPostBack(this);
        }

        public override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            EnsureChildControls();

            // Value is reset to empty and false is returned, so the framework never raises the
            // data-changed event from here and OnDataChanged is not reached by this path.
            Value = "";

            // Return true if the Data for the Control has changed
            return false;
        }

        protected override void OnDataChanged(EventArgs e)
        {
            PropertyEditorEventArgs argsNew = new PropertyEditorEventArgs(Name);
            argsNew.Value = StringValue;
            argsNew.OldValue = OldValue;
            argsNew.StringValue = this.StringValue;
            OnValueChanged(argsNew);
        }

    }
}
