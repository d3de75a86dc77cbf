using System.IO;
using ACE.ReportGui;
using ACE.ReportLib;
using Xunit;
using LegacyFilter = ACE.StatTools.CustomFilter;

namespace ACE.Tests
{
    /// <summary>
    /// Tools > Convert filter: a legacy filter file is parsed into the named filter that the save
    /// dialog then saves.
    /// </summary>
    [Collection("server")]
    public class StatToolsTests
    {
        [Fact]
        public void LegacyFilterFileBecomesANamedFilterThatIsSaved()
        {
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
            LegacyFilter.ParseException refused = Assert.Throws<LegacyFilter.ParseException>(() => LegacyFilter.Parse());
            Assert.Equal(LegacyFilter.ParseReturnStatus.IncorrectStoredProcedure, refused.ReturnStatus);
            Assert.NotEqual(
                StatToolsFilterReturnStatusText.MapToText(new LegacyFilter.ParseException("", LegacyFilter.ParseReturnStatus.OtherError)),
                StatToolsFilterReturnStatusText.MapToText(refused));
        }

        private static string WriteFile(string name, params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
