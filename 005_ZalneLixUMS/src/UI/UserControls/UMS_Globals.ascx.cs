/*
 * Edits portal-wide grid settings (width, height, page size, roles operator) and a per-module
 * profile-visibility flag. On first load the values come from Permission.LoadPermission for the
 * current portal and from the parent UMS_Main's settings. Saving reloads the same Permission
 * object, overwrites its fields from the inputs and saves it back, then writes the module setting
 * and synchronizes the module. Both moduleID and moduleSettings cast Parent.Parent.Parent to
 * UMS_Main, so the control must sit exactly three levels below one.
 */
using System;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;
using System.Collections;
using ZalneLix.UMS.Tools;
using DotNetNuke.Services.Localization;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
namespace ZalneLix.UMS.UI.UserControls
{
	public abstract class UMS_Globals : PortalModuleBase
	{
        protected TextBox _txtWidth;
        protected TextBox _txtPageSize;
        protected TextBox _txtHeight;
        protected RadioButtonList _rblOperator;
        protected LinkButton _lnkSave;
        protected Label _lblGlobalsSaved;
        protected CheckBox _chkEditProfileVisibility;

        #region Optional Interfaces

        #endregion

        #region Event Handlers
        /// <summary>
        /// Module id of the hosting UMS_Main, three parents up. The cast throws if the control is
        /// placed anywhere else.
        /// </summary>
        private int moduleID
        {
            get
            {
                return ((UMS_Main)this.Parent.Parent.Parent).ModuleId;
            }
        }

        private Hashtable moduleSettings
        {
            get
            {
                return ((UMS_Main)this.Parent.Parent.Parent).Settings;
            }
        }

		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
        /// <summary>
        /// Replaces the text of the first two operator items with localized And/Or captions, so the
        /// list must already hold at least two items.
        /// </summary>
        private void LoadFromResource()
        {
            _rblOperator.Items[0].Text = Localization.GetString("And.Text", LocalResourceFile);
            _rblOperator.Items[1].Text = Localization.GetString("Or.Text", LocalResourceFile);        
        }

		private void InitializeComponent()
		{
            Load += new System.EventHandler(this.Page_Load);
            _lnkSave.Click += new System.EventHandler(lnkSave_Click);

		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// When ASP.NET AJAX is available, registers the roles web service in this control's folder
		/// with the page's script manager so client script can call it.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                var scriptManager = System.Web.UI.ScriptManager.GetCurrent(Page);
                var svcRef = new System.Web.UI.ServiceReference();
                svcRef.Path = this.ControlPath + "UMS_RolesService.asmx";
                scriptManager.Services.Add(svcRef);
            }

			// Values are loaded only on the first request, so postbacks keep what the user
			// entered.
			if (!IsPostBack)
			{
                LoadFromResource();
                Permission p = new Permission();
                Permission GridSettings = p.LoadPermission(this.PortalId);
                _txtHeight.Text = GridSettings.GridHeight.ToString();
                _txtWidth.Text = GridSettings.GridWidth.ToString();
                _txtPageSize.Text = GridSettings.GridPageSize.ToString();
                _rblOperator.SelectedValue = GridSettings.RolesOperator;
                // Boolean.Parse throws unless the stored setting reads True or False, in any case.
                _chkEditProfileVisibility.Checked = Boolean.Parse(Utils.GetModuleSettings(Consts._ms_Follow_Profile_Visibility, moduleSettings));
			}
		}

        /// <summary>
        /// int.Parse throws on empty or non-numeric input, so an invalid field stops the save
        /// before anything is written.
        /// </summary>
        protected void lnkSave_Click(object sender, System.EventArgs e)
        {
            Permission p = new Permission();
            Permission GridSettings = p.LoadPermission(this.PortalId);
            GridSettings.GridWidth = int.Parse(_txtWidth.Text);
            GridSettings.GridHeight = int.Parse(_txtHeight.Text);
            GridSettings.GridPageSize = int.Parse(_txtPageSize.Text);
            GridSettings.RolesOperator = _rblOperator.SelectedValue;
            GridSettings.SavePermission(this.PortalId);
            DotNetNuke.Entities.Modules.ModuleController objModules = new DotNetNuke.Entities.Modules.ModuleController();
            objModules.UpdateModuleSetting(moduleID, Consts._ms_Follow_Profile_Visibility, _chkEditProfileVisibility.Checked.ToString());
            ModuleController.SynchronizeModule(this.ModuleId);
            _lblGlobalsSaved.Visible = true;
        }

		#endregion
	}
}
