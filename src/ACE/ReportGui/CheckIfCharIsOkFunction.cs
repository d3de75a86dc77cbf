namespace ACE.ReportGui
{
    /// <summary>
    /// Tells whether a character, as its single byte in ISO-8859-1, may be typed into a
    /// CustomTextBox (GuiTools.IsGuiChar etc.).
    /// </summary>
    public delegate bool CheckIfCharIsOkFunction(byte b);
}
