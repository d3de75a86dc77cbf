/*
 * Converts the status of a ParseException raised while parsing a custom report into a localized
 * message. It scans a private table of status and ReportLanguage text pairs in order, and returns
 * the general error text when no row matches.
 */
using static ACE.StatTools.CustomReport;
using ACE.ReportGui.Properties;

namespace ACE.ReportGui
{
    /// <summary>
    /// ReturnStatus here has CustomReport's ParseReturnStatus type, so this class cannot stand in
    /// for the filter mapping class even though the two have the same shape.
    /// </summary>
    internal class StatToolsReportStatusTextMapping
    {
        public ParseReturnStatus ReturnStatus { get; set; }

        public string Text { get; set; }

        public StatToolsReportStatusTextMapping(ParseReturnStatus status, string text)
        {
            ReturnStatus = status;
            Text = text;
        }
    }

    public static class StatToolsReportReturnStatusText
    {
        /// <summary>
        /// Each ReportLanguage text is read once, when this static array is built. The OtherError
        /// row gives the same text as the fallback in MapToText, so removing that row would not
        /// change any result.
        /// </summary>
        private static StatToolsReportStatusTextMapping[] All = new StatToolsReportStatusTextMapping[]
        {
            new StatToolsReportStatusTextMapping(ParseReturnStatus.NoFileNameSet, ReportLanguage.STAT_TOOLS_noFileNameSet_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.NotAReport, ReportLanguage.STAT_TOOLS_notAReport_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.NotACustomReport, ReportLanguage.STAT_TOOLS_notACustomReport_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.IncorrectStatCollection, ReportLanguage.STAT_TOOLS_incorrectStatCollection_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.IncorrectFormulas, ReportLanguage.STAT_TOOLS_incorrectFormulas_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.IncorrectTerm, ReportLanguage.STAT_TOOLS_incorrectTerm_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.IncorrectGrouping, ReportLanguage.STAT_TOOLS_incorrectGrouping_TEXT),
            new StatToolsReportStatusTextMapping(ParseReturnStatus.OtherError, ReportLanguage.STAT_TOOLS_otherError_TEXT),
        };
        
        /// <summary>
        /// Example: a status of IncorrectTerm matches the sixth row and returns
        /// STAT_TOOLS_incorrectTerm_TEXT, while a status with no row returns
        /// STAT_TOOLS_otherError_TEXT. A null pe throws NullReferenceException at the first
        /// comparison.
        /// </summary>
        public static string MapToText(ParseException pe)
        {
            foreach (StatToolsReportStatusTextMapping textMap in All)
                if (textMap.ReturnStatus == pe.ReturnStatus)
                    return textMap.Text;
            return ReportLanguage.STAT_TOOLS_otherError_TEXT;
        }
    }
}
