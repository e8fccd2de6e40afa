// Stand-in for DNN's XmlUtils: small helpers over XmlDocument nodes.
using System.Xml;

namespace DotNetNuke.Common.Utilities
{
    public class XmlUtils
    {
        public static XmlElement CreateElement(XmlDocument document, string nodeName, string nodeValue)
        {
            XmlElement element = document.CreateElement(nodeName);
            element.InnerText = nodeValue;
            return element;
        }

        public static XmlAttribute CreateAttribute(XmlDocument document, string propertyName, string propertyValue)
        {
            XmlAttribute attribute = document.CreateAttribute(propertyName);
            attribute.Value = propertyValue;
            return attribute;
        }

        /// <summary>The text of the named child node, or the default when there is none or it is empty.</summary>
        public static string GetNodeValue(XmlNode objNode, string nodeName, string defaultValue)
        {
            XmlNode child = objNode.SelectSingleNode(nodeName);
            return child == null || child.InnerText == string.Empty ? defaultValue : child.InnerText;
        }

        public static int GetNodeValueInt(XmlNode node, string nodeName, int defaultValue)
        {
            int value;
            return int.TryParse(GetNodeValue(node, nodeName, null), out value) ? value : defaultValue;
        }
    }
}
