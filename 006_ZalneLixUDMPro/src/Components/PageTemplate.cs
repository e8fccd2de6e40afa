/*
 * Persists page templates as XML files with the .ppl extension in the module's
 * Views/Templates/Page folder via XmlSerializer. Unlike the other template types here, this one
 * carries only Version and header, item, footer, head-script and no-data text, with no ListSource.
 * LoadTemplate and LoadTemplateVersion deserialize a file or fall back to a new default instance.
 * SaveTemplate copies the existing file into Versions\name_Version.ppl, increments Version,
 * overwrites the file and logs the change through UDMTemplateRepository. Names without .ppl get it
 * appended, and GetTemplatePath keeps each resolved path inside its folder.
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
    public class PageTemplate
    {
        /// <summary>
        /// Incremented by each SaveTemplate. It starts at 1 for a new instance, and its value
        /// before the increment names the backup file.
        /// </summary>
        [XmlElement("Version")]

        public int Version = 1;
        /// <summary>
        /// XmlSerializer maps each public field to the element named in its attribute. Elements
        /// missing from a file leave these defaults in place.
        /// </summary>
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
        /// Instanciates a new Template from a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static PageTemplate LoadTemplate(string fileName)
        {

            // A name containing ".ppl" anywhere is kept as is; otherwise "Home" becomes
            // "Home.ppl".
            if (!fileName.Contains(".ppl"))
            {
                fileName = fileName + ".ppl";

            }
            // GetTemplatePath throws ArgumentException for names that resolve outside the Page
            // folder.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/"), fileName);

            
            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                // Runs only for an existing file; otherwise a default PageTemplate is returned
                // instead of null. Malformed XML throws from Deserialize.
                XmlSerializer ser = new XmlSerializer(typeof(PageTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                PageTemplate temp = (PageTemplate)ser.Deserialize(reader);
                reader.Close();

                return temp;
            }



            // Return a new Template
            return new PageTemplate();
        }

        /// <summary>
        /// Saves a template to a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(".ppl"))
            {
                fileName = fileName + ".ppl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/"), fileName);
            // This is the directory of the resolved file, so a subfolder in the name gets its own
            // Versions folder.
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
            if (Name.Contains(".ppl"))
            {
                // For example, with Version 2, saving "Home" copies the current Home.ppl to
                // Versions\Home_2.ppl before the file is overwritten.
                Name = Path.GetFileNameWithoutExtension(Name) + "_" + Version.ToString() + ".ppl";
                var versionFilePath = Path.Combine(versionPath, Name);
                // Any earlier backup with the same number is deleted, even when there is no
                // current file to copy in its place.
                if (File.Exists(versionFilePath))
                {
                    System.IO.File.Delete(versionFilePath);
                }

                // A first save has no existing file, so no backup is written.
                if (System.IO.File.Exists(fullPathTemplate))
                {
                    File.Copy(fullPathTemplate, versionFilePath, true);
                }

            }
            // The increment happens before serializing, so the file and the log entry both record
            // 3 in the example.
            Version += 1;

            if (fullPathTemplate != null)
            {
                // Create truncates the file, so the copy above has to happen first.
                FileStream writer = System.IO.File.Create(fullPathTemplate);
                XmlSerializer ser = new XmlSerializer(typeof(PageTemplate));
                ser.Serialize(writer, this);
                writer.Close();
            }
            UDMTemplateRepository repo = new UDMTemplateRepository();

            // The logged name keeps its .ppl extension, and the user is the one the user
            // controller reports as current.
            repo.LogTemplateChange(fileName, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, Version);




        }

        /// <summary>
        /// Deletes a template from a given file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void DeleteTemplate(string fileName)
        {

            if (!fileName.Contains(".ppl"))
            {
                fileName = fileName + ".ppl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/"), fileName);
            if (System.IO.File.Exists(fullPathTemplate))
            {
                System.IO.File.Delete(fullPathTemplate);
            }


        }

        /// <summary>
        /// Builds an absolute base with a trailing separator, then normalizes the combined name
        /// with GetFullPath so ".." is collapsed. A result outside the base, compared without case,
        /// throws. The separator stops a folder like "PageX" from matching the "Page" prefix.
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

        public static List<string> GetPageTemplates()
        {
            // A path ending in a separator makes GetDirectoryName return the folder itself; that
            // string is stripped from each file path below.
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                foreach (string file in Directory.GetFiles(dir, "*.ppl"))
                {
                    // Removes the folder prefix and ".ppl", leaving names LoadTemplate accepts. A
                    // missing folder means an empty list.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".ppl", ""));
                }

            }
            return templates;

        }

        public static List<string> GetPageTemplatesVersions(string templateName)
        {
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/");
            fullPathTemplate = Path.Combine(fullPathTemplate, "Versions\\");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                // Returns backups starting with templateName, newest creation time first, at most
                // Consts._MaxVersionsNumber of them.
                foreach (string file in Directory.GetFiles(dir, templateName + "*.ppl").OrderByDescending(f => new FileInfo(f).CreationTime).Take(Consts._MaxVersionsNumber).ToArray())
                {
                    // Names such as "Home_2" are returned, ready for LoadTemplateVersion.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".ppl", ""));
                }

            }
            return templates;

        }

        public static PageTemplate LoadTemplateVersion(string fileName)
        {
            if (!fileName.Contains(".ppl"))
            {
                fileName = fileName + ".ppl";

            }
            // Resolves under Page\Versions, so "Home_2" loads Versions\Home_2.ppl. An absent file
            // gives a default instance.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/Versions\\"), fileName);


            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                XmlSerializer ser = new XmlSerializer(typeof(PageTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                PageTemplate temp = (PageTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new PageTemplate();
        }

    }
}
