/*
 * Builds and renders the grid's item data. GridItem trees come from DataSet, DataTable or DataView
 * rows by walking DataRelations, from arbitrary objects by reflecting on each level's DataMember,
 * from XML posted back by the client, and from grouping events that page server-side groups into
 * ServerGroups and Items. Levels supplies the columns and data types every step uses, and
 * LoadGridLevels can fill Levels from a table and its chain of first child relations. Server
 * templates are created as child controls from the loaded Items, so items must be in place first;
 * RenderServerTemplates then writes whatever Controls holds inside a hidden div, while the
 * down-level and accessible renderers emit plain HTML tables of the top-level items.
 */
namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
  using System;
  using System.Data;
  using System.Collections;
  using System.ComponentModel;
  using System.Reflection;  
  using System.Text;
  using System.Web;
  using System.Web.Caching;
  using System.Web.UI;
  
  public sealed partial class Grid : WebControl, IPostBackEventHandler
  {
    #region Private Methods

    /// <summary>
    /// Converts one row of cell nodes into a value array aligned with arColumns: entry i comes from
    /// node i, so extra nodes are ignored and missing ones yield null. Each text is turned into the
    /// column's DataType; numbers are parsed with the invariant culture, and a text that cannot be
    /// parsed makes the Parse call throw, which aborts the whole row.
    /// </summary>
    private object[] GetXmlValues(GridColumnCollection arColumns, System.Xml.XmlNodeList arNodes)
    {

      int iLen = arColumns.Count;
      object[] v = new object[iLen];
      for (int i=0;i<iLen;i++)
      {
        System.Xml.XmlNode n = ((arNodes.Count > i) ? arNodes[i] : null);
        string sValue;

        if (n != null)
        {
          // A cell whose first child has exactly two children is read as a date and time pair:
          // DateTime columns take the text of the second child, every other type takes the first.
          if (n.ChildNodes.Count > 0 && n.FirstChild.ChildNodes.Count == 2)
          {
            // Value is just a Date or just a Time
            if (arColumns[i].DataType == typeof(System.DateTime))
            {
              sValue = n.FirstChild.LastChild.InnerXml;
            }
            else
            {
              sValue = n.FirstChild.FirstChild.InnerXml;
            }
          }
          else
          {
            sValue = n.InnerXml;
          }
        }
        else
        {
          sValue = null;
        }

        // Untyped and string columns keep the text, and only they get the ampersand and less-than
        // markers turned back into characters; typed columns parse the text as it stands. Example:
        // a string cell "A#$cAmp@*B" becomes "A&B".
        if (arColumns[i].DataType == null || arColumns[i].DataType == typeof(string))
        {
          // String, keep as-is
          if (sValue != null)
          {
            sValue = sValue.Replace("#$cAmp@*", "&");
            sValue = sValue.Replace("#%cLt#%", "<");
          }
          v[i] = sValue;
        }
        else
        {
          // An empty or absent text yields null for typed columns rather than a parse error, so
          // blank numbers and dates load as null.
          if (sValue != "" && sValue != null)
          {
            // Convert to proper data type
            GridColumn gc = arColumns[i];
            if (gc.DataType == typeof(System.Boolean))
            {
              v[i] = System.Boolean.Parse(sValue);
            }
            else if (gc.DataType == typeof(System.Int32))
            {
              v[i] = System.Int32.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (gc.DataType == typeof(System.Double))
            {
              v[i] = System.Double.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (gc.DataType == typeof(System.Decimal))
            {
              v[i] = System.Decimal.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (gc.DataType == typeof(System.Single))
            {
              v[i] = System.Single.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (gc.DataType == typeof(System.DateTime))
            {
              // A non-empty FormatString demands an exact match through ParseExact with the
              // current culture; otherwise DateTime.Parse accepts any form the current culture
              // understands.
              if (gc.FormatString != "")
              {
                v[i] = DateTime.ParseExact(sValue, gc.FormatString, null);
              }
              else
              {
                v[i] = System.DateTime.Parse(sValue);
              }
            }
            else
            {
              // Types not listed above, such as Int64 or Guid, are stored as the raw string and
              // are not converted.
              v[i] = sValue;
            }
          }
          else
          {
            v[i] = null;
          }
        }
      }
      return v;

    }
    
    /// <summary>
    /// Parses a complete XML string whose root element's children are the cells of one row, and
    /// converts them as the overload above does. Before parsing, every "&amp;" is swapped for a
    /// marker so stray ampersands cannot break the XML parser; string columns later get the marker
    /// turned back into "&amp;".
    /// </summary>
    internal object[] GetXmlValues(GridColumnCollection arColumns, string sXml)
    {
      // Parse the XML and convert to the proper data type.
      sXml = sXml.Replace("&", "#$cAmp@*");
      System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
      // With no resolver the document fetches no external DTDs or entities while loading.
      doc.XmlResolver = null;
      doc.LoadXml(sXml);
      return GetXmlValues(arColumns, doc.DocumentElement.ChildNodes);
    }
    
    /// <summary>
    /// Creates hidden containers for every column whose edit control is Custom and that names an
    /// edit server template, on this level and, by recursion, on every deeper level. Each container
    /// wraps a blank GridItem of that level and gets the id ClientObjectId followed by
    /// _EditTemplate_level_column; for example, the third column of level 1 ends in
    /// _EditTemplate_1_2. Columns whose template is not found are skipped but still advance the
    /// index.
    /// </summary>
    private void InstantiateCustomEditTemplates(int iLevel)
    {
        int iIdx = 0;
        foreach (GridColumn column in Levels[iLevel].Columns)
        {
            if ((column.EditControlType == GridColumnEditControlType.Custom) && (column.EditCellServerTemplateId != ""))
            {
                GridServerTemplate template = GetTemplateById(column.EditCellServerTemplateId);
                if (template != null)
                {
                    GridServerTemplateContainer templateContainer = new GridServerTemplateContainer(new GridItem(this, iLevel));
                    template.Template.InstantiateIn(templateContainer);
                    templateContainer.ID = this.ClientObjectId + "_EditTemplate_" + iLevel + "_" + iIdx;
                    // Binding happens here only when PreBindServerTemplates is set; otherwise the
                    // container is added unbound.
                    if (this.PreBindServerTemplates)
                    {
                        templateContainer.DataBind();
                    }
                    this.Controls.Add(templateContainer);
                }
            }
            iIdx++;
        }
        if (Levels.Count > (iLevel + 1))
        {
            InstantiateCustomEditTemplates(iLevel + 1);
        }
    }
    
    /// <summary>
    /// Rebuilds every server-template child control. Controls is cleared first so containers from
    /// an earlier pass do not sit beside the new ones with repeated ids. Then data-cell templates
    /// are created for all loaded items, non-Custom edit templates for the level being edited, and
    /// Custom edit templates for all levels. With no levels nothing is cleared or created.
    /// </summary>
    private void InstantiateServerTemplates()
    {
        if (Levels.Count == 0)
        {
            return;
        }

        this.Controls.Clear();

        this.InstantiateServerTemplates(this.Items, 0);

        if (
            this._editingId != null ||
            this._addRow == true ||
            this._haveUpdate == true
            )
        {
            // The first space-separated token of _editingId is the level number, so "1 abc" edits
            // level 1; when only adding or updating with no editing id, level 0 is used.
            int c = (this._editingId != null) ? Int32.Parse(this._editingId.Split(' ')[0]) : 0; 
            // if adding a new row and one doesn't exist, then use the first level
            int iIdx = 0;
            foreach (GridColumn column in Levels[c].Columns)
            {
                if ((column.EditCellServerTemplateId != "") && (column.EditControlType != GridColumnEditControlType.Custom))
                {
                    GridServerTemplate template = GetTemplateById(column.EditCellServerTemplateId);
                    if (template != null)
                    {
                        // When an item is being edited the template binds to that item; otherwise
                        // it binds to a blank GridItem of level c.
                        GridServerTemplateContainer templateContainer =
                            (_editingItem != null) ?
                            new GridServerTemplateContainer(_editingItem) :
                            new GridServerTemplateContainer(new GridItem(this, c));
                        template.Template.InstantiateIn(templateContainer);
                        templateContainer.ID = this.ClientObjectId + "_EditTemplate_" + c + "_" + iIdx;
                        if (this.PreBindServerTemplates)
                        {
                            templateContainer.DataBind();
                        }
                        this.Controls.Add(templateContainer);
                    }
                }
                iIdx++;
            }
        }
        this.InstantiateCustomEditTemplates(0);
    }
    
    /// <summary>
    /// Walks the item tree depth-first and creates one container per item for each column that
    /// names a data-cell server template. The id from GetTemplateId uses the column position j,
    /// counted over all columns whether templated or not, and the row index i. ItemContentCreated
    /// is raised after each container is added, so handlers see it already in Controls. Child items
    /// are handled at iLevel + 1, which needs Levels to have that entry.
    /// </summary>
    private void InstantiateServerTemplates(GridItemCollection arItems, int iLevel)
    {
        String sClientId = GetSaneId();

        for (int i = 0; i < arItems.Count; i++)
        {
            GridItem item = arItems[i];
            int j = 0;
            foreach (GridColumn column in Levels[iLevel].Columns)
            {
                if (column.DataCellServerTemplateId != string.Empty)
                {
                    GridServerTemplate template = GetTemplateById(column.DataCellServerTemplateId);
                    if (template != null)
                    {
                        GridServerTemplateContainer templateContainer =
                            new GridServerTemplateContainer(item);
                        template.Template.InstantiateIn(templateContainer);
                        templateContainer.ID = GetTemplateId(iLevel, j, i, item);
                        if (this.PreBindServerTemplates)
                        {
                            templateContainer.DataBind();
                        }
                        this.Controls.Add(templateContainer);
                        OnItemContentCreated(new GridItemContentCreatedEventArgs(item, column, templateContainer));                        
                    }
                }
                j++;
            }
            if (item.Items.Count > 0)  
            {
                InstantiateServerTemplates(item.Items, iLevel + 1);
            }
        }
    }
    
    /// <summary>
    /// Decides whether the grid falls back to rendering without client script. An explicit
    /// ClientTarget wins: Downlevel gives true and any other non-Auto value gives false. With Auto,
    /// a missing context or page, or an empty user agent, gives true; otherwise the agent string
    /// and browser major version decide.
    /// </summary>
    private bool IsAjaxDisabled()
    {
      if (ClientTarget != ClientTargetLevel.Auto)
      {
        return (ClientTarget == ClientTargetLevel.Downlevel);
      }
      else if (Context == null || Page == null)
      {
        // We don't have browser capabilities if we can't get a browser object.
        return true;
      }
      else
      {
        string sAgent = Context.Request.UserAgent;
        if (sAgent == null || sAgent == "") return true;
        int iVersion = 0;
        try
        {
          // If the browser capabilities cannot supply a version, the exception is dropped and
          // iVersion stays 0, which disables script for Opera and MSIE agents but not for Gecko or
          // Safari agents.
          iVersion = Context.Request.Browser.MajorVersion;
        }
        catch
        {}
        // Example: an agent containing "MSIE" with major version 6 on a Windows platform returns
        // false; the same agent on a platform starting with "MAC" returns true unless it also
        // contains "Gecko" or "Safari". An agent matching none of the four tests returns true.
        if (sAgent.IndexOf("Opera") >= 0 && iVersion < 8) 
        {
          return true;
        }
        else if ((sAgent.IndexOf("MSIE") >= 0 && iVersion >= 5 && !Context.Request.Browser.Platform.ToUpper().StartsWith("MAC")) 
              || (sAgent.IndexOf("Gecko") >= 0)
              || (sAgent.IndexOf("Opera") >= 0 && iVersion >= 8)
              || (sAgent.IndexOf("Safari") >= 0) 
              )
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }
    
    /// <summary>
    /// Rebuilds Items from the client's posted state: the text is URL-decoded as UTF-8, ampersands
    /// are swapped for the marker that GetXmlValues reverses, and each child of the root element
    /// becomes a level-0 row with its nested rows. An empty string loads nothing, and any failure,
    /// such as malformed XML or a value that fails to parse, is rethrown as one Exception whose
    /// message embeds the original exception text.
    /// </summary>
    private void LoadClientData(string sData)
    {
      // Load data that came from client, could contain a mix of rows, server groups, and client groups. 
      try
      {
        if (sData != string.Empty)
        {
          // We're going to unencode it ourselves because we're only encoding the & and %.
          sData = HttpUtility.UrlDecode(sData, System.Text.Encoding.UTF8);
          sData = sData.Replace("&", "#$cAmp@*");
          // Create document element
          System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
          doc.XmlResolver = null;
          doc.LoadXml(sData);

          // Get the document element for selecting individual items and attributes.
          System.Xml.XmlNode docElem = doc.DocumentElement;

          // Load root level.
          if (docElem != null && docElem.ChildNodes.Count > 0)
          {
            GridItemCollection items = Items;
            LoadClientXmlRows(docElem.ChildNodes, items, 0);
          }
        }
      }
            catch (Exception e)
      {
        throw new Exception("Error loading postback data: " + e);
      }
    }
    
    /// <summary>
    /// Adds one row node to arItems. Its first cols.Count children are the cells; a further child
    /// at position cols.Count, when present, wraps the child rows, and its first child's children
    /// are passed to LoadClientXmlRows for level iLevel + 1.
    /// </summary>
    private void LoadClientXmlRow(System.Xml.XmlNode oRowNode, GridItemCollection arItems, int iLevel)
    {
      // A self-referencing grid reuses the level-0 layout at every depth, so a clone of level 0 is
      // appended whenever the next level does not exist yet, keeping Levels[iLevel + 1] valid for
      // the nested call.
      if (SelfReferencing == true && Levels.Count <= (iLevel + 1))
      {
        Levels.Add(Levels[0].Clone());
      }

      GridColumnCollection cols = Levels[iLevel].Columns;
      object[] values = GetXmlValues(cols, oRowNode.ChildNodes);
      GridItem item = new GridItem(this, iLevel, values);

      arItems.Add(item);

      // Load data in child level
      if (oRowNode.ChildNodes.Count > cols.Count)
      {
        LoadClientXmlRows(oRowNode.ChildNodes[cols.Count].FirstChild.ChildNodes, item.Items, iLevel + 1);
      }
    }
    
    /// <summary>
    /// Each node in arNodes is a wrapper whose first child is the actual row element; wrappers
    /// without children are skipped, so empty placeholders produce no item.
    /// </summary>
    private void LoadClientXmlRows(System.Xml.XmlNodeList arNodes, GridItemCollection arItems, int iLevel)
    {

      foreach(System.Xml.XmlNode oRowNode in arNodes)
      {
        if (oRowNode.FirstChild != null)
        {
          LoadClientXmlRow(oRowNode.FirstChild, arItems, iLevel);
        }
      }

    }
    
    /// <summary>
    /// Creates one GridItem per object at iLevel and raises ItemDataBound for it. When a deeper
    /// level exists and either PreloadLevels is set or the item is expanded, it loads the item's
    /// children from the property named by the next level's DataMember. Children load right after
    /// their parent, so the tree is built depth-first.
    /// </summary>
    private void LoadGridItems(GridItemCollection arItems, object[] arObjects, int iLevel)
    {
      foreach(object o in arObjects)
      {
        GridItem item = new GridItem(this, iLevel, o);
        arItems.Add( item );
        
        // Call item databound event
        if (ItemDataBound != null)
        {
          OnItemDataBound(new GridItemDataBoundEventArgs(item, o));
        }
        
        // Load data in child level
        if (Levels.Count - 1 > iLevel)
        {
          if (PreloadLevels || IsExpanded(item))
          {
            object datasource = o;
            GridLevel level = Levels[iLevel + 1];
            // First, uncompress the datamember into a final target.
            // "Foo.Bar.Baz" will take the "Baz" property off of the object
            // created by "Bar" on class "Foo". "Orders.OrderList" will
            // return the object (must implement IEnumerable) from the
            // "OrderList" property off the object generated by "Orders"
            // off of the top-level object. 
            PropertyInfo pi = null;
            // A DataMember with a dot after its first character is a property path. Example:
            // "Orders.OrderList" reads Orders from the object, then finds OrderList on that
            // result; a missing middle property is skipped and the path continues from the current
            // object. A DataMember beginning with a dot takes the single-property branch.
            if (level.DataMember.IndexOf(".") > 0)
            {
              string[] accessors = level.DataMember.Split('.');
              for (int j = 0; j < accessors.Length - 1; j++) 
              {
                // All links in the chain except the last
                // must be valid objects, so attempt to
                // chase down the path, returning as null if broken.
                pi = datasource.GetType().GetProperty(accessors[j]);
                if (pi != null) 
                {
                  datasource = pi.GetValue(datasource, null);
                }
              }
              pi = datasource.GetType().GetProperty(accessors[accessors.Length - 1]);
            }
            else
            {
              // No chain necessary, just a simple accessor/mutator pair are needed.
              pi = o.GetType().GetProperty(level.DataMember);
            }
            // An unresolved final property throws, and the message names the top-level object's
            // type even when the path had moved on to another object.
            if (pi == null)
            {
              throw new Exception("Property " + level.DataMember + " not found in object of type " + o.GetType() + ".");
            }
            datasource = pi.GetValue(datasource, null);
            // The resolved value must be enumerable; its elements become the child items at iLevel
            // + 1, each handled by this same method.
            if (datasource is IEnumerable)
            {
              // arObjects is an Array or implements IEnumerable. Load the objects recursively.
              IEnumerable enu = (IEnumerable) datasource;
              LoadGridItems(item.Items, GetObjectsFromEnumerable(enu.GetEnumerator()), iLevel+1);
            }
            else
            {
              throw new Exception("The type of property " + level.DataMember + " (" + datasource.GetType() + ") must implement IEnumerable.");
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Builds items from DataRows in the same depth-first way. For the children of an expanded or
    /// preloaded row, an attached NeedChildDataSource handler takes precedence and may return any
    /// bindable source; without a handler the child rows come from a DataRelation on the row's
    /// table.
    /// </summary>
    private void LoadGridItems(GridItemCollection arItems, DataRow[] arRows, int iLevel)
    {
      foreach(DataRow oRow in arRows)
      {
        GridItem item = new GridItem(this, iLevel, oRow);
        arItems.Add( item );
        
        // Call item databound event
        if (ItemDataBound != null)
        {
          OnItemDataBound(new GridItemDataBoundEventArgs(item, oRow));
        }
        
        // Load data in child level
        if (Levels.Count - 1 > iLevel)
        {
          if (PreloadLevels || IsExpanded(item))
          {
            // Figure out which DataRelation and child rows to use.
            GridLevel level = Levels[(iLevel + 1)];
            DataRelation relation = null;
            if (NeedChildDataSource != null)
            {
              GridNeedChildDataSourceEventArgs oArgs = new GridNeedChildDataSourceEventArgs(item);
              OnNeedChildDataSource(oArgs);
              // A handler that leaves DataSource null gives the item no children.
              if (oArgs.DataSource != null)
              {
                // Load grid items from supplied DataSource
                LoadGridItemsFromDataSource(item.Items, oArgs.DataSource, iLevel+1);
              }
            }
            else
            {
              // The relation is picked by count: none means no children, exactly one is used
              // whatever DataMember says, and with several the one whose child table is named by
              // the next level's DataMember is required, else an exception is thrown. Several
              // relations with an empty DataMember leave the row childless. Each continue only
              // skips child loading, since the row's item is already added.
              if (oRow.Table.ChildRelations.Count == 0)
              {
                continue; // No child rows
              }
              else if (oRow.Table.ChildRelations.Count == 1)
              {
                relation = oRow.Table.ChildRelations[0];
              }
              else if (level.DataMember != string.Empty)
              {
                foreach(DataRelation rel in oRow.Table.ChildRelations)
                {
                  if (rel.ParentTable == oRow.Table && rel.ChildTable.TableName == level.DataMember)
                  {
                    relation = rel;
                    break;
                  }
                }
                if (relation == null)
                {
                  throw new Exception("Could not find DataRelation between " + oRow.Table.TableName + " and " + level.DataMember + " for level " + (iLevel+1));
                }
              }
              else
              { 
                continue; // Can't determine relation to use, don't try.
              }

              // Get child rows.
              DataRow[] arChildRows = oRow.GetChildRows(relation);
              if (arChildRows.Length > 0)
              {
                LoadGridItems(item.Items, arChildRows, iLevel+1);
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Sends a data source to the matching LoadGridItems overload. DataView, DataTable and DataSet
    /// go through a DataView, a DataSet using the table named by the level's DataMember or else its
    /// first table; any other IEnumerable is enumerated as objects. A null source loads nothing,
    /// and anything else throws.
    /// </summary>
    private void LoadGridItemsFromDataSource(GridItemCollection arItems, object dataSource, int iLevel)
    {
        DataView dataView = null;
        if (dataSource != null)
        {
            if (((dataSource is DataView) || (dataSource is DataSet)) || (dataSource is DataTable))
            {
                if (dataSource is DataView)
                {
                    dataView = (DataView)dataSource;
                }
                else if (dataSource is DataSet)
                {
                    if ((this.Levels.Count > 0) && (this.Levels[iLevel].DataMember != string.Empty))
                    {
                        dataView = ((DataSet)dataSource).Tables[this.Levels[iLevel].DataMember].DefaultView;
                    }
                    else
                    {
                        dataView = ((DataSet)dataSource).Tables[0].DefaultView;
                    }
                }
                else
                {
                    dataView = ((DataTable)dataSource).DefaultView;
                }
                this.LoadGridItems(arItems, this.GetAllRows(dataView), iLevel);
            }
            else if (dataSource is IEnumerable)
            {
                IEnumerable enumerable = (IEnumerable)dataSource;
                this.LoadGridItems(arItems, this.GetObjectsFromEnumerable(enumerable.GetEnumerator()), iLevel);
            }
            else
            {
                throw new Exception("Cannot bind to data source of type " + dataSource.GetType().ToString());
            }
        }
    }
    
    /// <summary>
    /// Fills Levels from a DataView's table and the tables reached through each table's first child
    /// relation, adding GridLevel objects as needed. Every level gets its TableName, a level with
    /// no columns gets one per DataColumn, and every column gets its ColumnIndex and, when missing,
    /// a DataType from the data. A validation failure throws before any later level is touched.
    /// </summary>
    private void LoadGridLevels(DataView oDataView)
    {
      DataTable t = oDataView.Table;
      int i = 0;
      ArrayList arChildRelations = new ArrayList();
      while (t != null)
      {
        if (i >= Levels.Count)
        {
          Levels.Add( new GridLevel() );
        }

        GridLevel level = Levels[i];
        level.TableName = t.TableName;

        // If a Catalog is not defined, automatically create GridColumn objects from all the columns available in the
        // DataView.
        if (level.Columns.Count == 0)
        {
          foreach(DataColumn c in t.Columns)
          {
            GridColumn col = new GridColumn();
            col.DataField = c.ColumnName;
            col.HeadingText = c.Caption;
            col.DataType = c.DataType;
            level.Columns.Add(col);
          }
        }

        // Validate DataKeyField
        if (level.DataKeyField != string.Empty)
        {
          // A DataKeyField must exist both as a column of the table and as a GridColumn of the
          // level; either absence throws with its own message.
          if (t.Columns[level.DataKeyField] == null)
          {
            throw new Exception("DataKeyField '" + level.DataKeyField + "' not found in data source.");
          }
          else if (level.Columns[level.DataKeyField] == null)
          {
            throw new Exception("No GridColumn defined for DataKeyField '" + level.DataKeyField + "' on level " + i + ".");
          }
        }

        // Load columns from level.
        int iCol = 0;
        foreach(GridColumn gc in level.Columns)
        {
          gc.ColumnIndex = iCol;
          if (gc.DataField != "")
          {
            // Update data type based on data found in data source.
            if (t.Columns[gc.DataField] == null) 
            {
              throw new Exception("Column '" + gc.DataField + "' not found in data source.");
            }
            if (gc.DataType == null) 
            {
              gc.DataType = t.Columns[gc.DataField].DataType;
            }
          }
          // For a column with a ForeignTable, ForeignData holds key and display values alternating
          // and joined by newlines. Example: foreign rows (1, Red) and (2, Blue) give
          // "1\nRed\n2\nBlue". The table is looked up in the DataSet that owns the bound table.
          if (gc.ForeignTable != "")
          {
            DataTable foreignTable = oDataView.Table.DataSet.Tables[gc.ForeignTable];
            if (foreignTable == null)
            {
              throw new Exception("Foreign table \"" + gc.ForeignTable + "\" not found in DataSet.");
            }
            DataView foreignView = foreignTable.DefaultView;
            ArrayList arForeignData = new ArrayList();
            foreach(DataRowView rowView in foreignView)
            {
              arForeignData.Add(rowView[gc.ForeignDataKeyField].ToString());
              arForeignData.Add(rowView[gc.ForeignDisplayField].ToString());
            }
            gc.ForeignData = string.Join("\n", (string[]) arForeignData.ToArray(typeof(string)));
          }
          iCol++;
        }
        
        // Only the first child relation is followed, and visited relations are remembered so a
        // cycle of relations ends the walk instead of looping; the level index i rises by one per
        // step.
        if (t.ChildRelations.Count > 0 && !arChildRelations.Contains(t.ChildRelations[0]))
        {
          // Walk to child relation
          DataRelation relation = t.ChildRelations[0];
          arChildRelations.Add(relation);
          t = relation.ChildTable;
          i++;
        }
        else
        {
          // Stop walking
          t = null;
        }
      }
    }
    
    /// <summary>
    /// Loads one page of a server group's contents. Above the last grouping level it asks
    /// NeedGroups for up to GroupingPageSize sub-group values starting at iSkip, filtered by this
    /// group's value; at the last level it asks NeedGroupData for the rows matching this group and
    /// all its ancestors. Results go to ServerGroups or Items, and the group's SubGroup list
    /// records their indices there.
    /// </summary>
    private void LoadServerGroupContents(ServerGroup oExpandedGroup, int iSkip, string[] arGroupings, int iGroupLevel)
    {
      if (arGroupings.Length > iGroupLevel + 1)
      {
        GridNeedGroupsEventArgs ev = new GridNeedGroupsEventArgs();
        ev.Offset = iSkip;
        ev.Count = GroupingPageSize;
        // SplitFieldAndDirection gives the field at index 0 and the direction at index 1, with ASC
        // passed as the default direction.
        ev.GroupColumn = SplitFieldAndDirection( arGroupings[iGroupLevel+1] , "" )[0];
        ev.GroupDirection = SplitFieldAndDirection( arGroupings[iGroupLevel+1] , "ASC" )[1];
        ev.Where.Add( new GridDataCondition(SplitFieldAndDirection( arGroupings[iGroupLevel] , "" )[0], oExpandedGroup.Value) );
        OnNeedGroups(ev);
        ((ServerGroup)ExpandedGroupInfo[oExpandedGroup.Path]).RenderCount = ev.TotalCount;
        // The live group takes the same total count from the handler that was just stored in its
        // ExpandedGroupInfo entry, not the size of the page.
        oExpandedGroup.RenderCount = ev.TotalCount;
        // i is the remaining row budget for this page. Each expanded sub-group is loaded in full
        // first and its RenderCount is subtracted from i, so large expanded groups cut the number
        // of sibling groups shown. Example: with GroupingPageSize 10, if the first group is
        // expanded and renders 4, at most 6 groups are taken in all.
        for (int i=GroupingPageSize, j=0; j < Math.Min( ev.Groups.Count, i );j++)
        {
          string sValue = ev.Groups[j].ToString();
          ServerGroup sg = new ServerGroup(sValue);
          sg.Index = (iSkip + j);
          // A group's Path is its parent's path plus "_" and its absolute index, so the second
          // group of a page starting at 20 under path "p" becomes "p_21"; ExpandedGroupInfo is
          // keyed by these paths.
          sg.Path = oExpandedGroup.Path + "_" + sg.Index;
          sg.ParentGroup = oExpandedGroup;
          
          if (ExpandedGroupInfo.ContainsKey(sg.Path))
          {
            // The nested load runs before sg is appended, so the expanded group's own sub-groups
            // land in ServerGroups ahead of it.
            LoadServerGroupContents(sg, 0, arGroupings, iGroupLevel+1);
            ((ServerGroup)ExpandedGroupInfo[sg.Path]).RenderCount = sg.RenderCount;
            i -= sg.RenderCount;
          }
          
          // ServerGroups.Count is read before the add, so the index stored in SubGroup is exactly
          // the position sg takes.
          oExpandedGroup.SubGroup.Add(ServerGroups.Count);
          ServerGroups.Add(sg);          
        }
      }
      else
      {
        // At final grouping level
        GridNeedGroupDataEventArgs ev = new GridNeedGroupDataEventArgs();
        ev.SortExpression = GroupBy;
        ev.Where.Add( new GridDataCondition(SplitFieldAndDirection( arGroupings[iGroupLevel] , "" )[0], oExpandedGroup.Value) );
        // Add in conditions for ancestor group
        if (iGroupLevel > 0)
        {
          // Walks up ParentGroup links, pairing each ancestor with the grouping field one level
          // higher, so a group at depth 2 is filtered by its own value and those of both
          // ancestors.
          ServerGroup g = oExpandedGroup.ParentGroup;
          int l = (iGroupLevel-1);
          while (g != null && l >= 0)
          {
            ev.Where.Add( new GridDataCondition(SplitFieldAndDirection( arGroupings[l] , "" )[0], g.Value) );
            g = g.ParentGroup;
            l--;
          }
        }
        // The sort that reaches the handler is the grid's Sort, which replaces the GroupBy value
        // set above.
        ev.SortExpression = Sort;

        OnNeedGroupData(ev);
        if (ev.DataSource != null)
        {
          GridItemCollection colTemp = new GridItemCollection();
          // All matching rows are loaded at level 0, and the stored ExpandedGroupInfo entry then
          // records the full row count before any trimming.
          LoadGridItemsFromDataSource(colTemp, ev.DataSource, 0);
          // Trim out skip rows
          ((ServerGroup)ExpandedGroupInfo[oExpandedGroup.Path]).RenderCount = colTemp.Count;
          // Rows before iSkip are dropped and at most GroupingPageSize of the rest are appended to
          // Items, each index noted in SubGroup. Example: 25 rows with iSkip 10 and page size 10
          // leave 15, append 10, and set RenderCount to 15 on the live group while the stored
          // entry keeps 25.
          for (int i=0; i < iSkip && colTemp.Count >0;i++)
          {
            colTemp.RemoveAt(0);
          }
          for (int i=0; i < Math.Min(colTemp.Count, GroupingPageSize); i++)
          {
            // Push discovered items on group's stack
            oExpandedGroup.SubGroup.Add(Items.Count);
            Items.Add(colTemp[i]);        
          }
          oExpandedGroup.RenderCount = colTemp.Count;
        }      
      }
    }
    
    /// <summary>
    /// Formats a value as a JavaScript literal. Strings are single-quoted with backslash, quote,
    /// newline and tab escaped and carriage returns removed, so "it's" becomes 'it\'s'; booleans
    /// become true or false; enums their integer value; decimal and double use invariant
    /// formatting, so 1.5 stays 1.5 under any culture. Any other non-null value, float included, is
    /// written as a quoted string of its ToString, and null gives an empty string.
    /// </summary>
    private string ObjectToJavaScriptString(Object item)
    {
      if (item is string)
      {
        return "'" + ((string)item).Replace("\\","\\\\").Replace("'","\\'").Replace("\n","\\n").Replace("\t","\\t").Replace("\r","") + "'";
      }
      else if (item is bool)
      {
        return item.ToString().ToLower();
      }
      else if (item is Enum)
      {
        return ((int)item).ToString();
      }
      else if (item is DateTime)
      {
        return Utils.ConvertDateTimeToJsDate((System.DateTime) item);
      }
      else if (item is decimal || item is double)
      {
        return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", item);
      }
      else if (item is short || item is int || item is long)
      {
        return item.ToString();
      }
      else if (item != null)
      {
        return ObjectToJavaScriptString(item.ToString());
      }
      else
      {
        return "";
      }
    }
    
    /// <summary>
    /// Writes a hidden, zero-sized img for each URL in PreloadImages inside an absolutely
    /// positioned invisible div, so the browser loads those images with the page. URLs are written
    /// as given.
    /// </summary>
    private void RenderPreloadImages(HtmlTextWriter output)
    {
      output.Write("<div style=\"position:absolute;top:0px;left:0px;visibility:hidden;\">");
      foreach (string vImageUrl in PreloadImages)
      {
        output.Write("<img src=\"" + vImageUrl + "\" width=\"0\" height=\"0\" alt=\"\" />\n");
      }
      output.Write("</div>");
    }
    
    /// <summary>
    /// Emits every child control, each in its own div carrying the control's ID, inside one hidden
    /// div whose id is GetSaneId() plus "_ServerTemplates". In callback mode the wrapper is written
    /// even with no controls, so that id is present in every callback response.
    /// </summary>
    private void RenderServerTemplates(HtmlTextWriter output)
    {
      if (Controls.Count > 0 || RunningMode == GridRunningMode.Callback)
      {
        string sGridVar = GetSaneId();
        
        output.AddAttribute(HtmlTextWriterAttribute.Id, sGridVar + "_ServerTemplates");
        output.AddStyleAttribute("display", "none");
        output.RenderBeginTag(HtmlTextWriterTag.Div);
        foreach (System.Web.UI.Control vControl in Controls)
        {
          output.AddAttribute(HtmlTextWriterAttribute.Id, vControl.ID);
          output.RenderBeginTag(HtmlTextWriterTag.Div);
          vControl.RenderControl(output);
          output.RenderEndTag();
        }
        output.RenderEndTag(); 
      }
    }
    
    /// <summary>
    /// Writes a plain table for level 0 only, with a header row and one row per top-level item;
    /// nothing is written when there are no levels.
    /// </summary>
    private void RenderAccessibleContent(HtmlTextWriter output)
    {
      if (Levels.Count > 0)
      {
        GridLevel level = Levels[0];
        // Render headers
        RenderAccessibleLevel(output, level);
        RenderAccessibleFooter(output);
      }
    }
    
    private void RenderAccessibleLevel(HtmlTextWriter output, GridLevel level)
    {
      output.Write("<table>");
      // Render headers
      RenderAccessibleHeader(output, level);
      // Render items
      RenderAccessibleItems(output, level);
      output.Write("</table>");
    }
    
    private void RenderAccessibleHeader(HtmlTextWriter output, GridLevel level)
    {
      output.Write("<thead>");
      foreach (GridColumn column in level.Columns)
      {
        output.Write("<th");
        output.Write(" scope=\"col\"");
        // Four class names are joined with spaces and trimmed, so when all are empty no class
        // attribute is written; empty middle names leave extra spaces inside the value.
        string[] css = new string[] {
            level.HeadingCellCssClass,
            column.HeadingCellCssClass,
            level.HeadingTextCssClass,
            column.HeadingTextCssClass
        };
        string join=String.Join(" ", css).Trim();
        if (join != String.Empty)
        {
          output.Write(" class=\"");
          output.Write(join);
          output.Write("\"");
        }
        if (column.Width > 0)
        {
          output.Write(" width=\"");
          output.Write(column.Width);
          output.Write("\"");
        }
        output.Write(">");
        // A missing HeadingText falls back to the DataField name.
        output.Write(column.HeadingText != null && column.HeadingText != "" ? column.HeadingText : column.DataField);
        output.Write("</th>");
      }
      output.Write("</thead>");
    }
            
    private void RenderAccessibleItems(HtmlTextWriter output, GridLevel level)
    {
      // Only top-level Items are listed; child items are not written.
      foreach (GridItem item in Items)
      {
        output.Write("<tr>"); 
        foreach (GridColumn column in level.Columns)
        { 
          output.Write("<td>");
          // Columns without a DataField get an empty cell, keeping every row aligned with the
          // header.
          if (column.DataField != "")
          {
            output.Write(HttpUtility.HtmlEncode(item[column.DataField]));
          }
          output.Write("</td>");
        }
        output.Write("</tr>");
      }
    }
    
        private void RenderAccessibleFooter(HtmlTextWriter output)
        {}
        
    /// <summary>
    /// Design time shows the same plain table as the down-level rendering.
    /// </summary>
    internal void RenderDesignTime(HtmlTextWriter output)
    {
      DownLevelRender(output);
    }
    
    /// <summary>
    /// Renders the top-level items as a borderless full-width table with a heading row from level 0
    /// and one row per item, HTML-encoding each bound value. HtmlTextWriter attaches pending
    /// AddAttribute values to the next RenderBeginTag, so each attribute is added just before its
    /// tag.
    /// </summary>
    private void DownLevelRender(HtmlTextWriter output)
    {
      output.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
      output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
      output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
      output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
      output.RenderBeginTag(HtmlTextWriterTag.Table);
    
      if (Levels.Count > 0)
      {
        GridLevel level = Levels[0];
    
        // Render headers
        DownLevelRenderHeadings(output, level);
    
        // Render items
        foreach (GridItem item in Items)
        {
          if (level.RowCssClass != string.Empty)
          {
            output.AddAttribute(HtmlTextWriterAttribute.Class, level.RowCssClass);
          }
          output.RenderBeginTag(HtmlTextWriterTag.Tr);
    
          foreach (GridColumn column in level.Columns)
          {
            // The cell's class is the level's data cell class followed by the column's, separated
            // by a space; for example "cell" and "num" give "cell num".
            string col = level.DataCellCssClass;
            if (column.DataCellCssClass != "") col += (" " + column.DataCellCssClass);
            if (col != string.Empty)
            {
              output.AddAttribute(HtmlTextWriterAttribute.Class, col);
            }
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            if (column.DataField != "")
            {
              output.Write(HttpUtility.HtmlEncode(item[column.DataField]));
            }
            output.RenderEndTag();
          }
    
          output.RenderEndTag();
        }
      }
    
      output.RenderEndTag();
    }

    /// <summary>
    /// Writes up to ten zero-based page links starting five before the current page and never below
    /// 0, each calling the client object's Page method, followed by an ellipsis. Example: current
    /// page 7 of 12 yields links 2 through 11.
    /// </summary>
    private void DownLevelRenderFooter(HtmlTextWriter output, string sGridVar)
    {

      // Pagination
      int iStart = Math.Max( 0, CurrentPageIndex - 5);
      for (int i = iStart, ii = Math.Min( iStart + 10, PageCount ); i < ii ;i++)
      {
        string sUrl = String.Format("javascript:{0}.Page({1});", sGridVar, i);
        output.AddAttribute(HtmlTextWriterAttribute.Href, sUrl);
        output.RenderBeginTag(HtmlTextWriterTag.A);
        output.Write( i.ToString() );
        output.RenderEndTag();
        output.Write("&nbsp;");
      }
      output.Write("...");
    }
    
    /// <summary>
    /// Writes the blank cells before a level's heading: one indent cell per depth, counting the
    /// level itself, one more when GroupBy is set, an IndentCellWidth cell for levels that have a
    /// deeper level, and a selector cell when the level shows selectors. Example: level 1 of 3,
    /// grouped, with selectors gives two indents, one group indent and two more cells. A level not
    /// in Levels gets no depth indents.
    /// </summary>
    private void DownLevelRenderHeadingMargin(HtmlTextWriter output, GridLevel oLevel)
    {
      int iLevel = Levels.IndexOf(oLevel);

      // Indent cells
      for (int i=0;i < (iLevel + 1);i++)
      {
        DownLevelRenderIndentCell(output, false);
      }
      // Group content indent cells
      if (GroupBy != "")
      {
        DownLevelRenderIndentCell(output, false);
      }

      if (iLevel < (Levels.Count - 1))
      {
        output.Write("<td class=\"" + oLevel.HeadingSelectorCellCssClass + "\" width=\"" + IndentCellWidth + "\"><div style=\"width:" + IndentCellWidth + "px;\">&nbsp;</div></td>");
      }

      if (oLevel.ShowSelectorCells)
      {
        output.Write("<td class=\"" + oLevel.HeadingSelectorCellCssClass + "\" width=\"" + oLevel.SelectorCellWidth + "\"><div style=\"width:" + oLevel.SelectorCellWidth + "px;\">&nbsp;</div></td>");
      }
    }
    
    /// <summary>
    /// The heading cell's class joins, in order, the level and column heading cell classes and the
    /// level and column heading text classes, skipping empty ones after the first; HeadingText is
    /// written as given, without the DataField fallback of the accessible header.
    /// </summary>
    private void DownLevelRenderHeadings(HtmlTextWriter output, GridLevel oLevel)
    {
      if (oLevel.HeadingRowCssClass != string.Empty)
      {
        output.AddAttribute(HtmlTextWriterAttribute.Class, oLevel.HeadingRowCssClass);
      }
      output.RenderBeginTag(HtmlTextWriterTag.Tr);

      foreach (GridColumn column in oLevel.Columns)
      {
        string col = oLevel.HeadingCellCssClass;
        if (column.HeadingCellCssClass != "") col += (" " + column.HeadingCellCssClass);
        if (oLevel.HeadingTextCssClass != "") col += (" " + oLevel.HeadingTextCssClass);
        if (column.HeadingTextCssClass != "") col += (" " + column.HeadingTextCssClass);
        if (col != string.Empty)
        {
          output.AddAttribute(HtmlTextWriterAttribute.Class, col);
        }
        if (column.Width > 0)
        {
          output.AddAttribute(HtmlTextWriterAttribute.Width, column.Width.ToString());
        }

        output.RenderBeginTag(HtmlTextWriterTag.Td);
        output.Write(column.HeadingText);
        output.RenderEndTag();
      }
      output.RenderEndTag();
    }
    
    /// <summary>
    /// Writes one indent cell: a td with optional class and width around a div of the same width.
    /// With bConsiderLines set and a tree-line folder configured it shows that folder's i.gif at
    /// the configured size; otherwise a 1-pixel-high spacer div holds the width.
    /// </summary>
    private void DownLevelRenderIndentCell(HtmlTextWriter output, bool bConsiderLines)
    {
      if (IndentCellCssClass != string.Empty)
      {
        output.AddAttribute(HtmlTextWriterAttribute.Class, IndentCellCssClass);
      }
      if (IndentCellWidth > 0)
      {
        output.AddAttribute(HtmlTextWriterAttribute.Width, IndentCellWidth.ToString());
      }
      output.RenderBeginTag(HtmlTextWriterTag.Td);
      if (IndentCellWidth > 0)
      {
        // The style is added before the div's begin tag so it lands on the div, not on the td
        // already opened.
        output.AddStyleAttribute("width", IndentCellWidth.ToString());
      }
      output.RenderBeginTag(HtmlTextWriterTag.Div);
      if (bConsiderLines && TreeLineImagesFolderUrl != string.Empty)
      {
        output.Write("<img border=\"0\" alt=\"\"" +
          ((TreeLineImageHeight > 0) ? " height=\"" + TreeLineImageHeight + "\"" : "") +
          ((TreeLineImageWidth > 0) ? " width=\"" + TreeLineImageWidth + "\"" : "") +
          " src=\"" + TreeLineImagesFolderUrl + "/i.gif\" />");
      }
      else
      {
        output.Write("<div style=\"height:1px;width:" + IndentCellWidth + "px;\"></div>");
      }
      output.RenderEndTag(); // div
      output.RenderEndTag(); // td
    }
    #endregion Private Methods
    
    /// <summary>
    /// Fires after a new item is created.
    /// </summary>
    [Category("Grid Events"), Description("Fires after a new item is created.")]     
    public event GridItemEventHandler InsertCommand;
    /// <summary>
    /// Raises InsertCommand with the grid as sender; with no handler attached nothing happens. The
    /// other On helpers below follow the same pattern for their own events.
    /// </summary>
    private void OnInsertCommand(GridItemEventArgs e)
    {
      if (InsertCommand != null)
      {
        InsertCommand(this, e);
      }
    }
    
    /// <summary>
    /// Fires after an update is made.
    /// </summary>
    [Category("Grid Events"), Description("Fires after an update is made.")]     
    public event GridItemEventHandler SelectCommand;
    private void OnSelectCommand(GridItemEventArgs e)
    {
      if (SelectCommand != null)
      {
        SelectCommand(this, e);
      }
    }
    
    /// <summary>
    /// Fires after an update is made.
    /// </summary>
    [Category("Grid Events"), Description("Fires after an update is made.")]     
    public event GridItemEventHandler UpdateCommand;
    private void OnUpdateCommand(GridItemEventArgs e)
    {
      if (UpdateCommand != null)
      {
        UpdateCommand(this, e);
      }
    }
    
    /// <summary>
    /// Fires after a delete request is made.
    /// </summary>
    [Category("Grid Events"), Description("Fires after a delete request is made.")]     
    public event GridItemEventHandler DeleteCommand;
    private void OnDeleteCommand(GridItemEventArgs e)
    {
      if (DeleteCommand != null)
      {
        DeleteCommand(this, e);
      }
    }
    
    /// <summary>
    /// Fires after an item is checked or unchecked.
    /// </summary>
    [Category("Grid Events"), Description("Fires after an item is checked or unchecked.")] 
    public event ItemCheckChangedEventHandler ItemCheckChanged;
    private void OnItemCheckChanged(GridItemCheckChangedEventArgs e)
    {
      if (ItemCheckChanged != null)
      {
        ItemCheckChanged(this, e);
      }
    }
    
    /// <summary>
    /// Fires after a control belonging to this item causes a postback.
    /// </summary>
    [Category("Grid Events"), Description("Fires after a control belonging to this item causes a postback.")] 
    public event ItemCommandEventHandler ItemCommand;
    

  }
}
