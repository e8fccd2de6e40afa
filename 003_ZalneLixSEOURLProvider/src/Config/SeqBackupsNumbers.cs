/*
 * Holds four integer counters, seoup, le, cp and oset, and saves or loads them as one file through
 * UtilsConfig.Serialize and Deserialize. A new instance starts with all four at zero.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Web;
using DotNetNuke.Entities.Host;

namespace ZalneLix.SEO.URLProvider.Config
{
    [Serializable]
    public class SeqBackupsNumbers
    {
        #region Constructors
        public SeqBackupsNumbers()
        {
            seoup = 0;
            le = 0;
            cp = 0;
            oset = 0;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Property seoup 
        /// </summary>
        public int seoup { get; set; }
        /// <summary>
        /// Property le 
        /// </summary>
        public int le { get; set; }
        /// <summary>
        /// Property cp 
        /// </summary>
        public int cp { get; set; }

        /// <summary>
        /// Property oset 
        /// </summary>
        public int oset { get; set; }
        public void SerializeBackups()
        {
            // Creates the module's Config folder under the application root when it is missing;
            // CreateDirectory also creates any missing parent folders.
            var basePath = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\";
            if (!Directory.Exists(basePath))
            {
                // Directory doesn't exist, then create it
                Directory.CreateDirectory(basePath);
            }
            string fileName = UtilsConfig.ReturnBackupNumbersFileName();
            UtilsConfig.Serialize(fileName, this);
        }
        public static SeqBackupsNumbers DeserializeBackups(SeqBackupsNumbers numbersBack)
        {
            var fileName = UtilsConfig.ReturnBackupNumbersFileName();
            // With no file, the argument comes back as it was passed, so the caller's starting
            // values stand.
            if (File.Exists(fileName))
            {
                numbersBack = (SeqBackupsNumbers)UtilsConfig.Deserialize(fileName, numbersBack);

            }
            return numbersBack;
        }
        #endregion
    }
}
