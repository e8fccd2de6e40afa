// Stand-in for the ComponentArt-style tree's and grid's web-service messages and the tree's moved-node event: what
// a page's script sends to the ASMX method that fills a tree level or a grid page, and what the method answers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public class TreeViewNodeMovedEventArgs : EventArgs
    {
        private readonly TreeViewNode _node;

        public TreeViewNodeMovedEventArgs(TreeViewNode node)
        {
            _node = node;
        }

        /// <summary>The moved node; its ParentNode is its new parent.</summary>
        public TreeViewNode Node
        {
            get { return _node; }
        }
    }

    public delegate void TreeViewNodeMovedEventHandler(object sender, TreeViewNodeMovedEventArgs e);

    /// <summary>A request for the children of a node (null: the top level).</summary>
    public class TreeViewWebServiceRequest
    {
        public TreeViewNode Node { get; set; }

        public string CustomParameter { get; set; }
    }

    public class TreeViewWebServiceResponse
    {
        private readonly List<TreeViewNode> _nodes = new List<TreeViewNode>();

        public List<TreeViewNode> Nodes
        {
            get { return _nodes; }
        }

        public void AddNode(TreeViewNode node)
        {
            _nodes.Add(node);
        }
    }

    /// <summary>A request for a page of grid rows: page, size, sort and the page's own parameter.</summary>
    public class GridWebServiceSelectRequest
    {
        public int CurrentPageIndex { get; set; }

        public int PageSize { get; set; }

        public string SortField { get; set; }

        public string SortOrder { get; set; }

        public string CustomParameter { get; set; }
    }

    public class GridWebServiceSelectResponse
    {
        /// <summary>The page's rows, each a list of its cells' values.</summary>
        public IList Items { get; set; }

        public int RecordCount { get; set; }
    }
}
