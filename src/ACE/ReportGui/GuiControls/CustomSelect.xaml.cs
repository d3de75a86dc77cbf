/*
 * Lists standard reports, tailored reports and statistics collections from DbCache in one filtered
 * list view, and lets the user select, create, copy, modify, delete or mark them as favorites. The
 * constructor fills an observable backing list and wraps it in a ListCollectionView whose filter,
 * IsActiveInReports, runs CheckSelection against the filter fields: area, media and direction,
 * perspective, report type, the unpublished checkbox and the shortcut. Each combo box and radio
 * button handler changes one of these fields and calls UpdateReports, which re-filters, updates
 * the count text and the enabled state of controls. A list selection goes through SelectReport,
 * which can be refused when the main window has unsaved workspace changes, then updates the main
 * window, the buttons and currentReport, whose changes raise the static CustomSelectChanged event.
 * Size changes recompute the panel limits and crop item names to the new width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using static ACE.ReportGui.GuiTools;
using ACE.ReportLib;
using static ACE.ReportLib.DbPort;
using ACE.ReportGui.Properties;
using System.Windows.Data;
using System.Collections.ObjectModel;


namespace ACE.ReportGui.GuiControls
{
    #region Interface

    #region Event

    /// <summary>
    /// Event
    /// </summary>
    public partial class CustomSelect : UserControl
    {

        #region Event Member Variables

        /// <summary>
        /// Static, so subscribers hear changes from every CustomSelect instance; HandleChanged
        /// raises it with the control as sender whenever SetCurrentReport stores a different
        /// report.
        /// </summary>
        public static event EventHandler<EventArgs> CustomSelectChanged;
        #endregion

        #region Event Member Methods

        #endregion

    } // class CustomSelect

    #endregion

    #region Property

    /// <summary>
    /// Property
    /// </summary>
    public partial class CustomSelect : UserControl
    {
        #region Property Member Variables
        /// <summary>
        /// The setter goes through SetCurrentReport, so assigning the current report again does
        /// nothing, while a new non-null report is also selected in the list and the change event
        /// fires.
        /// </summary>
        public Report CurrentReport
        {
            get { return currentReport; }
            set { SetCurrentReport(value); }
        }

        #endregion
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public partial class CustomSelect : UserControl
    {
        #region Constructor Member Variables

        /// <summary>
        /// Remember main window reference
        /// </summary>
        //--------------------------------------------------------
        private MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
        #endregion
    }

    #endregion

    #endregion
    #region IntImpl

    #region Member Variables
    /// <summary>
    /// IntImpl Member Variables
    /// </summary>
    public partial class CustomSelect : UserControl
    {
        /// <summary>
        /// Null after DeselectReport, or when the selected entry's GetReport returns null.
        /// </summary>
        private Report currentReport;
        /// <summary>
        /// Read by CheckSelectionShortcut; only the three shortcut radio button handlers change it.
        /// </summary>
        private ReportShortCut currentShortcut;
        /// <summary>
        /// Filter state, where null means no restriction for area, media, direction and perspective
        /// respectively.
        /// </summary>
        private AreaType? currentArea = null;
        private Media? currentMedia = null;
        private Direction? currentDirection = null;
        private StatisticsPerspective? currentPerspective = null;
        /// <summary>
        /// Starts at ReportType.report, which lets every Report pass the type check but hides every
        /// StatCollection, because collections pass only when the type is statCollection.
        /// </summary>
        private ReportType? currentReportType = ReportType.report;
        /// <summary>
        /// Backing list for the view; entries are added and removed here, and the view decides
        /// which of them lvReports shows.
        /// </summary>
        private ObservableCollection<ReportOrStatCollection> currentReportList = new ObservableCollection<ReportOrStatCollection>();
        /// <summary>
        /// Created in InitReports; UpdateReports reads it, so it must exist before the first count
        /// is taken.
        /// </summary>
        private ListCollectionView viewReportList = null;

        /// <summary>
        /// Set when a refused selection is undone by code, so the SelectionChanged that the undo
        /// itself raises is ignored once.
        /// </summary>
        private bool skipNextSelectionChangedEvent = false;
    }
    #endregion

    #region Member Methods
    public partial class CustomSelect : UserControl
    {
        public CustomSelect()
        {
            InitializeComponent();

            // InitReports must run before UpdateReports because it creates viewReportList, whose
            // Count UpdateReports reads.
            InitReports();
            UpdateReports();

            // Hooked after the list is filled, so the first resize can crop the names of entries
            // that already exist.
            SizeChanged += new SizeChangedEventHandler(CustomSelect_SizeChanged);
        }

        /// <summary>
        /// Dispatches on the wrapper type; any other object, including null (for which the is tests
        /// are false), is rejected.
        /// </summary>
        public bool CheckSelection(ReportOrStatCollection rptColl)
        {
            if (rptColl is ReportItem)
            {
                return CheckSelection((rptColl as ReportItem).Item);
            }
            else if (rptColl is StatCollectionItem)
            {
                return CheckSelection((rptColl as StatCollectionItem).Item);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// A report is shown only if every check passes; the checks run in order and stop at the
        /// first failure, so the favorites or latest lookup runs only for reports that pass the
        /// others. Example: with the type set to statCollection, every report fails in
        /// CheckSelectionReportType.
        /// </summary>
        public bool CheckSelection(Report report)
        {
            if(!CheckSelectionArea(report)) {
                return false;
            }
            if(!CheckSelectionMedia(report)) {
                return false;
            }
            if (!CheckSelectionStatPerspective(report))
            {
                return false;
            }
            if(!CheckSelectionReportType(report)) {
                return false;
            }
            if(!CheckSelectionPublished(report)) {
                return false;
            }
            if (!CheckSelectionShortcut(report))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collections skip the published and shortcut checks, but are shown only when
        /// SupportsTailoredReports is true.
        /// </summary>
        public bool CheckSelection(StatCollection collection)
        {
            if (!CheckSelectionArea(collection))
            {
                return false;
            }
            if (!CheckSelectionMedia(collection))
            {
                return false;
            }
            if (!CheckSelectionStatPerspective(collection))
            {
                return false;
            }
            if (!CheckSelectionReportType(collection))
            {
                return false;
            }
            if (!collection.SupportsTailoredReports)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The area comes from the report's StatCollection. Example: with the subArea filter and a
        /// report whose collection has OrgAreaCollection true, neither branch matches and the
        /// report is hidden.
        /// </summary>
        public bool CheckSelectionArea(Report report)
        {
            bool reportIsOrgArea = report.StatCollection.OrgAreaCollection;
            if (!currentArea.HasValue)
            {
                return true;
            }
            if (currentArea == AreaType.orgArea && reportIsOrgArea)
            {
                return true;
            }
            if (currentArea == AreaType.subArea && !reportIsOrgArea)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Media and direction are matched as a pair against each ReportMedia entry. Example: with
        /// call/incoming set, an entry call/outgoing does not count; a report with an empty Media
        /// list fails whenever a filter is set.
        /// </summary>
        public bool CheckSelectionMedia(Report report)
        {
            if (!currentMedia.HasValue && !currentDirection.HasValue)
            {
                return true;
            }
            foreach (ReportMedia rptMedia in report.Media)
            {
                if (rptMedia.Media == currentMedia && rptMedia.Direction == currentDirection)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses lifted nullable equality, so with a perspective set only reports from collections
        /// of exactly that perspective pass.
        /// </summary>
        public bool CheckSelectionStatPerspective(Report report)
        {
            if (!currentPerspective.HasValue || currentPerspective == report.StatCollection.StatPerspective)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// IsChecked is a bool?, so only true shows everything; null counts as unchecked. Personal
        /// tailored reports (Global false) are shown regardless of Published, all others need
        /// Published.
        /// </summary>
        public bool CheckSelectionPublished(Report report)
        {
            if (chkShowUnpublished.IsChecked == true)
            {
                return true;
            }
            if (report is TailoredReport && !(report as TailoredReport).Global)
            {
                return true;
            }
            return (report.Published);
        }

        /// <summary>
        /// Example: with standardReport selected, a TailoredReport matches no branch and returns
        /// false; with tailoredGlobalReport selected, a tailored report passes only if Global is
        /// true. Any type not handled here, including statCollection, hides every report.
        /// </summary>
        public bool CheckSelectionReportType(Report report)
        {
            if (currentReportType == ReportType.report)
            {
                return true;
            }
            else if ((report is StandardReport) &&
                     currentReportType == ReportType.standardReport)
            {
                return true;
            }
            else if ((report is TailoredReport) &&
                     currentReportType == ReportType.tailoredGlobalReport)
            {
                return (report as TailoredReport).Global;
            }
            else if ((report is TailoredReport) &&
                     currentReportType == ReportType.tailoredPersonalReport)
            {
                return (!(report as TailoredReport).Global);
            }
            return false;
        }

        /// <summary>
        /// Same rules as the Report overload, with the flag read from the collection itself.
        /// </summary>
        public bool CheckSelectionArea(StatCollection collection)
        {
            bool collectionIsOrgArea = collection.OrgAreaCollection;
            if (!currentArea.HasValue)
            {
                return true;
            }
            if (currentArea == AreaType.orgArea && collectionIsOrgArea)
            {
                return true;
            }
            if (currentArea == AreaType.subArea && !collectionIsOrgArea)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pairwise media and direction match as the Report overload.
        /// </summary>
        public bool CheckSelectionMedia(StatCollection collection)
        {
            if (!currentMedia.HasValue && !currentDirection.HasValue)
            {
                return true;
            }
            foreach (ReportMedia rptMedia in collection.Media)
            {
                if (rptMedia.Media == currentMedia && rptMedia.Direction == currentDirection)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckSelectionStatPerspective(StatCollection collection)
        {
            if (!currentPerspective.HasValue || currentPerspective == collection.StatPerspective)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the statCollection type shows collections, so the default "report" type hides them.
        /// </summary>
        public bool CheckSelectionReportType(StatCollection collection)
        {
            if (currentReportType == ReportType.statCollection)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any shortcut other than standard or favorites falls through to the latest reports list.
        /// </summary>
        public bool CheckSelectionShortcut(Report report)
        {
            if (currentShortcut == ReportShortCut.standard)
            {
                return true;
            }
            else if (currentShortcut == ReportShortCut.favorites)
            {
                return DbCache.FavoriteReports.IsFavoriteReport(report);
            }
            else
            {
                return DbCache.LatestReports.IsLatestReport(report);
            }
        }

        public void UpdateReports()
        {
            // Handlers can fire during InitializeComponent before lvReports exists; this return
            // makes those calls harmless.
            if (lvReports == null)
            {
                return;
            }

            // Refresh re-runs the filter on every entry; it is skipped while the modify workspace
            // is selected, so the list keeps its entries then, but the count and control states
            // below are still recomputed.
            if (viewReportList != null && !mainWindow.IsModifyWorkspaceSelected())
            {
                viewReportList.Refresh();
            }

            // Count is taken from the filtered view, not from the backing list.
            int nbItems = viewReportList.Count;
            txtReportCount.Text = CreateItemCountString(nbItems);
            if (nbItems < 1)
            {
                VisualiseNoReportsToShow();
            }
            EvaluateContent();
        }

        /// <summary>
        /// The shortcut radio buttons are disabled while collections are shown because
        /// CheckSelection for a StatCollection ignores the shortcut. The stat_collection combo
        /// entry is disabled while favorites or latest is checked, or while the schedule workspace
        /// is selected.
        /// </summary>
        public void EvaluateContent()
        {
            if (currentReportType == ReportType.statCollection)
            {
                rbStandardShortcut.IsEnabled = false;
                rbFavoritesShortcut.IsEnabled = false;
                rbLatestShortcut.IsEnabled = false;
            }
            else
            {
                rbStandardShortcut.IsEnabled = true;
                rbFavoritesShortcut.IsEnabled = true;
                rbLatestShortcut.IsEnabled = true;
            }
            // FindName looks the entry up by its XAML name within the combo box's name scope.
            ComboBoxItem statCollectionComboBoxItem = (ComboBoxItem)cbReportType.FindName("stat_collection");
            if (rbFavoritesShortcut.IsChecked == true ||
                rbLatestShortcut.IsChecked == true ||
                mainWindow.IsScheduleWorkspaceSelected())
            {
                statCollectionComboBoxItem.IsEnabled = false;
            }
            else
            {
                statCollectionComboBoxItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// Filter predicate for the view; the as cast yields null for any object that is not a
        /// ReportOrStatCollection, and the null test rejects it.
        /// </summary>
        public bool IsActiveInReports(object value)
        {
            return (value != null && CheckSelection(value as ReportOrStatCollection));
        }

        /// <summary>
        /// The view and its filter are attached before the list is filled, and the list view binds
        /// to the view rather than to the backing list. Entries are added as standard reports,
        /// tailored reports, then collections, and Sort then sets the shown order; Clear makes a
        /// second call start from an empty list.
        /// </summary>
        private void InitReports()
        {
            viewReportList = new ListCollectionView(currentReportList);
            viewReportList.Filter = IsActiveInReports;
            lvReports.DataContext = viewReportList;
            currentReportList.Clear();
            foreach (Report item in DbCache.AllStdReports)
            {
                currentReportList.Add(new ReportItem(item));
            }
            foreach (Report item in DbCache.AllTailoredReports)
            {
                currentReportList.Add(new ReportItem(item));
            }
            foreach (StatCollection item in DbCache.AllCollections)
            {
                currentReportList.Add(new StatCollectionItem(item));
            }
            currentReportList.Sort();
            UpdateReports();
        }

        /// <summary>
        /// Sorting after each add puts the new entry in its sorted place before the view is
        /// refreshed.
        /// </summary>
        private void AddToReports(ReportItem rptItem)
        {
            currentReportList.Add(rptItem);
            currentReportList.Sort();
            UpdateReports();
        }

        /// <summary>
        /// Remove uses the collection's equality lookup; an entry that is not in the list leaves it
        /// unchanged.
        /// </summary>
        private void RemoveFromReports(ReportItem rptItem)
        {
            currentReportList.Remove(rptItem);
            UpdateReports();
        }

        /// <summary>
        /// All five controls are disabled first and enabled by the selected kind, so no selection
        /// leaves them all off. Example: a global, non-builtin tailored report without the revoke
        /// right on "statReport" gets only copy and favorite; a personal one also gets delete and
        /// modify; a builtin one never does.
        /// </summary>
        private void UpdateButtons()
        {
            if (lvReports == null)
            {
                return;
            }
            ReportOrStatCollection reportOrStatColl = null;
            if (lvReports.SelectedItem != null)
            {
                reportOrStatColl = (ReportOrStatCollection)lvReports.SelectedItem;
            }

            // Delete Button
            btnDeleteReport.IsEnabled = false;
            // Copy Button
            btnCopyReport.IsEnabled = false;
            // Modify Button
            btnModifyReport.IsEnabled = false;
            // Create Button
            btnCreateReport.IsEnabled = false;
            // CheckBox favorite
            cbFavorite.IsEnabled = false;
            if (reportOrStatColl != null)
            {
                if (reportOrStatColl.IsStandardReport())
                {
                    cbFavorite.IsEnabled = true;
                }
                else if (reportOrStatColl.IsTailoredReport())
                {
                    bool isPersonal = !(reportOrStatColl.GetTailoredReport().Global);
                    bool isBuiltin = (reportOrStatColl.GetTailoredReport().Builtin);
                    bool hasRevokeAccess = DbCache.AccessFunctions.HasAccessFunction(AccessRight.revoke, "statReport");
                    if ((isPersonal || hasRevokeAccess) && !isBuiltin)
                    {
                        btnDeleteReport.IsEnabled = true;
                        btnModifyReport.IsEnabled = true;
                    }
                    else
                    {
                        btnDeleteReport.IsEnabled = false;
                        btnModifyReport.IsEnabled = false;
                    }
                    btnCopyReport.IsEnabled = true;
                    btnCreateReport.IsEnabled = false;
                    cbFavorite.IsEnabled = true;
                }
                else if (reportOrStatColl.IsStatCollection())
                {
                    btnDeleteReport.IsEnabled = false;
                    btnCopyReport.IsEnabled = false;
                    btnModifyReport.IsEnabled = false;
                    btnCreateReport.IsEnabled = true;
                    cbFavorite.IsEnabled = false;
                }
            }

            // File - Export...
            if (reportOrStatColl != null && reportOrStatColl.IsTailoredReport())
            {
                mainWindow.menuItemExport.IsEnabled = true;
            }
            else
            {
                mainWindow.menuItemExport.IsEnabled = false;
            }
        }

        /// <summary>
        /// Main window first, then buttons, then the current report is cleared, which raises
        /// CustomSelectChanged if a report had been current. UpdateButtons reads the list
        /// selection, not currentReport.
        /// </summary>
        public void DeselectReport()
        {
            mainWindow.DeselectReport();
            UpdateButtons();
            SetCurrentReport(null);
        }

        /// <summary>
        /// Returns false without changing anything when the workspace has unsaved changes and the
        /// user declines; lvReports_SelectionChanged then puts the previous item back.
        /// </summary>
        private bool SelectReport(ReportOrStatCollection rptStatColl)
        {
            if (mainWindow.HasWorkspaceChanged())
            {
                if (!GuiTools.ShowYesNoDialog(ReportLanguage.CONFIRM_SKIP_CHANGED_REPORT_DIALOG_TEXT))
                {
                    return false;
                }
            }
            mainWindow.SelectReportInPreview(rptStatColl);
            mainWindow.SelectReportInFilter(rptStatColl);
            // The workspace keeps its report while the schedule workspace is selected.
            if (!mainWindow.IsScheduleWorkspaceSelected())
            {
                mainWindow.DeselectReportInWorkspace();
            }
            UpdateButtons();
            // For a non-null report this goes through SelectReportInPicker, which finds the item
            // already visible and sets the same selection again.
            SetCurrentReport(rptStatColl.GetReport());
            if (rptStatColl.GetReport() != null)
            {
                // The favorite checkbox is synced to the newly current report.
                cbFavorite.IsChecked = DbCache.FavoriteReports.IsFavoriteReport(currentReport);
            }
            else
            {
                cbFavorite.IsChecked = false;
            }
            return true;
        }

        /// <summary>
        /// When the item is filtered out, each filter combo box is set to its first entry, and its
        /// SelectionChanged handler updates the matching field; the standard shortcut is checked,
        /// and unpublished reports are shown only if this report is unpublished. The second
        /// Contains test decides, so false means the item is still hidden.
        /// </summary>
        private bool SelectReportInPicker(ReportItem rptItem)
        {
            if (!lvReports.Items.Contains(rptItem))
            {
                if (!rptItem.Item.Published)
                {
                    chkShowUnpublished.IsChecked = true;
                }
                cbAreaType.SelectedIndex = 0;
                cbPerspective.SelectedIndex = 0;
                cbMedia.SelectedIndex = 0;
                cbReportType.SelectedIndex = 0;
                rbStandardShortcut.IsChecked = true;
                UpdateReports();
            }
            if(lvReports.Items.Contains(rptItem)) {
                lvReports.SelectedItem = rptItem;
                lvReports.ScrollIntoView(lvReports.SelectedItem);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search by Id over the backing list, including hidden entries; the first
        /// ReportItem with a matching Id is used, and false means none was found.
        /// </summary>
        private bool SelectReportInPicker(Report report)
        {
            foreach (ReportOrStatCollection item in currentReportList)
            {
                if (item is ReportItem && (item as ReportItem).Item.Id == report.Id)
                {
                    return SelectReportInPicker(item as ReportItem);
                }
            }
            return false;
        }

        /// <summary>
        /// The modify workspace is selected before the entry is pushed into the preview, the filter
        /// and the workspace, and the report is recorded in the latest reports list.
        /// </summary>
        private void DoModifyReport(ReportOrStatCollection rptStatColl)
        {
            // Select modify workspace
            mainWindow.SelectModifyWorkspace();
            mainWindow.SelectReportInPreview(rptStatColl);
            mainWindow.SelectReportInFilter(rptStatColl);
            mainWindow.SelectReportInWorkspace(rptStatColl);
            DbCache.LatestReports.Add(rptStatColl.GetReport());
            UpdateButtons();
        }

        /// <summary>
        /// Acts only on collections. When the dialog returns true, the new report is added,
        /// selected and opened for modification; on cancel nothing changes.
        /// </summary>
        private void DoCreateReport(ReportOrStatCollection rptStatColl)
        {
            if (rptStatColl.IsStatCollection())
            {
                StatCollection statCollection = rptStatColl.GetStatCollection();
                DialogCreateReport dialog = new DialogCreateReport(mainWindow, statCollection, mainWindow);
                if (dialog.ShowDialog() == true)
                {
                    ReportItem rptItem = AddReport(dialog.Report, true);
                    DbCache.LatestReports.Add(dialog.Report);
                    DoModifyReport(rptItem);
                }
            }
        }

        /// <summary>
        /// The main window's opacity is changed for the modal dialog and restored after either
        /// outcome; on success the copy follows the same add, select and modify path as a newly
        /// created report.
        /// </summary>
        private void DoCopyReport(ReportOrStatCollection rptStatColl)
        {
            if (rptStatColl.IsTailoredReport())
            {
                TailoredReport rpt = rptStatColl.GetTailoredReport();
                DialogCreateReport dialog = new DialogCreateReport(mainWindow, rpt, true, mainWindow);
                mainWindow.Opacity = GuiTools.DialogOpacityOff;
                if (dialog.ShowDialog() == true)
                {
                    ReportItem rptItem = AddReport(dialog.Report, true);
                    DbCache.LatestReports.Add(dialog.Report);
                    DoModifyReport(rptItem);
                }
                mainWindow.Opacity = GuiTools.DialogOpacityOn;
            }
        }

        /// <summary>
        /// Asks for confirmation first. If DeleteAndSave throws a StoredProcedureException, nothing
        /// else in the try block runs and the mapped error text is shown; other exceptions are not
        /// caught here.
        /// </summary>
        private void DoDeleteReport(ReportOrStatCollection rptStatColl)
        {
            TailoredReport report = rptStatColl.GetTailoredReport();
            if (!rptStatColl.IsTailoredReport()) return; // only tailored reports can be deleted
            if (!GuiTools.ShowYesNoDialog(string.Format(ReportLanguage.CONFIRM_DELETE_REPORT_DIALOG_FMT, report.GuiName)))
            {
                return;
            }
            try
            {
                report.DeleteAndSave(null);
                // The selection is cleared before the item leaves the list, then the report is
                // removed from the latest and favorites lists.
                DeselectReport();
                RemoveFromReports(rptStatColl as ReportItem);
                DbCache.LatestReports.Remove(report);
                DbCache.FavoriteReports.Remove(report);
                UpdateReports();
            }
            catch (StoredProcedureException e)
            {
                string errorMessage = String.Format(ReportLanguage.ERROR_DELETING_REPORT_FMT, StoredProcedureReturnStatusText.MapToText(e));
                MessageBox.Show(errorMessage, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } 

        /// <summary>
        /// Wraps, adds, sorts and refreshes, but does not select.
        /// </summary>
        private ReportItem AddReport(Report report)
        {
            ReportItem rptItem = new ReportItem(report);
            AddToReports(rptItem);
            return rptItem;
        }

        private ReportItem AddReport(Report report, bool doSelectReport)
        {
            ReportItem rptItem = AddReport(report);
            if (doSelectReport)
            {
                SelectReportInPicker(rptItem);
            }
            return rptItem;
        }

        /// <summary>
        /// The imported report is added, selected in the list (which may reset the filters to make
        /// it visible), then opened for modification.
        /// </summary>
        public void HandleImportedReport(Report report)
        {
            ReportItem rptItem = AddReport(report);
            SelectReportInPicker(rptItem);
            DoModifyReport(rptItem);
        }

        private void HandleChanged()
        {
            // Raised with this control as sender and empty event args.
            CustomSelectChanged(this, new EventArgs());
        }

        /// <summary>
        /// Assigning the current report again returns early and raises nothing. The field is set
        /// before SelectReportInPicker, so a nested SetCurrentReport for the same report, reached
        /// through the list's SelectionChanged, stops at this check.
        /// </summary>
        private void SetCurrentReport(Report report)
        {
            if (currentReport == report)
            {
                return;
            }
            currentReport = report;
            if (report != null)
            {
                SelectReportInPicker(report);
            }
            HandleChanged();
        }

        /// <summary>
        /// Media and direction are set together, so CheckSelectionMedia always compares them as a
        /// pair.
        /// </summary>
        private void SetCurrentMedia(Media? media, Direction? dir)
        {
            currentMedia = media;
            currentDirection = dir;
            UpdateReports();
        }

        private void SetCurrentReportType(ReportType type)
        {
            currentReportType = type;
            UpdateReports();
        }

        /// <summary>
        /// The available width is the larger of the panel's MaxWidth and MinWidth, minus the
        /// margins of both panels and 2 px padding; a name fits if its measured width is under that
        /// minus 35. Example: MaxWidth 300 and margins totalling 20 give 278, so text must measure
        /// under 243 px. The list is redrawn only when an item's GuiName changed.
        /// </summary>
        private void CropTextInListViewToFitControl()
        {
            //Calculate diffeerence between width of dockPanel and width of available space           
            double unavailableWidth = lvReportsDockPanel.Margin.Left
                + lvReportsDockPanel.Margin.Right
                + dockPanel.Margin.Left
                + dockPanel.Margin.Right;
            int padding = 2;
            double maxAvailableWidth = dockPanel.MaxWidth > dockPanel.MinWidth ? dockPanel.MaxWidth : dockPanel.MinWidth;
            double avaliableWidth = maxAvailableWidth - unavailableWidth - padding;
            if (this.lvReports.DataContext != null)
            {
                for (int currentItemNbr = 0; currentItemNbr < this.lvReports.Items.Count; ++currentItemNbr)
                {
                    string guiName = ((ReportOrStatCollection)this.lvReports.Items[currentItemNbr]).GuiName;
                    int fontCorrection = 35;
                    ((ReportOrStatCollection)this.lvReports.Items[currentItemNbr]).UpdateCroppableStringSize((string text) =>
                    {
                        return GuiTools.MeasureTextSizeInPixels(text, this.lvReports.FontFamily, this.lvReports.FontStyle, this.lvReports.FontWeight, this.lvReports.FontStretch, this.lvReports.FontSize).Width < avaliableWidth - fontCorrection;
                      });
                    if (((ReportOrStatCollection)this.lvReports.Items[currentItemNbr]).GuiName != guiName)
                    {
                        this.lvReports.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Example: 0 or any negative value gives the "no matching" text, 1 the singular text, 5
        /// the plural format filled with "5".
        /// </summary>
        private string CreateItemCountString(int n)
        {
            // none
            if (n < 1)
            {
                return ReportLanguage.NO_MATCHING_REPORTS_TEXT;
            }
            // one
            if (n == 1)
            {
                return ReportLanguage.MATCHING_REPORT_ONE_TEXT;
            }
            // many
            return String.Format(ReportLanguage.MATCHING_REPORT_MANY_FMT, n.ToString());        
        }

        private void VisualiseNoReportsToShow()
        {
        }
    }
    #endregion

    #region Event method
    public partial class CustomSelect : UserControl
    {
       /// <summary>
       /// Adds the current report to the favorites, then moves keyboard focus back to the selected
       /// list item.
       /// </summary>
       private void cbFavorite_Checked(object sender, RoutedEventArgs e)
        {
            DbCache.FavoriteReports.Add(currentReport);
            FocusSelectedReport();
        }

        /// <summary>
        /// Removes the current report from the favorites, then refocuses the selected list item.
        /// </summary>
        private void cbFavorite_Unchecked(object sender, RoutedEventArgs e)
        {
            DbCache.FavoriteReports.Remove(currentReport);
            FocusSelectedReport();
        }

        /// <summary>
        /// Builds the tooltip as it opens: incomplete tailored reports get the not-complete hint,
        /// other entries their GuiName. A source that is not a ListViewItem is left unchanged;
        /// content of any other type gets an empty tooltip.
        /// </summary>
        private void HandleReportToolTip(object sender, ToolTipEventArgs e)
        {
            string tooltip = "";
            if (e.Source is ListViewItem)
            {
                ListViewItem lvItem = e.Source as ListViewItem;
                if (lvItem.Content is StatCollectionItem)
                {
                    tooltip = (lvItem.Content as StatCollectionItem).Item.GuiName;
                }
                else if (lvItem.Content is ReportItem)
                {
                    Report report = (lvItem.Content as ReportItem).Item;
                    if (report is StandardReport)
                    {
                        tooltip = report.GuiName;
                    }
                    if (report is TailoredReport)
                    {
                        if (!(report as TailoredReport).Complete)
                        {
                            tooltip = string.Format(ReportLanguage.REPORT_NOT_COMPLETE_HINT_FMT, report.GuiName);
                        }
                        else if ((report as TailoredReport).Global)
                        {
                            tooltip = report.GuiName;
                        }
                        else
                        {
                            tooltip = report.GuiName;
                        }
                    }
                }
                lvItem.ToolTip = tooltip;
            }
        }

        /// <summary>
        /// The list panel's max height is the control height minus the heights of the other dock
        /// panel children and 32 px, but never less than the delete button's height plus 33.
        /// Example: height 600 and other children 300 give 268; with a 25 px button the floor is
        /// 58, so 268 is used. The width is the control width minus 28, at least 20.
        /// </summary>
        private void CustomSelect_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double usedSpace = 0;
            foreach (UIElement child in dockPanel.Children)
            {
                if (((FrameworkElement)child).Name != "lvReportsDockPanel")
                {
                    usedSpace += child.RenderSize.Height;
                }
            }
            double buttonsSize = btnDeleteReport.RenderSize.Height + 33;
            int nbrInterWidgetMargins = 32;
            double availableSpace = this.RenderSize.Height - (usedSpace + nbrInterWidgetMargins);
            lvReportsDockPanel.MaxHeight = availableSpace < buttonsSize ? buttonsSize : availableSpace;

            int mainWindowMargins = 28;
            double dockPanelWidth = this.RenderSize.Width - mainWindowMargins;
            dockPanelWidth = dockPanelWidth < 20 ? 20 : dockPanelWidth;
            dockPanel.MaxWidth = dockPanelWidth;
            CropTextInListViewToFitControl();
        }

        /// <summary>
        /// Each shortcut handler refreshes only when the value changes.
        /// </summary>
        private void rbStandardShortcut_Checked(object sender, RoutedEventArgs e)
        {
            ReportShortCut newShortcut = ReportShortCut.standard;
            if (newShortcut != currentShortcut)
            {
                currentShortcut = newShortcut;
                UpdateReports();
            }
        }

        /// <summary>
        /// Same change test as the standard shortcut, for favorites.
        /// </summary>
        private void rbFavoritesShortcut_Checked(object sender, RoutedEventArgs e)
        {
            ReportShortCut newShortcut = ReportShortCut.favorites;
            if (newShortcut != currentShortcut)
            {
                currentShortcut = newShortcut;
                UpdateReports();
            }
        }

        /// <summary>
        /// Same change test as the standard shortcut, for latest.
        /// </summary>
        private void rbLatestShortcut_Checked(object sender, RoutedEventArgs e)
        {
            ReportShortCut newShortcut = ReportShortCut.latest;
            if (newShortcut != currentShortcut)
            {
                currentShortcut = newShortcut;
                UpdateReports();
            }
        }

        private void cbPerspective_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means no previous selection, as happens for the first
            // selection made while the XAML loads, so the filter is left unchanged then.
            if (e.RemovedItems.Count < 1)
            {
                return;
            }
            ComboBoxItem cbi = (ComboBoxItem)cbPerspective.SelectedItem;
            var value = (string)cbi.Tag;
            // Tags map to perspectives; any other tag clears the filter.
            if (value == "agent")
            {
                currentPerspective = StatisticsPerspective.agent;
            }
            else if (value == "campaign")
            {
                currentPerspective = StatisticsPerspective.campaign;
            }
            else if (value == "outcome")
            {
                currentPerspective = StatisticsPerspective.outcome;
            }
            else if (value == "queue")
            {
                currentPerspective = StatisticsPerspective.queue;
            }
            else if (value == "system")
            {
                currentPerspective = StatisticsPerspective.system;
            }
            else if (value == "task")
            {
                currentPerspective = StatisticsPerspective.task;
            }
            else if (value == "online")
            {
                currentPerspective = StatisticsPerspective.online;
            }
            else if (value == "ivr")
            {
                currentPerspective = StatisticsPerspective.ivr;
            }
            else
            {
                currentPerspective = null;
            }
            UpdateReports();
        }

        /// <summary>
        /// Same first-selection guard; tags other than "orgarea" and "subarea" clear the area
        /// filter.
        /// </summary>
        private void cbAreaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1)
            {
                return;
            }
            ComboBoxItem cbi = (ComboBoxItem)cbAreaType.SelectedItem;
            var value = (string)cbi.Tag;
            if (value == "orgarea")
            {
                currentArea = AreaType.orgArea;
            }
            else if (value == "subarea")
            {
                currentArea = AreaType.subArea;
            }
            else
            {
                currentArea = null;
            }
            UpdateReports();
        }

        /// <summary>
        /// Tags map to media and direction pairs, and "all" clears both. Any other tag changes
        /// nothing and does not refresh.
        /// </summary>
        private void cbMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1)
            {
                return;
            }
            ComboBoxItem cbi = (ComboBoxItem)cbMedia.SelectedItem;
            var value = (string)cbi.Tag;
            if (value == "all")
            {
                SetCurrentMedia(null, null);
            }
            else if (value == "call_inc")
            {
                SetCurrentMedia(Media.call, Direction.incoming);
            }
            else if (value == "call_out")
            {
                SetCurrentMedia(Media.call, Direction.outgoing);
            }
            else if (value == "call_camp")
            {
                SetCurrentMedia(Media.call, Direction.campaign);
            }
            else if (value == "email_inc")
            {
                SetCurrentMedia(Media.email, Direction.incoming);
            }
            else if (value == "chat_inc")
            {
                SetCurrentMedia(Media.chat, Direction.incoming);
            }
        }

        /// <summary>
        /// Each recognized tag sets the type and refreshes; any other tag leaves the type
        /// unchanged.
        /// </summary>
        private void cbReportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1)
            {
                return;
            }
            ComboBoxItem cbi = (ComboBoxItem)cbReportType.SelectedItem;
            var value = (string)cbi.Tag;
            if (value == "all_reports")
            {
                SetCurrentReportType(ReportType.report);
            }
            else if (value == "standard")
            {
                SetCurrentReportType(ReportType.standardReport);
            }
            else if (value == "tailored_personal")
            {
                SetCurrentReportType(ReportType.tailoredPersonalReport);
            }
            else if (value == "tailored_global")
            {
                SetCurrentReportType(ReportType.tailoredGlobalReport);
            }
            else if (value == "stat_collection")
            {
                SetCurrentReportType(ReportType.statCollection);
            }
        }

        /// <summary>
        /// The skip flag consumes one event. An empty selection deselects. If SelectReport is
        /// refused, the removed item is restored with the flag set, so the restore does not prompt
        /// again.
        /// </summary>
        private void lvReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (skipNextSelectionChangedEvent)
            {
                skipNextSelectionChangedEvent = false;
                return;
            }
            if (lvReports == null || lvReports.SelectedItem == null)
            {
                DeselectReport();
                return;
            }
            if (!SelectReport((ReportOrStatCollection)(lvReports.SelectedItem)))
            {
                skipNextSelectionChangedEvent = true;
                lvReports.SelectedItem = e.RemovedItems[0];
                return;
            }

            FocusSelectedReport();
        }

        /// <summary>
        /// ContainerFromItem returns null when no container exists for the item, and then focus is
        /// not moved.
        /// </summary>
        private void FocusSelectedReport()
        {
            if (lvReports == null)
            {
                return;
            }
            var item = lvReports.ItemContainerGenerator.ContainerFromItem(lvReports.SelectedItem) as ListViewItem;
            if (item != null)
            {
                item.Focus();
            }
        }

        /// <summary>
        /// Each button handler ignores the click when nothing is selected.
        /// </summary>
        private void btnCreateReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
            {
                return;
            }
            DoCreateReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        private void btnDeleteReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
            {
                return;
            }
            DoDeleteReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        private void btnModifyReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
            {
                return;
            }
            DoModifyReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        private void btnCopyReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
            {
                return;
            }
            DoCopyReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        /// <summary>
        /// Re-filters because CheckSelectionPublished reads the checkbox directly.
        /// </summary>
        private void chkShowUnpublished_Checked(object sender, RoutedEventArgs e)
        {
            UpdateReports();
        }
        private void chkShowUnpublished_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateReports();
        }
    }
    #endregion

    #endregion

}
