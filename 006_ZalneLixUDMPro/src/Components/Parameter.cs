/*
 * Describes one named parameter of a ListSource, stored as XML attributes for name, value and
 * source, each defaulting to empty.
 */
using System.Xml.Serialization;

namespace ZalneLix.UDM_Pro.Components
{
    public class Parameter
    {
        [XmlAttribute("Name")]
        public string Name = string.Empty;
        [XmlAttribute("Value")]
        public string Value = string.Empty;
        [XmlAttribute("Source")]
        public string Source = string.Empty;
    }
}
