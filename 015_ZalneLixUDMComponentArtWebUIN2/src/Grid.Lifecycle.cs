/*
 * Drives the grid through the ASP.NET page lifecycle and its AJAX callbacks, and binds it to a
 * DataView or to a plain object list. OnInit reads request fields keyed by the grid's sane id: the
 * callback parameter, the callback flag and script, and the expanded groups, or the posted event
 * list on an ordinary postback. LoadViewState, which ASP.NET calls only on postbacks and after
 * OnInit, restores the levels and client data and replays that event list through
 * ExecuteScriptStateChanges, which only records selection, check, edit and update state. OnLoad
 * settles RunningMode, runs the same list through ExecuteScript and routes child-control postbacks
 * to ItemCommand. HandleCallback and HandleCallbackError replace the whole response with a
 * GridResponse XML document, so EventList, RunningMode and the selected and checked lists carry
 * state across these steps in that order.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;

#endregion

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
  public sealed partial class Grid
  {
    #region Instance private methods

    ///
    /// Serializes the important components portions of the grid to XML,
    /// appends the XML to the Response stream (for a client callback request),
    /// and terminates the response.
    /// 

    private void HandleCallback()
    {
      // Stays null when a path is posted but GetItemFromPath finds no item, and that null is what
      // the template and data generators then receive.
      GridItemCollection oCallbackItems = null;
      string grid_uid = "Cart_" + GetSaneId();
      // Convert.ToInt32 turns a missing (null) level field into 0, so a request without a level is
      // served as the top level.
      int iRecentLevel = Convert.ToInt32(Context.Request.Params[grid_uid + "_Callback_Level"]);
      string sRecentPath = Context.Request.Params[grid_uid + "_Callback_Path"];
      // Only whether the out-of-band field is present matters; its value is never read.
      string sOOB = Context.Request.Params[grid_uid + "_Callback_OutOfBand"];

      // With a path, the callback answers with that item's children; without one, it answers with
      // the top-level Items.
      if (sRecentPath != null)
      {
        GridItem oCallbackItem = GetItemFromPath(sRecentPath);
        if (oCallbackItem != null)
        {
          oCallbackItems = oCallbackItem.Items;
        }
      }
      else
      {
        oCallbackItems = Items;
      }

      // Clearing drops any page output already buffered, so the body holds nothing but the XML
      // written below.
      Context.Response.Clear();
      Context.Response.ContentType = "text/xml";

      Context.Response.Write("<GridResponse>");
      // Sections go out in a fixed order inside the GridResponse root: parameters, templates, data
      // rows, then groups.
      Context.Response.Write(GenerateXmlParams(sOOB != null));
      Context.Response.Write(GenerateXmlTemplates(oCallbackItems, iRecentLevel));
      Context.Response.Write(GenerateXmlData(oCallbackItems, iRecentLevel));
      Context.Response.Write(GenerateXmlGroups());
      Context.Response.Write("</GridResponse>");
      // Response.End stops the rest of the page from running; the empty catch keeps whatever
      // exception it raises from escaping this method.
      try
      {
        Context.Response.End();
      }
      catch
      {}
    }

    ///
    /// Renders an error as part of an XML callback result
    /// 

    private void HandleCallbackError(Exception ex)
    {
      Context.Response.Clear();
      Context.Response.ContentType = "text/xml";
      // The message sits in a CDATA section so that '<' or '&' in it cannot break the XML the
      // client parses.
      Context.Response.Write("<GridResponse><Error><![CDATA[");
      Context.Response.Write(ex.Message);
      Context.Response.Write("]]></Error></GridResponse>");
      try
      {
        Context.Response.End();
      }
      catch
      {
      }
    }

    ///
    /// Handles the event list sent through __EVENTARGUMENT.
    /// 

    private void HandlePostback(string stringArgument)
    {
    }

    ///
    /// Determines is the client is up to par secification (adapted from the
    /// .NET function).
    /// 

    protected override bool IsDownLevel()
    {
      // An explicit ClientTarget wins over any detection; only Auto falls through to the
      // user-agent checks below.
      if (this.ClientTarget != ClientTargetLevel.Auto)
        return this.ClientTarget == ClientTargetLevel.Downlevel;

      // Without a request context or page there is nothing to inspect, so the client is treated as
      // down-level.
      if (this.Context == null || this.Page == null) return true;

      string strUserAgent = this.Context.Request.UserAgent;

      if (strUserAgent == null || strUserAgent == "") return true;

      int iVersion = 0;

      // If the browser capabilities cannot give a version, iVersion stays 0, which is below both
      // the IE 5 and Opera 7 thresholds.
      try
      {
        iVersion = this.Context.Request.Browser.MajorVersion;
      }

      catch {}

      // The client is down-level only when every clause holds: no "Validator" token, not IE 5+ off
      // Mac, no "Gecko", not Opera 7+, and no "Safari". Example: "MSIE 6.0" on Windows with
      // version 6 makes the IE clause false, so the result is up-level; Opera 6 with no other
      // token passes every clause and is down-level. The checks are case-sensitive.
      return
      (
        strUserAgent.IndexOf("Validator") < 0 &&
        (
          strUserAgent.IndexOf("MSIE") < 0 ||
          iVersion < 5 ||
          this.Context.Request.Browser.Platform.ToUpper().StartsWith("MAC")
        ) &&
        strUserAgent.IndexOf("Gecko") < 0 &&
        (strUserAgent.IndexOf("Opera") < 0 || iVersion < 7) &&
        strUserAgent.IndexOf("Safari") < 0
      ) ?
        true
      :
        false;
    }

    ///
    /// Loads the ViewState information for the grid instance.
    /// 

    protected override void LoadViewState(Object state)
    {
      // The base call fills ViewState first, so the GridLevels entry written by SaveViewState can
      // be read back.
      base.LoadViewState(state);

      string hidden_uid = GetSaneId();

      if (ViewState["GridLevels"] != null)
      {
        // Nothing is restored here when view state was disabled at save time, since SaveViewState
        // then never wrote the entry.
        Levels.LoadXml((String)ViewState["GridLevels"]);
      }

      // Update to the current data state one last time...
      string sGridData = Context.Request.Form[hidden_uid + "_Data"];
      // The client's current data state is posted in the hidden form field named after the sane id
      // plus "_Data".
      if (sGridData != null)
      {
        LoadClientData(sGridData);

        // On the client, the underlying datasource is not posted.
        // This block of code refreshes the count/records if a client operation 
        // took place.

        if (this.RunningMode == GridRunningMode.Client)
        {
          // In client mode the record count is recomputed from the loaded items, and the page
          // index is pulled back into range. Example: if PageCount falls to 2 while
          // CurrentPageIndex is 3, the index becomes 1; with PageCount 0, Math.Max keeps it at 0
          // rather than -1.
          this.RecordCount = this.Items.Count;
          if (this.CurrentPageIndex >= this.PageCount)
          {
            this.CurrentPageIndex = Math.Max(0, this.PageCount - 1);
          }
        }
      }

      // If we just served a callback, we need to re-apply any callback-related
      // data modifications that occurred as part of the callback.
      // This way, we don't really need to hit the database again on the server
      // after the callback, even on update operations.

      if (this.EventList != null && this.EventList.Count > 0)
      {
        // EventList was filled in OnInit; here only state is replayed, and the commands themselves
        // run later in OnLoad through ExecuteScript.
        ExecuteScriptStateChanges(this.EventList);
      }

      InstantiateServerTemplates();

      _dataBound = true;
    }

    #region OnInit

    protected override void OnInit(EventArgs oArgs)
    {
      // Base init runs first, then request fields are read only when a page, context and request
      // are all present.
      base.OnInit(oArgs);

      if (this.Context != null && this.Page != null && this.Context.Request != null)
      {
        string hidden_uid = GetSaneId();

        string sCallbackParameter = Context.Request.Params[string.Format("Cart_{0}_CallbackParameter", GetSaneId())];
        // CallbackParameter is overwritten only when the request carries one, so an absent field
        // keeps the current value.
        if (sCallbackParameter != null)
        {
          CallbackParameter = sCallbackParameter;
        }

        // Callback mode is entered only when the query string carries the callback flag and AJAX
        // is not disabled; every other request takes the postback branch.
        if (this.Context.Request.QueryString[String.Format("Cart_{0}_Callback", hidden_uid)] != null &&
          !IsAjaxDisabled())
        {
          string grid_uid = "Cart_" + hidden_uid;
          this.RunningMode = GridRunningMode.Callback;
          string eventList = Context.Request.Params[grid_uid + "_Callback_Script"];
          // Commands arrive ';'-separated, e.g. "SELECT 0 5;SEARCH abc" gives two entries. A
          // trailing ';' adds an empty entry, which matches no command and is ignored later.
          if (eventList != null)
            EventList = new ArrayList(eventList.Split(';'));

          // Load session information from client
          string sClientCacheInfo = Context.Request.Form[grid_uid + "_ExpandedGroups"];
          if (sClientCacheInfo != null)
          {
            // Each set has the form "path:renderCount", and the index is the part of the path
            // before the first '_'. Example: "3_1:20,5:10" gives groups "3_1" (index 3, count 20)
            // and "5" (index 5, count 10). A set without ':' makes the [1] lookup throw.
            String[] arrSets = sClientCacheInfo.Split(',');
            foreach (String sSet in arrSets)
            {
              ServerGroup oGroup = new ServerGroup();
              oGroup.RenderCount = Convert.ToInt32(sSet.Split(':')[1]);
              oGroup.Path = sSet.Split(':')[0];
              oGroup.Index = int.Parse(oGroup.Path.Split('_')[0]);
              this.ExpandedGroupInfo.Add(oGroup.Path, oGroup);
            }
          }
        }

        else
        {
          if (this.Page.IsPostBack)
          {
            // When a post-back occurs, ASP .NET automatically fires the OnLoad
            // event for the input controls in the control collection before the
            // containing page's load function.
            // This means that when the grid gets OnLoad, it gets the state of the
            // first form fields posted instead of the event code.
            // Store the event list so that we can re-set it before OnLoad executes...

            string eventList = Context.Request.Form[hidden_uid + "_EventList"];
            // This field name has no "Cart_" prefix, unlike the callback fields above.
            if (eventList != null)
              EventList = new ArrayList(eventList.Split(';'));
          }
        }
      }
    }

    #endregion

    #region OnLoad

    protected override void OnLoad(EventArgs oArgs)
    {
      // Base load runs before the grid acts on its own state.
      base.OnLoad(oArgs);

      string hidden_uid = GetSaneId();

      // This re-reads the query string regardless of the AJAX setting, and the next check undoes
      // it. The net effect is Callback only when the flag is present and AJAX is enabled, and it
      // also demotes a Callback mode set any other way once AJAX is disabled.
      if (Context.Request.QueryString[String.Format("Cart_{0}_Callback", hidden_uid)] != null)
      {
        this.RunningMode = GridRunningMode.Callback;
      }

      if (this.RunningMode == GridRunningMode.Callback && IsAjaxDisabled())
      {
        this.RunningMode = GridRunningMode.Server;
      }

      // The full commands run here. BeforeCallback and AfterCallback fire around them only when a
      // handler is attached and CausedCallback is true; a plain postback runs the commands without
      // either event.
      if (EventList != null && EventList.Count > 0)
      {
        if (BeforeCallback != null && CausedCallback)
          OnBeforeCallback(EventArgs.Empty);

        ExecuteScript(EventList);

        if (AfterCallback != null && CausedCallback)
          OnAfterCallback(EventArgs.Empty);
      }

      // ItemCommand handling needs both a subscriber and a postback whose __EVENTTARGET names a
      // control found under this grid.
      if (ItemCommand != null && this.Page.IsPostBack)
      {
        string eventTarget = this.Page.Request.Params["__EVENTTARGET"];
        if (eventTarget != null && eventTarget != "")
        {
          Control eventControl = Utils.FindControl(this, eventTarget);
          if (eventControl != null)
          {
            // Climbs from the posting control until its parent is the page or it has no parent,
            // looking for the ancestor whose grandparent is the grid.
            for (Control parent = eventControl;
            parent.Parent != null && !(parent.Parent == Page);
            parent = parent.Parent)
            {
              if (parent.Parent.Parent == this)
              {
                String sParentId = parent.Parent.ID;
                // The row index is the last '_'-separated piece of that ancestor's ID, and it
                // indexes the top-level Items. Example: an ID ending in "_4" targets Items[4]. A
                // non-numeric suffix makes int.Parse throw, and the loop stops at the first match.
                string[] arrParentIdComponents = sParentId.Split('_');
                string sParentIndex = arrParentIdComponents[arrParentIdComponents.Length - 1];
                int iParentIndex = int.Parse(sParentIndex);
                GridItem targetItem = this.Items[iParentIndex];
                OnItemCommand(new GridItemCommandEventArgs(targetItem, eventControl));
                break;
              }
            }
          }
        }
      }

      // These script resources are registered only when the page has an ASP.NET AJAX
      // ScriptManager.
      if (ScriptManager.GetCurrent(Page) != null)
      {
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.client_scripts.A573G988.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.client_scripts.A573P291.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.client_scripts.A573Z388.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.client_scripts.A573R178.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.client_scripts.A573R378.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.client_scripts.A573G188.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.client_scripts.A573J198.js");
        RegisterScriptForAtlas("ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.client_scripts.A573L238.js");
      }
    }

    #endregion

    ///
    /// Save a ViewState object for this Grid instance and includes any
    /// dynamically created GridLevel objects which would not be accessible
    /// to the base ViewState used inherently by ASP .NET.
    /// 

    protected override object SaveViewState()
    {
      // Levels are written into ViewState before the base call so they are included in the state
      // it saves; LoadViewState reads them back from the same key.
      if (this.EnableViewState)
      {
        ViewState["GridLevels"] = Levels.GetXml();
      }

      return base.SaveViewState();
    }
    #endregion

    #region Instance Utility methods

    ///
    /// Renders an array of objects as an encoded XML string.
    /// This function is used during various client AJAX-based callbacks.
    /// 

    private String ArrayToXml(object[] arData, bool bEncode)
    {
      // Builds one <r> row with a <c> cell per value, using each value's ToString as-is and an
      // empty cell for null. Example: {1, null, "a"} gives "<r><c>1</c><c></c><c>a</c></r>", which
      // is then URL-encoded when bEncode is true.
      StringBuilder sb = new StringBuilder();

      sb.Append("<r>");
      foreach (object oValue in arData)
      {
        sb.Append("<c>" + (oValue == null ? "" : oValue.ToString()) + "</c>");
      }
      sb.Append("</r>");
      string sXml = sb.ToString();
      if (bEncode)
      {
        sXml = HttpUtility.UrlEncode(sXml);
      }

      return sXml;
    }

    /// <summary>
    /// Collects image URLs the client should preload. Each configured single image is resolved
    /// against ImagesBaseUrl and added only if not already listed, and an empty setting adds
    /// nothing.
    /// </summary>
    private void BuildImageList()
    {
      if (this.CollapseImageUrl != string.Empty)
      {
        string sCollapseImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, this.CollapseImageUrl);
        if (!this.PreloadImages.Contains(sCollapseImageUrl))
        {
          this.PreloadImages.Add(sCollapseImageUrl);
        }
      }

      if (this.ExpandImageUrl != string.Empty)
      {
        string sExpandImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, this.ExpandImageUrl);
        if (!this.PreloadImages.Contains(sExpandImageUrl))
        {
          this.PreloadImages.Add(sExpandImageUrl);
        }
      }

      if (this.GroupBySortAscendingImageUrl != string.Empty)
      {
        string sGroupBySortAscendingImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, this.GroupBySortAscendingImageUrl);
        if (!this.PreloadImages.Contains(sGroupBySortAscendingImageUrl))
        {
          this.PreloadImages.Add(sGroupBySortAscendingImageUrl);
        }
      }

      if (this.GroupBySortDescendingImageUrl != string.Empty)
      {
        string sGroupBySortDescendingImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, this.GroupBySortDescendingImageUrl);
        if (!this.PreloadImages.Contains(sGroupBySortDescendingImageUrl))
        {
          this.PreloadImages.Add(sGroupBySortDescendingImageUrl);
        }
      }

      // Tree-line images come from their own folder as a fixed set of file names, added without
      // the Contains check used above.
      if (this.TreeLineImagesFolderUrl != string.Empty)
      {
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "dash.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "dashplus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "dashminus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "l.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "lplus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "lminus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "r.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "rplus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "rminus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "t.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "tplus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "tminus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "plus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "minus.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "i.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.TreeLineImagesFolderUrl, "noexpand.gif"));
      }

      // Pager images are added only when the footer is shown and a pager folder is set. Hover and
      // active variants follow their flags, and the slider pager adds its background and grip
      // images.
      if (this.ShowFooter && this.PagerImagesFolderUrl != String.Empty)
      {
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "first.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "last.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "next.gif"));
        this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "prev.gif"));

        if (this.PagerButtonHoverEnabled)
        {
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "first_hover.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "last_hover.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "next_hover.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "prev_hover.gif"));
        }

        if (this.PagerButtonActiveEnabled)
        {
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "first_active.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "last_active.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "next_active.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "prev_active.gif"));
        }

        if (this.PagerStyle == GridPagerStyle.Slider)
        {
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "slider_bg.gif"));
          this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "slider_grip.gif"));
          if (this.PagerButtonHoverEnabled)
          {
            this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "slider_grip_hover.gif"));
          }
          if (this.PagerButtonActiveEnabled)
          {
            this.PreloadImages.Add(Utils.ConvertUrl(this.Context, this.PagerImagesFolderUrl, "slider_grip_active.gif"));
          }
        }
      }

      // Every level adds its own sort, selector and column-reorder images, resolved against
      // ImagesBaseUrl and de-duplicated like the grid-wide images.
      foreach (GridLevel oLevel in this.Levels)
      {
        if (oLevel.SortAscendingImageUrl != string.Empty)
        {
          string sLevelSortAscendingImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, oLevel.SortAscendingImageUrl);
          if (!this.PreloadImages.Contains(sLevelSortAscendingImageUrl))
          {
            this.PreloadImages.Add(sLevelSortAscendingImageUrl);
          }
        }

        if (oLevel.SortDescendingImageUrl != string.Empty)
        {
          string sLevelSortDescendingImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, oLevel.SortDescendingImageUrl);

          if (!this.PreloadImages.Contains(sLevelSortDescendingImageUrl))
          {
            this.PreloadImages.Add(sLevelSortDescendingImageUrl);
          }
        }

        if (oLevel.SelectorImageUrl != string.Empty)
        {
          string sLevelSelectorImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, oLevel.SelectorImageUrl);
          if (!this.PreloadImages.Contains(sLevelSelectorImageUrl))
          {
            this.PreloadImages.Add(sLevelSelectorImageUrl);
          }
        }

        if (oLevel.ColumnReorderIndicatorImageUrl != string.Empty)
        {
          string sLevelColumnReorderIndicatorImageUrl = Utils.ConvertUrl(this.Context, this.ImagesBaseUrl, oLevel.ColumnReorderIndicatorImageUrl);
          if (!this.PreloadImages.Contains(sLevelColumnReorderIndicatorImageUrl))
          {
            this.PreloadImages.Add(sLevelColumnReorderIndicatorImageUrl);
          }
        }
      }
    }

    ///
    /// Builds a grid using the supplied dataview.
    /// This method handles grouping, creates an internal dataview for that
    /// purpose, as well as sorting and filtering.  If an automatic GridLevel
    /// has not been defined when grouping is enabled, it automatically gets
    /// created via the ::LoadGridLevels method.
    /// 

    private void DataBindToDataView(DataView oDataView)
    {
      // Levels are prepared from the view before sorting, filtering and loading items.
      LoadGridLevels(oDataView);

      // The group column leads the sort only when AutoSortOnGroup is set and grouping is not paged
      // by row under manual paging. Example: GroupBy "Country" with Sort "Name DESC" gives
      // "Country, Name DESC"; without that step, Sort is appended to whatever sort the view
      // already had.
      if (this.GroupBy != String.Empty && (!this.ManualPaging || !this.GroupingPageByRow))
      {
        if (this.AutoSortOnGroup)
        {
          oDataView.Sort = this.GroupBy;
        }
      }

      if (Sort != String.Empty)
      {
        oDataView.Sort = oDataView.Sort == System.String.Empty ?
          Sort : oDataView.Sort + ", " + Sort;
      }

      // A search string takes precedence; Filter applies only when Search is empty.
      if (this.Search != String.Empty)
      {
        oDataView.RowFilter = GetFilterForSearch(this.Search);
      }
      else if (this.Filter != String.Empty)
      {
        oDataView.RowFilter = this.Filter;
      }

      // The count is read after the row filter, so RecordCount is the number of filtered rows, and
      // the items are then built at level 0 from the paged rows.
      this.RecordCount = oDataView.Count;
      this.LoadGridItems(this.Items, this.GetPagedRows(oDataView), 0);
    }

    ///
    /// Similar to DataBindToDataView, except grouping is not supported. 
    /// 

    private void DataBindToEnumerable(IEnumerable arList)
    {
      if(arList is DataView)
      {
        DataBindToDataView((DataView)arList);
      }
      else
      {
        // At least one GridLevel must have been defined to bind to array lists

        if (this.Levels.Count == 0)
        {
          // Object binding relies on the first level's columns to describe the data, so binding
          // with no levels fails at once.
          throw new Exception("At least one GridLevel must be defined when binding to object list.");
        }

        IEnumerator enumerator = arList.GetEnumerator();
        int rowCount = 0;

        // An IList gives its count directly. Any other enumerable is walked once into a list, which
        // is counted and enumerated afresh, and MoveNext leaves Current on the first item.
        if (arList is IList)
        {
          rowCount = ((IList)arList).Count;
        }
        else
        {
          ArrayList items = new ArrayList();
          while (enumerator.MoveNext()) { items.Add(enumerator.Current); }
          rowCount = items.Count;
          enumerator = items.GetEnumerator();
          enumerator.MoveNext();
        }

        // Column data types are taken from the first item only: index 0 for an IList, otherwise
        // the enumerator's current item.
        if (rowCount > 0 && this.Levels.Count > 0)
        {
          int iColumnIndex = 0;
          foreach (GridColumn oColumn in this.Levels[0].Columns)
          {
            object o = (arList is IList) ? ((IList)arList)[0] : enumerator.Current;

            // IgnoreCase lets a DataField like "name" match a property Name.
            // UseShallowObjectBinding limits the lookup to properties declared on the item's own
            // type instead of including inherited ones.
            BindingFlags objRefBindingConstraints =
              BindingFlags.Default |
              BindingFlags.IgnoreCase |
              BindingFlags.Instance |
              BindingFlags.Public |
              (this.UseShallowObjectBinding ?
                BindingFlags.DeclaredOnly :
                BindingFlags.FlattenHierarchy);

            // A dotted DataField walks the properties in turn, and only the last segment's type is
            // recorded. Example: "Customer.City" reads Customer from the item, then takes City's
            // type. A null along the way stops the walk and leaves DataType unchanged; a field
            // starting with '.' takes the plain branch.
            if (oColumn.DataField.IndexOf(".") > 0)
            {
              string[] cols = oColumn.DataField.Split('.');
              for (int _iIndex = 0; _iIndex < cols.Length; _iIndex++)
              {
                PropertyInfo oInfo = o.GetType().GetProperty(cols[_iIndex], objRefBindingConstraints);
                if (oInfo != null)
                {
                  if (_iIndex == cols.Length-1)
                  {
                    oColumn.DataType = oInfo.PropertyType;
                  }
                  else
                  {
                    o = oInfo.GetValue(o, null);
                    if (o == null) break;
                  }
                }
              }
            }

            else
            {
              PropertyInfo oInfo = o.GetType().GetProperty(oColumn.DataField, objRefBindingConstraints);
              if (oInfo != null)
              { 
                oColumn.DataType = oInfo.PropertyType;
              }
            }

            // ColumnIndex follows the order of the first level's columns, whether or not a type
            // was found.
            oColumn.ColumnIndex = iColumnIndex;
            iColumnIndex++;
          }
        }

        this.RecordCount = rowCount;
        this.LoadGridItems(this.Items, this.GetPagedObjects(enumerator, rowCount), 0);
      }
    }

    ///
    /// Sequentially processes commands apply to the grid after a callback
    /// roundtrip.
    /// 

    private void ExecuteScriptStateChanges(ArrayList arCommands)
    {
      // Each command is space-separated words, with the command name first. Only grid state is
      // changed here, and unknown names match no case and are skipped.
      foreach (string strCommand in arCommands)
      {
        string[] args = strCommand.Split(' ');
        switch (args[0])
        {
          // ADDROW, INSERT and UPDATE only raise flags; no data is written in this method.
          case "ADDROW":
            _addRow = true;
            break;
          case "CHECK":
            if (args.Length == 5)
            {
              this.CheckedList.Add(args[1] + " " + args[2] + " " + args[3] + " " + args[4]);
            }
            break;
          // "EDIT level index data" records "level index" as the editing id and builds a detached
          // GridItem from the UTF-8 URL-decoded data, read against that level's columns. Example:
          // "EDIT 0 12 …" sets _editingId to "0 12".
          case "EDIT":
            if (args.Length == 4)
            {
              int level = int.Parse(args[1]);
              string index = args[2];
              _editingId = level + " " + index;

              string data = HttpUtility.UrlDecode(args[3], System.Text.Encoding.UTF8);
              GridItem gridItem = new GridItem(this, level, GetXmlValues(Levels[level].Columns, data));
              _editingItem = gridItem;
            }
            break;
          case "INSERT":
          case "UPDATE":
            _haveUpdate = true;
            break;
          // MSELECT appends to the selection, whereas SELECT below clears it first and keeps a
          // single entry.
          case "MSELECT":
            if (args.Length == 4)
            {
              this.SelectedList.Add(args[1] + " " + args[2] + " " + args[3]);
            }
            break;
          case "SEARCH":
            // The search text is URL-decoded because a raw space would have split it into separate
            // arguments.
            this.ClientSearchString = HttpUtility.UrlDecode(args[1]);
            break;
          case "SELECT":
            this.SelectedList.Clear();
            // A four-word SELECT stores three parts and any other length stores two; fewer than
            // three words makes args[2] throw.
            if (args.Length == 4)
            {
              this.SelectedList.Add(args[1] + " " + args[2] + " " + args[3]);
            }
            else
            {
              this.SelectedList.Add(args[1] + " " + args[2]);
            }
            break;
          // Removes every checked entry that starts with the three given parts plus a space.
          // Example: UNCHECK 1 2 3 removes "1 2 3 x" but not "1 2 30 x". The i-- makes sure the
          // entry that shifts into slot i after RemoveAt is still examined.
          case "UNCHECK":
            string toFind = args[1] + " " + args[2] + " " + args[3];
            for (int i = 0; i < this.CheckedList.Count; i++)
            {
              string set = (string)this.CheckedList[i];
              if (set.StartsWith(toFind + " "))
              {
                this.CheckedList.RemoveAt(i);
                i--;
              }
            }
            break;
          case "UNSELECT":
            // Matches a two-part entry exactly or a three-part entry by prefix, so one UNSELECT
            // clears both forms that SELECT and MSELECT store.
            string toFind2 = args[1] + " " + args[2];
            for (int i = 0; i < this.SelectedList.Count; i++)
            {
              string set = (string)this.SelectedList[i];
              if (set == toFind2 || set.StartsWith(toFind2 + " "))
              {
                this.SelectedList.RemoveAt(i);
                i--;
              }
            }
            break;
        } //end of switch
      } //end of foreach
    } //end of method ExecuteScriptStateChanges
    #endregion
  }
}
