/*
 * Shows the scheduled report jobs in the dgJobs grid and lets the user add, remove, run, enable,
 * inspect and edit them in a details pane. Selecting a row makes that job currentJob, and
 * SetFields copies it into the controls. Modify clones it into clonedJob; from then on every
 * control change, and the report and filter change events of the main window's select and filter
 * controls, call EvaluateSave to rebuild the clone from the controls and decide whether Save is
 * enabled. Save writes the clone to the database and puts it in the grid in place of currentJob,
 * while Cancel drops the clone and reloads the fields from currentJob. The flags editInProgress
 * and saveInProgress gate these handlers. PrepareToBeSelected, and optionally
 * PrepareSelectAndModifyJob, must be called before the control is loaded for UserControl_Loaded to
 * reload the grid and open a job for editing.
 */
using ACE.CGCommon;
using ACE.ReportLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ACE.ReportGui.GuiControls
{
    public partial class WorkspaceSchedule : UserControl
    {
        /// <summary>
        /// The three report languages a job can use. SetFields and ResetFields pick the entry whose
        /// Language equals the job's or the user's LangName, and leave cbLanguage with no selection
        /// when none matches.
        /// </summary>
        List<ScheduledLanguage> languageList = new List<ScheduledLanguage>();

        /// <summary>
        /// The job shown in the details pane, set from the grid selection. btRefresh_Click swaps it
        /// for the reloaded instance with the same Id, or sets it to null when that Id is gone.
        /// </summary>
        private ReportJob currentJob;
        /// <summary>
        /// Working copy edited while editInProgress is true. EvaluateSave rewrites it from the
        /// controls, Save puts it into the grid, and Cancel sets it to null.
        /// </summary>
        private ReportJob clonedJob;
        /// <summary>
        /// True from Modify (or Add) until Save or Cancel. Most change handlers call EvaluateSave
        /// only while it is set.
        /// </summary>
        private bool editInProgress = false;
        /// <summary>
        /// Set around database saves so that dgJobs_SelectionChanged and btCmd_Click ignore the
        /// selection changes caused by swapping grid rows.
        /// </summary>
        private bool saveInProgress = false;
        /// <summary>
        /// Set by PrepareToBeSelected and consumed once by UserControl_Loaded.
        /// </summary>
        private bool selectWorkSpacePending = false;
        /// <summary>
        /// Set by PrepareSelectAndModifyJob. UserControl_Loaded acts on it only when
        /// selectWorkSpacePending is also set.
        /// </summary>
        private bool editPending = false;

        /// <summary>
        /// Read when the control is constructed, so Application.Current.MainWindow must already be
        /// a MainWindow by then; the cast throws for any other window type.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Format lists for the export combo box: all formats except REBUILD for file export, the
        /// same list without PRINT for email export, and REBUILD alone for reports whose layout is
        /// not STANDARD.
        /// </summary>
        List<ReportExportFormatTextMapping> allExportFormats;
        List<ReportExportFormatTextMapping> emailExportFormats;
        List<ReportExportFormatTextMapping> graphicExportFormats;

        char[] invalidFileChars = System.IO.Path.GetInvalidFileNameChars();
        
        /// <summary>
        /// Builds the language list, hooks up the report and filter change events and the grid's
        /// sort handler, and derives the three export format lists from
        /// ReportExportFormatText.AllFormats.
        /// </summary>
        public WorkspaceSchedule()
        {
            InitializeComponent();

            languageList.Add(new ScheduledLanguage { Language = "swedish", LanguageGuiDesc = Properties.ReportLanguage.LANGNAME_SWEDISH });
            languageList.Add(new ScheduledLanguage { Language = "english", LanguageGuiDesc = Properties.ReportLanguage.LANGNAME_ENGLISH });
            languageList.Add(new ScheduledLanguage { Language = "finnish", LanguageGuiDesc = Properties.ReportLanguage.LANGNAME_FINNISH });
            cbLanguage.ItemsSource = languageList;

            // Changes to the chosen report or filter in the main window reach this control through
            // these two handlers. During an edit they refresh the clone, and they always update
            // the Show button.
            CustomSelect.CustomSelectChanged += HandleReportChangeEvent;
            CustomFilter.CustomFilterChanged += HandleFilterChangeEvent;

            // Replaces the grid's built-in column sorting with ScheduledJobsComparer.
            dgJobs.Sorting += dgJobs_Sorting;

            // Each list is a fresh copy made by ToList, so removing entries from it does not touch
            // AllFormats or the other lists.
            allExportFormats = ReportExportFormatText.AllFormats.ToList();
            allExportFormats.Remove(allExportFormats.Find(f => f.ReportFmt == ReportExportFormat.REBUILD));

            emailExportFormats = ReportExportFormatText.AllFormats.ToList();
            // Email export drops PRINT as well as REBUILD. If a format is absent, Find returns
            // null and Remove(null) just returns false.
            emailExportFormats.Remove(emailExportFormats.Find(f => f.ReportFmt == ReportExportFormat.PRINT));
            emailExportFormats.Remove(emailExportFormats.Find(f => f.ReportFmt == ReportExportFormat.REBUILD));

            graphicExportFormats = new List<ReportExportFormatTextMapping>();
            // Holds exactly one entry, which is why every place that shows this list selects
            // graphicExportFormats[0].
            graphicExportFormats.Add(ReportExportFormatText.AllFormats.ToList().Find(f => f.ReportFmt == ReportExportFormat.REBUILD));

            // File export is switched on here only for users who have the reportToFile function.
            // Otherwise rbFile keeps whatever state the markup gives it.
            if (DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.USER, "reportToFile"))
            {
                rbFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reports unsaved work: it returns true only during an edit, and only when Save is enabled
        /// or the mandatory fields fail. Calling it runs EvaluateMandatoryFields, which also
        /// updates the content state of the fields it checks. Example: an edit with Save disabled
        /// but an empty job name returns true.
        /// </summary>
        public bool HasWorkspaceChanged()
        {
            if (editInProgress)
            {
                if (btSaveDetails.IsEnabled || !EvaluateMandatoryFields())
                { return true; }
            }

            return false;
        }

        /// <summary>
        /// Only sets a flag. The work happens in UserControl_Loaded, so call this before the
        /// control is loaded.
        /// </summary>
        public void PrepareToBeSelected()
        {
            selectWorkSpacePending = true;
        }

        /// <summary>
        /// Stores the job to open and marks an edit as pending. UserControl_Loaded acts on it only
        /// if PrepareToBeSelected was also called, and the reload there swaps the job for the
        /// reloaded instance with the same Id.
        /// </summary>
        public void PrepareSelectAndModifyJob(ReportJob reportJob)
        {
            currentJob = reportJob;
            editPending = true;
        }

        /// <summary>
        /// Custom sort: marking the event handled stops the DataGrid's own sort. The column's
        /// direction is then toggled and a ScheduledJobsComparer is set on the default view.
        /// </summary>
        private void dgJobs_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridColumn column = e.Column;
            IComparer comparer = null;
            e.Handled = true;

            // Any state other than Ascending, including null for a column that was never sorted,
            // becomes Ascending, and Ascending becomes Descending. Example: the first click sorts
            // ascending, the second descending, the third ascending again.
            ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ?
                                            ListSortDirection.Ascending : ListSortDirection.Descending;
            column.SortDirection = direction;

            // The cast holds because ItemsSource is an ObservableCollection, whose default view is
            // a ListCollectionView. A new ItemsSource from btRefresh_Click gets a new view without
            // this CustomSort.
            ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(dgJobs.ItemsSource);

            // The compared field is picked by casting the column's DisplayIndex to JobColumn. The
            // enum's order must therefore match the displayed column order, and moving columns
            // changes which field is compared.
            comparer = new ScheduledJobsComparer(direction, (ScheduledJobsComparer.JobColumn)(e.Column.DisplayIndex));
            lcv.CustomSort = comparer;
        }

        /// <summary>
        /// Runs on every load but does its work only once per PrepareToBeSelected. It locks the
        /// main window's report select, filter and create-report buttons, reloads the jobs, and
        /// opens the chosen job for editing if PrepareSelectAndModifyJob was called.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (selectWorkSpacePending)
            {
                selectWorkSpacePending = false;

                mainWindow.myCustomSelect.IsEnabled = false;
                mainWindow.myCustomFilter.IsEnabled = false;
                mainWindow.myCustomSelect.gridButtonsCreateReport.IsEnabled = false;

                btRefresh_Click(null, null);

                if (editPending)
                {
                    editPending = false;

                    // btModify_Click sets the disabled row style only when it has a sender, so
                    // code callers set it here first.
                    dgJobs.RowStyle = (Style)FindResource("DisabledStyle");
                    // Returns at once if the reload left no row selected, for example when the
                    // pending job's Id was no longer in the list.
                    btModify_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Leaves the workspace. It asks before discarding unsaved changes, cancels any open edit,
        /// selects the main window's default workspace and unlocks the report select and filter
        /// controls. Answering No to the dialog leaves everything as it is.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (HasWorkspaceChanged())
            {
                if (!GuiTools.ShowYesNoDialog(Properties.ReportLanguage.CONFIRM_SKIP_CHANGED_SCHEDULE_DIALOG_TEXT))
                { return; }
            }
            if (editInProgress)
            { btCancelDetails_Click(null, null); }

            mainWindow.SelectDefaultWorkspace();

            mainWindow.myCustomSelect.IsEnabled = true;
            mainWindow.myCustomFilter.IsEnabled = true;
            mainWindow.myCustomSelect.gridButtonsCreateReport.IsEnabled = true;
            // The schedule button takes on the show button's current enabled state.
            mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = mainWindow.myCustomFilter.btnShowReport.IsEnabled;
            // Clears the report selection in the main window, which SetFields had set from a job.
            mainWindow.myCustomSelect.lvReports.SelectedItem = null;
            mainWindow.myCustomSelect.DeselectReport();
            mainWindow.myCustomSelect.EvaluateContent();
        }

        /// <summary>
        /// Starts an edit of currentJob and does nothing when no row is selected. The grid actions
        /// are locked and only Cancel is enabled, because Save waits for EvaluateSave. The details
        /// pane works on a clone, so currentJob stays as loaded until Save.
        /// </summary>
        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            if (dgJobs.SelectedItem == null)
            { return; }

            btModify.IsEnabled = false;
            btAdd.IsEnabled = false;
            btRemove.IsEnabled = false;
            btRun.IsEnabled = false;
            btRefresh.IsEnabled = false;
            btCancelDetails.IsEnabled = true;

            // Edits go to the clone, so Cancel only has to drop it and reload the fields from
            // currentJob.
            clonedJob = currentJob.Clone();
            editInProgress = true;
            EnableDetailFields();

            // A null sender means a call from code. UserControl_Loaded and btAdd_Click set the
            // disabled row style themselves before calling.
            if (sender != null)
            {
                dgJobs.RowStyle = (Style)FindResource("DisabledStyle");
            }

            // Only the job's creator may change its report and filter through the main window's
            // controls. For anyone else these stay locked while the details pane is editable.
            if (clonedJob.CreatorAgentName == ReportUser.CurrentUser.UserName)
            {
                mainWindow.myCustomSelect.IsEnabled = true;
                mainWindow.myCustomFilter.IsEnabled = true;
            }
            else
            {
                mainWindow.myCustomSelect.IsEnabled = false;
                mainWindow.myCustomFilter.IsEnabled = false;
            }

            // The filter's schedule button is switched off here. Within this control, only
            // buttonClose_Click turns it back on.
            mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = false;

            mainWindow.myCustomSelect.EvaluateContent();
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // Creates a job through DialogCreateSchedule. On OK the job is appended to the grid
            // and selected, which fills the details pane through the selection change, and it is
            // then opened for editing at once.
            DialogCreateSchedule dialog = new DialogCreateSchedule(this.mainWindow);
            dialog.Owner = mainWindow;

            bool? ret = dialog.ShowDialog();
            if (ret == true && ret != null)
            {
                currentJob = dialog.ReportJob;

                dgJobs.RowStyle = (Style)FindResource("DisabledStyle");
                InsertJobInGrid();
                btModify_Click(null, null);
            }
        }

        private void btRemove_Click(object sender, RoutedEventArgs e)
        {
            // Asks first, naming the job by its GuiName. Answering No leaves the job untouched.
            if (GuiTools.ShowYesNoDialog(string.Format(Properties.ReportLanguage.WSSCHEDULE_CONFIRM_DELETE_SCHEDULE_DIALOG_FMT, currentJob.GuiName)) == false)
            { return; }

            // The database delete comes first, so the row is removed from the grid only when the
            // delete succeeded. A StoredProcedureException is shown as a mapped error text, and
            // the grid stays as it was.
            try
            {
                currentJob.DeleteAndSave();
                DeleteJobInGrid();
            }
            catch (StoredProcedureException sx)
            {
                string errorText = string.Format(Properties.ReportLanguage.ERROR_DELETING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(sx));
                MessageBox.Show(errorText, "", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btRun_Click(object sender, RoutedEventArgs e)
        {
            // An incomplete job cannot be started. The user is told, and nothing is sent.
            if (currentJob.Complete == false)
            {
                MessageBox.Show(Properties.ReportLanguage.WSSCHEDULE_JOB_NOT_COMPLETE_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            try
            {
                // Asks the report server to start the job now, by Id. The pending flag is then set
                // locally, so the selection handler treats the job as busy (Run, Modify and Remove
                // off) until btRefresh_Click reloads it.
                DbPort.RptSrvJobStartManual(currentJob.Id);

                btRun.IsEnabled = false;
                btModify.IsEnabled = false;

                currentJob.Schedule.ManualStartPending = true;
                // Re-inserting the row makes the grid redraw it, and the selection change lets
                // dgJobs_SelectionChanged re-evaluate the buttons.
                RefreshJobInGrid();
            }
            catch (StoredProcedureException sx)
            {
                string errorText = string.Format(Properties.ReportLanguage.ERROR_RUNNING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(sx));
                MessageBox.Show(errorText, "", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btLog_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal log viewer for the selected job.
            ScheduleLogWindow window = new ScheduleLogWindow(mainWindow, currentJob);
            window.ShowDialog();
        }

        /// <summary>
        /// Reloads all jobs into the cache, gives the grid a new collection built from them, and
        /// reselects the job that was current. The reload yields new instances, so the old
        /// currentJob is matched by Id rather than by reference. If its Id is gone, currentJob
        /// becomes null.
        /// </summary>
        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            DbPort.DbCache.GetReportJobs();
            ObservableCollection<ReportJob> jobList = new ObservableCollection<ReportJob>(DbPort.DbCache.AllJobs);

            dgJobs.ItemsSource = jobList;

            ReportJob newCurrentJob = null;
            if (currentJob != null)
            {
                foreach (ReportJob job in jobList)
                {
                    if (job.Id == currentJob.Id)
                    {
                        newCurrentJob = job;
                        break;
                    }
                }
            }

            currentJob = newCurrentJob;

            if (currentJob != null)
            {
                // Selecting the job runs dgJobs_SelectionChanged, which sets the buttons and fills
                // the details pane from the reloaded data.
                dgJobs.SelectedItem = currentJob;
                dgJobs.ScrollIntoView(currentJob);
            }
        }

        /// <summary>
        /// Toggles a job's enabled flag directly through DbPort, outside any edit. Enabling an
        /// incomplete job is refused, and re-inserting the row makes the grid show the unchanged
        /// value again.
        /// </summary>
        private void cbEnabled_Click(object sender, RoutedEventArgs e)
        {
            if (!currentJob.Schedule.ScheduleEnabled && !currentJob.Complete)
            {
                MessageBox.Show(Properties.ReportLanguage.WSSCHEDULE_JOB_NOT_COMPLETE_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                RefreshJobInGrid();

                return;
            }

            try
            {
                DateTime? NextStartTime = null;

                // The flag is flipped before the call so that a next start time is computed only
                // for a job being enabled. Disabling sends null.
                currentJob.Schedule.ScheduleEnabled = !currentJob.Schedule.ScheduleEnabled;
                
                if (currentJob.Schedule.ScheduleEnabled)
                {
                    NextStartTime = currentJob.Schedule.GetNextScheduledTime(DateTime.Now);
                }

                DbPort.RptSrvJobEnableSchedule(currentJob.Id,
                    currentJob.Schedule.ScheduleEnabled,
                    NextStartTime);


                // The local NextStartTime is updated only on enable, and only after the call
                // returned without error. On disable it keeps its old value.
                if (currentJob.Schedule.ScheduleEnabled)
                {
                    currentJob.Schedule.NextStartTime = NextStartTime;
                }

                RefreshJobInGrid();
                return;
            }
            catch (StoredProcedureException sx)
            {
                string errorText = string.Format(Properties.ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(sx));
                MessageBox.Show(errorText, "", MessageBoxButton.OK, MessageBoxImage.Hand);

                // On failure the flag is flipped back, so the local job holds the value it had
                // before the click.
                currentJob.Schedule.ScheduleEnabled = !currentJob.Schedule.ScheduleEnabled;

                RefreshJobInGrid();
                return;
            }
        }

        /// <summary>
        /// Saves the clone. If the owner was changed, the new owner must first be among the valid
        /// owners the database returns for this job and the filter's org-area value string (empty
        /// when there is no filter). If not, or if that lookup fails, nothing is saved and the edit
        /// stays open.
        /// </summary>
        private void btSaveDetails_Click(object sender, RoutedEventArgs e)
        {
            if (clonedJob.CreatorAgentName != currentJob.CreatorAgentName)
            {
                try
                {
                    string valueString;
                    if (clonedJob.Filter != null)
                    { valueString = clonedJob.Filter.ToValueStringOrgArea(); }
                    else
                    { valueString = ""; }

                    List<ReportJobValidOwner> validOwners = DbPort.ReportJobGetValidOwners(clonedJob.Id, valueString);

                    if (validOwners.Find(v => v.UserName == clonedJob.CreatorAgentName) == null)
                    {
                        MessageBox.Show(mainWindow, Properties.ReportLanguage.ERROR_SAVING_SCHEDULE_OWNER_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                catch (StoredProcedureException sx)
                {
                    MessageBoxImage messageImage = MessageBoxImage.Hand;
                    string message = string.Format(Properties.ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(sx));

                    MessageBox.Show(mainWindow, message, "", MessageBoxButton.OK, messageImage);
                    return;
                }
            }

            try
            {
                // While this is set, dgJobs_SelectionChanged returns at once. Without it, the
                // row replacement and the Remove/Insert in RefreshJobInGrid would change the
                // selection and re-enter the save-or-cancel prompt mid-save.
                saveInProgress = true;
                clonedJob.SaveToDb();
                // The saved clone takes the job's place in the grid, so a new job keeps the Id
                // the database gave it and the grid and fields show what was saved.
                ObservableCollection<ReportJob> jobs = dgJobs.ItemsSource as ObservableCollection<ReportJob>;
                jobs[jobs.IndexOf(currentJob)] = clonedJob;
                // From here on the clone is the grid's job, so RefreshJobInGrid and SetFields work
                // on what was saved.
                currentJob = clonedJob;
                RefreshJobInGrid();
                saveInProgress = false;

                // The edit ends only after the save succeeded. On failure the catch below keeps it
                // open.
                editInProgress = false;

                btModify.IsEnabled = true;
                btAdd.IsEnabled = true;
                btRemove.IsEnabled = true;
                dgJobs.ColumnFromDisplayIndex(1).IsReadOnly = false;
                // Run stays off for a job that is running or waiting for a manual start, matching
                // the rule in dgJobs_SelectionChanged.
                if (currentJob.Schedule.InProgress || currentJob.Schedule.ManualStartPending)
                { btRun.IsEnabled = false; }
                else
                { btRun.IsEnabled = true; }
                btRefresh.IsEnabled = true;
                btSaveDetails.IsEnabled = false;
                btCancelDetails.IsEnabled = false;
                DisableDetailFields();

                dgJobs.RowStyle = (Style)FindResource("EnabledStyle");
                // Refills the details pane from the job just saved.
                SetFields();

                // Outside an edit, the main window's report select and filter stay locked while
                // this workspace is open.
                mainWindow.myCustomSelect.IsEnabled = false;
                mainWindow.myCustomFilter.IsEnabled = false;
            }
            catch (StoredProcedureException sx)
            {
                string errorText = string.Format(Properties.ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(sx));
                MessageBox.Show(errorText, "", MessageBoxButton.OK, MessageBoxImage.Hand);

                // The edit stays open with the clone unchanged, so the user can try the save again
                // or cancel.
                btSaveDetails.IsEnabled = true;
                saveInProgress = false;
            }
        }

        /// <summary>
        /// Removes currentJob from the collection and puts it back at the same index, which makes
        /// the grid rebuild its row from the job's current values; it then reselects and scrolls to
        /// it. The index is read before Remove, and the removal clears the selection, which is why
        /// the selection is set again.
        /// </summary>
        private void RefreshJobInGrid()
        {
            int index = dgJobs.Items.IndexOf(currentJob);
            ObservableCollection<ReportJob> jobList = dgJobs.ItemsSource as ObservableCollection<ReportJob>;

            jobList.Remove(currentJob);
            jobList.Insert(index, currentJob);
            dgJobs.SelectedItem = currentJob;
            dgJobs.ScrollIntoView(currentJob);
        }

        /// <summary>
        /// Appends currentJob at the end of the underlying collection and selects it, which fills
        /// the details pane through dgJobs_SelectionChanged.
        /// </summary>
        private void InsertJobInGrid()
        {
            ObservableCollection<ReportJob> jobList = dgJobs.ItemsSource as ObservableCollection<ReportJob>;

            jobList.Add(currentJob);
            dgJobs.SelectedItem = currentJob;
            dgJobs.ScrollIntoView(currentJob);
        }

        /// <summary>
        /// Only removes the row. If the selection becomes empty, dgJobs_SelectionChanged turns off
        /// Modify, Remove and Run and resets the fields.
        /// </summary>
        private void DeleteJobInGrid()
        {
            ObservableCollection<ReportJob> jobList = dgJobs.ItemsSource as ObservableCollection<ReportJob>;

            jobList.Remove(currentJob);
        }

        /// <summary>
        /// Ends an edit without saving. The edits lived only in the clone, so dropping it and
        /// calling SetFields on currentJob brings the controls back to the stored job.
        /// buttonClose_Click and dgJobs_SelectionChanged also call this, passing null arguments.
        /// </summary>
        private void btCancelDetails_Click(object sender, RoutedEventArgs e)
        {
            clonedJob = null;
            editInProgress = false;
            btModify.IsEnabled = true;
            btAdd.IsEnabled = true;
            btRemove.IsEnabled = true;
            dgJobs.ColumnFromDisplayIndex(1).IsReadOnly = false;
            if (currentJob.Schedule.InProgress || currentJob.Schedule.ManualStartPending)
            { btRun.IsEnabled = false; }
            else
            { btRun.IsEnabled = true; }
            btRefresh.IsEnabled = true;
            btSaveDetails.IsEnabled = false;
            btCancelDetails.IsEnabled = false;
            DisableDetailFields();

            dgJobs.RowStyle = (Style)FindResource("EnabledStyle");

            mainWindow.myCustomSelect.IsEnabled = false;
            mainWindow.myCustomFilter.IsEnabled = false;

            SetFields();
        }
        
        /// <summary>
        /// Keeps currentJob, the buttons and the details pane in step with the grid selection.
        /// During an edit, leaving the row asks whether to save when Save is enabled. Either way
        /// the edit is then cancelled before the new row is loaded.
        /// </summary>
        private void dgJobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Swapping rows during a save changes the selection, and those changes must neither
            // prompt again nor reload the fields.
            if (saveInProgress)
            {
                return;
            }

            if (editInProgress)
            {
                if (btSaveDetails.IsEnabled)
                {
                    MessageBoxResult res = MessageBox.Show(Properties.ReportLanguage.WSSCHEDULE_CONFIRM_SAVE_SCHEDULE_DIALOG_TEXT, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (res == MessageBoxResult.Yes)
                    {
                        // Blocks re-entry from the Remove and Insert below, which change the
                        // selection while this handler is still running.
                        saveInProgress = true;
                        try
                        {
                            // If the save throws, the error is shown and the edit is still
                            // cancelled below, so the changes are not kept.
                            clonedJob.SaveToDb();
                            int index = dgJobs.Items.IndexOf(currentJob);
                            ObservableCollection<ReportJob> jobList = dgJobs.ItemsSource as ObservableCollection<ReportJob>;

                            // The saved clone goes back in the job's place.
                            jobList.Remove(currentJob);
                            jobList.Insert(index, clonedJob);
                        }
                        catch (StoredProcedureException sx)
                        {
                            string errorText = string.Format(Properties.ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(sx));
                            MessageBox.Show(errorText, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        saveInProgress = false;
                    }
                }
                // Runs after a Yes, a No or a failed save alike. SetFields inside it uses the old
                // currentJob, which the code below then replaces with the new selection.
                btCancelDetails_Click(null, null);
            }

            // With no row selected, only Add stays on and the details pane shows the defaults.
            if (dgJobs.SelectedItem == null)
            {
                btModify.IsEnabled = false;
                btAdd.IsEnabled = true;
                btRemove.IsEnabled = false;
                btRun.IsEnabled = false;

                ResetFields();

                return;
            }

            currentJob = dgJobs.SelectedItem as ReportJob;

            // A job that is running or waiting for a manual start cannot be modified, run or
            // removed until it is free again.
            if (currentJob.Schedule.ManualStartPending || currentJob.Schedule.InProgress)
            { btModify.IsEnabled = false; }
            else
            { btModify.IsEnabled = true; }

            btAdd.IsEnabled = true;
            if (currentJob.Schedule.InProgress || currentJob.Schedule.ManualStartPending)
            {
                btRun.IsEnabled = false;
                btRemove.IsEnabled = false;
            }
            else
            {
                btRun.IsEnabled = true;
                btRemove.IsEnabled = true;
            }

            // SetFields fills the controls, and EvaluateMandatoryFields then marks missing or
            // invalid ones even though no edit is open.
            SetFields();
            EvaluateMandatoryFields();
        }

        /// <summary>
        /// Opens the job's command dialog from a routed command. It does so only when a job is
        /// selected and no edit or save is under way.
        /// </summary>
        private void btCmd_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (currentJob == null)
            { return; }

            if (saveInProgress)
            { return; }
            if (editInProgress)
            { return; }

            DialogShowJobCommand window = new DialogShowJobCommand(mainWindow, currentJob.Id, currentJob.GuiName, mainWindow);

            window.ShowDialog();
        }
        /// <summary>
        /// Decides whether the job's owner may be changed. The button starts enabled and each rule
        /// can only turn it off: the user needs the STATREPORT statReport function and must be the
        /// creator of currentJob, the report must not be a non-global TailoredReport, and the
        /// filter must not be a USER-type NamedFilter.
        /// </summary>
        private void EvaluateChangeOwnerButton(ReportJob job)
        {
            btnChangeOwner.IsEnabled = true;

            if (!DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.STATREPORT, "statReport"))
            {
                btnChangeOwner.IsEnabled = false;
                return;
            }

            // This compares with currentJob, not with the job passed in. When EvaluateSave passes
            // the clone after an owner change, the original creator still counts, so the button
            // stays on.
            if (ReportUser.CurrentUser.UserName != currentJob.CreatorAgentName)
            {
                btnChangeOwner.IsEnabled = false;
                return;
            }

            // The last two rules do not return, but since they can only disable the button, their
            // order does not matter.
            if (job.Report is TailoredReport && !(job.Report as TailoredReport).Global)
            {
                btnChangeOwner.IsEnabled = false;
            }

            if (job.Filter != null && job.Filter is NamedFilter && (job.Filter as NamedFilter).FilterType == NamedFilterType.USER)
            {
                btnChangeOwner.IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies currentJob into every control of the details pane, then points the main window's
        /// report select and filter at the job's report and filter. ResetFields runs first, so
        /// controls that this job's export or schedule type leaves untouched show the defaults.
        /// </summary>
        private void SetFields()
        {
            ResetFields();

            tbJobGuiName.Text = currentJob.GuiName;
            cbScheduleEnabled.IsChecked = currentJob.Schedule.ScheduleEnabled;

            cbLanguage.SelectedItem = languageList.Find(l => l.Language == currentJob.LangName);

            // Creator and org-area texts are quoted with ContentQuoteUnderscore for the labels.
            // EvaluateSave reads them back with ContentUnquoteUnderscore, so these labels are the
            // source of the clone's owner fields.
            lbCreator.Content = GuiTools.ContentQuoteUnderscore(currentJob.CreatorAgentName);
            lbFirstName.Content = GuiTools.ContentQuoteUnderscore(currentJob.CreatorAgentFirstName);
            lbLastName.Content = GuiTools.ContentQuoteUnderscore(currentJob.CreatorAgentLastName);
            lbOrgAreaName.Content = GuiTools.ContentQuoteUnderscore(currentJob.OrgAreaName);
            lbOrgAreaGuiDesc.Content = GuiTools.ContentQuoteUnderscore(currentJob.AgentOrgAreaGuiDesc);
            lbLastChanged.Content = CGDateTime.DateTimeToGuiDateTime(currentJob.LastChangedTime);
            lbLastChangedBy.Content = GuiTools.ContentQuoteUnderscore(currentJob.LastChangedAgentName);
            lbLastChangedFirstName.Content = GuiTools.ContentQuoteUnderscore(currentJob.LastChangedAgentFirstName);
            lbLastChangedLastName.Content = GuiTools.ContentQuoteUnderscore(currentJob.LastChangedAgentLastName);

            // The owner button follows currentJob's creator and the job's report and filter.
            EvaluateChangeOwnerButton(currentJob);

            // Email jobs are offered the email formats and file jobs all formats. In either case,
            // a report whose layout is not STANDARD gets only the REBUILD entry.
            if (currentJob.ExportParameters is EmailExportParameters)
            {
                EmailExportParameters eep = currentJob.ExportParameters as EmailExportParameters;

                if (currentJob.Report.GetLayoutType() == LayoutType.STANDARD)
                {
                    cbExportFormat.ItemsSource = emailExportFormats;
                    cbExportFormat.SelectedItem = emailExportFormats.Find(f => f.ReportFmt == currentJob.ExportParameters.Format);
                }
                else
                {
                    cbExportFormat.ItemsSource = graphicExportFormats;
                    cbExportFormat.SelectedItem = graphicExportFormats[0];
                }

                // ResetFields has already checked rbEmail, so this assignment is no change and
                // raises no Checked event.
                rbEmail.IsChecked = true;
                tbAddresses.Text = eep.EmailToList;
                tbEmailText.Text = eep.EmailBodyText;
            }
            else
            {
                FileExportParameters fep = currentJob.ExportParameters as FileExportParameters;

                if (currentJob.Report.GetLayoutType() == LayoutType.STANDARD)
                {
                    cbExportFormat.ItemsSource = allExportFormats;
                    cbExportFormat.SelectedItem = allExportFormats.Find(f => f.ReportFmt == currentJob.ExportParameters.Format);
                }
                else
                {
                    cbExportFormat.ItemsSource = graphicExportFormats;
                    cbExportFormat.SelectedItem = graphicExportFormats[0];
                }

                // ResetFields left rbEmail checked, so this raises rbFile_Checked. That handler
                // reloads the list for currentJob but keeps the selected format when the list
                // contains it.
                rbFile.IsChecked = true;
                tbFileName.Text = fep.FileName;

                // Only the JOB directory type has a directory name. For DATE the box keeps the
                // empty text from ResetFields.
                if (fep.FileDirType == ReportExportFileDirType.DATE)
                {
                    rbDirTypeDate.IsChecked = true;
                }
                else
                {
                    rbDirTypeJob.IsChecked = true;
                    tbFileDirName.Text = fep.FileDirName;
                }
            }

            // Manual jobs leave the schedule box unchecked. Run-once and repeat jobs fill in the
            // first date and start time, and only repeat jobs fill in the day rules.
            if (currentJob.Schedule is ManualSchedule)
            {
                cbOnceOrRepeatSchedule.IsChecked = false;
            }
            else if (currentJob.Schedule is RunOnceSchedule)
            {
                RunOnceSchedule ros = currentJob.Schedule as RunOnceSchedule;

                cbOnceOrRepeatSchedule.IsChecked = true;
                lbFirstDate.Content = CGDateTime.DateTimeToGuiShortDate(ros.FirstDate);
                tpStartTimeInDay.SelectedTime = ros.StartTimeInDay;
                cbRepeat.IsChecked = false;
            }
            else
            {
                RepeatSchedule rs = currentJob.Schedule as RepeatSchedule;

                cbOnceOrRepeatSchedule.IsChecked = true;
                lbFirstDate.Content = CGDateTime.DateTimeToGuiShortDate(rs.FirstDate);
                tpStartTimeInDay.SelectedTime = rs.StartTimeInDay;
                cbRepeat.IsChecked = true;

                if (rs.DayValue is DailyScheduleDayType)
                {
                    rbDaily.IsChecked = true;
                }
                else if (rs.DayValue is WeekDaysScheduleDayType)
                {
                    WeekDaysScheduleDayType wsdt = rs.DayValue as WeekDaysScheduleDayType;
                    rbWeekly.IsChecked = true;

                    // ResetFields checked all seven days, so they are cleared before the job's own
                    // days are set.
                    cbMonday.IsChecked = false;
                    cbTuesday.IsChecked = false;
                    cbWednesday.IsChecked = false;
                    cbThursday.IsChecked = false;
                    cbFriday.IsChecked = false;
                    cbSaturday.IsChecked = false;
                    cbSunday.IsChecked = false;

                    foreach (ScheduleWeekDays wd in wsdt.WeekDays)
                    {
                        switch (wd)
                        {
                            case ScheduleWeekDays.MONDAY: cbMonday.IsChecked = true; break;
                            case ScheduleWeekDays.TUESDAY: cbTuesday.IsChecked = true; break;
                            case ScheduleWeekDays.WEDNESDAY: cbWednesday.IsChecked = true; break;
                            case ScheduleWeekDays.THURSDAY: cbThursday.IsChecked = true; break;
                            case ScheduleWeekDays.FRIDAY: cbFriday.IsChecked = true; break;
                            case ScheduleWeekDays.SATURDAY: cbSaturday.IsChecked = true; break;
                            case ScheduleWeekDays.SUNDAY: cbSunday.IsChecked = true; break;
                        }
                    }
                }
                else if (rs.DayValue is NumberedDaysScheduleDayType)
                {
                    NumberedDaysScheduleDayType nsdt = rs.DayValue as NumberedDaysScheduleDayType;
                    rbMonthly.IsChecked = true;
                    tbNumberedDays.Text = nsdt.NumberedDays;
                }

                // A repetition of 0 means no repeat within the day. Any other value comes with a
                // stop time, because EvaluateSave stores it that way, so StopTimeInDay.Value is
                // read only in that case.
                if (rs.DayRepetition == 0)
                { cbDayRepetition.IsChecked = false; }
                else
                {
                    cbDayRepetition.IsChecked = true;
                    npDayRepetition.SelectedNumber = rs.DayRepetition;
                    tpStopTimeInDay.SelectedTime = rs.StopTimeInDay.Value;
                }

                // No last date means the schedule has no end date.
                if (rs.LastDate == null)
                { cbLastDate.IsChecked = false; }
                else
                {
                    cbLastDate.IsChecked = true;
                    lbLastDate.Content = CGDateTime.DateTimeToGuiShortDate(rs.LastDate.Value);
                }

            }

            // The main window's report select and filter then show this job's report and filter
            // settings.
            mainWindow.myCustomSelect.CurrentReport = currentJob.Report;

            if (currentJob != null)
            {
                mainWindow.myCustomFilter.LoadReportJob(currentJob);
            }
        }

        /// <summary>
        /// Puts the details pane back to its defaults when no job is selected: enabled, the user's
        /// language, a manual schedule, today's date and the current time, daily with all weekdays,
        /// days 1-31, no in-day repetition (preset to 60, stop 23:59), no last date, email export
        /// and an empty format list. It also clears the main window's report selection.
        /// </summary>
        private void ResetFields()
        {
            tbJobGuiName.Text = "";

            lbCreator.Content = "";
            lbFirstName.Content = "";
            lbLastName.Content = "";
            lbOrgAreaName.Content = "";
            lbOrgAreaGuiDesc.Content = "";
            lbLastChanged.Content = "";
            lbLastChangedBy.Content = "";
            lbLastChangedFirstName.Content = "";
            lbLastChangedLastName.Content = "";

            cbScheduleEnabled.IsChecked = true;

            cbLanguage.SelectedItem = languageList.Find(l => l.Language == ReportUser.CurrentUser.LangName);

            cbOnceOrRepeatSchedule.IsChecked = false;
            lbFirstDate.Content = CGDateTime.DateTimeToGuiShortDate(DateTime.Now);
            tpStartTimeInDay.SelectedTime = DateTime.Now;
            cbRepeat.IsChecked = false;

            rbDaily.IsChecked = true;

            cbMonday.IsChecked = true;
            cbTuesday.IsChecked = true;
            cbWednesday.IsChecked = true;
            cbThursday.IsChecked = true;
            cbFriday.IsChecked = true;
            cbSaturday.IsChecked = true;
            cbSunday.IsChecked = true;

            tbNumberedDays.Text = "1-31";

            cbDayRepetition.IsChecked = false;
            npDayRepetition.SelectedNumber = 60;
            tpStopTimeInDay.SelectedTime = CGDateTime.DbTimeToDateTime("23:59");


            cbLastDate.IsChecked = false;
            lbLastDate.Content = CGDateTime.DateTimeToGuiShortDate(DateTime.Now);

            cbExportFormat.ItemsSource = null;

            rbEmail.IsChecked = true;
            tbAddresses.Text = "";
            tbEmailText.Text = "";

            tbFileName.Text = "";
            rbDirTypeDate.IsChecked = true;
            tbFileDirName.Text = "";

            mainWindow.myCustomSelect.lvReports.SelectedItem = null;
            mainWindow.myCustomSelect.DeselectReport();
        }

        // ////////////////////////////////////////////////
        // Evaluation
        // ////////////////////////////////////////////////
        private bool EvaluateMandatoryFields()
        {
            // Checks the fields that Save needs and marks each one's content state. A missing
            // report, or a filter that cannot show the report, fails the result without marking
            // any control. Each later check marks its control even when that option is not in use,
            // but fails the result only when it is: invalid numbered days show an error under
            // Daily and still pass, while under Monthly they make the result false.
            bool result = true;

            // Report & filter
            if (mainWindow.myCustomSelect.CurrentReport == null)
            { result = false; }
            else if (!mainWindow.myCustomFilter.IsReportShowable())
            { result = false; }

            // Mandatory fields
            if (string.IsNullOrWhiteSpace(tbJobGuiName.Text))
            {
                GuiTools.SetContentState(tbJobGuiName, GuiTools.ContentState.Missing);
                result = false;
            }
            else
            { GuiTools.SetContentState(tbJobGuiName, GuiTools.ContentState.Complete); }

            try
            {
                // Parsing through the NumberedDays constructor is the validity test, and any
                // exception counts as invalid text.
                NumberedDays nd = new NumberedDays(tbNumberedDays.Text);
                GuiTools.SetContentState(tbNumberedDays, GuiTools.ContentState.Complete);
            }
            catch (Exception)
            {
                GuiTools.SetContentState(tbNumberedDays, GuiTools.ContentState.Error);
                if (rbMonthly.IsChecked == true)
                { result = false; }
            }

            // No weekday checked marks the day panel as missing, but it fails the result only for
            // a weekly schedule.
            if (cbMonday.IsChecked != true && cbTuesday.IsChecked != true && cbWednesday.IsChecked != true && cbThursday.IsChecked != true && cbFriday.IsChecked != true && cbSaturday.IsChecked != true && cbSunday.IsChecked != true)
            {
                GuiTools.SetContentState(spWeekDays, GuiTools.ContentState.Missing);
                if (rbWeekly.IsChecked == true)
                { result = false; }
            }
            else
            { GuiTools.SetContentState(spWeekDays, GuiTools.ContentState.Complete); }

            // Recipient address validity
            if ((cbValidateRecipients.IsChecked == true && !EmailRecipients.IsValidEmailAddressList(tbAddresses.Text))
                || (cbValidateRecipients.IsChecked != true && string.IsNullOrWhiteSpace(tbAddresses.Text)))
            {
                // With validation checked, the addresses must form a valid list; without it, they
                // only need to be non-blank. Either way this fails the result only for email
                // export.
                GuiTools.SetContentState(tbAddresses, GuiTools.ContentState.Error);
                if (rbEmail.IsChecked == true)
                { result = false; }
            }
            else
            { GuiTools.SetContentState(tbAddresses, GuiTools.ContentState.Complete); }

            // A blank directory name matters only for the JOB directory type.
            if (string.IsNullOrWhiteSpace(tbFileDirName.Text))
            {
                GuiTools.SetContentState(tbFileDirName, GuiTools.ContentState.Missing);
                if (rbDirTypeJob.IsChecked == true)
                { result = false; }
            }
            else
            { GuiTools.SetContentState(tbFileDirName, GuiTools.ContentState.Complete); }

            // An export format must be selected whatever the export type, and ResetFields leaves
            // none selected.
            if (cbExportFormat.SelectedValue == null)
            { result = false; }

            return result;
        }

        private void EvaluateSave()
        {
            // Rebuilds clonedJob from every control and decides whether Save is enabled; every
            // change handler calls it during an edit. Name, language, owner, report, time period,
            // comment and filter are copied first. If the owner check or the mandatory fields
            // fail, it returns with Save off, and the schedule and export parameters keep what the
            // previous call built.
            clonedJob.GuiName = tbJobGuiName.Text;
            clonedJob.LangName = cbLanguage.SelectedValue as string;
            // Owner fields are read from the labels, which btnChangeOwner_Click rewrites, so a
            // newly chosen owner reaches the clone here.
            clonedJob.CreatorAgentName = GuiTools.ContentUnquoteUnderscore(lbCreator.Content.ToString());
            clonedJob.CreatorAgentFirstName = GuiTools.ContentUnquoteUnderscore(lbFirstName.Content.ToString());
            clonedJob.CreatorAgentLastName = GuiTools.ContentUnquoteUnderscore(lbLastName.Content.ToString());
            clonedJob.OrgAreaName = GuiTools.ContentUnquoteUnderscore(lbOrgAreaName.Content.ToString());
            clonedJob.AgentOrgAreaGuiDesc = GuiTools.ContentUnquoteUnderscore(lbOrgAreaGuiDesc.Content.ToString());

            clonedJob.Report = mainWindow.myCustomSelect.CurrentReport;

            // Time unit, time period and comment come from the main window's filter control.
            clonedJob.TimeUnit = (TimeUnit)mainWindow.myCustomFilter.cbTimeUnit.SelectedItem;
            clonedJob.TimePeriod = mainWindow.myCustomFilter.currentTimePeriod.MakeTimePeriod(clonedJob.TimeUnit);
            clonedJob.Comment = mainWindow.myCustomFilter.tbComment.Text;

            // An active named filter is used as it is. Otherwise the enabled parameters that have
            // a value become a ScheduledFilter, and if there are none the job gets no filter at
            // all.
            NamedFilter namedFilter = mainWindow.myCustomFilter.GetActiveFilter();
            if (namedFilter == null)
            {
                ScheduledFilter scheduledFilter = new ScheduledFilter();

                foreach (FilterParam fp in mainWindow.myCustomFilter.currentAllFilterParams)
                {
                    if (fp.IsEnabled && fp.HasValue)
                    {
                        FilterTerm ft = fp.MakeFilterTerm();
                        scheduledFilter.FilterTerms.Add(ft);
                    }
                }

                if (scheduledFilter.FilterTerms.Count() > 0)
                { clonedJob.Filter = scheduledFilter; }
                else
                { clonedJob.Filter = null; }
            }
            else
            { clonedJob.Filter = namedFilter; }

            // The owner button is recomputed for the clone's report and filter. A changed owner
            // that is no longer allowed blocks Save.
            EvaluateChangeOwnerButton(clonedJob);
            if (clonedJob.CreatorAgentName != currentJob.CreatorAgentName && !btnChangeOwner.IsEnabled)
            {
                btSaveDetails.IsEnabled = false;
                return;
            }

            if (EvaluateMandatoryFields() == false)
            {
                btSaveDetails.IsEnabled = false;
                return;
            }

            // An unchecked box means a manual-only schedule. Here, as in the other branches, the
            // running and manual-start flags are copied from the previous schedule so that
            // rebuilding it does not lose them.
            if (cbOnceOrRepeatSchedule.IsChecked != true)
            {
                ManualSchedule ms = new ManualSchedule();
                ms.ScheduleEnabled = cbScheduleEnabled.IsChecked.Value;
                ms.ManualStartPending = clonedJob.Schedule.ManualStartPending;
                ms.InProgress = clonedJob.Schedule.InProgress;
                clonedJob.Schedule = ms;
            }
            else
            {
                // Once
                if (cbRepeat.IsChecked != true)
                {
                    RunOnceSchedule ros = new RunOnceSchedule();
                    ros.ScheduleEnabled = cbScheduleEnabled.IsChecked.Value;
                    ros.ManualStartPending = clonedJob.Schedule.ManualStartPending;
                    ros.InProgress = clonedJob.Schedule.InProgress;
                    ros.FirstDate = CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString());
                    ros.StartTimeInDay = tpStartTimeInDay.SelectedTime;
                    clonedJob.Schedule = ros;
                }
                // Repeat
                else
                {
                    // The day rule follows the radio buttons: daily, the checked weekdays, or the
                    // numbered-days text, which EvaluateMandatoryFields has already parsed for a
                    // monthly schedule.
                    ScheduleDayType dayType;
                    if (rbDaily.IsChecked == true)
                    {
                        dayType = new DailyScheduleDayType();
                    }
                    else if (rbWeekly.IsChecked == true)
                    {
                        WeekDaysScheduleDayType wdsdt = new WeekDaysScheduleDayType();
                        wdsdt.WeekDays = new List<ScheduleWeekDays>();

                        if (cbMonday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.MONDAY); }
                        if (cbTuesday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.TUESDAY); }
                        if (cbWednesday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.WEDNESDAY); }
                        if (cbThursday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.THURSDAY); }
                        if (cbFriday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.FRIDAY); }
                        if (cbSaturday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.SATURDAY); }
                        if (cbSunday.IsChecked == true)
                        { wdsdt.WeekDays.Add(ScheduleWeekDays.SUNDAY); }

                        dayType = wdsdt;
                    }
                    else
                    {
                        dayType = new NumberedDaysScheduleDayType(tbNumberedDays.Text);
                    }

                    int dayRepetition;
                    DateTime? stopTimeInDay;
                    // In-day repetition switched off is stored as 0 with no stop time, and
                    // SetFields reads it back the same way.
                    if (cbDayRepetition.IsChecked != true)
                    {
                        dayRepetition = 0;
                        stopTimeInDay = null;
                    }
                    else
                    {
                        dayRepetition = npDayRepetition.SelectedNumber;
                        stopTimeInDay = tpStopTimeInDay.SelectedTime;
                    }

                    // An unchecked last date is stored as null, meaning no end date.
                    DateTime? lastDate;
                    if (cbLastDate.IsChecked != true)
                    { lastDate = null; }
                    else
                    { lastDate = CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString()); }

                    clonedJob.Schedule = new RepeatSchedule(
                        cbScheduleEnabled.IsChecked.Value,
                        clonedJob.Schedule.ManualStartPending,
                        clonedJob.Schedule.InProgress,
                        CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()),
                        lastDate,
                        tpStartTimeInDay.SelectedTime,
                        stopTimeInDay,
                        dayType,
                        dayRepetition);
                }
            }

            // Export parameters are rebuilt as email or file from the radio buttons.
            // EvaluateMandatoryFields has already required a selected format for the cast.
            if (rbEmail.IsChecked == true)
            {
                EmailExportParameters eep = new EmailExportParameters();
                eep.Format = (ReportExportFormat)cbExportFormat.SelectedValue;
                eep.EmailToList = tbAddresses.Text;
                eep.EmailBodyText = tbEmailText.Text;
                clonedJob.ExportParameters = eep;
            }
            else
            {
                FileExportParameters fep = new FileExportParameters();
                fep.Format = (ReportExportFormat)cbExportFormat.SelectedValue;
                fep.FileName = tbFileName.Text;

                // For the DATE directory type, any directory name typed in is dropped and stored
                // as empty.
                if (rbDirTypeDate.IsChecked == true)
                {
                    fep.FileDirType = ReportExportFileDirType.DATE;
                    fep.FileDirName = "";
                }
                else
                {
                    fep.FileDirType = ReportExportFileDirType.JOB;
                    fep.FileDirName = tbFileDirName.Text;
                }

                clonedJob.ExportParameters = fep;
            }

            // Save is enabled only for a job whose DbSaveStatus is NEW, which is Modified: a job
            // never saved, or one that differs from the job it was cloned from. Its next start
            // time is computed from now, so it matches the schedule about to be saved.
            if (clonedJob.DbSaveStatus == CGCommon.SaveStatus.NEW)
            {
                clonedJob.Schedule.NextStartTime = clonedJob.Schedule.GetNextScheduledTime(DateTime.Now);
                btSaveDetails.IsEnabled = true;
            }
            else
            { btSaveDetails.IsEnabled = false; }
        }

        // ////////////////////////////////////////////////
        // Enable / Disable
        // ////////////////////////////////////////////////
        private void EnableDetailFields()
        {
            // The whole details panel is switched as one. Modify enables it, and Save and Cancel
            // disable it.
            boJobdetails.IsEnabled = true;
        }

        private void DisableDetailFields()
        {
            boJobdetails.IsEnabled = false;
        }

        // ////////////////////////////////////////////////
        // View member update
        // ////////////////////////////////////////////////
        private void cbCreator_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Built when the tooltip opens, so it shows the names currently in the labels,
            // including a newly chosen owner.
            lbCreator.ToolTip = lbFirstName.Content + " " + lbLastName.Content;
        }

        private void cbLastChangedBy_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            lbLastChangedBy.ToolTip = lbLastChangedFirstName.Content + " " + lbLastChangedLastName.Content;
        }

        private void rbEmail_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the email settings and loads the email format list. The null check covers a
            // Checked event raised during InitializeComponent, before cvFile has been assigned.
            // During an edit the clone's report decides the list, otherwise currentJob's. The
            // selected format is kept if the list contains it, else the first entry is chosen: a
            // file job set to PRINT and switched to email gets emailExportFormats[0].
            if (cvFile == null)
                return;

            cvFile.Visibility = Visibility.Hidden;
            cvEmail.Visibility = Visibility.Visible;

            ReportJob job;
            if (editInProgress)
            { job = clonedJob; }
            else
            { job = currentJob; }

            if (job == null || job.Report.GetLayoutType() == LayoutType.STANDARD)
            {
                ReportExportFormatTextMapping selectedItem = cbExportFormat.SelectedItem as ReportExportFormatTextMapping;

                cbExportFormat.ItemsSource = emailExportFormats;
                if (selectedItem != null && emailExportFormats.Find(f => f.ReportFmt == selectedItem.ReportFmt) != null)
                { cbExportFormat.SelectedItem = emailExportFormats.Find(f => f.ReportFmt == selectedItem.ReportFmt); }
                else
                { cbExportFormat.SelectedItem = emailExportFormats[0]; }
            }
            else
            {
                cbExportFormat.ItemsSource = graphicExportFormats;
                cbExportFormat.SelectedItem = graphicExportFormats[0];
            }

            // Changing the export type can change validity, so Save is re-evaluated.
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void rbFile_Checked(object sender, RoutedEventArgs e)
        {
            // Counterpart of rbEmail_Checked for file export, using allExportFormats. A format
            // carried over from email is always found here, because the email list is a subset of
            // this one.
            if (cvFile == null)
                return;

            cvEmail.Visibility = Visibility.Hidden;
            cvFile.Visibility = Visibility.Visible;

            ReportJob job;
            if (editInProgress)
            { job = clonedJob; }
            else
            { job = currentJob; }

            if (job == null || job.Report.GetLayoutType() == LayoutType.STANDARD)
            {
                ReportExportFormatTextMapping selectedItem = cbExportFormat.SelectedItem as ReportExportFormatTextMapping;

                cbExportFormat.ItemsSource = allExportFormats;
                if (selectedItem != null && allExportFormats.Find(f => f.ReportFmt == selectedItem.ReportFmt) != null)
                { cbExportFormat.SelectedItem = allExportFormats.Find(f => f.ReportFmt == selectedItem.ReportFmt); }
                else
                { cbExportFormat.SelectedItem = allExportFormats[0]; }
            }
            else
            {
                cbExportFormat.ItemsSource = graphicExportFormats;
                cbExportFormat.SelectedItem = graphicExportFormats[0];
            }

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void rbDirTypeDate_Checked(object sender, RoutedEventArgs e)
        {
            // Hides the directory name for date-based directories, and EvaluateSave then stores an
            // empty name.
            if (tbFileDirName == null)
                return;

            tbFileDirName.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void rbDirTypeJob_Checked(object sender, RoutedEventArgs e)
        {
            if (tbFileDirName == null)
                return;

            // JOB directories need a name, which EvaluateMandatoryFields checks.
            tbFileDirName.Visibility = Visibility.Visible;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbOnceOrRepeatSchedule_Checked(object sender, RoutedEventArgs e)
        {
            // Checked shows the first-date and repeat controls. The unchecked handler below hides
            // them, and EvaluateSave then builds a manual schedule.
            if (spFrom == null)
                return;

            spFrom.Visibility = Visibility.Visible;
            boRepeat.Visibility = Visibility.Visible;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbOnceOrRepeatSchedule_Unchecked(object sender, RoutedEventArgs e)
        {
            if (spFrom == null)
                return;

            spFrom.Visibility = Visibility.Hidden;
            boRepeat.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbRepeat_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the repeat details. While this box is checked, EvaluateSave builds a
            // RepeatSchedule.
            if (spRepeat == null)
                return;

            spRepeat.Visibility = Visibility.Visible;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbRepeat_Unchecked(object sender, RoutedEventArgs e)
        {
            if (spRepeat == null)
                return;

            spRepeat.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbLastDate_Checked(object sender, RoutedEventArgs e)
        {
            // When the last date is switched on during an edit, a last date before the first date
            // is moved up to the first date. Example: a first date on the 10th and a last date on
            // the 5th both end up on the 10th.
            if (lbLastDate == null)
                return;

            spLastDate.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                if (CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString()) < CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()))
                { lbLastDate.Content = lbFirstDate.Content; }
                EvaluateSave();
            }
        }

        private void cbLastDate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (spLastDate == null)
                return;

            spLastDate.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbDayRepetition_Checked(object sender, RoutedEventArgs e)
        {
            // Shows or hides the in-day repetition count and stop time, which EvaluateSave stores
            // only while this box is checked.
            if (npDayRepetition == null)
                return;

            spDayRepetition.Visibility = Visibility.Visible;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbDayRepetition_Unchecked(object sender, RoutedEventArgs e)
        {
            if (npDayRepetition == null)
                return;

            spDayRepetition.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void rbWeekly_Checked(object sender, RoutedEventArgs e)
        {
            // Weekly shows the weekday boxes and hides the numbered-days text.
            if (spWeekDays == null)
                return;

            spWeekDays.Visibility = Visibility.Visible;
            tbNumberedDays.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void WeekDay_Checked_Unchecked(object sender, RoutedEventArgs e)
        {
            // Shared by all seven weekday boxes, for both checking and unchecking.
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void rbDaily_Checked(object sender, RoutedEventArgs e)
        {
            // Daily needs neither the weekday boxes nor the numbered-days text.
            if (spWeekDays == null)
                return;

            spWeekDays.Visibility = Visibility.Hidden;
            tbNumberedDays.Visibility = Visibility.Hidden;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void rbMonthly_Checked(object sender, RoutedEventArgs e)
        {
            // Monthly shows the numbered-days text, whose parse EvaluateMandatoryFields then
            // requires.
            if (spWeekDays == null)
                return;

            spWeekDays.Visibility = Visibility.Hidden;
            tbNumberedDays.Visibility = Visibility.Visible;

            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tbJobGuiName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void btnChangeOwner_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user pick a new owner for the clone. On OK only the labels change;
            // EvaluateSave copies them into the clone and checks whether Save can be enabled.
            DialogChangeJobOwner dlg = new DialogChangeJobOwner(mainWindow, clonedJob, mainWindow);
            bool? ret = dlg.ShowDialog();

            if (ret == true && ret != null)
            {
                lbCreator.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.UserName);
                lbFirstName.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.FirstName);
                lbLastName.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.LastName);
                lbOrgAreaName.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.OrgAreaName);
                lbOrgAreaGuiDesc.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.OrgAreaGuiDesc);

                EvaluateSave();
            }
        }

        private void cbScheduleEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbScheduleEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void btnFirstDate_Click(object sender, RoutedEventArgs e)
        {
            // Picks a first date; an empty TimePeriod means no date was chosen, and nothing
            // changes. A checked last date earlier than the new first date is moved up to it: a
            // new first date on the 20th with a last date on the 15th gives a last date on the
            // 20th.
            ReportCalendar calendar = new ReportCalendar(CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()), mainWindow);
            calendar.ShowDialog();

            if (calendar.TimePeriod != "")
            {
                lbFirstDate.Content = CGDateTime.DbShortDateToGuiShortDate(calendar.TimePeriod);
                if (cbLastDate.IsChecked.Value && CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString()) < CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()))
                { lbLastDate.Content = lbFirstDate.Content; }
                EvaluateSave();
            }
        }

        private void tbNumberedDays_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tbDayRepetition_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void btnLastDate_Click(object sender, RoutedEventArgs e)
        {
            // Picks a last date. Unlike the first-date button, a last date before the first date
            // pulls the first date back to it: a last date on the 3rd with a first date on the 8th
            // makes both the 3rd.
            ReportCalendar calendar = new ReportCalendar(CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString()), mainWindow);
            calendar.ShowDialog();

            if (calendar.TimePeriod != "")
            {
                lbLastDate.Content = CGDateTime.DbShortDateToGuiShortDate(calendar.TimePeriod);
                if (CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString()) < CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()))
                { lbFirstDate.Content = lbLastDate.Content; }
                EvaluateSave();
            }
        }

        private void cbExportFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tbFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tbFileDirName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tbAddresses_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tbEmailText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void HandleFilterChangeEvent(object sender, EventArgs args)
        {
            // Filter changes update the clone during an edit, and always update the Show button.
            if (editInProgress)
            { EvaluateSave(); }

            EvaluateShowReport();
        }

        private void HandleReportChangeEvent(object sender, EventArgs args)
        {
            // During an edit a new report can change the allowed formats. The list follows the
            // clone's export type and the new report's layout, the clone's current format is kept
            // when the list contains it, else the first entry is chosen, and EvaluateSave then
            // rebuilds the clone with the new report.
            if (editInProgress)
            {
                if (clonedJob.ExportParameters is EmailExportParameters)
                {
                    if (mainWindow.myCustomSelect.CurrentReport.GetLayoutType() == LayoutType.STANDARD)
                    {
                        cbExportFormat.ItemsSource = emailExportFormats;

                        ReportExportFormatTextMapping emailFormat = emailExportFormats.Find(f => f.ReportFmt == clonedJob.ExportParameters.Format);
                        if (emailFormat != null)
                        {
                            cbExportFormat.SelectedItem = emailFormat;
                        }
                        else
                        {
                            cbExportFormat.SelectedItem = emailExportFormats[0];
                        }
                    }
                    else
                    {
                        cbExportFormat.ItemsSource = graphicExportFormats;
                        cbExportFormat.SelectedItem = graphicExportFormats[0];
                    }
                }
                else
                {
                    if (mainWindow.myCustomSelect.CurrentReport.GetLayoutType() == LayoutType.STANDARD)
                    {
                        cbExportFormat.ItemsSource = allExportFormats;

                        ReportExportFormatTextMapping selectedItem = allExportFormats.Find(f => f.ReportFmt == clonedJob.ExportParameters.Format);
                        if (selectedItem != null)
                        {
                            cbExportFormat.SelectedItem = selectedItem;
                        }
                        else
                        {
                            cbExportFormat.SelectedItem = allExportFormats[0];
                        }
                    }
                    else
                    {
                        cbExportFormat.ItemsSource = graphicExportFormats;
                        cbExportFormat.SelectedItem = graphicExportFormats[0];
                    }
                }

                EvaluateSave();
            }

            EvaluateShowReport();
        }

        private void btShow_Click(object sender, RoutedEventArgs e)
        {
            // Shows the report only when the filter control says it can be shown.
            if (mainWindow.myCustomFilter.IsReportShowable())
            { mainWindow.myCustomFilter.ShowReport(); }
        }

        private void tpStartTimeInDay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The time and number pickers report changes through PropertyChanged rather than a
            // routed event.
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void tpStopTimeInDay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void npDayRepetition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbValidateRecipients_Checked(object sender, RoutedEventArgs e)
        {
            // Switching address validation changes which rule EvaluateMandatoryFields applies to
            // tbAddresses.
            if (editInProgress)
            { EvaluateSave(); }
        }

        private void cbValidateRecipients_Unchecked(object sender, RoutedEventArgs e)
        {
            if (editInProgress)
            { EvaluateSave(); }
        }

        public void EvaluateShowReport()
        {
            // Show needs a current job and a filter that can show the report.
            if (currentJob == null)
            {
                btShow.IsEnabled = false;
                return;
            }

            if (mainWindow.myCustomFilter.IsReportShowable())
            {
                btShow.IsEnabled = true;
            }
            else
            {
                btShow.IsEnabled = false;
            }
        }
    }
}
