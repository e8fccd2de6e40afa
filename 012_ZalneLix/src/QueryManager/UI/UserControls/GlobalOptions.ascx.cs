/*
 * Lets an administrator view and change one global module setting, the error notification email
 * address, stored through QM.Tools.GlobalSettingsController. The value is loaded only on the first
 * request, so a postback keeps the text the user typed. Clicking update saves it when page
 * validation passes. Load and save errors are logged and shown as module messages.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

namespace ZalneLix.QueryManager.UI.UserControls
{
	/// <summary>
	///		Global settings of the module.
	/// </summary>
	public class GlobalOptions : PortalModuleBase
	{
		#region Controls
		protected Label lblSettingsInfo;
		protected UserControl lblEmailForErrorsNotify;
		protected TextBox _txtEmailForErrorsNotify;
		protected LinkButton _lnkUpdate;
		#endregion

		#region Event Handlers

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}


		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			_lnkUpdate.Click += new System.EventHandler(_lnkUpdate_Click);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				if (!Page.IsPostBack)
				{
					loadSettings();
				}
			}
			catch (Exception exc) //Module failed to load
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		private void loadSettings()
		{
			try
			{
				// The setting is read under the same key that updateSetting writes.
				_txtEmailForErrorsNotify.Text = QM.Tools.GlobalSettingsController.GetSettingValue("EmailForErrorsNotify");

			}
			catch (Exception ex)
			{
				Exceptions.LogException(ex);
				Skin.AddModuleMessage(this, ex.Message, ModuleMessage.ModuleMessageType.RedError);
			}
		}

		private void updateSetting()
		{
			// Saving is skipped when any validator on the page fails, and no message is shown.
			if (!Page.IsValid)
				return;

			try
			{
				QM.Tools.GlobalSettingsController.
					SetSettingValue("EmailForErrorsNotify", _txtEmailForErrorsNotify.Text);

				Skin.
					AddModuleMessage(this,
					Localization.GetString("SavedOK.Text", LocalResourceFile),
					ModuleMessage.ModuleMessageType.GreenSuccess);
			}
			catch (Exception ex)
			{
				Exceptions.LogException(ex);
				Skin.AddModuleMessage(this, ex.Message, ModuleMessage.ModuleMessageType.RedError);

			}

		}

		protected void _lnkUpdate_Click(object sender, System.EventArgs e)
		{
			updateSetting();
		}
		#endregion

	}
}
