namespace ACE.ReportLib
{
    /// <summary>
    /// output_type of a job row.
    /// </summary>
    public enum ReportExportType
    {
        file,
        email
    }

    /// <summary>
    /// The formats a report is exported in (output_format of a job row). Names that callers spell
    /// differently for one format share its value; ExcelRecord is the record-style Excel 97-2000
    /// format, Excel the plain one. PRINT and REBUILD are the schedule form's own entries.
    /// </summary>
    public enum ReportExportFormat
    {
        Crystal,
        Excel,
        Excel97_2000,
        ExcelWorkbook,
        ExcelMacroEnabled,
        PDF,
        Word,
        RTF,
        Text,
        Tab,
        HTML,
        XML,
        PRINT,
        REBUILD,

        Pdf = PDF,
        Rtf = RTF,
        Html = HTML,
        Xml = XML,
        TabSeparated = Tab,
        ExcelRecord = Excel97_2000
    }

    /// <summary>
    /// output_file_dir_type of a job row: a folder named by the run date, or the job's own folder
    /// name.
    /// </summary>
    public enum ReportExportFileDirType
    {
        DATE,
        JOB
    }

    /// <summary>
    /// Where and in which format a job delivers its report.
    /// </summary>
    public abstract class ExportParameters
    {
        public ReportExportFormat Format { get; set; }

        protected ExportParameters()
        {
            Format = ReportExportFormat.PDF;
        }

        public abstract ExportParameters Clone();

        /// <summary>
        /// Same kind and fields; two nulls are the same.
        /// </summary>
        public static bool SameContent(ExportParameters exportParameters1, ExportParameters exportParameters2)
        {
            if (exportParameters1 == null || exportParameters2 == null)
                return exportParameters1 == exportParameters2;

            return exportParameters1.GetType() == exportParameters2.GetType() &&
                exportParameters1.Format == exportParameters2.Format &&
                exportParameters1.SameFields(exportParameters2);
        }

        protected abstract bool SameFields(ExportParameters other);
    }

    public class FileExportParameters : ExportParameters
    {
        public ReportExportFileDirType FileDirType { get; set; }
        public string FileDirName { get; set; }
        public string FileName { get; set; }

        public FileExportParameters()
        {
            FileDirType = ReportExportFileDirType.DATE;
            FileDirName = "";
            FileName = "";
        }

        public override ExportParameters Clone()
        {
            return new FileExportParameters() { Format = Format, FileDirType = FileDirType, FileDirName = FileDirName, FileName = FileName };
        }

        protected override bool SameFields(ExportParameters other)
        {
            FileExportParameters o = other as FileExportParameters;
            return FileDirType == o.FileDirType && FileDirName == o.FileDirName && FileName == o.FileName;
        }
    }

    public class EmailExportParameters : ExportParameters
    {
        public string EmailToList { get; set; }
        public string EmailBodyText { get; set; }

        public EmailExportParameters()
        {
            EmailToList = "";
            EmailBodyText = "";
        }

        public override ExportParameters Clone()
        {
            return new EmailExportParameters() { Format = Format, EmailToList = EmailToList, EmailBodyText = EmailBodyText };
        }

        protected override bool SameFields(ExportParameters other)
        {
            EmailExportParameters o = other as EmailExportParameters;
            return EmailToList == o.EmailToList && EmailBodyText == o.EmailBodyText;
        }
    }
}
