/*
 * Holds part of the Grid web control's state: configuration properties that keep their values in
 * ViewState and fall back to a fixed default when nothing has been stored, plus collections
 * created lazily on first access. Boolean properties follow two patterns: those with
 * DefaultValue(true) read a missing entry as true, and those with DefaultValue(false) need an
 * explicitly stored true. The checked, selected and expanded lists are stored in ViewState the
 * moment they are created, so callers that change the returned ArrayList are changing the object
 * ViewState holds. NeedServerGroups combines grouping, paging and running-mode settings into one
 * flag. CausedCallback looks in the current request's parameters for a key built from the
 * control's id.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

using ZalneLix.UDM.ComponentArt;
using ZalneLix.UDM.ComponentArt.Licensing.Providers;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// The Grid server control.
	/// </summary>
	[
	Guid("ab8ac146-b267-425d-8b6f-037f0564954e"),
	ToolboxData("<{0}:Grid runat=\"server\" Width=\"500\"></{0}:Grid>"),
	LicenseProvider(typeof(RedistributableLicenseProvider)),
	Designer(typeof(GridDesigner)),
	ParseChildren(true)
	]	
	public sealed partial class Grid : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Backing field for ExpandedGroupInfo. It is kept only in this field and never put in
		/// ViewState, so each new Grid instance starts with it null and gets an empty table on
		/// first read.
		/// </summary>
		private Hashtable _expandedGroups;

		/// <summary>
		/// Backing field for ServerGroups, created lazily by that property. Like _expandedGroups it
		/// is not stored in ViewState, so its contents are not carried across requests by this
		/// code.
		/// </summary>
		private ArrayList _serverGroups;
        
        /// <summary>
        /// A System.Data.DataView instance. Used in data binding procedure.
        /// </summary>
        private DataView _dataView;

        /// <summary>
        /// The collection of client templates defined.
        /// </summary>
        private ClientTemplateCollection _clientTemplates;

        /// <summary>
        /// The object to use as a data source.
        /// </summary>
        private object _dataSource;

        /// <summary>
        /// The collection of items in this Grid.
        /// </summary>
        private GridItemCollection _items;

        /// <summary>
        /// The collection of level instances defined at design time.
        /// </summary>
        private GridLevelCollection _levels;

        /// <summary>
        /// The collection of images to pre-load.
        /// </summary>
        private StringCollection _preloadImages;

        /// <summary>
        /// The collection of server-side templates defined.
        /// </summary>
        private GridServerTemplateCollection _serverTemplates;


        /*==================================================*/
        #region Properties
        /*==================================================*/
        /// <summary>
        /// List of checked items.
        /// </summary>
        internal ArrayList CheckedList
        {
            // Create-on-read getter: it never returns null, so callers can add to the result
            // without checking it first.
            get 
            {
                // This is a direct cast, not "as". An entry of any other type under "CheckedList"
                // throws InvalidCastException here instead of being replaced with a new list.
                ArrayList cl = (ArrayList) ViewState["CheckedList"];
                if(cl == null)
                {
                    // Only reached when no list has been stored yet, whether on the first request
                    // or because the entry was never saved.
                    cl = new ArrayList();
                    // The new list goes into ViewState before it is returned. Items callers add
                    // later are then already in the ViewState object, and no separate assignment
                    // back is needed.
                    ViewState["CheckedList"] = cl;
                }
                // Returns the same instance on every later read in this request, because ViewState
                // now holds it.
                return cl;
            }
        }

        /// <summary>
        /// The search string used on the client.
        /// </summary>
        private string ClientSearchString
        {
            // Unlike the list properties, this getter stores nothing. Reading an unset value gives
            // String.Empty and leaves ViewState unchanged.
            get
            {
                object ss = ViewState["ClientSearchString"];
                // The null check keeps callers from ever seeing null while nothing is stored:
                // unset reads as String.Empty.
                return ss == null ? String.Empty : (string)ss;
            }
            set
            {
                // The value is stored as given. Other than null, whatever is stored comes back
                // through the cast in the getter.
                ViewState["ClientSearchString"] = value;
            }
        }

        /// <summary>
        /// List of expanded items.
        /// </summary>
        private ArrayList ExpandedList
        {
            // Same create-and-store pattern as CheckedList, under the key "ExpandedList".
            get
            {
                // A direct cast, so a non-ArrayList entry under this key throws instead of being
                // replaced.
                ArrayList el = (ArrayList) ViewState["ExpandedList"];
                if (el == null) 
                {
                    el = new ArrayList();  
                    // Storing the list right away means items callers add to the returned instance
                    // stay in ViewState.
                    ViewState["ExpandedList"] = el;
                }
                return el;
            }
        }

        /// <summary>
        /// Information on expanded groups.
        /// </summary>
        private Hashtable ExpandedGroupInfo
        {
            // Lazily creates a Hashtable kept only in the _expandedGroups field, not in ViewState,
            // unlike ExpandedList.
            get
            {
                // The first read in a Grid instance creates the table. Later reads return that
                // same table, so entries accumulate until the instance is discarded.
                if(_expandedGroups == null)
                {
                    _expandedGroups = new Hashtable();
                }
                return _expandedGroups;
            }
        }

        /// <summary>
        /// Whether we need to compute the global server 
        /// groups used by this grid.
        /// </summary>
        private bool NeedServerGroups
        {
            // Computed on every read from four other settings, so it always reflects their current
            // values and has no stored state.
            get 
            {
                // All four conditions must hold. GroupBy is compared with the empty string, so any
                // non-empty value passes. Example: GroupBy "Region", ManualPaging true,
                // GroupingMode ConstantRecords gives false because of the third test. The same
                // settings with any other grouping mode and RunningMode Callback give true.
                // RunningMode values other than Server and Callback always give false.
                return GroupBy != "" 
                    && ManualPaging 
                    && GroupingMode != GridGroupingMode.ConstantRecords
                    && (RunningMode == GridRunningMode.Server || RunningMode == GridRunningMode.Callback);
            }
        }

        /// <summary>
        /// List of selected items.
        /// </summary>
        private ArrayList SelectedList
        {
            // Same create-and-store pattern as CheckedList and ExpandedList, under the key
            // "SelectedList".
            get 
            {
                // A direct cast. A value of another type stored under "SelectedList" makes this
                // getter throw.
                ArrayList sl = (ArrayList) ViewState["SelectedList"];
                if(sl == null) 
                {
                    // Only reached while no entry exists. The new empty list is registered
                    // immediately below.
                    sl = new ArrayList(); 
                    // Putting the list into ViewState before returning it means later changes to
                    // it are kept in ViewState with no write-back step.
                    ViewState["SelectedList"] = sl;
                }
                return sl;
            }

        }

        /// <summary>
        /// The list of server groups.
        /// </summary>
        private ArrayList ServerGroups
        {
            // Lazily creates the server group list in a plain field. Nothing here fills it, so on
            // first read it is empty.
            get 
            {
                // Once created, the same ArrayList is returned for the rest of this instance's
                // lifetime. It is never reset here.
                if(_serverGroups == null)
                {
                    _serverGroups = new ArrayList();
                }
                return _serverGroups;
            }
        }

        /*==================================================*/
        #endregion
        /*==================================================*/


        /*==================================================*/
        #region Grid properties
        /*==================================================*/
        /// <summary>
        /// Whether to allow the runtime resizing of columns in this Grid.
        /// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Whether to allow the runtime resizing of columns in this Grid.")]
        public bool AllowColumnResizing 
        { 
            // Defaults to true, matching DefaultValue(true): only an explicitly stored false turns
            // resizing off.
            get 
            { 
                object allowColumnResizing = ViewState["AllowColumnResizing"]; 
                // The || short-circuits, so the cast runs only when an entry exists. A missing
                // entry reads as true, and a stored entry must be a boxed bool.
                return allowColumnResizing == null || (bool) allowColumnResizing;
            } 
            set 
            { 
                ViewState["AllowColumnResizing"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow editing of data in this Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to allow editing of data in this Grid.")]
        public bool AllowEditing 
        { 
            get 
            { 
                object allowEditing = ViewState["AllowEditing"]; 
                // Defaults to false: the && short-circuit skips the cast when no entry exists.
                // Only a stored true enables editing.
                return allowEditing != null && (bool) allowEditing;
            } 
            set 
            { 
                ViewState["AllowEditing"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow horizontal scrolling of this Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to allow horizontal scrolling of this Grid.")]
        public bool AllowHorizontalScrolling 
        { 
            get 
            { 
                object allowHorizontalScrolling = ViewState["AllowHorizontalScrolling"]; 
                // Missing entry gives false, consistent with DefaultValue(false).
                return allowHorizontalScrolling != null && (bool) allowHorizontalScrolling;
            } 
            set 
            { 
                ViewState["AllowHorizontalScrolling"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow HTML content in this Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Whether to allow HTML content in this Grid.")]
        public bool AllowHtmlContent 
        { 
            get 
            { 
                object allowHtmlContent = ViewState["AllowHtmlContent"]; 
                // Missing entry gives true, so HTML content is allowed unless false has been
                // stored.
                return allowHtmlContent == null || (bool) allowHtmlContent;
            } 
            set 
            { 
                ViewState["AllowHtmlContent"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow multiple selection in this Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Whether to allow multiple selection in this Grid.")]
        public bool AllowMultipleSelect 
        { 
            get 
            { 
                object allowMultipleSelect = ViewState["AllowMultipleSelect"]; 
                // Missing entry gives true, so multiple selection is on by default.
                return allowMultipleSelect == null || (bool) allowMultipleSelect;
            } 
            set 
            { 
                ViewState["AllowMultipleSelect"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow paging in this Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Whether to allow paging in this Grid.")]
        public bool AllowPaging 
        { 
            get 
            { 
                object allowPaging = ViewState["AllowPaging"]; 
                // Missing entry gives true: paging is on unless false has been stored.
                return allowPaging == null || (bool) allowPaging;
            } 
            set 
            { 
                ViewState["AllowPaging"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow vertical scrolling of the Grid's data area, 
        /// when its height exceeds the allocated height.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to allow vertical scrolling of the Grid's data area, when its height exceeds the allocated height.")]
        public bool AllowVerticalScrolling 
        { 
            get 
            { 
                object allowVerticalScrolling = ViewState["AllowVerticalScrolling"]; 
                // Missing entry gives false, so vertical scrolling is off by default.
                return allowVerticalScrolling != null && (bool) allowVerticalScrolling;
            } 
            set 
            { 
                ViewState["AllowVerticalScrolling"] = value; 
            } 
        }

        /// <summary>
        /// Whether to allow text selection in this Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to allow text selection in this Grid.")]
        public bool AllowTextSelection 
        { 
            get 
            { 
                object allowTextSelection = ViewState["AllowTextSelection"]; 
                // Missing entry gives false, so text selection is off until enabled.
                return allowTextSelection != null && (bool) allowTextSelection;
            } 
            set 
            { 
                ViewState["AllowTextSelection"] = value; 
            } 
        }

        /// <summary>
        /// Whether to automatically adjust the page size to the height of the Grid.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to automatically adjust the page size to the height of the Grid.")]
        public bool AutoAdjustPageSize
        {
            get
            {
                object autoAdjustPageSize = ViewState["AutoAdjustPageSize"];
                // Missing entry gives false. The cast is reached only when a value has been
                // stored.
                return autoAdjustPageSize != null && (bool)autoAdjustPageSize;
            }
            set
            {
                ViewState["AutoAdjustPageSize"] = value;
            }
        }

        /// <summary>
        /// Whether to perform a callback when an item is checked or unchecked.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a callback when an item is checked or unchecked.")]
        public bool AutoCallBackOnCheckChanged 
        { 
            get 
            { 
                object autoCallBackOnCheckChanged = ViewState["AutoCallBackOnCheckChanged"]; 
                // All AutoCallBackOn* getters use the false-by-default pattern: each must be set
                // to true explicitly.
                return autoCallBackOnCheckChanged != null && (bool) autoCallBackOnCheckChanged;
            } 
            set 
            { 
                ViewState["AutoCallBackOnCheckChanged"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a callback when columns are reordered.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a callback when columns are reordered.")]
        public bool AutoCallBackOnColumnReorder 
        { 
            get 
            { 
                object autoCallBackOnColumnReorder = ViewState["AutoCallBackOnColumnReorder"]; 
                // Missing entry gives false, like the other AutoCallBackOn* settings.
                return autoCallBackOnColumnReorder != null && (bool) autoCallBackOnColumnReorder;
            } 
            set 
            { 
                ViewState["AutoCallBackOnColumnReorder"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a callback when an item is deleted.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a callback when an item is deleted.")]
        public bool AutoCallBackOnDelete 
        { 
            get 
            { 
                object autoCallBackOnDelete = ViewState["AutoCallBackOnDelete"]; 
                // Missing entry gives false.
                return autoCallBackOnDelete != null && (bool) autoCallBackOnDelete;
            } 
            set 
            { 
                ViewState["AutoCallBackOnDelete"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a callback when an item is added.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a callback when an item is added.")]
        public bool AutoCallBackOnInsert 
        { 
            get 
            { 
                object autoCallBackOnInsert = ViewState["AutoCallBackOnInsert"]; 
                // Missing entry gives false.
                return autoCallBackOnInsert != null && (bool) autoCallBackOnInsert;
            } 
            set 
            { 
                ViewState["AutoCallBackOnInsert"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a callback when an item is edited.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a callback when an item is edited.")]
        public bool AutoCallBackOnUpdate 
        { 
            get 
            { 
                object autoCallBackOnUpdate = ViewState["AutoCallBackOnUpdate"]; 
                // Missing entry gives false.
                return autoCallBackOnUpdate != null && (bool) autoCallBackOnUpdate;
            } 
            set 
            { 
                ViewState["AutoCallBackOnUpdate"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a postback when an item is checked or unchecked.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a postback when an item is checked or unchecked.")]
        public bool AutoPostBackOnCheckChanged 
        { 
            get 
            { 
                object autoPostBackOnCheckChanged = ViewState["AutoPostBackOnCheckChanged"]; 
                // All AutoPostBackOn* getters also default to false. Each is kept under its own
                // ViewState key and read independently of its AutoCallBackOn* counterpart.
                return autoPostBackOnCheckChanged != null && (bool) autoPostBackOnCheckChanged;
            } 
            set 
            { 
                ViewState["AutoPostBackOnCheckChanged"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a postback when columns are reordered.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a postback when columns are reordered.")]
        public bool AutoPostBackOnColumnReorder 
        { 
            get 
            { 
                object autoPostBackOnColumnReorder = ViewState["AutoPostBackOnColumnReorder"]; 
                // Missing entry gives false.
                return autoPostBackOnColumnReorder != null && (bool) autoPostBackOnColumnReorder;
            } 
            set 
            { 
                ViewState["AutoPostBackOnColumnReorder"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a postback when an item is deleted.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a postback when an item is deleted.")]
        public bool AutoPostBackOnDelete 
        { 
            get 
            { 
                object autoPostBackOnDelete = ViewState["AutoPostBackOnDelete"]; 
                // Missing entry gives false.
                return autoPostBackOnDelete != null && (bool) autoPostBackOnDelete;
            } 
            set 
            { 
                ViewState["AutoPostBackOnDelete"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a postback when an item is added.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a postback when an item is added.")]
        public bool AutoPostBackOnInsert 
        { 
            get 
            { 
                object autoPostBackOnInsert = ViewState["AutoPostBackOnInsert"]; 
                // Missing entry gives false.
                return autoPostBackOnInsert != null && (bool) autoPostBackOnInsert;
            } 
            set 
            { 
                ViewState["AutoPostBackOnInsert"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a postback when an item is selected.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a postback when an item is selected.")]
        public bool AutoPostBackOnSelect 
        { 
            get 
            { 
                object autoPostBackOnSelect = ViewState["AutoPostBackOnSelect"]; 
                // Missing entry gives false.
                return autoPostBackOnSelect != null && (bool) autoPostBackOnSelect;
            } 
            set 
            { 
                ViewState["AutoPostBackOnSelect"] = value; 
            } 
        }

        /// <summary>
        /// Whether to perform a postback when an item is edited.
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Whether to perform a postback when an item is edited.")]
        public bool AutoPostBackOnUpdate 
        { 
            get 
            { 
                object autoPostBackOnUpdate = ViewState["AutoPostBackOnUpdate"]; 
                // Missing entry gives false.
                return autoPostBackOnUpdate != null && (bool) autoPostBackOnUpdate;
            } 
            set 
            { 
                ViewState["AutoPostBackOnUpdate"] = value; 
            } 
        }

        /// <summary>
        /// Whether to force a sort on the column that is being grouped by.
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Whether to force a sort on the column that is being grouped by.")]
        public bool AutoSortOnGroup 
        { 
            get 
            { 
                object autoSortOnGroup = ViewState["AutoSortOnGroup"]; 
                // Defaults to true, matching DefaultValue(true): only a stored false turns the
                // forced sort off.
                return autoSortOnGroup == null || (bool) autoSortOnGroup;
            } 
            set 
            { 
                ViewState["AutoSortOnGroup"] = value; 
            } 
        }

        /// <summary>
        /// Whether to automatically set focus to the search box.
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Whether to automatically set focus to the search box.")]
        public bool AutoFocusSearchBox 
        { 
            get 
            { 
                object autoFocusSearchBox = ViewState["AutoFocusSearchBox"]; 
                // Defaults to true: the search box focus is on unless false has been stored.
                return autoFocusSearchBox == null || (bool) autoFocusSearchBox;
            } 
            set 
            { 
                ViewState["AutoFocusSearchBox"] = value; 
            } 
        }

        /// <summary>
        /// The number of pages to load per callback request, when caching is enabled.
        /// </summary>
		[Category("Data"), DefaultValue(3), Description("The number of pages to load per callback request, when caching is enabled.")]
		public int CallbackCacheLookAhead    
        { 
            get 
            { 
                object callbackCacheLookAhead = ViewState["CallbackCacheLookAhead"]; 
                // Returns 3 when unset, matching DefaultValue(3). Otherwise it unboxes, so the
                // stored value must be a boxed int. The setter accepts any int, including zero or
                // negative values, without checking.
                return callbackCacheLookAhead == null ? 3 : (int) callbackCacheLookAhead;
            } 
            set 
            { 
                ViewState["CallbackCacheLookAhead"] = value; 
            } 
        }

        /// <summary>
        /// The maximum number of pages to keep in the cache.
        /// </summary>
		[Category("Data"), DefaultValue(20), Description("The maximum number of pages to keep in the cache.")]
		public int CallbackCacheSize    
        { 
            get 
            { 
                object callbackCacheSize = ViewState["CallbackCacheSize"]; 
                // Returns 20 when unset, matching DefaultValue(20). As with the look-ahead, the
                // setter stores any int as given.
                return callbackCacheSize == null ? 20 : (int) callbackCacheSize;
            } 
            set 
            { 
                ViewState["CallbackCacheSize"] = value; 
            } 
        }

        /// <summary>
        /// Whether to enable caching of data in callback mode.
        /// </summary>
		[Category("Data"), DefaultValue(false), Description("Whether to enable caching of data in callback mode.")]
		public bool CallbackCachingEnabled { get { object callbackCachingEnabled = ViewState["CallbackCachingEnabled"]; return callbackCachingEnabled != null && (bool) callbackCachingEnabled; } set { ViewState["CallbackCachingEnabled"] = value; } }
        /*==================================================*/
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The optional callback parameter passed from the client.")]
		public string  CallbackParameter            { get { object callbackParameter = ViewState["CallbackParameter"]; return callbackParameter == null ? String.Empty : (string) callbackParameter; } set { ViewState["CallbackParameter"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty. This getter derives no prefix of its own and returns only
		/// what was stored.
		/// </summary>
		[Category("Behavior"), DefaultValue(""), Description("Callback prefix to use instead of the computed one.")]
		public string CallbackPrefix    { get { object callbackPrefix = ViewState["CallbackPrefix"]; return callbackPrefix == null ? String.Empty : (string) callbackPrefix; } set { ViewState["CallbackPrefix"] = value; } }
		/// <summary>
		/// True-by-default pattern: a missing entry means templates are reloaded.
		/// </summary>
		[Category("Data"), DefaultValue(true), Description("Whether to reload server templates on every callback.")]
		public bool CallbackReloadTemplates      { get { object callbackReloadTemplates = ViewState["CallbackReloadTemplates"]; return callbackReloadTemplates == null || (bool) callbackReloadTemplates; } set { ViewState["CallbackReloadTemplates"] = value; } }
		/// <summary>
		/// False-by-default pattern: a missing entry means template scripts are not reloaded.
		/// </summary>
		[Category("Data"), DefaultValue(false), Description("Whether to reload scripts rendered with server templates on every callback.")]
		public bool CallbackReloadTemplateScripts      { get { object callbackReloadTemplateScripts = ViewState["CallbackReloadTemplateScripts"]; return callbackReloadTemplateScripts != null && (bool) callbackReloadTemplateScripts; } set { ViewState["CallbackReloadTemplateScripts"] = value; } }

		/// <summary>
		/// Read-only and recomputed from the current request on every access. It keeps no state of
		/// its own.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Whether we are currently in a callback request that this control caused.")]
        public bool CausedCallback
        {
            // The key is "Cart_{id}_Callback" with the control's id from GetSaneId(). Example: if
            // GetSaneId() returns "Grid1", the key is "Cart_Grid1_Callback". Request.Params
            // combines query string, form, cookie and server variable values, so a match in any of
            // them counts.
            get 
            {
                // The Context and Request null checks come first, so when there is no HTTP
                // context, such as at design time, the result is false and the lookup never runs.
                if (Context != null && Context.Request != null &&
                    Context.Request.Params[String.Format("Cart_{0}_Callback", GetSaneId())] != null) {
                    // Only whether the parameter exists matters. Its value, even an empty string,
                    // is not inspected.
                    return true;
                }      
                // Reached when there is no context, no request, or no matching parameter.
                return false;              
            }
        }        
		
		/// <summary>
		/// Unset reads as 0, matching DefaultValue(0). The stored value must be a boxed int for the
		/// cast to succeed.
		/// </summary>
		[Category("Layout"), DefaultValue(0), Description("Spacing to apply between cells in the Grid.")]
		public int CellSpacing    { get { object cellSpacing = ViewState["CellSpacing"]; return cellSpacing == null ? 0 : (int) cellSpacing; } set { ViewState["CellSpacing"] = value; } }

        /// <summary>
		/// Client event handler definitions.
		/// </summary>
		[Category("Client events"),  Description("Client event handler definitions.")]
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GridClientEvents ClientEvents 
		{ 
			// Lazily creates the client event definitions in the _clientEvents field rather than
			// in ViewState. With PersistenceMode.InnerProperty and Content serialization, the
			// designer writes their contents as a nested element of the Grid tag.
			get 
			{
				// Creates the object on first read, so the getter never returns null and markup
				// parsing can fill the returned instance.
				if (_clientEvents == null) {
					// The same instance is returned on every later read of this Grid instance.
					_clientEvents = new GridClientEvents();
				}
				return _clientEvents;
			} 
		}
        /*==================================================*/
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call after a callback completes.")]
		public string ClientSideOnAfterCallback   { get { object p = ViewState["ClientSideOnAfterCallback"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnAfterCallback"] = value; } }
		/// <summary>
		/// Every ClientSide* property uses the same pattern: unset reads as String.Empty and the
		/// stored string is returned unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call before a callback is performed.")]
		public string ClientSideOnBeforeCallback  { get { object p = ViewState["ClientSideOnBeforeCallback"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnBeforeCallback"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty, like the other ClientSide* properties.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when a callback error occurs.")]
		public string ClientSideOnCallbackError  { get { object p = ViewState["ClientSideOnCallbackError"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnCallbackError"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when a checkbox is checked or unchecked.")]
		public string ClientSideOnCheckChanged    { get { object p = ViewState["ClientSideOnCheckChanged"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnCheckChanged"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when columns are reordered.")]
		public string ClientSideOnColumnReorder   { get { object p = ViewState["ClientSideOnColumnReorder"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnColumnReorder"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when a columns is resized.")]
		public string ClientSideOnColumnResize   { get { object p = ViewState["ClientSideOnColumnResize"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnColumnResize"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call before an item is deleted.")]
		public string ClientSideOnDelete          { get { object p = ViewState["ClientSideOnDelete"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnDelete"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when an item is double-clicked.")]
		public string ClientSideOnDoubleClick     { get { object p = ViewState["ClientSideOnDoubleClick"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnDoubleClick"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when the data is grouped.")]
		public string ClientSideOnGroup           { get { object p = ViewState["ClientSideOnGroup"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnGroup"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call before an item is added.")]
		public string ClientSideOnInsert          { get { object p = ViewState["ClientSideOnInsert"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnInsert"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when the Grid is done loading.")]
		public string ClientSideOnLoad            { get { object p = ViewState["ClientSideOnLoad"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnLoad"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when a paging request is made.")]
		public string ClientSideOnPage            { get { object p = ViewState["ClientSideOnPage"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnPage"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when a sort request is made.")]
		public string ClientSideOnSort            { get { object p = ViewState["ClientSideOnSort"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnSort"] = value; } }
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when an item is selected.")]
		public string ClientSideOnSelect          { get { object p = ViewState["ClientSideOnSelect"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnSelect"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DefaultValue(""), Description("Identifier of client-side function to call when an item is edited.")]
		public string ClientSideOnUpdate          { get { object p = ViewState["ClientSideOnUpdate"]; return p == null ? String.Empty: (string) p; } set { ViewState["ClientSideOnUpdate"] = value; } }
        /*==================================================*/
		[Browsable(false), Description("Collection of client-templates that may be used by this Grid.")]
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ClientTemplateCollection   ClientTemplates                  { get { if (_clientTemplates == null) { _clientTemplates = new ClientTemplateCollection(); } return _clientTemplates; } }
		/// <summary>
		/// Unset reads as String.Empty. The URL is stored exactly as assigned.
		/// </summary>
		[DefaultValue(""), Description("URL of image to use for indicating the collapsability of a Grid item.")]
		public string  CollapseImageUrl                  { get { object p = ViewState["CollapseImageUrl"]; return p == null ? String.Empty : (string) p; }	set { ViewState["CollapseImageUrl"] = value; } }
		/// <summary>
		/// Unlike most int properties here, the value goes through Utils.ParseInt with 200 as the
		/// second argument, matching DefaultValue(200), instead of a direct unboxing cast.
		/// </summary>
		[Category("Animation"), DefaultValue(200), Description("The duration (in milliseconds) of the collapse animation.")]
		public int CollapseDuration                      { get { return Utils.ParseInt(ViewState["CollapseDuration"], 200); }	set { ViewState["CollapseDuration"] = value; } }
		/// <summary>
		/// Reads through Utils.ParseSlideType instead of a cast. The setter stores the enum value
		/// as given.
		/// </summary>
		[Category("Animation"), DefaultValue(ComponentArt.Web.UI.N2.SlideType.ExponentialDecelerate), Description("The slide type to use for the collapse animation.")]
		public SlideType CollapseSlide        { get { return Utils.ParseSlideType(ViewState["CollapseSlide"]); }                     set { ViewState["CollapseSlide"] = value; } }
		/// <summary>
		/// Reads through Utils.ParseTransitionType, the same way CollapseSlide goes through its
		/// parser.
		/// </summary>
		[Category("Animation"), DefaultValue(ComponentArt.Web.UI.N2.TransitionType.None), Description("The transition effect to use for the collapse animation.")]
		public TransitionType CollapseTransition        { get { return Utils.ParseTransitionType(ViewState["CollapseTransition"]); }                 set { ViewState["CollapseTransition"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty.
		/// </summary>
		[Category("Animation"), DefaultValue(""), Description("The string defining a custom transition filter to use for the collapse animation.")]
		public string                    CollapseTransitionCustomFilter  { get { object p = ViewState["CollapseTransitionCustomFilter"]; return p == null ? String.Empty : (string) p; }	set { ViewState["CollapseTransitionCustomFilter"] = value; } }        
		/// <summary>
		/// True-by-default pattern: width distribution is on unless false has been stored.
		/// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Whether to distribute the width difference to all columns to the right, when a column is resized.")]
		public bool ColumnResizeDistributeWidth  { get { object columnResizeDistributeWidth = ViewState["ColumnResizeDistributeWidth"]; return columnResizeDistributeWidth == null || (bool) columnResizeDistributeWidth; } set { ViewState["ColumnResizeDistributeWidth"] = value; } }
		/// <summary>
		/// Unset reads as 0, matching DefaultValue(0). The setter stores any int as given, so this
		/// property itself keeps no range.
		/// </summary>
		[DefaultValue(0), Description("The current page of data that the Grid is on.")]
		public int CurrentPageIndex { get { object currentPageIndex = ViewState["CurrentPageIndex"]; return currentPageIndex == null ? 0 : (int) currentPageIndex; } set { ViewState["CurrentPageIndex"] = value; } }
        /*==================================================*/
		[DefaultValue(""), Description("The CSS class to use for the data area panel of the Grid.")]
		public string DataAreaCssClass    { get { object dataAreaCssClass = ViewState["DataAreaCssClass"]; return dataAreaCssClass == null ? String.Empty : (string) dataAreaCssClass; } set { ViewState["DataAreaCssClass"] = value; } }
        
		/// <summary>
		/// Kept in a plain field, not in ViewState, so a data source assigned on one request is not
		/// carried into the next one by this property.
		/// </summary>
		[DefaultValue(null), Description("The DataSource to bind to.")]
		public object DataSource    { get { return _dataSource; } set { _dataSource = value; } }
		/// <summary>
		/// Unlike DataSource, the ID string is kept in ViewState, so it is restored across
		/// postbacks. Unset reads as String.Empty.
		/// </summary>
		[DefaultValue(""), Description("The ID of the data source control to bind to.")]
		public string DataSourceID    { get { object dataSourceID = ViewState["DataSourceID"]; return dataSourceID == null ? String.Empty : (string) dataSourceID; } set { ViewState["DataSourceID"] = value; } }
        /*==================================================*/
		[Category("Behavior"), DefaultValue(false), Description("Whether to provide some debugging feedback at runtime.")]
		public bool Debug { get { object debug = ViewState["Debug"]; return debug != null && (bool) debug; } set { ViewState["Debug"] = value; } }
		/// <summary>
		/// True-by-default pattern under the key "EditOnClickSelectedItem". The local name differs
		/// from the key, but the key is what matters.
		/// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Whether to switch a selected item into edit mode when it is clicked.")]
		public bool EditOnClickSelectedItem { get { object clickToEdit = ViewState["EditOnClickSelectedItem"]; return clickToEdit == null || (bool) clickToEdit; } set { ViewState["EditOnClickSelectedItem"] = value; } }
		/// <summary>
		/// Unset reads as String.Empty, so nothing is set here for an empty grid unless text has
		/// been stored.
		/// </summary>
		[DefaultValue(""), Description("Text to render to indicate that the Grid has no data.")]
		public string EmptyGridText { get { object emptyGridText = ViewState["EmptyGridText"]; return emptyGridText == null ? String.Empty : (string) emptyGridText; } set { ViewState["EmptyGridText"] = value; } }
        /*==================================================*/
		[DefaultValue(""), Description("The ID of the client template to use for expand/collapse cells in a hierarhical Grid.")]
		public string ExpandCollapseClientTemplateId    { get { object expandCollapseClientTemplateId = ViewState["ExpandCollapseClientTemplateId"]; return expandCollapseClientTemplateId == null ? String.Empty : (string) expandCollapseClientTemplateId; } set { ViewState["ExpandCollapseClientTemplateId"] = value; } }
		/// <summary>
		/// Unset reads as 0, matching DefaultValue(0). A stored value must be a boxed int.
		/// </summary>
		[DefaultValue(0), Description("The height (in pixels) of the expand and collapse images.")]
		public int ExpandCollapseImageHeight { get { object expandCollapseImageHeight = ViewState["ExpandCollapseImageHeight"]; return expandCollapseImageHeight == null ? 0 : (int) expandCollapseImageHeight; } set { ViewState["ExpandCollapseImageHeight"] = value; } }
		/// <summary>
		/// Unset reads as 0, like ExpandCollapseImageHeight, and is stored without a range check.
		/// </summary>
		[DefaultValue(0), Description("The width (in pixels) of the expand and collapse images.")]
		public int ExpandCollapseImageWidth { get { object expandCollapseImageWidth = ViewState["ExpandCollapseImageWidth"]; return expandCollapseImageWidth == null ? 0 : (int) expandCollapseImageWidth; } set { ViewState["ExpandCollapseImageWidth"] = value; } }

        /*==================================================*/
        #endregion
        /*==================================================*/
    }
}
