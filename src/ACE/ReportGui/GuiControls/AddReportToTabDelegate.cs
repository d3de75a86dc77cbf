using ACE.ReportEngine;

namespace ACE.ReportGui.GuiControls
{
    /// <summary>
    /// Opens a shown report in a tab of the main window (MainWindow.AddCrystalControlToTab).
    /// </summary>
    public delegate void AddReportToTabDelegate(CrystalControl crystalControl);
}
