/*
 * Runs the main report window: a login dialog gates startup, then the window docks a report list,
 * a filter pane, a preview pane and one shared workspace document whose content is swapped between
 * a default, a modify and a schedule view. Selecting or deselecting a report is passed in turn to
 * the filter, the preview and, when it is open, the modify workspace, so all panes stay on the
 * same item. Crystal reports opened from a file, from a drag-and-drop or from the filter pane each
 * get their own closable tab, up to a fixed limit kept in a static counter. Database add, change
 * and delete events refresh the panes, and the menu items for import, export, conversion,
 * publishing and scheduling are enabled per workspace and per the user's read and write rights.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using ActiproSoftware.Windows.Controls.Docking;

using ACE.CGCommon;
using ACE.ReportEngine;
using ACE.ReportGui.Properties;
using ACE.ReportLib;
using static ACE.ReportLib.DbPort;
using ACE.StatTools;

using System.Text;

namespace ACE.ReportGui {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Upper bound on open report tabs; AddCrystalControlToTab refuses an eleventh tab with a
        /// message instead of opening it.
        /// </summary>
        private const int MaxCrystalControlTabs = 10;

        /// <summary>
        /// Counts only tabs whose report was shown as valid; it goes up in AddCrystalControlToTab
        /// and down when such a tab unloads. It is static, so the constructor resets it to zero for
        /// each new window.
        /// </summary>
        private static int CurrentCrystalControlTabs { get; set; } = 0;

        public ACE.ReportGui.GuiControls.CustomSelect myCustomSelect = null;

        public ACE.ReportGui.GuiControls.CustomFilter myCustomFilter = null;

        public ACE.ReportGui.GuiControls.CustomPreview myCustomPreview = null;

        /// <summary>
        /// The single document tab that hosts whichever workspace is current; its title "noname"
        /// marks the hidden default state, and SelectDefaultWorkspace and the context menu handler
        /// rely on that title.
        /// </summary>
        public DocumentWindow myWorkspaceWindow;

        public ACE.ReportGui.GuiControls.WorkspaceDefault myDefaultWorkspace = null;

        public ACE.ReportGui.GuiControls.WorkspaceCreate myModifyWorkspace = null;

        public ACE.ReportGui.GuiControls.WorkspaceSchedule myScheduleWorkspace = null;

        /// <summary>
        /// Both rights flags start as true and are overwritten from the user's access functions
        /// right after login; UpdateEnabled reads them to disable menu items.
        /// </summary>
        public bool hasOwnStatReport = true;
        public bool hasModifyStatReport = true;
        public bool passwordExpired = false;

        public MainWindow(string crystalReportFile = null) {
            LogHandler.LogDebug(this, nameof(MainWindow), "Create MainWindow (constructor)");
            // The dialog helpers get their owner before InitializeComponent and before the login
            // dialog, so every dialog raised from here on has this window as parent.
            MessageBox.SetApplication(this);
            OpenFileDialog.SetApplication(this);
            SaveFileDialog.SetApplication(this);

            InitializeComponent();

            MainWindow.CurrentCrystalControlTabs = 0;

            LogHandler.LogDebug(this, nameof(MainWindow), "Open login dialog.");
            var loginDialog = new GuiControls.DialogLogin();
            // Login runs before the window is shown; on cancel the application shuts down and the
            // constructor returns early, leaving every pane and workspace field null.
            bool? showDialogResult = loginDialog.ShowDialog();
            if (!showDialogResult.Value) {
                LogHandler.LogDebug(this, nameof(MainWindow), "Login was canceled. Application is shut down.");
                Application.Current.Shutdown();
                return;
            }

            // Status bar text is built from the cached company name and the logged-in user, e.g.
            // "Company: jdoe (Jane Doe)".
            this.statusBarSessionInfo.Content =
                ACE.ReportLib.DbPort.DbCache.GlobalParams["companyName"] + ": " +
                ACE.ReportLib.ReportUser.CurrentUser.UserName + " (" +
                ACE.ReportLib.ReportUser.CurrentUser.FirstName + " " +
                ACE.ReportLib.ReportUser.CurrentUser.LastName + ")";

            // Read right on "statReport" feeds hasOwnStatReport and Write right feeds
            // hasModifyStatReport; both must be set before SelectDefaultWorkspace calls
            // UpdateEnabled below.
            hasOwnStatReport = DbCache.AccessFunctions.HasAccessFunction(AccessRight.Read, "statReport");
            hasModifyStatReport = DbCache.AccessFunctions.HasAccessFunction(AccessRight.Write, "statReport");

            LogHandler.LogDebug(this, nameof(MainWindow), "Show main window.");
            Show();

            LogHandler.LogDebug(this, nameof(MainWindow), "Create and show all tabs.");
            myCustomSelect = new GuiControls.CustomSelect();
            toolWindow1_1.Content = myCustomSelect;

            myCustomFilter = new GuiControls.CustomFilter();
            // The filter pane opens reports through this delegate, so its reports land in tabs
            // counted against the same limit.
            myCustomFilter.AddReportToTab = new ACE.ReportGui.GuiControls.AddReportToTabDelegate(AddCrystalControlToTab);
            tabbedMdiHost.IsCloseButtonOnTab = true;
            toolWindow1_2.Content = myCustomFilter;

            myCustomPreview = new GuiControls.CustomPreview();
            toolWindow2_1.Content = myCustomPreview;

            myDefaultWorkspace = new GuiControls.WorkspaceDefault();
            myModifyWorkspace = new GuiControls.WorkspaceCreate();
            myScheduleWorkspace = new GuiControls.WorkspaceSchedule();

            // The workspace tab is created docked, cannot be closed or dragged, and is selected so
            // it exists before SelectDefaultWorkspace swaps content into it.
            myWorkspaceWindow = new DocumentWindow(dockSite1);
            myWorkspaceWindow.Dock();
            myWorkspaceWindow.CanClose = false;
            myWorkspaceWindow.CanDrag = false;

            if (tabbedMdiHost.Content is TabbedMdiContainer tabbedMdiContainer) {
                tabbedMdiContainer.SelectedItem = myWorkspaceWindow;
            }

            dockSite1.WindowContextMenu += dockSite1_WindowContextMenu;

            SelectDefaultWorkspace();

            // Subscribes to static database events on CGObject; each of the three handlers funnels
            // into HandleDbEvent, so the panes refresh after any save, change or delete.
            CGObject.AddedToDb += HandleAddedToDbEvent;
            CGObject.ChangedInDb += HandleChangedInDbEvent;
            CGObject.DeletedInDb += HandleDeletedInDbEvent;

            LogHandler.LogDebug(this, nameof(MainWindow), "MainWindow created (constructor)");

            // A report file passed at startup is opened only after the panes exist, because
            // AddCrystalControlToTab needs the dock site and tab host ready.
            if (crystalReportFile != null) {
                ShowCrystalReportFromFile(crystalReportFile);
            }

            // Exposes docking and auto-hiding of both tool windows through GuiTools delegates, so
            // other controls can collapse or restore the panes without a reference to this window.
            GuiTools.HideToolWindow1 = new ShowOrHideToolWindowFunction(toolWindow1.AutoHide);
            GuiTools.ShowToolWindow1 = new ShowOrHideToolWindowFunction(toolWindow1.Dock);
            GuiTools.HideToolWindow2 = new ShowOrHideToolWindowFunction(toolWindow2.AutoHide);
            GuiTools.ShowToolWindow2 = new ShowOrHideToolWindowFunction(toolWindow2.Dock);

            if (passwordExpired) {
                var dialogChangePwd = new ACE.ReportGui.GuiControls.DialogChangePwd(this, this);
                dialogChangePwd.ShowDialog();
            }

            // The Help command binding is registered for the Window class as a whole, so invoking
            // Help in any window of the application opens the online help page.
            System.Windows.Input.CommandManager.RegisterClassCommandBinding(typeof(Window),
                new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Help,
                  (x, y) => menuItemOnlineHelp_Click(null, null)));

        }

        /// <summary>
        /// Puts the default workspace into the shared tab, hides that tab and then moves the
        /// selection to another document tab when there is one: item 0 if its title is not
        /// "noname", otherwise item 1.
        /// </summary>
        public void SelectDefaultWorkspace() {
            myWorkspaceWindow.Content = myDefaultWorkspace;
            myWorkspaceWindow.Title = "noname";
            myWorkspaceWindow.Visibility = Visibility.Collapsed;
            // UpdateEnabled runs on every workspace switch because it re-enables all items first
            // and then disables per workspace and rights.
            UpdateEnabled(myDefaultWorkspace);

            var mdiContainer = tabbedMdiHost.Content as TabbedMdiContainer;
            if (mdiContainer.Items.Count > 1) {
                if ((mdiContainer.Items[0] as DocumentWindow).Title != "noname") {
                    mdiContainer.SelectedItem = mdiContainer.Items[0];
                } else {
                    mdiContainer.SelectedItem = mdiContainer.Items[1];
                }
            }
        }

        /// <summary>
        /// Selects the shared tab before changing its content so the modify workspace appears in
        /// front, then shows it under its title and adjusts the menu.
        /// </summary>
        public void SelectModifyWorkspace() {
            if (tabbedMdiHost.Content is TabbedMdiContainer tabbedMdiContainer)
                tabbedMdiContainer.SelectedItem = myWorkspaceWindow;
            myWorkspaceWindow.Content = myModifyWorkspace;
            myWorkspaceWindow.Title = ReportLanguage.WSCREATE_TITLE_TEXT;
            myWorkspaceWindow.Visibility = Visibility.Visible;
            UpdateEnabled(myModifyWorkspace);
        }

        public void SelectScheduleWorkspace() {
            if (tabbedMdiHost.Content is TabbedMdiContainer tabbedMdiContainer) {
                tabbedMdiContainer.SelectedItem = myWorkspaceWindow;
            }
            myWorkspaceWindow.Content = myScheduleWorkspace;
            // PrepareToBeSelected is called after the content is set and before the tab is shown,
            // so the schedule workspace can load its state first.
            myScheduleWorkspace.PrepareToBeSelected();
            myWorkspaceWindow.Title = ReportLanguage.WSSCHEDULE_TITLE_TEXT;
            myWorkspaceWindow.Visibility = Visibility.Visible;
            UpdateEnabled(myScheduleWorkspace);
        }

        /// <summary>
        /// The three Is...Selected checks compare the shared tab's content by reference; each
        /// returns false while the tab does not yet exist.
        /// </summary>
        public bool IsDefaultWorkspaceSelected() {
            if (myWorkspaceWindow == null) return false;
            return myWorkspaceWindow.Content == myDefaultWorkspace;
        }

        public bool IsModifyWorkspaceSelected() {
            if (myWorkspaceWindow == null) return false;
            return myWorkspaceWindow.Content == myModifyWorkspace;
        }

        public bool IsScheduleWorkspaceSelected() {
            if (myWorkspaceWindow == null) return false;
            return myWorkspaceWindow.Content == myScheduleWorkspace;
        }

        /// <summary>
        /// Checks run in the order Show, Modify, Schedule; None is returned when the shared tab is
        /// missing or holds other content.
        /// </summary>
        public GuiTools.Operation GetOperation() {
            if (IsDefaultWorkspaceSelected()) {
                return GuiTools.Operation.Show;
            }
            if (IsModifyWorkspaceSelected()) {
                return GuiTools.Operation.Modify;
            }
            if (IsScheduleWorkspaceSelected()) {
                return GuiTools.Operation.Schedule;
            }

            return GuiTools.Operation.None;
        }

        /// <summary>
        /// Opens a Crystal report in a new docked tab when fewer than ten are counted; the report
        /// is rendered under a wait cursor and its validity decides whether the tab stays.
        /// </summary>
        private void AddCrystalControlToTab(CrystalControl crystalControl) {
            if (MaxCrystalControlTabs > CurrentCrystalControlTabs) {
                DocumentWindow documentWindow = new DocumentWindow(dockSite1);
                documentWindow.Dock();
                documentWindow.CanDrag = false;
                if (tabbedMdiHost.Content is TabbedMdiContainer tabbedMdiContainer) {
                    tabbedMdiContainer.SelectedItem = documentWindow;
                    documentWindow.Content = crystalControl;
                    // ShutDown is attached before rendering, so the control is shut down when its
                    // tab unloads, including the tab closed below for an empty report.
                    documentWindow.Unloaded += crystalControl.ShutDown;
                    bool hasValidReport;
                    using (new WaitCursor()) {
                        hasValidReport = crystalControl.ShowReport();
                    }
                    // Only a valid report raises the counter and attaches RemoveCrystalControl, so
                    // closing a rejected tab leaves the count unchanged.
                    if (hasValidReport) {
                        CurrentCrystalControlTabs++;
                        documentWindow.Title = crystalControl.ReportName;
                        documentWindow.Unloaded += RemoveCrystalControl;
                    } else {
                        documentWindow.Close();
                        MessageBox.Show(ReportLanguage.OPEN_REPORT_ReportHasNoRecords_TEXT);
                    }
                }
            } else {
                MessageBox.Show(ReportLanguage.OPEN_REPORT_TooManyOpenReports_TEXT);
            }

            // The report is added to the latest-reports list whenever the control holds one, even
            // when the tab limit was hit or the report had no records.
            if (crystalControl.Report != null) {
                DbCache.LatestReports.Add(crystalControl.Report);
            }
        }

        /// <summary>
        /// Runs when a counted report tab unloads: frees one slot of the limit and moves the
        /// selection to another report tab if one remains.
        /// </summary>
        private void RemoveCrystalControl(object sender, RoutedEventArgs e) {
            CurrentCrystalControlTabs--;
            ShowNextCrystalControlTab();
        }

        /// <summary>
        /// Loads a report file into a fresh control; both setting FileName and validating sit in
        /// the try, so any exception from the engine counts as an invalid report and no tab is
        /// opened.
        /// </summary>
        private void ShowCrystalReportFromFile(string fileName) {
            CrystalControl crystalControl = new CrystalControl();
            crystalControl.Report = null;
            bool validReport;
            using (new WaitCursor()) {
                // A file the engine can't load is no valid report either.
                try {
                    crystalControl.FileName = fileName;
                    validReport = crystalControl.ValidateReport();
                } catch {
                    validReport = false;
                }
            }
            if (!validReport) {
                MessageBox.Show(ReportLanguage.OPEN_REPORT_NotAValidReport_TEXT,
                      "", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            AddCrystalControlToTab(crystalControl);
        }


        /// <summary>
        /// Selects the first document whose content is a Crystal report; when none is left, the
        /// selection is not changed.
        /// </summary>
        private void ShowNextCrystalControlTab() {
            foreach (DocumentWindow item in dockSite1.Documents) {
                if (item.Content is CrystalControl) {
                    item.IsSelected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Closing a tab changes the Documents collection, so the foreach stops after each close
        /// and the scan restarts until a whole pass finds no report tab.
        /// </summary>
        public void CloseAllCrystalControlTabs() {
            bool found;
            do {
                found = false;
                foreach (DocumentWindow item in dockSite1.Documents) {
                    if (item.Content is CrystalControl) {
                        found = true;
                        (item.Content as CrystalControl).ShutDown(null, null);
                        item.Close();
                        break;
                    }
                }
            } while (found);
        }

        /// <summary>
        /// Shared refresh for all database events: the filter pane gets the event itself, the
        /// report list reloads and the preview redraws, in that order.
        /// </summary>
        private void HandleDbEvent(object sender, CGObjSavedEventArgs args) {
            myCustomFilter.HandleDbEvent(sender, args);
            myCustomSelect.UpdateReports();
            myCustomPreview.UpdateWindow();
        }

        private void HandleAddedToDbEvent(object sender, CGObjSavedEventArgs args) {
            HandleDbEvent(sender, args);
        }

        private void HandleChangedInDbEvent(object sender, CGObjSavedEventArgs args) {
            HandleDbEvent(sender, args);
        }

        private void HandleDeletedInDbEvent(object sender, CGObjSavedEventArgs args) {
            HandleDbEvent(sender, args);
        }

        /// <summary>
        /// Only the modify workspace counts here; the schedule workspace and the filter pane are
        /// checked separately when the window closes.
        /// </summary>
        public bool HasWorkspaceChanged() {
            return ((IsModifyWorkspaceSelected() && myModifyWorkspace.HasWorkspaceChanged()));
        }

        /// <summary>
        /// Every item starts enabled, then the modify and schedule workspaces each disable report
        /// conversion, import and scheduling; a missing read right disables publishing and the
        /// unpublished-reports checkbox, and a missing write right disables scheduling and the
        /// schedule log.
        /// </summary>
        private void UpdateEnabled(UserControl workspace) {
            menuItemConvertFilter.IsEnabled = true;
            menuItemConvertReport.IsEnabled = true;
            menuItemImport.IsEnabled = true;
            menuItemOpen.IsEnabled = true;
            menuItemPublish.IsEnabled = true;
            menuItemSchedule.IsEnabled = true;
            menuItemScheduleLog.IsEnabled = true;

            if (workspace == myModifyWorkspace) {
                menuItemConvertReport.IsEnabled = false;
                menuItemImport.IsEnabled = false;
                menuItemSchedule.IsEnabled = false;
            }
            else if (workspace == myScheduleWorkspace) {
                menuItemConvertReport.IsEnabled = false;
                menuItemImport.IsEnabled = false;
                menuItemSchedule.IsEnabled = false;
            }
            if (!hasOwnStatReport) {
                myCustomSelect.chkShowUnpublished.IsEnabled = false;
                menuItemPublish.IsEnabled = false;
            }
            if (!hasModifyStatReport) {
                menuItemSchedule.IsEnabled = false;
                menuItemScheduleLog.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the selection in filter and preview; the workspace is left alone while
        /// scheduling, and in modify mode clearing it also switches back to the default workspace.
        /// </summary>
        public void DeselectReport() {
            DeselectReportInFilter();
            DeselectReportInPreview();
            if (!IsScheduleWorkspaceSelected()) {
                DeselectReportInWorkspace();
            }
        }

        public void DeselectReportInFilter() {
            myCustomFilter.DeselectReport();
        }

        public void DeselectReportInPreview() {
            myCustomPreview.DeselectReport();
        }

        public void DeselectReportInWorkspace() {
            if (IsModifyWorkspaceSelected()) {
                myModifyWorkspace.DeselectReport();
                SelectDefaultWorkspace();
            }
        }

        /// <summary>
        /// Each Report overload wraps the report in a ReportItem so that all selection paths go
        /// through the ReportOrStatCollection versions.
        /// </summary>
        public void SelectReport(ACE.ReportLib.Report report) {
            SelectReport(new ReportItem(report));
        }

        /// <summary>
        /// Order is filter, preview, then workspace; the workspace step does nothing unless the
        /// modify workspace is current.
        /// </summary>
        public void SelectReport(ReportOrStatCollection rptStatColl) {
            SelectReportInFilter(rptStatColl);
            SelectReportInPreview(rptStatColl);
            SelectReportInWorkspace(rptStatColl);
        }

        public void SelectReportInFilter(ACE.ReportLib.Report report) {
            SelectReportInFilter(new ReportItem(report));
        }

        public void SelectReportInFilter(ReportOrStatCollection rptStatColl) {
            myCustomFilter.SelectReport(rptStatColl);
        }

        public void SelectReportInPreview(ACE.ReportLib.Report report) {
            SelectReportInPreview(new ReportItem(report));
        }

        public void SelectReportInPreview(ReportOrStatCollection rptStatColl) {
            myCustomPreview.SelectReport(rptStatColl);
        }

        public void SelectReportInWorkspace(ACE.ReportLib.Report report) {
            SelectReportInWorkspace(new ReportItem(report));
        }

        public void SelectReportInWorkspace(ReportOrStatCollection rptStatColl) {
            if (IsModifyWorkspaceSelected()) {
                myModifyWorkspace.SelectReport(rptStatColl);
            }
        }

        /// <summary>
        /// Asks once before closing when anything is unsaved; later checks overwrite the question,
        /// so with unsaved filter and modify changes the filter question is shown. Answering no
        /// cancels the close, otherwise all report tabs are shut down first.
        /// </summary>
        private void MyMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // After an exception-triggered shutdown the checks and prompts are skipped and the
            // window closes without them.
            if (!App.shuttingDownAfterException) {
                bool hasUnsavedChanges = false;
                string question = "";
                if (IsModifyWorkspaceSelected() && myModifyWorkspace.HasWorkspaceChanged()) {
                    hasUnsavedChanges = true;
                    question = ReportLanguage.CONFIRM_SKIP_MODIFY_CHANGES_ON_EXIT_TEXT;
                }
                if (IsScheduleWorkspaceSelected() && myScheduleWorkspace.HasWorkspaceChanged()) {
                    hasUnsavedChanges = true;
                    question = ReportLanguage.CONFIRM_SKIP_SCHEDULE_CHANGES_ON_EXIT_TEXT;
                }
                if (myCustomFilter != null && myCustomFilter.HasUnsavedChanges()) {
                    hasUnsavedChanges = true;
                    question = ReportLanguage.CONFIRM_SKIP_FILTER_CHANGES_ON_EXIT_TEXT;
                }
                if (hasUnsavedChanges) {
                    if (!GuiTools.ShowYesNoDialog(question, "")) {
                        e.Cancel = true;
                    } else {
                        CloseAllCrystalControlTabs();
                    }
                } else {
                    CloseAllCrystalControlTabs();
                }

            }
        }

        /// <summary>
        /// Saves the latest and favorite report lists to the database on close; both calls share
        /// one try, so if the first throws the second is skipped and only an error is logged.
        /// </summary>
        private void MyMainWindow_Closed(object sender, EventArgs e) {
            if (!App.shuttingDownAfterException) {
                try {
                    DbCache.LatestReports.SaveToDb();
                    DbCache.FavoriteReports.SaveToDb();
                } catch {
                    LogHandler.LogError(this, nameof(MyMainWindow_Closed), "Failed to save latest reports");
                }
            }
            LogHandler.LogDebug(this, nameof(MyMainWindow_Closed), "Main window is closed.");
        }

        private void menuItemExit_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void menuItemChangePwd_Click(object sender, RoutedEventArgs e) {
            var dialogChangePwd = new ACE.ReportGui.GuiControls.DialogChangePwd(this, this);
            dialogChangePwd.ShowDialog();
        }

        private void menuItemAbout_Click(object sender, RoutedEventArgs e) {
            var dialogAbout = new ACE.ReportGui.GuiControls.DialogAbout(this);
            dialogAbout.ShowDialog();
        }

        /// <summary>
        /// Find online help URL and open it in a separate browser window.
        /// </summary>
        private void menuItemOnlineHelp_Click(object sender, RoutedEventArgs e) {
            // Builds the help address from the user's base URL, the major.minor file version and
            // the GUI language, e.g. base + "3.2/" + lang + "/report/", and hands it to the shell
            // to open.
            string onlineHelpUrl = ReportUser.CurrentUser.OnlineHelpBaseUrl +
                keepMajorMinor(ReportUser.CurrentUser.AssemblyInfo.FileVersion) + "/" + // Major & minor FileVersion
                ReportLanguage.GUI_LANG + "/report/";
            System.Diagnostics.Process.Start(onlineHelpUrl);
        }

        /// <summary>
        /// Remove version "build" and "revision" numbers.
        /// </summary>
        /// <param name="version">A string like "3.2.1.5" or "3.2.1" or "3.2"</param>
        /// <returns>A string like "3.2".</returns>
        private string keepMajorMinor(string version) {
            char[] delimiterChars = { '.' };
            string[] arr;
            string str;

            arr = version.Split(delimiterChars);
            str = arr[0] + "." + arr[1];
            // Removes each pair of spaces from the joined result.
            return str.Replace("  ", string.Empty);
        }

        /// <summary>
        /// The dialog object is shared, so title, file name, extension and filter are all reset
        /// before each use.
        /// </summary>
        private void menuItemOpen_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog.Title = ReportLanguage.OPEN_REPORT_DIALOG_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".rpt";
            OpenFileDialog.Filter = ReportLanguage.RPT_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value) {
                ShowCrystalReportFromFile(OpenFileDialog.FileName);
            }
        }

        /// <summary>
        /// Handles two drop formats: plain file paths open one report each, while a file group
        /// descriptor is written to a temporary file first; any exception shows the invalid-report
        /// message.
        /// </summary>
        private void MyMainWindow_Drop(object sender, DragEventArgs e) {
            try {
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                    var filenames = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                    foreach (string filename in filenames) {
                        ShowCrystalReportFromFile(filename);
                    }
                }
                else if (e.Data.GetDataPresent("FileGroupDescriptor")) {
                    // Reads the first 512 bytes of the descriptor stream and takes the file name
                    // from bytes starting at offset 76 up to the first zero byte, one char per
                    // byte, so only the first dropped item is handled.
                    System.IO.Stream fds = (System.IO.Stream)e.Data.GetData("FileGroupDescriptor");
                    Byte[] fileDescriptorBuffer = new byte[512];  //buffer to save FileGroupDescriptor
                    fds.Read(fileDescriptorBuffer, 0, 512);
                    StringBuilder fileName = new StringBuilder("");
                    for (int i = 76; fileDescriptorBuffer[i] != 0; i++)
                        fileName.Append(Convert.ToChar(fileDescriptorBuffer[i]));
                    fds.Close();
                    string filePath = System.IO.Path.GetTempPath();
                    // GetFileName keeps only the last path part of the dropped name, so the
                    // temporary file always lands directly in the temp folder.
                    string fullFilePath = filePath + System.IO.Path.GetFileName(fileName.ToString());
                    // The file contents arrive as a MemoryStream; it is rewound and copied whole
                    // into a byte array before being written out.
                    System.IO.MemoryStream ms = (System.IO.MemoryStream)e.Data.GetData("FileContents", true);
                    byte[] fileBytes = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(fileBytes, 0, (int)ms.Length);
                    //create the file in temporary directory
                    System.IO.FileStream fileStream = new System.IO.FileStream(fullFilePath, System.IO.FileMode.Create);
                    fileStream.Write(fileBytes, 0, fileBytes.Length);
                    fileStream.Close();
                    System.IO.FileInfo info = new System.IO.FileInfo(fullFilePath);
                    // The temporary file is opened as a report and then deleted; the tab shows the
                    // report before the file is removed.
                    if (info.Exists) {
                        ShowCrystalReportFromFile(fullFilePath);
                        //try to delete file after showing the report
                        info.Delete();
                    } else {
                        MessageBox.Show(String.Format(ReportLanguage.ERROR_CREATING_TEMP_FILE_FMT, fullFilePath));
                    }
                }
            } catch {
                MessageBox.Show(ReportLanguage.OPEN_REPORT_NotAValidReport_TEXT,
                      "", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Imports a tailored report from XML; a failed import shows the exception message and
        /// stops, otherwise the create dialog opens and a confirmed report is passed to the report
        /// list.
        /// </summary>
        private void menuItemImport_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog.Title = ReportLanguage.IMPORT_DIALOG_TITLE_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".xml";
            OpenFileDialog.Filter = ReportLanguage.XML_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value) {
                string fileName = OpenFileDialog.FileName;
                TailoredReport importedTailoredReport = null;
                try {
                    importedTailoredReport = TailoredReport.Import(fileName);
                } catch (Exception ex) {
                    MessageBox.Show(String.Format(ReportLanguage.ERROR_IMPORTING_REPORT_TEXT, ex.Message),
                    "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                GuiControls.DialogCreateReport dialogCreateReport = new GuiControls.DialogCreateReport(this, importedTailoredReport, false, this);
                var result = dialogCreateReport.ShowDialog();
                if (result == true) {
                    myCustomSelect.HandleImportedReport(dialogCreateReport.Report);
                }
            }
        }

        /// <summary>
        /// Exports only when the selected list item is a ReportItem wrapping a TailoredReport; with
        /// nothing selected or any other item the method returns without a message.
        /// </summary>
        private void menuItemExport_Click(object sender, RoutedEventArgs e) {
            ListView sourceList = null;
            sourceList = myCustomSelect.lvReports;
            if (sourceList.SelectedItem == null) {
                return;
            }
            if (sourceList.SelectedItem is ReportItem && (sourceList.SelectedItem as ReportItem).Item is TailoredReport) {
                TailoredReport tailoredReport = (sourceList.SelectedItem as ReportItem).Item as TailoredReport;
                SaveFileDialog.Title = ReportLanguage.EXPORT_DIALOG_TITLE_TEXT;
                // The suggested file name is the report's GUI name plus ".xml"; export errors are
                // shown but do not close anything.
                SaveFileDialog.FileName = tailoredReport.GuiName + ".xml";
                SaveFileDialog.DefaultExt = ".xml";
                SaveFileDialog.Filter = ReportLanguage.XML_FILE_DIALOG_FILTER_TEXT;

                if (SaveFileDialog.ShowDialog().Value) {
                    string fileName = SaveFileDialog.FileName;
                    try {
                        tailoredReport.Export(fileName);
                    } catch (Exception ex) {
                        MessageBox.Show(String.Format(ReportLanguage.ERROR_EXPORTING_REPORT_TEXT, ex.Message),
                        "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        private void menuItemConvertReport_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog.Title = ReportLanguage.CONVERT_STAT_REPORT_DIALOG_TITLE_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".rpt";
            OpenFileDialog.Filter = ReportLanguage.RPT_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value) {
                // CustomReport is set through static members, so UserName and FileName must be
                // assigned before Parse reads them.
                CustomReport.UserName = ReportUser.CurrentUser.UserName;
                CustomReport.FileName = OpenFileDialog.FileName;
                try {
                    using (new WaitCursor()) {
                        CustomReport.Parse();
                    }
                } catch (CustomReport.ParseException ex) {
                    MessageBox.Show(StatToolsReportReturnStatusText.MapToText(ex),
                    "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                } catch (Exception ex) {
                    MessageBox.Show(String.Format(ReportLanguage.ERROR_CONVERTING_REPORT_TEXT, ex.Message),
                    "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // The parsed report goes through the same create dialog and list update as an
                // imported XML report.
                GuiControls.DialogCreateReport dialogCreateReport = new GuiControls.DialogCreateReport(this, CustomReport.Report, false, this);
                var result = dialogCreateReport.ShowDialog();
                if (result == true) {
                    myCustomSelect.HandleImportedReport(dialogCreateReport.Report);
                }
            }
        }

        private void menuItemConvertFilter_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog.Title = ReportLanguage.CONVERT_STAT_FILTER_DIALOG_TITLE_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".ftr";
            OpenFileDialog.Filter = ReportLanguage.FTR_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value) {
                // Converts a filter file the same way: FileName is set on the static CustomFilter
                // before Parse, and failures return before any dialog opens.
                CustomFilter.FileName = OpenFileDialog.FileName;
                try {
                    using (new WaitCursor()) {
                        CustomFilter.Parse();
                    }
                } catch (CustomFilter.ParseException ex) {
                    MessageBox.Show(StatToolsFilterReturnStatusText.MapToText(ex),
                    "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                } catch (Exception ex) {
                    MessageBox.Show(String.Format(ReportLanguage.ERROR_CONVERTING_FILTER_TEXT, ex.Message),
                    "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // The save dialog also gets the flag telling whether a numeric term was ignored
                // during conversion.
                GuiControls.DialogSaveFilter dialogSaveFilter = new GuiControls.DialogSaveFilter(CustomFilter.Filter, CustomFilter.NumericTermIgnored, this);
                dialogSaveFilter.ShowDialog();
            }
        }

        private void MenuItemPublish_Click(object sender, RoutedEventArgs e) {
            PublishWindow publishWindow = new PublishWindow(this, null);
            publishWindow.ShowDialog();
        }

        /// <summary>
        /// Scheduling has no dialog of its own; it switches the shared tab to the schedule
        /// workspace.
        /// </summary>
        private void MenuItemSchedule_Click(object sender, RoutedEventArgs e) {
            SelectScheduleWorkspace();
        }

        private void MenuItemScheduleLog_Click(object sender, RoutedEventArgs e) {
            ScheduleLogWindow scheduleLogWindow = new ScheduleLogWindow(this, null);
            scheduleLogWindow.ShowDialog();
        }

        /// <summary>
        /// Trims the docking context menu in three steps: the last three items when the third from
        /// last is a separator and there are more than three, the first item whose target is the
        /// hidden "noname" workspace tab, and the first item whose header text is "Float".
        /// </summary>
        private void dockSite1_WindowContextMenu(object sender, DockingWindowContextMenuEventArgs e) {
            int last = e.ContextMenu.Items.Count;

            // Index last - 3 is removed three times because each removal shifts the next item into
            // that index, e.g. with 8 items, indices 5, 6 and 7 go.
            if (last > 3 && e.ContextMenu.Items[last - 3] is System.Windows.Controls.Separator) {
                e.ContextMenu.Items.RemoveAt(last - 3);
                e.ContextMenu.Items.RemoveAt(last - 3);
                e.ContextMenu.Items.RemoveAt(last - 3);
            }

            for (int i = 0; i < e.ContextMenu.Items.Count; i++) {
                if (e.ContextMenu.Items[i] is System.Windows.Controls.MenuItem 
                    && (e.ContextMenu.Items[i] as System.Windows.Controls.MenuItem).CommandTarget is DocumentWindow
                    && ((e.ContextMenu.Items[i] as System.Windows.Controls.MenuItem).CommandTarget as DocumentWindow).Title == "noname") {
                        e.ContextMenu.Items.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < e.ContextMenu.Items.Count; i++) {
                if (e.ContextMenu.Items[i] is System.Windows.Controls.MenuItem) {
                    object header = (e.ContextMenu.Items[i] as System.Windows.Controls.MenuItem).Header;
                    // The match is on the header's text, so the "Float" item is only removed while
                    // the docking library labels it with exactly that English word.
                    if (header.ToString() == "Float") {
                        e.ContextMenu.Items.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
}
