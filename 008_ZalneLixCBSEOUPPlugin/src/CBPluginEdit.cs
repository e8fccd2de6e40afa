/*
 * Settings editor for this module, with a checkbox for whether generated URLs are lower-cased and
 * a button that deletes every stored URL rule. OnInit wires the handlers before the base Load
 * fires. page_Load fills the checkbox from the stored settings and localizes the button texts.
 * lnkUpdate_Click saves the checkbox as a module setting, which PluginUtils.convertToLowerCase
 * reads back under the same key, and then reloads it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls; //Web controls
using DotNetNuke.Entities.Modules; //ModuleController
using DotNetNuke.Services.Localization;
using ZalneLix.CB.SEOUP.Plugin.Utils;

namespace ZalneLix.CB.SEOUP.Plugin
{
    public class CBPluginEdit : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        #region Web Form Designer generated code

        protected CheckBox _chbCapitalsURLToSmallLetters;
        protected LinkButton _lnkUpdate;
        protected Button _btnDeleteRules;

        override protected void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, so the Load handler is attached before
            // the Load event is raised.
            InitializeComponent();
            base.OnInit(e);
        }
      
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.page_Load);
            _lnkUpdate.Click += new EventHandler(lnkUpdate_Click);
            _btnDeleteRules.Click += new EventHandler(btnDeleteRules_Click);

        }
        #endregion

        private void btnDeleteRules_Click(object sender, EventArgs e)
        {
            // Removes every stored rule. ParseFreeUrlEx adds rules again as it processes article
            // URLs.
            Data.DataProvider.Instance().ZalneLix_CB_FreeUrlRulesDeleteAll();
        }
        
        private void lnkUpdate_Click(object sender, EventArgs e)
        {
            ModuleController objMC = new ModuleController();
            // bool.ToString stores "True" or "False", which Convert.ToBoolean in loadSettings and
            // convertToLowerCase can parse back.
            objMC.UpdateModuleSetting(ModuleId, Consts._c_ZALNELIX_CB_CONVERT_UPPER_TO_LOWER, _chbCapitalsURLToSmallLetters.Checked.ToString());
            loadSettings();
        }
        private void loadSettings()
        {
            // Checked is the default when no setting has been saved, which matches the "True"
            // fallback passed in convertToLowerCase.
            _chbCapitalsURLToSmallLetters.Checked = true;
            if (Settings[Consts._c_ZALNELIX_CB_CONVERT_UPPER_TO_LOWER] != null)
            {
                _chbCapitalsURLToSmallLetters.Checked =
                    Convert.ToBoolean(Settings[Consts._c_ZALNELIX_CB_CONVERT_UPPER_TO_LOWER].ToString());
            }
         
        }
        private void page_Load(System.Object sender, System.EventArgs e)
        {
            //Restore cb checkboxes checked state
            if (IsPostBack && GetPostBackControl(Page) != null && GetPostBackControl(Page).ID != "_lnkUpdate")
            {
                // A postback from any other control resets the checkbox to the saved value, so an
                // unsaved tick is dropped. A postback from _lnkUpdate skips this, because its
                // click handler saves first and then reloads. If no source control is found,
                // nothing is reloaded.
                loadSettings();
            }
            String buttonName = Request.Form["buttonName"];
            if (!IsPostBack)
            {
                loadSettings();   
            }
            _lnkUpdate.Text = Localization.GetString("_lnkUpdate", LocalResourceFile);
            _btnDeleteRules.Text = Localization.GetString("_btnDeleteRules", LocalResourceFile);
        }
        /// <summary>
        /// A LinkButton posts back through __EVENTTARGET. A Button leaves that empty and sends its
        /// name as a form key, and an ImageButton sends "name.x" and "name.y". The form scan
        /// therefore strips that suffix and returns the first key that resolves to a Button or
        /// ImageButton, or null if none does.
        /// </summary>
        private Control GetPostBackControl(Page page)
        {
            Control control = null;
            // To get the ID of the control that raised the postback, 
            // read value from __EVENTTARGET.
            string ctrlname = page.Request.Params.Get("__EVENTTARGET");
            if (!String.IsNullOrEmpty(ctrlname))
            {
                control = page.FindControl(ctrlname);
            }
            // Get the ID from the form if the __EVENTTARGET 
            // value is not usable.
            else
            {
                string ctrlStr = String.Empty;
                Control c = null;
                foreach (string ctl in page.Request.Form)
                {
                    // Check if this control is a Button.
                    // If so, it caused the PostBack.
                    if (ctl.EndsWith(".x") || ctl.EndsWith(".y"))
                    {
                        ctrlStr = ctl.Substring(0, ctl.Length - 2);
                        c = page.FindControl(ctrlStr);
                    }
                    else
                    {
                        c = page.FindControl(ctl);
                    }
                    if (c is System.Web.UI.WebControls.Button || c is System.Web.UI.WebControls.ImageButton)
                    {
                        control = c;
                        break;
                    }
                }
            }
            return control;
        }

    }

}
