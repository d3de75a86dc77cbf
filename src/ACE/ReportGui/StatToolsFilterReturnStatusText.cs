/*
 * Turns the status carried by a custom-filter ParseException into a localized message. It does
 * this with an in-order scan of a private table that pairs each status with a ReportLanguage text,
 * and it falls back to the general error text.
 */
using static ACE.StatTools.CustomFilter;
using ACE.ReportGui.Properties;

namespace ACE.ReportGui
{
    internal class StatToolsFilterStatusTextMapping
    {
        public ParseReturnStatus ReturnStatus { get; set; }

        public string Text { get; set; }

        public StatToolsFilterStatusTextMapping(ParseReturnStatus status, string text)
        {
            ReturnStatus = status;
            Text = text;
        }
    }

    public static class StatToolsFilterReturnStatusText
    {
        /// <summary>
        /// The texts are read from ReportLanguage once, when this static array is built.
        /// </summary>
        private static StatToolsFilterStatusTextMapping[] All = new StatToolsFilterStatusTextMapping[]
        {
            new StatToolsFilterStatusTextMapping(ParseReturnStatus.IncorrectStoredProcedure, ReportLanguage.STAT_TOOLS_incorrectStoredProcedure_TEXT),
            new StatToolsFilterStatusTextMapping(ParseReturnStatus.NoStoredProcedure, ReportLanguage.STAT_TOOLS_noStoredProcedure_TEXT),
            new StatToolsFilterStatusTextMapping(ParseReturnStatus.NoFilterValues, ReportLanguage.STAT_TOOLS_noFilterValues_TEXT),
            new StatToolsFilterStatusTextMapping(ParseReturnStatus.OtherError, ReportLanguage.STAT_TOOLS_otherError_TEXT),
        };
        
        /// <summary>
        /// A status with no row, and OtherError itself, both yield STAT_TOOLS_otherError_TEXT. A
        /// null pe throws NullReferenceException at the first comparison, since the table is never
        /// empty.
        /// </summary>
        public static string MapToText(ParseException pe)
        {
            foreach (StatToolsFilterStatusTextMapping textMap in All)
                if (textMap.ReturnStatus == pe.ReturnStatus)
                    return textMap.Text;
            return ReportLanguage.STAT_TOOLS_otherError_TEXT;
        }
    }
}
