namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class PVTemplates
    {
        protected global::System.Web.UI.UserControl txtPVItem;

        protected global::System.Web.UI.WebControls.Literal _litTokens;
    }
}
