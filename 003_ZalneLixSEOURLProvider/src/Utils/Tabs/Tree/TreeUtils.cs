using System;
using System.Collections.Generic;
using System.Data;

using DotNetNuke.Entities.Tabs;
using System.Collections;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.SEO.URLProvider.Data;

namespace ZalneLix.SEO.URLProvider.Utils.Tabs.Tree
{
    public static class TreeUtils
    {
        [ThreadStatic]
        private static string _categoriesString;       

        #region GetData
        public static DataSet GetTabsOfPortal(int portalId)
        {
            DataSet innerDataSet = new DataSet();
            DataTable dtTabs = new DataTable("Tabs");
            dtTabs.Columns.Add("TabID", typeof(int));
            dtTabs.Columns.Add("ParentId", typeof(int));
            dtTabs.Columns.Add("TabName", typeof(string)); 

            TabController x = new TabController();           
            foreach (KeyValuePair<int, TabInfo> tabInfo in x.GetTabsByPortal(portalId))
            {
                // Super tabs, deleted tabs and tabs with TabOrder above 10000 are left out of the
                // list.
                if (tabInfo.Value.IsSuperTab || tabInfo.Value.TabOrder > 10000 || tabInfo.Value.IsDeleted == true)
                {
                    continue;
                }
                DataRow rNew = dtTabs.NewRow();

                rNew["TabID"] = tabInfo.Value.TabID ;
                rNew["ParentId"] = tabInfo.Value.ParentId;

                // An empty name is replaced with a placeholder so the tree node never shows blank
                // text. A null name passes this test and is stored as it is.
                if (tabInfo.Value.TabName != string.Empty)
                {
                    rNew["TabName"] = tabInfo.Value.TabName;
                }
                else
                {
                    rNew["TabName"] = ZalneLix.SEO.URLProvider.Config.Consts._c_MISSING_TABNAME;
                }

                dtTabs.Rows.Add(rNew);
            }
            dtTabs.AcceptChanges();
            innerDataSet.Tables.Add(dtTabs);

            return innerDataSet;
        }

        public static DataSet GetTabsOfPortal(int portalId,string pCultureCode)
        {
            // A null or empty culture falls back to the unfiltered list.
            if (string.IsNullOrEmpty(pCultureCode)) return GetTabsOfPortal(portalId);


            DataSet innerDataSet = new DataSet();
            DataTable dtTabs = new DataTable("Tabs");
            dtTabs.Columns.Add("TabID", typeof(int));
            dtTabs.Columns.Add("ParentId", typeof(int));
            dtTabs.Columns.Add("TabName", typeof(string));

            TabController x = new TabController();
            foreach (KeyValuePair<int, TabInfo> tabInfo in x.GetTabsByPortal(portalId))
            {
                if (tabInfo.Value.IsSuperTab || tabInfo.Value.TabOrder > 10000 || tabInfo.Value.IsDeleted == true)
                {
                    continue;
                }
                // The culture match ignores case, so "en-US" matches "en-us". A tab whose
                // CultureCode is null throws here.
                if (!string.IsNullOrEmpty(pCultureCode) && tabInfo.Value.CultureCode.ToLower() != pCultureCode.ToLower())
                {
                    continue;
                }
                DataRow rNew = dtTabs.NewRow();

                rNew["TabID"] = tabInfo.Value.TabID;
                rNew["ParentId"] = tabInfo.Value.ParentId;

                if (tabInfo.Value.TabName != string.Empty)
                {
                    rNew["TabName"] = tabInfo.Value.TabName;
                }
                else
                {
                    rNew["TabName"] = ZalneLix.SEO.URLProvider.Config.Consts._c_MISSING_TABNAME;
                }

                dtTabs.Rows.Add(rNew);
            }
            dtTabs.AcceptChanges();
            innerDataSet.Tables.Add(dtTabs);

            return innerDataSet;
        }
        #endregion

        #region CA TreeView

        /// <summary>
        /// This function builds the root node.
        /// Sets up a parent-child relationship between rows in Current Tree Table.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="keyName"></param>
        /// <param name="parentKeyName"></param>
        /// <param name="nameText"></param>
        public static void BuildCATreeView(TreeView tv, DataSet ds, string keyName, string parentKeyName, string nameText)
        {
            // A null DataSet or an empty first table leaves the tree untouched, including any
            // nodes it already has.
            if (ds == null)
            {
                return;
            }
            //Check to see if the table has rows in it
            if (ds.Tables[0].Rows.Count == 0)
            {
                return;
            }
            //First prepare the data by assigning the top most parent to DBNull.Value
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // A ParentId of -1 marks a top-level page. Turning it into DBNull is what lets the
                // loop below pick out the roots through IsNull.
                if (dr[parentKeyName].ToString() == "-1")
                {
                    dr[parentKeyName] = DBNull.Value;
                }
            }
            // Accepting changes here means the DBNull parents are committed before the relation is
            // built, so GetChildRows in populateSubTree sees the current values.
            ds.Tables[0].AcceptChanges(); //This line is an important line
            //Add the relation
            ds.Relations.Add("NodeRelation", ds.Tables[0].Columns[keyName], ds.Tables[0].Columns[parentKeyName], false);
            //Don't display the scroll bar; Having scrollbar could cause display problems
            tv.AutoScroll = false;
            //clear the nodes
            tv.Nodes.Clear();
            //Do manual databinding by navigating relationally
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Only root rows start a branch here. populateSubTree then adds every descendant
                // through the relation.
                if (dr.IsNull(parentKeyName)) // Only the root node maximumt put it in the tree then populate the subtree; this will recursively process the nodes
                {
                    TreeViewNode tvn = createNode(dr[nameText].ToString(), dr[keyName].ToString(), "", false, false); //This creates the root node
                    tv.Nodes.Add(tvn); //Add it to the treeview
                    populateSubTree(dr, tvn, keyName, nameText, false);
                }
            }
        }

        /// <summary>
        /// This function builds the root node.
        /// Sets up a parent-child relationship between rows in Current Tree Table.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="keyName"></param>
        /// <param name="parentKeyName"></param>
        /// <param name="nameText"></param>
        public static void BuildCATreeViewEx(TreeView tv, DataSet ds, string keyName, string parentKeyName, string nameText, string selectedNodes)
        {
            if (ds == null)
            {
                return;
            }
            //Check to see if the table has rows in it
            if (ds.Tables[0].Rows.Count == 0)
            {
                return;
            }
            // This static field is read by setCheckedNodes during createNode, so it must be set
            // before any node is built. Its format is colon-wrapped ids, for example ":12::40:".
            // The field is thread-static, so each thread has its own copy.
            _categoriesString = selectedNodes;
            //First prepare the data by assigning the top most parent to DBNull.Value
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (dr[parentKeyName].ToString() == "-1")
                {
                    dr[parentKeyName] = DBNull.Value;
                }
            }
            ds.Tables[0].AcceptChanges(); //This line is an important line
            //Add the relation
            ds.Relations.Add("NodeRelation", ds.Tables[0].Columns[keyName], ds.Tables[0].Columns[parentKeyName], false);
            //Don't display the scroll bar; Having scrollbar could cause display problems
            tv.AutoScroll = false;
            //clear the nodes
            tv.Nodes.Clear();
            //Do manual databinding by navigating relationally
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (dr.IsNull(parentKeyName)) // Only the root node maximumt put it in the tree then populate the subtree; this will recursively process the nodes
                {
                    TreeViewNode tvn = createNode(dr[nameText].ToString(), dr[keyName].ToString(), "", false, true); //This creates the root node
                    tv.Nodes.Add(tvn); //Add it to the treeview
                    populateSubTree(dr, tvn, keyName, nameText, true);
                }
            }
        }

        /// <summary>
        /// This function iterates through the rows of the data and pouplated the Tree accordingly
        /// </summary>
        /// <param name="dbRow"></param>
        /// <param name="node"></param>
        /// <param name="keyName"></param>
        /// <param name="nameText"></param>
        private static void populateSubTree(DataRow dbRow, TreeViewNode node, string keyName, string nameText, bool showCheckBox)
        {            
            // The relation name must match the one added in BuildCATreeView and BuildCATreeViewEx.
            // The recursion ends at rows that have no children.
            DataRow[] childNodesRelation = dbRow.GetChildRows("NodeRelation");
            for (int idx = 0; idx < childNodesRelation.Length; idx++)
            {
                DataRow childNode = childNodesRelation[idx];
                TreeViewNode tvn = createNode(childNode[nameText].ToString(), childNode[keyName].ToString(), "", false,showCheckBox);//This creates the child node
                node.Nodes.Add(tvn);// and add it to its parent
                populateSubTree(childNode, tvn, keyName, nameText , showCheckBox); // Recursively call populateSubTree function		
            }
        }

        /// <summary>
        /// Call CreateNode and returns a node
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <param name="imageurl"></param>
        /// <param name="expanded"></param>
        /// <returns></returns>
        private static TreeViewNode createNode(string text, string value, string imageurl, bool expanded, bool showCheckBox)
        {
            TreeViewNode tvn = new TreeViewNode() { Text = text, ImageUrl = imageurl, Expanded = expanded, Value = value, ShowCheckBox = showCheckBox};            
            if (showCheckBox)
            {
                setCheckedNodes(tvn);    
            }
            return (tvn);
        }
        /// <summary>
        /// This function recursively finds a treeview node whose value is compared with provide string value (sValues)
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="sValues"></param>
        /// <returns></returns>
        public static TreeViewNode FindTreeViewNode(TreeViewNodeCollection nodes, string sValues)
        {
            TreeViewNode node = null;
            for (int i = 0; i < nodes.Count; i++)
            {
                // The first match in depth-first order is returned: a node is checked before its
                // children, and those before its later siblings.
                if (nodes[i].Value == sValues)
                {
                    node = nodes[i];
                }
                if (node != null)
                {
                    break;
                }
                // The result of the subtree search is kept, and the loop stops at the next check
                // of node.
                if (nodes[i].Nodes != null)
                {
                    node = FindTreeViewNode(nodes[i].Nodes, sValues);
                }
            }
            return node;
        }

        /// <summary>
        /// this set private variable containing all selected Trees and  check them with setCheckNodes method
        /// </summary>
        /// <param name="node"></param>
        private static void setCheckedNodes(TreeViewNode node)
        {
            // With no selection string set, nodes keep their defaults. With one, the CSS class is
            // cleared even when the node is not checked.
            if (_categoriesString != null)
            {
                node.CssClass = "";
                // The id is wrapped in colons so that a value of "4" does not match inside ":14:"
                // or ":40:".
                if (_categoriesString.IndexOf(":" + node.Value + ":") != -1)
                {
                    node.Checked = true;
                }
            }
        }

        public static void CheckNode(ref ArrayList ArrCheckedNodes, TreeViewNodeCollection Nodes, string sValue, bool CheckParent, bool ShowParentCheckBox, bool ProcessNode, bool WriteOnlyLastNode, ref ArrayList ArrLastCheckedNodes, int portalId)
        {
            bool bLastNodeClicked = false;
            // If no node has this value, the database is not touched, but the checkmarks are still
            // reset from the array.
            TreeViewNode tvnClicked = FindTreeViewNode(Nodes, sValue);
            if (tvnClicked != null)
            {
                // Is Table_Row On The Database?
                string nodeTags = getNoindexTabsByPortalId(portalId);

                // Otherwise, toggle the checkmark based on whether or not the string is already in the array.

                if (ProcessNode)
                {
                    bLastNodeClicked = CheckUncheckNodeInternal(ref ArrCheckedNodes, tvnClicked.Value);
                }
                else
                {
                    bLastNodeClicked = !((ArrCheckedNodes.IndexOf(tvnClicked.Value) == -1));
                }
                // The database list, not the in-memory array, decides the toggle: a tab already
                // flagged as no-index is removed from the table, and any other tab is added for
                // this portal.
                bLastNodeClicked = !((nodeTags.IndexOf(":" + tvnClicked.Value + ":") == -1));
                if (!bLastNodeClicked)
                {
                    // The value is parsed as an integer, so a non-numeric node value throws a
                    // FormatException.
                    DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexAdd(Convert.ToInt32(tvnClicked.Value), portalId, true);
                }
                else
                {
                    DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexDelete(Convert.ToInt32(tvnClicked.Value));
                }

            }
            // Now that the array has been updated, reset all the checkmarks on the tree according to the array.
            SetCheckedNodes(ArrCheckedNodes, ref Nodes);
            if (WriteOnlyLastNode)
            {
                // The array is cleared first because SetArrayValues only adds values, so old
                // entries would otherwise remain.
                ArrLastCheckedNodes.Clear();

                SetArrayOfCheckedNodes(ref ArrLastCheckedNodes, ref Nodes);
            }
        }

        private static string getNoindexTabsByPortalId(int portalId)
        {
            string rtnString = "";

            IDataReader dr = DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexGetByPortalId(portalId);

           System.Data.DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);

           foreach (DataRow dtr in dt.Rows)
           {
               // Each id gets its own leading and trailing colon, so tabs 3 and 7 produce
               // ":3::7:". This is the same format that setCheckedNodes and CheckNode search.
               rtnString = rtnString + ":" + dtr["TabId"] + ":";
           }

           return  rtnString;
        }   

        /// <summary>
        /// This functions recursively checkes all the checked nodes and add them in the arraylist
        /// </summary>
        /// <param name="ArrCheckedNodes"></param>
        /// <param name="Nodes"></param>
        public static void SetArrayOfCheckedNodes(ref ArrayList ArrCheckedNodes, ref TreeViewNodeCollection Nodes)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                // A parent that has a checked child is not recorded. Only its deepest checked
                // nodes are added to the array.
                if (Nodes[i].Checked || Nodes[i].Nodes != null)
                {
                    if (Nodes[i].Nodes != null)
                    {
                        TreeViewNodeCollection colSubNodes = Nodes[i].Nodes;
                        bool bSubNodesChecked = false;

                        for (int j = 0; j < colSubNodes.Count; j++)
                        {
                            bSubNodesChecked = colSubNodes[j].Checked;
                            if (bSubNodesChecked)
                            {
                                break;
                            }
                        }

                        if (!bSubNodesChecked && Nodes[i].Checked)
                        {
                            SetArrayValues(ArrCheckedNodes, Nodes[i].Value);
                        }
                        else
                        {
                            SetArrayOfCheckedNodes(ref ArrCheckedNodes, ref colSubNodes);

                            // A checked node with an empty child collection is recorded as a leaf.
                            if (colSubNodes.Count == 0 && Nodes[i].Checked)
                            {
                                SetArrayValues(ArrCheckedNodes, Nodes[i].Value);
                            }
                        }
                    }
                    else
                    {
                        SetArrayValues(ArrCheckedNodes, Nodes[i].Value);
                    }
                }
            }
        }

        /// <summary>
        /// This array stores arrayList or sets array of checked nodes, it also ensures a unique value is stored
        /// </summary>
        /// <param name="ArrCheckedNodes"></param>
        /// <param name="pValue"></param>
        private static void SetArrayValues(ArrayList ArrCheckedNodes, string pValue)
        {
            // Empty values and duplicates are skipped, so each id appears at most once.
            if (pValue != string.Empty && ArrCheckedNodes.IndexOf(pValue) == -1)
            {
                ArrCheckedNodes.Add(pValue);
            }
        }

        /// <summary>
        /// This function maintains an arraylist to keep track of all nodes that are selected.
        /// The boolean return value indicates whether the string has been checked or unchecked.
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        private static bool CheckUncheckNodeInternal(ref ArrayList ArrCheckedNodes, string sValue)
        {
            // Default it to returning a false value. 
            bool bNodeChecked = false;

            // Check if Arraylist contains the string. If so, remove the string.
            // Otherwise, add a value to the ArrayList.

            if (ArrCheckedNodes.IndexOf(sValue) != -1)
            {
                // Only the first occurrence is removed. The return value is true only when the
                // value has just been added.
                ArrCheckedNodes.RemoveAt(ArrCheckedNodes.IndexOf(sValue));
            }
            else
            {
                bNodeChecked = true;
                ArrCheckedNodes.Add(sValue);
            }
            // Return whether or not the string has been checked or unchecked.
            return bNodeChecked;
        }

        public static void SetCheckedNodes(ArrayList ArrCheckedNodes, ref TreeViewNodeCollection Nodes)
        {
            // Check False when it doesn't exist in the Arraylist.
            for (int i = 0; i < Nodes.Count; i++)
            {
                // Every node is reset, so anything missing from the array is unchecked.
                Nodes[i].Checked = !((ArrCheckedNodes.IndexOf(Nodes[i].Value) == -1));

                if (Nodes[i].Nodes != null)
                {
                    TreeViewNodeCollection colSubNodes = Nodes[i].Nodes;

                    SetCheckedNodes(ArrCheckedNodes, ref colSubNodes);
                }
            }
        }


        #endregion

    }
}
