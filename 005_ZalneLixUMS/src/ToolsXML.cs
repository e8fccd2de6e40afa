/*
 * Builds XML strings by hand from data readers, tables, rows, data sets, list controls and grid
 * check boxes. The row-based builders write one element per row with column values as attributes.
 * They escape the five XML special characters and afterwards rewrite quoted true/false values to
 * 1/0. The selection builders write one element per chosen item carrying a single key attribute.
 * They return an empty string rather than an empty root when nothing is chosen. Root, row and
 * column names are inserted as given, so they must already be valid XML names.
 */
using System;
using System.Text;
using System.Web;
using System.Data;
using System.Web.UI.WebControls;

using System.Xml.Serialization;
using System.Xml.Schema;


using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;

namespace ZalneLix.UMS
{
    /// <summary>
    /// Abstract with only static members, so it serves as a helper holder and is never
    /// instantiated.
    /// </summary>
    public abstract class ToolsXML
    {
        /// <summary>
        /// Reads the reader through to its end, so the caller cannot read those rows again.
        /// Example: columns UserID and Email with a row of 5 and "a&amp;b" give &lt;row UserID="5"
        /// Email="a&amp;amp;b"/&gt;.
        /// </summary>
        public static string BuildXmlFromDataReader(string rootName, string rowName, IDataReader dr)
        {
            StringBuilder str = new StringBuilder();
            str.Append("<" + rootName + ">");

            DataTable schemaTable = dr.GetSchemaTable();

            // Storing Header names into array
            string[] headerNames = new string[schemaTable.Rows.Count];
            // Schema rows come in column ordinal order, so headerNames[i] names field i in the
            // loop below.
            for (int i = 0; i < schemaTable.Rows.Count; i++)
            {
                headerNames[i] = schemaTable.Rows[i]["ColumnName"].ToString();
            }
            while (dr.Read())
            {
                str.Append("<" + rowName);
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    // The ampersand is escaped first so that the entities added afterwards are not
                    // escaped again.
                    str.Append(" " + headerNames[i] + "=\"" + dr.GetValue(i).ToString().Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;") + "\"");
                }
                str.Append("/>");
            }

            // XML Spec acceptes only "true" or "false".  Bool.ToString returns "True", so we
            // need a hack here to fix this.  This code could be better, but it works, and
            // system admins won't be noticing how it works
            str.Replace("\"true\"", "\"1\"");
            // These replacements run over the whole text, so a string field whose entire value is
            // true or false in one of these casings also becomes 1 or 0; values such as "true
            // story" are left alone.
            str.Replace("\"false\"", "\"0\"");
            str.Replace("\"True\"", "\"1\"");
            str.Replace("\"False\"", "\"0\"");
            str.Replace("\"TRUE\"", "\"1\"");
            str.Replace("\"FALSE\"", "\"0\"");

            str.Append("</" + rootName + ">");
            return str.ToString();
        }

        /// <summary>
        /// Only selected items are written. Example: items A (selected) and B give
        /// &lt;root&gt;&lt;row key="A" /&gt;&lt;/root&gt;, and no selection gives "".
        /// </summary>
        public static string BuildXmlValuesListSelected(string rootName, string rowName, string keyName, ListItemCollection list)
        {
            StringBuilder str = new StringBuilder();
            str.Append("<" + rootName + ">");

            foreach (ListItem item in list)
            {
                if (item.Selected)
                {
                    str.Append("<" + rowName + " " + keyName + "=\"" + item.Value.ToString() + "\" />");
                }
            }

            str.Append("</" + rootName + ">");
            // Equality with a bare root pair means no item was appended.
            if (str.ToString() == "<" + rootName + "></" + rootName + ">") { return ""; } else { return str.ToString(); }
        }

        /// <summary>
        /// Reads only the first table. When withoutAdmins is true, rows whose AdminOfPortal and
        /// AdminOfAnyPortal are both "N" are skipped; when false, every row is written.
        /// </summary>
        public static string BuildXmlAttributeValuesFromDataSet(string rootName, string rowName, string keyName, DataSet ds, bool withoutAdmins)
        {
            StringBuilder str = new StringBuilder();
            str.Append("<" + rootName + ">");

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                if (!withoutAdmins || !(item["AdminOfPortal"].ToString() == "N" && item["AdminOfAnyPortal"].ToString() == "N"))
                    str.Append("<" + rowName + " " + keyName + "=\"" + item[keyName].ToString() + "\" />");
            }
            str.Append("</" + rootName + ">");
            if (str.ToString() == "<" + rootName + "></" + rootName + ">") { return ""; } else { return str.ToString(); }
        }

        public static string BuildXmlFromDataTable(string rootName, DataTable dt)
        {
            return BuildXmlFromDataTable(rootName, dt, null);
        }

        public static string BuildXmlFromDataTable(string rootName, DataTable dt, string[] columns)
        {
            StringBuilder str = new StringBuilder();
            str.Append("<" + rootName + ">");

            // The row element takes the table's TableName, so the table must be named for the
            // output to be usable.
            string rwName = dt.TableName;
            if (columns == null)
            {
                // With no column list given, every column is written in table order.
                columns = new string[dt.Columns.Count];
                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i] = dt.Columns[i].ColumnName;
                }
            }

            foreach (DataRow dr in dt.Rows)
            {
                str.Append("<" + rwName);
                for (int i = 0; i < columns.Length; i++)
                {
                    string fieldValue = dr[columns[i]].ToString();
                    // The ampersand has to be replaced first; otherwise the ones added by the
                    // later entities would become "&amp;apos;" and similar.
                    fieldValue = fieldValue.Replace("&", "&amp;");
                    fieldValue = fieldValue.Replace("'", "&apos;");
                    fieldValue = fieldValue.Replace("\"", "&quot;");
                    fieldValue = fieldValue.Replace("<", "&lt;");
                    fieldValue = fieldValue.Replace(">", "&gt;");

                    // Spaces in column names become _x0020_, the XmlConvert encoding for a space,
                    // so "First Name" becomes First_x0020_Name; other characters are kept.
                    str.Append(" " + columns[i].Replace(" ", "_x0020_") + "=\"" + fieldValue + "\"");
                }
                str.Append("/>");
            }

            // XML Spec acceptes only "true" or "false".  Bool.ToString returns "True", so we
            // need a hack here to fix this.  This code could be better, but it works, and
            // system admins won't be noticing how it works
            str.Replace("\"true\"", "\"1\"");
            // Unlike the reader version, upper-case TRUE and FALSE are not rewritten here.
            str.Replace("\"false\"", "\"0\"");
            str.Replace("\"True\"", "\"1\"");
            str.Replace("\"False\"", "\"0\"");

            str.Append("</" + rootName + ">");
            return str.ToString();
        }

        /// <summary>
        /// Expects the check box as control index 1 of each row's first cell. DataKeys is read by
        /// item position, so the items and the keys must line up one to one.
        /// </summary>
        public static string BuildXmlValuesDataGridForChechBox(string rootName, string rowName, string keyName, DataGrid dataGrid)
        {
            StringBuilder str = new StringBuilder();
            str.Append("<" + rootName + ">");

            int index = 0;

            foreach (DataGridItem item in dataGrid.Items)
            {
                CheckBox cb = (CheckBox)item.Cells[0].Controls[1];
                if (cb.Checked)
                {
                    str.Append("<" + rowName + " " + keyName + "=\"" + dataGrid.DataKeys[index].ToString() + "\" />");
                }
                index++;
            }

            str.Append("</" + rootName + ">");
            if (str.ToString() == "<" + rootName + "></" + rootName + ">") { return ""; } else { return str.ToString(); }
        }

        /// <summary>
        /// Writes one child element per column instead of attributes, with column names used as tag
        /// names unchanged and no 1/0 rewriting. Example: Name "x&lt;y" gives
        /// &lt;root&gt;&lt;Name&gt;x&amp;lt;y&lt;/Name&gt;&lt;/root&gt;.
        /// </summary>
        public static string BuildXmlFromDataRow(string rootName, string rowName, DataRow dr)
        {
            StringBuilder str = new StringBuilder();
            str.Append("<" + rootName + ">");

            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                str.Append("<" + dr.Table.Columns[i].ColumnName + ">");
                string fieldValue = dr[i].ToString();
                fieldValue = fieldValue.Replace("&", "&amp;");
                fieldValue = fieldValue.Replace("'", "&apos;");
                fieldValue = fieldValue.Replace("\"", "&quot;");
                fieldValue = fieldValue.Replace("<", "&lt;");
                fieldValue = fieldValue.Replace(">", "&gt;");
                str.Append(fieldValue);
                str.Append("</" + dr.Table.Columns[i].ColumnName + ">");
            }
            str.Append("</" + rootName + ">");
            return str.ToString();
        }
    }
}
