/*
 * Pairs each ReportExportFormat with a localized display text and a file extension, and looks up
 * either one for a given format. Both lookups scan the AllFormats table in order and stop at the
 * first entry whose format matches. A format with no entry falls back to the Crystal report text
 * and the extension "rpt".
 */
using ACE.ReportLib;
using ACE.ReportGui.Properties;

namespace ACE.ReportGui
{
    /// <summary>
    /// One row of the table. The extension is stored without a leading dot, for example "xlsx".
    /// </summary>
    public class ReportExportFormatTextMapping
    {
        public ReportExportFormat ReportFmt { get; set; }

        public string ReportFmtText { get; set; }

        public string ReportFmtExtension { get; set; }

        public ReportExportFormatTextMapping(ReportExportFormat fmt, string fmtText, string fmtExt)
        {
            ReportFmt = fmt;
            ReportFmtText = fmtText;
            ReportFmtExtension = fmtExt;
        }
    }

    public static class ReportExportFormatText
    {
        /// <summary>
        /// This field is public and writable, so any code can replace the array or its entries and
        /// change what both lookups return. Several rows share values: REBUILD repeats Crystal's
        /// text and "rpt", and Excel and Excel97_2000 both use "xls" but have different texts. Each
        /// ReportLanguage value is read once, when the array is built at type initialization.
        /// </summary>
        public static ReportExportFormatTextMapping[] AllFormats = new ReportExportFormatTextMapping[]
        {
            new ReportExportFormatTextMapping(ReportExportFormat.Crystal, ReportLanguage.REPORT_EXPORT_FORMAT_RPT_TEXT, "rpt"),
            new ReportExportFormatTextMapping(ReportExportFormat.Excel, ReportLanguage.REPORT_EXPORT_FORMAT_XLS_TEXT, "xls"),
            new ReportExportFormatTextMapping(ReportExportFormat.Excel97_2000, ReportLanguage.REPORT_EXPORT_FORMAT_REC_TEXT, "xls"),
            new ReportExportFormatTextMapping(ReportExportFormat.ExcelWorkbook, ReportLanguage.REPORT_EXPORT_FORMAT_XLSX_TEXT, "xlsx"),
            new ReportExportFormatTextMapping(ReportExportFormat.PDF, ReportLanguage.REPORT_EXPORT_FORMAT_PDF_TEXT, "pdf"),
            new ReportExportFormatTextMapping(ReportExportFormat.Word, ReportLanguage.REPORT_EXPORT_FORMAT_DOC_TEXT, "doc"),
            new ReportExportFormatTextMapping(ReportExportFormat.RTF, ReportLanguage.REPORT_EXPORT_FORMAT_RTF_TEXT, "rtf"),
            new ReportExportFormatTextMapping(ReportExportFormat.Text, ReportLanguage.REPORT_EXPORT_FORMAT_TXT_TEXT, "txt"),
            new ReportExportFormatTextMapping(ReportExportFormat.Tab, ReportLanguage.REPORT_EXPORT_FORMAT_TAB_TEXT, "tab"),
            new ReportExportFormatTextMapping(ReportExportFormat.HTML, ReportLanguage.REPORT_EXPORT_FORMAT_HTM_TEXT, "htm"),
            new ReportExportFormatTextMapping(ReportExportFormat.XML, ReportLanguage.REPORT_EXPORT_FORMAT_XML_TEXT, "xml"),
            new ReportExportFormatTextMapping(ReportExportFormat.ExcelMacroEnabled, ReportLanguage.REPORT_EXPORT_FORMAT_XLSM_TEXT, "xlsm"),
            new ReportExportFormatTextMapping(ReportExportFormat.REBUILD, ReportLanguage.REPORT_EXPORT_FORMAT_RPT_TEXT, "rpt"),
        };

        /// <summary>
        /// Example: PDF is the fifth row, so the loop returns REPORT_EXPORT_FORMAT_PDF_TEXT after
        /// five comparisons. REBUILD, Crystal and any unlisted format all produce the same RPT
        /// text, so the result cannot tell them apart.
        /// </summary>
        public static string MapToText(ReportExportFormat fmt)
        {
            string strDefault = ReportLanguage.REPORT_EXPORT_FORMAT_RPT_TEXT;
            foreach (ReportExportFormatTextMapping map in AllFormats)
                if (map.ReportFmt == fmt)
                    return map.ReportFmtText;
            return strDefault;
        }

        /// <summary>
        /// The "rpt" fallback matches the Crystal and REBUILD rows, so an unlisted format cannot be
        /// told apart from those two by its extension.
        /// </summary>
        public static string MapToExtension(ReportExportFormat fmt)
        {
            string strDefault = "rpt";
            foreach (ReportExportFormatTextMapping map in AllFormats)
                if (map.ReportFmt == fmt)
                    return map.ReportFmtExtension;
            return strDefault;
        }
    }
}
