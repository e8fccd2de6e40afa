// Stand-in for Telerik's RadGrid: renders its data source's items as a plain HTML table, a column for each public
// property of the items, a page of PageSize rows when AllowPaging, with a pager whose links post back "Page$n"
// (PageIndexChanged). When nothing bound it during the request, it asks for its data (NeedDataSource) and binds
// itself before it renders, as RadGrid does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);
    public delegate void GridPageChangedEventHandler(object sender, GridPageChangedEventArgs e);
    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridNeedDataSourceEventArgs : EventArgs
    {
    }

    public class GridPageChangedEventArgs : EventArgs
    {
        public GridPageChangedEventArgs(int newPageIndex)
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; private set; }
    }

    public class GridItem : TableRow
    {
    }

    /// <summary>The row of filter boxes: a cell for each column, by the column's name.</summary>
    public class GridFilteringItem : GridItem
    {
        public TableCell this[string columnUniqueName]
        {
            get
            {
                foreach (TableCell cell in Cells)
                {
                    if (cell.ID == columnUniqueName)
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
        public GridCommandEventArgs(GridItem item, string commandName, object commandArgument)
            : base(commandName, commandArgument)
        {
            Item = item;
        }

        public GridItem Item { get; private set; }
    }

    /// <summary>The sort expressions ("Field ASC") of a table view.</summary>
    public class GridSortExpressionCollection : List<string>
    {
        public string GetSortString()
        {
            return string.Join(", ", ToArray());
        }
    }

    public class GridTableView
    {
        private readonly GridSortExpressionCollection _sortExpressions = new GridSortExpressionCollection();

        public GridSortExpressionCollection SortExpressions
        {
            get { return _sortExpressions; }
        }

        /// <summary>The grid's filter as the grid sets it (kept as given).</summary>
        public string FilterExpression { get; set; }
    }

    public class RadGrid : WebControl, IPostBackEventHandler
    {
        private readonly GridTableView _masterTableView = new GridTableView();
        private bool _bound;
        private List<object> _items = new List<object>();

        public RadGrid()
        {
            PageSize = 10;
        }

        public event GridNeedDataSourceEventHandler NeedDataSource;
        public event GridPageChangedEventHandler PageIndexChanged;
        public event GridCommandEventHandler ItemCommand;

        public object DataSource { get; set; }
        /// <summary>
        /// VirtualItemCount is only stored in this stub, and the pager counts the bound items.
        /// RadGrid with custom paging uses it for the number of pages.
        /// </summary>
        public int VirtualItemCount { get; set; }
        public bool AllowPaging { get; set; }
        public int PageSize { get; set; }

        public int CurrentPageIndex
        {
            get { return ViewState["CurrentPageIndex"] == null ? 0 : (int)ViewState["CurrentPageIndex"]; }
            set { ViewState["CurrentPageIndex"] = value; }
        }

        public GridTableView MasterTableView
        {
            get { return _masterTableView; }
        }

        public override void DataBind()
        {
            _items = new List<object>();
            // A DataTable (an IListSource) gives its rows' views.
            object source = DataSource is IListSource ? ((IListSource)DataSource).GetList() : DataSource;
            if (source is IEnumerable)
            {
                foreach (object item in (IEnumerable)source)
                {
                    _items.Add(item);
                }
            }
            _bound = true;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument.StartsWith("Filter$"))
            {
                RaiseFilter(eventArgument.Substring(7));
            }
            else if (eventArgument.StartsWith("Page$") && PageIndexChanged != null)
            {
                // Only PageIndexChanged is raised here, and CurrentPageIndex stays as it was
                // unless the handler sets it. RadGrid first raises ItemCommand with the command
                // Page, then moves to the new page itself and asks NeedDataSource again.
                PageIndexChanged(this, new GridPageChangedEventArgs(int.Parse(eventArgument.Substring(5))));
            }
            else if (ItemCommand != null)
            {
                ItemCommand(this, new GridCommandEventArgs(null, eventArgument, null));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (!_bound && NeedDataSource != null)
            {
                NeedDataSource(this, new GridNeedDataSourceEventArgs());
                DataBind();
            }
            base.OnPreRender(e);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Table; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            PropertyDescriptorCollection columns = _items.Count == 0 ? null : TypeDescriptor.GetProperties(_items[0]);
            int first = AllowPaging ? CurrentPageIndex * PageSize : 0;
            int count = AllowPaging ? Math.Min(PageSize, _items.Count - first) : _items.Count;
            if (columns != null && AllowFilteringByColumn)
            {
                RenderFilterRow(writer, columns);
            }
            if (columns != null)
            {
                writer.Write("<tr>");
                foreach (PropertyDescriptor column in columns)
                {
                    writer.Write("<th>" + HttpUtility.HtmlEncode(column.Name) + "</th>");
                }
                writer.Write("</tr>");
                for (int i = first; i < first + count; i++)
                {
                    writer.Write("<tr>");
                    foreach (PropertyDescriptor column in columns)
                    {
                        writer.Write("<td>" + HttpUtility.HtmlEncode(Convert.ToString(column.GetValue(_items[i]))) + "</td>");
                    }
                    writer.Write("</tr>");
                }
            }
            if (AllowPaging && _items.Count > PageSize)
            {
                writer.Write("<tr><td>");
                for (int page = 0; page * PageSize < _items.Count; page++)
                {
                    writer.Write("<a href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, "Page$" + page) + "\">" + (page + 1) + "</a> ");
                }
                writer.Write("</td></tr>");
            }
        }

        /// <summary>The grid has a row of filter boxes, each with a button that posts "Filter$column".</summary>
        public bool AllowFilteringByColumn { get; set; }

        private void RenderFilterRow(HtmlTextWriter writer, PropertyDescriptorCollection columns)
        {
            writer.Write("<tr>");
            foreach (PropertyDescriptor column in columns)
            {
                writer.Write("<td><input type=\"text\" name=\"" + HttpUtility.HtmlAttributeEncode(UniqueID + "$Filter$" + column.Name) + "\" /><a href=\"" +
                    Page.ClientScript.GetPostBackClientHyperlink(this, "Filter$" + column.Name) + "\">Filter</a></td>");
            }
            writer.Write("</tr>");
        }

        /// <summary>The command "Filter" with the pair (Contains, column) on the filter row holding the column's posted box.</summary>
        private void RaiseFilter(string column)
        {
            GridFilteringItem item = new GridFilteringItem();
            TableCell cell = new TableCell();
            cell.ID = column;
            TextBox box = new TextBox();
            box.Text = Page.Request.Form[UniqueID + "$Filter$" + column];
            cell.Controls.Add(box);
            item.Cells.Add(cell);
            if (ItemCommand != null)
            {
                ItemCommand(this, new GridCommandEventArgs(item, "Filter", new Pair("Contains", column)));
            }
        }
    }
}
