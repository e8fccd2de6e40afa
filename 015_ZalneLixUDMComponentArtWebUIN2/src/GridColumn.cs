using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// The kind of content a GridColumn shows.
	/// </summary>
	public enum GridColumnType
	{
		Default,
		CheckBox
	}

	/// <summary>
	/// The control used to edit a GridColumn's value.
	/// </summary>
	public enum GridColumnEditControlType
	{
		Default,
		Custom
	}

	/// <summary>
	/// The sort direction a column takes when it is first sorted.
	/// </summary>
	public enum GridSortDirection
	{
		Ascending,
		Descending
	}

	/// <summary>
	/// One column of a GridLevel: the data field it shows and how it shows it.
	/// </summary>
	[ParseChildren(false)]
	public class GridColumn
	{
		public GridColumn()
		{
			DataField = HeadingText = FormatString = string.Empty;
			DataCellCssClass = DataCellClientTemplateId = DataCellServerTemplateId = string.Empty;
			EditCellCssClass = EditCellServerTemplateId = EditFieldCssClass = string.Empty;
			HeadingCellCssClass = HeadingTextCssClass = HeadingCellClientTemplateId = string.Empty;
			HeadingGripImageUrl = HeadingImageUrl = FooterCellClientTemplateId = string.Empty;
			SortedDataCellCssClass = SortedHeadingCellCssClass = string.Empty;
			ForeignData = ForeignTable = ForeignDataKeyField = ForeignDisplayField = string.Empty;
			CustomEditGetExpression = CustomEditSetExpression = string.Empty;
			ContextMenuId = ContextMenuHotSpotCssClass = ContextMenuHotSpotHoverCssClass = ContextMenuHotSpotActiveCssClass = string.Empty;
			Visible = true;
			IsSearchable = true;
			TextWrap = false;
		}

		public InheritBool AllowEditing { get; set; }
		public InheritBool AllowGrouping { get; set; }
		public InheritBool AllowHtmlContent { get; set; }
		public InheritBool AllowReordering { get; set; }
		public InheritBool AllowSorting { get; set; }
		public TextAlign Align { get; set; }
		public int ColumnIndex { get; set; }
		public GridColumnType ColumnType { get; set; }
		public string ContextMenuHotSpotActiveCssClass { get; set; }
		public string ContextMenuHotSpotCssClass { get; set; }
		public string ContextMenuHotSpotHoverCssClass { get; set; }
		public string ContextMenuId { get; set; }
		public string CustomEditGetExpression { get; set; }
		public string CustomEditSetExpression { get; set; }
		public string DataCellClientTemplateId { get; set; }
		public string DataCellCssClass { get; set; }
		public string DataCellServerTemplateId { get; set; }
		public string DataField { get; set; }

		/// <summary>The type of the column's values, found from the data source when not set.</summary>
		[TypeConverter(typeof(TypeTypeConverter))]
		public Type DataType { get; set; }

		public GridSortDirection DefaultSortDirection { get; set; }
		public string EditCellCssClass { get; set; }
		public string EditCellServerTemplateId { get; set; }
		public GridColumnEditControlType EditControlType { get; set; }
		public string EditFieldCssClass { get; set; }
		public bool FixedWidth { get; set; }
		public string FooterCellClientTemplateId { get; set; }

		/// <summary>Pairs of key and display text, each on its own line, filled from ForeignTable.</summary>
		public string ForeignData { get; set; }
		public string ForeignDataKeyField { get; set; }
		public string ForeignDisplayField { get; set; }
		public string ForeignTable { get; set; }
		public string FormatString { get; set; }
		public string HeadingCellClientTemplateId { get; set; }
		public string HeadingCellCssClass { get; set; }
		public int HeadingGripImageHeight { get; set; }
		public string HeadingGripImageUrl { get; set; }
		public int HeadingGripImageWidth { get; set; }
		public int HeadingImageHeight { get; set; }
		public string HeadingImageUrl { get; set; }
		public int HeadingImageWidth { get; set; }
		public string HeadingText { get; set; }
		public string HeadingTextCssClass { get; set; }
		public bool IsSearchable { get; set; }
		public string SortedDataCellCssClass { get; set; }
		public string SortedHeadingCellCssClass { get; set; }
		public bool SortImageJustify { get; set; }
		public bool TextWrap { get; set; }
		public bool Visible { get; set; }
		public int Width { get; set; }
	}

	/// <summary>
	/// The columns of a GridLevel, found by position or by data field.
	/// </summary>
	public class GridColumnCollection : CollectionBase
	{
		public GridColumn this[int index]
		{
			get { return (GridColumn)List[index]; }
		}

		/// <summary>The column bound to the given data field, or null.</summary>
		public GridColumn this[string dataField]
		{
			get
			{
				int index = IndexOf(dataField);
				return index < 0 ? null : this[index];
			}
		}

		public int Add(GridColumn column)
		{
			return List.Add(column);
		}

		public int IndexOf(GridColumn column)
		{
			return List.IndexOf(column);
		}

		public int IndexOf(string dataField)
		{
			for (int i = 0; i < Count; i++)
			{
				if (string.Compare(this[i].DataField, dataField, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
