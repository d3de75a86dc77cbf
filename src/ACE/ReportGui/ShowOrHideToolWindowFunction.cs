namespace ACE.ReportGui
{
    /// <summary>
    /// Docks or hides one of the main window's tool windows (GuiTools.ShowToolWindow1 etc.).
    /// </summary>
    public delegate void ShowOrHideToolWindowFunction();
}
