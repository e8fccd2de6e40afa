/*
 * Runs a five-step wizard for creating or editing unordered-list sitemap templates, stored as .upl
 * files in the control's templates folder. The current step lives in a hidden field so it survives
 * postbacks. Next and Back move the step, and navigate reloads the selected template, fills that
 * step's fields and shows only that step's table. Going past step 5 writes the template file plus
 * CSS and JavaScript files named after the entered template name, then rebinds the list and
 * returns to step 1. Delete removes the selected template together with its two companion files.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Framework;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using ZalneLix.SEO.SiteMap;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Utils.Templates;
using DotNetNuke.Services.Exceptions;
using System.Reflection;
using ZalneLix.SEO.SiteMap.Utils;

namespace ZalneLix.SEO.SiteMap.UI
{
    /// <summary>
    /// Summary description for ManageUnorderedTemplates.
    /// </summary>
    public class ManageUnorderedTemplates : PortalModuleBase
    {
        #region Private Members

        /// <summary>
        /// Rebuilt from the selected list entry on every navigate call, so nothing in it carries
        /// across postbacks.
        /// </summary>
        private UnorderedListTemplate _objTemplate;

        /// <summary>
        /// Holds the wizard step between postbacks; read and written only through currentStep.
        /// </summary>
        protected HiddenField _hfStep;

        protected ImageButton _imbBack;
        protected ImageButton _imbNext;
        protected LinkButton _lnkBack;
        protected LinkButton _lnkDeleteTemplate;

        protected ListBox _lbxTemplates;

        protected HtmlTable _tblStep1;
        protected HtmlTable _tblStep2;
        protected HtmlTable _tblStep3;
        protected HtmlTable _tblStep4;
        protected HtmlTable _tblStep5;

        protected TextBox _txbTemplateName;

        protected TextBox _txtMainULStyleClass;
        protected TextBox _txtMainStyleClass;
        protected TextBox _txbCss;
        protected TextBox _txtMainULId;
        protected TextBox _txtJavascript;

        /// <summary>
        /// An empty hidden field, as on the first load, counts as step 1.
        /// </summary>
        private int currentStep
        {
            get
            {
                if (!String.IsNullOrEmpty(_hfStep.Value))
                {
                    return Int32.Parse(_hfStep.Value);
                }
                return 1;
            }
            set
            {
                _hfStep.Value = value.ToString();
            }
        }

        #endregion

        #region Override Methods

        #region Web Form Designer generated code

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();

            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.page_Load);
            this._lnkBack.Click += new System.EventHandler(this._lnkBack_Click);
            this._imbNext.Click += new System.Web.UI.ImageClickEventHandler(this._imbNext_Click);
            this._imbBack.Click += new System.Web.UI.ImageClickEventHandler(this._imbBack_Click);
            this._lnkDeleteTemplate.Click += new System.EventHandler(this._lnkDeleteTemplate_Click);
        }

        #endregion

        void _lnkDeleteTemplate_Click(object sender, EventArgs e)
        {
            // "-1" is the new-template entry, which has no files, so only a real selection is
            // deleted. The .upl is read first because it holds the names of the CSS and JavaScript
            // files to remove.
            if (_lbxTemplates.SelectedValue != "-1")
            {
                UnorderedListTemplate template = new UnorderedListTemplate();
                template = (UnorderedListTemplate)UnorderedListTemplate.Deserialize(Server.MapPath(ResolveUrl("templates") + "/" + _lbxTemplates.SelectedValue), template);

                if (System.IO.File.Exists(Server.MapPath(ResolveUrl("templates") + "/" + template.CssClassFileName)))
                {
                    System.IO.File.Delete(Server.MapPath(ResolveUrl("templates") + "/" + template.CssClassFileName));
                }

                if (System.IO.File.Exists(Server.MapPath(ResolveUrl("templates") + "/" + template.JavascriptFileName)))
                {
                    System.IO.File.Delete(Server.MapPath(ResolveUrl("templates") + "/" + template.JavascriptFileName));
                }

                // The template file itself is removed last, after its companions' names have been
                // read from it.
                if (System.IO.File.Exists(Server.MapPath(ResolveUrl("templates") + "/" + _lbxTemplates.SelectedValue)))
                {
                    System.IO.File.Delete(Server.MapPath(ResolveUrl("templates") + "/" + _lbxTemplates.SelectedValue));
                }

            }
            // Rebinding runs in every case, which also resets the selection to the new-template
            // entry.
            bindTemplates();
        }

        #region Event Handlers

        /// <summary>
        /// Page_Load runs when the control is loaded.
        /// </summary>
        private void page_Load(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (DotNetNuke.Framework.AJAX.IsInstalled())
                {
                    DotNetNuke.Framework.AJAX.RegisterScriptManager();
                }

                // Setup and binding run only on the first load; postbacks keep the list from view
                // state and the step from the hidden field.
                if (!Page.IsPostBack)
                {
                    setUI();
                }
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void _imbBack_Click(object sender, ImageClickEventArgs e)
        {
            navigate(false);
        }

        protected void _imbNext_Click(object sender, ImageClickEventArgs e)
        {
            navigate(true);
        }

        private void navigate(bool next)
        {
            if (currentStep == 5)
            {
                // Going forward from step 5 requires a name usable as a file name: an empty name,
                // an invalid file-name character or a backslash keeps the wizard on step 5. Going
                // back from step 5 is never blocked.
                if (next && (String.IsNullOrEmpty(_txbTemplateName.Text) || _txbTemplateName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || _txbTemplateName.Text.Contains("\\")))
                {
                    return;
                }
            }
            // The step changes before the switch, so each case below handles the step being
            // entered, not the one being left.
            if (next)
            {
                currentStep++;
            }
            else
            {
                currentStep--;
            }

            if (_lbxTemplates.SelectedValue != "-1")
            {
                _objTemplate = new UnorderedListTemplate();
                _objTemplate = (UnorderedListTemplate)UnorderedListTemplate.Deserialize(
                                                                        Server.MapPath(ResolveUrl("templates") + "/" + _lbxTemplates.SelectedValue), _objTemplate);

            }
            else
            {
                _objTemplate = new UnorderedListTemplate();
            }

            switch (currentStep)
            {
                case 2:
                    // Coming back into step 2 from step 3 keeps the CSS as edited and leaves the
                    // step-3 fields alone.
                    if (!next)
                    {
                        break;
                    }
                    // A template chosen anew in step 1 brings its own values to step 3.
                    _txtMainStyleClass.Text = String.Empty;
                    _txtMainULId.Text = String.Empty;
                    _txtMainULStyleClass.Text = String.Empty;
                    if (_lbxTemplates.SelectedValue == "-1")
                    {
                        // A new template starts from default_unorder.css in the templates folder.
                        _txbCss.Text = System.IO.File.ReadAllText(
                                                                    Server.MapPath(ResolveUrl("templates") + "/" + "default_unorder.css"));
                    }
                    else
                    {
                        _txbCss.Text = System.IO.File.ReadAllText(
                                                                   Server.MapPath(ResolveUrl("templates") + "/" + _objTemplate.CssClassFileName));
                    }
                    break;
                case 3:
                    // Only empty fields are filled, so values typed earlier survive moving back
                    // and forth. A new template gets "sitemap", "primaryNav" and "col7"; an
                    // existing one gets its saved values.
                    if (String.IsNullOrEmpty(_txtMainStyleClass.Text))
                        _txtMainStyleClass.Text = _lbxTemplates.SelectedValue == "-1" ? "sitemap" : _objTemplate.RootDivClass;
                    if (String.IsNullOrEmpty(_txtMainULId.Text))
                        _txtMainULId.Text = _lbxTemplates.SelectedValue == "-1" ? "primaryNav" : _objTemplate.RootULId;
                    if (String.IsNullOrEmpty(_txtMainULStyleClass.Text))
                        _txtMainULStyleClass.Text = _lbxTemplates.SelectedValue == "-1" ? "col7" : _objTemplate.RootULClass;

                    break;
                case 4:
                    // The JavaScript box is reloaded every time step 4 is entered, including when
                    // coming back from step 5.
                    if (_lbxTemplates.SelectedValue == "-1")
                    {
                        _txtJavascript.Text = "";
                    }
                    else
                    {
                        _txtJavascript.Text = System.IO.File.ReadAllText(
                                                                   Server.MapPath(ResolveUrl("templates") + "/" + _objTemplate.JavascriptFileName));
                    }
                    break;
                // Step 6 is reached only by Next from step 5 after the name check passes. With the
                // name "blue" the files are blue.upl, blue_stylesheet.css and blue_javascript.js;
                // WriteAllText replaces CSS and JavaScript files of those names if they already
                // exist.
                case 6:
                    _objTemplate.RootDivClass = _txtMainStyleClass.Text;
                    _objTemplate.RootULId = _txtMainULId.Text;
                    _objTemplate.RootULClass = _txtMainULStyleClass.Text;
                    _objTemplate.CssClassFileName = _txbTemplateName.Text.Trim() + "_stylesheet.css";
                    _objTemplate.JavascriptFileName = _txbTemplateName.Text.Trim() + "_javascript.js";

                    UnorderedListTemplate.Serialize(Server.MapPath(ResolveUrl("templates") + "/" + _txbTemplateName.Text.Trim() + ".upl"), _objTemplate);
                    //Save the new or edit CSS
                    string path = Server.MapPath(ResolveUrl("templates") + "/" + _objTemplate.CssClassFileName);
                    System.IO.File.WriteAllText(path, _txbCss.Text);
                    //Save the new or edited javascript
                    string JSpath = Server.MapPath(ResolveUrl("templates") + "/" + _objTemplate.JavascriptFileName);
                    System.IO.File.WriteAllText(JSpath, _txtJavascript.Text);


                    bindTemplates();

                    _txbTemplateName.Text = String.Empty;
                    _txtMainStyleClass.Text = String.Empty;
                    _txtMainULId.Text = String.Empty;
                    _txtMainULStyleClass.Text = String.Empty;

                    // Resetting to 1 makes the visibility block below show step 1 with the rebound
                    // list.
                    currentStep = 1;
                    break;

            }
            // Exactly one step table is shown, matching the step just entered.
            _tblStep1.Visible = (currentStep == 1);
            _tblStep2.Visible = (currentStep == 2);
            _tblStep3.Visible = (currentStep == 3);
            _tblStep4.Visible = (currentStep == 4);
            _tblStep5.Visible = (currentStep == 5);

            // The link back to the edit page shows only on step 1, and the Back image is hidden
            // there, so the step never drops below 1.
            _lnkBack.Visible = (currentStep == 1);
            _imbNext.Visible = (currentStep <= 6);
            _imbBack.Visible = (currentStep > 1);
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Load Form
        /// </summary>
        private void setUI()
        {
            // Deleting asks for confirmation in the browser, with a localized prompt, before the
            // postback.
            ClientAPI.AddButtonConfirm(_lnkDeleteTemplate, Localization.GetString("DeleteItem"));

            bindTemplates();
        }

        private void bindTemplates()
        {
            _lbxTemplates.Items.Clear();
            // The list is rebuilt from the .upl files in the folder; the new-template entry with
            // value "-1" is then appended and selected, and that value is what every other method
            // checks for.
            ZalneLix.SEO.SiteMap.Utils.Utils.BindDataFromFolder(_lbxTemplates, Server.MapPath(ResolveUrl("templates")), "upl", false);
            _lbxTemplates.Items.Add(new ListItem(Localization.GetString("NewTemplate", this.LocalResourceFile), "-1"));
            _lbxTemplates.SelectedValue = "-1";
        }

        protected void _lnkBack_Click(object sender, System.EventArgs e)
        {
            // Leaves the wizard for this module's Edit page.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("Edit", "mid=" + ModuleId));
        }

        #endregion
    }
}
