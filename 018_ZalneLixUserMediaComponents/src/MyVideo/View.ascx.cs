/*
 * Shows the video manager for the signed-in user when the portal defines a profile property of the
 * MyVideo data type, and otherwise shows an alert. It also offers one settings action that opens
 * the edit control.
 */
using System;
using DotNetNuke;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Common.Lists;

namespace ZalneLix.UserMediaComponents.MyVideo
{

	public class ViewMyVideo : PortalModuleBase, IActionable
	{
		protected System.Web.UI.WebControls.Label _lblAlert;

		#region Event Handlers

		/// <summary>
		/// Page_Load runs when the control is loaded.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try 
			{       
				string propertyName = null;
				ListController objListController = new ListController();
				ListEntryInfo objList = objListController.GetListEntryInfo("DataType", "MyVideo");
				
				ProfilePropertyDefinitionCollection defs = ProfileController.GetPropertyDefinitionsByPortal(PortalId);
				foreach (ProfilePropertyDefinition definition in defs)
				{
					// If several properties use this data type, the last one in the collection
					// wins; below, only whether a name was found matters.
					if (definition.DataType == objList.EntryID)
					{
						propertyName = definition.PropertyName;
					}
				}

				if(!string.IsNullOrEmpty(propertyName))
				{
					ManageVideos objVideoManager = (ManageVideos)TemplateControl.LoadControl("~/DesktopModules/ZalneLix.UserMediaComponents/MyVideo/ManageVideos.ascx");
					objVideoManager.Value = string.Empty;
					objVideoManager.CurrentUser = UserInfo;
					objVideoManager.ID = "ManageVideos";
					objVideoManager.ProfileControl = false;
					
					// Anonymous visitors (UserId -1) get neither the manager nor the alert.
					if(UserId != -1)
					{
						this.Controls.Add(objVideoManager);
					}
				}
				else
				{
					_lblAlert.Visible = true;
				}
			}
			catch (Exception exc) //Module failed to load
			{
				// A missing list entry or any other error during loading ends up here.
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		#endregion

		#region Optional Interfaces

		public ModuleActionCollection ModuleActions
		{
			get
			{
				ModuleActionCollection Actions = new ModuleActionCollection();
				// The action needs edit access and points to EditUrl(), the module's edit control.
				Actions.Add(GetNextActionID(), Localization.GetString("SettingsAction.Text", LocalResourceFile), ModuleActionType.EditContent, "", "", EditUrl(), false, SecurityAccessLevel.Edit, true, false);
				return Actions;
			}
		}

		#endregion
	}
}
