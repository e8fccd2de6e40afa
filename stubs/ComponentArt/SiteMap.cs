// Stand-in for the ComponentArt-style SiteMap control: renders the nodes it is given as nested lists (a node with a
// server template shows that template, instantiated with the node), or, with a Table, spreads the root nodes over
// the table's cells.
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public enum SiteMapLayoutType
    {
        Basic,
        Tree,
        TreeView,
        Directory,
        Table,
        List
    }

    public class SiteMapNode
    {
        private readonly SiteMapNodeCollection _nodes = new SiteMapNodeCollection();
        private readonly Hashtable _attributes = new Hashtable();

        public SiteMapNode()
        {
            Enabled = true;
        }

        public string ID { get; set; }
        public string Text { get; set; }
        public string NavigateUrl { get; set; }
        public string ImageUrl { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; }
        public string ServerTemplateId { get; set; }

        public Hashtable Attributes
        {
            get { return _attributes; }
        }

        public SiteMapNodeCollection Nodes
        {
            get { return _nodes; }
        }
    }

    public class SiteMapNodeCollection : CollectionBase
    {
        public SiteMapNode this[int index]
        {
            get { return (SiteMapNode)List[index]; }
        }

        public void Add(SiteMapNode node)
        {
            List.Add(node);
        }
    }

    /// <summary>A server template of the site map, named by the nodes' ServerTemplateId.</summary>
    public class NavigationCustomTemplate
    {
        public string ID { get; set; }

        public ITemplate Template { get; set; }
    }

    /// <summary>Holds an instantiated node template; its DataItem is the node.</summary>
    public class NavigationTemplateContainer : Control, INamingContainer
    {
        private readonly SiteMapNode _dataItem;

        public NavigationTemplateContainer(SiteMapNode dataItem)
        {
            _dataItem = dataItem;
        }

        public SiteMapNode DataItem
        {
            get { return _dataItem; }
        }
    }

    public class SiteMapTable : Table
    {
    }

    public class SiteMapTableRow : TableRow
    {
    }

    /// <summary>A cell of the site map's table; it shows RootNodes root nodes (-1: the rest).</summary>
    public class SiteMapTableCell : TableCell
    {
        public SiteMapTableCell()
        {
            RootNodes = -1;
        }

        public int RootNodes { get; set; }

        public SiteMapLayoutType SiteMapLayout { get; set; }
    }

    public class SiteMap : ZalneLix.UDM.ComponentArt.Web.UI.WebControl
    {
        private readonly SiteMapNodeCollection _nodes = new SiteMapNodeCollection();
        private readonly ArrayList _serverTemplates = new ArrayList();
        private readonly SiteMapTable _table = new SiteMapTable();

        public SiteMap()
        {
            SiteMapLayout = SiteMapLayoutType.Tree;
        }

        public SiteMapLayoutType SiteMapLayout { get; set; }
        public string RootNodeCssClass { get; set; }
        public string ParentNodeCssClass { get; set; }
        public string LeafNodeCssClass { get; set; }
        public string DropDownCssClass { get; set; }
        public string ImagesBaseUrl { get; set; }
        public string LeafNodeImageUrl { get; set; }
        public string ParentNodeImageUrl { get; set; }
        public int DefaultImageWidth { get; set; }
        public int DefaultImageHeight { get; set; }
        public int NodeIndent { get; set; }
        public string DirectoryFooterString { get; set; }
        public bool TreeShowLines { get; set; }
        public string TreeLineImagesFolderUrl { get; set; }
        public int TreeLineImageWidth { get; set; }
        public int TreeLineImageHeight { get; set; }

        public SiteMapNodeCollection Nodes
        {
            get { return _nodes; }
        }

        /// <summary>The NavigationCustomTemplates that nodes name.</summary>
        public ArrayList ServerTemplates
        {
            get { return _serverTemplates; }
        }

        /// <summary>The table layout: rows of SiteMapTableCells that share out the root nodes.</summary>
        public SiteMapTable Table
        {
            get { return _table; }
        }

        /// <summary>Instantiates the nodes' templates anew (after the templates changed).</summary>
        public void ReloadTemplates()
        {
            Controls.Clear();
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        /// <summary>Each node that names a server template gets that template instantiated, as a child control.</summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            AddTemplates(_nodes);
        }

        private void AddTemplates(SiteMapNodeCollection nodes)
        {
            foreach (SiteMapNode node in nodes)
            {
                NavigationCustomTemplate template = FindTemplate(node.ServerTemplateId);
                if (template != null && template.Template != null)
                {
                    NavigationTemplateContainer container = new NavigationTemplateContainer(node);
                    template.Template.InstantiateIn(container);
                    Controls.Add(container);
                }
                AddTemplates(node.Nodes);
            }
        }

        private NavigationCustomTemplate FindTemplate(string id)
        {
            foreach (NavigationCustomTemplate template in _serverTemplates)
            {
                if (id != null && template.ID == id)
                {
                    return template;
                }
            }
            return null;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            EnsureChildControls();
            if (SiteMapLayout == SiteMapLayoutType.Table && _table.Rows.Count > 0)
            {
                RenderTable(writer);
            }
            else
            {
                // Every layout except Table with rows renders these same nested lists here, and
                // the image, indent, footer and tree-line settings are never read, while
                // ComponentArt's SiteMap lays out each layout type in its own way using those
                // settings.
                RenderNodes(writer, _nodes, 0, _nodes.Count, true);
            }
        }

        private void RenderTable(HtmlTextWriter writer)
        {
            int next = 0;
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            foreach (TableRow row in _table.Rows)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (TableCell cell in row.Cells)
                {
                    SiteMapTableCell siteMapCell = cell as SiteMapTableCell;
                    int count = siteMapCell == null || siteMapCell.RootNodes < 0 ? _nodes.Count - next : System.Math.Min(siteMapCell.RootNodes, _nodes.Count - next);
                    writer.AddAttribute(HtmlTextWriterAttribute.Valign, cell.VerticalAlign.ToString().ToLowerInvariant());
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    RenderNodes(writer, _nodes, next, count, true);
                    writer.RenderEndTag();
                    next += count;
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        private void RenderNodes(HtmlTextWriter writer, SiteMapNodeCollection nodes, int first, int count, bool root)
        {
            if (count <= 0)
            {
                return;
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = first; i < first + count; i++)
            {
                SiteMapNode node = nodes[i];
                string css = root ? RootNodeCssClass : node.Nodes.Count > 0 ? ParentNodeCssClass : LeafNodeCssClass;
                if (!string.IsNullOrEmpty(css))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                NavigationTemplateContainer container = FindContainer(node);
                if (container != null)
                {
                    container.RenderControl(writer);
                }
                else
                {
                    RenderNode(writer, node);
                }
                RenderNodes(writer, node.Nodes, 0, node.Nodes.Count, false);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        private void RenderNode(HtmlTextWriter writer, SiteMapNode node)
        {
            if (!string.IsNullOrEmpty(node.ImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, node.ImageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }
            if (!string.IsNullOrEmpty(node.NavigateUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, node.NavigateUrl);
            }
            if (!string.IsNullOrEmpty(node.ToolTip))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText(node.Text ?? string.Empty);
            writer.RenderEndTag();
        }

        private NavigationTemplateContainer FindContainer(SiteMapNode node)
        {
            foreach (Control control in Controls)
            {
                NavigationTemplateContainer container = control as NavigationTemplateContainer;
                if (container != null && container.DataItem == node)
                {
                    return container;
                }
            }
            return null;
        }
    }
}
