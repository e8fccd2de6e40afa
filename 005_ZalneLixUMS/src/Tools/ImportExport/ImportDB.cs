/*
 * Turns an import's stored settings into portal users and roles in three stages that share the
 * staging tables. Execute loads the settings and the task, ReadSource and MapRows produce a
 * DataSet of USER, ROLE and USER_ROLE tables, and Stage writes those rows and builds packages.
 * ImportPackage then reads the staged rows back package by package and calls importUser for each
 * one. Execute sets _expiryDate and _isTrial, and importing reads them, so calling ImportPackage
 * on a fresh instance means no expiry and trial mode until the license check clears it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using Microsoft.VisualBasic.FileIO;
using ZalneLix.ExtSrcMembershipImportLogic;
using ZalneLix.UMS.BLL;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools.Licensing;
using UserInfo = DotNetNuke.Entities.Users.UserInfo;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// The import engine. Execute reads the import's source (an XML backup, a CSV or XLSX sheet, an SQL query or
    /// LDAP), maps its rows through the import's mapping (legacy "LT" column indexes, advanced "AT" template or, with
    /// none, the column names), stages users, roles and user-roles in the Import* tables in packages, then
    /// ImportPackage imports the packages not yet imported: new users are created, existing ones get a suffixed
    /// copy, an update or are rejected, as the import says; each staged user row records N(ew), U(pdated) or
    /// R(ejected) with its log.
    /// </summary>
    public class ImportDB
    {
        /// <summary>
        /// Order matters: in a legacy mapping the n-th index of the U section fills the n-th name
        /// here, and any further indexes go to the portal's profile properties in turn.
        /// </summary>
        private static readonly string[] userFields = { "UserID", "UserName", "Email", "DisplayName", "Password" };
        /// <summary>
        /// The R section of a legacy mapping fills these names in order, and extra indexes are
        /// ignored.
        /// </summary>
        private static readonly string[] roleFields = { "RoleId", "RoleName", "RoleDesc", "IsPublic", "AutoAssignment" };

        /// <summary>
        /// Holds DBNull.Value until Execute copies the run's expiry date. importUser uses it only
        /// when it holds a DateTime, as the default expiry for the user-roles it adds.
        /// </summary>
        private object _expiryDate = DBNull.Value;
        /// <summary>
        /// Starts true, so imports are limited unless Execute passes a non-trial flag or
        /// ImportPackage finds a registered domain.
        /// </summary>
        private bool _isTrial = true;

        public void Execute(ImportDataInfo info)
        {
            ZalneLix_UMS_ImportsInfo imp = new ZalneLix_UMS_ImportsController().GetItem(info.ImportId);
            ZalneLix_UMS_TasksInfo task = new ZalneLix_UMS_TasksController().GetItem_ByImportId(info.ImportId);
            // A missing expiry date becomes DBNull.Value, which importUser later treats as
            // Null.NullDate.
            _expiryDate = info.UserLayerData.ExpirtyDate ?? DBNull.Value;
            _isTrial = info.IsTrial;
            if (!string.IsNullOrEmpty(imp.LDAPParameters))
            {
                // LDAPParameters holds at least three values separated by '|', passed in order to
                // ImportLDAPUsers; that import runs on its own, and nothing is staged or recorded
                // per user here.
                string[] ldap = imp.LDAPParameters.Split('|');
                new ImportLogic(DotNetNuke.Common.Globals.ApplicationMapPath + "\\DesktopModules\\ZalneLix.UMS\\").ImportLDAPUsers(ldap[0], ldap[1], ldap[2], imp.PortalId);
                return;
            }
            DataSet source = ReadSource(info, imp);
            // Stage must finish before ImportPackage, which reads back only what was staged and
            // packaged for the task's import.
            Stage(imp, source, info.PackageSize);
            ImportPackage(task.TaskId);
        }

        #region Reading the source

        /// <summary>
        /// The source as tables USER, ROLE and USER_ROLE whose columns carry the target field names.
        /// </summary>
        public DataSet ReadSource(ImportDataInfo info, ZalneLix_UMS_ImportsInfo imp)
        {
            // An SQL string takes priority over any uploaded file. The query runs against SQL
            // Server with the import's connection string, and all rows are loaded before the
            // connection closes.
            if (!string.IsNullOrEmpty(imp.SqlString))
            {
                ImportLogic logic = new ImportLogic(string.Empty);
                logic.ConnectionString = imp.ConnectionString;
                logic.SqlCommand = imp.SqlString;
                DataTable sqlRows = new DataTable();
                using (IDbConnection connection = logic.GetConnection(ImportLogic.DatabaseSource.MSSQLServer))
                {
                    connection.Open();
                    sqlRows.Load(logic.GetReader(connection));
                }
                // The column names become row 0, so the query goes through the same header-based
                // mapping as a sheet.
                return MapRows(rowsOf(sqlRows, true), imp);
            }
            // A missing FilePath gives an empty extension, which is read as an XLSX workbook, like
            // any extension other than .XML or .CSV.
            string ext = Path.GetExtension(info.FileData.FilePath ?? string.Empty).ToUpper();
            // An uploaded stream is preferred over the path, and it is rewound when seekable so
            // reading starts at its first byte.
            Stream stream = info.FileData.FileStream ?? File.OpenRead(info.FileData.FilePath);
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            if (ext == ".XML")
            {
                DataSet ds = new DataSet();
                // Only column names are translated, and the import's mapping is not applied to
                // XML. Table names stay as written in the file, while Stage looks for USER, ROLE
                // and USER_ROLE.
                ds.ReadXml(stream);
                foreach (DataTable t in ds.Tables)
                {
                    foreach (DataColumn c in t.Columns)
                    {
                        c.ColumnName = targetName(c.ColumnName);
                    }
                }
                return ds;
            }
            List<string[]> rows = ext == ".CSV" ? readCsv(stream) : readXlsx(stream);
            return MapRows(rows, imp);
        }

        private static List<string[]> readCsv(Stream stream)
        {
            List<string[]> rows = new List<string[]>();
            // Fields are split on commas with quotes honoured, so "Doe, J" stays one field; rows
            // may differ in length, which cell() tolerates.
            using (TextFieldParser reader = new TextFieldParser(stream))
            {
                reader.TextFieldType = FieldType.Delimited;
                reader.SetDelimiters(",");
                while (!reader.EndOfData)
                {
                    rows.Add(reader.ReadFields());
                }
            }
            return rows;
        }

        private static List<string[]> readXlsx(Stream stream)
        {
            List<string[]> rows = new List<string[]>();
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(stream, false))
            {
                // Only the first sheet in the workbook is read.
                Sheet sheet = doc.WorkbookPart.Workbook.Descendants<Sheet>().First();
                WorksheetPart wsPart = (WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id);
                // This is null for a workbook without shared strings, and shared-string cells then
                // keep their raw index text.
                SharedStringTablePart strings = doc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                foreach (Row row in wsPart.Worksheet.GetFirstChild<SheetData>().Elements<Row>())
                {
                    List<string> values = new List<string>();
                    foreach (Cell cell in row.Elements<Cell>())
                    {
                        int col = columnIndex(cell.CellReference);
                        // A file can leave empty cells out, so the row is padded with empty
                        // strings up to the cell's column: cells in columns A and C give ["a", "",
                        // "c"].
                        while (values.Count < col)
                        {
                            values.Add(string.Empty);
                        }
                        string value = cell.CellValue != null ? cell.CellValue.Text : (cell.InlineString != null ? cell.InlineString.InnerText : string.Empty);
                        if (cell.DataType != null && cell.DataType == CellValues.SharedString && strings != null)
                        {
                            // A shared-string cell's value is an index into the table, replaced
                            // here by the text it points to.
                            value = strings.SharedStringTable.ChildElements[Convert.ToInt32(value)].InnerText;
                        }
                        values.Add(value);
                    }
                    rows.Add(values.ToArray());
                }
            }
            return rows;
        }

        private static int columnIndex(string cellReference)
        {
            // Converts the letters of a reference to a zero-based column: "AB12" gives 1*26+2 =
            // 28, returned as 27, while "A1" gives 0, and a null or letterless reference also
            // gives 0.
            int index = 0;
            foreach (char c in cellReference ?? string.Empty)
            {
                if (!char.IsLetter(c))
                {
                    break;
                }
                index = index * 26 + (char.ToUpper(c) - 'A' + 1);
            }
            return Math.Max(index - 1, 0);
        }

        private static List<string[]> rowsOf(DataTable table, bool withHeader)
        {
            List<string[]> rows = new List<string[]>();
            if (withHeader)
            {
                rows.Add(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            }
            foreach (DataRow row in table.Rows)
            {
                rows.Add(row.ItemArray.Select(v => Convert.ToString(v)).ToArray());
            }
            return rows;
        }

        /// <summary>
        /// Maps sheet rows (the first one the header unless the import reads the first row as data) to the target
        /// fields.
        /// </summary>
        public DataSet MapRows(List<string[]> rows, ZalneLix_UMS_ImportsInfo imp)
        {
            DataSet ds = new DataSet();
            if (rows.Count == 0)
            {
                return ds;
            }
            string[] header = rows[0];
            // With ReadFirstRow the header row is also imported as data, but it still supplies the
            // names that the AT and fallback mappings look up.
            IEnumerable<string[]> data = imp.ReadFirstRow ? rows : rows.Skip(1);
            string schema = imp.MappingSchema ?? string.Empty;
            Dictionary<string, int> users = new Dictionary<string, int>();
            Dictionary<string, int> roles = new Dictionary<string, int>();
            List<int[]> userRoles = new List<int[]>();
            // AT mappings locate each source column by its exact header text. A header that is not
            // present gives index -1, which cell() turns into an empty value.
            if (imp.MappingType == "AT" && schema.Length > 0)
            {
                MappingTemplateEx templ = MappingTemplateEx.LoadTemplateFromString(schema);
                foreach (FieldItem item in templ._usersSchema.Items)
                {
                    users[item.TargetField] = Array.IndexOf(header, item.SourceField);
                }
                foreach (FieldItem item in templ._rolesSchema.Items)
                {
                    roles[item.TargetField] = Array.IndexOf(header, item.SourceField);
                }
                foreach (UsersRolesSchemaItems ur in templ._usersRolesSchema.UserRoles)
                {
                    // Each user-role entry becomes the column indexes of role, effective date and
                    // expiry date, the same shape as a legacy C item.
                    userRoles.Add(new int[] { Array.IndexOf(header, ur.GetByTargetField("UserRole")), Array.IndexOf(header, ur.GetByTargetField("EffectiveDate")), Array.IndexOf(header, ur.GetByTargetField("ExpiryDate")) });
                }
            }
            else if (schema.Length > 0)
            {
                // A legacy schema holds sections such as U(...), R(...) and C(...) with
                // comma-separated column indexes, and a missing section is skipped.
                string u = section(schema, "U"), r = section(schema, "R"), c = section(schema, "C");
                if (u != null)
                {
                    string[] idx = u.Split(',');
                    List<string> props = ProfileController.GetPropertyDefinitionsByPortal(imp.PortalId, false, false).Cast<ProfilePropertyDefinition>().Select(p => p.PropertyName).ToList();
                    for (int i = 0; i < idx.Length; i++)
                    {
                        // Example: U(2,0,5,-1,3,7) maps UserID to column 2, UserName to 0, Email
                        // to 5, DisplayName to -1 (always empty), Password to 3, and column 7 to
                        // the portal's first profile property; indexes beyond the property list
                        // are dropped.
                        string target = i < userFields.Length ? userFields[i] : (i - userFields.Length < props.Count ? props[i - userFields.Length] : null);
                        if (target != null)
                        {
                            // Convert.ToInt32 throws on a non-numeric index, which stops the whole
                            // import.
                            users[target] = Convert.ToInt32(idx[i]);
                        }
                    }
                }
                if (r != null)
                {
                    string[] idx = r.Split(',');
                    for (int i = 0; i < idx.Length && i < roleFields.Length; i++)
                    {
                        roles[roleFields[i]] = Convert.ToInt32(idx[i]);
                    }
                }
                if (c != null)
                {
                    foreach (string ur in c.Split(','))
                    {
                        // Each C item is "role|effective|expiry" column indexes, for example
                        // "4|5|6"; an item with fewer parts leaves the missing dates empty.
                        userRoles.Add(ur.Split('|').Select(v => Convert.ToInt32(v)).ToArray());
                    }
                }
            }
            else
            {
                for (int i = 0; i < header.Length; i++)
                {
                    // Without a schema the header names decide. Known names are normalised by
                    // targetName, and every other column, including RoleId, lands in the user
                    // table, where unknown names later become profile properties.
                    string target = targetName(header[i]);
                    if (Array.IndexOf(roleFields, target) >= 0 && target != "RoleId")
                    {
                        roles[target] = i;
                    }
                    else if (target == "RoleName")
                    {
                        roles[target] = i;
                    }
                    else
                    {
                        users[target] = i;
                    }
                }
                // When users are imported, a RoleName column is read as each user's role instead
                // of a role to create, and the role table is dropped: a row "jdoe, Editors" gives
                // user jdoe the role Editors.
                if ((imp.ImportMode & (int)ImportType.Users) != 0 && roles.ContainsKey("RoleName"))
                {
                    userRoles.Add(new int[] { roles["RoleName"], -1, -1 });
                    roles.Clear();
                }
            }
            // Tables are added only when mapped, so Stage checks for each table by name.
            if (users.Count > 0)
            {
                ds.Tables.Add(mapTable("USER", users, data));
            }
            if (roles.Count > 0)
            {
                ds.Tables.Add(mapTable("ROLE", roles, data));
            }
            // User-roles need the UserName column, because they are stored by user name and role
            // name, not by ids.
            if (userRoles.Count > 0 && users.ContainsKey("UserName"))
            {
                DataTable t = ds.Tables.Add("USER_ROLE");
                t.Columns.Add("UserName");
                t.Columns.Add("RoleName");
                t.Columns.Add("EffectiveDate");
                t.Columns.Add("ExpiryDate");
                foreach (string[] row in data)
                {
                    foreach (int[] ur in userRoles)
                    {
                        // One USER_ROLE row is made per data row and mapping whose role cell is
                        // not empty, so a user with two role columns gets two rows.
                        if (cell(row, ur[0]).Length > 0)
                        {
                            t.Rows.Add(cell(row, users["UserName"]), cell(row, ur[0]), cell(row, ur.Length > 1 ? ur[1] : -1), cell(row, ur.Length > 2 ? ur[2] : -1));
                        }
                    }
                }
            }
            return ds;
        }

        private static string section(string schema, string tag)
        {
            int start = schema.IndexOf(tag + "(");
            if (start < 0)
            {
                return null;
            }
            start += tag.Length + 1;
            // Takes the text from after "tag(" up to the next ')': for "U(0,1)R(2)" and tag R it
            // returns "2". A missing ')' makes Substring throw.
            return schema.Substring(start, schema.IndexOf(')', start) - start);
        }

        private static string cell(string[] row, int index)
        {
            // Out-of-range and negative indexes give an empty string, so short rows and unmapped
            // (-1) columns read as empty instead of throwing.
            return index >= 0 && index < row.Length ? (row[index] ?? string.Empty).Trim() : string.Empty;
        }

        private static DataTable mapTable(string name, Dictionary<string, int> map, IEnumerable<string[]> data)
        {
            DataTable t = new DataTable(name);
            foreach (string target in map.Keys)
            {
                t.Columns.Add(target);
            }
            foreach (string[] row in data)
            {
                // Keys and Values of an unchanged Dictionary enumerate in the same order, so each
                // value lines up with the column added for its key.
                t.Rows.Add(map.Values.Select(i => (object)cell(row, i)).ToArray());
            }
            return t;
        }

        /// <summary>
        /// A source column name as the target field it fills (the export's Username/Description/RoleID names).
        /// </summary>
        private static string targetName(string column)
        {
            // Matching ignores case, and names not listed here, such as profile property names,
            // pass through as written.
            switch (column.ToLower())
            {
                case "username": return "UserName";
                case "userid": return "UserID";
                case "email": return "Email";
                case "displayname": return "DisplayName";
                case "password": return "Password";
                case "rolename": return "RoleName";
                case "roleid": return "RoleId";
                case "description":
                case "roledesc": return "RoleDesc";
                case "ispublic": return "IsPublic";
                case "autoassignment": return "AutoAssignment";
                default: return column;
            }
        }

        #endregion

        #region Staging

        /// <summary>
        /// Writes the mapped rows to the Import* tables and splits the users into packages of packageSize.
        /// </summary>
        public void Stage(ZalneLix_UMS_ImportsInfo imp, DataSet source, int packageSize)
        {
            DataProvider dp = DataProvider.Instance();
            bool users = (imp.ImportMode & (int)ImportType.Users) != 0;
            // Roles are staged only when the import mode includes roles, and rows without a
            // RoleName are dropped.
            if ((imp.ImportMode & (int)ImportType.Roles) != 0 && source.Tables.Contains("ROLE"))
            {
                foreach (DataRow row in source.Tables["ROLE"].Rows)
                {
                    if (field(row, "RoleName").Length > 0)
                    {
                        // A missing or unparseable RoleId is stored as -1, and IsPublic and
                        // AutoAssignment are true only for 1, true or yes in any case.
                        dp.ZalneLix_UMS_ImportRolesAdd(-1, toInt(field(row, "RoleId")), imp.PortalId, field(row, "RoleName"), field(row, "RoleDesc"), 0, "N", 0, "N", 0, 0, toBool(field(row, "IsPublic")), toBool(field(row, "AutoAssignment")), imp.ImportId);
                    }
                }
            }
            if (users && source.Tables.Contains("USER"))
            {
                DataTable t = source.Tables["USER"];
                foreach (DataRow row in t.Rows)
                {
                    StringBuilder data = new StringBuilder();
                    // Each user's mapped fields are kept as XML, <USER><FIELD
                    // name="Email">...</FIELD></USER>, which importUser parses back; XmlWriter
                    // escapes characters such as & and <.
                    using (XmlWriter w = XmlWriter.Create(data, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    {
                        w.WriteStartElement("USER");
                        foreach (DataColumn c in t.Columns)
                        {
                            w.WriteStartElement("FIELD");
                            w.WriteAttributeString("name", c.ColumnName);
                            w.WriteString(Convert.ToString(row[c]));
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    // UserID becomes -1 when absent or non-numeric; the user name and the field
                    // XML are stored under the import's id.
                    dp.ZalneLix_UMS_ImportUsersAdd(toInt(field(row, "UserID")), field(row, "UserName"), data.ToString(), false, null, imp.ImportId, false, null);
                }
            }
            // User-roles are staged only when the import mode includes both users and user-roles.
            if (users && (imp.ImportMode & (int)ImportType.UserRoles) != 0 && source.Tables.Contains("USER_ROLE"))
            {
                foreach (DataRow row in source.Tables["USER_ROLE"].Rows)
                {
                    // Ids are -1 here because ImportPackage resolves the role by name and the user
                    // by user name; unparseable dates are stored as Null.NullDate.
                    dp.ZalneLix_UMS_ImportUserRolesAdd(-1, -1, -1, toDate(field(row, "ExpiryDate")), toDate(field(row, "EffectiveDate")), false, imp.ImportId, field(row, "RoleName"), field(row, "UserName"));
                }
            }
            // Packaging runs last so it sees every staged user, and a package size of zero or less
            // falls back to 500.
            dp.ZalneLix_UMS_CreatePackagesForImport(imp.ImportId, packageSize > 0 ? packageSize : 500);
        }

        private static string field(DataRow row, string name)
        {
            // A column the source did not map reads as an empty string, so optional fields need no
            // checks.
            return row.Table.Columns.Contains(name) ? Convert.ToString(row[name]).Trim() : string.Empty;
        }

        private static int toInt(string value)
        {
            int i;
            return int.TryParse(value, out i) ? i : -1;
        }

        private static bool toBool(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        private static DateTime toDate(string value)
        {
            DateTime d;
            return DateTime.TryParse(value, out d) ? d : Null.NullDate;
        }

        #endregion

        #region Importing packages

        /// <summary>
        /// Imports the task's roles and its packages not imported yet (a scheduled run goes on where the last one
        /// stopped); a disabled task's caller does not call it.
        /// </summary>
        public void ImportPackage(int taskId)
        {
            // A missing task ends the run with nothing imported and no error.
            ZalneLix_UMS_TasksInfo task = new ZalneLix_UMS_TasksController().GetItem(taskId);
            if (task == null)
            {
                return;
            }
            // The license check can only turn trial mode off; a registered domain lifts the limit
            // for the rest of this run.
            if (_isTrial)
            {
                _isTrial = !LicenseTools.IsAnyDomainRegistered();
            }
            ZalneLix_UMS_ImportsInfo imp = new ZalneLix_UMS_ImportsController().GetItem(task.ImportId);
            DataProvider dp = DataProvider.Instance();
            RoleController rc = new RoleController();
            // Roles are created first so that user-roles in the packages can find them by name. A
            // role whose name already exists is left as it is, and new roles get no role group
            // (-1).
            foreach (ZalneLix_UMS_ImportRolesInfo role in CBO.FillCollection(dp.ZalneLix_UMS_ImportRolesGet_byImportID(imp.ImportId), typeof(ZalneLix_UMS_ImportRolesInfo)).Cast<ZalneLix_UMS_ImportRolesInfo>().ToList())
            {
                if (rc.GetRoleByName(imp.PortalId, role.RoleName) == null)
                {
                    RoleInfo r = new RoleInfo();
                    r.PortalID = imp.PortalId;
                    r.RoleName = role.RoleName;
                    r.Description = role.Description;
                    r.IsPublic = role.IsPublic;
                    r.AutoAssignment = role.AutoAssignment;
                    r.RoleGroupID = -1;
                    rc.AddRole(r);
                }
            }
            int imported = 0;
            // Packages are handled in the order the provider returns them, and each is marked with
            // 1 and the current time after all its users are written back.
            foreach (ZalneLix_UMS_ImportPackagesInfo package in CBO.FillCollection(dp.ZalneLix_UMS_ImportPackagesGet_ByImportId(imp.ImportId, true), typeof(ZalneLix_UMS_ImportPackagesInfo)).Cast<ZalneLix_UMS_ImportPackagesInfo>().ToList())
            {
                // All user-roles of the package are loaded once, then filtered per user by user
                // name, ignoring case.
                List<ZalneLix_UMS_ImportUserRolesInfo> userRoles = CBO.FillCollection(dp.ZalneLix_UMS_ImportUserRolesGet_ByPackageId(package.PackageId), typeof(ZalneLix_UMS_ImportUserRolesInfo)).Cast<ZalneLix_UMS_ImportUserRolesInfo>().ToList();
                foreach (ZalneLix_UMS_ImportUsersInfo row in CBO.FillCollection(dp.ZalneLix_UMS_ImportUsersGet_ByPackageId(package.PackageId), typeof(ZalneLix_UMS_ImportUsersInfo)).Cast<ZalneLix_UMS_ImportUsersInfo>().ToList())
                {
                    // The limit counts users actually imported in this run, not rows seen; once it
                    // is reached, every later row is rejected with a trial note, including rows in
                    // later packages.
                    if (_isTrial && imported >= Consts.TRIAL_LIMIT)
                    {
                        row.UserImportInfo = "R";
                        row.CreateStatusLog = "Trial version: at most " + Consts.TRIAL_LIMIT + " users are imported.";
                    }
                    else
                    {
                        importUser(imp, row, userRoles.Where(ur => string.Equals(ur.Username, row.UserName, StringComparison.OrdinalIgnoreCase)), rc);
                    }
                    if (row.IsImported)
                    {
                        imported++;
                    }
                    // Each row's outcome is written back right after it is handled, so an
                    // interrupted run keeps the results of rows already processed.
                    dp.ZalneLix_UMS_ImportUsersUpdate(row.ImportUserId, row.IsImported, row.CreateStatusLog, row.IsUserExists, row.UserImportInfo);
                }
                dp.ZalneLix_UMS_ImportPackagesUpdate(package.PackageId, imp.ImportId, 1, DateTime.Now);
            }
        }

        private void importUser(ZalneLix_UMS_ImportsInfo imp, ZalneLix_UMS_ImportUsersInfo row, IEnumerable<ZalneLix_UMS_ImportUserRolesInfo> userRoles, RoleController rc)
        {
            // Field names match ignoring case, so "email" and "Email" in the staged XML are one
            // key, and a later duplicate overwrites an earlier one.
            Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(row.UserData);
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
            {
                fields[n.Attributes["name"].Value] = n.InnerText;
            }
            // The staged UserName column is used, not the UserName field inside the XML.
            string userName = row.UserName;
            string password = fields.ContainsKey("Password") ? fields["Password"] : string.Empty;
            UserInfo user = UserController.GetUserByName(imp.PortalId, userName);
            // Recorded before the duplicate rule runs, so a user imported under a suffixed name
            // still shows that the original existed.
            row.IsUserExists = user != null;
            bool update = false;
            if (user != null)
            {
                if (imp.HandlingDuplicates == "I" && !string.IsNullOrEmpty(imp.ImportWithSuffix))
                {
                    userName = userName + imp.ImportWithSuffix;
                    user = null;
                }
                else if (imp.ImportExistsUpdateUserData)
                {
                    update = true;
                }
                else
                {
                    row.UserImportInfo = "R";
                    row.CreateStatusLog = "User " + userName + " exists.";
                    return;
                }
            }
            // GenerateAll replaces every password and WhereMissing only empty ones; with
            // generation off, the file's password is used as it is.
            if (imp.GeneratePasswords && (imp.GeneratePasswordsType == (int)AutogeneratePasswordType.GenerateAll || (imp.GeneratePasswordsType == (int)AutogeneratePasswordType.WhereMissing && password.Length == 0)))
            {
                password = ImportLogic.GeneratePass(8);
            }
            if (!update)
            {
                user = new UserInfo();
                user.PortalID = imp.PortalId;
                user.Username = userName;
            }
            foreach (KeyValuePair<string, string> f in fields)
            {
                // With ImportNotEmptyProfileData, an update keeps existing values where the file's
                // field is empty, while new users take every field.
                if (update && imp.ImportNotEmptyProfileData && f.Value.Length == 0)
                {
                    continue;
                }
                switch (f.Key.ToLower())
                {
                    // Identity and password fields are handled outside this loop and are never
                    // copied as profile data.
                    case "userid":
                    case "username":
                    case "password":
                        break;
                    case "email": user.Email = f.Value; break;
                    case "displayname": user.DisplayName = f.Value; break;
                    // Any other field name is treated as a profile property name, set on the
                    // in-memory profile and saved by UpdateUserProfile below.
                    default: user.Profile.SetProfileProperty(f.Key, f.Value); break;
                }
            }
            if (update)
            {
                UserController.UpdateUser(imp.PortalId, user);
                ProfileController.UpdateUserProfile(user);
                if (imp.ImportExistsUpdate_PasswordUpdate && password.Length > 0)
                {
                    // The old password is passed as empty, and the password changes only when the
                    // update flag is set and a password is present or generated.
                    UserController.ChangePassword(user, string.Empty, password);
                }
                row.UserImportInfo = "U";
                row.CreateStatusLog = "Updated.";
            }
            else
            {
                user.Membership.Password = password;
                user.Membership.Approved = imp.Authorized;
                // On failure the status name becomes the log, and no roles are added.
                UserCreateStatus status = UserController.CreateUser(ref user);
                if (status != UserCreateStatus.Success)
                {
                    row.UserImportInfo = "R";
                    row.CreateStatusLog = status.ToString();
                    return;
                }
                ProfileController.UpdateUserProfile(user);
                row.UserImportInfo = "N";
                row.CreateStatusLog = "Created.";
            }
            row.UserId = user.UserID;
            row.IsImported = true;
            // The run's expiry date applies to user-roles without their own expiry and to the
            // additional roles; with no expiry date it is Null.NullDate.
            DateTime expiry = _expiryDate is DateTime ? (DateTime)_expiryDate : Null.NullDate;
            foreach (ZalneLix_UMS_ImportUserRolesInfo ur in userRoles)
            {
                RoleInfo role = rc.GetRoleByName(imp.PortalId, ur.RoleName);
                if (role != null)
                {
                    // A role name not found in the portal is skipped without a log entry.
                    rc.AddUserRole(imp.PortalId, user.UserID, role.RoleID, ur.EffectiveDate, ur.ExpiryDate != Null.NullDate ? ur.ExpiryDate : expiry);
                }
            }
            if (!string.IsNullOrEmpty(imp.AdditionalRolesXML))
            {
                XmlDocument roles = new XmlDocument();
                roles.LoadXml(imp.AdditionalRolesXML);
                foreach (XmlNode n in roles.SelectNodes("//ROLE"))
                {
                    // Every ROLE element at any depth adds a role by id, read from the RoleID
                    // attribute or else the element text, with no effective date; a non-numeric id
                    // throws and ends the import.
                    rc.AddUserRole(imp.PortalId, user.UserID, Convert.ToInt32(n.Attributes["RoleID"] != null ? n.Attributes["RoleID"].Value : n.InnerText), Null.NullDate, expiry);
                }
            }
        }

        #endregion
    }
}
