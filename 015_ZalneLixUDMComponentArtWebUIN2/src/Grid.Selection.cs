/*
 * Partial members of the grid for reading checkbox columns, selecting items, reporting expanded
 * rows, handling postbacks and preparing to render. Checked items come from one of two places: for
 * a data-bound column the item tree is walked, and for an unbound column items are rebuilt from
 * space-separated strings in CheckedList. Selection, checked and expanded state are strings of the
 * form "level key ..." kept in SelectedList, CheckedList and ExpandedList. Before render, data is
 * bound if that has not happened yet.
 */
using System;
using System.ComponentModel.Design;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
  
namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
  public sealed partial class Grid : WebControl, IPostBackEventHandler
  {
    // Returns GridItem's of @iLevel with @iColumnIndex checked
    void GetCheckedItems(int iLevel, int iInLevel, GridItemCollection arInItems, GridItemCollection arOutItems, int iColumnIndex)
    {
      // Descends one level per call until iInLevel reaches iLevel. For example, iLevel 2 starting
      // at 0 goes from the roots to their children, then collects from the grandchildren.
      if (iLevel > iInLevel)
      {
        foreach (GridItem oItem in arInItems)
          GetCheckedItems(iLevel, iInLevel + 1, oItem.Items, arOutItems, iColumnIndex);
      }
      else
      {
        // At the target depth, the three-argument overload gathers from this collection.
        GetCheckedItems(arInItems, arOutItems, iColumnIndex);
      }
    }

    public GridItemCollection GetCheckedItems(GridLevel oLevel, GridColumn oColumn)
    {
      // Non-checkbox columns return null rather than an empty collection, so callers must test for
      // null.
      if (oColumn.ColumnType != GridColumnType.CheckBox)
        return null;

      GridItemCollection arResultItems = new GridItemCollection();

      int iLevel = Levels.IndexOf(oLevel);

      // A bound column keeps its check state in the items themselves; an unbound one keeps it only
      // in CheckedList.
      if (oColumn.DataField != "")
      {
        // Get Level Items
        int iColumnIndex = oColumn.ColumnIndex;
        GetCheckedItems(iLevel, 0, Items, arResultItems, iColumnIndex);

      }
      else
      {
        // browse checked list

        foreach (string strKey in CheckedList)
        {
          // Field 0 is the level, field 2 the column index, and field 3 the URL-encoded XML of the
          // item's values.
          string[] arKey = strKey.Split(' ');

          if (arKey[2] == oColumn.ColumnIndex.ToString())
          {
            int ItemLevel = Int32.Parse(arKey[0]);
            string strXMLItem = HttpUtility.UrlDecode(arKey[3], System.Text.Encoding.UTF8);
            // The item is rebuilt from the XML and is detached from Items.
            GridItem oItem = new GridItem(this, ItemLevel, GetXmlValues(Levels[ItemLevel].Columns, strXMLItem));

            // For a top-level item with a key field, the rebuilt copy is replaced by the live item
            // with the same key when one exists; otherwise the copy is kept.
            if ((ItemLevel == 0) && (Levels[0].DataKeyField != ""))
            {
              // return link to selected item
              int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]);
              if (iIndex >= 0)
                oItem = Items[iIndex];
            }

            arResultItems.Add(oItem);
          }
        }
      }

      return arResultItems;
    }

    public GridItemCollection GetCheckedItems(GridColumn oColumn)
    {
      if (oColumn.ColumnType != GridColumnType.CheckBox)
        return null;

      GridItemCollection arItems = new GridItemCollection();

      if (oColumn.DataField != "")
      {
        int iColumnIndex = oColumn.ColumnIndex;
        // Only the top-level Items collection is passed here, unlike the level-aware overload.
        GetCheckedItems(Items, arItems, iColumnIndex);
      }
      else
      {
        // browse checked list
        foreach (string strKey in CheckedList)
        {
          string[] arKey = strKey.Split(' ');

          if (arKey[2] == oColumn.ColumnIndex.ToString())
          {
            int ItemLevel = Int32.Parse(arKey[0]);
            string strXMLItem = HttpUtility.UrlDecode(arKey[3], System.Text.Encoding.UTF8);
            GridItem oItem = new GridItem(this, ItemLevel, GetXmlValues(Levels[ItemLevel].Columns, strXMLItem));

            if ((ItemLevel == 0) && (Levels[0].DataKeyField != ""))
            {
              // return link to selected item
              int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]);
              if (iIndex >= 0)
                oItem = Items[iIndex];
            }

            arItems.Add(oItem);
          }
        }
      }

      return arItems;
    }

    public bool IsExpanded(GridItem oItem)
    {
      int iLevel = oItem.Level;
      // The count check avoids indexing past the defined levels, and a level without a key field
      // is never reported as expanded.
      if ((Levels.Count > iLevel) && (Levels[iLevel].DataKeyField != string.Empty))
      {
        object oKeyValue = oItem[Levels[iLevel].DataKeyField];
        // A key of 42 at level 1 gives "1 42".
        string strItemKey = string.Format("{0} {1}", iLevel, oKeyValue);
        if (ExpandedList.Contains(strItemKey))
        {
          // Removing the entry consumes it, so a second call for the same item returns false.
          ExpandedList.Remove(strItemKey);
          return true;
        }
      }

      return false;
    }


    public void RaisePostBackEvent( string eventArgument )
    {
      HandlePostback( eventArgument );
    }

    public bool Select(GridItem oItem)
    {
      // select item with same value in key field of first level
      if ((Levels.Count > 0) && (Levels[0].DataKeyField != string.Empty))
      {
        // Only items in the top-level Items collection can be selected; nested or detached items
        // return false.
        int iIndex = Items.IndexOf(oItem);

        if (iIndex >= 0)
        {
          object oKeyValue = oItem[Levels[0].DataKeyField];
          // The entry holds level 0, the key value, and the item's values as XML.
          SelectedList.Add(string.Format("0 {0} {1}", oKeyValue, ArrayToXml(oItem.ToArray(), true)));

          return true;
        }
      }

      return false;
    }

    public void SelectAll()
    {
      // Clearing first means the result holds only the top-level items, and nothing at all when
      // level 0 has no key field.
      UnSelectAll();

      foreach (GridItem oItem in Items)
        Select(oItem);
    }

    public void SelectAllKeys(System.Array arKeys)
    {
      SelectAllKeys(0, arKeys);
    }

    public void SelectAllKeys(int iLevel, System.Array arKeys)
    {
      // These entries carry no XML, unlike those from Select, and duplicates are not checked.
      foreach (object oKey in arKeys)
        SelectedList.Add(iLevel + " " + oKey);
    }

    public void SelectKey(object oKey)
    {
      SelectKey(0, oKey);
    }

    public void SelectKey(int iLevel, object oKey)
    {
      SelectedList.Add(iLevel + " " + oKey);
    }

    public void UnCheckAll()
    {
      CheckedList.Clear();
    }

    public void UnSelectAll()
    {
      SelectedList.Clear();
    }

    protected override void ComponentArtPreRender(EventArgs oArgs)
    {
      if (!_dataBound)
      {
        // If NeedRebind handlers are attached, the page rebinds the data itself; otherwise
        // DataBind is called.
        if (NeedRebind != null)
          OnNeedRebind(EventArgs.Empty);
        else
          DataBind();
      }

      // The page-loaded flag script is registered only for browsers that are not down-level.
      if (!IsDownLevel())
      {
        RegisterStartupScript("ComponentArt_Page_Loaded",
                              DemarcateClientScript("window.ComponentArt_Page_Loaded = true;"));
      }
    }
  }
}
