using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	public enum GridPagerStyle
	{
		Numbered,
		Slider,
		Buttons
	}

	public enum GridElementPosition
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	public enum GridRelativePosition
	{
		TopCenter
	}

	/// <summary>
	/// How a grouped Grid pages: a page holds a constant number of groups, of records, or of rows.
	/// </summary>
	public enum GridGroupingMode
	{
		ConstantGroups,
		ConstantRecords,
		ConstantRows
	}

	/// <summary>
	/// Where the Grid's work is done: on the client, on postbacks, on callbacks or through a web service.
	/// </summary>
	public enum GridRunningMode
	{
		Default,
		Client,
		Server,
		Callback,
		WebService
	}

	public enum GridScrollBarMode
	{
		Off,
		On,
		Auto
	}

	/// <summary>
	/// A group of rows that the server groups and pages (manual paging with grouping).
	/// </summary>
	public class ServerGroup
	{
		private readonly ArrayList _subGroup = new ArrayList();

		public ServerGroup()
		{
		}

		public ServerGroup(object value)
		{
			Value = value;
		}

		public object Value { get; set; }

		/// <summary>The group's place: its index and its parents' indexes, joined by '_'.</summary>
		public string Path { get; set; }

		public int Index { get; set; }

		public int RenderCount { get; set; }

		public ServerGroup ParentGroup { get; set; }

		/// <summary>The indexes of the group's sub-groups or rows.</summary>
		public ArrayList SubGroup
		{
			get { return _subGroup; }
		}
	}

	/// <summary>
	/// A list written as a JavaScript array literal: lists nest, text is quoted, numbers and flags stand as they are.
	/// </summary>
	public class JavaScriptArray
	{
		private readonly IEnumerable _items;

		public JavaScriptArray(IEnumerable items)
		{
			_items = items;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[");
			foreach (object item in _items)
			{
				if (sb.Length > 1)
				{
					sb.Append(",");
				}
				if (item is string)
				{
					sb.Append(Utils.ConvertStringToJSString((string)item));
				}
				else if (item is IEnumerable)
				{
					sb.Append(new JavaScriptArray((IEnumerable)item).ToString());
				}
				else if (item is bool)
				{
					sb.Append((bool)item ? "true" : "false");
				}
				else if (item == null)
				{
					sb.Append("null");
				}
				else
				{
					sb.Append(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			return sb.Append("]").ToString();
		}
	}

	/// <summary>
	/// A client-side template: markup with ## expression ## parts that the client fills in.
	/// </summary>
	public class ClientTemplate : Control
	{
		public string Text { get; set; }
	}

	public class ClientTemplateCollection : CollectionBase
	{
		public ClientTemplate this[int index]
		{
			get { return (ClientTemplate)List[index]; }
		}

		public int Add(ClientTemplate template)
		{
			return List.Add(template);
		}
	}

	/// <summary>
	/// A server-side template that the Grid instantiates for each cell that names it.
	/// </summary>
	[ParseChildren(true)]
	public class GridServerTemplate : Control
	{
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridServerTemplateContainer))]
		public ITemplate Template { get; set; }
	}

	public class GridServerTemplateCollection : CollectionBase
	{
		public GridServerTemplate this[int index]
		{
			get { return (GridServerTemplate)List[index]; }
		}

		public int Add(GridServerTemplate template)
		{
			return List.Add(template);
		}
	}

	/// <summary>
	/// Holds an instantiated server template; its DataItem is the row the cell belongs to.
	/// </summary>
	public class GridServerTemplateContainer : Control, INamingContainer
	{
		private readonly GridItem _dataItem;

		public GridServerTemplateContainer(GridItem dataItem)
		{
			_dataItem = dataItem;
		}

		public GridItem DataItem
		{
			get { return _dataItem; }
		}
	}

	/// <summary>
	/// The client-side handlers of the Grid's events.
	/// </summary>
	public class GridClientEvents
	{
	}

	/// <summary>
	/// Row styles that apply to the rows meeting a client-side filter expression.
	/// </summary>
	public class GridConditionalFormat
	{
		public GridConditionalFormat()
		{
			ClientFilter = RowCssClass = HoverRowCssClass = SelectedRowCssClass = SelectedHoverRowCssClass = string.Empty;
		}

		public string ClientFilter { get; set; }

		public string RowCssClass { get; set; }

		public string HoverRowCssClass { get; set; }

		public string SelectedRowCssClass { get; set; }

		public string SelectedHoverRowCssClass { get; set; }
	}

	public class GridConditionalFormatCollection : CollectionBase
	{
	}
}
