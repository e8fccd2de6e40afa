using System.Data;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ZalneLix.UDM.Utils
{
    /// <summary>
    /// Writes a table to an Excel workbook (xlsx) through the Open XML SDK.
    /// </summary>
    public class ExcelUtils
    {
        /// <summary>
        /// Writes the table to the file: one sheet, a heading row of the columns' captions, then a
        /// row a record, every cell as text. Hands back the file's bytes and its name.
        /// </summary>
        public void ExportDataTable(string file, DataTable table, out object[] buffers, out string[] fileNames)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Users" });

                Row heading = new Row();
                foreach (DataColumn column in table.Columns)
                    heading.Append(textCell(string.IsNullOrEmpty(column.Caption) ? column.ColumnName : column.Caption));
                sheetData.Append(heading);

                foreach (DataRow record in table.Rows)
                {
                    Row row = new Row();
                    foreach (DataColumn column in table.Columns)
                        row.Append(textCell(record[column].ToString()));
                    sheetData.Append(row);
                }
                workbookPart.Workbook.Save();
            }
            buffers = new object[] { File.ReadAllBytes(file) };
            fileNames = new string[] { Path.GetFileName(file) };
        }

        private static Cell textCell(string text)
        {
            return new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) };
        }
    }
}
