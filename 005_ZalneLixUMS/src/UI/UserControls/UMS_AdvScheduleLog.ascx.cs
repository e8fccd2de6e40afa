/*
 * Lists advanced-scheduler entries in a paged grid and lets the user delete one or edit its
 * schedule. Page_Load fills the grid only on the first request, and later handlers call bindLog
 * again after each change. A row's command argument carries the schedule id. Delete removes the
 * entry at once. Edit loads the entry into ctlASEdit, keeps its id in _hfScheduleID and swaps the
 * list panel for the edit panel. Update reads that id back, stores the new config string and
 * enabled flag, works out the next start time and returns to the list.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using ZalneLix.UMS.AdvancedScheduler;
using ZalneLix.UMS.BLL;
using ZalneLix.UMS.Tools;

namespace ZalneLix.UMS.UI.UserControls
{
    public abstract class UMS_AdvScheduleLog : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        protected GridView _grdScheduleLog;
        protected UMS_ASEdit ctlASEdit;
        protected Panel _pnlList;
        protected Panel _pnlEdit;
        protected LinkButton _lnkUpdate;
        protected LinkButton _lnkCancel;
        protected HiddenField _hfScheduleID;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdRefresh;

        /// <summary>
        /// Shared controller used for the row commands and the edit/update path, so every handler
        /// works against the same data access object.
        /// </summary>
        private readonly ASControl _asCtl = new ASControl();

        #region "Event Handlers"

        override protected void OnInit(EventArgs e)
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
            this.Load += new System.EventHandler(this.Page_Load);
            _grdScheduleLog.PageIndexChanging += _grdScheduleLog_PageIndexChanging;
            _grdScheduleLog.RowCommand += _grdScheduleLog_RowCommand;
            _grdScheduleLog.RowDataBound += _grdScheduleLog_RowDataBound;
            _lnkUpdate.Click += _lnkUpdate_Click;
            _lnkCancel.Click += _lnkCancel_Click;
            _cmdRefresh.Click += _cmdRefresh_Click;
        }

        #endregion

        #region "Event Handlers"

        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>

        private void Page_Load(object sender, System.EventArgs e)
        {
            // On postbacks the grid keeps its rows in view state, so the handlers rebind only
            // after they change data.
            if (!Page.IsPostBack)
            {
                bindLog();
            }
        }

        private void bindLog()
        {
            var c = new ASControl();
            _grdScheduleLog.DataSource = c.GetAll();
            _grdScheduleLog.DataBind();
        }

        protected void _grdScheduleLog_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The grid's DataSource is not kept across postbacks, so bindLog sets it again before
            // the new page index is applied; the second DataBind then renders the requested page.
            bindLog();
            _grdScheduleLog.PageIndex = e.NewPageIndex;
            _grdScheduleLog.DataBind();
        }

        protected void _grdScheduleLog_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            var btn = e.Row.FindControl("imbDelete") as ImageButton;
            var lbl = e.Row.FindControl("lblOperation") as Label;

            // Every row that has a delete button gets a client-side confirm prompt with the
            // localized "DeleteItem" text.
            if (btn != null)
                ClientAPI.AddButtonConfirm(btn, Localization.GetString("DeleteItem"));

            //bind operation
            var info = e.Row.DataItem as ASInfo;
            // Header and footer rows carry no data item, so only data rows go on to fill the
            // operation label.
            if (info == null) return;

            var op = string.Empty;

            switch (info.ObjectClassPath)
            {
                case "ZalneLix.UMS.Tools.AdvancedScheduler.AdvScheduledAction":
                    op = "Action Query";
                    var qCtl = new QueryActionsController();
                    // For query actions, ObjectParams must hold the query action's id as an
                    // integer, or int.Parse throws; the action's enum name is added only when that
                    // item exists.
                    var qInfo = qCtl.GetItem(int.Parse(info.ObjectParams));
                    if (qInfo != null)
                    {
                        op += ": " +
                              (Enum.GetName(typeof(Consts.QueryActions), (Consts.QueryActions)qInfo.ActionId));
                    }
                    break;
                case "ZalneLix.UMS.AdvancedScheduler.AdvScheduledExport":
                    op = "File Export";
                    break;
                case "ZalneLix.UMS.AdvancedScheduler.AdvScheduledImport":
                    op = "SQL/LDAP/File Import";
                    break;
            }

            // An unknown ObjectClassPath leaves op empty, so the label shows nothing.
            if (lbl != null) lbl.Text = op;
        }

        protected void _grdScheduleLog_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // The command argument is the schedule id bound into the row's button.
            var li = Convert.ToInt32(e.CommandArgument.ToString());

            switch (e.CommandName)
            {
                case "DeleteLog":
                    _asCtl.Delete(li);
                    bindLog();
                    break;
                case "EditLog":
                    bindEditData(li);
                    navigate(true);
                    break;
            }

        }

        protected void _cmdRefresh_Click(object sender, EventArgs e)
        {
            bindLog();
        }

        #endregion

        #region Functions

        private void bindEditData(int scheduleID)
        {
            var info = _asCtl.GetItem(scheduleID);
            if (info == null) return;

            // The id is kept in a hidden field so that _lnkUpdate_Click can reload the same entry
            // on a later postback.
            _hfScheduleID.Value = scheduleID.ToString();
            ctlASEdit.DoEnabled(info.Enabled);
            ctlASEdit.SetConfig(info.StartingParams);
        }

        protected void _lnkCancel_Click(object sender, EventArgs e)
        {
            navigate(false);
        }

        protected void _lnkUpdate_Click(object sender, EventArgs e)
        {
            // Nothing is saved and the edit panel stays open while the edit control reports
            // invalid input.
            if (!ctlASEdit.IsValid()) return;
            var info = _asCtl.GetItem(int.Parse(_hfScheduleID.Value));

            if (info != null)
            {
                var asParams = ctlASEdit.GetConfig();
                info.StartingParams = asParams;

                var asPCtrl = new ASConfigController();
                asPCtrl.SetFromConfigString(asParams);
                // The next run time comes from the newly entered config string, counted from the
                // current server time, so the changed schedule takes effect from now.
                info.NextStart = asPCtrl.GetNextStart(System.DateTime.Now);
                info.Enabled = ctlASEdit.IsEnabled();
                _asCtl.Update(info);
            }

            navigate(false);
            bindLog();
        }

        /// <summary>
        /// Only one of the two panels is ever shown: true shows the editor, false shows the list.
        /// </summary>
        private void navigate(bool edit)
        {
            _pnlList.Visible = !edit;
            _pnlEdit.Visible = edit;
        }
        #endregion
    }
}
