using System.Collections.Generic;
using ACE.FormulaParser;
using ACE.ReportLib;
using Xunit;

namespace ACE.Tests
{
    /// <summary>
    /// A formula typed in the report editor is parsed against the collection's terms; bad ones are
    /// refused.
    /// </summary>
    [Collection("server")]
    public class FormulaTests
    {
        private readonly StatCollection collection;

        public FormulaTests()
        {
            collection = DbPort.DbCache.AllCollections.Find(c => c.GuiName == "Agent statistics");
        }

        [Theory]
        [InlineData("{Answered calls} +")]
        [InlineData("{No such term} * 2")]
        public void BadFormulaIsRefused(string text)
        {
            Parser parser = new TailoredReportSimpleFormula("Bad", collection, null).SimpleFormulaParser;
            Assert.Throws<FormulaParserException>(() => parser.ExternalRepresentation = text);
        }

        [Theory]
        [InlineData("{Offered calls}-({Answered calls}+{Talk time})", "{calls_offered}-({calls_answered}+{talk_time})")]
        [InlineData("{Offered calls}-{Answered calls}-{Talk time}", "{calls_offered}-{calls_answered}-{talk_time}")]
        public void DifferenceKeepsItsGrouping(string text, string detail)
        {
            TailoredReportSimpleFormula simple = new TailoredReportSimpleFormula("Rest", collection, DbPort.DbCache.AllFormulaFormats.Find(f => f.DbName == "none"));
            simple.SimpleFormulaParser.ExternalRepresentation = text;
            Assert.Equal(detail, new CodeGenerator(simple, new List<Term>()).GenerateInternalDetailCode());
        }

        /// <summary>
        /// A saved formula (internal form) with a term too many is refused each time a report is
        /// generated from it, not only the first.
        /// </summary>
        [Fact]
        public void SavedFormulaWithTrailingTermIsRefusedEachTime()
        {
            TailoredReportSimpleFormula simple = new TailoredReportSimpleFormula("Bad", collection, DbPort.DbCache.AllFormulaFormats.Find(f => f.DbName == "none"));
            simple.SimpleFormulaParser.InternalRepresentation = "{calls_answered} {calls_offered}";
            Assert.Throws<FormulaParserException>(() => new CodeGenerator(simple, new List<Term>()));
            Assert.Throws<FormulaParserException>(() => new CodeGenerator(simple, new List<Term>()));
        }
    }
}
