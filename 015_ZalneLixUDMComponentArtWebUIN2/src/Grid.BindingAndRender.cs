/*
 * Supplies the Grid's view-state settings, its data binding and its HTML output. DataBind turns
 * the data source into Items and creates the cell server templates, so it has to run before
 * rendering. RenderTable then walks Items against the first level's columns, and RenderCell
 * fetches each cell's template or formats its value. RenderContents writes the hidden event field
 * that the pager's links fill before posting back, and Render skips all markup when this Grid
 * raised the current callback.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// The rest of the Grid that its other files call: the running mode, sort, search and template settings, data
	/// binding, and the render. The render is plain: the bound rows of the first level as an HTML table with a
	/// pager whose links post the PAGE command back in the event list; a callback that this Grid caused is
	/// answered with its XML instead.
	/// </summary>
	public sealed partial class Grid
	{
		#region Properties

		/// <summary>
		/// Each setting is kept in ViewState, so it survives postbacks, and an unset entry reads as
		/// the value given in its DefaultValue attribute.
		/// </summary>
		[Category("Behavior"), DefaultValue(GridRunningMode.Default), Description("Where the Grid does its work: on the client, on postbacks, on callbacks or through a web service.")]
		public GridRunningMode RunningMode
		{
			get { object runningMode = ViewState["RunningMode"]; return runningMode == null ? GridRunningMode.Default : (GridRunningMode)runningMode; }
			set { ViewState["RunningMode"] = value; }
		}

		[Category("Data"), DefaultValue(""), Description("The sort expression applied to the data, such as \"Name DESC\".")]
		public string Sort
		{
			get { object sort = ViewState["Sort"]; return sort == null ? string.Empty : (string)sort; }
			set { ViewState["Sort"] = value; }
		}

		[Category("Data"), DefaultValue(""), Description("Text searched for in the text columns of the first level; while set, Filter is not applied.")]
		public string Search
		{
			get { object search = ViewState["Search"]; return search == null ? string.Empty : (string)search; }
			set { ViewState["Search"] = value; }
		}

		[Category("Data"), DefaultValue(false), Description("Whether every level below the first repeats the first level.")]
		public bool SelfReferencing
		{
			get { object selfReferencing = ViewState["SelfReferencing"]; return selfReferencing != null && (bool)selfReferencing; }
			set { ViewState["SelfReferencing"] = value; }
		}

		[Category("Appearance"), DefaultValue(true), Description("Whether to show the footer with the pager.")]
		public bool ShowFooter
		{
			// Unlike the other flags, an unset ShowFooter reads as true.
			get { object showFooter = ViewState["ShowFooter"]; return showFooter == null || (bool)showFooter; }
			set { ViewState["ShowFooter"] = value; }
		}

		[Category("Behavior"), DefaultValue(GridScrollBarMode.Off), Description("Whether the Grid scrolls through its records instead of paging.")]
		public GridScrollBarMode ScrollBar
		{
			get { object scrollBar = ViewState["ScrollBar"]; return scrollBar == null ? GridScrollBarMode.Off : (GridScrollBarMode)scrollBar; }
			set { ViewState["ScrollBar"] = value; }
		}

		[DefaultValue(""), Description("Folder of the tree line images.")]
		public string TreeLineImagesFolderUrl
		{
			get { object url = ViewState["TreeLineImagesFolderUrl"]; return url == null ? string.Empty : (string)url; }
			set { ViewState["TreeLineImagesFolderUrl"] = value; }
		}

		[DefaultValue(0), Description("Height of the tree line images.")]
		public int TreeLineImageHeight
		{
			get { object height = ViewState["TreeLineImageHeight"]; return height == null ? 0 : (int)height; }
			set { ViewState["TreeLineImageHeight"] = value; }
		}

		[DefaultValue(0), Description("Width of the tree line images.")]
		public int TreeLineImageWidth
		{
			get { object width = ViewState["TreeLineImageWidth"]; return width == null ? 0 : (int)width; }
			set { ViewState["TreeLineImageWidth"] = value; }
		}

		[Category("Data"), DefaultValue(false), Description("Whether binding to objects looks only at the properties their own type declares.")]
		public bool UseShallowObjectBinding
		{
			get { object shallow = ViewState["UseShallowObjectBinding"]; return shallow != null && (bool)shallow; }
			set { ViewState["UseShallowObjectBinding"] = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty), Browsable(false), Description("The server templates that cells name.")]
		public GridServerTemplateCollection ServerTemplates
		{
			// Created on first read, so callers and markup always get a collection they can add
			// to.
			get
			{
				if (_serverTemplates == null)
				{
					_serverTemplates = new GridServerTemplateCollection();
				}
				return _serverTemplates;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The keys of the selected items.")]
		public string[] SelectedKeys
		{
			// Worked out again on every read rather than stored.
			get { return GetSelectedKeys(); }
		}

		#endregion

		#region Data binding

		/// <summary>
		/// Builds the items from the DataSource: a DataSet gives the table of the first level's DataMember (or its
		/// first table), a DataTable its default view; views are sorted, filtered and paged, lists are paged.
		/// </summary>
		public override void DataBind()
		{
			// OnDataBinding is raised before Items are cleared and before the source is read, so
			// its handlers can still set the data source.
			OnDataBinding(EventArgs.Empty);
			Items.Clear();
			object source = _dataSource;
			if (source is DataSet)
			{
				DataSet dataSet = (DataSet)source;
				// A DataSet uses the table named by the first level's DataMember, or its first
				// table when there is no level or the member is empty. A name that is not found
				// gives a null table and so no rows.
				source = Levels.Count > 0 && Levels[0].DataMember != string.Empty ? dataSet.Tables[Levels[0].DataMember] : dataSet.Tables[0];
			}
			if (source is DataTable)
			{
				source = ((DataTable)source).DefaultView;
			}
			// This is null when the source is a plain list, so only a view gets the view handling.
			_dataView = source as DataView;
			// A null or non-enumerable source leaves Items empty, but the templates are still set
			// up.
			if (source is IEnumerable)
			{
				DataBindToEnumerable((IEnumerable)source);
			}
			// The new items' templates replace the old ones: the old ones' saved state is not theirs.
			ClearChildViewState();
			InstantiateServerTemplates();
			_dataBound = true;
		}

		/// <summary>Adds the items whose value in the check box column is true.</summary>
		void GetCheckedItems(GridItemCollection arInItems, GridItemCollection arOutItems, int iColumnIndex)
		{
			foreach (GridItem oItem in arInItems)
			{
				object oValue = oItem[iColumnIndex];
				// Null counts as unchecked. The conversion accepts a bool, a number (non-zero is
				// true) or the text "True" or "False" in any case, and any other text throws
				// FormatException.
				if (oValue != null && Convert.ToBoolean(oValue, CultureInfo.InvariantCulture))
				{
					arOutItems.Add(oItem);
				}
			}
		}

		#endregion

		#region Render

		protected override HtmlTextWriterTag TagKey
		{
			// The whole Grid renders inside one div.
			get { return HtmlTextWriterTag.Div; }
		}

		protected override void Render(HtmlTextWriter output)
		{
			// A callback raised by this Grid gets HandleCallback's answer in place of the div and
			// its contents.
			if (RunningMode == GridRunningMode.Callback && CausedCallback)
			{
				HandleCallback();
				return;
			}
			base.Render(output);
		}

		protected override void RenderContents(HtmlTextWriter output)
		{
			string sGridId = GetSaneId();
			// The field is empty on each render, and the pager's links put their command into it
			// just before posting back.
			output.Write("<input type=\"hidden\" id=\"" + sGridId + "_EventList\" name=\"" + sGridId + "_EventList\" value=\"\" />");
			if (Levels.Count > 0)
			{
				RenderTable(output, Levels[0]);
			}
			// There is no pager when the footer is hidden, paging is off or everything fits on one
			// page.
			if (ShowFooter && AllowPaging && PageCount > 1)
			{
				RenderPager(output, sGridId);
			}
		}

		private void RenderTable(HtmlTextWriter output, GridLevel oLevel)
		{
			output.RenderBeginTag(HtmlTextWriterTag.Table);
			// AddAttribute applies to the next tag begun, so the class has to be added just before
			// the row it belongs to.
			if (oLevel.HeadingRowCssClass != string.Empty)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Class, oLevel.HeadingRowCssClass);
			}
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			foreach (GridColumn oColumn in oLevel.Columns)
			{
				if (oColumn.Visible)
				{
					output.RenderBeginTag(HtmlTextWriterTag.Th);
					// The text is encoded, and a column without a heading shows its data field
					// name instead.
					output.WriteEncodedText(oColumn.HeadingText != string.Empty ? oColumn.HeadingText : oColumn.DataField);
					output.RenderEndTag();
				}
			}
			output.RenderEndTag();
			for (int i = 0; i < Items.Count; i++)
			{
				// Rows at odd indexes (the second, fourth and so on) take the alternating class
				// when one is set. All other rows take RowCssClass, and an empty class adds no
				// attribute.
				string sRowCss = (i % 2 == 1 && oLevel.AlternatingRowCssClass != string.Empty) ? oLevel.AlternatingRowCssClass : oLevel.RowCssClass;
				if (sRowCss != string.Empty)
				{
					output.AddAttribute(HtmlTextWriterAttribute.Class, sRowCss);
				}
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				// j runs over all columns, hidden ones included, so the index passed on matches
				// the item's value position and not the count of visible columns.
				for (int j = 0; j < oLevel.Columns.Count; j++)
				{
					GridColumn oColumn = oLevel.Columns[j];
					if (oColumn.Visible)
					{
						output.RenderBeginTag(HtmlTextWriterTag.Td);
						RenderCell(output, Items[i], oColumn, j, i);
						output.RenderEndTag();
					}
				}
				output.RenderEndTag();
			}
			output.RenderEndTag();
			// The empty text follows the heading-only table and is written as it is.
			if (Items.Count == 0 && EmptyGridText != string.Empty)
			{
				output.Write(EmptyGridText);
			}
		}

		/// <summary>A cell shows its server template, or its value formatted as the column says.</summary>
		private void RenderCell(HtmlTextWriter output, GridItem oItem, GridColumn oColumn, int iColumn, int iIndex)
		{
			if (oColumn.DataCellServerTemplateId != string.Empty)
			{
				// Templates are looked up by level 0, column and row, and a template that is not
				// found leaves the cell empty.
				Control template = FindControl(GetTemplateId(0, iColumn, iIndex, oItem));
				if (template != null)
				{
					template.RenderControl(output);
				}
				return;
			}
			// A column with no data field shows nothing.
			object oValue = oColumn.DataField == string.Empty ? null : oItem[iColumn];
			// With FormatString "N2", 1234.5 shows as "1,234.50" under en-US culture. Without a
			// format string the value is converted as it is, and null gives an empty string.
			string sValue = oColumn.FormatString != string.Empty ? string.Format("{0:" + oColumn.FormatString + "}", oValue) : Convert.ToString(oValue);
			// A column set to Inherit takes the Grid's AllowHtmlContent. Otherwise the column's
			// own True or False decides whether the value is written as HTML or encoded.
			bool bHtml = oColumn.AllowHtmlContent == InheritBool.Inherit ? AllowHtmlContent : oColumn.AllowHtmlContent == InheritBool.True;
			output.Write(bHtml ? sValue : HttpUtility.HtmlEncode(sValue));
		}

		/// <summary>Page links that post "PAGE n" back in the Grid's event list, as its client does.</summary>
		private void RenderPager(HtmlTextWriter output, string sGridId)
		{
			// Every link uses the same postback call, because the page index travels in the event
			// list field and not in the argument.
			string sPostBack = Page.ClientScript.GetPostBackEventReference(this, string.Empty);
			output.AddAttribute(HtmlTextWriterAttribute.Class, PagerTextCssClass);
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			for (int i = 0; i < PageCount; i++)
			{
				// For example, with three pages and CurrentPageIndex 1 the pager shows link "1",
				// bold "2" and link "3", and the link labelled 3 posts "PAGE 2;".
				if (i == CurrentPageIndex)
				{
					output.Write("<b>" + (i + 1) + "</b>");
				}
				else
				{
					output.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:document.getElementById('" + sGridId + "_EventList').value='PAGE " + i + ";';" + sPostBack);
					output.RenderBeginTag(HtmlTextWriterTag.A);
					output.Write(i + 1);
					output.RenderEndTag();
				}
				output.Write(" ");
			}
			output.RenderEndTag();
		}

		#endregion

		/// <summary>The page's parameter that the grid's client hands on to its web service (GridWebServiceSelectRequest.CustomParameter).</summary>
		[Category("Data"), DefaultValue("")]
		public string WebServiceCustomParameter
		{
			// Kept in ViewState like the other settings, and an unset value reads as an empty
			// string.
			get { object parameter = ViewState["WebServiceCustomParameter"]; return parameter == null ? string.Empty : (string)parameter; }
			set { ViewState["WebServiceCustomParameter"] = value; }
		}
	}
}
