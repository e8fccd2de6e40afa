/*
 * Holds the settings and counters of a user export and writes the exported data. Export.Execute
 * runs the export task synchronously with the current request context, CreateRolesTable and
 * CreateProfileTable turn DotNetNuke collections into DataTables, and ApplyTemplate optionally
 * reshapes the three tables. CSVExport and ExcelUtils both build the roles table, apply the
 * template, write the users, user-roles and roles tables in that order, and count rows after the
 * template has run. CSV output comes back as in-memory buffers paired with file names, while the
 * Excel workbook is written straight to the given path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml.Serialization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Roles;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// Settings and results of one export run.
    /// </summary>
    public class ExportDataInfo
    {
        public int PortalID;
        public string PortalName;
        public string DirExport;
        public ImportExportFormat ImpExpFormat;
        public Guid FileGuid;
        public string FileName;
        public string TemplateName;
        public int ExportId;
        public bool ZipFile;
        public int PackageSize;
        public bool PackageDisabled;
        public string UsersIDs;
        public bool IsTrial;
        /// <summary>
        /// Initialised here, so a new settings object already has an empty results holder.
        /// </summary>
        public ExportResultsInfo Results = new ExportResultsInfo();
    }

    public class ExportResultsInfo
    {
        public int UsersExported;
        public int RolesExported;
        public int UserRolesExported;
        public long ZipSize;
    }

    /// <summary>
    /// The exporters' shared tables, and an export run at once on the calling thread.
    /// </summary>
    public class Export
    {
        private string _localResourceFile;

        public Export(string localResourceFile)
        {
            _localResourceFile = localResourceFile;
        }

        public void Execute(ExportDataInfo exportInfo)
        {
            ExportUsersTask task = new ExportUsersTask();
            // The task gets the current HttpContext, which is null outside a web request.
            task._context = HttpContext.Current;
            // DoWork runs on this thread and receives the settings as the first element of an
            // object array.
            task.DoWork(new object[] { exportInfo });
        }

        /// <summary>
        /// The column order here sets the order of each row's values below and of the columns in
        /// the CSV and Excel output, unless a template changes it.
        /// </summary>
        public static DataTable CreateRolesTable(ArrayList roles)
        {
            DataTable table = new DataTable("Roles");
            table.Columns.Add("RoleID", typeof(int));
            table.Columns.Add("PortalID", typeof(int));
            table.Columns.Add("RoleName", typeof(string));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("IsPublic", typeof(bool));
            table.Columns.Add("AutoAssignment", typeof(bool));
            foreach (RoleInfo role in roles)
            {
                table.Rows.Add(role.RoleID, role.PortalID, role.RoleName, role.Description, role.IsPublic, role.AutoAssignment);
            }
            return table;
        }

        public static DataTable CreateProfileTable(ProfilePropertyDefinitionCollection profiles)
        {
            DataTable table = new DataTable("Profiles");
            table.Columns.Add("PropertyDefinitionID", typeof(int));
            table.Columns.Add("PropertyCategory", typeof(string));
            table.Columns.Add("PropertyName", typeof(string));
            table.Columns.Add("DataType", typeof(int));
            table.Columns.Add("DefaultValue", typeof(string));
            table.Columns.Add("Required", typeof(bool));
            table.Columns.Add("ViewOrder", typeof(int));
            table.Columns.Add("Visible", typeof(bool));
            foreach (ProfilePropertyDefinition profile in profiles)
            {
                table.Rows.Add(profile.PropertyDefinitionId, profile.PropertyCategory, profile.PropertyName, profile.DataType, profile.DefaultValue, profile.Required, profile.ViewOrder, profile.Visible);
            }
            return table;
        }

        /// <summary>
        /// The users, user-roles and roles tables as the named template exports them.
        /// </summary>
        internal static DataTable[] ApplyTemplate(string templateName, int portalId, DataTable dtUsers, DataTable dtUsersRoles, DataTable dtRoles)
        {
            // With no template name the three tables come back unchanged, in users, user-roles,
            // roles order, which the exporters index as 0, 1 and 2.
            if (!string.IsNullOrEmpty(templateName))
            {
                ExportTemplate template = ExportTemplate.Load(templateName);
                dtUsers = template.ProcessTemplateOnDataTable(dtUsers, portalId, ExportFieldType.User);
                dtUsersRoles = template.ProcessTemplateOnDataTable(dtUsersRoles, portalId, ExportFieldType.UserRole);
                dtRoles = template.ProcessTemplateOnDataTable(dtRoles, portalId, ExportFieldType.Role);
            }
            return new DataTable[] { dtUsers, dtUsersRoles, dtRoles };
        }
    }

    /// <summary>
    /// CSV export: one file each for the users, their roles and the roles (header row, quoted values), handed
    /// back as buffers named [fileName]_Users.csv, _UsersRoles.csv and _Roles.csv.
    /// </summary>
    public class CSVExport : IExportUsers
    {
        public int UsersExported { get; set; }
        public int UserRolesExported { get; set; }
        public int RolesExported { get; set; }

        public void ExportUsersData(string fileName, DataTable dtUsers, DataTable dtUsersRoles, ArrayList arrRoles, ProfilePropertyDefinitionCollection profiles, int portalId, out object[] bufferFiles, out string[] files, string templateName, string cutomTableName)
        {
            // The template is applied before counting, so the counts are of the rows actually
            // written.
            DataTable[] tables = Export.ApplyTemplate(templateName, portalId, dtUsers, dtUsersRoles, Export.CreateRolesTable(arrRoles));
            string[] names = new string[] { "_Users.csv", "_UsersRoles.csv", "_Roles.csv" };
            bufferFiles = new object[tables.Length];
            files = new string[tables.Length];
            for (int i = 0; i < tables.Length; i++)
            {
                // GetBytes writes UTF-8 without a byte-order mark, and files[i] pairs with
                // bufferFiles[i]. For example, fileName "exp" gives exp_Users.csv,
                // exp_UsersRoles.csv and exp_Roles.csv.
                bufferFiles[i] = Encoding.UTF8.GetBytes(toCsv(tables[i]));
                files[i] = fileName + names[i];
            }
            UsersExported = tables[0].Rows.Count;
            UserRolesExported = tables[1].Rows.Count;
            RolesExported = tables[2].Rows.Count;
        }

        private static string toCsv(DataTable table)
        {
            StringBuilder csv = new StringBuilder();
            // Column names are quoted the same way as values, so every field in the file is
            // quoted.
            csv.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => quote(c.ColumnName)).ToArray()));
            foreach (DataRow row in table.Rows)
            {
                // DBNull values become empty quoted fields through Convert.ToString, and each row
                // ends with the platform newline added by AppendLine.
                csv.AppendLine(string.Join(",", row.ItemArray.Select(v => quote(Convert.ToString(v))).ToArray()));
            }
            return csv.ToString();
        }

        private static string quote(string value)
        {
            // Inner quotes are doubled, so He said "hi" is written as "He said ""hi"""; commas and
            // line breaks inside a value stay within the quotes.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>
    /// Excel export: a workbook at fileName with the sheets Users, UsersRoles and Roles (header row, text cells).
    /// </summary>
    public class ExcelUtils : IExportUsers
    {
        public int UsersExported { get; set; }
        public int UserRolesExported { get; set; }
        public int RolesExported { get; set; }

        public void ExportUsersData(string fileName, DataTable dtUsers, DataTable dtUsersRoles, ArrayList arrRoles, ProfilePropertyDefinitionCollection profiles, int portalId, out object[] bufferFiles, out string[] files, string templateName, string cutomTableName)
        {
            DataTable[] tables = Export.ApplyTemplate(templateName, portalId, dtUsers, dtUsersRoles, Export.CreateRolesTable(arrRoles));
            string[] sheetNames = new string[] { "Users", "UsersRoles", "Roles" };
            // The workbook is created at fileName, replacing any file already there, and is saved
            // and closed when the using block ends.
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                for (int i = 0; i < tables.Length; i++)
                {
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    // Row 1 of each sheet holds the column names, and data rows follow in table
                    // order.
                    sheetData.AppendChild(textRow(tables[i].Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                    foreach (DataRow row in tables[i].Rows)
                    {
                        sheetData.AppendChild(textRow(row.ItemArray.Select(v => Convert.ToString(v))));
                    }
                    // SheetId counts 1, 2, 3 in step with the table index, and the relationship id
                    // links the sheet entry to its worksheet part; without the Sheet entry the
                    // part does not appear as a tab.
                    sheets.AppendChild(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = (uint)(i + 1), Name = sheetNames[i] });
                }
                workbookPart.Workbook.Save();
            }
            // Nothing is returned in memory; the caller finds the output at fileName.
            bufferFiles = new object[0];
            files = new string[0];
            UsersExported = tables[0].Rows.Count;
            UserRolesExported = tables[1].Rows.Count;
            RolesExported = tables[2].Rows.Count;
        }

        private static Row textRow(IEnumerable<string> values)
        {
            Row row = new Row();
            foreach (string value in values)
            {
                // Every value is stored as an inline string, so numbers and dates appear as text
                // in Excel and no shared-string table is needed; a null value becomes empty text.
                row.AppendChild(new Cell() { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value ?? "")) });
            }
            return row;
        }
    }
}
