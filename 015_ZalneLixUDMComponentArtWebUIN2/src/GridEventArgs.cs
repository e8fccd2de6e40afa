/*
 * Event argument types that a grid raises to its page. Most carry fixed values set once in the
 * constructor, such as the item, column, new index or expression the event concerns. A few instead
 * ask the handler for data: GridNeedChildDataSourceEventArgs, GridNeedGroupDataEventArgs and
 * GridNeedGroupsEventArgs expose settable DataSource, Groups and TotalCount, which the handler
 * fills and the raiser reads back after the handler returns. Their Where lists are created empty
 * with each instance and the reference never changes, so code adds GridDataCondition objects to
 * them rather than replacing them.
 */
using System;
using System.Collections;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// Base of the per-item events. The item is fixed at construction and the property has no
	/// setter, so a handler cannot swap it.
	/// </summary>
	public class GridItemEventArgs : EventArgs
	{
		private readonly GridItem _item;

		public GridItemEventArgs(GridItem item)
		{
			_item = item;
		}

		public GridItem Item
		{
			get { return _item; }
		}
	}

	public class GridItemCheckChangedEventArgs : GridItemEventArgs
	{
		/// <summary>
		/// Holds the column whose check box changed and its new check state, both as passed by the
		/// raiser.
		/// </summary>
		private readonly GridColumn _column;
		private readonly bool _checked;

		public GridItemCheckChangedEventArgs(GridItem item, GridColumn column, bool isChecked)
			: base(item)
		{
			_column = column;
			_checked = isChecked;
		}

		public GridColumn Column
		{
			get { return _column; }
		}

		public bool Checked
		{
			get { return _checked; }
		}
	}

	public class GridItemCommandEventArgs : GridItemEventArgs
	{
		private readonly Control _control;

		public GridItemCommandEventArgs(GridItem item, Control control)
			: base(item)
		{
			_control = control;
		}

		/// <summary>The control inside the row's server template that posted back.</summary>
		public Control Control
		{
			get { return _control; }
		}
	}

	public class GridItemDataBoundEventArgs : GridItemEventArgs
	{
		/// <summary>
		/// The source record bound to the item. It is typed object, so handlers cast it to whatever
		/// type they bound.
		/// </summary>
		private readonly object _dataItem;

		public GridItemDataBoundEventArgs(GridItem item, object dataItem)
			: base(item)
		{
			_dataItem = dataItem;
		}

		public object DataItem
		{
			get { return _dataItem; }
		}
	}

	public class GridItemContentCreatedEventArgs : GridItemEventArgs
	{
		private readonly GridColumn _column;
		/// <summary>
		/// The container the column's server template was created in, handed over so a handler can
		/// reach the controls made for that cell.
		/// </summary>
		private readonly GridServerTemplateContainer _content;

		public GridItemContentCreatedEventArgs(GridItem item, GridColumn column, GridServerTemplateContainer content)
			: base(item)
		{
			_column = column;
			_content = content;
		}

		public GridColumn Column
		{
			get { return _column; }
		}

		public GridServerTemplateContainer Content
		{
			get { return _content; }
		}
	}

	public class GridNeedChildDataSourceEventArgs : GridItemEventArgs
	{
		/// <summary>
		/// DataSource starts null and stays so unless a handler assigns it.
		/// </summary>
		public GridNeedChildDataSourceEventArgs(GridItem item)
			: base(item)
		{
		}

		/// <summary>Set by the handler: the child rows of the item.</summary>
		public object DataSource { get; set; }
	}

	public class GridPageIndexChangedEventArgs : EventArgs
	{
		private readonly int _newIndex;

		public GridPageIndexChangedEventArgs(int newIndex)
		{
			_newIndex = newIndex;
		}

		public int NewIndex
		{
			get { return _newIndex; }
		}
	}

	public class GridScrollEventArgs : EventArgs
	{
		/// <summary>
		/// The offset is stored as passed, with no range check, so negative or oversized values
		/// arrive unchanged.
		/// </summary>
		private readonly int _offset;

		public GridScrollEventArgs(int offset)
		{
			_offset = offset;
		}

		public int Offset
		{
			get { return _offset; }
		}
	}

	public class GridColumnReorderEventArgs : EventArgs
	{
		/// <summary>
		/// Both indexes are stored as given, with no check that they differ or are in range.
		/// </summary>
		private readonly int _oldIndex;
		private readonly int _newIndex;

		public GridColumnReorderEventArgs(int oldIndex, int newIndex)
		{
			_oldIndex = oldIndex;
			_newIndex = newIndex;
		}

		public int OldIndex
		{
			get { return _oldIndex; }
		}

		public int NewIndex
		{
			get { return _newIndex; }
		}
	}

	public class GridFilterCommandEventArgs : EventArgs
	{
		/// <summary>
		/// Filter, group and sort expressions are stored verbatim, null included; nothing here
		/// parses or validates them.
		/// </summary>
		private readonly string _filterExpression;

		public GridFilterCommandEventArgs(string filterExpression)
		{
			_filterExpression = filterExpression;
		}

		public string FilterExpression
		{
			get { return _filterExpression; }
		}
	}

	public class GridGroupCommandEventArgs : EventArgs
	{
		private readonly string _groupExpression;

		public GridGroupCommandEventArgs(string groupExpression)
		{
			_groupExpression = groupExpression;
		}

		public string GroupExpression
		{
			get { return _groupExpression; }
		}
	}

	public class GridSortCommandEventArgs : EventArgs
	{
		private readonly string _sortExpression;

		public GridSortCommandEventArgs(string sortExpression)
		{
			_sortExpression = sortExpression;
		}

		public string SortExpression
		{
			get { return _sortExpression; }
		}
	}

	/// <summary>A field and the value it must have, one condition of a server group's rows.</summary>
	public class GridDataCondition
	{
		private readonly string _dataField;
		/// <summary>
		/// DataValue is typed object, so a condition can carry a value of any field type, or null.
		/// </summary>
		private readonly object _dataValue;

		public GridDataCondition(string dataField, object dataValue)
		{
			_dataField = dataField;
			_dataValue = dataValue;
		}

		public string DataField
		{
			get { return _dataField; }
		}

		public object DataValue
		{
			get { return _dataValue; }
		}
	}

	/// <summary>Asks for the rows of an expanded server group (manual paging with grouping).</summary>
	public class GridNeedGroupDataEventArgs : EventArgs
	{
		/// <summary>
		/// The list is created with the instance and has no setter, so Where is never null and
		/// every condition is added to this same list.
		/// </summary>
		private readonly ArrayList _where = new ArrayList();

		public string SortExpression { get; set; }

		/// <summary>The GridDataConditions the rows must meet.</summary>
		public ArrayList Where
		{
			get { return _where; }
		}

		public object DataSource { get; set; }
	}

	/// <summary>Asks for a page of group values (manual paging with grouping).</summary>
	public class GridNeedGroupsEventArgs : EventArgs
	{
		private readonly ArrayList _where = new ArrayList();
		/// <summary>
		/// Unlike Where, Groups can be replaced: a handler may either add to the empty list created
		/// here or assign a list of its own.
		/// </summary>
		private ArrayList _groups = new ArrayList();

		public int Offset { get; set; }

		public int Count { get; set; }

		public string GroupColumn { get; set; }

		public string GroupDirection { get; set; }

		public ArrayList Where
		{
			get { return _where; }
		}

		/// <summary>Set by the handler: the group values of the page, and how many groups there are in all.</summary>
		public ArrayList Groups
		{
			get { return _groups; }
			set { _groups = value; }
		}

		/// <summary>
		/// TotalCount stays 0 unless the handler sets it. It is separate from Groups.Count, which
		/// holds only the requested page.
		/// </summary>
		public int TotalCount { get; set; }
	}
}
