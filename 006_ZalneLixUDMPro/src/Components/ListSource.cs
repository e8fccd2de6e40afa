/*
 * Describes a list's data source for XML serialization: command text, command type held as a
 * string, and its Parameter entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZalneLix.UDM_Pro.Components
{
    public class ListSource
    {
        [XmlElement("CommandText")]
        public string CommandText = string.Empty;
        [XmlElement("CommandType")] 
        public string CommandType = string.Empty;
        public List<Parameter> Parameters = new List<Parameter>();
    }
}
