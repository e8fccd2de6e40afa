/*
 * Per-portal settings for the audio and picture modules, each kept as an XML file in the module
 * Config folder, named by module and portal ID (MyAudio0.xml or MyPix0.xml for portal 0).
 * LoadConfig first calls Utils.IntegrateModules for the portal, then either deserializes the file
 * or returns an instance holding the field defaults. SaveConfig replaces the file whole. Both
 * classes use root element Config, so the files differ only by name.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.Xml.Serialization;
using System.IO;
namespace ZalneLix.UserMediaComponents.Utilities
{
    #region AudioConfig

    /// <summary>
    /// The root element is named Config rather than after the class, so a file's root does not show
    /// which class wrote it.
    /// </summary>
    [XmlRoot("Config")]
    [Serializable]
    public class AudioConfig
    {
        /// <summary>
        /// These initializers apply when no file exists. XmlSerializer also keeps them for any
        /// element missing from an existing file.
        /// </summary>
        public int AudioLimit = 3;
        public bool ProfileUpload = true;
        public bool AutoPlay = false;

        /// <summary>
        /// Loads configuration of AUDIO Module
        /// </summary>
        public static AudioConfig LoadConfig(int portalID)
        {
            // Runs on every load, before the file is read, so the portal's integration step is
            // repeated even when settings already exist.
            Utils.IntegrateModules(portalID);            

            // Retrieve XML Config file for audio
            string configfile = HostingEnvironment.MapPath(Constants._path_Config + "MyAudio" + portalID + ".xml");

            //Determine if the file exists
            if (File.Exists(configfile))
            {
                XmlSerializer serial = new XmlSerializer(typeof(AudioConfig));
                Stream stream = File.OpenRead(configfile);
                AudioConfig Config = (AudioConfig)serial.Deserialize(stream);
                // The stream is closed only after deserializing, and the object is returned as
                // read, with no range checks on the values.
                stream.Close();

                //Return the Config file
                return Config;
            }
            else //If missing, return a new (blank) instance of AudioConfig
            {
                return new AudioConfig();
            }
        }



        /// <summary>
        /// Saves Config file when users saves settings for module
        /// </summary>
        public void SaveConfig(int portalID)
        {
            //Create the config file
            string configfile = HttpContext.Current.Server.MapPath(Constants._path_Config + "MyAudio" + portalID + ".xml");

            //Check for any existing file and delete it if found
            if (File.Exists(configfile))
            {
                // Any previous file for this portal is removed before the rewrite. The path is
                // mapped through HttpContext.Current, so unlike LoadConfig this needs a running
                // request.
                File.Delete(configfile);
            }

            //Create directory if check fails
            if (!Directory.Exists(Path.GetDirectoryName(configfile)))
            {
                // Creates the Config folder on first save, since File.Create needs an existing
                // directory.
                Directory.CreateDirectory(Path.GetDirectoryName(configfile));
            }
            Stream stream = File.Create(configfile);
            XmlSerializer serial = new XmlSerializer(typeof(AudioConfig));
            serial.Serialize(stream, this);
            stream.Close();
        }
    }

    #endregion

    #region PixConfig

    [XmlRoot("Config")]
    [Serializable]
    public class PixConfig
    {
        public int PhotoLimit = 3;
        public int PicWidth = 1024;
        public int PicHeight = 768;
        public int TumbWidth = 100;
        public int TumbHeight = 100;
        public int ResizeWidth = 640;
        public int ResizeHeight = 480;
        public bool ProfileUpload = true;        
        /// <summary>
        /// These two have no initializer, so a new or file-less config has both false.
        /// </summary>
        public bool Resize;
        public bool AllowTitles;

        /// <summary>
        /// Loads configuration of PIX Module
        /// </summary>
        public static PixConfig LoadConfig(int portalID)
        {
            // As with audio, the integration step runs for the portal before the picture settings
            // are read.
            Utils.IntegrateModules(portalID);

            // Retrieve XML Config file for pictures
            string configfile = HostingEnvironment.MapPath(Constants._path_Config + "MyPix" + portalID + ".xml");

            //Determine if the file exists
            if (File.Exists(configfile))
            {
                XmlSerializer serial = new XmlSerializer(typeof(PixConfig));
                Stream stream = File.OpenRead(configfile);
                PixConfig Config = (PixConfig)serial.Deserialize(stream);
                stream.Close();

                //Return the Config file
                return Config;
            }
            else //If missing, return a new (blank) instance of PixConfig
            {
                // Without a file, the field defaults above apply: limit 3, 1024x768 pictures,
                // 100x100 thumbnails and a 640x480 resize size.
                return new PixConfig();
            }
        }

        /// <summary>
        /// Saves Config file when users saves settings for module
        /// </summary>
        public void SaveConfig(int portalID)
        {
            //Create the config file
            string configfile = HttpContext.Current.Server.MapPath(Constants._path_Config + "MyPix" + portalID + ".xml");

            //Check for any existing file and delete it if found
            if (File.Exists(configfile))
            {
                // The old file is deleted first, and the whole object is then serialized to a new
                // file with the same name.
                File.Delete(configfile);
            }

            //Create directory if check fails
            if (!Directory.Exists(Path.GetDirectoryName(configfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configfile));
            }
            Stream stream = File.Create(configfile);
            XmlSerializer serial = new XmlSerializer(typeof(PixConfig));
            serial.Serialize(stream, this);
            stream.Close();
        }
    }

    #endregion
}
