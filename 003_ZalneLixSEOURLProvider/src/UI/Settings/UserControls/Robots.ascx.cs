/*
 * Builds the text of a robots.txt file from two checkbox lists and lets an administrator save it
 * to, or load it from, a per-portal file named robots_<portal id>.txt in the application root.
 * Page_Load fills the portal list, the folder and control lists and the button captions on the
 * first request only. After that, Generate, Open and Save each work on the shared text box:
 * Generate overwrites it from the current checkbox state, Open replaces it with the file contents,
 * and Save writes it back out. The portal chosen in the dropdown only picks which file is read or
 * written.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;

using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;

using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
  /// <summary>
  ///		Summary description for Robots.
  /// </summary>
  public partial class Robots :  DotNetNuke.Entities.Modules.PortalModuleBase
  {
    #region Controls
    /// <summary>
    /// Items show the folder name with a leading backslash but hold the bare name as their value,
    /// and Generate uses only the value.
    /// </summary>
    protected System.Web.UI.WebControls.CheckBoxList _chkExcludeFolders;
    protected System.Web.UI.WebControls.CheckBoxList _chkExcludeControls;
    protected System.Web.UI.WebControls.Button _btnGenerate;
		protected System.Web.UI.WebControls.TextBox _txtGenerated;
		protected System.Web.UI.WebControls.Button _btnOpen;
    protected System.Web.UI.WebControls.Button _btnSave;
    /// <summary>
    /// The value of each item is a PortalId. Save and Open build the file name from it, so portal 0
    /// maps to robots_0.txt.
    /// </summary>
    protected System.Web.UI.WebControls.DropDownList _ddlPortals;
    #endregion

    #region Event Handlers

    /// <summary>
    /// OnInit event handler.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    override protected void OnInit(EventArgs e)
    {
      // 
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
		
    /// <summary>
    /// Sets up event handlers for the user control.
    /// </summary>
    private void InitializeComponent()
    {
      this.Load += new System.EventHandler(this.page_Load);
      this._btnGenerate.Click += new System.EventHandler(this._btnGenerate_Click);
      this._btnOpen.Click += new System.EventHandler(this._btnOpen_Click);
      this._btnSave.Click += new System.EventHandler(this._btnSave_Click);
    }

    /// <summary>
    /// Writes whatever is in the text box, plus a trailing newline, to the selected portal's file,
    /// replacing any file already there. The confirm dialog attached in page_Load runs before this
    /// postback.
    /// </summary>
    private void _btnSave_Click(object sender, System.EventArgs e)
    {
      string robotsPath = HttpRuntime.AppDomainAppPath + "robots_" + _ddlPortals.SelectedValue + ".txt";

      TextWriter tw = new StreamWriter(robotsPath);
      tw.WriteLine(_txtGenerated.Text);
      tw.Close();    
    }

    private void _btnOpen_Click(object sender, System.EventArgs e)
    {
      string robotsPath = HttpRuntime.AppDomainAppPath + "robots_" + _ddlPortals.SelectedValue + ".txt";

      // If the portal has no saved file yet, the text box keeps its current content.
      if (File.Exists(robotsPath))
      {
        using (StreamReader sr = new StreamReader(robotsPath))
        {
          _txtGenerated.Text = sr.ReadToEnd();
          sr.Close();
        }
      }
    }

    /// <summary>
    /// Rebuilds the text from scratch: one wildcard User-agent line, then a Disallow line for each
    /// checked folder, then one for each checked control key. For example, checking only admin and
    /// bin gives "User-agent: *", "Disallow: /admin/", "Disallow: /bin/".
    /// </summary>
    private void _btnGenerate_Click(object sender, System.EventArgs e)
    {
      var sb = new StringBuilder();

      sb.AppendLine("User-agent: *");

      foreach (ListItem li in _chkExcludeFolders.Items)
      {
        if (li.Selected)
        {
          sb.AppendLine(string.Format("Disallow: /{0}/", li.Value));
        }
      }

      foreach (ListItem li in _chkExcludeControls.Items)
      {
        if (li.Selected)
        {
          // Control keys are turned into the URL DotNetNuke's NavigateURL builds for that key,
          // rather than written as plain paths.
          sb.AppendLine(string.Format("Disallow: {0}", DotNetNuke.Common.Globals.NavigateURL(li.Value)));
        }
      }

      // Only the text box changes; nothing reaches disk until Save is clicked.
      _txtGenerated.Text = sb.ToString();
    }
    #endregion

    private void page_Load(object sender, System.EventArgs e)
    {

      // Binding happens once per page visit. On postbacks the lists keep their checked state from
      // view state, so re-binding would add duplicate items and reset the user's choices.
      if (!Page.IsPostBack)
      {
        // The button's client click returns the result of confirm, so cancelling the dialog stops
        // the postback and Save_Click never runs.
        _btnSave.Attributes.Add("OnClick", "javascript:return confirm('" + Localization.GetString("btnSaveConfirmation", this.LocalResourceFile) + "');");
        bindPortals();
        bindExcludeFolders();
        bindExcludeControls();
        localizeControls();
      }
    }

    private void localizeControls()
    {
      _btnGenerate.Text = Localization.GetString("_btnGenerate", this.LocalResourceFile);
      _btnSave.Text = Localization.GetString("_btnSave", this.LocalResourceFile);
      _btnOpen.Text = Localization.GetString("_btnOpen", this.LocalResourceFile);
    }
		#region Bind
    /// <summary>
    /// Adds four control keys, all checked by default.
    /// </summary>
    private void bindExcludeControls()
    {
      ArrayList commonControls = new ArrayList();
      commonControls.Add("Login");
      commonControls.Add("Register");
      commonControls.Add("Terms");
      commonControls.Add("Privacy");

      foreach (string controlName in commonControls)
      {
        ListItem li = new ListItem(controlName, controlName);
        li.Selected = true;
        _chkExcludeControls.Items.Add(li);
      }
    }

    /// <summary>
    /// Adds seventeen common folder names, all checked by default, so a first Generate disallows
    /// every one of them.
    /// </summary>
    private void bindExcludeFolders()
    {
      ArrayList commonFolders = new ArrayList();
      commonFolders.Add("admin");
      commonFolders.Add("App_Browsers");
      commonFolders.Add("App_Code");
      commonFolders.Add("App_Data");
      commonFolders.Add("App_GlobalResources");
      commonFolders.Add("bin");
      commonFolders.Add("Components");
      commonFolders.Add("Config");
      commonFolders.Add("controls");
      commonFolders.Add("DesktopModules");
      commonFolders.Add("Documentation");
      commonFolders.Add("images");
      commonFolders.Add("Install");
      commonFolders.Add("js");
      commonFolders.Add("Portals");
      commonFolders.Add("Providers");
      commonFolders.Add("Resources");

      foreach (string folderName in commonFolders)
      {
        ListItem li = new ListItem("\\" + folderName, folderName);
        li.Selected = true;
        _chkExcludeFolders.Items.Add(li);
      }
    }

    /// <summary>
    /// Superusers get every portal from UtilsConfig.GetPortals. Other users get only the portals
    /// where GetUserRole finds them in that portal's administrator role. The current portal is then
    /// preselected and written to the session.
    /// </summary>
    private void bindPortals()
    {
    PortalController controller		    = new PortalController();
    RoleController roleController       = new RoleController();


    ArrayList portalList = UtilsConfig.GetPortals();
    ArrayList userPortalList = new ArrayList();

    if (!this.UserInfo.IsSuperUser)
    {
      foreach (PortalInfo portal in portalList)
      {
        DotNetNuke.Entities.Users.UserRoleInfo userPortalRole = roleController.GetUserRole(portal.PortalID, UserId, portal.AdministratorRoleId);
        if (userPortalRole != null)
        {
          userPortalList.Add(portal);
        }
      }
    }
    else
    {
      userPortalList = portalList;
    }

      _ddlPortals.DataSource	    = userPortalList;
      _ddlPortals.DataTextField	  = "PortalName";
      _ddlPortals.DataValueField	= "PortalId";
      _ddlPortals.DataBind();
      
      // If the current portal is not in the filtered list, the dropdown keeps its default first
      // item and the session value is left untouched.
      var portalLi = _ddlPortals.Items.FindByValue(PortalId.ToString());
      if (portalLi != null)
      {
          portalLi.Selected	= true;
          selectedPortalID = PortalId;
      }
    }
    #endregion

    #region IDs

   /// <summary>
   /// Reads the session value first and falls back to the dropdown only when the session has none.
   /// The setter replaces the stored string. The same session key is used by the ViewState control.
   /// </summary>
   private int selectedPortalID
    {
      get 
      {
        if(Session["SEOPSPortalID"] == null) 
        {
          return int.Parse(_ddlPortals.SelectedValue); 
        }
        else 
        {
          return int.Parse(Session["SEOPSPortalID"].ToString()); 
        }
      }
      set 
      { 
        if(Session["SEOPSPortalID"] != null) 
        {
          Session.Remove("SEOPSPortalID"); 
        }
        Session.Add("SEOPSPortalID", value.ToString());
      }
    }
    #endregion
  }
}
