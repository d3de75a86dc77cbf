/*
 * Converts legacy filter and report files into a named filter and a tailored report, saves them to
 * the server and reloads them, and checks the status returned for files of the wrong kind. The
 * legacy parsers keep static state: FileName, and for reports also UserName, must be set before
 * Parse, and the result is read afterwards from their static Filter or Report. Saved objects are
 * deleted in finally blocks, so the shared server keeps its content.
 */
using System;
using System.IO;
using ACE.ReportGui;
using ACE.ReportLib;
using Xunit;
using LegacyFilter = ACE.StatTools.CustomFilter;
using LegacyReport = ACE.StatTools.CustomReport;

namespace ACE.Tests
{
    /// <summary>
    /// Tools > Convert filter: a legacy filter file is parsed into the named filter that the save
    /// dialog then saves. File > Convert report: a legacy report file (the report engine's) is
    /// parsed into the tailored report that DialogCreateReport then saves.
    /// </summary>
    [Collection("server")]
    public class StatToolsTests
    {
        [Fact]
        public void LegacyFilterFileBecomesANamedFilterThatIsSaved()
        {
            // The first line names the stored procedure and each later line is one term's value
            // list; the empty fourth line yields no term, so four value lines give three terms,
            // and the filter is named after the file.
            LegacyFilter.FileName = WriteFile("Sales agents.flt", "StatAgentDay;1", "(\"Sales\")", "(\"anna\",\"erik\")", "", "(\"1\")");
            LegacyFilter.Parse();

            NamedFilter filter = LegacyFilter.Filter;
            Assert.Equal("Sales agents", filter.GuiName);
            Assert.Equal(new[] { "org_gui_description", "agent_name", "calls_answered" }, filter.FilterTerms.ConvertAll(t => t.Term.DbName));
            Assert.Equal(new[] { "anna", "erik" }, ((FilterValuesTerm)filter.FilterTerms[1]).FilterValues);

            filter.SaveToDb();
            try
            {
                NamedFilter loaded = new DatabaseCache().AllFilters.Find(f => f.Id == filter.Id);
                // The reloaded filter is compared through its value string.
                Assert.Equal(filter.ToValueString(), loaded.ToValueString());
            }
            finally
            {
                filter.DeleteAndSave();
            }
        }

        [Fact]
        public void FileThatIsNoFilterGivesItsStatus()
        {
            LegacyFilter.FileName = WriteFile("report.flt", "Select * from nothing", "(\"x\")");
            // A first line that is not a stored-procedure reference gives
            // IncorrectStoredProcedure.
            LegacyFilter.ParseException refused = Assert.Throws<LegacyFilter.ParseException>(() => LegacyFilter.Parse());
            Assert.Equal(LegacyFilter.ParseReturnStatus.IncorrectStoredProcedure, refused.ReturnStatus);
            // The text mapped for this status differs from the text for OtherError.
            Assert.NotEqual(
                StatToolsFilterReturnStatusText.MapToText(new LegacyFilter.ParseException("", LegacyFilter.ParseReturnStatus.OtherError)),
                StatToolsFilterReturnStatusText.MapToText(refused));
        }

        [Fact]
        public void LegacyReportFileBecomesATailoredReportThatIsSaved()
        {
            LegacyReport.UserName = ServerFixture.UserName;
            // The report file is read from the test output directory.
            LegacyReport.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agents per area.rpt");
            LegacyReport.Parse();

            TailoredReport report = LegacyReport.Report;
            Assert.Equal("Agents per area", report.GuiName);
            Assert.Equal("StatAgentDay", report.StatCollection.Units.Find(u => u.TimeUnit == report.TimeUnit).SpName);
            Assert.Equal(new[] { "org_gui_description" }, report.Groupings.ConvertAll(t => t.DbName));
            Assert.True(report.DisableGroupFooter && report.EnableGroupPageBreak && !report.DisableDrillDown);
            TailoredReportComplexFormula answered = (TailoredReportComplexFormula)report.Formulas[1];
            Assert.Equal("Answered", answered.GuiDescription);
            Assert.Equal("{calls_answered}", answered.DataFormula);
            Assert.Equal("sum({calls_answered},{@groupfields})", answered.GroupFormula);

            report.SaveToDb();
            try
            {
                Assert.True(new DatabaseCache().AllTailoredReports.Find(r => r.Id == report.Id).SameContent(report));
            }
            finally
            {
                report.DeleteAndSave(null);
            }
        }

        [Fact]
        public void FileThatIsNoReportGivesNotAReport()
        {
            LegacyReport.FileName = WriteFile("filter.rpt", "StatAgentDay;1", "(\"Sales\")");
            // A file shaped like a filter gives notAReport.
            LegacyReport.ParseException refused = Assert.Throws<LegacyReport.ParseException>(() => LegacyReport.Parse());
            Assert.Equal(LegacyReport.ParseReturnStatus.notAReport, refused.ReturnStatus);
        }

        private static string WriteFile(string name, params string[] lines)
        {
            // Writes into the temp directory under the given name, replacing any earlier file of
            // that name, and returns the full path.
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
