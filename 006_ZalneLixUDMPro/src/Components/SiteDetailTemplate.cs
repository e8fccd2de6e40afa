/*
 * Reads and writes site-detail templates as XML files with the .spl extension in the module's
 * Views/Templates/SiteDetail folder, serializing the public fields with XmlSerializer. A load
 * returns the deserialized file or, when it is missing, a default instance. A save keeps the
 * previous file as Versions\name_Version.spl, raises Version by one, rewrites the file and records
 * the change via UDMTemplateRepository. GetSiteDetailTemplatesVersions returns backup names,
 * newest first, that LoadTemplateVersion can open. Each name-based method appends .spl if absent
 * and resolves the path through GetTemplatePath, which refuses paths outside the target folder.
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
    public class SiteDetailTemplate
    {

        /// <summary>
        /// Save counter: 1 for a new instance. It is used as the backup suffix on save and then
        /// incremented.
        /// </summary>
        [XmlElement("Version")]
        public int Version = 1;

        [XmlElement("ListSource")]
        public ListSource ListSource = new ListSource();

        /// <summary>
        /// Each field becomes the XML element named in its attribute. A file lacking an element
        /// leaves the default assigned here.
        /// </summary>
        [XmlElement("Header")]
        public string Header = string.Empty;

        [XmlElement("EmailSubject")]
        public string EmailSubject = string.Empty;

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
        public static SiteDetailTemplate LoadTemplate(string fileName)
        {

            // ".spl" anywhere in the name counts; otherwise it is appended, so "Company" becomes
            // "Company.spl".
            if (!fileName.Contains(".spl"))
            {
                fileName = fileName + ".spl";

            }
            // Gets the physical folder from MapPath; GetTemplatePath throws ArgumentException for
            // names that resolve outside it.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/"), fileName);
            

            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                // Runs only when the file exists; otherwise a default SiteDetailTemplate comes
                // back, never null. Malformed XML throws from Deserialize.
                XmlSerializer ser = new XmlSerializer(typeof(SiteDetailTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                SiteDetailTemplate temp = (SiteDetailTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new SiteDetailTemplate();
        }

        /// <summary>
        /// Saves a template to a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(".spl"))
            {
                fileName = fileName + ".spl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/"), fileName);
            // Taken from the resolved path, so names with a subfolder keep their backups in a
            // Versions folder inside that subfolder.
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
            if (Name.Contains(".spl"))
            {
                // The suffix is this object's Version. For example, an instance at 7 saving
                // "Company" copies the current Company.spl to Versions\Company_7.spl.
                Name = Path.GetFileNameWithoutExtension(Name) + "_" + Version.ToString() + ".spl";
                var versionFilePath = Path.Combine(versionPath, Name);
                // An earlier backup with that number is deleted even if no current file exists to
                // replace it.
                if (File.Exists(versionFilePath))
                {
                    System.IO.File.Delete(versionFilePath);
                }

                // There is no current file on a first save, so no backup is made.
                if (System.IO.File.Exists(fullPathTemplate))
                {
                    File.Copy(fullPathTemplate, versionFilePath, true);
                }

            }
            // Raised before serializing, so both the new file and the log hold 8 in the example,
            // and the object is ready for its next save.
            Version += 1;

            if (fullPathTemplate != null)
            {
                // Create truncates the existing template, so the backup step must run first.
                FileStream writer = System.IO.File.Create(fullPathTemplate);
                XmlSerializer ser = new XmlSerializer(typeof(SiteDetailTemplate));
                ser.Serialize(writer, this);
                writer.Close();
            }
            UDMTemplateRepository repo = new UDMTemplateRepository();

            // The name is logged with its .spl extension, along with the current user's ID and the
            // new Version.
            repo.LogTemplateChange(fileName, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, Version);




        }

        /// <summary>
        /// Deletes a template from a given file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void DeleteTemplate(string fileName)
        {

            if (!fileName.Contains(".spl"))
            {
                fileName = fileName + ".spl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/"), fileName);
            if (System.IO.File.Exists(fullPathTemplate))
            {
                System.IO.File.Delete(fullPathTemplate);
            }


        }

        /// <summary>
        /// Normalizes folder to an absolute path with a trailing separator, appends fileName and
        /// normalizes again, collapsing "..". A result that does not start with the base, ignoring
        /// case, throws. Without the separator, a sibling like "SiteDetailX" would pass the prefix
        /// test; "..\a.spl" fails because it lands in the parent folder.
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

        public static List<string> GetSiteDetailTemplates()
        {
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/");
            // For a path ending in a separator, GetDirectoryName returns that folder, and the same
            // string is later stripped from each file path.
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                foreach (string file in Directory.GetFiles(dir, "*.spl"))
                {
                    // Leaves bare names such as "Company". An absent folder yields an empty list.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".spl", ""));
                }

            }
            return templates;

        }
        public static List<string> GetSiteDetailTemplatesVersions(string templateName)
        {
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/");
            fullPathTemplate = Path.Combine(fullPathTemplate, "Versions\\");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                // Returns backups whose names start with templateName, newest creation time first,
                // capped at Consts._MaxVersionsNumber.
                foreach (string file in Directory.GetFiles(dir, templateName + "*.spl").OrderByDescending(f => new FileInfo(f).CreationTime).Take(Consts._MaxVersionsNumber).ToArray())
                {
                    // Returned as, for example, "Company_7", the form LoadTemplateVersion accepts.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".spl", ""));
                }

            }
            return templates;

        }

        public static SiteDetailTemplate LoadTemplateVersion(string fileName)
        {
            if (!fileName.Contains(".spl"))
            {
                fileName = fileName + ".spl";

            }
            // Rooted in SiteDetail\Versions, so "Company_7" opens Versions\Company_7.spl. A
            // missing backup gives a default instance.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/Versions\\"), fileName);


            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                XmlSerializer ser = new XmlSerializer(typeof(SiteDetailTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                SiteDetailTemplate temp = (SiteDetailTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new SiteDetailTemplate();
        }

    }
}
