/*
 * Adds or edits one stored query, identified by the QueryId request parameter. Load parses that
 * parameter on every request and falls back to the null integer sentinel when it is missing or
 * invalid. On the first request it also fills the form from the stored record. Update validates
 * the name and description lengths and rejects a name used by another query. It then updates or
 * inserts the record and redirects to the module's main view.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Security;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;


namespace ZalneLix.QueryManager
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The QueryManagerEdit Control is used to add/edit stored queries.
    /// </summary>
    /// <remarks>
    /// </remarks>
    /// -----------------------------------------------------------------------------

    public class QueryManagerEdit : PortalModuleBase
    {

        #region Controls declarations

        protected LinkButton cmdUpdate;
        protected TextBox tbxQueryText;
        protected Panel pnlMessage;
        protected TextBox tbxQueryName;
        protected TextBox tbxQueryDescription;
        protected LinkButton cmdCancel;

        #endregion

        #region Private Members

        private Business.QueryManagerController _qCtl = null;

        /// <summary>
        /// Read from the request on every Load. The null integer sentinel means a new query is
        /// being added.
        /// </summary>
        private int _queryId = 0;
        #endregion

        #region Event Handlers
        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            _qCtl = new Business.QueryManagerController();

            try
            {
                // Int32.Parse throws on a missing (null) or non-numeric parameter, and the catch
                // turns both into the sentinel, so the form opens empty for adding.
                _queryId = Int32.Parse(Request.Params["QueryId"]);
            }
            catch
            {
                _queryId = Null.NullInteger;
            }
            if (!(Page.IsPostBack))
            {
                // load content			
                if (_queryId != Null.NullInteger)
                {
                    // A missing record leaves the fields empty, but _queryId stays set, so saving
                    // later calls Update with that id.
                    Business.QueryManagerInfo _qInfo = _qCtl.GetItem(_queryId);
                    if (_qInfo != null)
                    {
                        tbxQueryName.Text = _qInfo.Name;
                        tbxQueryText.Text = _qInfo.Query;
                        tbxQueryDescription.Text = _qInfo.Description;
                    }
                }
            }

        }

        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);
        }

        private void cmdUpdate_Click(object sender, System.EventArgs e)
        {
            string _strName;
            string _strDescription;

            // Validation uses the trimmed values. The name is saved trimmed, while the description
            // saved below is the box text as entered.
            _strName = tbxQueryName.Text.Trim();
            _strDescription = tbxQueryDescription.Text.Trim();

            Business.QueryManagerInfo _qInfo = new Business.QueryManagerInfo();

            // Limits: the trimmed name must be 1 to 50 characters and the trimmed description at
            // most 2000.
            if ((_strName.Length == 0))
            {
                ShowErrorMessage(Localization.GetString("InvalidQueryName", LocalResourceFile));
                return;
            }
            else if (_strName.Length > 50)
            {
                ShowErrorMessage(Localization.GetString("QueryNameTooLong", LocalResourceFile));
                return;
            }
            else if (_strDescription.Length > 2000)
            {
                ShowErrorMessage(Localization.GetString("QueryDescriptionTooLong", LocalResourceFile));
                return;
            }

            //Check duplicates
            if ((_qInfo = _qCtl.GetItemByName(_strName)) != null)
            {
                if ((_qInfo.QueryId != _queryId))
                {
                    ShowErrorMessage(Localization.GetString("QueryWithThisNameAlreadyExists", LocalResourceFile));
                    return;
                }
            }


            // When no record has this name, a new object carries the request id: the sentinel when
            // adding, or the existing id when an edited query is renamed.
            if (_qInfo == null)
            {
                _qInfo = new Business.QueryManagerInfo();
                _qInfo.QueryId = _queryId;
            }
            _qInfo.Name = _strName;
            _qInfo.Query = tbxQueryText.Text;
            _qInfo.Description = tbxQueryDescription.Text;

            // The request id, not the record found by name, decides between update and insert.
            if ((_queryId != Null.NullInteger))
            {
                _qCtl.Update(_qInfo);
            }
            else
            {
                _qCtl.Add(_qInfo);
            }

            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);


        }

        /// <summary>
        /// Takes text that is already localised, unlike the editors that pass resource keys.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            pnlMessage.Controls.Add(
                Skin.GetModuleMessageControl(string.Empty, message, ModuleMessage.ModuleMessageType.RedError));
        }




        #endregion

        #region "Web Form Designer Generated Code"
        // This call is required by the Web Form Designer.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.cmdUpdate.Click += new System.EventHandler(this.cmdUpdate_Click);
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }

        #endregion

        #region Optional Interfaces

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }
        #endregion


    }
}
