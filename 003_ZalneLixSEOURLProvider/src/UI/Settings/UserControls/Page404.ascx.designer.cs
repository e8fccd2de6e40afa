namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
	public partial class Page404
	{
		protected System.Web.UI.WebControls.DropDownList _ddlPortals;
		protected System.Web.UI.WebControls.DropDownList _ddLanguages;
		protected DotNetNuke.UI.UserControls.TextEditor _txe404Text;
		protected System.Web.UI.WebControls.LinkButton _cmdSave;
		protected System.Web.UI.HtmlControls.HtmlTableRow _trLanguages;
	}
}
