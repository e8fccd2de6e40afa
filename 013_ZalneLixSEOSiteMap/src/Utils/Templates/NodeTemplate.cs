using System.Web;
using System.Web.UI;
using System.Xml;
using DotNetNuke.Common.Utilities;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using SiteMapNode = ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMapNode;

namespace ZalneLix.SEO.SiteMap.Utils.Templates
{
    /// <summary>
    /// The site map template (.tpl) of a node below the top: the picture of its level, then its link. A
    /// template's pictures are file names in the module's images folder (picture_loc 0) or portal files
    /// ("FileID=n", picture_loc 1).
    /// </summary>
    public class NodeTemplate : ITemplate
    {
        protected readonly XmlNode _template;
        protected readonly string _imagesUrl;
        protected readonly string _homeDirUrl;

        public int _portalId;
        public string _tabDisabled;
        public int _childTabs;
        public int _activeTabLevel;

        public NodeTemplate(XmlNode template, string imagesUrl, string homeDirUrl, int childTabs, int activeTabLevel)
        {
            _template = template;
            _imagesUrl = imagesUrl;
            _homeDirUrl = homeDirUrl;
            _childTabs = childTabs;
            _activeTabLevel = activeTabLevel;
        }

        public virtual void InstantiateIn(Control container)
        {
            SiteMapNode node = ((NavigationTemplateContainer)container).DataItem;
            container.Controls.Add(new LiteralControl(Picture(LevelPicture(node)) + Link(node)));
        }

        /// <summary>
        /// The picture of the node's level; where only the current page's children are shown, levels count
        /// from the current page.
        /// </summary>
        protected string LevelPicture(SiteMapNode node)
        {
            int level = int.Parse((string)node.Attributes["level"] ?? "0") + 1;
            if (_childTabs > 0)
            {
                level -= _activeTabLevel + 1;
            }
            XmlNode picture = _template.SelectSingleNode("levelpicture/level[@nr='" + level + "']");
            return picture == null ? string.Empty : picture.InnerText;
        }

        protected string Picture(string picture)
        {
            if (string.IsNullOrEmpty(picture))
            {
                return string.Empty;
            }
            string url = XmlUtils.GetNodeValue(_template, "picture_loc", "0") == "1"
                ? _homeDirUrl + "/" + Utils.GetFileName(picture, _portalId)
                : _imagesUrl + "/" + picture;
            return "<img src=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" alt=\"\" /> ";
        }

        protected string Link(SiteMapNode node)
        {
            string url = node.Enabled ? node.NavigateUrl : _tabDisabled;
            return "<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\"" +
                (string.IsNullOrEmpty(node.ToolTip) ? string.Empty : " title=\"" + HttpUtility.HtmlAttributeEncode(node.ToolTip) + "\"") + ">" +
                HttpUtility.HtmlEncode(node.Text) + "</a>";
        }
    }
}
