/*
 * A server-side grid web control whose settings are mostly kept in view state, so values set in
 * markup or code survive postbacks and callbacks. Each ViewState-backed getter returns a fixed
 * fallback while its key is unset, and that fallback matches the property's DefaultValue
 * attribute. Collections and some per-request state (client events, client templates, expanded
 * group info, server groups, the bound data source) live in plain fields that are created lazily
 * on first read and are not stored in view state. CausedCallback tells whether the current request
 * was a callback aimed at this instance, using a request key built from GetSaneId.
 * NeedServerGroups combines grouping, paging and running-mode settings to decide whether groups
 * must be supplied by the server.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using ZalneLix.UMS.ComponentArt.Licensing;
using ZalneLix.UMS.ComponentArt.Licensing.Providers;
using ZalneLix.UMS.ComponentArt.Web.UI;
using ZalneLix.UMS.ComponentArt.Web.UI.Design;

namespace ZalneLix.UMS.ComponentArt.Web.UI.N2
{
  [
    Designer(typeof(GridDesigner)),
    LicenseProvider(typeof(RedistributableLicenseProvider)), 
    Guid("ab8ac146-b267-425d-8b6f-037f0564954e"),
    ParseChildren(true),
    ToolboxData("<{0}:Grid runat=\"server\" Width=\"500\"></{0}:Grid>")
  ]
  public sealed partial class Grid : WebControl, IPostBackEventHandler
  {
    #region Private member variables
    /// <summary>
    /// Lookup table created on first access through ExpandedGroupInfo; it is a plain field, so it
    /// starts empty on every request and nothing in it survives a postback.
    /// </summary>
    private Hashtable _expandedGroups;
    /// <summary>
    /// Backing list for ServerGroups, created lazily; like _expandedGroups it is per-request only
    /// and is not saved to view state.
    /// </summary>
    private ArrayList _serverGroups;
    private DataView _dataView;
    private ClientTemplateCollection _clientTemplates;
    /// <summary>
    /// The bound data object is held only in this field, not in view state. It must therefore be
    /// assigned again on each request that needs to bind data.
    /// </summary>
    private object _dataSource;
    private GridItemCollection _items;
    private GridLevelCollection _levels;
    private StringCollection _preloadImages;
    private GridServerTemplateCollection _serverTemplates;
    private Grid.GridItemEventHandler _firstItemEvent;
    private Grid.GridItemEventHandler _secondItemEvent;
    private Grid.GridItemEventHandler _thirdItemEvent;
    private Grid.GridItemEventHandler _fourthItemEvent;
    private Grid.ItemCheckChangedEventHandler _itemCheckChanged;
    private Grid.ItemCommandEventHandler _itemCommand;
    private Grid.ItemDataBoundEventHandler _itemDataBound;
    private Grid.ItemContentCreatedEventHandler _itemContentCreated;
    private Grid.PageIndexChangedEventHandler _pageIndexChanged;
    private Grid.ScrollEventHandler _scroll;
    private Grid.ColumnReorderEventHandler _columnReorder;
    private Grid.FilterCommandEventHandler _filterCommand;
    private Grid.GroupCommandEventHandler _groupCommand;
    private Grid.SortCommandEventHandler _sortCommand;
    private Grid.NeedGroupDataEventHandler _needGroupData;
    private Grid.NeedGroupsEventHandler _needGroups;
    private Grid.NeedRebindEventHandler _needRebind;
    private Grid.NeedDataSourceEventHandler _needDataSource;
    private Grid.NeedChildDataSourceEventHandler _needChildDataSource;
    private Grid.AfterCallbackEventHandler _afterCallback;
    private Grid.BeforeCallbackEventHandler _beforeCallback;
    #endregion

    #region Public instance properties
    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to allow the runtime resizing of columns in this Grid.")
    ]
    public bool AllowColumnResizing
    {
      get
      {
        // StateBag returns null for a key that was never assigned, so a null here means "not set"
        // and the getter falls back to true. Once a value is assigned, even true, the key holds it
        // and the fallback no longer applies. A non-bool stored under this key would make the cast
        // throw InvalidCastException.
        object _value = ViewState["AllowColumnResizing"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["AllowColumnResizing"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to allow editing of data in this Grid.")
    ]
    public bool AllowEditing
    {
      get
      {
        object _value = ViewState["AllowEditing"];
        // Same lookup written for a false default. A null value short-circuits to false, otherwise
        // the stored bool is returned unchanged.
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AllowEditing"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to allow horizontal scrolling of this Grid.")
    ]
    public bool AllowHorizontalScrolling
    {
      get
      {
        object _value = ViewState["AllowHorizontalScrolling"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AllowHorizontalScrolling"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to allow HTML content in this Grid.")
    ]
    public bool AllowHtmlContent
    {
      get
      {
        object _value = ViewState["AllowHtmlContent"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["AllowHtmlContent"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to allow multiple selection in this Grid.")
    ]
    public bool AllowMultipleSelect
    {
      get
      {
        object _value = ViewState["AllowMultipleSelect"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["AllowMultipleSelect"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to allow paging in this Grid.")
    ]
    public bool AllowPaging
    {
      get
      {
        object _value = ViewState["AllowPaging"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["AllowPaging"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to allow vertical scrolling of the Grid's data area, when its height exceeds the allocated height.")
    ]
    public bool AllowVerticalScrolling
    {
      get
      {
        object _value = ViewState["AllowVerticalScrolling"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AllowVerticalScrolling"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to allow text selection in this Grid.")
    ]
    public bool AllowTextSelection
    {
      get
      {
        object _value = ViewState["AllowTextSelection"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AllowTextSelection"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to automatically adjust the page size to the height of the Grid.")
    ]
    public bool AutoAdjustPageSize
    {
      get
      {
        object _value = ViewState["AutoAdjustPageSize"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoAdjustPageSize"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a callback when an item is checked or unchecked.")
    ]
    public bool AutoCallBackOnCheckChanged
    {
      get
      {
        // The callback and postback flags for the same action are separate view state keys.
        // Nothing in these accessors stops a page from setting both true at once.
        object _value = ViewState["AutoCallBackOnCheckChanged"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoCallBackOnCheckChanged"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a callback when columns are reordered.")
    ]
    public bool AutoCallBackOnColumnReorder
    {
      get
      {
        object _value = ViewState["AutoCallBackOnColumnReorder"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoCallBackOnColumnReorder"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a callback when an item is deleted.")
    ]
    public bool AutoCallBackOnDelete
    {
      get
      {
        object _value = ViewState["AutoCallBackOnDelete"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoCallBackOnDelete"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a callback when an item is added.")
    ]
    public bool AutoCallBackOnInsert
    {
      get
      {
        object _value = ViewState["AutoCallBackOnInsert"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoCallBackOnInsert"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a callback when an item is edited.")
    ]
    public bool AutoCallBackOnUpdate
    {
      get
      {
        object _value = ViewState["AutoCallBackOnUpdate"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoCallBackOnUpdate"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to automatically set focus to the search box.")
    ]
    public bool AutoFocusSearchBox
    {
      get
      {
        object _value = ViewState["AutoFocusSearchBox"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["AutoFocusSearchBox"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a postback when an item is checked or unchecked.")
    ]
    public bool AutoPostBackOnCheckChanged
    {
      get
      {
        object _value = ViewState["AutoPostBackOnCheckChanged"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoPostBackOnCheckChanged"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a postback when columns are reordered.")
    ]
    public bool AutoPostBackOnColumnReorder
    {
      get
      {
        object _value = ViewState["AutoPostBackOnColumnReorder"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoPostBackOnColumnReorder"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a postback when an item is deleted.")
    ]
    public bool AutoPostBackOnDelete
    {
      get
      {
        object _value = ViewState["AutoPostBackOnDelete"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoPostBackOnDelete"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a postback when an item is added.")
    ]
    public bool AutoPostBackOnInsert
    {
      get
      {
        object _value = ViewState["AutoPostBackOnInsert"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoPostBackOnInsert"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a postback when an item is selected.")
    ]
    public bool AutoPostBackOnSelect
    {
      get
      {
        object _value = ViewState["AutoPostBackOnSelect"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoPostBackOnSelect"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to perform a postback when an item is edited.")
    ]
    public bool AutoPostBackOnUpdate
    {
      get
      {
        object _value = ViewState["AutoPostBackOnUpdate"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["AutoPostBackOnUpdate"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to force a sort on the column that is being grouped by.")
    ]
    public bool AutoSortOnGroup
    {
      get
      {
        object _value = ViewState["AutoSortOnGroup"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["AutoSortOnGroup"] = value;
      }
    }

    [
      Category("Data"),
      DefaultValue(3),
      Description("The number of pages to load per callback request, when caching is enabled.")
    ]
    public int CallbackCacheLookAhead
    {
      get
      {
        object _value = ViewState["CallbackCacheLookAhead"];
        // Unset means 3 pages per callback request. The setter stores any int without checking its
        // range, so zero or negative values are kept as given.
        return (_value == null) ? 3 : (int) _value;
      }
      set
      {
        ViewState["CallbackCacheLookAhead"] = value;
      }
    }

    [
      Category("Data"),
      DefaultValue(20),
      Description("The maximum number of pages to keep in the cache.")
    ]
    public int CallbackCacheSize
    {
      get
      {
        object _value = ViewState["CallbackCacheSize"];
        // Unset means a cache limit of 20 pages. As with the look-ahead, the setter does no range
        // validation.
        return (_value == null) ? 20 : (int) _value;
      }
      set
      {
        ViewState["CallbackCacheSize"] = value;
      }
    }

    [
      Category("Data"),
      DefaultValue(false),
      Description("Whether to enable caching of data in callback mode.")
    ]
    public bool CallbackCachingEnabled
    {
      get
      {
        object _value = ViewState["CallbackCachingEnabled"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["CallbackCachingEnabled"] = value;
      }
    }

    [
      Browsable(false),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
      Description("The optional callback parameter passed from the client.")
    ]
    public string CallbackParameter
    {
      get
      {
        object _value = ViewState["CallbackParameter"];
        // Hidden from the designer and from markup serialization, so it is meant to be set at run
        // time. Assigning null reads back as an empty string, and the getter never returns null.
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["CallbackParameter"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(""),
      Description("Callback prefix to use instead of the computed one.")
    ]
    public string CallbackPrefix
    {
      get
      {
        object _value = ViewState["CallbackPrefix"];
        // An empty string is returned both when the key is unset and when null was assigned, so
        // callers cannot tell those two states apart.
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["CallbackPrefix"] = value;
      }
    }

    [
      Category("Data"),
      DefaultValue(true),
      Description("Whether to reload server templates on every callback.")
    ]
    public bool CallbackReloadTemplates
    {
      get
      {
        object _value = ViewState["CallbackReloadTemplates"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["CallbackReloadTemplates"] = value;
      }
    }

    [
      Category("Data"),
      DefaultValue(false),
      Description("Whether to reload scripts rendered with server templates on every callback.")
    ]
    public bool CallbackReloadTemplateScripts
    {
      get
      {
        object _value = ViewState["CallbackReloadTemplateScripts"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["CallbackReloadTemplateScripts"] = value;
      }
    }

    [
      Browsable(false),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
      Description("Whether we are currently in a callback request that this control caused.")
    ]
    public bool CausedCallback
    {
      get
      {
        // Context is null when no HTTP request is being processed, for instance on a design
        // surface. The nested checks make the property return false there instead of throwing.
        if (Context != null) {
          if (Context.Request != null) {
            // Request.Params merges query string, form, cookies and server variables, so the key
            // may arrive through any of them. If GetSaneId returns "Grid1", the key looked up is
            // "Cart_Grid1_Callback". Only the key's presence matters, not its value, so even an
            // empty value counts as a callback.
            if (Context.Request.Params[String.Format("Cart_{0}_Callback", GetSaneId())] != null)
              return true;
          }
        }

        return false;
      }
    }

    [
      Category("Layout"),
      DefaultValue(0),
      Description("Spacing to apply between cells in the Grid.")
    ]
    public int CellSpacing
    {
      get
      {
        object _value = ViewState["CellSpacing"];
        return (_value == null) ? 0 : (int) _value;
      }
      set
      {
        ViewState["CellSpacing"] = value;
      }
    }

    [
      Category("Client events"),
      Description("Client event handler definitions."),
      PersistenceMode(PersistenceMode.InnerProperty),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
    ]
    public GridClientEvents ClientEvents
    {
      get
      {
        // Created on first read and then reused for the life of this instance. The getter never
        // returns null, which lets markup parsing (ParseChildren(true) with InnerProperty
        // persistence) fill it in as nested content.
        if (_clientEvents == null)
          _clientEvents = new GridClientEvents();

        return _clientEvents;
      }
    }

    /// <summary>
    /// The ClientSideOn* properties are hidden from both the property grid and IntelliSense. Each
    /// stores the identifier of a client-side function as plain text, with nothing checking that
    /// the function exists. Unset values read back as empty strings.
    /// </summary>
    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call after a callback completes.")
    ]
    public string ClientSideOnAfterCallback
    {
      get
      {
        object _value = ViewState["ClientSideOnAfterCallback"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnAfterCallback"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call before a callback is performed.")
    ]
    public string ClientSideOnBeforeCallback
    {
      get
      {
        object _value = ViewState["ClientSideOnBeforeCallback"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnBeforeCallback"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when a callback error occurs.")
    ]
    public string ClientSideOnCallbackError
    {
      get
      {
        object _value = ViewState["ClientSideOnCallbackError"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnCallbackError"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when a checkbox is checked or unchecked.")
    ]
    public string ClientSideOnCheckChanged
    {
      get
      {
        object _value = ViewState["ClientSideOnCheckChanged"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnCheckChanged"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when columns are reordered.")
    ]
    public string ClientSideOnColumnReorder
    {
      get
      {
        object _value = ViewState["ClientSideOnColumnReorder"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnColumnReorder"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when a columns is resized.")
    ]
    public string ClientSideOnColumnResize
    {
      get
      {
        object _value = ViewState["ClientSideOnColumnResize"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnColumnResize"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call before an item is deleted.")
    ]
    public string ClientSideOnDelete
    {
      get
      {
        object _value = ViewState["ClientSideOnDelete"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnDelete"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when an item is double-clicked.")
    ]
    public string ClientSideOnDoubleClick
    {
      get
      {
        object _value = ViewState["ClientSideOnDoubleClick"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnDoubleClick"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when the data is grouped.")
    ]
    public string ClientSideOnGroup
    {
      get
      {
        object _value = ViewState["ClientSideOnGroup"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnGroup"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call before an item is added.")
    ]
    public string ClientSideOnInsert
    {
      get
      {
        object _value = ViewState["ClientSideOnInsert"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnInsert"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when the Grid is done loading.")
    ]
    public string ClientSideOnLoad
    {
      get
      {
        object _value = ViewState["ClientSideOnLoad"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnLoad"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when a paging request is made.")
    ]
    public string ClientSideOnPage
    {
      get
      {
        object _value = ViewState["ClientSideOnPage"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnPage"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when a sort request is made.")
    ]
    public string ClientSideOnSort
    {
      get
      {
        object _value = ViewState["ClientSideOnSort"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnSort"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when an item is selected.")
    ]
    public string ClientSideOnSelect
    {
      get
      {
        object _value = ViewState["ClientSideOnSelect"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnSelect"] = value;
      }
    }

    [
      Browsable(false),
      EditorBrowsable(EditorBrowsableState.Never),
      DefaultValue(""),
      Description("Identifier of client-side function to call when an item is edited.")
    ]
    public string ClientSideOnUpdate
    {
      get
      {
        object _value = ViewState["ClientSideOnUpdate"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["ClientSideOnUpdate"] = value;
      }
    }

    [
      Browsable(false),
      PersistenceMode(PersistenceMode.InnerProperty),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
      Description("Collection of client-templates that may be used by this Grid.")
    ]
    public ClientTemplateCollection ClientTemplates
    {
      get
      {
        // Lazily created and persisted as inner markup content, not through view state. Templates
        // declared in markup are re-created by parsing on each request rather than restored from
        // view state.
        if (_clientTemplates == null)
          _clientTemplates = new ClientTemplateCollection();

        return _clientTemplates;
      }
    }

    [
      DefaultValue(""),
      Description("URL of image to use for indicating the collapsability of a Grid item.")
    ]
    public string CollapseImageUrl
    {
      get
      {
        object _value = ViewState["CollapseImageUrl"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["CollapseImageUrl"] = value;
      }
    }

    [
      Category("Animation"),
      DefaultValue(200),
      Description("The duration (in milliseconds) of the collapse animation.")
    ]
    public int CollapseDuration
    {
      get
      {
        // Unlike the neighbouring getters, this one passes the raw view state value to
        // Utils.ParseInt with 200 as the fallback. That 200 mirrors the DefaultValue attribute, so
        // if you change one, change the other.
        return Utils.ParseInt(ViewState["CollapseDuration"], 200);
      }
      set
      {
        ViewState["CollapseDuration"] = value;
      }
    }

    [
      Category("Animation"),
      DefaultValue(SlideType.ExponentialDecelerate),
      Description("The slide type to use for the collapse animation.")
    ]
    public SlideType CollapseSlide
    {
      get
      {
        // No fallback is passed here, so the value returned for an unset key is decided inside
        // Utils.ParseSlideType. It should stay in agreement with the ExponentialDecelerate
        // DefaultValue above so that designer serialization stays consistent.
        return Utils.ParseSlideType(ViewState["CollapseSlide"]);
      }
      set
      {
        ViewState["CollapseSlide"] = value;
      }
    }

    [
      Category("Animation"),
      DefaultValue(TransitionType.None),
      Description("The transition effect to use for the collapse animation.")
    ]
    public TransitionType CollapseTransition
    {
      get
      {
        // As with CollapseSlide, the result for an unset key comes from Utils.ParseTransitionType,
        // while the attribute declares None as the default.
        return Utils.ParseTransitionType(ViewState["CollapseTransition"]);
      }
      set
      {
        ViewState["CollapseTransition"] = value;
      }
    }

    [
      Category("Animation"),
      DefaultValue(""),
      Description("The string defining a custom transition filter to use for the collapse animation.")
    ]
    public string CollapseTransitionCustomFilter
    {
      get
      {
        object _value = ViewState["CollapseTransitionCustomFilter"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["CollapseTransitionCustomFilter"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to distribute the width difference to all columns to the right, when a column is resized.")
    ]
    public bool ColumnResizeDistributeWidth
    {
      get
      {
        object _value = ViewState["ColumnResizeDistributeWidth"];
        // Unset means true, so the width difference is distributed unless the page explicitly
        // turns it off.
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["ColumnResizeDistributeWidth"] = value;
      }
    }

    [
      DefaultValue(0),
      Description("The current page of data that the Grid is on.")
    ]
    public int CurrentPageIndex
    {
      get
      {
        object _value = ViewState["CurrentPageIndex"];
        // Unset reads as 0. The setter does not compare the value against the number of pages or
        // reject negatives, so any bounds checking has to happen where the index is used.
        return (_value == null) ? 0 : (int) _value;
      }
      set
      {
        ViewState["CurrentPageIndex"] = value;
      }
    }

    [
      DefaultValue(""),
      Description("The CSS class to use for the data area panel of the Grid.")
    ]
    public string DataAreaCssClass
    {
      get
      {
        object _value = ViewState["DataAreaCssClass"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["DataAreaCssClass"] = value;
      }
    }

    [
      DefaultValue(null),
      Description("The DataSource to bind to.")
    ]
    public object DataSource
    {
      get
      {
        // Returns whatever object was assigned during this request. After a postback it is null
        // until the page assigns it again, because it is not kept in view state.
        return _dataSource;
      }
      set
      {
        _dataSource = value;
      }
    }

    [
      DefaultValue(""),
      Description("The ID of the data source control to bind to.")
    ]
    public string DataSourceID
    {
      get
      {
        // Unlike DataSource, this ID is stored in view state and so survives postbacks. Both
        // properties can be set at the same time, since neither accessor clears the other.
        object _value = ViewState["DataSourceID"];
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["DataSourceID"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(false),
      Description("Whether to provide some debugging feedback at runtime.")
    ]
    public bool Debug
    {
      get
      {
        object _value = ViewState["Debug"];
        return (_value != null) && ((bool) _value);
      }
      set
      {
        ViewState["Debug"] = value;
      }
    }

    [
      Category("Behavior"),
      DefaultValue(true),
      Description("Whether to switch a selected item into edit mode when it is clicked.")
    ]
    public bool EditOnClickSelectedItem
    {
      get
      {
        object _value = ViewState["EditOnClickSelectedItem"];
        return (_value == null) ? true : (bool) _value;
      }
      set
      {
        ViewState["EditOnClickSelectedItem"] = value;
      }
    }

    [
      Description("Text to render to indicate that the Grid has no data."),
      DefaultValue("")
    ]
    public string EmptyGridText
    {
      get
      {
        object _value = ViewState["EmptyGridText"];
        // Unset reads as an empty string. Whatever is assigned is stored as given, with no
        // encoding applied in this accessor.
        return (_value == null) ? string.Empty : (string) _value;
      }
      set
      {
        ViewState["EmptyGridText"] = value;
      }
    }
    #endregion

    #region Internal properties
    internal ArrayList CheckedList
    {
      get
      {
        // A value stored under this key that is not an ArrayList makes this cast throw
        // InvalidCastException.
        ArrayList _value = (ArrayList) ViewState["CheckedList"];
        
        if (_value == null)
        {
          _value = new ArrayList();
          // The new list is stored in view state right away, and the same reference is returned.
          // Callers can then add or remove entries on the returned list and those changes are
          // saved with view state, without assigning the property again. A single read is enough
          // to place an empty list into view state.
          ViewState["CheckedList"] = _value;
        }
        
        return _value;
      }
    }

    /// <summary>
    /// Private and kept in view state, so the search text carries across postbacks. An unset key or
    /// null reads back as empty.
    /// </summary>
    private string ClientSearchString
    {
      get
      {
        object _value = ViewState["ClientSearchString"];
        return (_value == null) ? string.Empty : (string) _value;
      }

      set
      {
        ViewState["ClientSearchString"] = value;
      }
    }

    /// <summary>
    /// Follows the same pattern as CheckedList: the list is created on first read, stored in view
    /// state immediately, and returned by reference so that in-place edits persist across
    /// postbacks.
    /// </summary>
    private ArrayList ExpandedList
    {
      get
      {
        ArrayList _value = (ArrayList) ViewState["ExpandedList"];
        
        if (_value == null)
        {
          _value = new ArrayList();
          ViewState["ExpandedList"] = _value;
        }
        
        return _value;
      }
    }
    #endregion

    /// <summary>
    /// Unlike ExpandedList, this table lives only in a field. It is created on first access and
    /// begins empty on each request, so any contents needed across requests must be rebuilt from
    /// other state.
    /// </summary>
    private Hashtable ExpandedGroupInfo
    {
      get
      {
        if (_expandedGroups == null)
        {
          _expandedGroups = new Hashtable();
        }

        return _expandedGroups;
      }
    }

    private bool NeedServerGroups
    {
      get
      {
        // All four conditions must hold. For example, GroupBy "Name", ManualPaging true,
        // GroupingMode other than ConstantRecords and RunningMode Callback yield true. With
        // RunningMode Client, an empty GroupBy, or ManualPaging false, the result is false.
        return (
          (this.GroupBy != "") &&
          (this.ManualPaging == true) &&
          (this.GroupingMode != GridGroupingMode.ConstantRecords) &&
          ((this.RunningMode == GridRunningMode.Server) ||
          (this.RunningMode == GridRunningMode.Callback))
          );
      }
    }

    #region Private properties
    private ArrayList SelectedList
    {
      get
      {
        // Stored in view state under its own key, separate from CheckedList, so selection and
        // checked state are tracked independently of each other.
        ArrayList _value = (ArrayList) ViewState["SelectedList"];

        if (_value == null)
        {
          // Created and stored on first read, just like CheckedList. Mutating the returned list
          // changes the list that view state will save.
          _value = new ArrayList();
          ViewState["SelectedList"] = _value;
        }

        return _value;
      }
    }

    private ArrayList ServerGroups
    {
      get
      {
        // Created on first access and never reset in this code. During a single request every
        // caller sees the same list instance, but it starts empty again on the next request
        // because it is not in view state.
        if (_serverGroups == null)
        {
          _serverGroups = new ArrayList();
        }

        return _serverGroups;
      }
    }
    #endregion
  }
}
