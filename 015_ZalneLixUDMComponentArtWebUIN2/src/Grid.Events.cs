/*
 * Declares the Grid's server-side event surface: nested delegate types, public events marked with
 * designer Category and Description attributes, and private On* methods that pass an argument
 * object to every subscriber with the grid itself as sender. Each raiser checks for subscribers
 * first, so raising an event nobody handles does nothing. The partial class also declares
 * per-instance state fields, all starting at null, false or zero. A separate internal
 * TypeConverter turns a type name string into a System.Type.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	public sealed partial class Grid : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Every new Grid instance starts with no editing id or item and with each flag below
		/// false; ASP.NET Web Forms builds a fresh control instance per request, so these values do
		/// not carry over between requests on their own.
		/// </summary>
		private string _editingId = null;
		private GridItem _editingItem = null;
		private bool _dataBound = false;
		private bool _addRow = false;
		private bool _haveUpdate = false;

		/// <summary>
		/// Starts as null rather than an empty list, so any code that enumerates it must check for
		/// null first.
		/// </summary>
		private ArrayList EventList = null;
		
		#region Delegates
		/// <summary>
		/// These delegates are nested in Grid, so outside code names them as
		/// Grid.GridItemEventHandler and so on; each pairs the sender with one specific argument
		/// type.
		/// </summary>
		public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
		public delegate void ItemCheckChangedEventHandler(object sender, GridItemCheckChangedEventArgs e);
		public delegate void ItemCommandEventHandler(object sender, GridItemCommandEventArgs e);
		public delegate void ItemDataBoundEventHandler(object sender, GridItemDataBoundEventArgs e);
		public delegate void ItemContentCreatedEventHandler(object sender, GridItemContentCreatedEventArgs e);
		public delegate void PageIndexChangedEventHandler(object sender, GridPageIndexChangedEventArgs e);
		public delegate void ScrollEventHandler(object sender, GridScrollEventArgs e);
		public delegate void ColumnReorderEventHandler(object sender, GridColumnReorderEventArgs e);
		public delegate void FilterCommandEventHandler(object sender, GridFilterCommandEventArgs e);
		public delegate void GroupCommandEventHandler(object sender, GridGroupCommandEventArgs e);
		public delegate void SortCommandEventHandler(object sender, GridSortCommandEventArgs e);
		public delegate void NeedGroupDataEventHandler(object sender, GridNeedGroupDataEventArgs e);
		public delegate void NeedGroupsEventHandler(object sender, GridNeedGroupsEventArgs e);
		/// <summary>
		/// The four delegates typed on plain System.EventArgs give handlers nothing beyond the
		/// sender itself.
		/// </summary>
		public delegate void NeedRebindEventHandler(object sender, System.EventArgs e);
		public delegate void NeedDataSourceEventHandler(object sender, System.EventArgs e);
		public delegate void NeedChildDataSourceEventHandler(object sender, GridNeedChildDataSourceEventArgs e);
		public delegate void AfterCallbackEventHandler(object sender, System.EventArgs e);
		public delegate void BeforeCallbackEventHandler(object sender, System.EventArgs e);
		#endregion
		
		/// <summary>
		/// Starts at zero for each instance.
		/// </summary>
		private int NumGroupings = 0;
		
		/// <summary>
		/// Same raise pattern as every On* method here: the null check matters because invoking a
		/// field-like event with no subscribers throws NullReferenceException.
		/// </summary>
		private void OnItemCommand(GridItemCommandEventArgs e)
		{
			if (ItemCommand != null)
			{
				ItemCommand(this, e);
			}
		}
		
		#region Events
		#region ItemDataBound
		/// <summary>
		/// Category and Description are read by the designer's property grid to group and describe
		/// the event; they have no effect at run time.
		/// </summary>
		[Category("Grid Events")]
		[Description("Fires after a data item is bound to a GridItem.")]
		public event ItemDataBoundEventHandler ItemDataBound;
		
		/// <summary>
		/// Invoking the event calls each subscribed handler synchronously in subscription order; if
		/// a handler throws, the exception reaches this method's caller and later handlers do not
		/// run.
		/// </summary>
		private void OnItemDataBound(GridItemDataBoundEventArgs e)
		{
			if (ItemDataBound != null)
			{
				ItemDataBound(this, e);
			}
		}
		#endregion

		#region ItemContentCreated
		[Category("Grid Events")]
		[Description("Fires when a server template is instantiated for a cell in a GridItem.")]
		public event ItemContentCreatedEventHandler ItemContentCreated;
		
		private void OnItemContentCreated(GridItemContentCreatedEventArgs e)
		{
			if (ItemContentCreated != null)
			{
				ItemContentCreated(this, e);
			}
		}
		#endregion
		
		#region PageIndexChanged
		[Category("Grid Events")]
		[Description("Fires after the page is changed.")]
		public event PageIndexChangedEventHandler PageIndexChanged;
		
		private void OnPageIndexChanged(GridPageIndexChangedEventArgs e)
		{
			if (PageIndexChanged != null)
			{
				PageIndexChanged(this, e);
			}
		}
		#endregion

		#region Scroll
		[Category("Grid Events")]
		[Description("Fires after the grid is scrolled.")]
		public event ScrollEventHandler Scroll;
		
		private void OnScroll(GridScrollEventArgs e)
		{
			if (Scroll != null)
			{
				Scroll(this, e);
			}
		}
		#endregion
		
		#region ColumnReorder
		[Category("Grid Events")]
		[Description("Fires after the column order is changed.")]
		public event ColumnReorderEventHandler ColumnReorder;

		private void OnColumnReorder(GridColumnReorderEventArgs e)
		{
			if (ColumnReorder != null)
			{
				ColumnReorder(this, e);
			}
		}
		#endregion

		#region FilterCommand
		[Category("Grid Events")]
		[Description("Fires after a filter request is made.")]
		public event FilterCommandEventHandler FilterCommand;
		
		private void OnFilterCommand(GridFilterCommandEventArgs e)
		{
			if (FilterCommand != null)
			{
				FilterCommand(this, e);
			}
		}
		#endregion
		
		#region GroupCommand
		[Category("Grid Events")]
		[Description("Fires after a group request is made.")]
		public event GroupCommandEventHandler GroupCommand;
		
		private void OnGroupCommand(GridGroupCommandEventArgs e)
		{
			if (GroupCommand != null)
			{
				GroupCommand(this, e);
			}
		}
		#endregion

		#region SortCommand
		[Category("Grid Events")]
		[Description("Fires after a sort request is made.")]
		public event SortCommandEventHandler SortCommand;
		
		private void OnSortCommand(GridSortCommandEventArgs e)
		{
			if (SortCommand != null)
			{
				SortCommand(this, e);
			}
		}
		#endregion

		#region NeedGroupData
		/// <summary>
		/// NeedGroupData and NeedGroups hand their argument objects to handlers by reference, so
		/// values a handler sets on e are visible to the caller after the raiser returns.
		/// </summary>
		[Category("Grid Events")]
		[Description("Fires when the records of a group are needed in manual paging mode.")]
		public event NeedGroupDataEventHandler NeedGroupData;
		
		private void OnNeedGroupData(GridNeedGroupDataEventArgs e)
		{
			if (NeedGroupData != null)
			{
				NeedGroupData(this, e);
			}
		}
		#endregion
		
		#region NeedGroups
		[Category("Grid Events")]
		[Description("Fires when the groups need to be retrieved in ManualPaging mode.")]
		public event NeedGroupsEventHandler NeedGroups;
		
		/// <summary>
		/// Both flags start false for each instance.
		/// </summary>
		private bool _serverGroupsContinued = false;
		private bool _serverGroupsContinuing = false;
		
		private void OnNeedGroups(GridNeedGroupsEventArgs e)
		{
			if (NeedGroups != null)
			{
				NeedGroups(this, e);
			}
		}
		#endregion
		
		#region NeedRebind
		[Category("Grid Events")]
		[Description("Fires after a series of events which require a rebinding.")]
		public event NeedRebindEventHandler NeedRebind;
		
		/// <summary>
		/// Handlers receive exactly the EventArgs instance passed in here.
		/// </summary>
		private void OnNeedRebind(System.EventArgs e)
		{
			if (NeedRebind != null)
			{
				NeedRebind(this, e);
			}
		}
		#endregion
		
		#region NeedDataSource
		[Category("Grid Events")]
		[Description("Fires when the DataSource needs to be set.")]
		public event NeedDataSourceEventHandler NeedDataSource;
		
		private void OnNeedDataSource(System.EventArgs e)
		{
			if (NeedDataSource != null)
			{
				NeedDataSource(this, e);
			}
		}
		#endregion
		
		#region NeedChildDataSource
		[Category("Grid Events")]
		[Description("Fires when the child DataSource of a GridItem needs to be set.")]
		public event NeedChildDataSourceEventHandler NeedChildDataSource;
		
		private void OnNeedChildDataSource(GridNeedChildDataSourceEventArgs e)
		{
			if (NeedChildDataSource != null)
			{
				NeedChildDataSource(this, e);
			}
		}
		#endregion
		#endregion

		#region AfterCallback
		/// <summary>
		/// AfterCallback and BeforeCallback use the same null-checked raise pattern as the other
		/// events.
		/// </summary>
		[Category("Grid Events")]
		[Description("Fires during a Grid callback after all the other events have fired.")]
		public event AfterCallbackEventHandler AfterCallback;
		
		private void OnAfterCallback(System.EventArgs e)
		{
			if (AfterCallback != null)
			{
				AfterCallback(this, e);
			}
		}
		#endregion

		#region BeforeCallback
		[Category("Grid Events")]
		[Description("Fires during a Grid callback before all the other events are fired.")]
		public event BeforeCallbackEventHandler BeforeCallback;

		private void OnBeforeCallback(System.EventArgs e)
		{
			if (BeforeCallback != null)
			{
				BeforeCallback(this, e);
			}
		}
		#endregion

		/// <summary>
		/// Starts null.
		/// </summary>
		private GridClientEvents _clientEvents = null;
		
		/// <summary>
		/// Both callback flags start false on every new instance.
		/// </summary>
		private bool _isCallbackProcessed = false;
		private bool _isCallback = false;
	}
	
	/// <summary>
	/// Lets a property typed as System.Type be set from a string, as happens when markup or the
	/// designer supplies a type name.
	/// </summary>
	internal class TypeTypeConverter : TypeConverter
	{
		/// <summary>
		/// Only string is accepted here; every other source type goes to the base TypeConverter,
		/// which by default accepts just InstanceDescriptor.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}
		
		/// <summary>
		/// Null maps to null; any other value is cast to string, so a non-string throws
		/// InvalidCastException, and context and culture are ignored. Type.GetType returns null for
		/// an unknown name: "System.Int32" yields typeof(int), while a type from another assembly
		/// resolves only when given its assembly-qualified name.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value == null)
				return null;
			else
				return Type.GetType((string)value);
		}
	}
}
