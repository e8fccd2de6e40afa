namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class UserProfileEdit
    {
        protected global::DotNetNuke.UI.WebControls.ProfileEditorControl _ctlProfile;

        protected global::System.Web.UI.WebControls.Button _btnUpdateProfile;
    }
}
