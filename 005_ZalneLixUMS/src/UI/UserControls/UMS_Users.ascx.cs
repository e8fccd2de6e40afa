/*
 * Lists a portal's users in a ComponentArt grid whose search fields, search operators and columns
 * come from a template stored as a .tpl file on disk. On the first request Page_Load creates a
 * Default template if the template folder is missing, then fills the template and portal lists.
 * After that, bindTemplate loads the selected template and rebinds the operators, the three search
 * rows, the grid columns and any predefined search. Changing the template or the portal repeats
 * the template or portal part of that binding. Template settings are pipe-terminated tokens
 * prefixed with "p{portalId}_", and the selected portal, current template and tree roles are
 * shared through Session.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Services;
using DotNetNuke.Security.Roles;
using System.Web.Security;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Framework;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;

namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// Derives from PortalModuleBase, which supplies the PortalId, UserId, UserInfo and
    /// LocalResourceFile used throughout.
    /// </summary>
    public class UMS_Users : DotNetNuke.Entities.Modules.PortalModuleBase
    {

        #region Private members

        /// <summary>
        /// Its SelectedValue is parsed as an integer portal ID in bindSearch and built into the
        /// token prefixes in bindColumns, so it must hold a numeric value before any binding runs.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList _ddlPortals;
        protected System.Web.UI.WebControls.DropDownList _ddlTemplates;
        /// <summary>
        /// Rows 1 to 3 (ddSearchN, ddOperatorN, txtSearchN) match index N in bindSearch,
        /// Search{N}Fields, SearchOperators{N} and the Nth part of a predefined search.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddSearch1;
        protected System.Web.UI.WebControls.DropDownList ddOperator1;
        protected System.Web.UI.WebControls.DropDownList ddPropValue1;
        protected System.Web.UI.WebControls.TextBox txtSearch1;
        protected System.Web.UI.WebControls.DropDownList ddSearch2;
        protected System.Web.UI.WebControls.DropDownList ddOperator2;
        protected System.Web.UI.WebControls.DropDownList ddPropValue2;
        protected System.Web.UI.WebControls.TextBox txtSearch2;
        protected System.Web.UI.WebControls.DropDownList ddSearch3;
        protected System.Web.UI.WebControls.DropDownList ddOperator3;
        protected System.Web.UI.WebControls.DropDownList ddPropValue3;
        protected System.Web.UI.WebControls.TextBox txtSearch3;
        protected System.Web.UI.WebControls.HyperLink cmdCalendar1;
        protected System.Web.UI.WebControls.HyperLink cmdCalendar2;
        protected System.Web.UI.WebControls.HyperLink cmdCalendar3;
        protected System.Web.UI.WebControls.HyperLink _hypSelectAll;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdPortal;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid _grdUsers;
        protected System.Web.UI.WebControls.HyperLink _lnkSelectAll;
        protected System.Web.UI.WebControls.HyperLink _hypUnselectAll;
        /// <summary>
        /// Holds the selected portal ID for the client side; it is set on first load and again on
        /// every portal change.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField _hfCurrPortalID;
        protected System.Web.UI.UpdatePanel _upUsers;
        protected System.Web.UI.HtmlControls.HtmlTable _tblTrial;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Everything below the postback check runs only on the first request; on postbacks the
        /// change handlers do the rebinding.
        /// </summary>
        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            // The web service reference is added on every request, postbacks included, because it
            // runs before the early return.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
                System.Web.UI.ScriptManager sm = System.Web.UI.ScriptManager.GetCurrent(this.Page);
                System.Web.UI.ServiceReference service = new System.Web.UI.ServiceReference(this.ControlPath + "UMS_UsersService.asmx");
                sm.Services.Add(service);
            }

            _grdUsers.AppKey = "YOUR_COMPONENTART_APP_KEY";

            if (Page.IsPostBack == true)
            {
                return;
            }

            // The null check comes before the cast because unboxing a missing session value to
            // bool would throw.
            if (Session["DNNMUMS_IsTrial"] != null && (bool)Session["DNNMUMS_IsTrial"])
            {
                _tblTrial.Visible = true;
            }

            // Must run before bindTemplate, because it fills _ddlTemplates and selects "Default",
            // which bindTemplate then reads.
            BindTemplates();

            cmdCalendar1.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtSearch1);
            cmdCalendar1.Text = "<img src='" + this.ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            cmdCalendar2.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtSearch2);
            cmdCalendar2.Text = "<img src='" + this.ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            cmdCalendar3.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtSearch3);
            cmdCalendar3.Text = "<img src='" + this.ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";

            // Changing any search field calls the client function CheckCal.
            ddSearch1.Attributes.Add("onchange", "CheckCal();");
            ddSearch2.Attributes.Add("onchange", "CheckCal();");
            ddSearch3.Attributes.Add("onchange", "CheckCal();");

            _hypSelectAll.Attributes.Add("onclick", "SelectCheckBoxes(true);");
            _hypUnselectAll.Attributes.Add("onclick", "SelectCheckBoxes(false);");

            // The portal list is filled and selected before bindTemplate, since bindSearch parses
            // _ddlPortals.SelectedValue.
            Utils.BindPortals(_ddlPortals);
            _ddlPortals.SelectedValue = PortalId.ToString();
            _hfCurrPortalID.Value = PortalId.ToString();

            // Only super users see the portal selector; other users stay on their own portal.
            tdPortal.Visible = UserInfo.IsSuperUser;

            bindTemplate(false);
            CurrentTemplate = ZalneLix.UMS.Tools.Template.LoadTemplate(_ddlTemplates.SelectedValue);

            // Clears any checked-user selection left in the session from an earlier visit.
            Session.Remove("DNNMUMS_CheckedUsers");
            ZalneLix.UMS.Tools.Permission p = new Tools.Permission();
            // The grid's size and page size come from the current portal's root permission record.
            ZalneLix.UMS.Tools.Permission rootPerm = p.LoadPermission(PortalId);

            _grdUsers.Width = new System.Web.UI.WebControls.Unit(rootPerm.GridWidth);
            _grdUsers.Height = new System.Web.UI.WebControls.Unit(rootPerm.GridHeight);
            _grdUsers.PageSize = rootPerm.GridPageSize;

        }

        /// <summary>
        /// Caches the new template in the session, then rebinds the operators, search fields,
        /// columns and predefined search for it.
        /// </summary>
        protected void _ddlTemplates_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CurrentTemplate = ZalneLix.UMS.Tools.Template.LoadTemplate(_ddlTemplates.SelectedValue);
            bindTemplate(true);
        }

        /// <summary>
        /// Keeps the selected template but rebinds its search fields and columns for the new
        /// portal; the operators and the predefined search are left as they are.
        /// </summary>
        protected void _ddlPortals_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ZalneLix.UMS.Tools.Template t = ZalneLix.UMS.Tools.Template.LoadTemplate(_ddlTemplates.SelectedValue);
            bindPortalTemplate(t);
            _hfCurrPortalID.Value = _ddlPortals.SelectedValue;
        }

        #endregion

        /// <summary>
        /// The handlers are wired in InitializeComponent before base.OnInit, so they are attached
        /// on every request.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            //Attach the Onkeydown Javascript method
            txtSearch1.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            txtSearch2.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            txtSearch3.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");

            base.OnInit(e);
            // Guarded so that no template is loaded while the list has no selected value.
            if (!string.IsNullOrEmpty(_ddlTemplates.SelectedValue))
                CurrentTemplate = ZalneLix.UMS.Tools.Template.LoadTemplate(_ddlTemplates.SelectedValue);
        }

        /// <summary>
        /// Page_Load runs only through this Load subscription, so removing it stops all first-load
        /// binding.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            _ddlTemplates.SelectedIndexChanged += new System.EventHandler(this._ddlTemplates_SelectedIndexChanged);
            _ddlPortals.SelectedIndexChanged += new System.EventHandler(this._ddlPortals_SelectedIndexChanged);

        }


        #region Private methods

        /// <summary>
        /// The field name swaps each space for three underscores, so "User Name" binds to
        /// "User___Name", while the heading text is localized from the original name. A width of
        /// zero or less keeps the default width. The column is returned so that callers can change
        /// it, as bindColumns does to hide "id".
        /// </summary>
        private GridColumn AddColumnsToGrid(string colName, GridLevel level, int width)
        {
            var fldName = colName.Replace(" ", "___");
            GridColumn col = new GridColumn();

            col.DataField = fldName;
            col.HeadingText = Utils.GetColumnLocalized(colName, PortalId);
            col.TextWrap = true;

            if (width > 0)
                col.Width = width;

            col.AllowGrouping = InheritBool.True;
            col.IsSearchable = true;
            col.AllowHtmlContent = InheritBool.False;

            level.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// If the template folder is missing, builds and saves a Default template covering every
        /// portal. For example, portal 0 whose "Registered Users" role has ID 1 adds "p0_r1|" to
        /// IncludeRoles and "p0_vis_User Name|p0_vis_Display Name|p0_vis_Email|" to VisibleColumns.
        /// A portal without that role gets only the columns.
        /// </summary>
        public void BindTemplates()
        {
            var tplPath = MapPath(ZalneLix.UMS.Tools.Consts._path_Templates);

            if (!Directory.Exists(tplPath))
            {
                ZalneLix.UMS.Tools.Template t = new ZalneLix.UMS.Tools.Template();
                DotNetNuke.Entities.Portals.PortalController pc = new DotNetNuke.Entities.Portals.PortalController();
                ArrayList arrPortals = pc.GetPortals();
                RoleController rc = new RoleController();
                foreach (DotNetNuke.Entities.Portals.PortalInfo p in arrPortals)
                {
                    var registeredRole = rc.GetRoleByName(p.PortalID, "Registered Users");
                    if (registeredRole != null)
                        t.IncludeRoles += "p" + p.PortalID + "_r" + registeredRole.RoleID + "|";

                    t.VisibleColumns += "p" + p.PortalID + "_vis_User Name|";
                    t.VisibleColumns += "p" + p.PortalID + "_vis_Display Name|";
                    t.VisibleColumns += "p" + p.PortalID + "_vis_Email|";
                }
                t.SaveTemplate("Default");

            }

            //Fill the available templates from disk.

            string[] files;
            ZalneLix.UMS.Tools.Template tmp;

            // Only *.tpl files are listed, and each file name without its extension is both the
            // list text and the key passed to LoadTemplate.
            files = Directory.GetFiles(tplPath, "*.tpl");

            ArrayList arrTmpls = new ArrayList();

            foreach (string f in files)
            {
                tmp = ZalneLix.UMS.Tools.Template.LoadTemplate(Path.GetFileNameWithoutExtension(f));

                // A template is offered only if it grants access to the current user, or if that
                // user is a super user.
                if (tmp.CheckPermissionAccess(UserInfo.UserID, UserInfo.PortalID) || UserInfo.IsSuperUser)
                {
                    arrTmpls.Add(new System.Web.UI.WebControls.ListItem(Path.GetFileNameWithoutExtension(f), Path.GetFileNameWithoutExtension(f)));
                }

            }

            _ddlTemplates.DataSource = arrTmpls;
            _ddlTemplates.DataBind();

            Utils.ddlSelectItem(_ddlTemplates, "Default");

            // Pushes the refreshed list to the client through the update panel.
            _upUsers.Update();
        }

        /// <summary>
        /// Lets other code force the users update panel to re-render.
        /// </summary>
        public void Refresh()
        {
            _upUsers.Update();
        }

        /// <summary>
        /// Fills one search field list with the selected portal's profile properties. If the
        /// template's string for this index contains any "p{portal}_s" token, only properties with
        /// the exact token "p{portal}_s{index}_{value}|" are kept; otherwise every property is
        /// kept. For example, portal 0, index 2 and fields "p0_s2_Email|" keep only Email. The
        /// trailing pipe stops "Email" from matching a token such as "p0_s2_EmailX|".
        /// </summary>
        private void bindSearch(System.Web.UI.WebControls.ListControl ddlSearch, ZalneLix.UMS.Tools.Template tmpl, int index)
        {
            // Int32.Parse throws if the portal list's selected value is not an integer.
            int currPortalID = Int32.Parse(_ddlPortals.SelectedValue);
            ddlSearch.Items.Clear();
            ArrayList tmplPortalProps = Utils.GetProfileProperties(currPortalID);

            string fields = string.Empty;

            // An index outside 1 to 3 leaves fields empty, so every property and all three status
            // items are offered.
            switch (index)
            {
                case 1:
                    {
                        fields = tmpl.Search1Fields;
                        break;
                    }
                case 2:
                    {
                        fields = tmpl.Search2Fields;
                        break;
                    }
                case 3:
                    {
                        fields = tmpl.Search3Fields;
                        break;
                    }
            }

            foreach (System.Web.UI.WebControls.ListItem it in tmplPortalProps)
            {
                if (fields.Contains("p" + currPortalID + "_s"))
                {
                    if (!fields.Contains("p" + currPortalID + "_s" + index + "_" + it.Value + "|"))
                        continue;
                }
                ddlSearch.Items.Add(it);
            }

            // The three status flags follow the same rule: they are added when the template lists
            // no fields for this portal, or when it names the flag for this index.
            if (!fields.Contains("p" + currPortalID + "_s") || fields.Contains("p" + currPortalID + "_s" + index + "_IsDeleted|"))
                ddlSearch.Items.Add(new System.Web.UI.WebControls.ListItem("Is Deleted", "IsDeleted"));
            if (!fields.Contains("p" + currPortalID + "_s") || fields.Contains("p" + currPortalID + "_s" + index + "_IsAuthorized|"))
                ddlSearch.Items.Add(new System.Web.UI.WebControls.ListItem("Is Authorized", "IsAuthorized"));
            if (!fields.Contains("p" + currPortalID + "_s") || fields.Contains("p" + currPortalID + "_s" + index + "_IsLocked|"))
                ddlSearch.Items.Add(new System.Web.UI.WebControls.ListItem("Is Locked", "IsLocked"));
        }

        /// <summary>
        /// Each of the three operator lists gets keys Operator1 to Operator14 with localized text.
        /// An empty operator string for a row means all 14 are shown. Otherwise only listed keys
        /// are shown, and the trailing pipe keeps "Operator1|" from matching Operator11.
        /// </summary>
        private void bindOperator(ZalneLix.UMS.Tools.Template tmpl)
        {
            ddOperator1.Items.Clear();
            ddOperator2.Items.Clear();
            ddOperator3.Items.Clear();

            for (int i = 1; i <= 14; i++)
            {
                if (tmpl.SearchOperators1.Contains("Operator" + i + "|") || string.IsNullOrEmpty(tmpl.SearchOperators1))
                    ddOperator1.Items.Add(new System.Web.UI.WebControls.ListItem(DotNetNuke.Services.Localization.Localization.GetString("Operator" + i + ".Text", this.LocalResourceFile), "Operator" + i));

                if (tmpl.SearchOperators2.Contains("Operator" + i + "|") || string.IsNullOrEmpty(tmpl.SearchOperators2))
                    ddOperator2.Items.Add(new System.Web.UI.WebControls.ListItem(DotNetNuke.Services.Localization.Localization.GetString("Operator" + i + ".Text", this.LocalResourceFile), "Operator" + i));

                if (tmpl.SearchOperators3.Contains("Operator" + i + "|") || string.IsNullOrEmpty(tmpl.SearchOperators3))
                    ddOperator3.Items.Add(new System.Web.UI.WebControls.ListItem(DotNetNuke.Services.Localization.Localization.GetString("Operator" + i + ".Text", this.LocalResourceFile), "Operator" + i));

            }


        }

        private void bindTemplate(bool isTemplateChangeCall)
        {
            // Reloads the template from the dropdown rather than from the session copy, and
            // publishes its tree roles through the session.
            ZalneLix.UMS.Tools.Template tmpl = ZalneLix.UMS.Tools.Template.LoadTemplate(_ddlTemplates.SelectedValue);
            Session[ZalneLix.UMS.Tools.Consts._sess_TreeRoles] = tmpl.TreeRoles;

            // Operators and search fields are bound before the predefined values are selected, so
            // the items already exist when they are chosen.
            bindOperator(tmpl);

            bindPortalTemplate(tmpl);


            // The predefined search is applied only when Allow_PredefSearch is exactly "1".
            if (tmpl.Allow_PredefSearch == "1")
            {
                string search1 = null;
                string search2 = null;
                string search3 = null;

                string txt1 = null;
                string txt2 = null;
                string txt3 = null;

                string operator1 = null;
                string operator2 = null;
                string operator3 = null;

                int val1 = 0;
                int val2 = 0;
                int val3 = 0;

                // Only the first three pipe-separated parts are used, one per search row, and any
                // further parts are ignored. With two parts, row 3's field, operator and text are
                // given null.
                string[] parts = tmpl.PredefSearch.Split('|');

                for (int i = 0; i < parts.Length; i++)
                {

                    switch (i)
                    {
                        case 0:
                            {
                                Utils.SetSearchVariablesForPredefTemplate(parts[i], ref search1, ref txt1, ref operator1, ref val1);
                                break;
                            }
                        case 1:
                            {
                                Utils.SetSearchVariablesForPredefTemplate(parts[i], ref search2, ref txt2, ref operator2, ref val2);
                                break;
                            }
                        case 2:
                            {
                                Utils.SetSearchVariablesForPredefTemplate(parts[i], ref search3, ref txt3, ref operator3, ref val3);
                                break;
                            }
                    }
                }

                Utils.ddlSelectItem(ddSearch1, search1);
                Utils.ddlSelectItem(ddSearch2, search2);
                Utils.ddlSelectItem(ddSearch3, search3);

                Utils.ddlSelectItem(ddOperator1, operator1);
                Utils.ddlSelectItem(ddOperator2, operator2);
                Utils.ddlSelectItem(ddOperator3, operator3);


                txtSearch1.Text = txt1;
                txtSearch2.Text = txt2;
                txtSearch3.Text = txt3;
            }

        }

        /// <summary>
        /// Records the selected portal in the session before rebinding the three search lists and
        /// the grid columns.
        /// </summary>
        private void bindPortalTemplate(ZalneLix.UMS.Tools.Template tmpl)
        {
            Session["DNNMUMS_CurrentPortalID"] = _ddlPortals.SelectedValue;


            bindSearch(ddSearch1, tmpl, 1);
            bindSearch(ddSearch2, tmpl, 2);
            bindSearch(ddSearch3, tmpl, 3);


            bindColumns(tmpl);
        }

        /// <summary>
        /// Rebuilds the grid's only level from scratch each time, with fixed CSS classes and sort
        /// images, keyed on the "id" field. The columns are added in this order: checkbox, Edit
        /// (only with the UsersEdit permission or super user), Roles, hidden id, then the
        /// template's visible columns.
        /// </summary>
        private void bindColumns(ZalneLix.UMS.Tools.Template tmpl)
        {
            var lvl = _grdUsers.Levels[0];
            _grdUsers.Levels.Clear();
            lvl = new GridLevel
            {
                AllowGrouping = false,
                DataKeyField = "id",
                SortedDataCellCssClass = "SortedDataCell",
                DataCellCssClass = "DataCell",
                HeadingTextCssClass = "HeadingCellText",
                SortAscendingImageUrl = "asc.gif",
                HeadingCellCssClass = "HeadingCell",
                ColumnReorderIndicatorImageUrl = "reorder.gif",
                HeadingCellHoverCssClass = "HeadingCellHover",
                SortImageWidth = 10,
                SortDescendingImageUrl = "desc.gif",
                HeadingRowCssClass = "HeadingRow",
                SortImageHeight = 19,
                TableHeadingCssClass = "GridHeader",
                RowCssClass = "Row",
                HeadingCellActiveCssClass = "HeadingCellActive"
            };

            _grdUsers.Levels.Add(lvl);
            lvl.Columns.Clear();


            GridColumn c = new GridColumn();

            c.DataType = typeof(bool);
            c.ColumnType = GridColumnType.CheckBox;
            c.AllowEditing = InheritBool.False;
            c.AllowSorting = InheritBool.True;
            c.Width = 25;

            lvl.Columns.Add(c);

            ZalneLix.UMS.Tools.Permission p = new ZalneLix.UMS.Tools.Permission();
            ZalneLix.UMS.Tools.Permission rootPerm = p.LoadPermission(base.PortalId);

            // The Edit column appears only if the user has the UsersEdit permission on the current
            // portal or is a super user.
            if (rootPerm.GetPermission(ZalneLix.UMS.Tools.Consts.Actions.UsersEdit, this.UserId, this.PortalId) || UserInfo.IsSuperUser)
            {
                GridColumn c1 = new GridColumn();
                c1.AllowHtmlContent = InheritBool.False;
                c1.Align = TextAlign.Center;
                c1.DataField = "Edit";
                c1.Width = 25;
                lvl.Columns.Add(c1);
            }

            GridColumn c2 = new GridColumn();
            c2.AllowHtmlContent = InheritBool.False;
            c2.Align = TextAlign.Center;
            c2.DataField = "Roles";
            lvl.Columns.Add(c2);

            GridColumn col = AddColumnsToGrid("id", lvl, 0);
            col.Visible = false;

            // With portal 0 selected and "p0_vis_Email|p1_vis_City|", only Email is added. The
            // empty string after the last pipe lacks the prefix, so it is skipped.
            string[] outComingFields = tmpl.VisibleColumns.Split('|');
            string portalParse = "p" + _ddlPortals.SelectedValue + "_vis_";

            int num = 0;
            foreach (var s in outComingFields)
            {
                if (s.Contains(portalParse))
                {
                    AddColumnsToGrid(s.Replace(portalParse, ""), lvl, 0);
                    num++;
                }
            }

            // Falls back to the three default columns when the template names none for this
            // portal.
            if (num == 0)
            {
                AddColumnsToGrid("User Name", lvl, 0);
                AddColumnsToGrid("Display Name", lvl, 0);
                AddColumnsToGrid("Email", lvl, 0);

            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Backed by the session, so it is shared by every request in the same session; it returns
        /// null until a value has been set, and setting it replaces any earlier template.
        /// </summary>
        private ZalneLix.UMS.Tools.Template CurrentTemplate
        {
            get
            {
                if (Session["DNNMUMS_CurrentUserTemplate"] == null) return null;

                return (ZalneLix.UMS.Tools.Template)Session["DNNMUMS_CurrentUserTemplate"];
            }

            set
            {
                Session.Add("DNNMUMS_CurrentUserTemplate", value);
            }
        }
        #endregion


    }


}
