using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    /// <summary>
    /// Shows a standard report without an engine layout in Excel: its statistics rows are fetched
    /// by StatRptDispatcherI as the report engine fetches them, written by ReportOpenXML into a
    /// new workbook in the temp folder, and the file is opened. Errors are ReportExcelException
    /// 24023 (no program opens the file), 24024 (writing the data failed), 24025 (the file cannot
    /// be made) and 24026 (no rows).
    /// </summary>
    public static class ReportExcel
    {
        /// <summary>
        /// Max number of values per term the filter text lists.
        /// </summary>
        public static int MaxFilterValues
        {
            get { return 40; }
        }

        private const int MaxFilterStringLength = 254;

        public static void CreateAndShowExcelReport(StandardReport report, ReportParameters rparams)
        {
            string fileName = CreateExcelReport(report, rparams);
            try
            {
                Process.Start(fileName);
            }
            catch (Exception e)
            {
                throw new ReportExcelException("ReportExcel", "CreateAndShowExcelReport", ReportExcelException.ERROR_NUM_excelNotInstalled, e.Message);
            }
        }

        /// <summary>
        /// Everything CreateAndShowExcelReport does but opening the file; returns its name.
        /// </summary>
        public static string CreateExcelReport(StandardReport report, ReportParameters rparams)
        {
            StatCollectionData data = GetData(report, rparams);
            if (data.ResultSet.Count == 0)
                throw new ReportExcelException("ReportExcel", "CreateExcelReport", ReportExcelException.ERROR_NUM_excelNoDataToDisplay);

            string name = report.GuiName;
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            string fileName = Path.Combine(Path.GetTempPath(), name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx");

            try
            {
                CreateWorkbook(fileName);
            }
            catch (Exception e)
            {
                throw new ReportExcelException("ReportExcel", "CreateExcelReport", ReportExcelException.ERROR_NUM_excelCreateOnDiskError, e.Message);
            }

            try
            {
                ReportOpenXML.InsertStatCollectionData(fileName, data, report, rparams);
            }
            catch (Exception e)
            {
                throw new ReportExcelException("ReportExcel", "CreateExcelReport", ReportExcelException.ERROR_NUM_excelDisplayError, e.Message);
            }
            return fileName;
        }

        /// <summary>
        /// The filter as text, "[term= v1, v2] [term&gt;= 5] ...", at most maxValues values per
        /// term (no limit above MaxFilterValues), with fewer values while it is longer than 254
        /// characters.
        /// </summary>
        public static string computeFilterString(StandardReport report, ReportParameters rparams, int maxValues)
        {
            StringBuilder sb = new StringBuilder();
            Filter filter = rparams.FilterSettings;
            if (filter == null)
                return "";

            filter.Sort();
            foreach (FilterTerm filterTerm in filter.FilterTerms)
            {
                if (report.StatCollection.Terms.Find(t => t.DbName == filterTerm.Term.DbName) == null)
                    continue;

                if (filterTerm is FilterValuesTerm)
                {
                    FilterValuesTerm valuesTerm = (FilterValuesTerm)filterTerm;
                    if (valuesTerm.FilterValues.Count == 0)
                        continue;
                    sb.Append("[").Append(valuesTerm.Term.GuiName).Append("= ");
                    int count = 0;
                    foreach (string value in valuesTerm.FilterValues)
                    {
                        if (maxValues <= MaxFilterValues && count >= maxValues)
                        {
                            sb.Append(", ...");
                            break;
                        }
                        if (count > 0)
                            sb.Append(", ");
                        sb.Append(value);
                        count++;
                    }
                    sb.Append("] ");
                }
                else
                {
                    FilterIntervalTerm intervalTerm = (FilterIntervalTerm)filterTerm;
                    if (intervalTerm.Term.TermDatatype != TermDataType.Int && intervalTerm.Term.TermDatatype != TermDataType.Double)
                        continue;
                    string lower = intervalTerm.LowerValue;
                    string upper = intervalTerm.UpperValue;
                    sb.Append("[").Append(intervalTerm.Term.GuiName);
                    if (intervalTerm.Include)
                    {
                        if (lower != "")
                            sb.Append(upper != "" ? "= " : ">= ").Append(lower);
                        if (lower != "" && upper != "")
                            sb.Append("-");
                        if (upper != "")
                            sb.Append(lower == "" ? "<= " : "").Append(upper);
                    }
                    else
                    {
                        if (lower != "")
                            sb.Append("<>").Append(lower);
                        if (lower != "" && upper != "")
                            sb.Append("-");
                        if (upper != "")
                            sb.Append(lower == "" ? "<>" : "").Append(upper);
                    }
                    sb.Append("] ");
                }
            }

            if (maxValues > 0 && sb.Length > MaxFilterStringLength)
                return computeFilterString(report, rparams, maxValues - 1);
            return sb.ToString();
        }

        /// <summary>
        /// One StatRptDispatcherI call per period of the period list. The header row of the first
        /// call gives the columns; the filter's org areas, sub areas and errands go to the server
        /// as the report engine sends them, and the rows kept are those that pass every term of
        /// the filter, as the engine's record selection keeps them.
        /// </summary>
        private static StatCollectionData GetData(StandardReport report, ReportParameters rparams)
        {
            StatCollection collection = report.StatCollection;
            string spName = collection.Units.Find(u => u.TimeUnit == rparams.TimeUnit).SpName;
            string lang = collection.HasLanguageParam ? ReportUser.CurrentUser.LangName : "";
            string orgArea = "";
            string areaList = "";
            string errandList = "";

            if (rparams.FilterSettings != null)
            {
                foreach (FilterTerm filterTerm in rparams.FilterSettings.FilterTerms)
                {
                    FilterValuesTerm valuesTerm = filterTerm as FilterValuesTerm;
                    if (valuesTerm == null || valuesTerm.FilterValues.Count == 0 || collection.Terms.Find(t => t.DbName == filterTerm.Term.DbName) == null)
                        continue;

                    string paramOutput = Term.JoinValues(valuesTerm.FilterValues);
                    // Too long a list is sent as " ": the server then filters nothing.
                    if (paramOutput.Length > 8000)
                        paramOutput = " ";

                    string termName = filterTerm.Term.DbName;
                    if (termName == "org_gui_description")
                    {
                        if (!collection.OrgAreaCollection)
                            orgArea = valuesTerm.FilterValues[0];
                        else if (collection.HasArealistParam)
                            areaList = paramOutput;
                    }
                    else if (termName == "subarea_gui_description" && !collection.OrgAreaCollection && collection.HasArealistParam)
                        areaList = paramOutput;
                    else if (termName == "errand_desc" && collection.HasErrandlistParam)
                        errandList = paramOutput;
                }
            }

            StatCollectionData data = new StatCollectionData();
            foreach (string period in rparams.TimePeriod.PeriodList())
            {
                CallSpMsg callProc = new CallSpMsg("StatRptDispatcherI", null, "splitFlatList");
                callProc.Params.Add(new Literal(spName));
                callProc.Params.Add(new Literal(period));
                callProc.Params.Add(new Literal(orgArea));
                callProc.Params.Add(new Literal(areaList));
                callProc.Params.Add(new Literal(errandList));
                callProc.Params.Add(new Literal(lang));
                SpChunkedResult spResult = DbPort.RunSp(callProc) as SpChunkedResult;

                bool header = true;
                foreach (MetaItem item in spResult.DataSet)
                {
                    ValueList values = (ValueList)item;
                    if (!header)
                        data.ResultSet.Add(values);
                    else if (data.ResultSetMetaData.Count == 0)
                    {
                        foreach (VarValue column in values)
                        {
                            Term term = collection.Terms.Find(t => t.DbName == column.ToString());
                            Type type = term == null ? typeof(string) : term.ValueType;
                            data.ResultSetMetaData.Add(new TableMetaData(column.ToString(), type.FullName));
                        }
                    }
                    header = false;
                }
            }
            if (rparams.FilterSettings != null)
                data.ResultSet.RemoveAll(row => !rparams.FilterSettings.FilterTerms.TrueForAll(filterTerm => Selects(filterTerm, data, row)));
            return data;
        }

        /// <summary>
        /// Whether the row passes the term as the report engine's record selection tests it: the
        /// term's column holds one of a value term's values, or a number inside an Int or Double
        /// interval term's bounds (an empty bound is open), outside them when not Include. A term
        /// without values or bounds, or without a column in the data, passes every row.
        /// </summary>
        private static bool Selects(FilterTerm filterTerm, StatCollectionData data, ValueList row)
        {
            int column = data.ResultSetMetaData.FindIndex(m => m.ColumnName == filterTerm.Term.DbName);
            if (column < 0)
                return true;
            FilterValuesTerm valuesTerm = filterTerm as FilterValuesTerm;
            if (valuesTerm != null)
                return valuesTerm.FilterValues.Count == 0 || valuesTerm.FilterValues.Contains(row[column].ToString());
            FilterIntervalTerm intervalTerm = (FilterIntervalTerm)filterTerm;
            bool numeric = intervalTerm.Term.TermDatatype == TermDataType.Int || intervalTerm.Term.TermDatatype == TermDataType.Double;
            if (!numeric || intervalTerm.LowerValue + intervalTerm.UpperValue == "")
                return true;

            double value = row[column].ToFloat();
            bool inside = (intervalTerm.LowerValue == "" || value >= double.Parse(intervalTerm.LowerValue, CultureInfo.InvariantCulture))
                && (intervalTerm.UpperValue == "" || value <= double.Parse(intervalTerm.UpperValue, CultureInfo.InvariantCulture));
            return inside == intervalTerm.Include;
        }

        /// <summary>
        /// The workbook the data goes into: a "Report" sheet with the placeholders ReportOpenXML
        /// fills in, one per row (the filter beside its heading).
        /// </summary>
        private static void CreateWorkbook(string fileName)
        {
            string[][] rows = {
                new string[] { "<reportname>" },
                new string[] { "<collection>" },
                new string[] { "<interval>" },
                new string[] { "<filterheader>", "<filter>" },
                new string[] { "<comment>" },
                new string[] { "<printdatetime>" } };

            using (SpreadsheetDocument document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                for (int i = 0; i < rows.Length; i++)
                {
                    Row row = new Row() { RowIndex = (uint)(i + 1) };
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        row.AppendChild(new Cell()
                        {
                            CellReference = (char)('A' + j) + (i + 1).ToString(),
                            DataType = new EnumValue<CellValues>(CellValues.String),
                            CellValue = new CellValue(rows[i][j])
                        });
                    }
                    sheetData.AppendChild(row);
                }
                worksheetPart.Worksheet = new Worksheet(sheetData);

                workbookPart.Workbook = new Workbook(
                    new BookViews(new WorkbookView()),
                    new Sheets(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Report" }));
                workbookPart.Workbook.Save();
            }
        }
    }
}
