namespace ACE.ReportLib
{
    /// <summary>
    /// Who a named filter belongs to (filter_type): one user, or everyone (a system filter). The
    /// names callers use for one kind share its value; the server takes any of them.
    /// </summary>
    public enum NamedFilterType
    {
        personal,
        global,

        Personal = personal,
        Normal = personal,
        USER = personal,
        SYSTEM_FILTER = global
    }
}
