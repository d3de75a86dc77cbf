using System;

namespace ACE.ReportLib
{
    /// <summary>
    /// A stored procedure answered with a result code other than ok, or not at all.
    /// </summary>
    public class StoredProcedureException : ReportException
    {
        public StoredProcedureException(string spName, StoredProcedureReturnStatus status)
            : base("DbPort", spName, "Stored procedure " + spName + " returned " + status)
        {
            SpName = spName;
            ReturnStatus = status;
        }

        public string SpName { get; private set; }

        public StoredProcedureReturnStatus ReturnStatus { get; private set; }
    }

    /// <summary>
    /// Turns the resultCode of a stored procedure into its status.
    /// </summary>
    public static class StoredProcedureReturnCode
    {
        /// <summary>
        /// Throws StoredProcedureException unless the code is ok. A code with no status of its own
        /// counts as OtherError.
        /// </summary>
        public static void Check(string spName, int resultCode)
        {
            if (resultCode == (int)StoredProcedureReturnStatus.ok)
                return;
            StoredProcedureReturnStatus status = Enum.IsDefined(typeof(StoredProcedureReturnStatus), resultCode)
                ? (StoredProcedureReturnStatus)resultCode
                : StoredProcedureReturnStatus.OtherError;
            throw new StoredProcedureException(spName, status);
        }
    }
}
