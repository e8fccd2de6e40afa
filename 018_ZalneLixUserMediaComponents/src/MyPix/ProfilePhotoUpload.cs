/*
 * Puts the picture manager into the profile property editor as the edit control for a profile
 * property. CreateChildControls loads ManageImages for the user whose profile is being edited,
 * found through the nearest enclosing module, and marks it as profile-hosted. The data lives in
 * the picture files, not in the property value. The control registers for postback data on every
 * request but never reports a change, so the registration only makes sure its child controls exist
 * before events run.
 */
namespace ZalneLix.UserMediaComponents.MyPix
{
    using System;
    using System.Collections.Specialized;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using DotNetNuke.Services.Localization;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Common;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.UI.WebControls;
    using DotNetNuke.Entities.Users;

    public class ProfilePhotoUpload : EditControl, INamingContainer
    {
        private PortalModuleBase _portalModuleBase;

        /// <summary>
        /// The setter ignores the value passed in; it only trims the current Value.
        /// </summary>
        protected override string StringValue
        {
            get { return (string)Value; }
            set
            {
                Value = Value.ToString().Trim();
            }
        }

        /// <summary>
        /// Walks up the parent chain to the first PortalModuleBase and caches it; the control must
        /// sit inside such a module.
        /// </summary>
        public PortalModuleBase PortalModuleBase
        {
            get
            {
                if (_portalModuleBase == null)
                {
                    Control c = this;
                    while (!(c is PortalModuleBase))
                            c = c.Parent;
                 _portalModuleBase = (PortalModuleBase)c;
                }
                return _portalModuleBase;
            }
        }


        protected override void RenderEditMode(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }

        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);
        }

        protected override void CreateChildControls()
        {
            // Child controls are cleared after the base call so that a repeated creation does not
            // add a second ManageImages.
            base.CreateChildControls();

            //clear any previously created child controls. This prevents creating child controls

            //and adding them to the control collection multiple times
            this.Controls.Clear();

            

            ManageImages ctrlImages = (ManageImages)TemplateControl.LoadControl("~/DesktopModules/ZalneLix.UserMediaComponents/MyPix/ManageImages.ascx");
            ctrlImages.Value = Value.ToString();
            // The enclosing module must be a UserModuleBase; its User is the profile owner whose
            // pictures are managed.
            DotNetNuke.Entities.Modules.UserModuleBase ctl = (DotNetNuke.Entities.Modules.UserModuleBase)this.PortalModuleBase;
            ctrlImages.CurrentUser = ctl.User;
            ctrlImages.ID = "ManageImages";
            ctrlImages.ProfileControl = true;
            this.Controls.Add(ctrlImages);

        }

        protected override void OnDataChanged(EventArgs e)
        {
            PropertyEditorEventArgs oArgs = new PropertyEditorEventArgs(Name);
            oArgs.Value = StringValue;
            oArgs.OldValue = (string)OldValue;
            oArgs.StringValue = StringValue;

            OnValueChanged(oArgs);
        }

        /// <summary>
        /// Returning false means posted data never raises a change event; the call only ensures the
        /// child ManageImages exists so its own postback events can be handled.
        /// </summary>
        public override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            EnsureChildControls();
            return false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            
            base.OnPreRender(e);
            // Registering on each request makes the page call LoadPostData on the next postback,
            // even though no form field is named after this control.
            Page.RegisterRequiresPostBack(this);
        }

       
    }
}
