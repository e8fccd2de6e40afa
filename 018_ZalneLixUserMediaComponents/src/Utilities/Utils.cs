/*
 * Helpers for profile media: they check and convert video links into player addresses, read titles
 * out of encoded strings, look for the upload module and handler entries in the site's web.config,
 * move older per-module config.xml files into a shared config folder, and find the profile
 * property bound to a media data type. VideoConfig.LoadConfig calls IntegrateModules before it
 * reads its file, so a moved config is in place first. VideoItem pairs an ID with a display name
 * for a combobox.
 */
namespace ZalneLix.UserMediaComponents.Utilities
{
    using System;
    using System.Xml;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Web;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Entities.Profile;
    using System.Web.Hosting;
    using ZalneLix.UserMediaComponents;

    /// <summary>
    /// Video Class for handling videos in profile 
    /// </summary>    
    public static class Utils
    {
        /// <summary>
        /// The _module_folder_name
        /// </summary>
        public static string _module_folder_name = "ZalneLix.UserMediaComponents";

        /// <summary>
        /// The _cache_pix_name
        /// </summary>
        public static string _cache_pix_name = "MyVideoConfig";

        /// <summary>
        /// Data type for profile fields
        /// </summary>
        public const string DATATYPE_PHOTO_MYVIDEO = "MyVideo";

        /// <summary>
        /// The KEEPVID_URL
        /// </summary>
        public const string KEEPVID_URL = "http://megaupload.net/keepvid.php";

        /// <summary>
        /// Determines whether is a valid link to flv.
        /// </summary>
        /// <param name="strUrl">The STR URL.</param>
        /// <returns>
        /// 	<c>true</c> if [is valid internet FLV] [the specified STR URL]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidInternetFlv(string strUrl)
        {
            // strUrl must not be null, since ToLower would throw; the lower-case copy makes
            // scheme, extension and host checks ignore case, while strUrl keeps its own casing.
            string temp = strUrl.ToLower();
            if (temp == string.Empty)
            {
                return false;
            }
            else if (temp == "http://")
            {
                return false;
            }
            else if (temp.Length < 10)
            {
                // A string under 10 characters is too short to hold a scheme plus a host, so it is
                // rejected before the host checks.
                return false;
            }

            // After the empty, bare-scheme and short-length rejections above, only http links that
            // end in .flv or .swf or name a known host return true.
            if (!temp.StartsWith("http"))
            {
                // StartsWith("http") also lets https links through.
                return false;
            }            
            else if (temp.EndsWith(".flv") || temp.EndsWith(".swf"))
            {
                return true;
            }
            else if (temp.IndexOf("youtube.") > 0 ||
                temp.IndexOf("myspace.") > 0 ||
                temp.IndexOf("google.") > 0 ||
                temp.IndexOf("metacafe.") > 0 ||
                temp.IndexOf("break.") > 0 ||
                temp.IndexOf("ifilm.") > 0 ||
                temp.IndexOf("dailymotion.") > 0 ||
                temp.IndexOf("redtube.") > 0)
            {
                // Host names match as substrings anywhere after the first character, so a host
                // name in the path or query also passes; because temp starts with "http", position
                // 0 can never hold one.
                if (strUrl != string.Empty)
                {
                    return true;
                }
            }

            // Http links with neither a player extension nor a listed host end here.
            return false;
        }


        /// <summary>
        /// Checks the video.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="title">The title.</param>
        public static string CheckVideo(string url, string title)
        {
            // An unrecognised link returns this empty string, while a recognised host whose link
            // lacks the expected part returns null, so the two outcomes differ.
            string result = "";

            if (url.ToUpper().IndexOf("YOUTUBE.COM") > -1)
            {
                // Example: a link ending "watch?v=abc" splits into a part before '=' and "abc",
                // giving an embed address ending "/v/abc"; with no '=' the result is null.
                string[] urlParts = url.Split('=');
                if (urlParts.Length > 1)
                {
                    result = "http://www.youtube.com/v/" + urlParts[1];
                }
                else
                {
                    result = null;
                }
            }
            else if (url.ToUpper().IndexOf("GOOGLE.") > -1)
            {
                string[] urlParts;
                urlParts = url.Split('=');
                // The document ID is cut at the first '&': "docid=123&hl=en" splits on '=' to a
                // second part "123&hl", which is trimmed to "123".
                if (urlParts.Length > 1 && urlParts[1].IndexOf("&") > -1)
                {
                    urlParts[1] = urlParts[1].Substring(0, urlParts[1].IndexOf("&"));
                    result = "http://video.google.com/googleplayer.swf?docId=" + urlParts[1];
                }
                else if (urlParts.Length > 1 && urlParts[1] != null)
                {
                    result = "http://video.google.com/googleplayer.swf?docId=" + urlParts[1];
                }
                else
                {
                    result = null;
                }
            }
            else if (url.ToUpper().IndexOf("METACAFE.COM") > -1)
            {
                // Splitting on '/' puts the scheme at 0, an empty part at 1, the host at 2, a path
                // segment at 3 and the video ID at 4, so at least five parts are needed.
                string[] urlParts = url.Split('/');
                if (urlParts.Length > 4)
                {
                    result = "http://www.metacafe.com/fplayer/" + urlParts[4] + "/.swf";
                }
                else
                {
                    result = null;
                }

            }
            else if (url.ToUpper().IndexOf("STAGE6") > -1)
            {
                // The host test ignores case but "video/" is matched case-sensitively; splitting
                // from "video/" gives "video" then the ID, and the result is a tag plus ID, not a
                // URL.
                if (url.IndexOf("video/") > -1)
                {
                    string[] urlParts = url.Substring(url.IndexOf("video/")).Split('/');
                    result = "STAGE6|" + urlParts[1];
                }
                else
                {
                    result = null;
                }
            }
            else if (url.ToUpper().EndsWith(".FLV") || url.ToUpper().EndsWith(".SWF"))
            {
                // Direct player files are returned unchanged; host branches are tested first, so a
                // listed host's link ending in .flv takes that branch instead.
                result = url;
            }

            return result;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <param name="url">The url.</param>
        public static string GetTitle(string url)
        {
            // Decoding comes first so an encoded '|' or '=' is found; this needs a current HTTP
            // request.
            url = HttpContext.Current.Server.UrlDecode(url);
            if (url.Contains("|"))
            {
                // Only the text between the first and second '|' is returned, e.g. "x|My Clip"
                // gives "My Clip".
                return url.Split('|')[1];
            }
            else if (url.Contains("AudTit"))
            {
                // Adding 7 skips the length of "AudTit=", so "AudTit=Song" gives "Song"; the
                // vidTit branch works the same way.
                return url.Substring(url.IndexOf("AudTit=") + 7);
            }
            else if (url.Contains("vidTit"))
            {
                return url.Substring(url.IndexOf("vidTit=") + 7);
            }
            else
            {
                return "No title";
            }
        }

        /// <summary>
        /// Entrieses the in web config.
        /// </summary>
        /// <param name="entNumber">The ent number.</param>
        public static bool EntriesInWebConfig(int entNumber)
        {
            // web.config is loaded from disk on every call. entNumber 1 looks for the upload
            // module under httpModules, 2 looks for the progress handler under httpHandlers, and
            // any other value returns false.
            string path = HttpContext.Current.Server.MapPath("~/web.config");

            XmlDocument doc = new XmlDocument();
            doc.Load(path);


            // httpModules
            string xPath = "//system.web/httpModules/add[@type='ZalneLix.UMC.Telerik.Web.UI.RadUploadHttpModule']";


            string xPathHandler = "//system.web/httpHandlers/add[@type='ZalneLix.UMC.Telerik.Web.UI.RadUploadProgressHandler']";

            XmlNode node;

            switch (entNumber)
            {
                case 1:
                    node = doc.DocumentElement.SelectSingleNode(xPath);
                    if (node != null)
                    {
                        return true;
                    }

                    break;
                case 2:
                    node = doc.DocumentElement.SelectSingleNode(xPathHandler);
                    if (node != null)
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Integrates the modules.
        /// </summary>
        public static void IntegrateModules(int portalID)
        {
            // For each of three older module folders, config.xml is copied to the config folder as
            // a name prefix plus portal ID plus ".xml", e.g. "MyVideo0.xml" for portal 0. The
            // older folder is then deleted, so later calls find nothing to move.
            string modulePath = HttpContext.Current.Server.MapPath("~/DesktopModules/ZalneLix_MyPix/");
            string configPath = HttpContext.Current.Server.MapPath(Constants._path_Config);

            // The config folder must exist before File.Copy can write into it.
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }

            if (Directory.Exists(modulePath))
            {
                // An existing per-portal file is kept; File.Copy without overwrite would throw if
                // the target were present.
                if (!File.Exists(configPath + "MyPix" + portalID + ".xml"))
                {
                    if (File.Exists(modulePath + "config.xml"))
                    {
                        // copy to new folder
                        string path = modulePath + "config.xml";
                        File.Copy(path, configPath + "MyPix" + portalID + ".xml");
                    }
                }

                DirectoryInfo dir = new DirectoryInfo(modulePath);
                // The folder is emptied first because Directory.Delete without the recursive flag
                // throws on a non-empty directory.
                clearFolder(dir);

                Directory.Delete(modulePath);
            }

            modulePath = HttpContext.Current.Server.MapPath("~/DesktopModules/ZalneLix_MyVideo/");
            if (Directory.Exists(modulePath))
            {
                // The "MyVideo" prefix here matches the file name VideoConfig reads and writes.
                if (!File.Exists(configPath + DATATYPE_PHOTO_MYVIDEO + portalID + ".xml"))
                {
                    if (File.Exists(modulePath + "config.xml"))
                    {
                        // copy to new folder
                        string path = modulePath + "config.xml";
                        File.Copy(path, configPath + DATATYPE_PHOTO_MYVIDEO + portalID + ".xml");
                    }
                }

                DirectoryInfo dir = new DirectoryInfo(modulePath);
                clearFolder(dir);


                Directory.Delete(modulePath);
            }


            modulePath = HttpContext.Current.Server.MapPath("~/DesktopModules/ZalneLix_MyAudio/");
            if (Directory.Exists(modulePath))
            {
                // Audio settings move the same way, under the "MyAudio" prefix.
                if (!File.Exists(configPath + "MyAudio" + portalID + ".xml"))
                {
                    if (File.Exists(modulePath + "config.xml"))
                    {
                        // copy to new folder
                        string path = modulePath + "config.xml";
                        File.Copy(path, configPath + "MyAudio" + portalID + ".xml");
                    }
                }

                DirectoryInfo dir = new DirectoryInfo(modulePath);
                clearFolder(dir);

                Directory.Delete(modulePath);
            }
        }

        /// <summary>
        /// Clears the folder.
        /// </summary>
        /// <param name="directoryInfo">The directory info.</param>
        private static void clearFolder(DirectoryInfo directoryInfo)
        {
            // Top-level files are deleted one by one and subfolders recursively, leaving only the
            // empty folder itself for the caller to remove.
            foreach (FileInfo fi in directoryInfo.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in directoryInfo.GetDirectories())
            {
                di.Delete(true);
            }
        }
        /// <summary>
        /// Gets the propertyname for selected mediatype.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The propertyname.</returns>
        public static string GetPropertyName(int portalID, Constants.MediaType type)
        {
            // The enum member's name selects an entry in the "DataType" list, and each profile
            // property definition of the portal whose DataType equals that entry's ID matches. The
            // last match wins, and the result is empty when none matches.
            string _propertyName = string.Empty;
            ListController _listController = new ListController();
            ListEntryInfo _currentType = _listController.GetListEntryInfo("DataType", Enum.GetName(typeof(Constants.MediaType), type));

            ProfilePropertyDefinitionCollection _definitions = ProfileController.GetPropertyDefinitionsByPortal(portalID);

            foreach (ProfilePropertyDefinition definition in _definitions)
            {
                if (definition.DataType == _currentType.EntryID)
                {
                    _propertyName = definition.PropertyName;
                }
            }

            return _propertyName;
        }
    }

    /// <summary>
    /// contains the item and value for the combobox
    /// </summary>
    public class VideoItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoItem"/> class.
        /// </summary>
        /// <param name="itemID">The item ID.</param>
        /// <param name="itemName">Name of the item.</param>
        public VideoItem(int itemID, string itemName)
        {
            this.ItemID = itemID;
            this.Item = itemName;
        }

        /// <summary>
        /// Gets or sets the item ID.
        /// </summary>
        /// <value>The item ID.</value>
        public int ItemID { get; set; }

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        /// <value>The item.</value>
        public string Item { get; set; }
    }
}
