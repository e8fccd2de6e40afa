/*
 * Holds a list template's markup parts (header, item, alternate item, separator, footer, head
 * script) and a version number. It stores them as XML files with the .lpl extension under the
 * module's List templates folder. Load, save and delete resolve the file through GetTemplatePath,
 * which rejects names that resolve outside that folder. Saving copies the current file into a
 * Versions subfolder under the current version number, then increments the version, writes the new
 * XML and logs the change through UDMTemplateRepository. GetListTemplatesVersions and
 * LoadTemplateVersion read those backups back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Hosting;
using System.IO;
using System.Linq;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Users;




namespace ZalneLix.UDM_Pro.Components
{
    public class ListTemplate
    {
        /// <summary>
        /// A new template starts at 1; SaveTemplate names the backup with the value before
        /// incrementing and logs the value after.
        /// </summary>
        [XmlElement("Version")]
        public int Version = 1;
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

        /// <summary>
        /// Returns the full path, or null when the combined path escapes the base folder. Example:
        /// base C:\T with name ..\x.lpl resolves to C:\x.lpl, which fails the prefix check and
        /// gives null. Adding the trailing separator first keeps a sibling folder such as C:\T2
        /// from passing the case-insensitive prefix test.
        /// </summary>
        private static string GetTemplatePath(string baseFolder, string fileName)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(basePath + fileName);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Returns an empty default template (Version 1, blank parts) instead of null when the name
        /// is rejected or the file is missing.
        /// </summary>
        public static ListTemplate LoadTemplate(string fileName)
        {
            // Uses Contains rather than EndsWith, so a name with .lpl anywhere in it, such as
            // a.lpl.bak, gets no extension added.
            if (!fileName.Contains(".lpl")) fileName += ".lpl";

            var path = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/"), fileName);

            if (path == null || !File.Exists(path)) return new ListTemplate { };

            var x = new XmlSerializer(typeof(ListTemplate));
            // ReSharper disable once AssignNullToNotNullAttribute


            var stream = File.OpenRead(path);
            var instance = (ListTemplate)x.Deserialize(stream);
            stream.Close();

            return instance;
        }

        /// <summary>
        /// Throws ArgumentException for a name that resolves outside the base folder, and creates
        /// the folder and its Versions subfolder when absent. Because Version is incremented before
        /// serializing, the written XML carries the new number.
        /// </summary>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(".lpl")) fileName += ".lpl";

            var path = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/"), fileName);

            if (path == null) throw new ArgumentException("Invalid template file name.", "fileName");

            var directory = Path.GetDirectoryName(path);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Versions sits beside the template file; the version readers look under the List
            // root's Versions folder, and the two match when the name has no subfolder.
            var versionsDirectory = Path.Combine(directory, "Versions\\");

            if (!Directory.Exists(versionsDirectory))
            {
                Directory.CreateDirectory(versionsDirectory);
            }

            var backUpFile = fileName;

            // Always true after the extension step above. The backup is the bare file name, an
            // underscore and the current Version; for example, Contacts.lpl at Version 3 becomes
            // Versions\Contacts_3.lpl.
            if (backUpFile.Contains(".lpl"))
            {
                backUpFile = Path.GetFileNameWithoutExtension(backUpFile) + "_" + Version + ".lpl";
                var backUpPath = Path.Combine(versionsDirectory, backUpFile);
                // Removes any backup already holding this version number; on a first save no file
                // exists, so no backup is made.
                if (File.Exists(backUpPath))
                    File.Delete(backUpPath);
                if (File.Exists(path))
                    File.Copy(path, backUpPath, true);
            }


            // Incremented after the backup so the backup keeps the old number and the written file
            // and log entry get the new one.
            Version++;


            if (path != null)
            {

                // File.Create truncates an existing file, so earlier content survives only in the
                // Versions backup.
                var fs = File.Create(path);
                var x = new XmlSerializer(typeof(ListTemplate));
                // ReSharper disable once AssignNullToNotNullAttribute
                x.Serialize(fs, this);
                fs.Close();


            }

            UDMTemplateRepository UDM = new UDMTemplateRepository();
            // Logs the file name with its extension, the current user's ID and the new version
            // number.
            UDM.LogTemplateChange(fileName, ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().UserID, Version);


        }

        /// <summary>
        /// Deletes only the main template file, leaving its backups in Versions; a rejected name or
        /// a missing file is ignored silently.
        /// </summary>
        public static void DeleteTemplate(string fileName)
        {
            if (!fileName.Contains(".lpl")) fileName += ".lpl";
            var path = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/"), fileName);
            if (path != null && File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// Returns backup names whose file names start with templateName, newest creation time
        /// first, capped at Consts._MaxVersionsNumber. Each entry has the folder and .lpl removed,
        /// for example Contacts_3. The wildcard also matches other templates whose names begin with
        /// the same text.
        /// </summary>
        public static List<string> GetListTemplatesVersions(string templateName)
        {

            var path = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/");
            path = Path.Combine(path, "Versions\\");
            // GetDirectoryName on a path that ends in a separator yields the Versions folder
            // itself, which is what GetFiles searches.
            var directory = Path.GetDirectoryName(path);
            var TemplatesList = new List<string>();


            if (Directory.Exists(directory))
            {
                var files = Directory.GetFiles(directory, templateName + "*.lpl").OrderByDescending(f => new FileInfo(f).CreationTime).Take(Consts._MaxVersionsNumber).ToArray();
                foreach (var file in files)
                {

                    // Each returned file path begins with the separator-terminated path, so
                    // stripping it leaves only the file name.
                    TemplatesList.Add(file.Replace(path, "").Replace(".lpl", ""));
                }
            }

            return TemplatesList;

        }

        /// <summary>
        /// Expects a backup name such as those from GetListTemplatesVersions, and returns an empty
        /// default template when the name is rejected or the file is missing.
        /// </summary>
        public static ListTemplate LoadTemplateVersion(string fileName)
        {

            if (!fileName.Contains(".lpl")) fileName += ".lpl";

            var path = GetTemplatePath(HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/Versions\\"), fileName);

            if (path == null || !File.Exists(path)) return new ListTemplate { };

            var x = new XmlSerializer(typeof(ListTemplate));
            // ReSharper disable once AssignNullToNotNullAttribute


            var stream = File.OpenRead(path);
            var instance = (ListTemplate)x.Deserialize(stream);
            stream.Close();

            return instance;


        }

    }
}
