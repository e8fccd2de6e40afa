// Stand-ins for DNN's menu navigation providers and the SolPart menu skin object: a provider binds the page nodes
// to its control, which renders them as nested lists.
using System.Web.UI;
using DotNetNuke.UI.WebControls;

namespace DotNetNuke.NavigationControl
{
    public abstract class NavigationProvider
    {
        private readonly NavigationNodesControl _control = new NavigationNodesControl();

        public Control NavigationControl
        {
            get { return _control; }
        }

        public virtual void Bind(DNNNodeCollection objNodes)
        {
            _control.Nodes = objNodes;
        }
    }

    public class DNNMenuNavigationProvider : NavigationProvider
    {
    }

    public class SolpartMenuNavigationProvider : NavigationProvider
    {
    }

    /// <summary>Renders the bound nodes as nested lists of links.</summary>
    public class NavigationNodesControl : Control
    {
        public DNNNodeCollection Nodes { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderNodes(writer, Nodes);
        }

        private static void RenderNodes(HtmlTextWriter writer, DNNNodeCollection nodes)
        {
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (DNNNode node in nodes)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, node.NavigateURL);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();
                RenderNodes(writer, node.DNNNodes);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}

namespace DotNetNuke.UI.Skins.Controls
{
    /// <summary>The SolPart menu skin object's settings; the host's page has no skin, so it renders nothing itself.</summary>
    public class SolPartMenu : Control
    {
        public SolPartMenu()
        {
            RootOnly = "false";
            UseArrows = "true";
        }

        public string Level { get; set; }
        public string RootOnly { get; set; }
        public string UseArrows { get; set; }
        public bool PopulateNodesFromClient { get; set; }
        public int StartTabId { get; set; }
        public int ExpandDepth { get; set; }
    }
}
