using ACE.FormulaParser;
using ACE.ReportLib;
using Xunit;

namespace ACE.Tests
{
    /// <summary>
    /// A formula typed in the report editor, parsed against the collection's terms and turned into
    /// the report's formula text; bad ones are refused.
    /// </summary>
    [Collection("server")]
    public class FormulaTests
    {
        private readonly StatCollection collection;

        public FormulaTests(ServerFixture server)
        {
            collection = DbPort.DbCache.AllCollections.Find(c => c.GuiName == "Agent statistics");
        }

        [Fact]
        public void TypedFormulaBecomesReportFormulaText()
        {
            TailoredReportSimpleFormula formula = new TailoredReportSimpleFormula("Calls", collection,
                DbPort.DbCache.AllFormulaFormats.Find(f => f.DbName == "integer"));
            formula.SimpleFormulaParser.ExternalRepresentation = "({Answered calls} + {Offered calls})*2";

            Assert.Equal("({calls_answered} + {calls_offered})*2", formula.SimpleFormulaParser.InternalRepresentation);
            CodeGenerator generator = new CodeGenerator(formula, new System.Collections.Generic.List<Term>());
            Assert.Equal("ToText(({calls_answered}+{calls_offered})*2,0,'')", generator.GenerateInternalDetailCode());
            Assert.Equal("ToText((Sum({calls_answered},{@groupfields})+Sum({calls_offered},{@groupfields}))*2,0,'')", generator.GenerateInternalGroupingCode());
            Assert.Equal("ToText((Sum({calls_answered})+Sum({calls_offered}))*2,0,'')", generator.GenerateInternalSummaryCode());
        }

        [Theory]
        [InlineData("{Answered calls} +")]
        [InlineData("({Answered calls}")]
        [InlineData("{Answered calls} {Offered calls}")]
        [InlineData("{No such term} * 2")]
        [InlineData("answered * 2")]
        public void BadFormulaIsRefused(string text)
        {
            Parser parser = new TailoredReportSimpleFormula("Bad", collection, null).SimpleFormulaParser;
            Assert.Throws<FormulaParserException>(() => parser.ExternalRepresentation = text);
        }

        [Fact]
        public void AdvancedFormulaNamesTermsBothWays()
        {
            TailoredReportComplexFormula formula = new TailoredReportComplexFormula("Rate",
                "SafeDiv({calls_answered},{calls_offered})", "Sum({calls_answered},{@groupfields})", "Sum({calls_answered})", collection);
            Assert.Equal("SafeDiv({Answered calls},{Offered calls})", formula.ExternalDataFormula);
            Assert.False(formula.tokenizedGroupFormula.HasInvalidTerm);

            formula.ExternalTotalingFormula = "Sum({Talk time}) + {Unknown}";
            Assert.Equal("Sum({talk_time}) + {Unknown}", formula.TotalingFormula);
            Assert.True(formula.tokenizedTotalingFormula.HasInvalidTerm);
            Assert.False(formula.ValidatedOk);
        }
    }
}
