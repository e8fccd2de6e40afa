/*
 * Stores a profile-detail display template as an XML file with the .dpl extension under the
 * module's Views/Templates/ProfileDetail folder, using XmlSerializer over the public fields.
 * LoadTemplate and LoadTemplateVersion read a file into an instance, or return a default instance
 * when the file is absent. SaveTemplate first copies the current file into a Versions subfolder as
 * name_Version.dpl, then increments Version, overwrites the file and logs the change through
 * UDMTemplateRepository. GetDetailTemplatesVersions lists those backups newest first, and its
 * results can be passed back to LoadTemplateVersion. Every method that takes a name appends .dpl
 * when missing and resolves the path through GetTemplatePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Serialization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;

namespace ZalneLix.UDM_Pro.Components
{
    public class DetailTemplate
    {

        /// <summary>
        /// Save counter written into the XML. A fresh instance starts at 1; SaveTemplate uses the
        /// current value to name the backup copy and then increments it before writing.
        /// </summary>
        [XmlElement("Version")]
        public int Version = 1;

        [XmlElement("ListSource")]
        public ListSource ListSource = new ListSource();

        /// <summary>
        /// XmlSerializer reads and writes the public fields, each as the element named in its
        /// XmlElement attribute. Fields whose element is absent from a file keep the defaults set
        /// here.
        /// </summary>
        [XmlElement("Header")]
        public string Header = string.Empty;

        [XmlElement("Item")]
        public string Item = string.Empty;

        [XmlElement("AlternateItem")]
        public string AlternateItem = string.Empty;

        [XmlElement("Separator")]
        public string Separator = string.Empty;

        [XmlElement("Footer")]
        public string Footer = string.Empty;

        [XmlElement("HeadScript")]
        public string HeadScript = string.Empty;

        [XmlElement("NoData")]
        public string NoData = string.Empty;

        [XmlElement("ShowProfileUser")]
        public bool ShowProfileUser = false;

        [XmlElement("UseCurrentLoggedUser")]
        public bool UseCurrentLoggedUser = false;

        [XmlElement("MetaTitle")]
        public string MetaTitle = string.Empty;

        [XmlElement("MetaKeywords")]
        public string MetaKeywords = string.Empty;

        [XmlElement("MetaDescription")]
        public string MetaDescription = string.Empty;

        /// <summary>
        /// Instanciates a new Template from a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static DetailTemplate LoadTemplate(string fileName)
        {

            // Contains rather than EndsWith is used, so any name holding ".dpl" anywhere is used
            // as is; otherwise "Main" becomes "Main.dpl".
            if (!fileName.Contains(".dpl"))
            {
                fileName = fileName + ".dpl";

            }
            // MapPath turns the app-relative folder into a physical path, and GetTemplatePath then
            // throws ArgumentException for names that resolve outside it.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/"), fileName);
            

            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                // Reached only when the file exists. A missing file falls through to a fresh
                // instance with default fields and Version 1, so callers never get null. Malformed
                // XML surfaces as an exception from Deserialize.
                XmlSerializer ser = new XmlSerializer(typeof(DetailTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                DetailTemplate temp = (DetailTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new DetailTemplate();
        }

        /// <summary>
        /// Saves a template to a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(".dpl"))
            {
                fileName = fileName + ".dpl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/"), fileName);
            // The directory is taken from the resolved path, so a name with a subfolder such as
            // "sub\Main" saves into that subfolder and gets its own Versions folder there.
            var dir = Path.GetDirectoryName(fullPathTemplate);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var versionPath = Path.Combine(dir, "Versions\\");
            if (!Directory.Exists(versionPath))
            {
                Directory.CreateDirectory(versionPath);
            }
            string Name = fileName;
            if (Name.Contains(".dpl"))
            {
                // The backup is named after the in-memory Version, not the one in the file on
                // disk. For example, saving "Main" from an object with Version 3 copies the
                // current Main.dpl to Versions\Main_3.dpl.
                Name = Path.GetFileNameWithoutExtension(Name) + "_" + Version.ToString() + ".dpl";
                var versionFilePath = Path.Combine(versionPath, Name);
                // An existing backup with the same number is deleted first, even when there is no
                // current file to copy in its place.
                if (File.Exists(versionFilePath))
                {
                    System.IO.File.Delete(versionFilePath);
                }

                // On the first save there is no file yet, so no backup is made.
                if (System.IO.File.Exists(fullPathTemplate))
                {
                    File.Copy(fullPathTemplate, versionFilePath, true);
                }

            }
            // Incremented before serializing, so the written file and the logged change both carry
            // the new number. In the example above both are 4, and the object keeps 4 for its next
            // save.
            Version += 1;

            if (fullPathTemplate != null)
            {
                // File.Create truncates an existing template, so the backup above must be taken
                // first or the previous content is lost.
                FileStream writer = System.IO.File.Create(fullPathTemplate);
                XmlSerializer ser = new XmlSerializer(typeof(DetailTemplate));
                ser.Serialize(writer, this);
                writer.Close();
            }
            UDMTemplateRepository repo = new UDMTemplateRepository();

            // The logged name includes the .dpl extension, and the user is the one the DNN user
            // controller reports as current.
            repo.LogTemplateChange(fileName, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, Version);




        }

        /// <summary>
        /// Deletes a template from a given file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void DeleteTemplate(string fileName)
        {

            if (!fileName.Contains(".dpl"))
            {
                fileName = fileName + ".dpl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/"), fileName);
            if (System.IO.File.Exists(fullPathTemplate))
            {
                System.IO.File.Delete(fullPathTemplate);
            }


        }

        /// <summary>
        /// Resolves fileName against folder and throws if the result ends up outside it. The base
        /// gets a trailing separator so the prefix test cannot match a sibling folder whose name
        /// merely starts the same. GetFullPath collapses ".." segments, so "..\x.dpl" resolves into
        /// the parent folder, fails the case-insensitive StartsWith test and throws
        /// ArgumentException.
        /// </summary>
        private static string GetTemplatePath(string folder, string fileName)
        {
            string basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(basePath + fileName);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The template name must refer to a file inside the template folder.", "fileName");
            }
            return fullPath;
        }

        public static List<string> GetDetailTemplates()
        {
            // For a path ending in a separator, GetDirectoryName returns that folder itself, and
            // the same string is later stripped from each full file path.
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                foreach (string file in Directory.GetFiles(dir, "*.dpl"))
                {
                    // Strips the folder prefix and every ".dpl" occurrence, giving names such as
                    // "Main" that LoadTemplate accepts. A missing folder gives an empty list.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".dpl", ""));
                }

            }
            return templates;

        }

        public static List<string> GetDetailTemplatesVersions(string templateName)
        {
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/");
            fullPathTemplate = Path.Combine(fullPathTemplate, "Versions\\");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                // The pattern matches backups whose names start with templateName. They are
                // ordered by creation time, newest first, and capped at Consts._MaxVersionsNumber
                // entries.
                foreach (string file in Directory.GetFiles(dir, templateName + "*.dpl").OrderByDescending(f => new FileInfo(f).CreationTime).Take(Consts._MaxVersionsNumber).ToArray())
                {
                    // Names come back without folder and extension, for example "Main_3", which is
                    // the form LoadTemplateVersion expects.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".dpl", ""));
                }

            }
            return templates;

        }

        public static DetailTemplate LoadTemplateVersion(string fileName)
        {
            if (!fileName.Contains(".dpl"))
            {
                fileName = fileName + ".dpl";

            }
            // Same resolution as LoadTemplate but rooted at the Versions folder, so "Main_3" loads
            // Versions\Main_3.dpl. A missing backup yields a default instance.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/Versions\\"), fileName);


            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                XmlSerializer ser = new XmlSerializer(typeof(DetailTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                DetailTemplate temp = (DetailTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new DetailTemplate();
        }

    }
}
