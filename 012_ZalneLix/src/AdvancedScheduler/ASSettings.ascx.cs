/*
 * Lets an editor set the address that receives scheduler error emails. The value is kept in the
 * module setting EmailForErrorsNotify, which ASHelper reads when an action fails; an empty value
 * turns those emails off.
 */
using System;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Common;

namespace ZalneLix.AdvancedScheduler
{
	/// <summary>
	/// Settings for the e-mail address that is notified of scheduler errors.
	/// </summary>
	public class ASSettings : ModuleSettingsBase
	{
		protected System.Web.UI.WebControls.TextBox txtEmail;
		protected System.Web.UI.WebControls.LinkButton cmdUpdate;
		protected System.Web.UI.WebControls.LinkButton cmdCancel;

		#region Event Handlers

		/// <summary>
		/// Page_Load runs when the control is loaded
		/// </summary>
		private void Page_Load(System.Object sender, System.EventArgs e)
		{
			// Loaded only on first display, so a posted edit is not overwritten before
			// cmdUpdate_Click reads it.
			if (!Page.IsPostBack)
			{
				if (ModuleSettings["EmailForErrorsNotify"] != null)
				{
					txtEmail.Text = (string)ModuleSettings["EmailForErrorsNotify"];
				}
			}
		}

		/// <summary>
		/// cmdCancel_Click runs when the cancel button is clicked
		/// </summary>
		private void cmdCancel_Click(System.Object sender, System.EventArgs e)
		{
			Response.Redirect(Globals.NavigateURL(), true);
		}

		/// <sumary>
		/// cmdUpdate_Click runs when the update buttun is clicked
		/// </summary>
		private void cmdUpdate_Click(System.Object sender, System.EventArgs e)
		{
			ModuleController objModules = new ModuleController();
			// Stores the text as typed, and the redirect then returns to the module's page.
			objModules.UpdateModuleSetting(ModuleId, "EmailForErrorsNotify", txtEmail.Text);
			Response.Redirect(Globals.NavigateURL(), true);
		}

		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// OnInit runs when the control is initialized and sets up the event handler code
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			// 这个控件通过'ASP.net Web窗体设计器'控件被设计
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// InitializeComponent inializes all the event handlers and inits the element states
		/// </summary>
		private void InitializeComponent()
		{
			cmdUpdate.Click += new System.EventHandler(this.cmdUpdate_Click);
			cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion
	}
}
