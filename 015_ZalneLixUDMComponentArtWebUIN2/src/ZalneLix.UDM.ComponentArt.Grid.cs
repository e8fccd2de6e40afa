#region Using Directives

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	#region Grid

	public sealed partial class Grid : WebControl, IPostBackEventHandler
	{
		#region Appearance Properties

		/// <summary>
		/// The height (in pixels) to force for the Grid header.
		/// </summary>
		[DefaultValue(0), Description("The height (in pixels) to force for the Grid header.")]
		public int HeaderHeight
		{
			get
			{
				// ViewState holds nothing for this key until the setter runs, so the getter falls
				// back to the default. That fallback must match the DefaultValue attribute, which
				// designers use to decide whether to persist the property. The cast unboxes, and
				// it would throw if anything but an int were stored under this key.
				object _hdrH = ViewState["HeaderHeight"];
				return (_hdrH == null) ? 0 : (int)_hdrH;
			}
			set
			{
				// Any assignment is stored, including the default value 0. From then on the stored
				// value is returned instead of the fallback.
				ViewState["HeaderHeight"] = value;
			}
		}

		/// <summary>
		/// The CssClass to use for the Grid header.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to use for the Grid header.")]
		public string HeaderCssClass
		{
			get
			{
				object _hdrCss = ViewState["HeaderCssClass"];
				// A missing or null entry reads as empty, so callers never get null back from this
				// property.
				return (_hdrCss == null) ? string.Empty : (string) _hdrCss;
			}
			set
			{
				ViewState["HeaderCssClass"] = value;
			}
		}

		/// <summary>
		/// The height (in pixels) to force for the Grid footer.
		/// </summary>
		[DefaultValue(0), Description("The height (in pixels) to force for the Grid footer.")]
		public int FooterHeight
		{
			get
			{
				object _ftrH = ViewState["FooterHeight"];
				return (_ftrH == null) ? 0 : (int)_ftrH;
			}
			set
			{
				ViewState["FooterHeight"] = value;
			}
		}

		/// <summary>
		/// The CssClass to use on the footer of the Grid.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to use on the footer of the Grid.")]
		public string FooterCssClass
		{
			get
			{
				object _ftrCss = ViewState["FooterCssClass"];
				return (_ftrCss == null) ? string.Empty : (string) _ftrCss;
			}
			set
			{
				ViewState["FooterCssClass"] = value;
			}
		}

		/// <summary>
		/// The ID of the client template to use for the area at the bottom of the Grid.
		/// </summary>
		[DefaultValue(""), Description("The ID of the client template to use for the area at the bottom of the Grid.")]
		public string PostFooterClientTemplateId
		{
			get
			{
				object _id = ViewState["PostFooterClientTemplateId"];
				return (_id == null) ? string.Empty : (string) _id;
			}
			set
			{
				ViewState["PostFooterClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The CSS class to use for the area at the bottom of the Grid.
		/// </summary>
		[DefaultValue(""), Description("The CSS class to use for the area at the bottom of the Grid.")]
		public string PostFooterCssClass
		{
			get
			{
				object _cssClass = ViewState["PostFooterCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["PostFooterCssClass"] = value;
			}
		}

		/// <summary>
		/// The ID of the client template to use for the area at the top of the Grid.
		/// </summary>
		[DefaultValue(""), Description("The ID of the client template to use for the area at the top of the Grid.")]
		public string PreHeaderClientTemplateId
		{
			get
			{
				object _id = ViewState["PreHeaderClientTemplateId"];
				return (_id == null) ? string.Empty : (string) _id;
			}
			set
			{
				ViewState["PreHeaderClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The CSS class to use for the area at the top of the Grid.
		/// </summary>
		[DefaultValue(""), Description("The CSS class to use for the area at the top of the Grid.")]
		public string PreHeaderCssClass
		{
			get
			{
				object _cssClass = ViewState["PreHeaderCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["PreHeaderCssClass"] = value;
			}
		}

		/// <summary>
		/// The base to use for URLs of images used in this Grid.
		/// </summary>
		[DefaultValue(""), Description("The base to use for URLs of images used in this Grid.")]
		public string ImagesBaseUrl
		{
			get
			{
				object _baseUrl = ViewState["ImagesBaseUrl"];
				return (_baseUrl == null) ? string.Empty : (string) _baseUrl;
			}
			set
			{
				ViewState["ImagesBaseUrl"] = value;
			}
		}

		/// <summary>
		/// The width (in pixels) of the indent cells in a hierarchical Grid.
		/// </summary>
		[DefaultValue(16), Description("The width (in pixels) of the indent cells in a hierarchical Grid.")]
		public int IndentCellWidth
		{
			get
			{
				object _width = ViewState["IndentCellWidth"];
				// The fallback of 16 must stay in step with the DefaultValue(16) attribute above.
				return (_width == null) ? 16 : (int) _width;
			}
			set
			{
				ViewState["IndentCellWidth"] = value;
			}
		}

		/// <summary>
		/// The CssClass to apply to indentation cells in hierarchical Grids.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to apply to indentation cells in hierarchical Grids.")]
		public string IndentCellCssClass
		{
			get
			{
				object _cssClass = ViewState["IndentCellCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["IndentCellCssClass"] = value;
			}
		}

		/// <summary>
		/// Whether to take on the dimensions of the containing element.
		/// </summary> 
		[DefaultValue(false), Category("Layout")]
		[Description("Whether to take on the dimensions of the containing element.")]
		public bool FillContainer
		{
			get
			{
				object _fillContainer = ViewState["FillContainer"];
				// A missing entry reads as false, so only a stored true turns this on.
				return ((_fillContainer != null) && (bool) _fillContainer);
			}
			set
			{
				ViewState["FillContainer"] = value;
			}
		}

		#endregion

		#region External Integration Properties

		/// <summary>
		/// The comma-separated list of IDs of DOM elements and ComponentArt controls which this Grid's items can be dropped onto.
		/// </summary>
		[DefaultValue(""), Category("Animation")]
		[Description("The comma-separated list of IDs of DOM elements and ComponentArt controls which this Grid's items can be dropped onto.")]
		public string ExternalDropTargets
		{
			get
			{
				object _dropIds = ViewState["ExternalDropTargets"];
				return (_dropIds == null) ? string.Empty : (string) _dropIds;
			}
			set
			{
				ViewState["ExternalDropTargets"] = value;
			}
		}

		/// <summary>
		/// URL of image to use for indicating the expandability of a Grid item.
		/// </summary>
		[DefaultValue(""), Description("URL of image to use for indicating the expandability of a Grid item.")]
		public string ExpandImageUrl
		{
			get
			{
				object _url = ViewState["ExpandImageUrl"];
				return (_url == null) ? string.Empty : (string) _url;
			}
			set
			{
				ViewState["ExpandImageUrl"] = value;
			}
		}

		/// <summary>
		/// URL of image to use for indicating the non-expandability of a Grid item.
		/// </summary>
		[DefaultValue(""), Description("URL of image to use for indicating the non-expandability of a Grid item.")]
		public string NoExpandImageUrl
		{
			get
			{
				object _url = ViewState["NoExpandImageUrl"];
				return (_url == null) ? string.Empty : (string) _url;
			}
			set
			{
				ViewState["NoExpandImageUrl"] = value;
			}
		}

		#endregion

		#region Client-side Event Handlers

		/// <summary>
		/// The ID of the client-side handler for the OnContextMenu (right-click) event.
		/// </summary>
		[DefaultValue(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Description("The ID of the client-side handler for the OnContextMenu (right-click) event.")]
		public string OnContextMenu
		{
			get
			{
				object _val = ViewState["OnContextMenu"];
				return (_val == null) ? string.Empty : (string) _val;
			}
			set
			{
				ViewState["OnContextMenu"] = value;
			}
		}

		#endregion

		#region Animation Properties

		/// <summary>
		/// The slide type to use for the expand animation.
		/// </summary>
		[DefaultValue(SlideType.ExponentialDecelerate), Category("Animation"), Description("The slide type to use for the expand animation.")]
		public SlideType ExpandSlide
		{
			get
			{
				object _type = ViewState["ExpandSlide"];
				// The enum is stored boxed, so the cast needs the stored object to be a SlideType.
				// An unset entry falls back to ExponentialDecelerate, matching the attribute.
				return (_type == null) ? SlideType.ExponentialDecelerate : (SlideType) _type;
			}
			set
			{
				ViewState["ExpandSlide"] = value;
			}
		}

		/// <summary>
		/// The duration (in milliseconds) of the expand animation.
		/// </summary>
		[DefaultValue(200), Category("Animation"), Description("The duration (in milliseconds) of the expand animation.")]
		public int ExpandDuration
		{
			get
			{
				object _duration = ViewState["ExpandDuration"];
				// An unset entry gives 200 milliseconds, matching the DefaultValue attribute.
				return (_duration == null) ? 200 : (int) _duration;
			}
			set
			{
				ViewState["ExpandDuration"] = value;
			}
		}

		/// <summary>
		/// The transition effect to use for the expand animation.
		/// </summary>
		[DefaultValue(TransitionType.None), Category("Animation"), Description("The transition effect to use for the expand animation.")]
		public TransitionType ExpandTransition
		{
			get
			{
				object _transition = ViewState["ExpandTransition"];
				return (_transition == null) ? TransitionType.None : (TransitionType) _transition;
			}
			set
			{
				ViewState["ExpandTransition"] = value;
			}
		}

		/// <summary>
		/// The string defining a custom transition filter to use for the expand animation.
		/// </summary>
		[DefaultValue(""), Category("Animation"), Description("The string defining a custom transition filter to use for the expand animation.")]
		public string ExpandTransitionCustomFilter
		{
			get
			{
				object _filter = ViewState["ExpandTransitionCustomFilter"];
				return (_filter == null) ? string.Empty : (string) _filter;
			}
			set
			{
				ViewState["ExpandTransitionCustomFilter"] = value;
			}
		}

		#endregion

		#region Loading Panel Properties

		/// <summary>
		/// Whether to display a special feedback panel while callback data is loading.
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether to display a special feedback panel while callback data is loading.")]
		public bool LoadingPanelEnabled
		{
			get
			{
				object _enabled = ViewState["LoadingPanelEnabled"];
				// A missing entry reads as true, so only an explicitly stored false turns the
				// loading panel off.
				return (_enabled == null) || (bool) _enabled;
			}
			set
			{
				ViewState["LoadingPanelEnabled"] = value;
			}
		}

		/// <summary>
		/// The ID of the client template to use for feedback while waiting on a callback to complete.
		/// </summary>
		[DefaultValue(""), Description("The ID of the client template to use for feedback while waiting on a callback to complete.")]
		public string LoadingPanelClientTemplateId
		{
			get
			{
				object _template = ViewState["LoadingPanelClientTemplateId"];
				return (_template == null) ? string.Empty : (string) _template;
			}
			set
			{
				ViewState["LoadingPanelClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The duration of the fade effect when transitioning the loading template, in milliseconds.
		/// </summary>
		[DefaultValue(0), Description("The duration of the fade effect when transitioning the loading template, in milliseconds.")]
		public int LoadingPanelFadeDuration
		{
			get
			{
				object _duration = ViewState["LoadingPanelFadeDuration"];
				return (_duration == null) ? 0 : (int) _duration;
			}
			set
			{
				ViewState["LoadingPanelFadeDuration"] = value;
			}
		}

		/// <summary>
		/// The maximum opacity percentage to fade to.
		/// </summary>
		[DefaultValue(100), Description("The maximum opacity percentage to fade to.")]
		public int LoadingPanelFadeMaximumOpacity
		{
			get
			{
				object _opacity = ViewState["LoadingPanelFadeMaximumOpacity"];
				// An unset entry gives 100, the top of the percentage range.
				return (_opacity == null) ? 100 : (int) _opacity;
			}
			set
			{
				ViewState["LoadingPanelFadeMaximumOpacity"] = value;
			}
		}

		/// <summary>
		/// The position of the loading panel relative to the Grid.
		/// </summary>
		[DefaultValue(GridRelativePosition.TopCenter), Category("Layout"), Description("The position of the loading panel relative to the Grid.")]
		public GridRelativePosition LoadingPanelPosition
		{
			get
			{
				object _pos = ViewState["LoadingPanelPosition"];
				// An unset entry falls back to TopCenter, matching the DefaultValue attribute.
				return (_pos == null) ? GridRelativePosition.TopCenter : (GridRelativePosition) _pos;
			}
			set
			{
				ViewState["LoadingPanelPosition"] = value;
			}
		}

		/// <summary>
		/// The X offset (in pixels) of the loading panel from its relative position.
		/// </summary>
		[DefaultValue(0), Description("The X offset (in pixels) of the loading panel from its relative position.")]
		public int LoadingPanelOffsetX
		{
			get
			{
				object _offset = ViewState["LoadingPanelOffsetX"];
				return (_offset == null) ? 0 : (int) _offset;
			}
			set
			{
				ViewState["LoadingPanelOffsetX"] = value;
			}
		}

		/// <summary>
		/// The Y offset (in pixels) of the loading panel from its relative position.
		/// </summary>
		[DefaultValue(0), Description("The Y offset (in pixels) of the loading panel from its relative position.")]
		public int LoadingPanelOffsetY
		{
			get
			{
				object _offset = ViewState["LoadingPanelOffsetY"];
				return (_offset == null) ? 0 : (int) _offset;
			}
			set
			{
				ViewState["LoadingPanelOffsetY"] = value;
			}
		}

		#endregion

		#region Filter, Group, and Sort Properties

		/// <summary>
		/// The filter (SQL WHERE expression) to apply to the data.
		/// </summary>
		[DefaultValue(""), Description("The filter (SQL WHERE expression) to apply to the data.")]
		public string Filter
		{
			get
			{
				object _filter = ViewState["Filter"];
				return (_filter == null) ? string.Empty : (string) _filter;
			}
			set
			{
				ViewState["Filter"] = value;
			}
		}

		/// <summary>
		/// The grouping (SQL GROUP BY expression) to use on the data.
		/// </summary>
		[DefaultValue(""), Description("The grouping (SQL GROUP BY expression) to use on the data.")]
		public string GroupBy
		{
			get
			{
				object _groupBy = ViewState["GroupBy"];
				return (_groupBy == null) ? string.Empty : (string) _groupBy;
			}
			set
			{
				ViewState["GroupBy"] = value;
			}
		}

		/// <summary>
		/// Whether to pre-expand all groups.
		/// </summary>
		[
		DefaultValue(false), Category("Behavior"), Description("Whether to pre-expand all groups.")
		]
		public bool PreExpandOnGroup
		{
			get
			{
				object _preExpand = ViewState["PreExpandOnGroup"];
				return ((_preExpand != null) && (bool) _preExpand);
			}
			set
			{
				ViewState["PreExpandOnGroup"] = value;
			}
		}

		#endregion

		#region Server-Side Data Constraints Properties

		/// <summary>
		/// The number of items that this Grid contains.
		/// </summary>
		[Description("The number of items (records) that this Grid contains.")]
		public int RecordCount
		{
			get
			{
				object _val = ViewState["RecordCount"];
				// Drives PageCount both for ungrouped data and for the record and row grouping
				// modes. When unset it reads 0, which gives 0 pages.
				return (_val == null) ? 0 : (int) _val;
			}
			set
			{
				ViewState["RecordCount"] = value;
			}
		}

		/// <summary>
		/// The offset to render items from. Setting this will override the paging mechanism.
		/// </summary>
		[DefaultValue(0), Description("The offset to render items from. Setting this will override the paging mechanism.")]
		public int RecordOffset
		{
			get
			{
				object _val = ViewState["RecordOffset"];
				return (_val == null) ? 0 : (int) _val;
			}
			set
			{
				ViewState["RecordOffset"] = value;
			}
		}

		#endregion

		#region Paging Properties

		/// <summary>
		/// The number of items to render per page of the Grid. Default: 20.
		/// </summary>
		[DefaultValue(20), Description("The number of items to render per page of the Grid. Default: 20.")]
		public int PageSize
		{
			get
			{
				object _pageSize = ViewState["PageSize"];
				// Used as the divisor in PageCount only when the data is not grouped.
				return (_pageSize == null) ? 20 : (int) _pageSize;
			}
			set
			{
				ViewState["PageSize"] = value;
			}
		}

		/// <summary>
		/// The number of pages in this Grid. Read-only.
		/// </summary>
		[Description("The number of pages in this Grid. Read-only.")]
		public int PageCount
		{
			// Computed on every read from the grouping, count and page size settings, so nothing
			// is stored in ViewState for it. The division is done in double and rounded up so a
			// partial last page still counts. For example, 45 records at 20 per page gives
			// ceiling(2.25) = 3, and 0 records gives 0 pages.
			get
			{
				// GroupBy reads back as empty when unset or set to null, so comparing with "" is
				// enough to tell grouped from ungrouped data.
				if (GroupBy != "")
				{
					// In record or row modes, and when the obsolete GroupingPageByRow flag is set,
					// pages are counted from RecordCount. Otherwise they are counted in groups: 7
					// groups at a GroupingPageSize of 3 give ceiling(2.33) = 3 pages. Grouped data
					// is always divided by GroupingPageSize, never by PageSize.
					if (GroupingMode == GridGroupingMode.ConstantRecords || GroupingMode == GridGroupingMode.ConstantRows || GroupingPageByRow)
						return (int) Math.Ceiling(RecordCount/(double) GroupingPageSize);
					else
						return (int) Math.Ceiling(NumGroupings/(double) GroupingPageSize);
				}
				else
					return (int) Math.Ceiling(RecordCount/(double) PageSize);
			}
		}

		#endregion

		#region Pager Properties

		/// <summary>
		/// The type of pager to render.
		/// </summary>
		[
		DefaultValue(GridPagerStyle.Numbered),
		Description("The type of pager to render."),
		]
		public GridPagerStyle PagerStyle
		{
			get
			{
				object _pagerStyle = ViewState["PagerStyle"];
				// An unset entry falls back to Numbered, matching the DefaultValue attribute.
				return (_pagerStyle == null) ? GridPagerStyle.Numbered : (GridPagerStyle) _pagerStyle;
			}
			set
			{
				ViewState["PagerStyle"] = value;
			}
		}

		/// <summary>
		/// The CssClass to apply to the pager text.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to apply to the pager text.")]
		public string PagerTextCssClass
		{
			get
			{
				object _cssClass = ViewState["PagerTextCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["PagerTextCssClass"] = value;
			}
		}

		/// <summary>
		/// The ID of the client template to use for the pager info panel.
		/// </summary>
		[DefaultValue(""), Description("The ID of the client template to use for the pager info panel.")]
		public string PagerInfoClientTemplateId
		{
			get
			{
				object _id = ViewState["PagerInfoClientTemplateId"];
				return (_id == null) ? string.Empty : (string) _id;
			}
			set
			{
				ViewState["PagerInfoClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The relative position within the Grid of the pager.
		/// </summary>
		[DefaultValue(GridElementPosition.BottomLeft), Description("The relative position within the Grid of the pager.")]
		public GridElementPosition PagerPosition
		{
			get
			{
				object _pagerPos = ViewState["PagerPosition"];
				return (_pagerPos == null) ? GridElementPosition.BottomLeft : (GridElementPosition) _pagerPos;
			}
			set
			{
				ViewState["PagerPosition"] = value;
			}
		}

		/// <summary>
		/// The relative position within the Grid of the pager info panel.
		/// </summary>
		[
		DefaultValue(GridElementPosition.BottomRight),
		Description("The relative position within the Grid of the pager info panel."),
		]
		public GridElementPosition PagerInfoPosition
		{
			get
			{
				object _pagerPos = ViewState["PagerInfoPosition"];
				return (_pagerPos == null) ? GridElementPosition.BottomRight : (GridElementPosition) _pagerPos;
			}
			set
			{
				ViewState["PagerInfoPosition"] = value;
			}
		}

		/// <summary>
		/// The URL of the folder which contains pager images.
		/// </summary>
		[
		DefaultValue(""),
		Description("The URL of the folder which contains pager images."),
		]
		public string PagerImagesFolderUrl
		{
			get
			{
				object _folder = ViewState["PagerImagesFolderUrl"];
				return (_folder == null) ? string.Empty : (string) _folder;
			}
			set
			{
				ViewState["PagerImagesFolderUrl"] = value;
			}
		}

		/// <summary>
		/// The height (in pixels) of pager buttons.
		/// </summary>
		[DefaultValue(0), Description("The height (in pixels) of pager buttons.")]
		public int PagerButtonHeight
		{
			get
			{
				object _buttonHeight = ViewState["PagerButtonHeight"];
				return (_buttonHeight == null) ? 0 : (int) _buttonHeight;
			}
			set
			{
				ViewState["PagerButtonHeight"] = value;
			}
		}

		/// <summary>
		/// The width (in pixels) of pager buttons.
		/// </summary>
		[DefaultValue(0), Description("The width (in pixels) of pager buttons.")]
		public int PagerButtonWidth
		{
			get
			{
				object _width = ViewState["PagerButtonWidth"];
				return (_width == null) ? 0 : (int) _width;
			}
			set
			{
				ViewState["PagerButtonWidth"] = value;
			}
		}

		/// <summary>
		/// The padding (in pixels) to apply to the pager buttons. Default: 5.
		/// </summary>
		[DefaultValue(5), Description("The padding (in pixels) to apply to the pager buttons. Default: 5.")]
		public int PagerButtonPadding
		{
			get
			{
				object _padding = ViewState["PagerButtonPadding"];
				// An unset entry gives 5 pixels, matching the DefaultValue attribute and the
				// summary.
				return (_padding == null) ? 5 : (int) _padding;
			}
			set
			{
				ViewState["PagerButtonPadding"] = value;
			}
		}

		/// <summary>
		/// Whether to look for and use hover images for the pager (on mouse over).
		/// </summary>
		[
		DefaultValue(false),
		Description("Whether to look for and use hover images for the pager (on mouse over)."),
		]
		public bool PagerButtonHoverEnabled
		{
			get
			{
				object _hoverEnabled = ViewState["PagerButtonHoverEnabled"];
				return ((_hoverEnabled != null) && (bool) _hoverEnabled);
			}
			set
			{
				ViewState["PagerButtonHoverEnabled"] = value;
			}
		}

		/// <summary>
		/// Whether to look for and use active images for the pager (on mouse down).
		/// </summary>
		[
		DefaultValue(false),
		Description("Whether to look for and use active images for the pager (on mouse down)."),
		]
		public bool PagerButtonActiveEnabled
		{
			get
			{
				object _activeEnabled = ViewState["PagerButtonActiveEnabled"];
				return ((_activeEnabled != null) && (bool) _activeEnabled);
			}
			set
			{
				ViewState["PagerButtonActiveEnabled"] = value;
			}
		}

		/// <summary>
		/// Whether to pad incomplete pages by rendering empty rows.
		/// </summary>
		[DefaultValue(false), Description("Whether to pad incomplete pages by rendering empty rows.")]
		public bool PagePaddingEnabled
		{
			get
			{
				object _padEnabled = ViewState["PagePaddingEnabled"];
				return ((_padEnabled != null) && (bool) _padEnabled);
			}
			set
			{
				ViewState["PagePaddingEnabled"] = value;
			}
		}

		#endregion

		#region Behavior Properties

		/// <summary>
		/// Whether to enable manual paging in this Grid.
		/// </summary>
		[DefaultValue(false), Category("Behavior"), Description("Whether to enable manual paging in this Grid.")]
		public bool ManualPaging
		{
			get
			{
				object _manualPaging = ViewState["ManualPaging"];
				return ((_manualPaging != null) && (bool) _manualPaging);
			}
			set
			{
				ViewState["ManualPaging"] = value;
			}
		}

		/// <summary>
		/// Whether to enable keyboard control of this Grid.
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether to enable keyboard control of this Grid.")]
		public bool KeyboardEnabled
		{
			get
			{
				object _enabled = ViewState["KeyboardEnabled"];
				// A missing entry reads as true, so keyboard control stays on unless false is
				// stored.
				return ((_enabled == null) || (bool) _enabled);
			}
			set
			{
				ViewState["KeyboardEnabled"] = value;
			}
		}

		#endregion

		#region Grouping Properties

		/// <summary>
		/// The type of grouping behaviour to employ.
		/// </summary>
		[DefaultValue(GridGroupingMode.ConstantGroups), Description("The type of grouping behaviour to employ.")]
		public GridGroupingMode GroupingMode
		{
			get
			{
				object _val = ViewState["GroupingMode"];
				// With this default, grouped pages are counted by NumGroupings unless
				// GroupingPageByRow is set.
				return (_val == null) ? GridGroupingMode.ConstantGroups : (GridGroupingMode) _val;
			}
			set
			{
				ViewState["GroupingMode"] = value;
			}
		}

		/// <summary>
		/// The ID of the client template to use for the drop-to-group panel on the Grid.
		/// </summary>
		[DefaultValue(""), Description("The ID of the client template to use for the drop-to-group panel on the Grid.")]
		public string GroupByClientTemplateId
		{
			get
			{
				object _id = ViewState["GroupByClientTemplateId"];
				return (_id == null) ? string.Empty : (string) _id;
			}
			set
			{
				ViewState["GroupByClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The CssClass to use for the drop-to-group panel on the Grid.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to use for the drop-to-group panel on the Grid.")]
		public string GroupByCssClass
		{
			get
			{
				object _cssClass = ViewState["GroupByCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["GroupByCssClass"] = value;
			}
		}

		/// <summary>
		/// The CssClass to apply to each section (grouping) in the drop-to-group feedback.
		/// </summary>
		[
		DefaultValue(""),
		Description("The CssClass to apply to each section (grouping) in the drop-to-group feedback.")
		]
		public string GroupBySectionCssClass
		{
			get
			{
				object _cssClass = ViewState["GroupBySectionCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["GroupBySectionCssClass"] = value;
			}
		}

		/// <summary>
		/// The CssClass to apply to each section (grouping) separator area in the drop-to-group feedback.
		/// </summary>
		[
		DefaultValue("")
		]
		[Description("The CssClass to apply to each section (grouping) separator area in the drop-to-group feedback.")]
		public string GroupBySectionSeparatorCssClass
		{
			get
			{
				object _cssClass = ViewState["GroupBySectionSeparatorCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["GroupBySectionSeparatorCssClass"] = value;
			}
		}

		/// <summary>
		/// The URL of the image to use for indicating that the grouping sort order is ascending.
		/// </summary>
		[DefaultValue("")]
		[Description("The URL of the image to use for indicating that the grouping sort order is ascending.")]
		public string GroupBySortAscendingImageUrl
		{
			get
			{
				object _url = ViewState["GroupBySortAscendingImageUrl"];
				return (_url == null) ? string.Empty : (string) _url;
			}
			set
			{
				ViewState["GroupBySortAscendingImageUrl"] = value;
			}
		}

		/// <summary>
		/// The URL of the image to use for indicating that the grouping sort order is descending.
		/// </summary>
		[DefaultValue(""), Description("The URL of the image to use for indicating that the grouping sort order is descending.")]
		public string GroupBySortDescendingImageUrl
		{
			get
			{
				object _url = ViewState["GroupBySortDescendingImageUrl"];
				return (_url == null) ? string.Empty : (string) _url;
			}
			set
			{
				ViewState["GroupBySortDescendingImageUrl"] = value;
			}
		}

		/// <summary>
		/// The width (in pixels) of the grouping sort order images.
		/// </summary>
		[DefaultValue(0), Description("The width (in pixels) of the grouping sort order images.")]
		public int GroupBySortImageWidth
		{
			get
			{
				object _width = ViewState["GroupBySortImageWidth"];
				return (_width == null) ? 0 : (int) _width;
			}
			set
			{
				ViewState["GroupBySortImageWidth"] = value;
			}
		}

		/// <summary>
		/// The height (in pixels) of the grouping sort order images.
		/// </summary>
		[DefaultValue(0), Description("The height (in pixels) of the grouping sort order images.")]
		public int GroupBySortImageHeight
		{
			get
			{
				object _height = ViewState["GroupBySortImageHeight"];
				return (_height == null) ? 0 : (int) _height;
			}
			set
			{
				ViewState["GroupBySortImageHeight"] = value;
			}
		}

		/// <summary>
		/// The text to display ahead of grouping sections in the header. Default: "Group by:".
		/// </summary>
		[DefaultValue("Group by:"), Description("The text to display ahead of grouping sections in the header. Default: \"Group by:\".")]
		public string GroupByText
		{
			get
			{
				object _text = ViewState["GroupByText"];
				// Only a missing entry falls back to "Group by:". Storing an empty string keeps it
				// empty rather than restoring the default text.
				return (_text == null) ? "Group by:" : (string) _text;
			}
			set
			{
				ViewState["GroupByText"] = value;
			}
		}

		/// <summary>
		/// The CssClass to apply to the drop-to-group feedback text.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to apply to the drop-to-group feedback text.")]
		public string GroupByTextCssClass
		{
			get
			{
				object _cssClass = ViewState["GroupByTextCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["GroupByTextCssClass"] = value;
			}
		}

		/// <summary>
		/// The text to display in a group header when the group continues from the previous page.
		/// </summary>
		[DefaultValue("cont'd"), Description("The text to display in a group header when the group continues from the previous page.")]
		public string GroupContinuedText
		{
			get
			{
				object _text = ViewState["GroupContinuedText"];
				// Only a missing entry falls back to "cont'd". An empty string that has been set
				// is returned as it is.
				return (_text == null) ? "cont'd" : (string) _text;
			}
			set
			{
				ViewState["GroupContinuedText"] = value;
			}
		}

		/// <summary>
		/// The text to display in a group header when the group continues on the next page.
		/// </summary>
		[DefaultValue("more..."), Description("The text to display in a group header when the group continues on the next page.")]
		public string GroupContinuingText
		{
			get
			{
				object _text = ViewState["GroupContinuingText"];
				// Only a missing entry falls back to "more...". An empty string that has been set
				// is returned as it is.
				return (_text == null) ? "more..." : (string) _text;
			}
			set
			{
				ViewState["GroupContinuingText"] = value;
			}
		}

		/// <summary>
		/// The location in the Grid to render the drop-to-group indicator.
		/// </summary>
		[
		DefaultValue(GridElementPosition.TopLeft),
		Description("The location in the Grid to render the drop-to-group indicator.")
		]
		public GridElementPosition GroupingNotificationPosition
		{
			get
			{
				object _pos = ViewState["GroupingNotificationPosition"];
				return (_pos == null) ? GridElementPosition.TopLeft : (GridElementPosition) _pos;
			}
			set
			{
				ViewState["GroupingNotificationPosition"] = value;
			}
		}

		/// <summary>
		/// The CssClass to apply to the grouping notification text.
		/// </summary>
		[DefaultValue(""), Description("The CssClass to apply to the grouping notification text.")]
		public string GroupingNotificationTextCssClass
		{
			get
			{
				object _cssClass = ViewState["GroupingNotificationTextCssClass"];
				return (_cssClass == null) ? string.Empty : (string) _cssClass;
			}
			set
			{
				ViewState["GroupingNotificationTextCssClass"] = value;
			}
		}

		/// <summary>
		/// The text to use for indicating drop-to-group functionality.
		/// </summary>
		[
		DefaultValue("Drag a column to this area to group by it."),
		Description("The text to use for indicating drop-to-group functionality."),
		]
		public string GroupingNotificationText
		{
			get
			{
				object _text = ViewState["GroupingNotificationText"];
				// Only a missing entry falls back to the default notification text. An empty
				// string that has been set is returned as it is.
				return (_text == null) ? "Drag a column to this area to group by it." : (string) _text;
			}
			set
			{
				ViewState["GroupingNotificationText"] = value;
			}
		}

		/// <summary>
		/// Whether to page based on rows rather than groups, when grouped.
		/// </summary>
		[DefaultValue(false), Description("Whether to page based on rows rather than groups, when grouped."), Obsolete("Deprecated.  Use GridGroupingMode.ConstantRecords instead.", false)]
		public bool GroupingPageByRow
		{
			get
			{
				// PageCount still reads this flag, so setting it true makes grouped paging count
				// records even under the default ConstantGroups mode.
				object _val = ViewState["GroupingPageByRow"];
				return ((_val != null) && (bool) _val);
			}
			set
			{
				ViewState["GroupingPageByRow"] = value;
			}
		}

		/// <summary>
		/// The page size to use for grouped data.
		/// </summary>
		[
		DefaultValue(20), Description("The page size to use for grouped data.")
		]
		public int GroupingPageSize
		{
			get
			{
				object _pageSize = ViewState["GroupingPageSize"];
				// Used as the divisor in PageCount whenever GroupBy is not empty.
				return (_pageSize == null) ? 20 : (int) _pageSize;
			}
			set
			{
				ViewState["GroupingPageSize"] = value;
			}
		}

		/// <summary>
		/// Whether to count group headings as rows enforcing GroupingPageSize.
		/// </summary>
		[DefaultValue(false), Description("Whether to count group headings as rows enforcing GroupingPageSize."), Obsolete("Deprecated.  Use GridGroupingMode.ConstantRows instead.", false)]
		public bool GroupingCountHeadingsAsRows
		{
			get
			{
				// The ViewState key is "GroupingTreatHeadingsAsRows", not the property name. Both
				// accessors must keep using it, or a value saved under this key would read back as
				// false.
				object _val = ViewState["GroupingTreatHeadingsAsRows"];
				return ((_val != null) && (bool) _val);
			}
			set
			{
				ViewState["GroupingTreatHeadingsAsRows"] = value;
			}
		}

		#endregion

		#region Loading Properties

		/// <summary>
		/// Whether we are currently in a callback request.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Whether we are currently in a callback request.")]
		public bool IsCallback
		{
			// The answer is worked out once per control instance and then cached in _isCallback,
			// so later reads do not see changes to the request.
			get
			{
				if (! _isCallbackProcessed)
				{
					// With no HTTP context or request, for example at design time or on a very
					// early read, the scan is skipped. The result is still marked as processed, so
					// false sticks for the rest of this instance's life.
					if (Context != null && Context.Request != null)
					{
						// Request.Params merges query string, form, cookies and server variables,
						// so the marker key matches wherever the client sent it.
						foreach (string key in Context.Request.Params.AllKeys)
						{
							// AllKeys can hold null, for example for a query string value with no
							// name, so null keys are skipped. A key such as "Cart_Grid1_Callback"
							// matches: it starts with the prefix and "_Callback" is found after
							// index 0. The scan stops at the first match.
							if (key != null && key.StartsWith("Cart_") && key.IndexOf("_Callback") > 0)
							{
								_isCallback = true;
								_isCallbackProcessed = true;
								break;
							}
						}
					}
					// Set on both paths so the scan of request keys runs at most once, whether or
					// not a marker was found.
					_isCallbackProcessed = true;
				}
				return _isCallback;
			}
		}

		#endregion

		#region Collections Properties and Methods

		/// <summary>
		/// The collection of GridItems in this Grid.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Description("The collection of GridItems in this Grid.")
		]
		public GridItemCollection Items
		{
			get
			{
				// Created on first read, so this property never returns null. The collection is
				// held in a field, not in ViewState.
				if (_items == null)
					_items = new GridItemCollection();
				return _items;
			}
		}

		/// <summary>
		/// The collection of GridLevels in this Grid.
		/// </summary>
		[
		PersistenceMode(PersistenceMode.InnerProperty), Browsable(false), Description("The collection of GridLevels in this Grid.")
		]
		public GridLevelCollection Levels
		{
			get
			{
				// Created on first read, so this property never returns null. The collection is
				// held in a field, not in ViewState.
				if (_levels == null)
					_levels = new GridLevelCollection();
				return _levels;
			}
		}

		/// <summary>
		/// A list of images to preload.
		/// </summary>
		[Description("A list of images to preload.")]
		StringCollection PreloadImages
		{
			get
			{
				// Created on first read, so this private property never returns null. The
				// collection is held in a field, not in ViewState.
				if (_preloadImages == null)
					_preloadImages = new StringCollection();
				return _preloadImages;
			}
		}

		#endregion

		#region ItemDragging Properties

		/// <summary>
		/// The ID of the client template to use for the item being dragged.
		/// </summary>
		[DefaultValue(""), Description("The ID of the client template to use for the item being dragged.")]
		public string ItemDraggingClientTemplateId
		{
			get
			{
				object _id = ViewState["ItemDraggingClientTemplateId"];
				return (_id == null) ? "" : (string)_id;
			}
			set
			{
				ViewState["ItemDraggingClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The CSS class to apply to the item being dragged.
		/// </summary>
		[DefaultValue(""), Description("The CSS class to apply to the item being dragged.")]
		public string ItemDraggingCssClass
		{
			get
			{
				object _cssClass = ViewState["ItemDraggingCssClass"];
				return (_cssClass == null) ? "" : (string)_cssClass;
			}
			set
			{
				ViewState["ItemDraggingCssClass"] = value;
			}
		}

		/// <summary>
		/// Whether to permit items to be dragged.
		/// </summary>
		[DefaultValue(false), Description("Whether to permit items to be dragged.")]
		public bool ItemDraggingEnabled
		{
			get
			{
				object _enabled = ViewState["ItemDraggingEnabled"];
				return ((_enabled != null) && (bool)_enabled);
			}
			set
			{
				ViewState["ItemDraggingEnabled"] = value;
			}
		}

		#endregion

		#region Miscellaneous Properties and Methods

		/// <summary>
		/// Whether to data bind server templates at the moment they are instantiated.
		/// </summary>
		[DefaultValue(false), Description("Whether to data bind server templates at the moment they are instantiated.")]
		public bool PreBindServerTemplates
		{
			get
			{
				object _enabled = ViewState["PreBindServerTemplates"];
				return ((_enabled != null) && (bool)_enabled);
			}
			set
			{
				ViewState["PreBindServerTemplates"] = value;
			}
		}

		/// <summary>
		/// Whether to pre-load all levels. Default: true.
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether to pre-load all levels. Default: true.")]
		public bool PreloadLevels
		{
			get
			{
				object _preloadLevels = ViewState["PreloadLevels"];
				// A missing entry reads as true, so all levels are preloaded unless false is
				// stored.
				return ((_preloadLevels == null) || (bool) _preloadLevels);
			}
			set
			{
				ViewState["PreloadLevels"] = value;
			}
		}

		#endregion
	}
	#endregion
}
