using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI
{
	/// <summary>
	/// Which kind of client a control renders for: found from the browser (Auto), or forced.
	/// </summary>
	public enum ClientTargetLevel
	{
		Auto,
		Downlevel,
		Uplevel
	}

	/// <summary>
	/// The base of the ComponentArt-style controls: the client target, the application key, a script-safe id
	/// and the script registration the controls share.
	/// </summary>
	public abstract class WebControl : System.Web.UI.WebControls.WebControl
	{
		[DefaultValue(ClientTargetLevel.Auto)]
		public ClientTargetLevel ClientTarget
		{
			get { object target = ViewState["ClientTarget"]; return target == null ? ClientTargetLevel.Auto : (ClientTargetLevel)target; }
			set { ViewState["ClientTarget"] = value; }
		}

		/// <summary>The application key the page gives the control.</summary>
		[DefaultValue("")]
		public string AppKey
		{
			get { object key = ViewState["AppKey"]; return key == null ? string.Empty : (string)key; }
			set { ViewState["AppKey"] = value; }
		}

		/// <summary>The name of the control's client-side object.</summary>
		public string ClientObjectId
		{
			get { return GetSaneId(); }
		}

		/// <summary>The client id with every character that can't stand in a script name turned into '_'.</summary>
		protected string GetSaneId()
		{
			return Regex.Replace(ClientID, "[^A-Za-z0-9_]", "_");
		}

		protected virtual bool IsDownLevel()
		{
			return ClientTarget == ClientTargetLevel.Downlevel;
		}

		/// <summary>Runs in PreRender, after the base's.</summary>
		protected virtual void ComponentArtPreRender(EventArgs e)
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ComponentArtPreRender(e);
		}

		protected void RegisterStartupScript(string key, string script)
		{
			Page.ClientScript.RegisterStartupScript(GetType(), key, script);
		}

		protected string DemarcateClientScript(string script)
		{
			return "<script type=\"text/javascript\">\n//<![CDATA[\n" + script + "\n//]]>\n</script>\n";
		}

		/// <summary>Registers a client script that the control's assembly embeds with the page's ScriptManager.</summary>
		protected void RegisterScriptForAtlas(string scriptName)
		{
			if (GetType().Assembly.GetManifestResourceInfo(scriptName) != null)
			{
				ScriptManager.RegisterClientScriptResource(this, GetType(), scriptName);
			}
		}
	}
}
