namespace ZalneLix.UDM_Pro.Views
{
    public partial class View
    {
        protected global::System.Web.UI.UserControl _ctlPVTemplates;

        protected global::System.Web.UI.UserControl _ctlSVTemplates;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl editUserView;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl moduleView;

        protected global::System.Web.UI.WebControls.Literal _litStyle;

        protected global::System.Web.UI.WebControls.Literal _litMainTemplateName;
    }
}
