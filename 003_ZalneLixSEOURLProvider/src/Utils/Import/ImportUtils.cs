using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.Import
{
    /// <summary>
    /// Helpers of the import screens: the upload folder, reading an Excel workbook (.xlsx) into
    /// tables, and making uploaded rule XML safe to hand to the import procedures.
    /// </summary>
    public static class ImportUtils
    {
        // An ampersand that does not start one of XML's own entities or a character reference.
        private static readonly Regex _bareAmpersand = new Regex("&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", RegexOptions.Compiled);

        /// <summary>
        /// The folder uploads are saved to (DesktopModules/ZalneLix.SEO.URLProvider/Import/),
        /// ending with a separator so that a file name can be appended.
        /// </summary>
        public static string ReturnImportFolder()
        {
            return UtilsConfig.ReturnImportFolder();
        }

        /// <summary>
        /// One table per worksheet, named as the sheet. The first row that has a value gives the
        /// column names (an empty or repeated name becomes "Column N"); every later row that has a
        /// value becomes a row of strings. Cells are placed by their reference, so empty cells
        /// keep the columns in line.
        /// </summary>
        public static List<DataTable> GetTablesFromXLSX(string fileName)
        {
            List<DataTable> tables = new List<DataTable>();
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                if (workbookPart == null || workbookPart.Workbook.Sheets == null)
                {
                    return tables;
                }

                List<string> sharedStrings = new List<string>();
                if (workbookPart.SharedStringTablePart != null)
                {
                    foreach (SharedStringItem item in workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>())
                    {
                        sharedStrings.Add(item.InnerText);
                    }
                }

                foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    // chart sheets have no cells
                    WorksheetPart worksheetPart = workbookPart.GetPartById(sheet.Id.Value) as WorksheetPart;
                    if (worksheetPart == null)
                    {
                        continue;
                    }
                    tables.Add(readWorksheet(sheet.Name.Value, worksheetPart, sharedStrings));
                }
            }
            return tables;
        }

        /// <summary>
        /// Escapes every ampersand that does not already start an entity, so that rule files
        /// with plain query strings ("?tabid=1&amp;ctl=Login") parse as XML. Text that is already
        /// well-formed XML comes back unchanged.
        /// </summary>
        public static string ReplaceEntities(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return _bareAmpersand.Replace(text, "&amp;");
        }

        #region Private Methods

        private static DataTable readWorksheet(string sheetName, WorksheetPart worksheetPart, List<string> sharedStrings)
        {
            DataTable table = new DataTable(sheetName);
            bool headerRead = false;

            foreach (Row row in worksheetPart.Worksheet.Descendants<Row>())
            {
                Dictionary<int, string> values = new Dictionary<int, string>();
                int position = 0;
                foreach (Cell cell in row.Elements<Cell>())
                {
                    int column = (cell.CellReference != null) ? columnIndex(cell.CellReference.Value) : position;
                    position = column + 1;
                    string value = cellText(cell, sharedStrings);
                    if (!string.IsNullOrEmpty(value))
                    {
                        values[column] = value;
                    }
                }
                if (values.Count == 0)
                {
                    continue;
                }

                if (!headerRead)
                {
                    int lastColumn = values.Keys.Max();
                    for (int i = 0; i <= lastColumn; i++)
                    {
                        string name = values.ContainsKey(i) ? values[i].Trim() : "";
                        if (name.Length == 0 || table.Columns.Contains(name))
                        {
                            name = uniqueColumnName(table, i);
                        }
                        table.Columns.Add(name, typeof(string));
                    }
                    headerRead = true;
                    continue;
                }

                // Values right of the last named column get columns of their own.
                int maxColumn = values.Keys.Max();
                while (table.Columns.Count <= maxColumn)
                {
                    table.Columns.Add(uniqueColumnName(table, table.Columns.Count), typeof(string));
                }

                DataRow dataRow = table.NewRow();
                foreach (KeyValuePair<int, string> value in values)
                {
                    dataRow[value.Key] = value.Value;
                }
                table.Rows.Add(dataRow);
            }

            table.AcceptChanges();
            return table;
        }

        private static string uniqueColumnName(DataTable table, int index)
        {
            string name = "Column " + (index + 1);
            int suffix = 2;
            while (table.Columns.Contains(name))
            {
                name = "Column " + (index + 1) + "_" + suffix;
                suffix++;
            }
            return name;
        }

        /// <summary>
        /// Zero-based column of a reference such as "C12" (2) or "AA3" (26).
        /// </summary>
        private static int columnIndex(string cellReference)
        {
            int index = 0;
            foreach (char c in cellReference.ToUpperInvariant())
            {
                if (c < 'A' || c > 'Z')
                {
                    break;
                }
                index = index * 26 + (c - 'A' + 1);
            }
            return index - 1;
        }

        private static string cellText(Cell cell, List<string> sharedStrings)
        {
            if (cell.DataType != null)
            {
                if (cell.DataType.Value == CellValues.SharedString)
                {
                    int stringIndex;
                    if (cell.CellValue != null
                        && int.TryParse(cell.CellValue.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out stringIndex)
                        && stringIndex >= 0 && stringIndex < sharedStrings.Count)
                    {
                        return sharedStrings[stringIndex];
                    }
                    return "";
                }
                if (cell.DataType.Value == CellValues.InlineString)
                {
                    return (cell.InlineString != null) ? cell.InlineString.InnerText : "";
                }
                if (cell.DataType.Value == CellValues.Boolean)
                {
                    return (cell.CellValue != null && cell.CellValue.Text == "1") ? "TRUE" : "FALSE";
                }
            }
            // numbers, formula results and plain strings are kept as stored
            return (cell.CellValue != null) ? cell.CellValue.Text : "";
        }

        #endregion
    }
}
