using System.Web;
using System.Web.UI;
using System.Xml;
using DotNetNuke.Common.Utilities;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using SiteMapNode = ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMapNode;

namespace ZalneLix.SEO.SiteMap.Utils.Templates
{
    /// <summary>
    /// The site map template (.tpl) of a top node: the template's header picture, the node's level picture and
    /// link, then its content and footer pictures.
    /// </summary>
    public class HeaderTemplate : NodeTemplate
    {
        public HttpServerUtility _server;
        public ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMap _mySiteMap;

        public HeaderTemplate(XmlNode template, string imagesUrl, string homeDirUrl, int childTabs, int activeTabLevel)
            : base(template, imagesUrl, homeDirUrl, childTabs, activeTabLevel)
        {
        }

        /// <summary>Starts the site map's table anew; the caller then adds the template's cells.</summary>
        public void SetMainTable()
        {
            _mySiteMap.Table.Rows.Clear();
        }

        public override void InstantiateIn(Control container)
        {
            SiteMapNode node = ((NavigationTemplateContainer)container).DataItem;
            container.Controls.Add(new LiteralControl(
                Picture(XmlUtils.GetNodeValue(_template, "headerpicture", string.Empty)) +
                Picture(LevelPicture(node)) + Link(node) +
                Picture(XmlUtils.GetNodeValue(_template, "contentpicture", string.Empty)) +
                Picture(XmlUtils.GetNodeValue(_template, "footerpicture", string.Empty))));
        }
    }
}
