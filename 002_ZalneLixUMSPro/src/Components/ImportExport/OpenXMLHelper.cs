/*
 * Reads and edits Excel workbooks through the Open XML SDK, addressing cells by sheet name, column
 * letters and row number. UpdateCell finds the worksheet part through the workbook's Sheets list.
 * GetCell and GetRow then find or create the row and cell, inserting new ones in index order, and
 * the text is written as a string cell before the worksheet is saved. InsertWorksheet adds a new
 * empty sheet, and ClearAllValuesInSheet strips cached results from formula cells. Documents
 * opened with OpenSpreadSheetForUpdate are editable, as these saves require, and are released with
 * CloseSpreadSheet.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    class OpenXMLHelper
    {
        public static SpreadsheetDocument OpenSpreadSheetForUpdate(string docName)
        {
            // The second argument opens the package as editable.
            return SpreadsheetDocument.Open(docName, true);
        }
        public static void CloseSpreadSheet(SpreadsheetDocument spreadSheet)
        {
            spreadSheet.Close();
        }
        /// <summary>
        /// If GetCell returns null, nothing is written but the worksheet is still saved; a sheet
        /// name that is not found throws instead.
        /// </summary>
        public static void UpdateCell(SpreadsheetDocument spreadSheet, string sheetName, string text, uint rowIndex, string columnName, bool createCell)
        {
            var worksheetPart = GetWorksheetPartByName(spreadSheet, sheetName);
            if (worksheetPart != null)
            {
                var cell = GetCell(worksheetPart.Worksheet, columnName, rowIndex, createCell);
                if (cell != null)
                {
                    // The value is always stored as a String-typed cell, so numeric text such as
                    // 42 is also written as a string.
                    cell.CellValue = new CellValue(text);
                    cell.DataType = new EnumValue<CellValues>(CellValues.String);
                }
                worksheetPart.Worksheet.Save();
            }
            else
            {
                throw new System.Exception("Worksheet not found in spreadsheet document");
            }
        }
        public static WorksheetPart GetWorksheetPartByName(SpreadsheetDocument document, string sheetName)
        {
            // Sheet names are matched with string equality, so the match is case-sensitive; each
            // Sheet's Id is the relationship id of its worksheet part.
            var sheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().Where(s => (string)s.Name == sheetName);

            if (sheets.Count() == 0)
            {
                return null;
            }

            // If several sheets share the name, the first in workbook order is used.
            string relationshipId = sheets.First().Id.Value;
            return (WorksheetPart)document.WorkbookPart.GetPartById(relationshipId);
        }
        public static Cell GetCell(Worksheet worksheet, string columnName, uint rowIndex, bool createCell)
        {
            var row = GetRow(worksheet, rowIndex, createCell);
            Cell cell = null;
            // References are compared case-insensitively against columnName + rowIndex, so column
            // "b" with row 3 matches a cell "B3".
            if (row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0).Count() > 0)
            {
                cell = row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0).First();
            }
            else if (createCell)
            {
                Cell refCell = null;
                string columnReference = columnName + rowIndex.ToString();
                // Example: adding C3 to a row holding A3 and AA3 stops at AA3, because its longer
                // reference marks a later column, so C3 lands between them; with no later cell,
                // refCell stays null and InsertBefore appends at the end.
                foreach (Cell c1 in row.Elements<Cell>())
                {
                    // Cells are kept in reference order by inserting before the first cell that
                    // compares greater. Longer references in the same row are later columns.
                    if (c1.CellReference.Value.Length > columnReference.Length || (c1.CellReference.Value.Length == columnReference.Length && string.Compare(c1.CellReference.Value, columnReference, true) > 0))
                    {
                        refCell = c1;
                        break;
                    }
                }

                Cell newCell = new Cell() { CellReference = columnReference };
                cell = newCell;
                row.InsertBefore(newCell, refCell);

                // The worksheet is saved as soon as a cell is created, separately from the save
                // done by UpdateCell.
                worksheet.Save();
            }
            return cell;
        }
        public static Row GetRow(Worksheet worksheet, uint rowIndex, bool createCell)
        {
            Row row = null;
            // RowIndex must match exactly; with no match and createCell false, the method returns
            // null.
            if (worksheet.GetFirstChild<SheetData>().Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() > 0)
            {
                row = worksheet.GetFirstChild<SheetData>().Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
            }
            else if (createCell)
            {
                row = new Row() { RowIndex = rowIndex };
                // The new row is inserted before the first row with a higher index, or appended at
                // the end when there is none.
                Row refRow = worksheet.GetFirstChild<SheetData>().Elements<Row>().FirstOrDefault(r => r.RowIndex > rowIndex);
                worksheet.GetFirstChild<SheetData>().InsertBefore(row, refRow);
            }
            return row;
        }
        public static WorksheetPart InsertWorksheet(WorkbookPart workbookPart)
        {
            // Add a new worksheet part to the workbook.
            WorksheetPart newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            // The part starts with an empty SheetData, so GetRow and GetCell can work on it right
            // away.
            newWorksheetPart.Worksheet = new Worksheet(new SheetData());
            newWorksheetPart.Worksheet.Save();

            Sheets sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
            string relationshipId = workbookPart.GetIdOfPart(newWorksheetPart);
            uint sheetId = 1;
            if (sheets.Elements<Sheet>().Count() > 0)
            {
                // The new id is one above the largest existing SheetId, so ids 1 and 3 give 4 and
                // the name Sheet4; an empty Sheets list gives 1 and Sheet1.
                sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            string sheetName = "Sheet" + sheetId.ToString();
            // Append the new worksheet and associate it with the workbook.
            Sheet sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = sheetName };
            sheets.Append(sheet);
            workbookPart.Workbook.Save();
            return newWorksheetPart;
        }
        public static void ClearAllValuesInSheet(SpreadsheetDocument spreadSheet, string sheetName)
        {
            var worksheetPart = GetWorksheetPartByName(spreadSheet, sheetName);
            // Precondition: the named sheet must exist, since the result of GetWorksheetPartByName
            // is used here without a null check.
            foreach (Row row in worksheetPart.Worksheet.GetFirstChild<SheetData>().Elements<Row>())
            {
                foreach (Cell c in row.Elements<Cell>())
                {
                    // Only cells holding both a formula and a cached value lose the value;
                    // constant cells and the formulas themselves are kept.
                    if (c.CellFormula != null && c.CellValue != null)
                    {
                        c.CellValue.Remove();
                    }
                }
            }
            worksheetPart.Worksheet.Save();
        }
    }
}
