using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ACE.ReportLib;
using static ACE.ReportLib.DbPort;
using ACE.ReportGui.Properties;

using ACE.CGCommon;

namespace ACE.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for DialogCreateSchedule.xaml
    /// </summary>
    public partial class DialogCreateSchedule : Window
    {
        /// <summary>
        /// Stays null until a save succeeds; it is set in DoOkButton before SaveToDb, so after a
        /// failed save it holds the unsaved job.
        /// </summary>
        public ReportJob ReportJob;

        /// <summary>
        /// Resolved when the dialog is constructed, so an instance needs the application's main
        /// window to already be a MainWindow, even when useFilterSettings stays false.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)(Application.Current.MainWindow);

        private Window parent;
        private bool useFilterSettings;

        /// <summary>
        /// Constructor for Dialog "Create Schedule with no specific criteria".
        /// </summary>
        /// <param name="w"></param>
        public DialogCreateSchedule(Window w)
        {
            InitializeComponent();

            parent = w;
            ReportJob = null;

            // Create List of Reports for ComboBox
            List<ReportItem> items = new List<ReportItem>();

            foreach (StandardReport report in DbCache.AllStdReports)
            {
                items.Add(new ReportItem(report));
            }

            IEnumerable<TailoredReport> trpts =
                from tr in DbCache.AllTailoredReports
                where tr.Complete   // skip incomplete reports
                select tr;

            foreach (TailoredReport report in trpts)
            {
                items.Add(new ReportItem(report));
            }

            // Sorting by display name mixes standard and tailored reports in one alphabetical
            // list. SelectedIndex 0 then picks the first by name.
            items.Sort((t1, t2) => t1.GuiName.CompareTo(t2.GuiName));

            cbReport.ItemsSource = items;
            cbReport.SelectedIndex = 0;

            Title = ReportLanguage.WSSCHEDULE_DIALOG_CREATE_TITLE_TEXT;

            Init(true);
        }

        /// <summary>
        /// Constructor for Dialog "Create Schedule based on current Selection and Filter".
        /// </summary>
        /// <param name="w"></param>
        /// <param name="report"></param>
        public DialogCreateSchedule(Window w, ReportLib.Report report)
        {
            InitializeComponent();

            parent = w;
            ReportJob = null;
            // Only this constructor sets the flag, so only a dialog opened for a specific report
            // copies time unit, period, comment and filter from the main window.
            useFilterSettings = true;

            // Create List of Reports for ComboBox
            List<ReportItem> items = new List<ReportItem>();
            items.Add(new ReportItem(report));

            cbReport.ItemsSource = items;
            cbReport.SelectedIndex = 0;
            // The combo box is disabled so the job stays tied to the report it was opened for.
            cbReport.IsEnabled = false;

            Title = ReportLanguage.WSSCHEDULE_DIALOG_CREATE_TITLE_TEXT;

            Init(true);
        }

        /// <summary>
        /// Common initialization of dialog elements
        /// </summary>
        private void Init(bool global)
        {
        }

        /// <summary>
        /// Apply the chosen values to the Schedule and save it
        /// </summary>
        private void DoOkButton()
        {
            ReportLib.Report report;

            string jobName = tbJobName.Text.Trim();
            ReportItem newReport = cbReport.SelectedItem as ReportItem;
            report = newReport.GetReport();

            ReportJob = new ReportJob();

            ReportJob.Report = report;

            // This is the default for a dialog with no filter settings. It is overwritten when
            // useFilterSettings is set.
            ReportJob.TimeUnit = report.DefaultTimeUnit;
            ReportJob.TimePeriod = new PreviousTimePeriod(ReportJob.TimeUnit);
            ReportJob.GuiName = jobName;

            if (useFilterSettings)
            {
                ReportJob.TimeUnit = (TimeUnit)mainWindow.myCustomFilter.cbTimeUnit.SelectedItem;
                // The period is built after the time unit is set, because MakeTimePeriod takes
                // that unit as its argument.
                ReportJob.TimePeriod = mainWindow.myCustomFilter.currentTimePeriod.MakeTimePeriod(ReportJob.TimeUnit);
                ReportJob.Comment = mainWindow.myCustomFilter.tbComment.Text;

                // A named filter that is active takes precedence. The individual parameters are
                // only gathered when none is active.
                NamedFilter activeFilter = mainWindow.myCustomFilter.GetActiveFilter();

                if (activeFilter == null)
                {
                    ScheduledFilter sFilter = new ScheduledFilter();

                    foreach (FilterParam fp in mainWindow.myCustomFilter.currentAllFilterParams)
                    {
                        // Only parameters that are enabled and have a value become terms. If every
                        // parameter is off or empty, the job gets no filter at all, not an empty
                        // one.
                        if (fp.IsEnabled && fp.HasValue)
                            sFilter.FilterTerms.Add(fp.MakeFilterTerm());
                    }

                    if (sFilter.FilterTerms.Count() > 0)
                    {
                        ReportJob.Filter = sFilter;
                    }
                    else
                    {
                        ReportJob.Filter = null;
                    }
                }
                else
                {
                    ReportJob.Filter = activeFilter;
                }
            }

            try
            {
                // DialogResult is set only after the save returns, so the dialog stays open when
                // saving throws.
                ReportJob.SaveToDb();
                DialogResult = true;
            }
            catch (StoredProcedureException ex)
            {
                // The error is shown inside the dialog so the user can change the name and try
                // again. The next edit to the name clears it.
                SetStatus(StoredProcedureReturnStatusText.MapToText(ex));
                return;
            }
        }

        /// <summary>
        /// Hook for clicking the User Input OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DoOkButton();
        }

        /// <summary>
        /// Hook for TextChanged event to avoid saving empty names for the job
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbJobName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A name of only spaces counts as empty. DoOkButton also trims the name before storing
            // it.
            if (!String.IsNullOrWhiteSpace(tbJobName.Text))
            {
                ResetStatus();
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        /// <summary>
        /// Set status message of the dialog
        /// </summary>
        /// <param name="str"></param> 
        private void SetStatus(String str)
        {
            tbStatus.Text = str;
            tbStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reset status message of the dialog
        /// </summary>
        private void ResetStatus()
        {
            tbStatus.Text = "";
            tbStatus.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The owner window is dimmed while the dialog is shown and restored when it unloads.
            parent.Opacity = GuiTools.DialogOpacityOff;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            parent.Opacity = GuiTools.DialogOpacityOn;
        }
    }
}
