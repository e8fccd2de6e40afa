// Stand-in for the ComponentArt-style TreeView: the nodes it is given, kept in view state, rendered as nested lists;
// a node's link posts back and raises NodeSelected.
using System;
using System.Collections;
using System.Web;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public class TreeViewNode
    {
        private readonly TreeViewNodeCollection _nodes = new TreeViewNodeCollection();

        public string Text { get; set; }
        public string Value { get; set; }
        public string ImageUrl { get; set; }
        public string CssClass { get; set; }
        public bool ShowCheckBox { get; set; }
        public bool Checked { get; set; }
        public bool Expanded { get; set; }

        public TreeViewNodeCollection Nodes
        {
            get { return _nodes; }
        }

        public void ExpandAll()
        {
            Expanded = true;
            foreach (TreeViewNode node in _nodes)
            {
                node.ExpandAll();
            }
        }

        internal object Save()
        {
            ArrayList children = new ArrayList();
            foreach (TreeViewNode node in _nodes)
            {
                children.Add(node.Save());
            }
            return new object[] { Text, Value, ImageUrl, CssClass, ShowCheckBox, Checked, Expanded, children, ID };
        }

        internal static TreeViewNode Load(object state)
        {
            object[] fields = (object[])state;
            TreeViewNode node = new TreeViewNode();
            node.Text = (string)fields[0];
            node.Value = (string)fields[1];
            node.ImageUrl = (string)fields[2];
            node.CssClass = (string)fields[3];
            node.ShowCheckBox = (bool)fields[4];
            node.Checked = (bool)fields[5];
            node.Expanded = (bool)fields[6];
            node.ID = (string)fields[8];
            foreach (object child in (ArrayList)fields[7])
            {
                TreeViewNode childNode = Load(child);
                childNode.ParentNode = node;
                node.Nodes.Add(childNode);
            }
            return node;
        }

        /// <summary>The node's id (the tree finds and posts it back by its Value, else by its id).</summary>
        public string ID { get; set; }

        public TreeViewNode ParentNode { get; set; }

        public bool EditingEnabled { get; set; }

        public bool DraggingEnabled { get; set; }

        public bool DroppingEnabled { get; set; }

        /// <summary>The node's children come from the tree's web service.</summary>
        public bool UseWebService { get; set; }

        internal string Key
        {
            get { return Value ?? ID; }
        }
    }

    public class TreeViewNodeCollection : CollectionBase
    {
        public TreeViewNode this[int index]
        {
            get { return (TreeViewNode)List[index]; }
        }

        public int Add(TreeViewNode node)
        {
            return List.Add(node);
        }

        public void Remove(TreeViewNode node)
        {
            List.Remove(node);
        }
    }

    public class TreeViewNodeEventArgs : EventArgs
    {
        private readonly TreeViewNode _node;

        public TreeViewNodeEventArgs(TreeViewNode node)
        {
            _node = node;
        }

        public TreeViewNode Node
        {
            get { return _node; }
        }
    }

    public class TreeView : ZalneLix.UDM.ComponentArt.Web.UI.WebControl, IPostBackEventHandler
    {
        public delegate void NodeSelectedEventHandler(object sender, TreeViewNodeEventArgs e);

        private readonly TreeViewNodeCollection _nodes = new TreeViewNodeCollection();

        public event NodeSelectedEventHandler NodeSelected;

        public TreeViewNodeCollection Nodes
        {
            get { return _nodes; }
        }

        public TreeViewNode SelectedNode { get; set; }

        public string LineImagesFolderUrl { get; set; }

        /// <summary>The tree scrolls within its box.</summary>
        public bool AutoScroll { get; set; }

        public void ExpandAll()
        {
            foreach (TreeViewNode node in _nodes)
            {
                node.ExpandAll();
            }
        }

        protected override object SaveViewState()
        {
            ArrayList nodes = new ArrayList();
            foreach (TreeViewNode node in _nodes)
            {
                nodes.Add(node.Save());
            }
            return new object[] { base.SaveViewState(), nodes, SelectedNode == null ? null : SelectedNode.Key };
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            _nodes.Clear();
            foreach (object node in (ArrayList)state[1])
            {
                _nodes.Add(TreeViewNode.Load(node));
            }
            SelectedNode = Find(_nodes, (string)state[2]);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument.StartsWith("move:"))
            {
                MoveNode(eventArgument.Substring(5));
                return;
            }
            SelectedNode = Find(_nodes, eventArgument);
            if (SelectedNode != null && NodeSelected != null)
            {
                NodeSelected(this, new TreeViewNodeEventArgs(SelectedNode));
            }
        }

        private static TreeViewNode Find(TreeViewNodeCollection nodes, string value)
        {
            foreach (TreeViewNode node in nodes)
            {
                if (value != null && node.Key == value)
                {
                    return node;
                }
                TreeViewNode found = Find(node.Nodes, value);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (AutoScroll)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow, "auto");
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, _nodes);
        }

        private void RenderNodes(HtmlTextWriter writer, TreeViewNodeCollection nodes)
        {
            if (nodes.Count == 0)
            {
                return;
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (TreeViewNode node in nodes)
            {
                if (!string.IsNullOrEmpty(node.CssClass) || node == SelectedNode)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, (node.CssClass + (node == SelectedNode ? " selected" : "")).Trim());
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (node.ShowCheckBox)
                {
                    // The check box carries no name, so a user's change never posts back and
                    // Checked keeps its view-state value; ComponentArt's TreeView carries the
                    // checked state back to the node.
                    writer.Write("<input type=\"checkbox\" value=\"" + HttpUtility.HtmlAttributeEncode(node.Value) + "\"" + (node.Checked ? " checked=\"checked\"" : "") + " /> ");
                }
                // Every node's link posts back and raises NodeSelected, while ComponentArt's
                // TreeView selects nodes on the client and posts back only when auto postback on
                // select is turned on.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, node.Key));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();
                // Children render whatever Expanded holds, so every node is always shown, while
                // ComponentArt's TreeView hides the children of a collapsed node until it is
                // expanded.
                RenderNodes(writer, node.Nodes);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        public bool DragAndDropEnabled { get; set; }

        public event TreeViewNodeMovedEventHandler NodeMoved;

        /// <summary>"node|newParent": moves the node under the new parent (where dragging is on) and raises NodeMoved.</summary>
        private void MoveNode(string argument)
        {
            string[] keys = argument.Split('|');
            TreeViewNode node = Find(_nodes, keys[0]);
            TreeViewNode parent = keys.Length > 1 ? Find(_nodes, keys[1]) : null;
            if (!DragAndDropEnabled || node == null || parent == null)
            {
                return;
            }
            (node.ParentNode == null ? _nodes : node.ParentNode.Nodes).Remove(node);
            parent.Nodes.Add(node);
            node.ParentNode = parent;
            if (NodeMoved != null)
            {
                NodeMoved(this, new TreeViewNodeMovedEventArgs(node));
            }
        }
    }
}
