namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class SVTemplates
    {
        protected global::System.Web.UI.UserControl txtSVItem;
    }
}
