using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Serialization;
using ZalneLix.UMS_Pro.Tools;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// An export template: the columns to export (with their sources) and the custom table they may come from,
    /// kept as an XML file {name}.ept in the module's Templates/Export folder.
    /// </summary>
    [Serializable]
    public class ExportTemplate
    {
        public string CustomTableName { get; set; }

        public List<ExportField> ExportFields { get; set; }

        public void Save(string templateName)
        {
            string path = TemplatePath(templateName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream writer = File.Create(path))
            {
                new XmlSerializer(typeof(ExportTemplate)).Serialize(writer, this);
            }
        }

        public void DeleteExportTemplate(string templateName)
        {
            string path = TemplatePath(templateName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public List<string> GetAllExportTemplates()
        {
            string folder = HostingEnvironment.MapPath(Consts._path_Templates_Export);
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }
            return Directory.GetFiles(folder, "*.ept").Select(Path.GetFileNameWithoutExtension).OrderBy(q => q).ToList();
        }

        /// <summary>
        /// The template of that name, or null when there is none.
        /// </summary>
        public ExportTemplate GetExportTemplate(string templateName)
        {
            string path = TemplatePath(templateName);
            if (!File.Exists(path))
            {
                return null;
            }
            using (Stream reader = File.OpenRead(path))
            {
                return (ExportTemplate)new XmlSerializer(typeof(ExportTemplate)).Deserialize(reader);
            }
        }

        private static string TemplatePath(string templateName)
        {
            return Path.Combine(HostingEnvironment.MapPath(Consts._path_Templates_Export), Path.GetFileName(templateName) + ".ept");
        }
    }
}
