/*
 * Shows the current user's assembly name and file version in a window owned by the caller. The
 * owner is dimmed while the dialog is loaded, and its opacity is restored when the dialog unloads.
 */
using System.Windows;

using ACE.ReportLib;

namespace ACE.ReportGui.GuiControls
{
  /// <summary>
  /// Help > About: the program's name and file version.
  /// </summary>
  public partial class DialogAbout : Window
  {
    private Window parent;

    public DialogAbout(Window w)
    {
      InitializeComponent();
      parent = w;
      // Owner keeps this window above the parent in WPF; parent is kept separately for the opacity
      // handlers.
      Owner = w;

      lbName.Content = ReportUser.CurrentUser.AssemblyInfo.Name.ContentQuoteUnderscore();
      lbVersion.Content = "Version " + ReportUser.CurrentUser.AssemblyInfo.FileVersion;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOff;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOn;
    }
  }
}
