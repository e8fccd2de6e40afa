using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace ZalneLix.UMS.Tools
{
    /// <summary>
    /// An export template (.ept file, XML): the columns of each field type per portal, their names in the
    /// export, their order and whether they are exported, and an external table to add.
    /// </summary>
    public class ExportTemplate
    {
        public List<ExportField> ExportFields = new List<ExportField>();

        public string CustomTableName;

        /// <summary>
        /// The template's file under the application's folder (the export task reads it on a thread of its own, where
        /// there is no request to map a virtual path).
        /// </summary>
        private static string filePath(string name)
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, (Consts._path_Templates_Export + name + ".ept").TrimStart('~', '/'));
        }

        /// <summary>
        /// The named template; an empty one when no file has that name.
        /// </summary>
        public static ExportTemplate Load(string name)
        {
            string path = filePath(name);
            if (!File.Exists(path))
                return new ExportTemplate();
            using (Stream stream = File.OpenRead(path))
            {
                return (ExportTemplate)new XmlSerializer(typeof(ExportTemplate)).Deserialize(stream);
            }
        }

        public void Save(string name)
        {
            string path = filePath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream stream = File.Create(path))
            {
                new XmlSerializer(typeof(ExportTemplate)).Serialize(stream, this);
            }
        }

        public List<ExportField> GetExportFields(int portalId, ExportFieldType type)
        {
            return ExportFields.Where(f => f.PortalID == portalId && f.Type == type).OrderBy(f => f.OrderID).ToList();
        }

        public ExportField GetExportField(int portalId, ExportFieldType type, string fieldName)
        {
            return ExportFields.FirstOrDefault(f => f.PortalID == portalId && f.Type == type && string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The table as the template exports it: its included fields, in their order, under their column
        /// names. A table whose type the template leaves unset is exported as it is.
        /// </summary>
        public DataTable ProcessTemplateOnDataTable(DataTable table, int portalId, ExportFieldType type)
        {
            List<ExportField> fields = GetExportFields(portalId, type);
            if (table == null || fields.Count == 0)
                return table;
            DataTable result = new DataTable(table.TableName);
            List<ExportField> included = new List<ExportField>();
            foreach (ExportField field in fields)
            {
                if (field.Incluted && table.Columns.Contains(field.FieldName))
                {
                    string columnName = string.IsNullOrEmpty(field.ColumnName) ? field.FieldName : field.ColumnName;
                    result.Columns.Add(columnName, table.Columns[field.FieldName].DataType);
                    included.Add(field);
                }
            }
            foreach (DataRow row in table.Rows)
            {
                DataRow newRow = result.NewRow();
                for (int i = 0; i < included.Count; i++)
                {
                    newRow[i] = row[included[i].FieldName];
                }
                result.Rows.Add(newRow);
            }
            return result;
        }
    }
}
