using ACE.ReportLib;

namespace ACE.ReportGui
{
    /// <summary>
    /// One row of the stored-procedure lookup table, pairing a StoredProcedureReturnStatus with its
    /// localized text.
    /// </summary>
    internal class StoredProcedureStatusTextMapping
    {
        public StoredProcedureReturnStatus ReturnStatus { get; set; }

        public string Text { get; set; }

        public StoredProcedureStatusTextMapping(StoredProcedureReturnStatus status, string text)
        {
            ReturnStatus = status;
            Text = text;
        }
    }
}
