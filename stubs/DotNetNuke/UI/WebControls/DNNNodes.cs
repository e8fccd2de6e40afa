// Stand-in for DNN's navigation nodes: a tree of page nodes that the navigation providers render.
using System.Collections;
using System.Xml;

namespace DotNetNuke.UI.WebControls
{
    public class DNNNode
    {
        private readonly DNNNodeCollection _nodes = new DNNNodeCollection("");

        public string ID { get; set; }
        public string Key { get; set; }
        public string Text { get; set; }
        public string NavigateURL { get; set; }

        public DNNNodeCollection DNNNodes
        {
            get { return _nodes; }
        }
    }

    public class DNNNodeCollection : CollectionBase
    {
        private readonly XmlNode _xmlNode;

        public DNNNodeCollection(string strNamespace)
        {
            XmlDocument document = new XmlDocument();
            _xmlNode = document.AppendChild(document.CreateElement("root"));
            XmlAttribute id = document.CreateAttribute("id");
            id.Value = strNamespace;
            _xmlNode.Attributes.Append(id);
        }

        /// <summary>The collection's root node, whose id attribute is the collection's namespace.</summary>
        public XmlNode XMLNode
        {
            get { return _xmlNode; }
        }

        public DNNNode this[int index]
        {
            get { return (DNNNode)List[index]; }
        }

        public int Add(DNNNode node)
        {
            return List.Add(node);
        }
    }
}
