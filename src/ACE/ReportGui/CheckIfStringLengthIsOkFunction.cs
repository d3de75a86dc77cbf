namespace ACE.ReportGui
{
    /// <summary>
    /// Tells whether a (cropped) name fits where it is shown.
    /// </summary>
    public delegate bool CheckIfStringLengthIsOkFunction(string text);
}
