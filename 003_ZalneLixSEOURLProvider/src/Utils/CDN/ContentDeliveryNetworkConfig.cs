/*
 * Holds CDN settings as serializable data. One class pairs a portal id with an on/off switch, and
 * the other pairs LookFor and SendTo texts written as XML elements of the same names.
 */
using System.Xml.Serialization;

namespace ZalneLix.SEO.URLProvider.Utils.CDN
{
    [System.Serializable]
    public class ContentDeliveryNetworkConfig
    {
        public ContentDeliveryNetworkConfig()
        {
            this.PortalId = -1;
            this.EnableCDN = false;
         
        }

        public int PortalId { get; set; }
        
        public bool EnableCDN { get; set; }

      

    }
    [System.Serializable]
    public class ContentDeliveryNetworkConfigRules
    {
        public ContentDeliveryNetworkConfigRules()
        {
            // Empty strings rather than null make XmlSerializer still write both elements when
            // they are unset.
            this.LookFor = string.Empty;
            this.SendTo = string.Empty;
        }
       
        [XmlElement("LookFor")]
        public string LookFor { get; set; }

        [XmlElement("SendTo")]
        public string SendTo { get; set; }
    }
}
