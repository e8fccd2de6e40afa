using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace ZalneLix.UMS.Tools
{
    /// <summary>
    /// A legacy field-mapping template kept on disk as XML in a .tpl file: comma-separated column indexes for the
    /// users (and their user-roles as "role|effective|expiry" entries) and the roles.
    /// </summary>
    public class MappingTemplate
    {
        [XmlElement("UsersSchema")]
        public string _usersSchema;

        [XmlElement("RolesSchema")]
        public string _rolesSchema;

        [XmlElement("UsersRolesSchema")]
        public string _usersRolesSchema;

        [XmlElement("ReadFirstRow")]
        public bool _readFirstRow = false;

        public static MappingTemplate LoadTemplate(string fileName, string path)
        {
            return (MappingTemplate)TemplateFile.Load(typeof(MappingTemplate), fileName, path) ?? new MappingTemplate();
        }

        public void SaveTemplate(string fileName, string path)
        {
            TemplateFile.Save(this, fileName, path);
        }
    }

    /// <summary>
    /// An advanced field-mapping template kept on disk as XML in a .tpl file: target-to-source field pairs for the
    /// users, the roles and each user-role.
    /// </summary>
    public class MappingTemplateEx
    {
        public MappingTemplateEx()
        {
            ImportModes = new List<string>();
        }

        [XmlElement("UsersSchema")]
        public UsersSchema _usersSchema = new UsersSchema();

        [XmlElement("ReadFirstRow")]
        public bool _readFirstRow = false;

        [XmlElement("FieldsFromFile")]
        public string _fieldsFromFile;

        [XmlElement("RolesSchema")]
        public RolesSchema _rolesSchema = new RolesSchema();

        [XmlElement("UsersRolesSchema")]
        public UsersRolesSchema _usersRolesSchema = new UsersRolesSchema();

        [XmlElement("ImportModes")]
        public List<string> ImportModes;

        public static MappingTemplateEx LoadTemplate(string fileName, string path)
        {
            return (MappingTemplateEx)TemplateFile.Load(typeof(MappingTemplateEx), fileName, path) ?? new MappingTemplateEx();
        }

        public static MappingTemplateEx LoadTemplateFromString(string pXml)
        {
            XmlSerializer xnet = new XmlSerializer(typeof(MappingTemplateEx));
            using (TextReader reader = new StringReader(pXml))
            {
                return (MappingTemplateEx)xnet.Deserialize(reader);
            }
        }

        public void SaveTemplate(string fileName, string path)
        {
            TemplateFile.Save(this, fileName, path);
        }
    }

    /// <summary>
    /// A list of target-to-source field pairs shared by the users, roles and user-roles schemas.
    /// </summary>
    public class BaseSchema
    {
        public BaseSchema()
        {
            Items = new List<FieldItem>();
        }

        public List<FieldItem> Items { get; set; }

        public void AddItem(string TargetField, string SourceField)
        {
            if (!string.IsNullOrEmpty(TargetField) && !string.IsNullOrEmpty(SourceField))
                Items.Add(new FieldItem() { TargetField = TargetField, SourceField = SourceField });
        }

        /// <summary>
        /// The source field mapped to the target field (case ignored, first match), or null.
        /// </summary>
        public string GetByTargetField(string TargetField)
        {
            FieldItem res = Items.FirstOrDefault(x => string.Equals(x.TargetField, TargetField, StringComparison.OrdinalIgnoreCase));
            return res != null ? res.SourceField : null;
        }
    }

    /// <summary>
    /// The .tpl files of the mapping templates: [path][name].tpl under the web root.
    /// </summary>
    internal static class TemplateFile
    {
        internal static string FullPath(string fileName, string path)
        {
            return HttpContext.Current.Server.MapPath(path.TrimEnd('/') + "/" + fileName + ".tpl");
        }

        internal static object Load(Type type, string fileName, string path)
        {
            string fullPath = FullPath(fileName, path);
            if (!File.Exists(fullPath))
                return null;
            using (Stream stream = File.OpenRead(fullPath))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        internal static void Save(object template, string fileName, string path)
        {
            string fullPath = FullPath(fileName, path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            using (Stream stream = File.Create(fullPath))
            {
                new XmlSerializer(template.GetType()).Serialize(stream, template);
            }
        }
    }
}
