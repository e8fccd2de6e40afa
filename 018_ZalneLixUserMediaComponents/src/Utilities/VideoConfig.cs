/*
 * Keeps one portal's video player settings and stores them as XML in a file named "MyVideo" plus
 * the portal ID in the shared config folder. LoadConfig first runs Utils.IntegrateModules so an
 * older module's config.xml is moved into that file, then deserializes it or falls back to the
 * field defaults. SaveConfig rewrites the file from the current instance.
 */
namespace ZalneLix.UserMediaComponents.Utilities
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Hosting;
    using System.Xml.Serialization;
    using ZalneLix.UserMediaComponents;

    /// <summary>
    /// The root element must be named Config; public fields map to child elements, and a field
    /// absent from the file keeps its initializer value.
    /// </summary>
    [Serializable, XmlRoot("Config")]
    public class VideoConfig
    {
        public int WindowWidth = 320;

        public int WindowHeight = 240;

        public int VideoLimit = 3;

        public int TumbHeight = 100;

        public bool ProfileUpload = true;

        public string VideoQuality = "Medium";

        public bool AutoPlay = true;

        public bool Loop;

        /// <summary>
        /// Loads the config.
        /// </summary>
        public static VideoConfig LoadConfig(int portalID)
        {
            Utils.IntegrateModules(portalID);
            string strConfigFile = HostingEnvironment.MapPath(Constants._path_Config + "MyVideo" + portalID + ".xml");
            VideoConfig config;
            if (File.Exists(strConfigFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(VideoConfig));
                Stream str;
                str = File.OpenRead(strConfigFile);
                // XmlSerializer builds the object through the parameterless constructor, so the
                // defaults above fill any gaps.
                config = (VideoConfig)(serializer.Deserialize(str));
                str.Close();
                return config;
            }
            else
            {
                return new VideoConfig();
            }
        }

        /// <summary>
        /// Saves the config.
        /// </summary>
        public void SaveConfig(int portalID)
        {
            string strConfigFile = HttpContext.Current.Server.MapPath(Constants._path_Config + "MyVideo" + portalID + ".xml");
            if (File.Exists(strConfigFile))
            {
                // The old file is deleted and a new one is created, so no content from the earlier
                // file survives.
                File.Delete(strConfigFile);
            }

            if (!Directory.Exists(Path.GetDirectoryName(strConfigFile)))
            {
                // The folder is created if missing, since File.Create needs it to exist; this
                // method needs a current HTTP request for MapPath.
                Directory.CreateDirectory(Path.GetDirectoryName(strConfigFile));
            }

            FileStream fs;
            fs = File.Create(strConfigFile);
            XmlSerializer serializer = new XmlSerializer(typeof(VideoConfig));
            serializer.Serialize(fs, this);
            fs.Close();

        }
    }
}
