namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public partial class Globals
    {
        protected System.Web.UI.WebControls.Button _btnRunAllManagedModulesForAllRequests;
        protected System.Web.UI.WebControls.Button _cmdEnableDisableProvider;
        protected System.Web.UI.WebControls.LinkButton _cmdSave;
        protected System.Web.UI.WebControls.Button _cmdRebuildCache;
        protected DotNetNuke.UI.UserControls.SectionHeadControl _dshRegexFilters;
        protected System.Web.UI.WebControls.TextBox _txtRegexFilters;
        protected System.Web.UI.WebControls.TextBox _txtCacheTimeout;
        protected System.Web.UI.WebControls.CompareValidator _cmpCacheTimeout;
        protected System.Web.UI.WebControls.CompareValidator _cmpKeepAliveRequestMinutes;
        protected System.Web.UI.WebControls.TextBox _txtKeepAliveRequestMinutes;
        protected System.Web.UI.WebControls.CheckBox _chkGenerate301RulesAllPagesWithCapitals;
        protected System.Web.UI.WebControls.CheckBox _chbCapitalsURLToSmallLetters;
        protected System.Web.UI.WebControls.CheckBox _chkLoggingOnOff;
        protected System.Web.UI.WebControls.RadioButtonList _rblDeleteRules;
        protected System.Web.UI.WebControls.Button _cmdDeleteRules;
        protected System.Web.UI.WebControls.Button _cmdCreate404Pages;
        protected System.Web.UI.WebControls.TextBox _txtExcludeFileExt;
        protected System.Web.UI.WebControls.CheckBox _chkWebconfigBackup;
        protected System.Web.UI.WebControls.CheckBox _chkAutoCacheRebuild;
        protected System.Web.UI.WebControls.CheckBox _chkEncodeNationalChars;
        protected System.Web.UI.WebControls.RadioButtonList _rblLocalizationSelector;
        protected System.Web.UI.WebControls.CheckBox _chkRobotsReplaceEnabled;
        protected System.Web.UI.WebControls.CheckBox _chkAbsoluteRulesMatch;
    }
}
