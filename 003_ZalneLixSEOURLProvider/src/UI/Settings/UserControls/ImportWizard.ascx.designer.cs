namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public partial class ImportWizard
    {
        protected global::System.Web.UI.WebControls.Label _lblWarning;
        protected global::System.Web.UI.WebControls.Panel _pnlStep1;
        protected global::System.Web.UI.WebControls.Label lblStep1Info;
        protected global::System.Web.UI.UserControl lblWorksheets;
        protected global::System.Web.UI.WebControls.DropDownList _ddlWorksheets;
        protected global::System.Web.UI.WebControls.Panel _pnlStep2;
        protected global::System.Web.UI.WebControls.Label lblStep2Info;
        protected global::System.Web.UI.UserControl lblRedirectUrl;
        protected global::System.Web.UI.WebControls.DropDownList _ddlRedirectUrl;
        protected global::System.Web.UI.UserControl lblSearchTab;
        protected global::System.Web.UI.WebControls.DropDownList _ddlSearchTab;
        protected global::System.Web.UI.WebControls.Panel _pnlStep3;
        protected global::System.Web.UI.WebControls.Label lblStep3Info;
        protected global::ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid _gridRules;
        protected global::ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate EditTemplate;
        protected global::ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate EditCommandTemplate;
        protected global::ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate InsertCommandTemplate;
        protected global::ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate LoadingFeedbackTemplate;
        protected global::ZalneLix.UDM.ComponentArt.Web.UI.N2.GridServerTemplate TabEditTemplate;
        protected global::System.Web.UI.WebControls.Panel _pnlStep4;
        protected global::System.Web.UI.WebControls.Label _lblImportFinishedInfo;
        protected global::System.Web.UI.WebControls.LinkButton _lnkPrev;
        protected global::System.Web.UI.WebControls.LinkButton _lnkNext;
    }
}
