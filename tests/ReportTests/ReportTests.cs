/*
 * Saves, reloads, changes and deletes tailored reports on the server, round-trips them through
 * exported XML files, and runs a standard report into an Excel workbook whose sheets are then read
 * back. NewReport and AddFormulas build the reports: a collection, unit, media and layout, then an
 * agent grouping and two formulas in a fixed order that the asserts index into. Reloads use a
 * fresh DatabaseCache, so the asserts compare server state and not the process cache. Parameters
 * and Values build a day-based period with filter terms, and SheetRows turns a named sheet into
 * rows of cell text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ACE.CGCommon;
using ACE.FormulaParser;
using ACE.ReportLib;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using static ACE.Tests.ServerFixture;

namespace ACE.Tests
{
    /// <summary>
    /// Tailored reports saved, loaded, changed and deleted on the server as DialogCreateReport,
    /// WorkspaceCreate and CustomSelect do it; their XML files; and a standard report run through
    /// ReportExcel as CustomFilter runs it.
    /// </summary>
    [Collection("server")]
    public class ReportTests
    {
        private readonly ServerFixture server;

        public ReportTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void TailoredReportIsSavedPublishedLoadedChangedAndDeleted()
        {
            // DialogCreateReport: a new global report on the collection, published in a transaction.
            TailoredReport report = NewReport("Test tailored report");
            report.Global = true;
            report.SaveToDb();
            Assert.NotEqual(0, report.Id);
            // The publication to the support area is written in a Transaction and committed before
            // the report is changed.
            Transaction trans = new Transaction();
            DbPort.ReportPublicationAdd(trans, report.Id, "support");
            trans.Commit();

            // WorkspaceCreate: formulas are added to a clone, which is saved over the report.
            TailoredReport edit = report.Clone();
            AddFormulas(edit);
            // Adding a grouping and formulas marks the clone Modified; saving it sets the status
            // back to Unchanged.
            Assert.Equal(SaveStatus.Modified, edit.DbSaveStatus);
            Assert.True(edit.Complete);
            edit.SaveToDb(null);
            Assert.Equal(SaveStatus.Unchanged, edit.DbSaveStatus);
            // Saving the clone also updates the original: report now has the two formulas,
            // although they were only added to edit.
            Assert.Equal(2, report.Formulas.Count);

            // A new DatabaseCache loads afresh from the server, separately from the process cache.
            TailoredReport loaded = new DatabaseCache().AllTailoredReports.Find(r => r.Id == report.Id);
            Assert.True(loaded.SameContent(report));
            Assert.True(loaded.Published);
            Assert.Equal(new[] { "support" }, loaded.PublishedAreas.Select(a => a.DbName));
            Assert.Equal("anna", loaded.CreatorAgentName);
            TailoredReportSimpleFormula simple = (TailoredReportSimpleFormula)loaded.Formulas[0];
            // The internal form names terms by their database names, and the external form by
            // their GUI names.
            Assert.Equal("{calls_answered}/{calls_offered}", simple.SimpleFormulaParser.InternalRepresentation);
            Assert.Equal("{Answered calls}/{Offered calls}", simple.SimpleFormulaParser.ExternalRepresentation);
            Assert.Equal("percent", simple.FormulaFormat.DbName);
            TailoredReportComplexFormula complex = (TailoredReportComplexFormula)loaded.Formulas[1];
            // The group formula is the code that CodeGenerator produced for the talk formula and
            // the agent grouping.
            Assert.Equal("ToText(Sum({talk_time},{@groupfields}),0,'')", complex.GroupFormula);
            Assert.Equal("agent_name", loaded.Groupings.Single().DbName);

            TailoredReport change = report.Clone();
            change.GuiName = "Test tailored report, changed";
            change.SaveToDb(null);
            Assert.Equal("Test tailored report, changed", new DatabaseCache().AllTailoredReports.Find(r => r.Id == report.Id).GuiName);

            // A published report is kept; unpublished it is deleted.
            StoredProcedureException refused = Assert.Throws<StoredProcedureException>(() => report.DeleteAndSave(null));
            Assert.Equal(StoredProcedureReturnStatus.ReportIsPublished, refused.ReturnStatus);
            trans = new Transaction();
            DbPort.ReportPublicationDel(trans, report.Id, "support");
            trans.Commit();
            report.DeleteAndSave(null);
            // The deleted instance leaves the process cache, and a fresh load no longer finds its
            // Id.
            Assert.DoesNotContain(report, DbPort.DbCache.AllTailoredReports);
            Assert.DoesNotContain(new DatabaseCache().AllTailoredReports, r => r.Id == report.Id);

            // The server's admin log has one entry per saved change of this global report, in
            // order: creation, the formula save, the rename and the delete. The refused delete and
            // the publication changes add no entry under this category.
            Assert.Equal(new[] { "new", "modify", "modify", "delete" }, server.Server.Table("admin_log").Elements()
                .Where(e => (string)e.Attribute("object_category") == "Global tailored report" && (string)e.Attribute("object_name") == report.DbName)
                .Select(e => (string)e.Attribute("operation")));
        }

        [Fact]
        public void ExportedReportImportsEqual()
        {
            TailoredReport report = NewReport("Exported report");
            AddFormulas(report);
            report.WideColumns = true;
            // Line breaks, angle brackets and quotes check that the text survives the XML file
            // unchanged.
            report.InfoText = "Two\r\nlines <and> \"quotes\"";
            string fileName = Path.GetTempFileName();

            report.Export(fileName);
            TailoredReport imported = TailoredReport.Import(fileName);
            File.Delete(fileName);

            // An imported report is new to the database, so its Id is 0 while its content still
            // matches.
            Assert.Equal(0, imported.Id);
            Assert.True(imported.SameContent(report));
            Assert.Equal(report.InfoText, imported.InfoText);
            // The second formula comes back as a complex formula, not a simple one.
            Assert.IsType<TailoredReportComplexFormula>(imported.Formulas[1]);
        }

        [Fact]
        public void RemovingNoReportFromAListRemovesNothing()
        {
            // CustomSelect unticks the favourite box when the type turns to collections.
            ReportList favorites = new ReportList("favorite");
            favorites.Add(DbPort.DbCache.AllStdReports[0]);
            // Removing null leaves the list as it was.
            favorites.Remove(null);
            Assert.True(favorites.IsFavoriteReport(DbPort.DbCache.AllStdReports[0]));
        }

        [Fact]
        public void EngineLayoutsComeFromTheServer()
        {
            StandardReport report = DbPort.DbCache.AllStdReports.Find(r => r.GuiName == "Calls per agent");
            Assert.Equal(LayoutType.StandardCrystalLayout, report.GetLayoutType());
            // Layout bytes are read as UTF-8 text: the week unit's layout contains
            // StatAgentWeek;1, and every tailored layout contains Heading1.
            Assert.Contains("StatAgentWeek;1", System.Text.Encoding.UTF8.GetString(report.Units.Find(u => u.TimeUnit.DbName == "week").LayoutObject));
            Assert.All(DbPort.DbCache.AllTailoredLayouts, l => Assert.Contains("Heading1", System.Text.Encoding.UTF8.GetString(l.LayoutObject)));
        }

        [Fact]
        public void StandardReportGoesToExcel()
        {
            StandardReport report = DbPort.DbCache.AllStdReports.Find(r => r.GuiName == "Agent calls");
            Assert.Equal(LayoutType.Excel, report.GetLayoutType());

            // Two days, the 4th and 5th, filtered to the Sales area; the call returns the path of
            // the written workbook, which is deleted once its sheets have been read.
            string fileName = ReportExcel.CreateExcelReport(report, Parameters("20240304-20240305", Values("org_gui_description", "Sales")));
            List<List<string>> data;
            string reportName;
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
            {
                data = SheetRows(document, "Data");
                // The first cell of the Report sheet holds the report's GUI name.
                reportName = SheetRows(document, "Report")[0][0];
            }
            File.Delete(fileName);

            Assert.Equal("Agent calls", reportName);
            // The Data sheet starts with a row of GUI headers and a row of database names, then
            // has one row per agent, so two agents give four rows.
            Assert.Equal(new[] { "Organisation", "Agent", "Offered calls", "Answered calls", "Talk time" }, data[0]);
            Assert.Equal(new[] { "org_gui_description", "agent_name", "calls_offered", "calls_answered", "talk_time" }, data[1]);
            Assert.Equal(new[] { "Sales", "anna", "22", "19", "2700" }, data[2]);
            Assert.Equal(new[] { "Sales", "erik", "10", "8", "1100" }, data[3]);
            Assert.Equal(4, data.Count);
        }

        [Fact]
        public void ExcelDataHoldsOnlyTheRowsTheFilterSelects()
        {
            StandardReport report = DbPort.DbCache.AllStdReports.Find(r => r.GuiName == "Agent calls");
            // Keeps only rows whose offered calls lie between 5 and 20.
            FilterIntervalTerm offered = new FilterIntervalTerm { Term = TermOf("calls_offered"), LowerValue = "5", UpperValue = "20" };

            string fileName = ReportExcel.CreateExcelReport(report, Parameters("20240304-20240305", Values("agent_name", "anna", "bert"), offered));
            List<List<string>> data;
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
                data = SheetRows(document, "Data");
            File.Delete(fileName);

            // Of the two agents named, the first has 22 offered calls, which is above 20, so only
            // the second agent's row with 16 remains after the two header rows.
            Assert.Equal(new[] { "Support", "bert", "16", "15", "2400" }, data[2]);
            Assert.Equal(3, data.Count);
        }

        [Fact]
        public void PeriodWithoutStatisticsIsNoData()
        {
            StandardReport report = DbPort.DbCache.AllStdReports.Find(r => r.GuiName == "Agent calls");
            // A single day with no statistics fails with an error number and produces no file.
            ReportExcelException e = Assert.Throws<ReportExcelException>(() => ReportExcel.CreateExcelReport(report, Parameters("20230101", Values("org_gui_description", "Sales"))));
            Assert.Equal(24026, e.ErrorCode);
        }

        /// <summary>
        /// Builds an unsaved report on the agent statistics collection, using the collection's
        /// first time unit, its media and the first tailored layout.
        /// </summary>
        private static TailoredReport NewReport(string name)
        {
            StatCollection collection = DbPort.DbCache.AllCollections.Find(c => c.GuiName == "Agent statistics");
            TailoredReport report = new TailoredReport();
            report.GuiName = name;
            report.StatCollection = collection;
            report.TimeUnit = collection.Units[0].TimeUnit;
            report.Media = collection.Media;
            report.Layout = DbPort.DbCache.AllTailoredLayouts[0];
            return report;
        }

        /// <summary>
        /// A simple formula and one expanded to an advanced formula, grouped by agent.
        /// </summary>
        private static void AddFormulas(TailoredReport report)
        {
            List<FormulaFormat> formats = DbPort.DbCache.AllFormulaFormats;
            // The agent grouping is added before the formulas because CodeGenerator is given the
            // report's groupings.
            report.Groupings.Add(report.StatCollection.Terms.Find(t => t.DbName == "agent_name"));

            TailoredReportSimpleFormula simple = new TailoredReportSimpleFormula("Answer rate", report.StatCollection, formats.Find(f => f.DbName == "percent"));
            simple.SimpleFormulaParser.ExternalRepresentation = "{Answered calls}/{Offered calls}";
            // Marks the simple formula as validated without running a validation.
            simple.ValidatedOk = true;
            report.Formulas.Add(simple);

            // The talk formula itself is never added to the report; it only feeds CodeGenerator,
            // whose detail, grouping and summary code become the complex formula at index 1.
            TailoredReportSimpleFormula talk = new TailoredReportSimpleFormula("Talk", report.StatCollection, formats.Find(f => f.DbName == "integer"));
            talk.SimpleFormulaParser.ExternalRepresentation = "{Talk time}";
            CodeGenerator generator = new CodeGenerator(talk, report.Groupings);
            report.Formulas.Add(new TailoredReportComplexFormula("Talk", generator.GenerateInternalDetailCode(),
                generator.GenerateInternalGroupingCode(), generator.GenerateInternalSummaryCode(), report.StatCollection));
        }

        private static ReportParameters Parameters(string period, params FilterTerm[] filterTerms)
        {
            ReportParameters parameters = new ReportParameters();
            // Uses the day unit and an absolute period written as one day or a from-to range; an
            // empty NamedFilter takes the given terms.
            parameters.TimeUnit = DatabaseCache.TimeUnits.Day;
            parameters.TimePeriod = new AbsoluteTimePeriod(DatabaseCache.TimeUnits.Day, period);
            parameters.FilterSettings = new NamedFilter();
            parameters.FilterSettings.FilterTerms.AddRange(filterTerms);
            return parameters;
        }

        private static FilterValuesTerm Values(string term, params string[] values)
        {
            FilterValuesTerm filterTerm = new FilterValuesTerm();
            // TermOf comes from the static ServerFixture import and is passed the term's database
            // name.
            filterTerm.Term = TermOf(term);
            filterTerm.FilterValues.AddRange(values);
            return filterTerm;
        }

        private static List<List<string>> SheetRows(SpreadsheetDocument document, string sheetName)
        {
            // Finds the sheet by name (First throws if it is missing), resolves its worksheet part
            // through the sheet's relationship Id, and returns each row's cells as their raw
            // CellValue text, with no shared-string lookup.
            Sheet sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().First(s => s.Name == sheetName);
            WorksheetPart part = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
            return part.Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToList()).ToList();
        }
    }
}
