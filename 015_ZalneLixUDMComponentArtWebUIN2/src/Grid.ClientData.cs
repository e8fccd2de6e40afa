/*
 * Converts the grid's server-side state into what the client script reads. It emits JavaScript
 * array literals for each level's settings and for row data. It also builds the XML sections of a
 * callback response and slices a DataView or enumerator down to the current page or group window,
 * recording NumGroupings as it goes. The same helpers parse the text encodings the client sends
 * back: group-by lists, space-separated selection entries, underscore-joined item paths and
 * per-row XML. Most members read shared control state such as Levels, RunningMode, GroupBy,
 * CurrentPageIndex and the paging sizes, so their output depends on those being set before
 * rendering or callback handling.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using ZalneLix.UDM.ComponentArt.Licensing;
using ZalneLix.UDM.ComponentArt.Licensing.Providers;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
  #region Grid class

  public sealed partial class Grid : WebControl, IPostBackEventHandler
  {
    #region Private methods

    /// <summary>
    /// Builds script that fills the grid's Levels array. Each level becomes a literal array of
    /// [name, value] pairs in a variable named after the grid and level index, then a
    /// ComponentArt_GridLevel whose properties are copied from that array. For sDataGridVarName "G"
    /// and level 0 the output ends with "G.Levels[0] = new ComponentArt_GridLevel();
    /// ComponentArt_SetProperties(G.Levels[0], G_level_0);". Optional pairs are written only when
    /// their value is non-empty or true, so the client default applies otherwise.
    /// </summary>
    private string GenerateLevelData(string sDataGridVarName)
    {
      StringBuilder sb = new StringBuilder();
      ArrayList tableNames = new ArrayList();

      // The array is created before the loop so the indexed assignments below have a target.
      sb.Append(sDataGridVarName + ".Levels = new Array();\n");
      for (int i = 0; i < Levels.Count; i++)
      {
        GridLevel level = Levels[i];
        string sLevelVarName = sDataGridVarName + "_level_" + i;
        sb.Append(sLevelVarName + " = [\n");
        // TableName, Columns and ColumnDisplayOrder are always written, even when empty; every
        // pair ends with a comma inside the literal.
        sb.Append("['TableName','" + level.TableName + "'],");
        sb.Append("['Columns',[" + GenerateColumnData(level) + "]],");
        sb.Append("['ColumnDisplayOrder',[" + GenerateDisplayOrder(level) + "]],");

        if (level.ConditionalFormats.Count > 0) {
          sb.Append("['ConditionalFormats',[" + GenerateConditionalFormats(level.ConditionalFormats) + "]],");
        }

        if (level.ColumnGroupIndicatorImageUrl != string.Empty)
          sb.Append("['ColumnGroupIndicatorImageUrl','" + Utils.ConvertUrl(Context, ImagesBaseUrl, level.ColumnGroupIndicatorImageUrl) + "'],");
        if (level.ColumnReorderIndicatorImageUrl != string.Empty)
          sb.Append("['ColumnReorderIndicatorImageUrl','" + Utils.ConvertUrl(Context, ImagesBaseUrl, level.ColumnReorderIndicatorImageUrl) + "'],");
        if (level.DataKeyField != string.Empty)
          sb.Append("['DataKeyField'," + level.Columns.IndexOf(level.Columns[level.DataKeyField]) + "],");
        if (level.DataMember != string.Empty)
          sb.Append("['DataMember'," + Utils.ConvertStringToJSString(level.DataMember) + "],");
        if (level.IndicatedSortColumn != string.Empty)
        {
          sb.Append("['IndicatedSortColumn'," + level.Columns.IndexOf(level.IndicatedSortColumn) + "],");
          // Only the exact text "DESC" gives 1; any other direction, including lowercase "desc",
          // is sent as 0.
          sb.Append("['IndicatedSortDirection'," + (level.IndicatedSortDirection == "DESC" ? "1" : "0") + "],");
        }
        // The filter goes to the client only in client running mode. Single quotes are
        // backslash-escaped because the value sits inside a single-quoted script literal.
        if (level.FilterExpression != string.Empty && RunningMode == GridRunningMode.Client) {
          sb.Append("['FilterExpression','" + level.FilterExpression.Replace("'", "\\'") + "'],");
        }
        if (level.AlternatingRowCssClass != string.Empty)
          sb.Append("['AlternatingRowCssClass','" + level.AlternatingRowCssClass + "'],");
        if (level.AlternatingHoverRowCssClass != string.Empty)
          sb.Append("['AlternatingHoverRowCssClass','" + level.AlternatingHoverRowCssClass + "'],");
        if (level.DataCellCssClass != string.Empty)
          sb.Append("['DataCellCssClass','" + level.DataCellCssClass + "'],");
        if (level.EditCommandClientTemplateId != string.Empty)
          sb.Append("['EditCommandClientTemplateId','" + level.EditCommandClientTemplateId + "'],");
        if (level.ShowFooterRow)
        {
          sb.Append("['ShowFooterRow',1],");
          if (level.FooterRowClientTemplateId != string.Empty)
            sb.Append("['FooterRowClientTemplateId','" + level.FooterRowClientTemplateId + "'],");
          if (level.FooterRowCssClass != string.Empty)
            sb.Append("['FooterRowCssClass','" + level.FooterRowCssClass + "'],");
        }
        if (level.GroupHeadingClientTemplateId != string.Empty)
          sb.Append("['GroupHeadingClientTemplateId','" + level.GroupHeadingClientTemplateId + "'],");
        if (level.GroupHeadingCssClass != string.Empty)
          sb.Append("['GroupHeadingCssClass','" + level.GroupHeadingCssClass + "'],");
        if (level.HeadingCellCssClass != string.Empty)
          sb.Append("['HeadingCellCssClass','" + level.HeadingCellCssClass + "'],");
        if (level.HeadingCellActiveCssClass != string.Empty)
          sb.Append("['HeadingCellActiveCssClass','" + level.HeadingCellActiveCssClass + "'],");
        if (level.HeadingCellHoverCssClass != string.Empty)
          sb.Append("['HeadingCellHoverCssClass','" + level.HeadingCellHoverCssClass + "'],");
        if (level.HeadingRowCssClass != string.Empty)
          sb.Append("['HeadingRowCssClass','" + level.HeadingRowCssClass + "'],");
        if (level.HeadingSelectorCellCssClass != string.Empty)
          sb.Append("['HeadingSelectorCellCssClass','" + level.HeadingSelectorCellCssClass + "'],");
        if (level.HeadingTextCssClass != string.Empty)
          sb.Append("['HeadingTextCssClass','" + level.HeadingTextCssClass + "'],");
        if (level.HoverRowCssClass != string.Empty)
          sb.Append("['HoverRowCssClass','" + level.HoverRowCssClass + "'],");
        if (level.InsertCommandClientTemplateId != string.Empty)
          sb.Append("['InsertCommandClientTemplateId','" + level.InsertCommandClientTemplateId + "'],");
        if (level.RowCssClass != string.Empty)
          sb.Append("['RowCssClass','" + level.RowCssClass + "'],");
        if (level.SelectedRowCssClass != string.Empty)
          sb.Append("['SelectedRowCssClass','" + level.SelectedRowCssClass + "'],");
        if (level.SelectorImageUrl != string.Empty)
        {
          sb.Append("['SelectorImageUrl','" + Utils.ConvertUrl(Context, ImagesBaseUrl, level.SelectorImageUrl) + "'],");
          // Selector image dimensions are written only together with the image URL they size.
          sb.Append("['SelectorImageHeight'," + level.SelectorImageHeight + "],");
          sb.Append("['SelectorImageWidth'," + level.SelectorImageWidth + "],");
        }
        if (level.SelectorCellCssClass != string.Empty)
          sb.Append("['SelectorCellCssClass','" + level.SelectorCellCssClass + "'],");
        // SelectorCellWidth is written for every level, unlike the conditional entries around it.
        sb.Append("['SelectorCellWidth'," + level.SelectorCellWidth + "],");
        if (level.ShowHeadingCells)
          sb.Append("['ShowHeadingCells',1],");
        if (level.ShowSelectorCells)
          sb.Append("['ShowSelectorCells',1],");
        if (level.ShowSortHeadings)
          sb.Append("['ShowSortHeadings',1],");
        if (level.ShowTableHeading)
          sb.Append("['ShowTableHeading',1],");
        if (level.SortAscendingImageUrl != string.Empty)
          sb.Append("['SortAscendingImageUrl','" + Utils.ConvertUrl(Context, ImagesBaseUrl, level.SortAscendingImageUrl) + "'],");
        if (level.SortDescendingImageUrl != string.Empty)
          sb.Append("['SortDescendingImageUrl','" + Utils.ConvertUrl(Context, ImagesBaseUrl, level.SortDescendingImageUrl) + "'],");
        // One pair of sort image dimensions is shared by both sort images and is written if either
        // URL is set.
        if (level.SortAscendingImageUrl != string.Empty || level.SortDescendingImageUrl != string.Empty)
        {
          sb.Append("['SortImageHeight'," + level.SortImageHeight + "],");
          sb.Append("['SortImageWidth'," + level.SortImageWidth + "],");
        }
        if (level.SortedDataCellCssClass != string.Empty)
          sb.Append("['SortedDataCellCssClass','" + level.SortedDataCellCssClass + "'],");
        if (level.SortedHeadingCellCssClass != string.Empty)
          sb.Append("['SortedHeadingCellCssClass','" + level.SortedHeadingCellCssClass + "'],");
        if (level.SortHeadingCssClass != string.Empty)
          sb.Append("['SortHeadingCssClass','" + level.SortHeadingCssClass + "'],");
        if (level.SortHeadingClientTemplateId != string.Empty)
          sb.Append("['SortHeadingClientTemplateId','" + level.SortHeadingClientTemplateId + "'],");
        if (level.TableHeadingCssClass != string.Empty)
          sb.Append("['TableHeadingCssClass','" + level.TableHeadingCssClass + "'],");
        if (level.TableHeadingClientTemplateId != string.Empty)
          sb.Append("['TableHeadingClientTemplateId','" + level.TableHeadingClientTemplateId + "'],");

        sb.Append("];\n");
        // The level variable has to be assigned first, because ComponentArt_SetProperties reads
        // from it on the next line.
        sb.Append(sDataGridVarName + ".Levels[" + i + "] = new ComponentArt_GridLevel();\n");
        sb.AppendFormat("ComponentArt_SetProperties({0}, {1});\n", sDataGridVarName + ".Levels[" + i + "]", sLevelVarName);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns [field, direction] for the first entry of a sort or group list. Text after the first
    /// comma is dropped, then the last space separates field from direction. "Name DESC, Age"
    /// becomes "Name DESC" and then ["Name","DESC"]. "First Name ASC" gives ["First Name","ASC"],
    /// and "Name" alone gives ["Name", sDefaultDirection]. A comma or space at position 0 is not
    /// treated as a separator because the tests use &gt; 0.
    /// </summary>
    private string[] SplitFieldAndDirection(string sFieldAndDirection, string sDefaultDirection)
    {
      // Remove any subsequent expressions in the group by list
      if (sFieldAndDirection.IndexOf(",") > 0)
      {
        sFieldAndDirection = sFieldAndDirection.Substring(0, sFieldAndDirection.IndexOf(","));
      }
      string[] result = new string[2];
      if (sFieldAndDirection.IndexOf(" ") > 0)
      {
        result[0] = sFieldAndDirection.Substring(0, sFieldAndDirection.LastIndexOf(' '));
        result[1] = sFieldAndDirection.Substring(sFieldAndDirection.LastIndexOf(' ') + 1);
      }
      else
      {
        result[0] = sFieldAndDirection;
        result[1] = sDefaultDirection;
      }
      return result;
    }

    /// <summary>
    /// Keeps only the EventList entries whose text starts with one of the five prefixes below, each
    /// followed by ';'. The match is case-sensitive and no prefix begins another, so an entry is
    /// appended at most once. Entries ["SORT 1","SELECT 3","PAGE 2"] give "SORT 1;PAGE 2;". A null
    /// EventList gives an empty string.
    /// </summary>
    private string GenerateStateEventList()
    {
      string[] possibleStateChangeEvents = new string[5] {
                "SORT",
                "PAGE",
                "FILTER",
                "GROUP",
                "SEARCH"
                };

      StringBuilder sb = new StringBuilder();
      if (EventList != null)
      {
        foreach (string s in EventList)
        {
          foreach (string possibleStateChangeEvent in possibleStateChangeEvents)
          {
            if (s.StartsWith(possibleStateChangeEvent))
            {
              sb.Append(s + ";");
            }
          }
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Column positions are resolved against level 0 only. A name not found there gives the index
    /// that the column collection's IndexOf returns for a miss.
    /// </summary>
    private string GenerateGroupList(string sGroupBy)
    {
      ArrayList list = new ArrayList();
      // Turn 'Xxx, Yyy DESC, Zzz ASC' into [['Xxx',0], ['Yyy',1], ['Zzz',0]]
      if (sGroupBy != "")
      {
        string[] arFieldsAndDirections = sGroupBy.Split(',');
        foreach (string fieldAndDirection in arFieldsAndDirections)
        {
          string[] arSections = fieldAndDirection.Trim().Split(' ');
          // GetGroupColumn rebuilds names that are wrapped in quotes or brackets and were broken
          // up by the space split.
          string sColumnName = GetGroupColumn(arSections);
          int iCol = Levels[0].Columns.IndexOf(sColumnName);
          // Direction is 1 only when the last token is DESC, compared case-insensitively; a lone
          // field name or ASC gives 0.
          int iDirection = (arSections.Length > 1 && (arSections[arSections.Length - 1].ToUpper() == "DESC")) ? 1 : 0;
          list.Add(new ArrayList(new object[] { iCol, iDirection }));
        }
      }
      return new JavaScriptArray(list).ToString();
    }

    /// <summary>
    /// Renders a string list as a single-quoted script array. When iHowManyElements is positive,
    /// each entry is cut to its first N space-separated fields; "0 17 abc" with N = 2 becomes "0
    /// 17", giving ['0 17']. Entries need at least N fields, otherwise string.Join throws. Every
    /// element must be a string for the typed ToArray to succeed. An empty list gives "[]".
    /// </summary>
    private string GenerateList(ArrayList arList, int iHowManyElements)
    {
      ArrayList newList;
      if (iHowManyElements > 0)
      {
        newList = new ArrayList();
        foreach (string sSelectedKey in arList)
        {
          string[] arFields = sSelectedKey.Split(' ');
          newList.Add(string.Join(" ", arFields, 0, iHowManyElements));
        }
      }
      else
      {
        newList = arList;
      }
      return (newList.Count > 0) ? "['" + (string.Join("','", (string[])newList.ToArray(typeof(string)))) + "']" : "[]";
    }

    /// <summary>
    /// Serializes items recursively into nested script arrays. Each item yields one slot per column
    /// of its level, followed by an optional extra element that holds its children, serialized at
    /// iLevel + 1. With three columns where the middle one has no DataField, an item renders as
    /// "[a,,c]". With children it renders as "[a,,c,[[...],[...]]]". Commas are placed by position,
    /// so the slot count always matches the column count.
    /// </summary>
    private string GenerateItems(GridItemCollection arItems, int iLevel)
    {
      StringBuilder sb = new StringBuilder();
      int i = 0;
      foreach (GridItem item in arItems)
      {
        sb.Append("[");
        int j = 0;
        foreach (GridColumn col in Levels[iLevel].Columns)
        {
          if ((col.DataField) != "")
          {
            object o = item[col.DataField];
            object oDisplayValue = null;
            // ForeignData is a newline-separated list of alternating raw value and display text.
            // With "1\nRed\n2\nBlue" and a value of 2, the display text is "Blue". The raw value
            // is compared through ToString, so it must be non-null here.
            if (col.ForeignData != "")
            {
              string sV = (o).ToString();
              string[] arFD = col.ForeignData.Split('\n');
              for (int k = 0; k < arFD.Length; k += 2)
              {
                if (arFD[k] == sV)
                {
                  oDisplayValue = arFD[k + 1];
                  break;
                }
              }
            }
            sb.Append(GetClientValue(o, col, oDisplayValue));
          }
          // A comma is written after every column but the last, including columns skipped for
          // having no DataField, which keeps later values at their column positions.
          if (j < Levels[iLevel].Columns.Count - 1)
          {
            sb.Append(",");
          }
          j++;
        }
        if (item.Items.Count > 0)
        {
          sb.Append(",[");
          sb.Append(GenerateItems(item.Items, iLevel + 1));
          sb.Append("]");
        }
        sb.Append("]");
        if (i < (arItems.Count - 1))
        {
          sb.Append(",");
        }
        i++;
      }
      return sb.ToString();
    }

    private string GenerateServerGroups(ArrayList groups)
    {
      StringBuilder sb = new StringBuilder();
      foreach (ServerGroup sg in groups)
      {
        if (sb.Length > 0)
        {
          sb.Append(",");
        }
        // Each group becomes ['path', value, subgroups]: the value is converted to a script string
        // and the subgroups are serialized by JavaScriptArray. No groups gives "[]".
        sb.Append("['" + sg.Path + "'," + Utils.ConvertStringToJSString(sg.Value.ToString()) + "," + new JavaScriptArray(sg.SubGroup) + "]");
      }
      return "[" + sb.ToString() + "]";
    }

    private string GenerateStorage(GridItemCollection arItems, int iLevel)
    {
      StringBuilder sb = new StringBuilder();
      // Don't use a JavaScriptArray object for this, it's too much overhead.
      sb.Append("[" + GenerateItems(arItems, iLevel) + "]");
      return sb.ToString();
    }

    private string GenerateXmlData(GridItemCollection arItems, int iLevel)
    {
      StringBuilder sb = new StringBuilder();
      // The script text is wrapped in CDATA so its quotes and brackets need no XML escaping.
      sb.Append("<Data><![CDATA[");
      sb.Append(GenerateStorage(arItems, iLevel));
      sb.Append("]]></Data>");
      return sb.ToString();
    }

    private string GenerateXmlGroups()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<Groups><![CDATA[");
      sb.Append(GenerateServerGroups(ServerGroups));
      sb.Append("]]></Groups>");
      return sb.ToString();
    }

    /// <summary>
    /// Builds the Params element of a callback response in one of two shapes. A normal response
    /// carries paging counters, selected keys, the callback parameter, expanded groups and any
    /// grouping flags. An out-of-band response carries only the page index and the number of items
    /// in Items.
    /// </summary>
    private string GenerateXmlParams(bool bOutOfBand)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<Params>");
      if (!bOutOfBand)
      {
        sb.AppendFormat("<CurrentPageIndex>{0}</CurrentPageIndex>", CurrentPageIndex);
        sb.AppendFormat("<PageCount>{0}</PageCount>", PageCount);
        sb.AppendFormat("<RecordCount>{0}</RecordCount>", RecordCount);
        sb.AppendFormat("<RecordOffset>{0}</RecordOffset>", RecordOffset);
        sb.AppendFormat("<NewSelectedKeys>{0}</NewSelectedKeys>", new JavaScriptArray(SelectedKeys));
        // Only '&' is replaced here; the parameter is placed inside an XML element as text.
        sb.AppendFormat("<CallbackParameter>{0}</CallbackParameter>", CallbackParameter.Replace("&", "&amp;"));
        sb.AppendFormat("<ExpandedGroups>{0}</ExpandedGroups>", GenerateExpandedGroupList(ExpandedGroupInfo));
        // These flags are written only when true, so the client must treat their absence as false.
        if (NeedServerGroups) sb.AppendFormat("<ServerGrouping>true</ServerGrouping>");
        if (_serverGroupsContinued) sb.AppendFormat("<ServerGroupsContinued>true</ServerGroupsContinued>");
        if (_serverGroupsContinuing) sb.AppendFormat("<ServerGroupsContinuing>true</ServerGroupsContinuing>");
      }
      else
      {
        sb.AppendFormat("<OutOfBandPageIndex>{0}</OutOfBandPageIndex>", CurrentPageIndex);
        sb.AppendFormat("<OutOfBandRecordCount>{0}</OutOfBandRecordCount>", Items.Count);
      }
      sb.Append("</Params>");

      return sb.ToString();
    }

    /// <summary>
    /// Renders every child control into its own element named after the control's ID, with the HTML
    /// inside CDATA. The element names come straight from the IDs, so each ID must be a valid XML
    /// name.
    /// </summary>
    private string GenerateXmlTemplates(GridItemCollection arItems, int iLevel)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<Templates>");
      foreach (Control template in Controls)
      {
        string sTemplateId = template.ID;

        sb.AppendFormat("<{0}><![CDATA[", sTemplateId);

        StringBuilder finalContent = new StringBuilder();
        StringWriter stringWriter = new StringWriter(finalContent);
        // The empty tab string means any indentation added by the writer contributes no
        // characters.
        HtmlTextWriter writer = new HtmlTextWriter(stringWriter, string.Empty);
        template.RenderControl(writer);
        // Both writers are flushed before the buffer is read, so the rendered text is complete.
        writer.Flush();
        stringWriter.Flush();
        // Any "]]>" in the rendered HTML would end the CDATA section early, so it is replaced with
        // a marker token.
        sb.Append(finalContent.ToString().Replace("]]>", "$$$CART_CDATA_CLOSE$$$"));
        sb.AppendFormat("]]></{0}>", sTemplateId);
      }
      sb.Append("</Templates>");
      return sb.ToString();
    }

    /// <summary>
    /// Copies the rows in the view's order, after its sort and filter, not in table order.
    /// </summary>
    private DataRow[] GetAllRows(DataView oDataView)
    {
      DataRow[] oRows = new DataRow[oDataView.Count];
      for (int j = 0; j < oDataView.Count; j++)
      {
        oRows[j] = oDataView[j].Row;
      }
      return oRows;
    }

    /// <summary>
    /// Produces one cell's script value. Each branch below yields one of three shapes: a [raw,
    /// display] pair, a bare value, or an empty string for a null formatted value, which leaves an
    /// empty slot in the row array. The first branch that applies wins: a foreign-data display
    /// value, then DateTime or formatted columns, then string columns, then every other column.
    /// </summary>
    private string GetClientValue(object o, GridColumn oColumn, object oDisplayValue)
    {
      if (oDisplayValue != null)
      {
        // Each '<' in the display text is replaced with a marker string before serialization; the
        // raw value is left unchanged.
        oDisplayValue = oDisplayValue.ToString().Replace("<", "#%cLt#%");

        StringBuilder oArResult = new StringBuilder();

        oArResult.Append("[");
        oArResult.Append(ObjectToJavaScriptString(o));
        oArResult.Append(",");
        oArResult.Append(ObjectToJavaScriptString(oDisplayValue));
        oArResult.Append("]");
        return oArResult.ToString();
      }
      else if (oColumn.DataType == typeof(DateTime) || oColumn.FormatString != string.Empty)
      {
        if (o != null)
        {
          // Date text is parsed into a DateTime. Empty text becomes null. If parsing fails the
          // exception is swallowed and the original string is formatted as it is.
          if (oColumn.DataType == typeof(DateTime) && !(o is DateTime))
          {
            string sDateInput = (o).ToString();
            if (sDateInput != "")
            {
              try
              {
                o = DateTime.Parse((o).ToString());
              }
              catch { }
            }
            else
            {
              o = null;
            }
          }
          StringBuilder oArResult = new StringBuilder();

          oArResult.Append("[");
          oArResult.Append(ObjectToJavaScriptString(o));
          oArResult.Append(",");
          // The display text uses the column's format string under the current culture. For
          // example, 3.14159 with "N2" gives "3.14" in an invariant-style culture. An empty format
          // string produces "{0:}", which is the value's default text.
          oArResult.Append(ObjectToJavaScriptString(string.Format("{0:" + oColumn.FormatString + "}", o)));
          oArResult.Append("]");
          return oArResult.ToString();
        }
        else
        {
          return ("");
        }
      }
      else if (oColumn.DataType == typeof(string) && o is string && o != null)
      {
        // String values in string columns get the same '<' substitution as display text.
        return ObjectToJavaScriptString(((string)o).Replace("<", "#%cLt#%"));
      }
      else
      {
        // String values in typed columns are converted with the invariant culture, so "1.5" parses
        // the same on every server. Invalid text makes Parse throw, and that is not caught here.
        // Types other than the five listed keep their string value.
        if (o != null
            && o is string
            && oColumn.DataType != typeof(string))
        {
          if (oColumn.DataType == typeof(bool))
          {
            o = bool.Parse((string)o);
          }
          else if (oColumn.DataType == typeof(int))
          {
            o = Int32.Parse((string)o, System.Globalization.CultureInfo.InvariantCulture);
          }
          else if (oColumn.DataType == typeof(double))
          {
            o = double.Parse((string)o, System.Globalization.CultureInfo.InvariantCulture);
          }
          else if (oColumn.DataType == typeof(decimal))
          {
            o = decimal.Parse((string)o, System.Globalization.CultureInfo.InvariantCulture);
          }
          else if (oColumn.DataType == typeof(float))
          {
            o = float.Parse((string)o, System.Globalization.CultureInfo.InvariantCulture);
          }
        }
        return ObjectToJavaScriptString(o);
      }
    }



    /// <summary>
    /// Recovers a column name from space-split tokens when the name is quoted with '"' or '['. For
    /// ["[Name]","ASC"] it returns "Name". For ["[First","Name]","DESC"] it starts with "First";
    /// the loop stops at once because "Name]" ends with ']'; then "Name" is appended without its
    /// bracket, giving "First Name". For ["[A","B","C]"] the result is "A B C". An unquoted first
    /// token is returned unchanged. The first token must not be empty.
    /// </summary>
    private string GetGroupColumn(string[] arSections)
    {
      string s = arSections[0];
      if (s[0] == '\"' || s[0] == '[')
      {
        s = s.Substring(1);
        if (s.EndsWith("\"") || s.EndsWith("]"))
        {
          s = s.Substring(0, s.Length - 1);
        }
        else
        {
          int iNext = 1;
          // Middle tokens are joined back with single spaces until a token ending in a closing
          // quote or bracket is reached.
          while (iNext < arSections.Length && !arSections[iNext].EndsWith("\"") && !arSections[iNext].EndsWith("]"))
          {
            s += " " + arSections[iNext];
            iNext++;
          }
          // The closing token is appended without its last character, unless it is a sort
          // direction.
          if (iNext < arSections.Length && arSections[iNext].ToUpper() != "DESC" && arSections[iNext].ToUpper() != "ASC")
          {
            s += " " + arSections[iNext].Substring(0, arSections[iNext].Length - 1);
          }
        }
      }
      return s;
    }

    /// <summary>
    /// Builds a filter expression that ORs a substring LIKE test over every string-typed column of
    /// level 0. Columns Name and City with the search O'Brien give "(Name LIKE '%O''Brien%') OR
    /// (City LIKE '%O''Brien%')". If there are no levels or no string columns, the result is "". A
    /// null search formats as empty text, giving '%%'.
    /// </summary>
    private string GetFilterForSearch(string sSearch)
    {
      if (Levels.Count > 0)
      {
        StringBuilder sbFilter = new StringBuilder();
        bool bFirstField = true;
        // Single quotes are doubled because the search text is placed inside a single-quoted
        // literal.
        string sSafeSearch = (sSearch != null) ? sSearch.Replace("'", "''") : sSearch;
        for (int i = 0; i < Levels[0].Columns.Count; i++)
        {
          if (Levels[0].Columns[i].DataType == typeof(string))
          {
            if (!bFirstField)
            {
              sbFilter.Append(" OR ");
            }
            bFirstField = false;
            sbFilter.AppendFormat("({0} LIKE '%{1}%')", Levels[0].Columns[i].DataField, sSafeSearch);
          }
        }
        return sbFilter.ToString();
      }
      else return "";
    }

    /// <summary>
    /// Collects the remaining elements from the enumerator's current position; it does not call
    /// Reset first.
    /// </summary>
    private object[] GetObjectsFromEnumerable(IEnumerator oEnumerator)
    {
      ArrayList objList = new ArrayList();
      while (oEnumerator.MoveNext())
      {
        objList.Add(oEnumerator.Current);
      }

      return objList.ToArray();
    }

    private object[] GetPagedObjects(IEnumerator oEnumerator, int iNumRecords)
    {
      // If we wanted to handle the grouping calculations not on the client, we'd just
      // remove the first two elements from each string in the group string before
      // generating this array list, just like we do for selections below.

      int iFirstRecord;
      // Computes the half-open window [iFirstRecord, iLastRecord). In manual paging or client mode
      // the window covers everything. Otherwise it starts at RecordOffset when scrolling, at page
      // times GroupingPageSize when grouped, or at page times PageSize otherwise, and its length
      // is one page, one grouping page or PageSize times CallbackCacheLookAhead. For page 2,
      // PageSize 10 and 45 records the window is [20,30); with caching and a look-ahead of 3 it is
      // [20,45), clamped down from 50.
      int iLastRecord;
      if (ManualPaging || RunningMode == GridRunningMode.Client)
      {
        iFirstRecord = 0;
        iLastRecord = iNumRecords;
      }
      else
      {
        if (ScrollBar != GridScrollBarMode.Off)
        {
          iFirstRecord = RecordOffset;
        }
        else if (GroupBy != "")
        {
          iFirstRecord = CurrentPageIndex * GroupingPageSize;
        }
        else
        {
          iFirstRecord = CurrentPageIndex * PageSize;
        }
        if (RunningMode == GridRunningMode.Callback && CallbackCachingEnabled)
        {
          iLastRecord = System.Math.Min(iFirstRecord + (PageSize * CallbackCacheLookAhead), iNumRecords);
        }
        else
        {
          if (GroupBy != "" && GroupingMode == GridGroupingMode.ConstantRecords)
          {
            iLastRecord = System.Math.Min(iFirstRecord + GroupingPageSize, iNumRecords);
          }
          else
          {
            iLastRecord = System.Math.Min(iFirstRecord + PageSize, iNumRecords);
          }
        }
      }
      // A start past the clamped end resets to 0. With page 5 of 45 records, the window [50,45)
      // becomes [0,45).
      if (iFirstRecord > iLastRecord)
      {
        iFirstRecord = 0;
      }

      // Reset followed by MoveNext leaves Current on the first element, which both branches
      // assume. The enumerator must support Reset, and iNumRecords must match its length.
      oEnumerator.Reset();
      oEnumerator.MoveNext();
      object[] arObjects;
      // In server modes with grouping, other than ConstantRecords, the window is applied while the
      // items are scanned for changes in the first GroupBy field, and NumGroupings is set to the
      // number of groups found.
      if (RunningMode != GridRunningMode.Client && GroupBy != "" && GroupingMode != GridGroupingMode.ConstantRecords)
      {
        ArrayList rows = new ArrayList();

        string[] group = SplitFieldAndDirection(GroupBy, "ASC");
        string sSortColumn = group[0];

        // Row-based mode: the window counts item positions, while groups are counted across the
        // whole source. Each change in the field value between consecutive items starts a new
        // group.
        if (GroupingPageByRow || GroupingMode == GridGroupingMode.ConstantRows)
        {
          int i = 0;
          int iGroupingCount = 0;
          int iLastRecordSearch = iFirstRecord + GroupingPageSize;
          // A new Guid equals no field value, so the first item always starts group 1.
          object oLastValue = Guid.NewGuid();
          object oLastValueDisplay = oLastValue;
          do
          {
            if (oEnumerator.Current != null)
            {
              // The group field is read by reflection from each item's runtime type. Items without
              // that property are neither counted as a group nor returned, but they still advance
              // the position i.
              PropertyInfo pi = oEnumerator.Current.GetType().GetProperty(sSortColumn);
              if (pi != null)
              {
                object oCurrent = pi.GetValue(oEnumerator.Current, null);
                if (((oCurrent == null) && (oLastValue != null)) || ((oCurrent != null) && !oCurrent.Equals(oLastValue)))
                {
                  oLastValue = oCurrent;
                  iGroupingCount++;
                }
                if (i >= iFirstRecord && i < iLastRecordSearch)
                {
                  rows.Add(oEnumerator.Current);
                }
              }
            }
            i++;
          } while (oEnumerator.MoveNext());
          NumGroupings = iGroupingCount;
        }
        else
        {
          // Group-based mode: the window counts groups, so GroupingPageSize 2 on page 1 keeps
          // every item of groups 2 and 3, counted from 0.
          int iGroupingCount = 0;
          int iLastRecordSearch = iFirstRecord + GroupingPageSize;
          object oLastValue = Guid.NewGuid();
          object oLastValueDisplay = oLastValue;

          do
          {
            if (oEnumerator.Current != null)
            {
              PropertyInfo pi = oEnumerator.Current.GetType().GetProperty(sSortColumn);
              if (pi != null)
              {
                object oCurrent = pi.GetValue(oEnumerator.Current, null);
                if ((Levels.Count > 0))
                {
                  GridColumn oColumn = Levels[0].Columns[sSortColumn];
                  // Values are formatted with the column's format string before comparison, so
                  // values that display the same fall into one group.
                  if (oColumn != null && oColumn.FormatString != "")
                  {
                    oCurrent = string.Format("{0:" + oColumn.FormatString + "}", oCurrent);
                  }
                }
                if (((oCurrent == null) && (oLastValue != null)) || ((oCurrent != null) && !oCurrent.Equals(oLastValue)))
                {
                  oLastValue = oCurrent;
                  iGroupingCount++;
                }
                // iGroupingCount - 1 is the zero-based number of the group the current item
                // belongs to.
                if ((iGroupingCount - 1) >= iFirstRecord && (iGroupingCount - 1) < iLastRecordSearch)
                {
                  rows.Add(oEnumerator.Current);
                }
              }
            }
          } while (oEnumerator.MoveNext());
          NumGroupings = iGroupingCount;
        }
        arObjects = rows.ToArray();
      }
      else
      {
        // Plain paging: the enumerator steps past the first iFirstRecord items, then copies
        // Current for each position up to iLastRecord.
        arObjects = new object[iLastRecord - iFirstRecord];
        int iRecord = 0;
        while (iRecord < iFirstRecord)
        {
          oEnumerator.MoveNext();
          iRecord++;
        }
        while (iRecord < iLastRecord)
        {
          arObjects[iRecord - iFirstRecord] = oEnumerator.Current;
          oEnumerator.MoveNext();
          iRecord++;
        }
      }
      return arObjects;
    }

    /// <summary>
    /// The DataView counterpart of GetPagedObjects, with the same window arithmetic. It differs in
    /// three ways: the row-based branch depends on ConstantRows alone; values are compared through
    /// ToString, so DBNull compares as empty text; and the group column name has its quotes or
    /// brackets removed.
    /// </summary>
    private DataRow[] GetPagedRows(DataView oDataView)
    {
      // If we wanted to handle the grouping calculations not on the client, we'd just
      // remove the first two elements from each string in the group string before
      // generating this array list, just like we do for selections below.

      int iFirstRecord;
      int iLastRecord;
      if (ManualPaging || RunningMode == GridRunningMode.Client)
      {
        iFirstRecord = 0;
        iLastRecord = oDataView.Count;
      }
      else
      {
        if (ScrollBar != GridScrollBarMode.Off)
        {
          iFirstRecord = RecordOffset;
        }
        else if (GroupBy != "")
        {
          iFirstRecord = CurrentPageIndex * GroupingPageSize;
        }
        else
        {
          iFirstRecord = CurrentPageIndex * PageSize;
        }
        if (RunningMode == GridRunningMode.Callback && CallbackCachingEnabled)
        {
          iLastRecord = System.Math.Min(iFirstRecord + (PageSize * CallbackCacheLookAhead), oDataView.Count);
        }
        else
        {
          if (GroupBy != "" && GroupingMode == GridGroupingMode.ConstantRecords)
          {
            iLastRecord = System.Math.Min(iFirstRecord + GroupingPageSize, oDataView.Count);
          }
          else
          {
            iLastRecord = System.Math.Min(iFirstRecord + PageSize, oDataView.Count);
          }
        }
      }
      if (iFirstRecord > iLastRecord)
      {
        iFirstRecord = 0;
      }

      DataRow[] arRows;
      if (RunningMode != GridRunningMode.Client && GroupBy != "" && GroupingMode != GridGroupingMode.ConstantRecords)
      {
        ArrayList rows = new ArrayList();

        string[] group = SplitFieldAndDirection(GroupBy, "ASC");
        // The field from SplitFieldAndDirection is passed as a one-token section list, so "[First
        // Name]" becomes "First Name" before it is used to index the row.
        string sSortColumn = GetGroupColumn(group);

        // In this branch i counts groups and iGroupingCount is the row position, which is the
        // reverse of the names used in GetPagedObjects.
        if (GroupingMode == GridGroupingMode.ConstantRows)
        {
          int i = 0;
          int iGroupingCount = 0;
          int iLastRecordSearch = iFirstRecord + GroupingPageSize;
          object oLastValue = Guid.NewGuid();
          object oLastValueDisplay = oLastValue;
          for (int j = 0; j < oDataView.Count; j++)
          {
            object oCurrent = oDataView[j].Row[sSortColumn];
            if (oCurrent.ToString() != oLastValue.ToString())
            {
              oLastValue = oCurrent;
              i++;
            }
            if (iGroupingCount >= iFirstRecord && iGroupingCount < iLastRecordSearch)
            {
              rows.Add(oDataView[j].Row);
            }
            iGroupingCount++;
          }
          NumGroupings = i;
        }
        else
        {
          int i = 0;
          int iLastRecordSearch = iFirstRecord + GroupingPageSize;
          object oLastValue = Guid.NewGuid();
          object oLastValueDisplay = oLastValue;
          for (int j = 0; j < oDataView.Count; j++)
          {
            object oCurrent = oDataView[j].Row[sSortColumn];
            if ((Levels.Count > 0))
            {
              GridColumn oColumn = Levels[0].Columns[sSortColumn];
              if (oColumn != null && oColumn.FormatString != "")
              {
                oCurrent = string.Format("{0:" + oColumn.FormatString + "}", oCurrent);
              }
            }
            if (oCurrent.ToString() != oLastValue.ToString())
            {
              oLastValue = oCurrent;
              i++;
            }
            // i - 1 is the zero-based group number of the current row; a row is kept when its
            // group falls inside [iFirstRecord, iFirstRecord + GroupingPageSize).
            if ((i - 1) >= iFirstRecord && (i - 1) < iLastRecordSearch)
            {
              rows.Add(oDataView[j].Row);
            }
          }
          NumGroupings = i;
        }
        arRows = (DataRow[])rows.ToArray(typeof(DataRow));
      }
      else
      {
        // Plain paging copies the rows of the window by index straight from the view.
        arRows = new DataRow[iLastRecord - iFirstRecord];
        for (int i = iFirstRecord; i < iLastRecord; i++)
        {
          arRows[i - iFirstRecord] = oDataView[i].Row;
        }
      }
      return arRows;
    }

    /// <summary>
    /// Follows an underscore-separated index path from the top-level Items. "2_0_5" means top-level
    /// item 2, its child 0, then that child's child 5. Any index past the end of its collection, at
    /// any depth, gives null. Non-numeric parts make int.Parse throw.
    /// </summary>
    private GridItem GetItemFromPath(string sPath)
    {
      GridItem oCurItem = null;
      string[] ar = sPath.Split('_');
      int i = int.Parse(ar[0]);
      if (i < Items.Count)
      {
        oCurItem = Items[i];
        for (int j = 1; j < ar.Length; j++)
        {
          i = int.Parse(ar[j]);
          if (i < oCurItem.Items.Count)
          {
            oCurItem = oCurItem.Items[i];
          }
          else
          {
            return null;
          }
        }
      }
      return oCurItem;
    }

    /// <summary>
    /// Returns the view position of the row whose key field matches sKey, or -1 when it is not
    /// found or when anything throws. A sorted view is searched by the row's value in the first
    /// sort column, taken from the item's XML; an unsorted view is searched by key through the
    /// default sort.
    /// </summary>
    private int GetRowIndexFromKey(DataView oView, string sKey, string sXml, int iLevel)
    {
      try
      {
        if (oView.Sort != string.Empty)
        {
          string sCol = SplitFieldAndDirection(oView.Sort, "")[0];
          int iCol = Levels[iLevel].Columns.IndexOf(sCol);
          string sValue = GetXmlValue(sXml, iCol);
          int iKey = oView.Find(sValue);
          if (iKey >= 0)
          {
            // Find may land on any row with an equal sort value, so the search first moves back to
            // the first such row and then forward to the row whose key text equals sKey. Walking
            // past the end throws and is reported as -1.
            while (iKey > 0 && oView[iKey - 1][sCol].ToString() == sValue)
            {
              iKey--;
            }
            while (oView[iKey][Levels[iLevel].DataKeyField].ToString() != sKey)
            {
              iKey++;
            }
            return iKey;
          }
        }
        else
        {
          // The default sort orders the view by the table's primary key so that Find can match
          // sKey. This changes the caller's view, which stays sorted afterward. Without a primary
          // key Find throws, and the catch returns -1.
          oView.ApplyDefaultSort = true;
          return oView.Find(sKey);
        }
      }
      catch
      {
        return -1;
      }
      return -1;
    }

    /// <summary>
    /// Builds items from SelectedList entries of the form "level key xml", where the XML is
    /// URL-encoded. Only entries with exactly three space-separated fields are used, so the encoded
    /// XML must contain no spaces. For level 0 with a key field, a matching item already in Items
    /// replaces the one rebuilt from XML, so callers get the existing instance.
    /// </summary>
    private GridItemCollection GetSelectedItems()
    {
      GridItemCollection arSelected = new GridItemCollection();
      foreach (string s in SelectedList)
      {
        string[] arFields = s.Split(' ');
        if (arFields.Length == 3)
        {
          int iLevel = int.Parse(arFields[0]);
          string sKey = arFields[1];
          // The XML is URL-decoded as UTF-8 before its values are read by column.
          string sXml = System.Web.HttpUtility.UrlDecode(arFields[2], System.Text.Encoding.UTF8);
          object[] arValues = GetXmlValues(Levels[iLevel].Columns, sXml);
          GridItem oItem = new GridItem(this, iLevel, arValues);
          if (iLevel == 0 && Levels[0].DataKeyField != string.Empty)
          {
            int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]);
            if (iIndex >= 0)
            {
              oItem = Items[iIndex];
            }
          }
          arSelected.Add(oItem);
        }
      }

      return arSelected;
    }

    /// <summary>
    /// Returns the key field of each entry that has at least two fields, in list order, with
    /// duplicates kept. The first field must still be numeric, because int.Parse runs on it.
    /// </summary>
    private string[] GetSelectedKeys()
    {
      ArrayList arKeys = new ArrayList();
      foreach (string s in SelectedList)
      {
        string[] arFields = s.Split(' ');
        if (arFields.Length >= 2)
        {
          int iLevel = int.Parse(arFields[0]);
          string sKey = arFields[1];
          arKeys.Add(sKey);
        }
      }

      return (string[])arKeys.ToArray(typeof(string));
    }

    /// <summary>
    /// Builds "&lt;sane id&gt;_&lt;level&gt;_&lt;column&gt;_&lt;suffix&gt;". The suffix is the
    /// item's key value for nested levels that have a key field, and the index otherwise. Level 1,
    /// column 3, key 42 gives "..._1_3_42"; level 0, index 7 gives "..._0_3_7". Level 0 always uses
    /// the index.
    /// </summary>
    private string GetTemplateId(int iLevel, int iColumn, int iIndex, GridItem oItem)
    {
      string str_i = (iLevel > 0 && Levels[iLevel].DataKeyField != string.Empty) ? oItem[Levels[iLevel].DataKeyField].ToString() : iIndex.ToString();
      return GetSaneId() + "_" + iLevel + "_" + iColumn + "_" + str_i;
    }

    private GridServerTemplate GetTemplateById(string sTemplateId)
    {
      // Returns the first template whose ID matches exactly, or null when none does.
      foreach (GridServerTemplate t in ServerTemplates)
      {
        if (t.ID == sTemplateId)
        {
          return t;
        }
      }
      return null;
    }

    private int GetTypeNum(Type oType)
    {
      // Maps types to small codes: integers 0, string or null 1, floating and decimal types 2,
      // bool 3, DateTime 4. Any type not listed, such as byte or Guid, gives 99.
      if (oType == typeof(short) || oType == typeof(int) || oType == typeof(long))
      {
        return 0;
      }
      else if (oType == null || oType == typeof(string))
      {
        return 1;
      }
      else if (oType == typeof(float) || oType == typeof(decimal) || oType == typeof(double))
      {
        return 2;
      }
      else if (oType == typeof(bool))
      {
        return 3;
      }
      else if (oType == typeof(DateTime))
      {
        return 4;
      }
      else
      {
        return 99;
      }
    }

    /// <summary>
    /// Reads the iCol-th child of the XML root. If that child's first child has exactly two
    /// children, the first of those is returned instead, taking one value out of a pair. The result
    /// is InnerXml, so text keeps its XML escaping, for example "&amp;amp;". iCol must be within
    /// the child count, otherwise the node is null and reading it throws.
    /// </summary>
    private string GetXmlValue(string sXml, int iCol)
    {
      XmlDocument xd = new XmlDocument();
      // With a null resolver, no external DTDs or entities are fetched while the text is loaded.
      xd.XmlResolver = null;
      xd.LoadXml(sXml);
      System.Xml.XmlNode oItem = xd.DocumentElement.ChildNodes[iCol];
      string sValue = oItem.InnerXml;
      if (oItem.ChildNodes.Count > 0 && oItem.FirstChild.ChildNodes.Count == 2)
      {
        sValue = oItem.FirstChild.FirstChild.InnerXml;
      }
      return sValue;
    }

    #endregion
  }

  #endregion
}
