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
    }
}
