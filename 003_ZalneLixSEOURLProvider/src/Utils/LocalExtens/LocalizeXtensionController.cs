/*
 * Holds one portal's localization settings in a form that XmlSerializer reads and writes: an
 * on/off switch, the portal id, and a list of per-language page ids. The constructors set every id
 * to -1 and Languages to an empty list. XmlSerializer runs the parameterless constructor before
 * filling in the values it finds, so any value missing from the XML keeps these defaults and the
 * list is never null.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Utils.LocalExtens
{
    [Serializable()]
    public class LocalizeExtensionConfiguration
    {
        public LocalizeExtensionConfiguration()
        {
            Languages = new List<LocalizeExtensionConfigLanguage>();
            PortalId = -1;
            EnableLocalizeExtension = false;
        }

        public Int32 PortalId { get; set; }
        public Boolean EnableLocalizeExtension { get; set; }

        /// <summary>
        /// Serializes the list as a Languages element that contains one Language element per entry.
        /// </summary>
        [XmlArray("Languages")]
        [XmlArrayItem("Language", typeof(LocalizeExtensionConfigLanguage))]
        public List<LocalizeExtensionConfigLanguage> Languages { get; set; }
    }

    /// <summary>
    /// Describes one language, identified by its Language code, together with the tab ids of that
    /// language's special pages. Each tab id stays at -1 unless it is set.
    /// </summary>
    public class LocalizeExtensionConfigLanguage
    {
        public LocalizeExtensionConfigLanguage()
        {
            this.LoginTabId = -1;
            this.HomeTabId = -1;
            this.UserTabId = -1;
            this.RegisterTabId = -1;
            this.SplashTabId = -1;
            this.AfterLoginTabId = -1;
            this.AfterLogoutTabId = -1;
            this.AfterRegistrationTabId = -1;
        }

        public string Language { get; set; }

        public Int32 LoginTabId { get; set; }
        public Int32 HomeTabId { get; set; }
        public Int32 UserTabId { get; set; }
        public Int32 RegisterTabId { get; set; }
        public Int32 SplashTabId { get; set; }
        

        public Int32 AfterLoginTabId { get; set; }
        public Int32 AfterLogoutTabId { get; set; }
        public Int32 AfterRegistrationTabId { get; set; }
    }
}
