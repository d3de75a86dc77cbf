using System;

namespace ACE.ReportLib
{
    /// <summary>
    /// Raised when a report cannot be produced in Excel. The ERROR_NUM_ constants below are the
    /// codes 24023 to 24026, meant for the code argument.
    /// </summary>
    public class ReportExcelException : ReportException
    {
        /// <summary>
        /// Error:
        /// Excel Version is missing
        /// </summary> 
        public const int ERROR_NUM_excelNotInstalled = 24023;

        /// <summary>
        /// Error:
        /// Excel Error Displaying Data
        /// </summary> 
        public const int ERROR_NUM_excelDisplayError = 24024;

        /// <summary>
        /// Error:
        /// Excel faild to create the file on disk
        /// </summary> 
        public const int ERROR_NUM_excelCreateOnDiskError = 24025;

        /// <summary>
        /// Error:
        /// Excel - No data to display
        /// </summary> 
        public const int ERROR_NUM_excelNoDataToDisplay = 24026;

        /// <summary>
        /// A string first argument binds to the String module overloads, not these Object source
        /// ones, because String is the more specific type.
        /// </summary>
        public ReportExcelException(Object source, string method, int code, String msg) : base(source, method, code, msg) { }
        public ReportExcelException(String module, String method, int code, String msg) : base(module, method, code, msg) { }
        public ReportExcelException(Object source, String method, String msg) : base(source, method, msg) { }
        public ReportExcelException(String module, String method, String msg) : base(module, method, msg) { }
        public ReportExcelException(Object source, String method, int code) : base(source, method, code) { }
        public ReportExcelException(String module, String method, int code) : base(module, method, code) { }
    }
}
