/*
 * Central table of string keys and paths shared across the module: setting names, session and
 * cache keys, grid column identifiers, license cache names and virtual paths under DesktopModules.
 * _sett_DefaultValues maps setting keys to the text used when a setting has never been saved.
 * Static members are ordinary fields assigned at type initialization. Const members are compiled
 * into every caller, so a changed const value only takes effect in code rebuilt against it.
 */
using System.Collections.Generic;

namespace ZalneLix.UserDirectoryManager.Utilities
{
    /// <summary>
    /// constant values for the web application.
    /// </summary>
    public class Const
    {
        /// <summary>
        /// Application-relative virtual path (leading ~), resolved by the caller against the web
        /// application root.
        /// </summary>
        public static string _path_Module = "~/DesktopModules/ZalneLix.UDM.GridView/";

        #region Settings
        /// <summary>
        /// These strings are the names under which values are stored, so renaming one orphans every
        /// value already saved under the old name.
        /// </summary>
        public static string _sett_UserEdit_TabID = "DNNMUDM_sett_UserEdit_TabID";
        public static string _sett_DetailView_TabID = "DNNMUDM_sett_DetailView_TabID";
        public static string _sett_Grid_SearchOperator = "searchoperator";
        public static string _sett_Grid_Order1 = "order";
        public static string _sett_Grid_Order2 = "order2";
        public static string _sett_Grid_Order3 = "order3";
        public static string _sett_Grid_Order1Type = "ordertype";
        public static string _sett_Grid_Order2Type = "order2type";
        public static string _sett_Grid_Order3Type = "order3type";
        public static string _sett_Profile_View_Perm = "ProfileViewingPerm";
        public static string _sett_DR_Integrate_TabID = "DRIntegrateTab";
        public static string _sett_Grid_PageSize = "pagesize";
        public static string _sett_Grid_SearchOnLoad = "AllowSearchOnLoad";
        public static string _sett_VCard_Template = "UDMvCardTemplate";
        public static string _sett_Allow_AdminSearch = "AllowAdminSearch";
        public static string _sett_Detail_Link = "UDMDetailLink";
        public static string _sett_Grid_HTML_Export = "AllowExportHtml";
        public static string _sett_Grid_HTML_UserExport = "AllowExportUserDataHtml";

        /// <summary>
        /// Built when the class is first used. Static field initializers run in textual order, so
        /// the static keys this dictionary uses are declared above it; the const keys further down
        /// need no such order because they are compile-time values. A duplicate key makes Add throw
        /// and fails type initialization for the whole class. Keys such as the three order-type
        /// keys, the detail link and the email form field have no entry here, so lookups must allow
        /// for their absence.
        /// </summary>
        public static Dictionary<string, string> _sett_DefaultValues = new Dictionary<string, string>
        {
                { _sett_UserEdit_TabID, "-1" },
                { _sett_DetailView_TabID,"-1"},
                { _sett_Grid_SearchOperator,"OR"},
                { _sett_Grid_Order1,"userid"},
                {_sett_Grid_Order2,"userid"},
                { _sett_Grid_Order3,"userid"},
                {_sett_Profile_View_Perm,"0"},
                {_sett_DR_Integrate_TabID,"-1"},
                {_sett_Grid_PageSize,"15"},
                {_sett_Grid_SearchOnLoad, "0"},
                { _sett_VCard_Template, "UservCard.vct" },
                { _sett_Allow_AdminSearch, "0" },
                { Const._sett_Grid_HTML_Export, "0" },
                { Const._sett_Grid_HTML_UserExport, "0" },
                { _sett_Email_Form_Captcha, "true" },
                { _sett_Pager_Style, "Slider" },
                { _sett_Thumb_Height, "0" },
                { _sett_Thumb_Width, "0" },
                { _sett_Email_Form_Sender, "" },
                { _sett_Email_Form_SenderOnOff, "False" }

        };
        #endregion

        #region Session Keys
        /// <summary>
        /// Keys into ASP.NET session state. Two different prefixes are in use among these keys, so
        /// searching by one prefix will not find them all.
        /// </summary>
        public static string _sess_Grid_PortalID = "DNNMUDM_sess_Grid_PortalID";
        public static string _sess_Grid_TabModuleID = "DNNMUDM_sess_Grid_TabModuleID";
        public static string _sess_Grid_ModuleID = "DNNMUDM_sess_Grid_ModuleID";
        public static string _sess_Grid_UserID = "DNNMUDM_sess_Grid_UserID";
        public static string _sess_Grid_AdministratorRoleName = "DNNMUDM_sess_Grid_AdministratorRoleName";
        public static string _sess_Grid_Columns = "DNNMUDM_sess_Grid_Columns";
        public static string _sess_Grid_Users = "UDMGVUserList";
        public static string _sess_Grid_Params = "DNNMUDM_sess_Grid_Params";
        public static string _sess_Current_Locale = "DNNMUDM_sess_Current_Locale";

        public const string SESSKEY_IS_TRIAL = "OBLAREN_UDM_IsTrial";

        public const string SESSKEY_DETAILVIEW_ID = "OBLAREN_UDM_DetailViewID";

        #endregion

        #region Cache Keys
        public const string _c_ZALNELIX_UDM_TabsPortalAlias_Cache = "ZALNELIX_UDM_TabsPortalAlias_Cache";
        #endregion

        #region Column types
        public static string _col_Edit = "Column_EditUser";
        public static string _col_Detail = "Column_DetailView";
        public static string _col_FusionLink = "Column_FusionLink";
        public static string _col_VCard = "Column_VCard";
        public static string _col_UserID = "Column_UserID";
        #endregion

        #region License
        public const string _c_ZalneLix_UDM_License_Domains_Cache = "ZalneLix_UDM_License_Domains_Cache";
        public const string _c_ZalneLix_UDM_License_IsExpired_Cache = "ZalneLix_UDM_License_IsExpired_Cache";
        public const int _c_ZalneLix_UDM_License_CacheTimeout = 15;
        public const string _c_ZalneLix_UDM_License_NoOfDaysLeft_Cache = "ZalneLix_UDM_License_NoOfDaysLeft_Cache";
        public const string _c_LicenseKeyFileName = "udmlic.rgv";
        #endregion

        #region paths
        public static string _path_VCardGeneratr = "~/DesktopModules/ZalneLix.UDM.GridView/VCardGenerator.aspx";
        /// <summary>
        /// Folder that DirViewTemplate maps to a physical path when loading and saving its .tpl
        /// files.
        /// </summary>
        public static string _path_DirView_Templates = "~/DesktopModules/ZalneLix.UDM.DirectoryView/templates";

        #endregion

        #region CA settings
        /// <summary>
        /// Assigned as AppKey to the tab strip and multipage in
        /// UDM_SearchSettings.InitializeComponent.
        /// </summary>
        public const string _c_CA_APPKEY = "YOUR_COMPONENTART_APPKEY";
        #endregion

        #region MailingList

        /// <summary>
        /// Declared const, like the pager and thumb keys below, which is why _sett_DefaultValues
        /// above can use them regardless of declaration order.
        /// </summary>
        public const string _sett_Email_Form_Field = "UDM_Email_Form_Field";
        public const string _sett_Email_Form_Captcha = "UDM_Email_Form_Captcha";
        public const string _sett_Email_Form_Sender = "UDM_Email_Form_Sender";
        public const string _sett_Email_Form_SenderOnOff = "UDM_Email_Form_SenderOnOff";
        #endregion

        #region Pager
        public const string _sett_Pager_Style = "UDM_Pager_Style";
        #endregion

        #region Thumbs
        public const string _sett_Thumb_Height = "UDM_Thumb_Height";
        public const string _sett_Thumb_Width = "UDM_Thumb_Width";
        #endregion
    }
}
