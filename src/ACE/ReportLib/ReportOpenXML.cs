/*
 * Writes a statistics result set into an existing Excel workbook through the Open XML SDK.
 * InsertStatCollectionData drives the work: it replaces any sheet named "Data" with an empty one
 * and fills the shared excelColumnNames array. It then writes two header rows, followed by one row
 * per result-set row starting at row 3. If a sheet named "Report" exists, placeholder cells there
 * such as <reportname> are overwritten with report and parameter text. The header and row writers
 * both index into the static column-name array, so it must be computed for the current column
 * count before either of them runs.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using System;
using ACE.CGCommon;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    public static class ReportOpenXML
    {
        /// <summary>
        /// Letter names A, B, … for the current result set's columns, rebuilt on each
        /// InsertStatCollectionData call; its length equals the metadata count, which bounds every
        /// index the header and row writers use.
        /// </summary>
        private static string[] excelColumnNames;

        /// <summary>
        /// Opens docName for editing and saves both the new data sheet and the workbook before
        /// closing. The data sheet ends up with 2 header rows plus one row per entry in ResultSet;
        /// with an empty result set only the headers are written.
        /// </summary>
        public static void InsertStatCollectionData(string docName, StatCollectionData collectionData, StandardReport report, ReportParameters rparams)
        {
            using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(docName, true))
            {
                WorksheetPart worksheetPart = InsertWorksheet(spreadSheet.WorkbookPart);

                excelColumnNames = createExcelColumnNames(collectionData.ResultSetMetaData.Count);

                createColumnHeaders(collectionData.ResultSetMetaData, worksheetPart);

                // Rows 1 and 2 hold the headers, so data starts at row 3; e.g. the fifth result
                // row lands in row 7.
                int rowIndex = 3;
                foreach (ValueList row in collectionData.ResultSet)
                {
                    createDataRow(rowIndex, collectionData.ResultSetMetaData, row, worksheetPart);
                    rowIndex++;
                }

                worksheetPart.Worksheet.Save();

                // The placeholders live on a separate sheet named exactly "Report"; when it is
                // absent the whole header step is skipped and only the data sheet changes.
                Sheet reportSheet = spreadSheet.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == "Report").FirstOrDefault();


                WorksheetPart headerPart = reportSheet != null ? (WorksheetPart)spreadSheet.WorkbookPart.GetPartById(reportSheet.Id) : null;

                if (reportSheet != null)
                {

                    string chosenTimeIntervalHeader = "";
                    string chosenfilterHeader = "";
                    string printHeader = "";
                    // Label text comes from the cached term list by database name; a missing term
                    // leaves its label empty, so e.g. the interval text becomes ": " followed by
                    // the period.
                    Term term = DbPort.DbCache.AllTerms.Find(t => t.DbName == "chosen_time_interval_header");
                    if (term != null)
                        chosenTimeIntervalHeader = term.GuiName;
                    term = DbPort.DbCache.AllTerms.Find(t => t.DbName == "chosen_filter_header");
                    if (term != null)
                        chosenfilterHeader = term.GuiName;
                    term = DbPort.DbCache.AllTerms.Find(t => t.DbName == "print_header");
                    if (term != null)
                        printHeader = term.GuiName;

                    // Header information in data-sheet
                    replaceStringInSheet("<reportname>", report.GuiName, spreadSheet, headerPart);
                    // Each call replaces only the first cell whose whole text equals the
                    // placeholder, so a placeholder that appears twice on the sheet is filled only
                    // once.
                    replaceStringInSheet("<interval>", chosenTimeIntervalHeader + ": " + rparams.TimePeriod.ToAbsoluteTimePeriod(), spreadSheet, headerPart);
                    replaceStringInSheet("<collection>", report.StatCollection.GuiName + " [" + rparams.TimeUnit.GuiName + "]", spreadSheet, headerPart);
                    replaceStringInSheet("<printdatetime>", printHeader + ": " + CGDateTime.DateTimeToGuiDateTime(DateTime.Now), spreadSheet, headerPart);
                    replaceStringInSheet("<comment>", rparams.Comment, spreadSheet, headerPart);
                    replaceStringInSheet("<filterheader>", chosenfilterHeader + ": ", spreadSheet, headerPart);
                    replaceStringInSheet("<filter>", ReportExcel.computeFilterString(report, rparams, ReportExcel.MaxFilterValues + 1), spreadSheet, headerPart);
                }

                // Start the Sheet on the first cell
                WorkbookView bookView = spreadSheet.WorkbookPart.Workbook.BookViews.ChildElements.First<WorkbookView>();
                // ActiveTab 0 makes the workbook open on the first tab in sheet order; the new
                // Data sheet is appended at the end of the list.
                if (bookView != null)
                    bookView.ActiveTab = 0;
                spreadSheet.WorkbookPart.Workbook.Save();

                spreadSheet.Close();
            }
        }

        /// <summary>
        /// Replaces the "Data" sheet: any existing one is removed together with its part first. A
        /// new empty worksheet part is then added, given the next free sheet id and appended to the
        /// end of the Sheets list. The returned part holds only an empty SheetData, which the
        /// header and row writers append to.
        /// </summary>
        static WorksheetPart InsertWorksheet(WorkbookPart workbookPart)
        {
            Sheets sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
            string relationshipId;
            string workSheetName = "Data";
            Sheet sheet = null;

            Boolean sheetDeleted = XLDeleteSheet(workbookPart, workSheetName);

            WorksheetPart newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            newWorksheetPart.Worksheet = new Worksheet(new SheetData());
            newWorksheetPart.Worksheet.Save();

            relationshipId = workbookPart.GetIdOfPart(newWorksheetPart);

            // Sheet ids must be unique, so the new id is one above the highest in use; e.g. ids 1
            // and 4 give 5, and an empty list gives 1. The deleted Data sheet's id is no longer
            // counted, so it may be reused.
            uint sheetId = 1;
            if (sheets.Elements<Sheet>().Count() > 0)
            {
                sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = workSheetName };
            sheets.Append(sheet);
            workbookPart.Workbook.Save();

            return newWorksheetPart;
        }

        /// <summary>
        /// Removes both the Sheet entry in the workbook and the worksheet part it points to,
        /// returning true only when a sheet with that exact name was found; with no match nothing
        /// changes.
        /// </summary>
        private static bool XLDeleteSheet(WorkbookPart workbookPart, string sheetToDelete)
        {
            Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetToDelete).FirstOrDefault();
            if (sheet != null)
            {
                WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                sheet.Remove();
                workbookPart.DeletePart(worksheetPart);
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Compute correct list of Excel column names according to number of data columns
        /// </summary>
        /// <param name="noOfColumns"></param>
        /// <returns></returns>
        private static string[] createExcelColumnNames(int noOfColumns)
        {
            // Indexes 0 to 25 give single letters A to Z. From 26 on, the first letter is index/26
            // - 1 and the second is index%26, both counted from 'A': 26 gives "AA", 27 "AB", 52
            // "BA" and 701 "ZZ", the last two-letter name. A count of zero yields an empty array.
            string[] result = new string[noOfColumns];

            // Work outs up through first sequence with 26 letters
            for (int i = 0; i < noOfColumns; i++)
            {
                if (i < 26)
                    result[i] = ((char)(65 + i)).ToString();
                else // work out from "AA" upwards
                {
                    char high = (char)(65 + i / 26 - 1);
                    char low = (char)(65 + i % 26);
                    result[i] = high.ToString() + low.ToString();
                }
            }
            return result;
        }


        /// <summary>
        /// Writes row 1 with each column's display name from the cached terms, left blank when no
        /// term matches. Row 2 holds the raw column names. Both rows use plain string cells in
        /// metadata order, which is why data rows begin at row 3.
        /// </summary>
        private static void createColumnHeaders(List<TableMetaData> resultSetMetaData, WorksheetPart worksheetPart)
        {
            // Get worksheet and dataheader
            Worksheet worksheet = worksheetPart.Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();

            // Get header row
            Row headerRow = new Row();
            headerRow.RowIndex = 1;

            // Create each cell of header row according to selected column headers 
            int actualColumnHeaderIndex = 0;
            foreach (TableMetaData metaData in resultSetMetaData)
            {
                // The lookup is an exact DbName match and takes the first term found.
                Term term = DbPort.DbCache.AllTerms.Find(t => t.DbName == metaData.ColumnName);
                string headerText;
                if (term != null)
                    headerText = term.GuiName;
                else
                    headerText = "";

                Cell cell = new Cell();
                // A cell reference joins the column letter to the row number, e.g. the third
                // column of row 1 is "C1".
                cell.CellReference = excelColumnNames[actualColumnHeaderIndex] + "1";
                cell.DataType = new EnumValue<CellValues>(CellValues.String);
                cell.CellValue = new CellValue(headerText);
                headerRow.AppendChild(cell);
                actualColumnHeaderIndex++;
            }

            sheetData.AppendChild(headerRow);

            // New row is the second column for system names of selected columns in stat collection
            headerRow = new Row();
            headerRow.RowIndex = 2;
            actualColumnHeaderIndex = 0;

            // Create each cell of header row according to selected column headers
            foreach (TableMetaData metaData in resultSetMetaData)
            {
                Cell cell = new Cell();
                cell.CellReference = excelColumnNames[actualColumnHeaderIndex] + "2";
                cell.DataType = new EnumValue<CellValues>(CellValues.String);
                cell.CellValue = new CellValue(metaData.ColumnName);
                headerRow.AppendChild(cell);
                actualColumnHeaderIndex++;
            }

            sheetData.AppendChild(headerRow);
        }


        /// <summary>
        /// Create one data row in Excel
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="resultSetMetaData"></param>
        /// <param name="valueList"></param>
        /// <param name="worksheetPart"></param>
        private static void createDataRow(int rowIndex, List<TableMetaData> resultSetMetaData, ValueList valueList, WorksheetPart worksheetPart)
        {
            // Get worksheet and dataheader
            Worksheet worksheet = worksheetPart.Worksheet;
            // Values are read by position, so the value list must line up index for index with the
            // metadata list.
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();

            // Get data row
            Row row = new Row();
            row.RowIndex = (uint)rowIndex;

            // Create each cell of data row according to selected column headers
            for (int formattedValueListIndex = 0; formattedValueListIndex < resultSetMetaData.Count; formattedValueListIndex++)
            {
                Cell cell = new Cell();
                cell.CellReference = excelColumnNames[formattedValueListIndex] + rowIndex.ToString();
                cell.CellValue = new CellValue();

                // A column becomes a Number cell only when its OriginalDataType is exactly
                // "System.Int32" or "System.Double"; every other type, including other numeric
                // types, is stored as a string. In all cases the cell text is the value's ToString
                // result.
                if (resultSetMetaData[formattedValueListIndex].OriginalDataType == "System.Int32")
                {
                    cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    cell.CellValue.Text = valueList[formattedValueListIndex].ToString();
                }
                else if (resultSetMetaData[formattedValueListIndex].OriginalDataType == "System.Double")
                {
                    cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    cell.CellValue.Text = valueList[formattedValueListIndex].ToString();
                }
                else
                {
                    cell.DataType = new EnumValue<CellValues>(CellValues.String);
                    cell.CellValue.Text = valueList[formattedValueListIndex].ToString();
                }

                row.AppendChild(cell);
            }

            sheetData.AppendChild(row);
        }


        /// <summary>
        /// Scans the given worksheet row by row and replaces the first cell whose full text equals
        /// findString with a direct string cell holding replacementString. Partial matches are left
        /// alone, and if nothing matches the sheet stays unchanged.
        /// </summary>
        private static void replaceStringInSheet(string findString, string replacementString,
            SpreadsheetDocument spreadSheet, WorksheetPart worksheetPart)
        {
            bool replaced = false;

            // Get the sheet data of the worksheet.
            Worksheet worksheet = worksheetPart.Worksheet;
            IEnumerable<Row> rows = worksheet.GetFirstChild<SheetData>().Descendants<Row>();

            // The text comes in the form of a stored value and must be handled accordingly
            foreach (Row row in rows)
            {
                IEnumerable<Cell> cells = row.Descendants<Cell>();
                foreach (Cell cell in cells)
                {
                    CellValue cellValue = cell.GetFirstChild<CellValue>();
                    string cellString = null;
                    
                    // Cells without a DataType, such as plain numbers, are never compared.
                    if (cell.DataType != null)
                    {
                        if (cell.DataType == CellValues.SharedString)
                        {
                            // A shared-string cell stores an index into the workbook's shared
                            // string table, so its text is looked up there by position.
                            cellString = spreadSheet.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault().SharedStringTable.ElementAt(int.Parse(cellValue.Text)).InnerText;
                        }
                        else
                        { 
                            cellString = cellValue.Text;
                        }      

                        if (cellString == findString)
                        {
                            // The cell becomes a direct String cell, so the shared-string entry
                            // itself is unchanged and any other cells using it keep the
                            // placeholder.
                            cell.CellValue = new CellValue(replacementString);
                            cell.DataType = new EnumValue<CellValues>(CellValues.String);
                            replaced = true;
                            // The break plus the replaced flag stop both loops after the first
                            // hit.
                            break;
                        }
                    }
                }
                if (replaced) break;
            }
        }
    }
}
