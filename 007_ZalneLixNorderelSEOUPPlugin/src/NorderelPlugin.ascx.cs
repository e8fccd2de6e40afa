/*
 * Settings control for the plugin. It shows the module settings and offers buttons that delete or
 * regenerate URL rules, drop the plugin's in-memory caches, and register a scheduled task.
 * Handlers are wired in OnInit. page_Load fills the controls from saved settings on first load and
 * on every postback except one raised by the update link, so the update handler still sees the
 * values the user posted. Settings are stored per module ID as strings, and booleans round-trip
 * through bool.ToString and Convert.ToBoolean.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;


using DotNetNuke.Framework;
using System.Collections.Generic;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;

using DotNetNuke.Security;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;

using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.ApplicationBlocks.Data;

using ZalneLix.Norderel.SEOUP.Plugin.Data;
using ZalneLix.Norderel.SEOUP.Plugin.Utils;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;

namespace ZalneLix.Norderel.SEOUP.Plugin
{
    public class NorderelPluginEdit : PortalModuleBase
    {
        /// <summary>
        /// Protected control fields are bound by ID from the control's markup. initializeComponent
        /// dereferences several of them, so a control missing from the markup fails at init with a
        /// null reference.
        /// </summary>
        protected CheckBox _chkEnableWebserviceOnOff, _chkLevelOnOff, _chbCapitalsURLToSmallLetters, _chkReplaceSortFieldOnOff;
        protected LinkButton _lnkUpdate;

        protected RadioButtonList _rblCategories;
        protected RadioButtonList _rblUrlStructure;
       
        protected Button _btnDeleteRules;
        protected Button _btnDeleteAndRegenerateRules;
        protected Button _btnRebuildPluginCache;

        protected TextBox txtTimeLapseI;
        protected DropDownList ddlTimeLapseMeasurementI;
        protected TextBox txtRetryTimeLapseI;
        protected DropDownList ddlRetryTimeLapseMeasurementI;
        protected DropDownList ddlRetainHistoryNumI;
        protected DropDownList ddlAttachToEventI;
        protected LinkButton cmdAddImportToSchedule;
        protected LabelControl lblAddImportToScheduleError;

        protected TextBox _txtRegexFilters;
        protected RadioButtonList _rblLocalizationSelector;


        #region Initialize

        /// <summary>
        /// Handlers are attached before base.OnInit, so the Load handler is registered ahead of the
        /// load phase.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.initializeComponent();
            base.OnInit(e);
        }

        private void initializeComponent()
        {
            this.Load += new EventHandler(page_Load);
            this._lnkUpdate.Click += new EventHandler(lnkUpdate_Click);
            this._btnDeleteRules.Click += new EventHandler(_btnDeleteRules_Click);
            this.cmdAddImportToSchedule.Click += new EventHandler(cmdAddImportToSchedule_Click);
            this._btnRebuildPluginCache.Click += new EventHandler(_btnRebuildPluginCache_Click);
            this._btnDeleteAndRegenerateRules.Click += new EventHandler(_btnDeleteAndRegenerateRules_Click);
        }

        #endregion

        /// <summary>
        /// Rules are cleared and regenerated synchronously within this request. Only afterwards is
        /// the application restarted through a config touch, which also discards the in-memory
        /// caches.
        /// </summary>
        private void _btnDeleteAndRegenerateRules_Click(object sender, EventArgs e)
        {
            //Delete Elements
            DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDeleteAll();
            DataProvider.Instance().ZalneLix_Norderel_Delete_txtSearch();
            PluginUtils.GenerateRulesForAllProducts(false);

            //Restart App
            DotNetNuke.Common.Utilities.Config.Touch();
        }

        private void _btnRebuildPluginCache_Click(object sender, EventArgs e)
        {
            // Only the in-process ASP.NET cache entries listed here are dropped; rules in the
            // database are untouched and no restart happens.
            ArrayList deleteCache = new ArrayList()
                            {
                                Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache,
                                Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache,
                                Consts._c_ZALNELIX_NORDEREL_ModuleSettings_Cache,
                                Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache,
                                Consts._c_ZALNELIX_NORDEREL_CategoryNames_Cache,
                                Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite,
                                Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache,
                                Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache,
                                Consts._c_ZALNELIX_NorderelPlugin_CacheTabs
                            };

            foreach (string cacheKey in deleteCache)
            {
                if (HttpContext.Current.Cache[cacheKey] != null)
                {
                    HttpContext.Current.Cache.Remove(cacheKey);
                }
            }
        }

        #region Schedule Item
        private void cmdAddImportToSchedule_Click(object sender, EventArgs e)
        {
            try
            {
                ScheduleItem objScheduleItem = new ScheduleItem();
                // required fields

                objScheduleItem.TypeFullName = "ZalneLix.Norderel.SEOUP.Plugin.SchedulerDelete,ZalneLix.Norderel.SEOUP.Plugin";

                // Empty text, "0" or any number below 1 gives 0, and the OR short-circuits so
                // empty text never reaches Convert.ToInt32. For example, "15" gives 15 and "-5"
                // gives 0. Non-numeric text such as "abc" throws a FormatException, which the
                // catch shows in the error label.
                if (String.IsNullOrEmpty(this.txtTimeLapseI.Text) || this.txtTimeLapseI.Text == "0"
                    || Convert.ToInt32(this.txtTimeLapseI.Text) < 1)
                    objScheduleItem.TimeLapse = 0;
                else
                    objScheduleItem.TimeLapse = Convert.ToInt32(this.txtTimeLapseI.Text);

                objScheduleItem.TimeLapseMeasurement = this.ddlTimeLapseMeasurementI.SelectedItem.Value;

                // Only empty text or exactly "0" maps to 0 here; any other numeric text is stored
                // as parsed, so "10" becomes 10.
                if (String.IsNullOrEmpty(this.txtRetryTimeLapseI.Text) || this.txtRetryTimeLapseI.Text == "0")
                    objScheduleItem.RetryTimeLapse = 0;
                else
                    objScheduleItem.RetryTimeLapse = Convert.ToInt32(this.txtRetryTimeLapseI.Text);

                objScheduleItem.RetryTimeLapseMeasurement = this.ddlRetryTimeLapseMeasurementI.SelectedItem.Value;

                // The dropdown item values are used directly; RetainHistoryNum needs a numeric
                // value or the conversion throws into the catch below.
                objScheduleItem.RetainHistoryNum = Convert.ToInt32(this.ddlRetainHistoryNumI.SelectedItem.Value);
                objScheduleItem.AttachToEvent = this.ddlAttachToEventI.SelectedItem.Value;
                objScheduleItem.Enabled = true;

                // Each click adds another schedule entry for the fixed task type; nothing here
                // looks for one already registered.
                SchedulingProvider scheduler = SchedulingProvider.Instance();
                scheduler.AddSchedule(objScheduleItem);
            }
            catch (Exception exc)
            {
                this.lblAddImportToScheduleError.Text = exc.Message;
                this.lblAddImportToScheduleError.Visible = true;
            }
        }
        #endregion

        /// <summary>
        /// Removes every rule but, unlike the delete-and-regenerate button, neither regenerates
        /// rules, restarts the application nor clears caches.
        /// </summary>
        private void _btnDeleteRules_Click(object sender, EventArgs e)
        {
            DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDeleteAll();
        }

        /// <summary>
        /// Runs after page_Load, which skips loadSettings for this postback, so the control values
        /// read here are the ones the user submitted.
        /// </summary>
        private void lnkUpdate_Click(object sender, EventArgs e)
        {
            string categoriesSource = _rblCategories.SelectedValue;

            // Save ModuleSettings
            ModuleController mc = new ModuleController();
            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_CATEGORIES_SOURCE, categoriesSource);
            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_URL_STRUCTURE, _rblUrlStructure.SelectedValue);

            // Checkbox states are stored as "True" or "False", the forms loadSettings later parses
            // with Convert.ToBoolean.
            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_CONVERT_UPPER_TO_LOWER, this._chbCapitalsURLToSmallLetters.Checked.ToString());
            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_LEVELS_ON_OFF, this._chkLevelOnOff.Checked.ToString());
            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF, this._chkReplaceSortFieldOnOff.Checked.ToString());

            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF, this._chkEnableWebserviceOnOff.Checked.ToString());
            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_RegexFilters, this._txtRegexFilters.Text);

            mc.UpdateModuleSetting(this.ModuleId, Consts._c_ZALNELIX_NORDEREL_LocalizationSelector, this._rblLocalizationSelector.SelectedValue);

            //Refresh Screen
            this.loadSettings();
        }

        /// <summary>
        /// Applies hard-coded defaults first, then overrides each control only when a matching
        /// module setting exists, so a missing setting leaves its default in place.
        /// </summary>
        private void loadSettings()
        {
            //Set Defaults!
            this._chbCapitalsURLToSmallLetters.Checked = true; //Default ON
            this._chkLevelOnOff.Checked = false; //Default OFF
            this._chkReplaceSortFieldOnOff.Checked = false; //Default OFF - 
            this._chkEnableWebserviceOnOff.Checked = false; //Default OFF

            // Setting SelectedValue to a value that is not in the list throws, so the localization
            // list must contain a "None" item.
            this._rblLocalizationSelector.SelectedValue = "None";                    
                    
            
            // Get ModuleSettings
            if (Settings[Consts._c_ZALNELIX_NORDEREL_CATEGORIES_SOURCE] != null)
            {
                // If the stored value is no longer an item in the list, FindByValue returns null
                // and the current selection is left as it was.
                ListItem li = _rblCategories.Items.FindByValue(Settings[Consts._c_ZALNELIX_NORDEREL_CATEGORIES_SOURCE].ToString());
                if (li != null) li.Selected = true;
            }
                
            if (Settings[Consts._c_ZALNELIX_NORDEREL_URL_STRUCTURE] != null)
            {
                ListItem li = _rblUrlStructure.Items.FindByValue(Settings[Consts._c_ZALNELIX_NORDEREL_URL_STRUCTURE].ToString());
                if (li != null) li.Selected = true;
            }

            if (Settings[Consts._c_ZALNELIX_NORDEREL_CONVERT_UPPER_TO_LOWER] != null)
                this._chbCapitalsURLToSmallLetters.Checked = Convert.ToBoolean(Settings[Consts._c_ZALNELIX_NORDEREL_CONVERT_UPPER_TO_LOWER].ToString());

            if (Settings[Consts._c_ZALNELIX_NORDEREL_LEVELS_ON_OFF] != null)
                this._chkLevelOnOff.Checked = Convert.ToBoolean(Settings[Consts._c_ZALNELIX_NORDEREL_LEVELS_ON_OFF].ToString());

            if (Settings[Consts._c_ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF] != null)
                this._chkReplaceSortFieldOnOff.Checked = Convert.ToBoolean(Settings[Consts._c_ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF].ToString());

            if (Settings[Consts._c_ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF] != null)
                this._chkEnableWebserviceOnOff.Checked = Convert.ToBoolean(Settings[Consts._c_ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF].ToString());


            //REGEX Default Filter
            this._txtRegexFilters.Text = Consts._c_ZALNELIX_NORDEREL_DefaultRegexFilters;
            if (Settings[Consts._c_ZALNELIX_NORDEREL_RegexFilters] != null)
                this._txtRegexFilters.Text = Settings[Consts._c_ZALNELIX_NORDEREL_RegexFilters].ToString();


            if (Settings[Consts._c_ZALNELIX_NORDEREL_LocalizationSelector] != null)
            {
                ListItem lse = _rblLocalizationSelector.Items.FindByValue(Settings[Consts._c_ZALNELIX_NORDEREL_LocalizationSelector].ToString());
                // The selection is cleared before the stored value is applied. A stored value
                // missing from the list therefore leaves no item selected, rather than the "None"
                // default.
                _rblLocalizationSelector.ClearSelection();
                if (lse != null) lse.Selected = true;
            }
        }

        /// <summary>
        /// Load runs before click handlers, so reloading settings on the update postback would
        /// overwrite the posted values before lnkUpdate_Click reads them. Every other postback,
        /// including the delete and cache buttons, reloads saved settings and discards unsaved
        /// edits.
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            Control postBackControl = (IsPostBack == true) ? this.GetPostBackControl(this.Page) : null;
            if ((IsPostBack == true) && (postBackControl == null || postBackControl.ID != "_lnkUpdate"))
            {
                loadSettings();
            }

            string posting = this.Request.Form["buttonName"];
            
            if (IsPostBack == false)
            {
                loadSettings();
            }

            // Button captions come from the local resource file and are reassigned on every
            // request.
            this._lnkUpdate.Text = Localization.GetString("_lnkUpdate", this.LocalResourceFile);
            this._btnDeleteRules.Text = Localization.GetString("_btnDeleteRules", this.LocalResourceFile);
            this._btnRebuildPluginCache.Text = Localization.GetString("_btnRebuildPluginCache", this.LocalResourceFile);
            this._btnDeleteAndRegenerateRules.Text = Localization.GetString("_btnDeleteAndRegenerateRules", this.LocalResourceFile);
            // The client-side confirm returns false when the user cancels, which stops the
            // postback so the delete-and-regenerate handler never runs.
            this._btnDeleteAndRegenerateRules.Attributes.Add("onClick", "javascript:return confirm( 'Are You Sure You Want To Perform This Operation ?');");
        }


        /// <summary>
        /// Finds the control that raised the postback. Controls that use __doPostBack name
        /// themselves in __EVENTTARGET, while submit buttons appear only as a form key. Returns
        /// null when nothing matches, which page_Load treats as a postback not raised by the update
        /// link.
        /// </summary>
        private Control GetPostBackControl(Page page)
        {
            Control postbackControlInstance = null;

            string postbackControlName = page.Request.Params.Get("__EVENTTARGET");
            if (!string.IsNullOrEmpty(postbackControlName))
            {
                postbackControlInstance = page.FindControl(postbackControlName);
            }
            else
            {
                // handle the Button and ImageButton postbacks
                foreach (string formKey in page.Request.Form)
                {
                    Control candidateControl;
                    // ImageButtons post click coordinates as name.x and name.y, so the
                    // two-character suffix is stripped; "btnGo.x" becomes "btnGo".
                    if ((formKey.EndsWith(".x")) || (formKey.EndsWith(".y")))
                    {
                        postbackControlName = formKey.Substring(0, formKey.Length - 2);
                        candidateControl = page.FindControl(postbackControlName);
                    }
                    else
                    {
                        candidateControl = page.FindControl(formKey);
                    }
                    // The first Button or ImageButton among the form keys wins; text boxes and
                    // other posted fields may be found but are skipped.
                    if (candidateControl is Button || candidateControl is ImageButton)
                    {
                        postbackControlInstance = candidateControl;
                        break;
                    }
                }
            }
            return postbackControlInstance;
        }
    }
}
