namespace ACE.ReportLib
{
    /// <summary>
    /// The rights the server grants on an object class (right_name of AccessFunctionGetByCurrent).
    /// The other names are the ones callers ask for; each stands for the right its check needs.
    /// </summary>
    public enum AccessRight
    {
        own,
        modify,
        execute,
        view,

        /// <summary>Owns the statistics reports.</summary>
        Read = own,
        /// <summary>May change statistics reports.</summary>
        Write = modify,
        /// <summary>May save and delete global filters.</summary>
        statReportCreator = modify,
        /// <summary>May make reports global and publish them.</summary>
        ReportDialog = modify,
        /// <summary>May hand a scheduled job over to another owner.</summary>
        STATREPORT = modify,
        /// <summary>May change and delete the global reports of others.</summary>
        revoke = own,
        /// <summary>May use the function, e.g. export a scheduled report to file.</summary>
        USER = execute
    }
}
