/*
 * Stores carousel markup templates as XML files with a .cpl extension under the module's
 * Views/Templates/Carousel folder, and keeps older copies in a Versions subfolder beside them.
 * XmlSerializer maps the public fields of CarouselTemplate, including its list of
 * CarouselImageItem slides, to and from each file. Every static method turns the given name into a
 * mapped path and checks it with IsInsideFolder before reading or changing the disk. SaveTemplate
 * copies the current file into Versions before overwriting it. GetCarouselTemplatesVersions lists
 * those copies by names that LoadTemplateVersion accepts back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Serialization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// The object itself is the file format: each public field becomes an XML element of the given
    /// name, so renaming an XmlElement makes existing files load with that field left at its
    /// default.
    /// </summary>
    public class CarouselTemplate
    {
        /// <summary>
        /// Revision counter: SaveTemplate names the backup after the current value and then
        /// increments it, so a new template saved once is written with Version 2.
        /// </summary>
        [XmlElement("Version")]
        public int Version = 1;

        [XmlElement("Header")]
        public string Header = string.Empty;

        [XmlElement("Item")]
        public string Item = string.Empty;

        [XmlElement("Footer")]
        public string Footer = string.Empty;

        [XmlElement("HeadScript")]
        public string HeadScript = string.Empty;

        [XmlElement("HeadScriptInject")]
        public string HeadScriptInject = string.Empty;

        [XmlElement("NoData")]
        public string NoData = string.Empty;

        /// <summary>
        /// Serialized as an Images element that wraps one Image element per slide.
        /// </summary>
        [XmlArray("Images")]
        [XmlArrayItem("Image")]
        public List<CarouselImageItem> Images = new List<CarouselImageItem>();

        /// <summary>
        /// SaveTemplate fills this with a random number when it is empty and keeps it on later
        /// saves.
        /// </summary>
        [XmlElement("CarouselId")]
        public string CarouselId = string.Empty;

        public CarouselTemplate()
        {
        }
        #region XML Methods
        /// <summary>
        /// This method is designed to load a saved carousel template from a XML file
        /// </summary>
        /// <param name="fileName">Template file name to load</param>
        /// <returns>An object of type CarouselTemplate</returns>
        public static CarouselTemplate LoadTemplate(string fileName)
        {
            // A name that already contains .cpl anywhere is left as is; otherwise the extension is
            // appended, so Slider becomes Slider.cpl.
            if (!fileName.Contains(".cpl")) { fileName = fileName + ".cpl"; }
            string path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/") + fileName;
            // A path outside the carousel folder and a missing file both fall through to a blank
            // template instead of throwing.
            if (IsInsideFolder(path, HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/")) && File.Exists(path))
            {
                var serializer = new XmlSerializer(typeof(CarouselTemplate));
                Stream reader = File.OpenRead(path);
                var loadedTemplate = (CarouselTemplate)serializer.Deserialize(reader);
                reader.Close();
                return loadedTemplate;
            }

            return new CarouselTemplate();
        }

        /// <summary>
        /// This method is designed to save the template to an xml file.
        /// </summary>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(".cpl")) { fileName = fileName + ".cpl"; }
            string path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/") + fileName;
            // A save aimed outside the folder returns without writing, backing up or logging.
            if (!IsInsideFolder(path, HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/"))) { return; }
            string folder = Path.GetDirectoryName(path);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }


            //create version folder
            var versionFolder = Path.Combine(folder, "Versions\\");
            // Backups live in a Versions subfolder next to the live file.
            if (!Directory.Exists(versionFolder))
            {
                Directory.CreateDirectory(versionFolder);
            }
            var fileNameWithVersion = fileName;
            // The backup name comes from the version being replaced: Slider.cpl at Version 3
            // becomes Slider_3.cpl.
            if(fileNameWithVersion.Contains(".cpl")){ fileNameWithVersion = Path.GetFileNameWithoutExtension(fileNameWithVersion) + "_" + Version.ToString() + ".cpl"; }



            var versionFilePath = Path.Combine(versionFolder, fileNameWithVersion);
            // Any backup with the same name is removed first. The live file is then copied before
            // File.Create below truncates it. On the first save there is no live file, so no
            // backup is made.
            if (File.Exists(versionFilePath))
            {
                File.Delete(versionFilePath);
            }
            if (File.Exists(path))
            {
                File.Copy(path, versionFilePath, true);
            }
            //End create version folder

            Version++;
            // Random.Next excludes its upper bound, so the id has six or seven digits, from 100000
            // to 9999999.
            if (string.IsNullOrEmpty(this.CarouselId))
            {
                var r = new Random();
                this.CarouselId = r.Next(100000, 10000000).ToString();
            }
            if (path != null)
            {
                FileStream writer = File.Create(path);
                var serializer = new XmlSerializer(typeof(CarouselTemplate));
                serializer.Serialize(writer, this);
                writer.Close();
            }

            // Logs the incremented Version, which is the one now stored in the file, against the
            // current user's id.
            new UDMTemplateRepository().LogTemplateChange(fileName, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, Version);
        }

        /// <summary>
        /// Deletes only an existing .cpl inside the carousel folder; its backups in Versions are
        /// left in place.
        /// </summary>
        public static void DeleteTemplate(string fileName)
        {
            if (!fileName.Contains(".cpl")) { fileName = fileName + ".cpl"; }
            string path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/") + fileName;
            if (IsInsideFolder(path, HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/")) && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Returns bare template names with the mapped folder prefix and the extension stripped, so
        /// ...\Carousel\Slider.cpl gives Slider.
        /// </summary>
        public static List<string> GetCarouselTemplates()
        {
            string path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/");
            string folder = Path.GetDirectoryName(path);
            var templates = new List<string>();
            if (Directory.Exists(folder))
            {
                var items = Directory.GetFiles(folder, "*.cpl");
                foreach (var file in items)
                {
                    templates.Add(file.Replace(path, "").Replace(".cpl", ""));
                }
            }
            return templates;
        }

        public static List<string> GetCarouselTemplatesVersions(string templateName)
        {
            string path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/");
            path = Path.Combine(path, "Versions\\");
            string folder = Path.GetDirectoryName(path);
            var templates = new List<string>();
            if (Directory.Exists(folder))
            {
                // Matches every file whose name starts with templateName, orders them newest first
                // by creation time and keeps at most Consts._MaxVersionsNumber.
                var items = Directory.GetFiles(folder, templateName+"*.cpl").OrderByDescending(f => new FileInfo(f).CreationTime).Take(Consts._MaxVersionsNumber).ToArray();
                foreach (var file in items)
                {
                    // The returned names, such as Slider_3, are the form LoadTemplateVersion
                    // expects.
                    templates.Add(file.Replace(path, "").Replace(".cpl", ""));
                }
            }
            return templates;
        }

        public static CarouselTemplate LoadTemplateVersion(string fileName)
        {
            if (!fileName.Contains(".cpl")) { fileName = fileName + ".cpl"; }
            string path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/Versions\\") + fileName;
            // Same lookup as LoadTemplate, but confined to the Versions folder.
            if (IsInsideFolder(path, HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/Versions\\")) && File.Exists(path))
            {
                var serializer = new XmlSerializer(typeof(CarouselTemplate));
                Stream reader = File.OpenRead(path);
                var loadedTemplate = (CarouselTemplate)serializer.Deserialize(reader);
                reader.Close();
                return loadedTemplate;
            }

            return new CarouselTemplate();
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            var fullFolder = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder such as Carousel2 from passing as
            // inside Carousel.
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) { fullFolder += Path.DirectorySeparatorChar; }
            // GetFullPath resolves .. segments before the prefix comparison, which ignores case,
            // so a name like ..\x resolves outside the folder and gives false.
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }

    /// <summary>
    /// One slide of the carousel. XmlSerializer writes its read/write properties as elements; the
    /// get-only Str properties are computed and not stored.
    /// </summary>
    public class CarouselImageItem
    {
        public string ImageId { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string Url { get; set; }
        public int ViewOrder { get; set; }
        public bool Visible { get; set; }
        public bool Active { get; set; }
        public DateTime? DateStart { get; set; }
        public DateTime? DateStop { get; set; }
        public bool OpenLinkInNewBrowser { get; set; }
        /// <summary>
        /// Empty when DateStart is null; otherwise the date in the current culture's short format.
        /// </summary>
        public string DateStartStr
        {
            get
            {
                string val = string.Empty;
                if (this.DateStart.HasValue) { val = Convert.ToDateTime(this.DateStart).ToShortDateString(); }

                return val;
            }
        }

        /// <summary>
        /// Same formatting rule as DateStartStr, applied to DateStop.
        /// </summary>
        public string DateStopStr
        {
            get
            {
                string val = string.Empty;
                if (this.DateStop.HasValue) { val = Convert.ToDateTime(this.DateStop).ToShortDateString(); }

                return val;
            }
        }
    }
}
