/*
 * Holds shared constants and BarTemplate, an XML-serialized template stored as a .bpl file in the
 * Bar template folder. BarTemplate loads, saves, deletes and lists these files. Saving first
 * copies the current file into a Versions subfolder under the current version number, then
 * increments Version, writes the new XML and logs the change. Version listing returns the newest
 * copies by creation time, capped at _MaxVersionsNumber, and LoadTemplateVersion reads one back by
 * the name that listing returns. All paths go through HostingEnvironment.MapPath, so these methods
 * need a hosted web application.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Users;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Values used as setting keys, file extensions and folder names must stay unchanged, because
    /// stored settings and files on disk refer to them.
    /// </summary>
    public class Consts
    {
        /// <summary>
        /// One extension per kind of template; loaders append it to a template name that does not
        /// already contain it.
        /// </summary>
        public const string _c_ListView_Template_Extension = ".lpl";
        public const string _c_DetailView_Template_Extension = ".dpl";
        public const string _c_PageView_Template_Extension = ".ppl";
        public const string _c_SP_TokenPrefix = "SP_";
        public const string _c_SiteDetailView_Template_Extension = ".spl";
        public const string _c_Bar_Template_Extension = ".bpl";
        public const string _c_Carousel_Template_Extension = ".cpl";
        public const string _c_Form_Template_Extension = ".fpl";

        /// <summary>
        /// Application-relative folders resolved with MapPath; each ends in a slash, so a file name
        /// can be appended directly.
        /// </summary>
        public const string _path_DetailTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/ProfileDetail/";
        public const string _path_ListTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/";
        public const string _path_PageTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Page/";
        public const string _path_SiteDetailTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/SiteDetail/";
        public const string _path_BarTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Bar/";

        public const string _path_CarouselTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Carousel/";

        public const string _path_FormTemplate = "~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/Form/";

        /// <summary>
        /// Subfolders relative to a template folder, using backslashes; _path_ImagesFolder takes
        /// one format argument in place of {0}.
        /// </summary>
        public const string _path_VersionsFolder = "Versions\\";
        public const string _path_ImagesFolder = "Images\\{0}\\";

        /// <summary>
        /// Caps how many copies GetBarTemplatesVersions lists; older copies stay on disk but are
        /// not returned.
        /// </summary>
        public const int _MaxVersionsNumber = 5;

        public const string _c_Sett_UserData = "UserData";
        public const string _c_Sett_ModuleId = "ModuleId";
        public const string _c_Sett_CategoryName = "CategoryName";
        public const string _c_Sett_MainTemplateName = "MainTemplateName";
        public const string _c_Sett_DataTemplateName = "DataTemplateName";
        public const string _c_Sett_SearchGridView = "SearchGridView";
        public const string _c_Sett_FilterTemplateName = "FilterTemplateName";
        public const string _c_Sett_DetailTemplateName = "DetailTemplateName";
        public const string _c_Sett_EditTemplateName = "EditTemplateName";
        public const string _c_Sett_CategoryListTemplateName = "CategoryListTemplateName";
        public const string _c_Sett_Category = "Category";
        public const string _c_Sett_EnableGoogleMaps = "EnableGoogleMaps";
        public const string _c_Sett_GoogleApi = "GoogleApi";
        public const string _c_Sett_MapTemplateName = "MapTemplateName";
        public const string _c_Sett_MapsLat = "MapsLat";
        public const string _c_Sett_MapsLng = "MapsLng";
        public const string _c_Sett_MapsInitial = "MapsInitial";
        public const string _c_Sett_MapsInitialLat = "MapsInitialLat";
        public const string _c_Sett_MapsInitialLng = "MapsInitialLng";
        public const string _c_Sett_MapsDownloadGeoForDnn = "MapsDownloadGeoForDnn";
        public const string _c_Sett_ShowEditBtn = "ShowEditBtn";
        public const string _c_Sett_ShowDetailBtn = "ShowDetailBtn";
        public const string _c_Sett_ShowGalleryBtn = "ShowGalleryBtn";
        public const string _c_Sett_GalleryTemplateName = "GalleryTemplateName";
        public const string _c_Sett_ShowGalleryTag = "ShowGalleryTag";
        public const string _c_Sett_GalleryTagTemplateName = "GalleryTagTemplateName";
        public const string _c_Sett_ShowFilesBtn = "ShowFilesBtn";
        public const string _c_Sett_FilesTemplateName = "FilesTemplateName";
        public const string _c_Sett_UsersRoleFilterName = "UsersRoleFilterName";

        public const string _c_Sett_ChkGoogleMaps = "CheckGoogleMaps";
        public const string _c_Sett_ChkShowSearch = "CheckShowSearch";
        public const string _c_Sett_ChkShowCategoryList = "CheckShowCategoryList";
        public const string _c_Sett_ChkPeople = "CheckPeople";
        public const string _c_Sett_ChkCompany = "CheckCompany";
        /// <summary>
        /// Unlike the _path_ constants, this is a site-rooted path with no leading ~, and the next
        /// two are relative folder paths with forward slashes.
        /// </summary>
        public const string _c_Sett_ExcelSchema = "/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/";
        public const string GalleryFolderPath = "ZalneLix.UDM_Pro/Gallery";
        public const string FilesFolderPath = "ZalneLix.UDM_Pro/Files";
        public const string _c_Sett_License = "ModuleLicense";
        public const string _path_ModuleCSS = "~/DesktopModules/ZalneLix.UDM_Pro/";

        public const string _c_UserProfile_Geolocation = "Geolocation";

        //general constants
        public const string _c_CommandType_StoredProcedure = "StoredProcedure";
        public const string _c_CommandType_Text = "Text";

        //sp tokens constants
        public const string _c_ParamSource_UrlData = "UrlData";
        public const string _c_ParamSource_PortalData = "PortalData";
        public const string _c_ParamSource_ProfileData = "ProfileData";
    }

    /// <summary>
    /// Each public field maps to an XML element of the same name, and a field missing from a file
    /// keeps its default here.
    /// </summary>
    public class BarTemplate
    {
        /// <summary>
        /// Starts at 1, names the backup copy made on save, and goes up by one on every save.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Version")]
        public int Version = 1;

        [System.Xml.Serialization.XmlElement("Header")]
        public string Header = string.Empty;

        [System.Xml.Serialization.XmlElement("Item")]
        public string Item = string.Empty;

        [System.Xml.Serialization.XmlElement("Footer")]
        public string Footer = string.Empty;

        [System.Xml.Serialization.XmlElement("IsFooter")]
        public bool IsFooter = false;

        [System.Xml.Serialization.XmlElement("HeadScript")]
        public string HeadScript = string.Empty;

        [System.Xml.Serialization.XmlElement("HeadScriptInject")]
        public string HeadScriptInject = string.Empty;

        /// <summary>
        /// Appends .bpl only if the name contains it nowhere; for example "Main" becomes "Main.bpl"
        /// in the Bar folder. A missing file yields a new default template instead of null.
        /// </summary>
        public static BarTemplate LoadTemplate(string fileName)
        {
            if (!fileName.Contains(Consts._c_Bar_Template_Extension))
            {
                fileName += Consts._c_Bar_Template_Extension;
            }
            string sPath = System.Web.Hosting.HostingEnvironment.MapPath(Consts._path_BarTemplate) + fileName;
            if (File.Exists(sPath))
            {
                System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(BarTemplate));
                System.IO.Stream file = System.IO.File.OpenRead(sPath);
                BarTemplate result;
                result = (BarTemplate)reader.Deserialize(file);
                file.Close();
                return result;
            }
            return new BarTemplate();
        }

        /// <summary>
        /// The order matters: the existing file is copied into Versions under the current Version
        /// before Version is incremented and the file is overwritten.
        /// </summary>
        public void SaveTemplate(string fileName)
        {
            if (!fileName.Contains(Consts._c_Bar_Template_Extension))
            {
                fileName += Consts._c_Bar_Template_Extension;
            }
            string sPath = System.Web.Hosting.HostingEnvironment.MapPath(Consts._path_BarTemplate) + fileName;
            // Creates the template folder and its Versions subfolder on first save.
            string fileDir = Path.GetDirectoryName(sPath);
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }
            string versionPath = Path.Combine(fileDir, Consts._path_VersionsFolder);
            if (!Directory.Exists(versionPath))
            {
                Directory.CreateDirectory(versionPath);
            }
            // This local variable shadows System.IO.File, which is why the calls below are fully
            // qualified.
            string File = fileName;
            if (File.Contains(Consts._c_Bar_Template_Extension))
            {
                // Example: "Main.bpl" with Version 3 gives Versions\Main_3.bpl, which receives the
                // file's contents as they were before this save.
                File = Path.GetFileNameWithoutExtension(File) + "_" + Version.ToString() + Consts._c_Bar_Template_Extension;
                string versionFilePath = Path.Combine(versionPath, File);
                // Any earlier copy with the same number is removed, so the latest save under that
                // number wins.
                if (System.IO.File.Exists(versionFilePath))
                    System.IO.File.Delete(versionFilePath);
                if (System.IO.File.Exists(sPath))
                {
                    System.IO.File.Copy(sPath, versionFilePath, true);

                }
            }
            // Incremented before serializing, so the written file carries the next number; 3
            // becomes 4, and the next save backs up as Main_4.
            Version++;
            if (sPath != null)
            {
                // File.Create truncates an existing file, so the whole template is rewritten.
                System.IO.FileStream file = System.IO.File.Create(sPath);
                System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(BarTemplate));
                reader.Serialize(file, this);
                file.Close();

            }
            var TemplateRepository = new UDMTemplateRepository();
            // Logs the file name with the current user's id and the new Version value.
            TemplateRepository.LogTemplateChange(fileName, UserController.Instance.GetCurrentUserInfo().UserID, Version);
        }

        /// <summary>
        /// Delete template as .bpl file.
        /// </summary>
        /// <param name="fileName">name of the template file to delete.</param>
        public static void DeleteTemplate(string fileName)
        {
            // A missing file is ignored, and any copies in Versions are left in place.
            if (!fileName.Contains(Consts._c_Bar_Template_Extension))
            {
                fileName += Consts._c_Bar_Template_Extension;
            }
            string sPath = System.Web.Hosting.HostingEnvironment.MapPath(Consts._path_BarTemplate) + fileName;
            if (File.Exists(sPath))
            {
                File.Delete(sPath);
            }
        }

        /// <summary>
        /// Returns template names without folder or extension. GetFiles searches only the top
        /// folder, so backup copies in Versions are never listed.
        /// </summary>
        public static List<string> GetBarTemplates()
        {
            string templateFileExtension = Consts._c_Bar_Template_Extension;

            string sPath = System.Web.Hosting.HostingEnvironment.MapPath(Consts._path_BarTemplate);
            // sPath ends in a slash, so GetDirectoryName gives the Bar folder itself.
            string templatesDir = System.IO.Path.GetDirectoryName(sPath);
            List<string> templatesList = new List<string>();
            if (Directory.Exists(templatesDir))
            {
                foreach (string file in Directory.GetFiles(templatesDir, "*" + templateFileExtension))
                {
                    // Example: "...\Bar\Main.bpl" becomes "Main"; Replace removes every ".bpl" in
                    // the path, not just the last one.
                    templatesList.Add(file.Replace(sPath, "").Replace(templateFileExtension, ""));
                }

            }

            return templatesList;
        }

        /// <summary>
        /// Matches files in Versions that start with templateName and end in .bpl, sorted newest
        /// first by creation time and limited to _MaxVersionsNumber.
        /// </summary>
        public static List<string> GetBarTemplatesVersions(string templateName)
        {
            string templateFileExtension = Consts._c_Bar_Template_Extension;

            string sPath = System.Web.Hosting.HostingEnvironment.MapPath(Consts._path_BarTemplate);
            string versionsPath = Path.Combine(sPath, Consts._path_VersionsFolder);
            // versionsPath ends in a backslash, so GetDirectoryName gives the Versions folder
            // itself.
            string templatesDir = System.IO.Path.GetDirectoryName(versionsPath);
            List<string> templatesList = new List<string>();
            if (Directory.Exists(templatesDir))
            {
                var versions = Directory.GetFiles(templatesDir, templateName + "*" + templateFileExtension)
                        .OrderByDescending(f => new FileInfo(f).CreationTime)
                        .Take(Consts._MaxVersionsNumber)
                        .ToArray();
                foreach (string file in versions)
                {
                    // Leaves names such as "Main_3", which LoadTemplateVersion accepts directly.
                    templatesList.Add(file.Replace(versionsPath, "").Replace(templateFileExtension, ""));
                }

            }

            return templatesList;
        }

        /// <summary>
        /// Reads a backup from Versions using the same extension rule as LoadTemplate, and returns
        /// a default template when the file is missing.
        /// </summary>
        public static BarTemplate LoadTemplateVersion(string fileName)
        {
            if (!fileName.Contains(Consts._c_Bar_Template_Extension))
            {
                fileName += Consts._c_Bar_Template_Extension;
            }
            string sPath = System.Web.Hosting.HostingEnvironment.MapPath(Consts._path_BarTemplate + Consts._path_VersionsFolder) + fileName;
            if (File.Exists(sPath))
            {
                System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(BarTemplate));
                System.IO.Stream file = System.IO.File.OpenRead(sPath);
                BarTemplate result;
                result = (BarTemplate)reader.Deserialize(file);
                file.Close();
                return result;
            }
            return new BarTemplate();
        }
    }
}
