/*
 * Keeps form templates as XML files with the .fpl extension in the module's Views/Templates/Form
 * folder, serialized from the public fields with XmlSerializer. LoadTemplate reads one, returning
 * a default instance when the file is missing. SaveTemplate backs up the current file to
 * Versions\name_Version.fpl, increments Version, rewrites the file and records the change with
 * UDMTemplateRepository. GetFormTemplatesVersions lists those backups newest first, and
 * LoadTemplateVersion opens one by the returned name. All name-taking methods add .fpl when absent
 * and check the path with GetTemplatePath before touching the disk.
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
    public class FormTemplate
    {
        /// <summary>
        /// Bumped on every save. A new instance starts at 1, and the value before the bump names
        /// the backup copy.
        /// </summary>
        [XmlElement("Version")]

        public int Version = 1;

        [XmlElement("ListSource")]
        public ListSource ListSource = new ListSource();

        /// <summary>
        /// Each public field is one XML element with the name given in its attribute. An element
        /// missing from a file leaves the default set here, such as an empty string or false.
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

        [XmlElement("IsSearchResult")]
        public bool IsSearchResult = false;

        [XmlElement("DefaultFilterIds")]
        public string DefaultFilterIds = string.Empty;



        /// <summary>
        /// Instanciates a new Template from a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static FormTemplate LoadTemplate(string fileName)
        {

            // Any name that contains ".fpl" anywhere is taken as is; otherwise "Contact" becomes
            // "Contact.fpl".
            if (!fileName.Contains(".fpl"))
            {
                fileName = fileName + ".fpl";

            }
            // GetTemplatePath throws ArgumentException if the name resolves outside the Form
            // folder, for example through "..".
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/"), fileName);

            
            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                // Reached only for an existing file; otherwise the method returns a fresh
                // FormTemplate with defaults, never null. Malformed XML surfaces as an exception
                // from Deserialize.
                XmlSerializer ser = new XmlSerializer(typeof(FormTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                FormTemplate temp = (FormTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new FormTemplate();
        }

        /// <summary>
        /// Saves a template to a file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(".fpl"))
            {
                fileName = fileName + ".fpl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/"), fileName);
            // Taken from the resolved path, so a name with a subfolder writes into that subfolder,
            // with its own Versions folder beside it.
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
            if (Name.Contains(".fpl"))
            {
                // The backup name uses the Version held by this object. For example, with Version
                // 5, saving "Contact" copies the current Contact.fpl to Versions\Contact_5.fpl.
                Name = Path.GetFileNameWithoutExtension(Name) + "_" + Version.ToString() + ".fpl";
                var versionFilePath = Path.Combine(versionPath, Name);
                // A backup with that number is removed even when there is no current file to copy,
                // and the Copy below overwrites as well.
                if (File.Exists(versionFilePath))
                {
                    System.IO.File.Delete(versionFilePath);
                }

                // There is no current file on a first save, so nothing is backed up.
                if (System.IO.File.Exists(fullPathTemplate))
                {
                    File.Copy(fullPathTemplate, versionFilePath, true);
                }

            }
            // Bumped before writing, so the file and the log both hold the new number, 6 in the
            // example above.
            Version += 1;

            if (fullPathTemplate != null)
            {
                // Create truncates the existing file, which is why the backup must come first.
                FileStream writer = System.IO.File.Create(fullPathTemplate);
                XmlSerializer ser = new XmlSerializer(typeof(FormTemplate));
                ser.Serialize(writer, this);
                writer.Close();
            }
            UDMTemplateRepository repo = new UDMTemplateRepository();

            // Logs the name with its .fpl extension, the current user's ID and the new Version.
            repo.LogTemplateChange(fileName, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, Version);




        }

        /// <summary>
        /// Deletes a template from a given file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void DeleteTemplate(string fileName)
        {

            if (!fileName.Contains(".fpl"))
            {
                fileName = fileName + ".fpl";

            }
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/"), fileName);
            if (System.IO.File.Exists(fullPathTemplate))
            {
                System.IO.File.Delete(fullPathTemplate);
            }


        }

        /// <summary>
        /// Turns folder into an absolute path ending in a separator, combines it with fileName and
        /// normalizes the result; if that does not start with the base, ignoring case, it throws.
        /// The trailing separator keeps a sibling such as "FormX" from passing the prefix test, and
        /// "..\a.fpl" fails because it resolves to the parent folder.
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

        public static List<string> GetFormTemplates()
        {
            // GetDirectoryName on a path ending in a separator returns the folder itself, and the
            // same string is stripped from each file path below.
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                foreach (string file in Directory.GetFiles(dir, "*.fpl"))
                {
                    // Yields bare names like "Contact", without folder or extension. An absent
                    // folder gives an empty list.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".fpl", ""));
                }

            }
            return templates;

        }
        public static List<string> GetFormTemplatesVersions(string templateName)
        {
            string fullPathTemplate = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/");
            fullPathTemplate = Path.Combine(fullPathTemplate, "Versions\\");
            var dir = Path.GetDirectoryName(fullPathTemplate);

            List<string> templates = new List<string>();
            if (Directory.Exists(dir))
            {

                // Lists backups whose names start with templateName, sorted by creation time
                // newest first and limited to Consts._MaxVersionsNumber.
                foreach (string file in Directory.GetFiles(dir, templateName + "*.fpl").OrderByDescending(f => new FileInfo(f).CreationTime).Take(Consts._MaxVersionsNumber).ToArray())
                {
                    // Names such as "Contact_5" come back in the form LoadTemplateVersion accepts.
                    templates.Add(file.Replace(fullPathTemplate, "").Replace(".fpl", ""));
                }

            }
            return templates;

        }

        public static FormTemplate LoadTemplateVersion(string fileName)
        {
            if (!fileName.Contains(".fpl"))
            {
                fileName = fileName + ".fpl";

            }
            // Rooted at Form\Versions, so "Contact_5" opens Versions\Contact_5.fpl. A missing
            // backup yields a default instance.
            string fullPathTemplate = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/Versions\\"), fileName);


            // Try to open the file
            if (System.IO.File.Exists(fullPathTemplate))
            {
                XmlSerializer ser = new XmlSerializer(typeof(FormTemplate));
                Stream reader = System.IO.File.OpenRead(fullPathTemplate);
                FormTemplate temp = (FormTemplate)ser.Deserialize(reader);
                reader.Close();
                return temp;
            }



            // Return a new Template
            return new FormTemplate();
        }

    }
}
