/*
 * Holds a field-mapping template and moves it between XML and .tpl files on the web server using
 * XmlSerializer. MappingTemplateEx bundles a users schema, a roles schema and a list of user-role
 * schemas, each built from BaseSchema's target/source field pairs. It also carries a first-row
 * flag, a field list taken from the file and a list of import mode strings. Templates load from a
 * mapped path or from an XML string, and save back to the mapped path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.UI.WebControls;
using System.Web;
using System.Xml.Serialization;
using System.Xml;

namespace ZalneLix.UMS_Pro.Components
{
    public class MappingTemplateEx
    {
        public MappingTemplateEx()
        {
            ImportModes = new List<string>();
        }

        /// <summary>
        /// The element names set by these attributes form the stored file format. Renaming a field
        /// is harmless, but changing an attribute name stops existing templates from reading back.
        /// </summary>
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

        /// <summary>
        /// XmlElement on a list writes each string as its own ImportModes element, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("ImportModes")]
        public List<string> ImportModes;

        public static MappingTemplateEx LoadTemplate(string fileName, string path)
        {
            // MapPath needs a current HTTP request; outside one, HttpContext.Current is null and
            // this line throws.
            string fullPath = HttpContext.Current.Server.MapPath(path + "/" + fileName + ".tpl");

            if (File.Exists(fullPath))
            {
                XmlSerializer xnet = new XmlSerializer(typeof(MappingTemplateEx));

                Stream stream = File.OpenRead(fullPath);
                MappingTemplateEx item = (MappingTemplateEx)xnet.Deserialize(stream);
                stream.Close();

                return item;
            }
            
            // A missing file yields an empty template rather than an error.
            return new MappingTemplateEx();
            
        }

        /// <summary>
        /// Malformed XML makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static MappingTemplateEx LoadTemplateFromString(string pXml)
        {
            MappingTemplateEx item;

            XmlSerializer xnet = new XmlSerializer(typeof(MappingTemplateEx));

            using (TextReader reader = new StringReader(pXml))
            {
                item = (MappingTemplateEx)xnet.Deserialize(reader);
            }

            return item;

        }

        public void SaveTemplate(string fileName, string path)
        {
            string fullPath = HttpContext.Current.Server.MapPath(path + "/" + fileName + ".tpl");

            if (File.Exists(fullPath))
            {
                // The old file is removed and the folder is created if missing, so saving also
                // works for a new template folder.
                File.Delete(fullPath);
            }

            if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            }

            Stream stream = File.Create(fullPath);
            XmlSerializer xnet = new XmlSerializer(typeof(ZalneLix.UMS_Pro.Components.MappingTemplateEx));
            xnet.Serialize(stream, this);
            stream.Close();
        }
    }

    public class BaseSchema
    {
        public BaseSchema()
        {
            Items = new List<FieldItem>();
        }

        public List<FieldItem> Items { get; set; }

        public void AddItem(string TargetField, string SourceField)
        {
            // Pairs with a null or empty side are skipped without notice. Both tests always run,
            // since & does not short-circuit.
            if(!string.IsNullOrEmpty(TargetField) & !string.IsNullOrEmpty(SourceField))
            Items.Add(new FieldItem(){ TargetField = TargetField, SourceField = SourceField });
        }

        public string GetByTargetField(string TargetField)
        {
            // Compares case-insensitively and returns the first match. For example, after
            // AddItem("Email", "Mail"), a lookup of "EMAIL" returns "Mail", and an unknown name
            // returns null. Neither the argument nor any stored TargetField may be null.
            FieldItem res = Items.FirstOrDefault(x => x.TargetField.ToLower() == TargetField.ToLower());
            if (res != null)
            {
                return res.SourceField;
            }

            return null;
        }
    }

    public class UsersSchema : BaseSchema
    {
        public UsersSchema()
        {
            Items = new List<FieldItem>();
        }
    }

    public class RolesSchema : BaseSchema
    {

        public RolesSchema()
        {
            Items = new List<FieldItem>();
        }
    }

    public class UsersRolesSchema
    {
        public UsersRolesSchema()
        {
            UserRoles = new List<UsersRolesSchemaItems>();
        }

        public List<UsersRolesSchemaItems> UserRoles { get; set; }
    }

    public class UsersRolesSchemaItems : BaseSchema
    {
        public UsersRolesSchemaItems()
        {
            Items = new List<FieldItem>();
        }
    }


    public class FieldItem
    {
        [XmlElement("TargetField")]
        public string TargetField { get; set; }
        [XmlElement("SourceField")]
        public string SourceField { get; set; }
    }
}
