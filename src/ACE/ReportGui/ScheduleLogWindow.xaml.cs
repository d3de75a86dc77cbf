using System.Windows;

using ACE.ReportLib;

namespace ACE.ReportGui
{
  /// <summary>
  /// Tools > Schedule log (all of the user's jobs) or the Log button of the schedule workspace
  /// (one job): the rows of DbPort.ReportJobLogGet between the chosen dates, either of which may be
  /// left empty.
  /// </summary>
  public partial class ScheduleLogWindow : Window
  {
    private Window parent;
    private string jobGuiDesc;

    public ScheduleLogWindow(Window w, ReportJob job)
    {
      InitializeComponent();
      parent = w;
      Owner = w;

      jobGuiDesc = (job == null) ? "" : job.GuiName;
      lbJob.Content = jobGuiDesc.ContentQuoteUnderscore();
      FillLog();
    }

    private void FillLog()
    {
      tbStatus.Visibility = Visibility.Hidden;
      try
      {
        dgLog.ItemsSource = DbPort.ReportJobLogGet(jobGuiDesc, dpFrom.SelectedDate, dpTo.SelectedDate);
      }
      catch (StoredProcedureException ex)
      {
        dgLog.ItemsSource = null;
        tbStatus.Text = StoredProcedureReturnStatusText.MapToText(ex);
        tbStatus.Visibility = Visibility.Visible;
      }
    }

    private void btnRefresh_Click(object sender, RoutedEventArgs e)
    {
      FillLog();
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
