// Stand-in for Telerik's RadGrid: a data-bound table of its data source's columns with a filter row (a text box
// and a Filter button per column, posting the command "Filter" with the pair (operator "Contains", column)) and a
// pager posting the page index. A postback asks the page for its data again (NeedDataSource) as Telerik does.
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridNeedDataSourceEventArgs : EventArgs
    {
    }

    public class GridPageChangedEventArgs : EventArgs
    {
        private int _newPageIndex;

        public GridPageChangedEventArgs(int newPageIndex)
        {
            _newPageIndex = newPageIndex;
        }

        public int NewPageIndex
        {
            get { return _newPageIndex; }
        }
    }

    public class GridItem : TableRow
    {
    }

    /// <summary>The filter row: one cell a column, by the column's name.</summary>
    public class GridFilteringItem : GridItem
    {
        public TableCell this[string columnUniqueName]
        {
            get
            {
                foreach (TableCell cell in Cells)
                {
                    if ((string)cell.Attributes["data-column"] == columnUniqueName)
                    {
                        return cell;
                    }
                }
                return null;
            }
        }
    }

    public class GridCommandEventArgs : CommandEventArgs
    {
        private GridItem _item;

        public GridCommandEventArgs(GridItem item, string commandName, object commandArgument)
            : base(commandName, commandArgument)
        {
            _item = item;
        }

        public GridItem Item
        {
            get { return _item; }
        }
    }

    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public delegate void GridPageChangedEventHandler(object sender, GridPageChangedEventArgs e);

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridSortExpressionCollection : ArrayList
    {
        /// <summary>The sort expressions as SQL's ORDER BY list ("" when none).</summary>
        public string GetSortString()
        {
            return string.Join(", ", (string[])ToArray(typeof(string)));
        }
    }

    public class GridTableView
    {
        private GridSortExpressionCollection _sortExpressions = new GridSortExpressionCollection();

        public string FilterExpression { get; set; }

        public GridSortExpressionCollection SortExpressions
        {
            get { return _sortExpressions; }
        }
    }

    public class RadGrid : CompositeControl, IPostBackEventHandler
    {
        private GridTableView _masterTableView = new GridTableView();
        private GridFilteringItem _filterItem;

        public event GridNeedDataSourceEventHandler NeedDataSource;
        public event GridPageChangedEventHandler PageIndexChanged;
        public event GridCommandEventHandler ItemCommand;

        public RadGrid()
        {
            PageSize = 10;
        }

        public object DataSource { get; set; }

        public int PageSize { get; set; }

        public bool AllowFilteringByColumn { get; set; }

        public int CurrentPageIndex
        {
            get { return ViewState["CurrentPageIndex"] == null ? 0 : (int)ViewState["CurrentPageIndex"]; }
            set { ViewState["CurrentPageIndex"] = value; }
        }

        public int VirtualItemCount
        {
            get { return ViewState["VirtualItemCount"] == null ? 0 : (int)ViewState["VirtualItemCount"]; }
            set { ViewState["VirtualItemCount"] = value; }
        }

        public GridTableView MasterTableView
        {
            get { return _masterTableView; }
        }

        private string[] ColumnNames
        {
            get { return ViewState["Columns"] == null ? new string[0] : (string[])ViewState["Columns"]; }
            set { ViewState["Columns"] = value; }
        }

        public override void DataBind()
        {
            DataTable table = DataSource as DataTable;
            if (table == null && DataSource is DataView)
            {
                table = ((DataView)DataSource).ToTable();
            }
            if (table != null)
            {
                string[] names = new string[table.Columns.Count];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = table.Columns[i].ColumnName;
                }
                ColumnNames = names;
            }
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Table grid = new Table();
            _filterItem = new GridFilteringItem();
            foreach (string name in ColumnNames)
            {
                TableCell cell = new TableCell();
                cell.Attributes["data-column"] = name;
                TextBox box = new TextBox();
                box.ID = "Filter_" + name;
                cell.Controls.Add(box);
                _filterItem.Cells.Add(cell);
            }
            grid.Rows.Add(_filterItem);
            TableHeaderRow header = new TableHeaderRow();
            foreach (string name in ColumnNames)
            {
                TableHeaderCell cell = new TableHeaderCell();
                cell.Text = name;
                header.Cells.Add(cell);
            }
            grid.Rows.Add(header);
            DataTable table = DataSource as DataTable;
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    GridItem item = new GridItem();
                    foreach (string name in ColumnNames)
                    {
                        TableCell cell = new TableCell();
                        cell.Text = System.Web.HttpUtility.HtmlEncode(Convert.ToString(row[name]));
                        item.Cells.Add(cell);
                    }
                    grid.Rows.Add(item);
                }
            }
            Controls.Add(grid);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page != null && Page.IsPostBack && NeedDataSource != null)
            {
                NeedDataSource(this, new GridNeedDataSourceEventArgs());
                DataBind();
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (string name in ColumnNames)
            {
                writer.Write("<input type=\"button\" value=\"Filter " + name + "\" onclick=\"" + Page.ClientScript.GetPostBackEventReference(this, "Filter:" + name) + "\" />");
            }
            base.RenderContents(writer);
            int pages = PageSize <= 0 ? 1 : (VirtualItemCount + PageSize - 1) / PageSize;
            for (int i = 0; i < pages; i++)
            {
                writer.Write("<a href=\"javascript:" + Page.ClientScript.GetPostBackEventReference(this, "Page:" + i) + "\">" + (i + 1) + "</a> ");
            }
        }

        /// <summary>"Page:N" changes the page; "Filter:column" filters that column by its box's text.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument.StartsWith("Page:"))
            {
                if (PageIndexChanged != null)
                {
                    PageIndexChanged(this, new GridPageChangedEventArgs(int.Parse(eventArgument.Substring(5))));
                }
            }
            else if (eventArgument.StartsWith("Filter:"))
            {
                EnsureChildControls();
                if (ItemCommand != null)
                {
                    ItemCommand(this, new GridCommandEventArgs(_filterItem, "Filter", new Pair("Contains", eventArgument.Substring(7))));
                }
                if (NeedDataSource != null)
                {
                    NeedDataSource(this, new GridNeedDataSourceEventArgs());
                    DataBind();
                }
            }
        }
    }
}

namespace DotNetNuke.Web.UI.WebControls
{
    /// <summary>Stand-in for DNN's DnnGrid (DotNetNuke.Web.Deprecated): Telerik's grid under DNN's name.</summary>
    public class DnnGrid : Telerik.Web.UI.RadGrid
    {
    }
}
