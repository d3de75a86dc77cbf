/*
 * Drives the report filter panel: once a report is selected, the user picks a time unit and
 * period, org and sub areas, filter parameters and a saved filter, and can then show or schedule
 * the report. Every FilterParam for the report sits in one shared list, and two collection views
 * over that list feed the main parameter grid and the sub-parameter combo box. Selecting a report
 * first stores the previous selections in the last* fields, then rebuilds the parameters, time
 * unit, period, comment, layout and filter list in that order. Most edits end in UpdateContent,
 * which enables or disables controls according to how complete the settings are. They also end in
 * HandleChangedData, which marks the selected saved filter as changed and raises the static
 * CustomFilterChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using ACE.CGCommon;
using ACE.ReportEngine;
using ACE.ReportGui.Properties;
using ACE.ReportLib;
using static ACE.ReportLib.DbPort;
using ReportLanguage = ACE.ReportGui.Properties.ReportLanguage;

namespace ACE.ReportGui.GuiControls
{
    public partial class CustomFilter : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing field for EnableSaveFilter; the setter also copies the value into the checkbox.
        /// </summary>
        private bool enableSaveFilter;

        public bool EnableSaveFilter
        {
            get
            {
                return enableSaveFilter;
            }

            set
            {
                enableSaveFilter = value;
                // Writing the property updates the checkbox as well. Setting the field directly
                // would leave the checkbox out of step with the stored value.
                this.chkEnableSaveFilter.IsChecked = value;
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so ShowReport can call it for a CrystalControl layout even
        /// when no handler has been added; in that case the control is built and then dropped.
        /// </summary>
        public AddReportToTabDelegate AddReportToTab = delegate (CrystalControl u) { };

        #region local variables

        /// <summary>
        /// Read once, at construction. The application's main window must already be a MainWindow
        /// when this control is created, or the cast throws.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        private Report currentReport;
        /// <summary>
        /// Recreated by both SetupTimePeriod overloads. It stays null until the first report is
        /// selected, which is why IsValidTimePeriod, MakeTimePeriod and the visibility handler
        /// check it before use.
        /// </summary>
        public TimePeriodControl currentTimePeriod;
        /// <summary>
        /// Cleared and refilled in place, never replaced, because both ListCollectionViews built in
        /// the constructor wrap this same list instance.
        /// </summary>
        public List<FilterParam> currentAllFilterParams = new List<FilterParam>();
        private List<Term> currentAllTerms = new List<Term>();
        /// <summary>
        /// True when the report's StatCollection is flagged OrgAreaCollection. In that case no org
        /// area is required, the sub-area controls are hidden and sub-area values are not carried
        /// over between reports.
        /// </summary>
        private bool currentIsOrgAreaReport;
        /// <summary>
        /// Cached result of IsValidTimePeriod, set only by UpdateTimePeriod and read by
        /// IsFilterSettingsComplete and UpdateContent.
        /// </summary>
        private bool currentTimePeriodIsValid;

        /// <summary>
        /// The parameters built from the org_gui_description and subarea_gui_description terms.
        /// They are also in currentAllFilterParams, but are shown in their own text boxes rather
        /// than in the grid.
        /// </summary>
        private FilterParam currentOrgAreas;
        private FilterParam currentSubAreas;

        private ListCollectionView viewMainFilterParams;
        private ListCollectionView viewSubFilterParams;

        /// <summary>
        /// The last* fields hold the previous report's selections. SaveCurrentSettings writes them,
        /// and the Setup methods read them back when the next report is selected.
        /// </summary>
        private Report lastReport;
        private FilterParam lastOrgAreas;
        private FilterParam lastSubAreas;
        /// <summary>
        /// The org areas that were current when lastSubAreas was saved. Sub areas are restored only
        /// if the new report's org areas have the same ShortValue.
        /// </summary>
        private FilterParam lastOrgAreasForSubAreaRpt;
        /// <summary>
        /// The period type, date text and time unit are refreshed each time UpdateTimePeriod finds
        /// a valid period. They are reused by SetupTimePeriodDefaultData.
        /// </summary>
        private GuiTools.TimePeriodType lastTimePeriodType = GuiTools.TimePeriodType.previous;
        private string lastTimePeriodDate = "";
        private TimeUnit lastTimeUnit;
        private LayoutType? lastLayoutType = null;
        private string lastComment = "";

        /// <summary>
        /// This event is raised when the filter settings are changed!
        /// </summary>
        public static event EventHandler<EventArgs> CustomFilterChanged;

        #endregion local variables

        #region set dialog boxes in MainWindow

        /// <summary>
        /// Builds the two filtered views, shows placeholder rows in the preview grid, and leaves
        /// the panel cleared, disabled and at the off opacity until a report is selected.
        /// </summary>
        public CustomFilter()
        {
            InitializeComponent();
            SizeChanged += CustomFilter_SizeChanged;
            Loaded += CustomFilter_Loaded;

            // The main view shows only enabled parameters of type mainParam. A List<T> sends no
            // change notifications, so the view shows additions, removals and type changes only
            // after Refresh is called.
            viewMainFilterParams = new System.Windows.Data.ListCollectionView(currentAllFilterParams);
            viewMainFilterParams.Filter = new Predicate<Object>(IsActiveMainParam);
            dgMainFilterParams.DataContext = viewMainFilterParams;
            dgMainFilterParams.TargetUpdated += dgMainFilterParams_TargetUpdated;
            dgMainFilterParams.SizeChanged += dgMainFilterParams_SizeChanged;
            // Stays hidden until SelectReport or the TargetUpdated handler shows it. Meanwhile the
            // preview grid is visible.
            dgMainFilterParams.Visibility = Visibility.Hidden;

            // Three empty rows give the preview grid some height while no report is selected;
            // SelectReport hides it.
            previewDataGrid.ItemsSource = new List<String> { String.Empty, String.Empty, String.Empty };

            UpdateMainFilterParamsCtrl();

            // A second view over the same list, filtered to enabled subParam entries. Promoting a
            // parameter to mainParam moves it from this combo box to the grid once both views are
            // refreshed.
            viewSubFilterParams = new ListCollectionView(currentAllFilterParams);
            viewSubFilterParams.Filter = new Predicate<Object>(IsActiveSubParam);
            cbSubFilterParams.DataContext = viewSubFilterParams;

            UpdateSubFilterParamsCtrl();

            ClearContent();
            DisableContent();
            Opacity = GuiTools.WindowOpacityOff;

            EnableSaveFilter = false;
            tbTimePeriod.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the current selections in the last* fields before clearing currentReport, so the
        /// next report can reuse them.
        /// </summary>
        public void DeselectReport()
        {
            SaveCurrentSettings();
            currentReport = null;
            ClearContent();
            DisableContent();
            Opacity = GuiTools.WindowOpacityOff;
        }

        /// <summary>
        /// Only ReportItem entries that report IsReport() true are shown; any other entry
        /// deselects.
        /// </summary>
        public void SelectReport(ReportOrStatCollection rptStatColl)
        {
            if (rptStatColl.IsReport())
            {
                SelectReport((rptStatColl as ReportItem).Item);
            }
            else
            {
                DeselectReport();
            }
        }

        /// <summary>
        /// The order matters. SaveCurrentSettings must run while currentReport still points at the
        /// old report. currentIsOrgAreaReport must be set before SetupAllFilterParams, which passes
        /// it to each FilterParam. SetupTimeUnit must select a unit before SetupTimePeriod and
        /// SetupFilterList read it.
        /// </summary>
        public void SelectReport(Report report)
        {
            if (report == null)
            {
                DeselectReport();
                return;
            }

            SaveCurrentSettings();

            previewDataGrid.Visibility = Visibility.Hidden;
            dgMainFilterParams.Visibility = Visibility.Visible;

            currentReport = report;
            // Decides whether an org area must be chosen before the report can be shown; see
            // IsFilterSettingsComplete and UpdateContent.
            currentIsOrgAreaReport = report.StatCollection.OrgAreaCollection;

            // ClearContent empties the layout and period item sources. The Setup calls that follow
            // fill them again.
            ClearContent();
            EnableContent();
            tbReportName.Text = report.GuiName;
            SetupAllFilterParams();

            SetupTimeUnit();
            SetupTimePeriod();
            SetupComment();
            SetupLayout();
            SetupFilterList();

            Opacity = GuiTools.WindowOpacityOn;

            // Runs after every Setup step, so enabling and the button states reflect the restored
            // time period and org areas.
            UpdateContent();
        }

        /// <summary>
        /// Show the selected report:
        /// - set the report parameters (time, filter, etc)
        /// - for a crystal layout: create a CrystalControl control and pass it to AddReportToTab
        /// - otherwise for a StandardReport: create and show an Excel report
        /// </summary>
        public void ShowReport()
        {
            // Collects the time unit, the period derived from it, the comment, and a NamedFilter
            // holding one FilterTerm for each parameter that is both enabled and has a value. For
            // example, if the time unit disabled a parameter that still holds values, that
            // parameter is left out.
            ReportParameters reportParameters = new ReportParameters();

            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            TimePeriod tp = currentTimePeriod.MakeTimePeriod(tu);
            reportParameters.TimeUnit = tu;
            reportParameters.TimePeriod = tp;
            reportParameters.Comment = tbComment.Text;

            reportParameters.FilterSettings = new NamedFilter();
            foreach (var val in this.currentAllFilterParams)
            {
                if (val.IsEnabled && val.HasValue)
                {
                    FilterTerm filterTerm = val.MakeFilterTerm();
                    reportParameters.FilterSettings.FilterTerms.Add(filterTerm);
                }
            }

            CrystalControl crc;

            // A StandardCrystalLayout report goes to a new CrystalControl passed to
            // AddReportToTab, and the method ends there. Other layouts continue to the
            // StandardReport branch. A report that is neither produces no output.
            if (currentReport.GetLayoutType() == LayoutType.StandardCrystalLayout)
            {
                crc = new CrystalControl();
                crc.Report = currentReport;
                crc.ReportParameters = reportParameters;
                AddReportToTab(crc);
                return;
            }

            if (currentReport is StandardReport sr)
            {
                try
                {
                    ReportExcel.CreateAndShowExcelReport(sr, reportParameters);
                }
                catch (ReportExcelException rex)
                {
                    // ReportExcelException codes are mapped to localized messages. Most include
                    // the error code through CGException.Format; the display error adds the
                    // exception message to a fixed text instead.
                    switch (rex.ErrorCode)
                    {
                        case ReportExcelException.ERROR_NUM_excelNotInstalled:
                            MessageBox.Show(CGException.Format(ReportLanguage.WSFILTER_EXCEL_NOT_INSTALLED_TEXT, rex.ErrorCode));
                            break;

                        case ReportExcelException.ERROR_NUM_excelDisplayError:
                            MessageBox.Show(ReportLanguage.WSFILTER_EXCEL_DISPLAY_ERROR + rex.Message);
                            break;

                        case ReportExcelException.ERROR_NUM_excelCreateOnDiskError:
                            MessageBox.Show(CGException.Format(ReportLanguage.WSFILTER_EXCEL_CREATE_ON_DISK_ERROR, rex.ErrorCode));
                            break;

                        case ReportExcelException.ERROR_NUM_excelNoDataToDisplay:
                            MessageBox.Show(CGException.Format(ReportLanguage.OPEN_REPORT_ReportHasNoRecords_TEXT, rex.ErrorCode));
                            break;

                        default:
                            MessageBox.Show(rex.Message);
                            break;
                    }
                }
                catch (LoginException lex)
                {
                    // Login errors while checking the statistics database get their own texts; any
                    // other login error shows its own message.
                    switch (lex.ErrorCode)
                    {
                        case LoginException.ERROR_NUM_verifyStatDatabaseOtherError:
                            MessageBox.Show(CGException.Format(ReportLanguage.LOGIN_STATDBOTHERERROR, lex.ErrorCode));
                            break;

                        case LoginException.ERROR_NUM_verifyStatDatabaseTooOld:
                            MessageBox.Show(CGException.Format(ReportLanguage.LOGIN_STATDBTOOOLD, lex.ErrorCode));
                            break;

                        default:
                            MessageBox.Show(lex.Message);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged and shown here and are not rethrown, so
                    // btnShowReport_Click's handler only sees exceptions from outside this block.
                    LogHandler.LogError(this, "ShowReport", "Unknown error [message, exception]", ex.Message, ex);
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Load a the settings from a ReportJob into controls for timePeriod and Filter
        /// </summary>
        public void LoadReportJob(ReportJob reportJob)
        {
            // Without a current report there are no parameters to fill, so the job is ignored.
            if (currentReport == null)
            {
                return;
            }

            // Replaces the time-unit list and selection with the job's values and rebuilds the
            // period control for that unit.
            LoadTimePeriod(reportJob.TimeUnit, reportJob.TimePeriod);

            // A named filter is added to the combo box if no entry with its DbName exists, then
            // selected by GuiName; applying its terms is left to cbFilters_SelectionChanged. Any
            // other filter's terms are written straight into the parameters.
            if (reportJob.Filter is NamedFilter)
            {
                AddFilterToFilterList(reportJob.Filter);
                SelectFilter(reportJob.Filter);
            }
            else
            {
                LoadFilter(reportJob.Filter);
            }

            SetupComment(reportJob.Comment);

            // Lets the schedule workspace recompute its own show-report state from the newly
            // loaded settings.
            mainWindow.myScheduleWorkspace.EvaluateShowReport();
        }

        public void UpdateShowReportButton()
        {
            btnShowReport.IsEnabled = IsReportShowable();
        }

        /// <summary>
        /// Scheduling is always off while the modify or schedule workspace is selected. Otherwise
        /// it follows the same readiness test as the show button.
        /// </summary>
        public void UpdateScheduleReportButton()
        {
            if (mainWindow.IsModifyWorkspaceSelected() || mainWindow.IsScheduleWorkspaceSelected())
            {
                btnScheduleReport.IsEnabled = false;
            }
            else
            {
                btnScheduleReport.IsEnabled = IsReportShowable();
            }
        }

        /// <summary>
        /// True only when the current filter settings are complete and the report itself reports
        /// complete.
        /// </summary>
        public bool IsReportShowable()
        {
            if (!IsFilterSettingsComplete()) { return false; }
            if (!IsReportComplete()) { return false; }

            return true;
        }

        /// <summary>
        /// A time period is needed unless the selected unit is DatabaseCache.TimeUnits.Current.
        /// When currentIsOrgAreaReport is false, currentOrgAreas must also hold a value. Example: a
        /// non-org-area report with a valid period but no org area gives false.
        /// </summary>
        private bool IsFilterSettingsComplete()
        {
            if (currentReport == null) { return false; }
            if (cbTimeUnit.SelectedItem == null) { return false; }

            bool timePeriodOk = false;
            bool orgAreasNeeded = false;

            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            if (tu == DatabaseCache.TimeUnits.Current)
            {
                // we do not have a timePeriod...
                timePeriodOk = true;
            }
            else
            {
                // Uses the value UpdateTimePeriod cached rather than rebuilding the period here.
                timePeriodOk = currentTimePeriodIsValid;
            }
            if (timePeriodOk == false) { return false; }

            orgAreasNeeded = !currentIsOrgAreaReport;
            if (orgAreasNeeded == true)
            {
                // Assumes the report had an org_gui_description term. Otherwise currentOrgAreas
                // could be null or left over from an earlier report.
                if (currentOrgAreas.HasValue == false)
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsReportComplete()
        {
            // In the modify workspace, the report counts as complete only once the modify
            // workspace says it is complete and saved.
            if (mainWindow.IsModifyWorkspaceSelected())
            {
                return mainWindow.myModifyWorkspace.CompleteAndSaved();
            }
            return currentReport.Complete;
        }

        /// <summary>
        /// Both getters return null when no matching parameter exists. Callers that call Count() on
        /// the result, such as EditOrgAreas and EditSubAreas, rely on the parameter being present.
        /// </summary>
        private List<string> GetCurrentSubAreas()
        {
            if (currentSubAreas != null)
            {
                return currentSubAreas.SubAreaNames;
            }
            return null;
        }

        private List<OrgArea> GetCurrentOrgAreas()
        {
            if (currentOrgAreas != null)
            {
                return currentOrgAreas.OrgAreas;
            }
            return null;
        }

        /// <summary>
        /// Edit OrgAreas
        /// Note: if changed, also SubArea will be changed!
        /// </summary>
        /// <returns>true: anything changed</returns>
        private bool EditOrgAreas()
        {
            // Counted before the edit so the old and new selection sizes can be compared.
            int oldCount = GetCurrentOrgAreas().Count();
            bool result = currentOrgAreas.Edit(MakeTimePeriod(), GetCurrentOrgAreas(), GetCurrentSubAreas());
            if (result)
            {
                UpdateOrgAreasCtrl();
                if (currentSubAreas != null)
                {
                    currentSubAreas.Reset();
                    UpdateSubAreasCtrl();
                }

                int newCount = GetCurrentOrgAreas().Count();
                // Together the two tests mean "the new count is one and the old count was at least
                // one". Example: 3 org areas reduced to 1, or 1 swapped for another 1, clears all
                // non-area parameter values; 0 to 1 or 1 to 2 leaves them as they are.
                if ((oldCount == 1 && newCount == 1)
                    || (oldCount > 1 && newCount == 1))
                {
                    ResetFilterParamsTiedToAreas();
                }
                // Run after the area controls are refreshed, so enabling uses the new HasValue
                // state of the org areas.
                UpdateContent();
            }

            return result;
        }

        /// <summary>
        /// Same flow as EditOrgAreas, but for sub areas, and the org areas are left untouched. A
        /// change that leaves exactly one sub area, coming from one or more, resets the non-area
        /// parameter values.
        /// </summary>
        private bool EditSubAreas()
        {
            int oldCount = GetCurrentSubAreas().Count();
            bool result = currentSubAreas.Edit(MakeTimePeriod(), GetCurrentOrgAreas(), GetCurrentSubAreas());
            if (result)
            {
                UpdateSubAreasCtrl();

                int newCount = GetCurrentSubAreas().Count();
                if ((oldCount == 1 && newCount == 1)
                    || (oldCount > 1 && newCount == 1))
                {
                    ResetFilterParamsTiedToAreas();
                }
                UpdateContent();
            }

            return result;
        }

        /// <summary>
        /// Shows the short form in the text box and the full form in the tooltip. Does nothing when
        /// the report has no org-area term.
        /// </summary>
        private void UpdateOrgAreasCtrl()
        {
            if (currentOrgAreas != null)
            {
                tbOrgAreas.Text = currentOrgAreas.ShortValue;
                tbOrgAreas.ToolTip = currentOrgAreas.TooltipValue;
            }
        }

        private void UpdateSubAreasCtrl()
        {
            if (currentSubAreas != null)
            {
                tbSubAreas.Text = currentSubAreas.ShortValue;
                tbSubAreas.ToolTip = currentSubAreas.TooltipValue;
            }
        }

        /// <summary>
        /// Area terms are recognised only by these two DbName values, the same strings
        /// SetupAllFilterParams uses to build the org and sub area parameters.
        /// </summary>
        private bool IsAreaTerm(Term term)
        {
            if (term.DbName == "org_gui_description")
            {
                return true;
            }
            if (term.DbName == "subarea_gui_description")
            {
                return true;
            }
            return false;
        }

        private void ShowSubArea()
        {
            SetSubAreaVisibility(Visibility.Visible);
        }

        private void HideSubArea()
        {
            SetSubAreaVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// Label, text box and edit button are switched together, so the sub-area row is either
        /// fully shown or fully collapsed.
        /// </summary>
        private void SetSubAreaVisibility(Visibility visibility)
        {
            txtSubAreas.Visibility = visibility;
            tbSubAreas.Visibility = visibility;
            btnEditSubAreas.Visibility = visibility;
        }

        /// <summary>
        /// Rebuilds currentAllFilterParams from the report's StatCollection terms, then restores
        /// org and sub area values from the previous report where the rules allow it, and finally
        /// refreshes both views.
        /// </summary>
        private void SetupAllFilterParams()
        {
            currentAllFilterParams.Clear();
            currentAllTerms.Clear();

            if (currentReport != null)
            {
                if (currentReport is StandardReport)
                {
                    // Copies the term list, so the clear at the start of the next call does not
                    // touch the report's own collection.
                    currentAllTerms = new List<Term>((currentReport as StandardReport).StatCollection.Terms);
                }
                else if (currentReport is TailoredReport)
                {
                    currentAllTerms = new List<Term>((currentReport as TailoredReport).StatCollection.Terms);
                }
                else
                {
                    currentAllTerms = null;
                }
            }
            else
            {
                currentAllTerms = null;
            }

            // Only currentSubAreas is reset here. currentOrgAreas is overwritten only if the new
            // report has an org_gui_description term.
            currentSubAreas = null;
            FilterParam.ParamType pt;
            // Each term becomes exactly one parameter. The two area DbNames get the area types,
            // dimensional terms start in the main grid, and all others start in the sub-parameter
            // combo box.
            foreach (Term term in currentAllTerms)
            {
                if (term.DbName == "org_gui_description")
                {
                    pt = FilterParam.ParamType.orgAreaParam;
                }
                else if (term.DbName == "subarea_gui_description")
                {
                    pt = FilterParam.ParamType.subAreaParam;
                }
                else if (term.DimensionalTerm)
                {
                    pt = FilterParam.ParamType.mainParam;
                }
                else
                {
                    pt = FilterParam.ParamType.subParam;
                }

                FilterParam fp = new FilterParam(term, pt, currentIsOrgAreaReport, mainWindow);

                if (term.DbName == "org_gui_description")
                {
                    currentOrgAreas = fp;
                }
                else if (term.DbName == "subarea_gui_description")
                {
                    currentSubAreas = fp;
                }
                currentAllFilterParams.Add(fp);
            }

            if (currentOrgAreas != null)
            {
                // Carries the previous report's org-area values over to the new one. For a report
                // that needs org areas, more than one carried value is cleared, so only a single
                // carried area survives. Example: 3 areas are cleared, 1 is kept.
                if (lastOrgAreas != null)
                {
                    currentOrgAreas.FilterValuesTerm = lastOrgAreas.FilterValuesTerm;

                    if (currentIsOrgAreaReport == false)
                    {
                        // if the last values are more than one row - we clear the FilterValues:
                        if (currentOrgAreas.FilterValuesTerm.FilterValues.Count > 1)
                        {
                            currentOrgAreas.FilterValuesTerm.FilterValues.Clear();
                        }
                    }

                    // Called after FilterValuesTerm is replaced, so the parameter's derived
                    // values, such as the ShortValue shown by UpdateOrgAreasCtrl, match the new
                    // values.
                    currentOrgAreas.Update();
                }
                UpdateOrgAreasCtrl();
            }
            if (currentSubAreas != null)
            {
                if (lastSubAreas != null)
                {
                    if (currentIsOrgAreaReport == false)
                    {
                        // Sub-area values are restored only when the org areas they were chosen
                        // under still give the same ShortValue. Otherwise the sub areas start
                        // empty.
                        if (lastOrgAreasForSubAreaRpt.ShortValue == currentOrgAreas.ShortValue)
                        {
                            currentSubAreas.FilterValuesTerm = lastSubAreas.FilterValuesTerm;
                            currentSubAreas.Update();
                        }
                    }
                }
                UpdateSubAreasCtrl();
            }

            // The views must be refreshed after the list is refilled, because a plain List<T> does
            // not tell them about the new items.
            UpdateMainFilterParamsCtrl();
            UpdateSubFilterParamsCtrl();

            SetupMainFilterParams();
            SetupSubFilterParams();
        }

        private void SetupMainFilterParams()
        {
        }

        private void SetupSubFilterParams()
        {
            // Preselects the first visible entry in the sub-parameter combo box for the Add
            // button.
            cbSubFilterParams.SelectedIndex = 0;
        }

        /// <summary>
        /// Parameters whose term has a TimeUnitRestriction are enabled only when it equals the
        /// selected unit. Unrestricted parameters keep their current IsEnabled. Example: a term
        /// restricted to a daily unit is disabled while a monthly unit is selected.
        /// </summary>
        private void UpdateFilterParams()
        {
            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            foreach (FilterParam filter in currentAllFilterParams)
            {
                if (filter.Term.TimeUnitRestriction != null)
                {
                    if (filter.Term.TimeUnitRestriction != tu)
                    {
                        filter.IsEnabled = false;
                    }
                    else
                    {
                        filter.IsEnabled = true;
                    }
                }
            }
            UpdateFilterParamsCtrl();
        }

        /// <summary>
        /// Refreshes both views and both area text boxes. Needed after any change to IsEnabled,
        /// ViewType or values, since the views do not notice those changes themselves.
        /// </summary>
        private void UpdateFilterParamsCtrl()
        {
            UpdateMainFilterParamsCtrl();
            UpdateSubFilterParamsCtrl();
            UpdateOrgAreasCtrl();
            UpdateSubAreasCtrl();
        }

        private void UpdateMainFilterParamsCtrl()
        {
            if (viewMainFilterParams != null)
            {
                viewMainFilterParams.Refresh();
            }
        }

        private void UpdateSubFilterParamsCtrl()
        {
            if (viewSubFilterParams != null)
            {
                viewSubFilterParams.Refresh();
            }
        }

        /// <summary>
        /// Edits the parameter selected in the main grid. Returns false when no row is selected, so
        /// no change is reported.
        /// </summary>
        private bool EditFilterParam()
        {
            FilterParam fp = (FilterParam)dgMainFilterParams.SelectedItem;
            if (fp == null)
            {
                return false;
            }

            return EditFilterParam(fp);
        }

        private bool EditFilterParam(FilterParam fp)
        {
            // A parameter disabled by the current time unit cannot be edited.
            if (fp.IsEnabled == false)
            {
                return false;
            }

            List<string> subAreas = null;
            if (currentSubAreas != null)
            {
                subAreas = currentSubAreas.SubAreaNames;
            }

            // The editor receives the current period, org areas and sub-area names, so the values
            // offered can depend on them. currentOrgAreas must be set here.
            bool result = fp.Edit(MakeTimePeriod(), currentOrgAreas.OrgAreas, subAreas);
            if (result)
            {
                UpdateMainFilterParamsCtrl();
                UpdateFilterButtons();
            }
            return result;
        }

        /// <summary>
        /// Moves the chosen combo-box parameter into the main grid. After the refresh it leaves the
        /// combo box, shows in the grid and is selected, and its editor opens. It stays in the grid
        /// even if the edit returns false.
        /// </summary>
        private bool AddSubFilterParam()
        {
            if (cbSubFilterParams.SelectedItem == null)
            {
                return false;
            }

            FilterParam fp = (FilterParam)cbSubFilterParams.SelectedItem;
            fp.Update(FilterParam.ParamType.mainParam);

            UpdateFilterParamsCtrl();
            dgMainFilterParams.SelectedItem = fp;
            return EditFilterParam(fp);
        }

        /// <summary>
        /// Clears every parameter that holds a value, areas included. Only the controls are
        /// refreshed; the caller runs UpdateContent.
        /// </summary>
        private void ResetFilterParams()
        {
            int c = 0;
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (fp.HasValue)
                {
                    fp.Reset();
                    c++;
                }
            }
            UpdateFilterParamsCtrl();
        }

        /// <summary>
        /// Like ResetFilterParams but keeps org and sub area values, because it runs after the area
        /// selection has narrowed to a single area.
        /// </summary>
        private void ResetFilterParamsTiedToAreas()
        {
            int c = 0;
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (IsAreaTerm(fp.Term) == false)
                {
                    if (fp.HasValue)
                    {
                        fp.Reset();
                        c++;
                    }
                }
            }
            UpdateFilterParamsCtrl();
        }

        /// <summary>
        /// View predicates. Each passes only parameters of one ParamType that are also enabled, so
        /// a parameter disabled by the time unit disappears from its view after a refresh.
        /// </summary>
        private bool IsActiveMainParam(Object value)
        {
            FilterParam fp = (FilterParam)value;
            if (fp.ViewType != FilterParam.ParamType.mainParam)
            {
                return false;
            }
            if (fp.IsEnabled == false)
            {
                return false;
            }

            return true;
        }

        private bool IsActiveSubParam(Object value)
        {
            FilterParam fp = (FilterParam)value;
            if (fp.ViewType != FilterParam.ParamType.subParam)
            {
                return false;
            }
            if (fp.IsEnabled == false)
            {
                return false;
            }

            return true;
        }

        private bool IsActiveOrgAreaParam(Object value)
        {
            FilterParam fp = (FilterParam)value;
            if (fp.ViewType != FilterParam.ParamType.orgAreaParam)
            {
                return false;
            }
            if (fp.IsEnabled == false)
            {
                return false;
            }

            return true;
        }

        private bool IsActiveSubAreaParam(Object value)
        {
            FilterParam fp = (FilterParam)value;
            if (fp.ViewType != FilterParam.ParamType.subAreaParam)
            {
                return false;
            }
            if (fp.IsEnabled == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The empty "no filter" entry has a null Filter and loads nothing. Its reset is done by
        /// cbFilters_SelectionChanged.
        /// </summary>
        private void LoadFilter(FilterListItem item)
        {
            if (item.Filter != null)
            {
                LoadFilter(item.Filter as NamedFilter);
            }
        }

        /// <summary>
        /// Clears all parameter values, then applies each term that matches a parameter of the
        /// current report by DbName. Terms for other terms are skipped, and every applied term
        /// moves its parameter into the main grid.
        /// </summary>
        private void LoadFilter(Filter filter)
        {
            ResetFilterParams();

            if (filter != null)
            {
                foreach (FilterTerm ft in filter.FilterTerms)
                {
                    if (IsTermValidInReport(ft.Term))
                    {
                        AddFilterTerm(ft);
                    }
                }
            }
            UpdateFilterParamsCtrl();

            UpdateContent();
        }

        private void ResetFilter()
        {
            ResetFilter(true);
        }

        /// <summary>
        /// With true, the filter combo box is also rebuilt and index 0 is selected.
        /// cbFilters_SelectionChanged calls ResetFilter, so the rebuild also happens during a
        /// selection change.
        /// </summary>
        private void ResetFilter(bool flSetupFilter)
        {
            ResetFilterParams();

            UpdateFilterParamsCtrl();
            UpdateContent();

            if (flSetupFilter == true)
            {
                SetupFilterList();
            }
        }

        /// <summary>
        /// Asks for confirmation using the filter's GuiName. The parameters and the list are reset
        /// only if the delete succeeded.
        /// </summary>
        private void DeleteFilter()
        {
            Filter selFilter = GetSelectedFilter();
            if (selFilter == null)
            {
                return;
            }

            if (GuiTools.ShowYesNoDialog(string.Format(ReportLanguage.CONFIRM_DELETE_FILTER_DIALOG_FMT, selFilter.GuiName)) == false)
            {
                return;
            }

            if (DeleteFilter(selFilter as NamedFilter) == true)
            {
                ResetFilter();
            }
        }

        private bool DeleteFilter(NamedFilter filter)
        {
            try
            {
                filter.DeleteAndSave();
                return true;
            }
            catch (StoredProcedureException spe)
            {
                // A stored-procedure failure becomes a readable message. The filter stays in the
                // list and false is returned.
                string rvMsg = StoredProcedureReturnStatusText.MapToText(spe);
                string errorMsg = string.Format(ReportLanguage.ERROR_DELETING_FILTER_FMT, rvMsg);

                MessageBox.Show(errorMsg);
                return false;
            }
        }

        /// <summary>
        /// Saves over the selected named filter. If CheckForHiddenParams returns false, the dialog
        /// is never shown.
        /// </summary>
        private void SaveFilter()
        {
            var prevFilter = this.GetSelectedFilter();

            DialogSaveFilter dsf = new DialogSaveFilter(currentAllFilterParams, prevFilter as NamedFilter, this.mainWindow);
            if (dsf.CheckForHiddenParams() == false)
            {
                return;
            }
            dsf.Owner = this.mainWindow;

            bool? result = dsf.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts as saved. The
            // list is then rebuilt and the saved filter reselected by its GuiName.
            if (result == true && result.HasValue)
            {
                SetupFilterList();
                SelectFilter(dsf.Filter.GuiName);
            }
        }

        /// <summary>
        /// Same as SaveFilter but with no previous filter and no hidden-parameter check, so the
        /// dialog creates a new entry.
        /// </summary>
        private void SaveFilterAs()
        {
            DialogSaveFilter dsf = new DialogSaveFilter(currentAllFilterParams, this.mainWindow);
            dsf.Owner = this.mainWindow;
            bool? result = dsf.ShowDialog();
            if (result == true && result.HasValue)
            {
                SetupFilterList();
                SelectFilter(dsf.Filter.GuiName);
            }
        }

        /// <summary>
        /// Does nothing until a time unit is selected, because the valid filters depend on it.
        /// Selecting index 0 also updates the filter buttons.
        /// </summary>
        private void SetupFilterList()
        {
            if (cbTimeUnit.SelectedItem == null) { return; }

            List<FilterListItem> fl = CreateFilterList((TimeUnit)cbTimeUnit.SelectedItem);
            cbFilters.ItemsSource = fl;
            SelectFilter(0);
        }

        private List<FilterListItem> CreateFilterList()
        {
            return CreateFilterList((TimeUnit)cbTimeUnit.SelectedItem);
        }

        private List<FilterListItem> CreateFilterList(TimeUnit tu)
        {
            return CreateFilterList(tu, null);
        }

        /// <summary>
        /// Builds the combo-box entries: one entry with a null filter, which carries a "no filters
        /// exist" text only when there are no filters, plus one entry for each valid named filter
        /// and the optional extra filter. The list is then sorted.
        /// </summary>
        private List<FilterListItem> CreateFilterList(TimeUnit tu, Filter filterToAdd)
        {
            var operation = this.mainWindow.GetOperation();
            var result = new List<FilterListItem>();
            var filters = new List<NamedFilter>();

            if (tu != null && currentReport != null)
            {
                filters = currentReport.GetValidFilters(tu);
            }

            if (filterToAdd != null)
            {
                // Used by LoadReportJob, so a job's named filter can be selected even when
                // GetValidFilters did not return it.
                filters.Add(filterToAdd as NamedFilter);
            }

            var noFiltersMessage = filters.Count > 0 ? "" : ReportLanguage.WSFILTER_NO_FILTERS_EXIST_TEXT;
            result.Add(new FilterListItem(operation, null, true, noFiltersMessage));

            foreach (NamedFilter namedFilter in filters)
            {
                // Each entry wraps the result of namedFilter.Clone() rather than the filter
                // returned by the report.
                result.Add(new FilterListItem(operation, namedFilter.Clone(), false, ""));
            }

            result.Sort();
            return result;
        }

        private void AddFilterToFilterList(Filter filter)
        {
            if (FilterExists(filter))
            {
                return;
            }

            List<FilterListItem> fl = CreateFilterList((TimeUnit)cbTimeUnit.SelectedItem, filter);
            cbFilters.ItemsSource = fl;
        }

        /// <summary>
        /// Matching is by DbName only. Entries with a null filter are skipped.
        /// </summary>
        private bool FilterExists(Filter filter)
        {
            foreach (var fli in cbFilters.Items)
            {
                if (((FilterListItem)fli).Filter != null)
                {
                    if (((FilterListItem)fli).Filter.DbName == filter.DbName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool SelectFilter(int selectedIndex)
        {
            cbFilters.SelectedIndex = selectedIndex;
            UpdateFilterButtons();
            return true;
        }

        private bool SelectFilter(Filter filter)
        {
            if (filter != null)
            {
                return SelectFilter(filter.GuiName);
            }
            return false;
        }

        /// <summary>
        /// Matches entries by GuiName. If no entry matches, index 0 is selected and false is
        /// returned.
        /// </summary>
        private bool SelectFilter(string filterName)
        {
            foreach (var fli in cbFilters.Items)
            {
                if (((FilterListItem)fli).GuiName == filterName)
                {
                    cbFilters.SelectedItem = fli;
                    UpdateFilterButtons();
                    return true;
                }
            }

            cbFilters.SelectedIndex = 0;
            UpdateFilterButtons();
            return false;
        }

        private Filter GetSelectedFilter()
        {
            FilterListItem f = GetSelectedFilterListItem();
            if (f == null)
            {
                return null;
            }
            return f.Filter;
        }

        /// <summary>
        /// returns the current selected FilterListItem
        /// returns null if nothing selected
        /// </summary>
        private FilterListItem GetSelectedFilterListItem()
        {
            if (cbFilters == null || cbFilters.SelectedItem == null)
            {
                return null;
            }
            return cbFilters.SelectedItem as FilterListItem;
        }

        /// <summary>
        /// returns the current selected Filter
        /// returns null if nothing selected
        /// </summary>
        public NamedFilter GetActiveFilter()
        {
            FilterListItem f = GetSelectedFilterListItem();
            if (f == null || f.Filter == null || f.IsChanged == true)
            {
                return null;
            }
            return f.Filter as NamedFilter;
        }

        private void ResetFilterListItem()
        {
            ResetFilterListItem(GetSelectedFilterListItem());
        }

        /// <summary>
        /// Resets the entry, which also covers its changed state, and redraws the combo box.
        /// </summary>
        private void ResetFilterListItem(FilterListItem f)
        {
            if (f == null)
            {
                return;
            }
            f.Reset();
            cbFilters.Refresh();
        }

        private void HandleChangedFilterData()
        {
            HandleChangedFilterData(GetSelectedFilterListItem());
        }

        /// <summary>
        /// Runs when filter data is edited while a named filter is selected. During a Schedule
        /// operation the selection jumps to index 0. Otherwise the entry is marked changed and
        /// redrawn, which is the flag SaveFilter, HasUnsavedChanges and GetActiveFilter use.
        /// </summary>
        private void HandleChangedFilterData(FilterListItem f)
        {
            if (f == null || f.Filter == null)
            {
                return;
            }

            if (this.mainWindow.GetOperation() == GuiTools.Operation.Schedule)
            {
                this.SelectFilter(0);
            }
            else
            {
                f.IsChanged = true;
                cbFilters.Refresh();
                cbFilters.Items.Refresh();
            }
        }

        /// <summary>
        /// A filter term applies to this report only if one of its parameters has a term with the
        /// same DbName.
        /// </summary>
        private bool IsTermValidInReport(Term term)
        {
            FilterParam fp = currentAllFilterParams.Find(p => p.Term.DbName == term.DbName);
            if (fp != null)
            {
                return true;
            }
            return false;
        }

        private void AddFilterTerm(FilterTerm fterm)
        {
            FilterParam fp = currentAllFilterParams.Find(p => p.Term.DbName == fterm.Term.DbName);
            if (fp == null)
            {
                return;
            }

            // Writing the term's values also makes the parameter a mainParam, so loaded terms
            // always show in the grid.
            fp.Update(fterm, FilterParam.ParamType.mainParam);
        }

        /// <summary>
        /// Sets the four filter buttons from the enabled parameters that have values, the selected
        /// filter, and whether the user holds the statReportCreator right.
        /// </summary>
        private void UpdateFilterButtons()
        {
            bool areaFound = false;
            bool orgAreaFound = false;
            bool subAreaFound = false;
            int haveValue = 0;
            int orgAreaCnt = 0;
            int subAreaCnt = 0;
            bool canCreateReport = DbCache.AccessFunctions.HasAccessFunction(AccessRight.statReportCreator, "statReport");

            foreach (FilterParam item in currentAllFilterParams)
            {
                if (item.IsEnabled)
                {
                    if (item.HasValue)
                    {
                        haveValue++;
                        // Counts any valued parameter, not only areas, so Reset is available as
                        // soon as anything is set.
                        areaFound = true;
                        if (item.IsOrgAreaFilter)
                        {
                            orgAreaFound = true;
                            // Holds the number of values in the org-area parameter; the sub-area
                            // count below works the same way.
                            orgAreaCnt = item.FilterValuesTerm.FilterValues.Count;
                        }
                        if (item.IsSubAreaFilter)
                        {
                            subAreaFound = true;
                            subAreaCnt = item.FilterValuesTerm.FilterValues.Count;
                        }
                    }
                }
            }

            bool isSystemFilter = false;

            if (GetSelectedFilter() is NamedFilter selectedNamedFilter)
            {
                isSystemFilter = selectedNamedFilter.FilterType == NamedFilterType.SYSTEM_FILTER;
            }

            FilterListItem f = GetSelectedFilterListItem();

            bool isOneOrgArea = false;
            // A selection counts as one org area in two cases: the only valued parameter is an org
            // area with one value, or exactly two parameters have values and the sub area has one
            // value. Either case disables Save and Save As.
            if (orgAreaFound)        // we have a orgarea selected
            {
                if (haveValue == 1 && orgAreaCnt == 1)     // and it's the only selected item
                {
                    isOneOrgArea = true;
                }
                else if (subAreaFound)    // we have a subarea selected as well
                {
                    if (haveValue == 2 && subAreaCnt == 1) // and subarea has exactly one item
                    {
                        isOneOrgArea = true;
                    }
                }
            }

            if (areaFound)
            {
                btnResetFilter.IsEnabled = true;
            }
            else
            {
                btnResetFilter.IsEnabled = false;
            }

            // Delete needs a selected named filter. A system filter can be deleted only by a user
            // with the statReportCreator right.
            if (GetSelectedFilter() == null)
            {
                btnDeleteFilter.IsEnabled = false;
            }
            else if (isSystemFilter && !canCreateReport)
            {
                btnDeleteFilter.IsEnabled = false;
            }
            else
            {
                btnDeleteFilter.IsEnabled = true;
            }

            if (areaFound == true && isOneOrgArea == false)
            {
                btnSaveFilterAs.IsEnabled = true;
            }
            else
            {
                btnSaveFilterAs.IsEnabled = false;
            }

            // Save needs a selected filter that is marked changed and is not a one-org-area
            // selection, under the same system-filter right rule as Delete.
            if (GetSelectedFilter() != null && f != null && f.IsChanged == true
                && isOneOrgArea == false)
            {
                if (isSystemFilter && !canCreateReport)
                {
                    btnSaveFilter.IsEnabled = false;
                }
                else
                {
                    btnSaveFilter.IsEnabled = true;
                }
            }
            else
            {
                btnSaveFilter.IsEnabled = false;
            }
        }

        private void SetupTimeUnit()
        {
            SetupTimeUnit(lastTimeUnit);
        }

        /// <summary>
        /// A StandardReport offers the time unit of every unit it has; a TailoredReport offers only
        /// its own. The given unit stays selected if it is in the list; otherwise the first entry
        /// is chosen.
        /// </summary>
        private void SetupTimeUnit(TimeUnit timeUnit)
        {
            List<TimeUnit> tul = new List<TimeUnit>();
            if (currentReport != null)
            {
                if (currentReport is StandardReport)
                {
                    foreach (StandardReportUnit item in (currentReport as StandardReport).Units)
                    {
                        tul.Add(item.TimeUnit);
                    }
                }
                else if (currentReport is TailoredReport)
                {
                    tul.Add((currentReport as TailoredReport).TimeUnit);
                }
            }
            cbTimeUnit.ItemsSource = tul;

            if (cbTimeUnit.Items.Contains(timeUnit))
            {
                cbTimeUnit.SelectedItem = timeUnit;
            }
            else
            {
                cbTimeUnit.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds a period control for the selected unit and fills it with the stored defaults.
        /// </summary>
        private void SetupTimePeriod()
        {
            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            currentTimePeriod = new TimePeriodControl(txtTimePeriod, cbTimePeriod, tbTimePeriod, tu);

            SetupTimePeriodDefaultData();
        }

        /// <summary>
        /// Used when loading a job: absolute periods put their text in the box, while now and
        /// previous periods clear it. Other period types only get the control built before
        /// UpdateTimePeriod runs.
        /// </summary>
        private void SetupTimePeriod(TimePeriod timePeriod, TimeUnit timeUnit)
        {
            currentTimePeriod = new TimePeriodControl(txtTimePeriod, cbTimePeriod, tbTimePeriod, timeUnit);

            if (timePeriod is AbsoluteTimePeriod)
            {
                tbTimePeriod.Text = timePeriod.ToAbsoluteTimePeriod();
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.absolute);
            }
            else if (timePeriod is NowTimePeriod)
            {
                tbTimePeriod.Text = "";
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.now);
            }
            else if (timePeriod is PreviousTimePeriod)
            {
                tbTimePeriod.Text = "";
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.previous);
            }
            UpdateTimePeriod();
        }

        private void SetupTimePeriodDefaultData()
        {
            if (cbTimeUnit.SelectedItem == null)
            {
                return;
            }
            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;

            // The remembered date text is reused only while the unit is the same one it was
            // entered for. Example: a date range typed for one unit is dropped when switching to
            // another.
            if (tu == lastTimeUnit)
            {
                tbTimePeriod.Text = lastTimePeriodDate;
            }
            else
            {
                tbTimePeriod.Text = "";
            }

            // The Current unit always uses the now type. Other units restore the last type used.
            if (tu == DatabaseCache.TimeUnits.Current)
            {
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.now);
            }
            else
            {
                currentTimePeriod.SelectByType(lastTimePeriodType);
            }
            UpdateTimePeriod();
        }

        private void LoadTimePeriod(TimeUnit timeUnit, TimePeriod timePeriod)
        {
            SetupTimeUnit(timeUnit);
            SetupTimePeriod(timePeriod, timeUnit);
        }

        /// <summary>
        /// Opens the calendar for the selected unit. An empty result means nothing was chosen and
        /// the period is left as it is. The method returns true either way, so the caller always
        /// reports a change.
        /// </summary>
        private bool EditTimePeriod()
        {
            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;

            ReportCalendar repCalendar = new ReportCalendar(tu, this.mainWindow);
            repCalendar.ShowDialog();
            if (repCalendar.TimePeriod != "")
            {
                currentTimePeriod.SetAbsoluteValue(repCalendar.TimePeriod);
                UpdateTimePeriod();
            }

            return true;
        }

        /// <summary>
        /// Updates the validity flag. When the period is valid, it rewrites an absolute period's
        /// text in its normalized form and remembers the text, type and unit for the next report.
        /// UpdateContent runs in both cases.
        /// </summary>
        private void UpdateTimePeriod()
        {
            if (IsValidTimePeriod())
            {
                currentTimePeriodIsValid = true;

                TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
                TimePeriod tp = currentTimePeriod.MakeTimePeriod(tu);
                if (tp is AbsoluteTimePeriod)
                {
                    // Changing the text raises tbTimePeriod_TextChanged, which calls this method
                    // again with the rewritten text.
                    tbTimePeriod.Text = tp.ToAbsoluteTimePeriod();
                }

                lastTimePeriodDate = tbTimePeriod.Text;
                lastTimePeriodType = currentTimePeriod.GetPeriodType();
                lastTimeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            }
            else
            {
                currentTimePeriodIsValid = false;
            }

            UpdateContent();
        }

        /// <summary>
        /// The Current unit is always valid. Any other unit is valid when the control can build a
        /// non-null period from its present input.
        /// </summary>
        private bool IsValidTimePeriod()
        {
            if (currentTimePeriod == null)
            {
                return false;
            }

            if (cbTimeUnit == null)
            {
                return false;
            }

            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            if (tu == DatabaseCache.TimeUnits.Current)
            {
                return true;
            }

            TimePeriod tp = MakeTimePeriod();
            if (tp == null)
            {
                return false;
            }
            return true;
        }

        private TimePeriod MakeTimePeriod()
        {
            if (currentTimePeriod == null)
            {
                return null;
            }

            if (cbTimeUnit == null)
            {
                return null;
            }

            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            return currentTimePeriod.MakeTimePeriod(tu);
        }

        /// <summary>
        /// The now and previous types get fixed hint texts. Every other type gets a hint built from
        /// the selected unit.
        /// </summary>
        private string MakeTimePeriodTooltip()
        {
            if (currentTimePeriod == null)
            {
                return "";
            }

            GuiTools.TimePeriodType tpType = currentTimePeriod.GetPeriodType();
            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;

            string timePeriodToolTip = "";
            switch (tpType)
            {
                default:
                    timePeriodToolTip = GuiTools.MakeTimePeriodTooltip(tu);
                    break;

                case GuiTools.TimePeriodType.now:
                    timePeriodToolTip = ReportLanguage.TIME_PERIOD_CURRENT_HINT;
                    break;

                case GuiTools.TimePeriodType.previous:
                    timePeriodToolTip = ReportLanguage.TIME_PERIOD_PREVIOUS_HINT;
                    break;
            }
            return timePeriodToolTip;
        }

        /// <summary>
        /// After a time-unit change the period defaults are reloaded, the control is switched to
        /// the new unit, and the filter list is rebuilt, since valid filters depend on the unit.
        /// </summary>
        private void RefreshChangedTimeunit()
        {
            SetupTimePeriodDefaultData();
            if (currentTimePeriod != null)
            {
                currentTimePeriod.Update((TimeUnit)cbTimeUnit.SelectedItem);
            }
            SetupFilterList();
            UpdateContent();
        }

        private void UpdateTimePeriodTextBoxWidth()
        {
            // Kept 17 pixels narrower than the period combo box. Skipped while the combo box has
            // no rendered width yet.
            if (cbTimePeriod.ActualWidth != 0)
            {
                tbTimePeriod.Width = cbTimePeriod.ActualWidth - 17;
            }
        }

        /// <summary>
        /// Check the sender object, if it is a TailoredReport for the current tailored report.
        /// If so reload the report for the current Report.
        ///
        /// If the current selected timeunit is not available for the selected timeunits in the TailoredReport,
        /// set the timeunit to the "timeunit" of the TailoredReport
        /// </summary>
        public void HandleDbEvent(Object sender, CGObjSavedEventArgs args)
        {
            // Reacts only to an updated TailoredReport with the same DbName as the one shown; all
            // other save events are ignored.
            if (args.Event != SaveEvent.Updated)
            {
                return;
            }
            if ((sender is TailoredReport) == false)
            {
                return;
            }
            if ((currentReport is TailoredReport) == false)
            {
                return;
            }

            TailoredReport savedReport = sender as TailoredReport;
            TailoredReport shownReport = currentReport as TailoredReport;

            if (savedReport.DbName != shownReport.DbName)
            {
                return;
            }

            // The name is read from the report object held as currentReport.
            tbReportName.Text = shownReport.GuiName;

            if (cbTimeUnit.SelectedItem == null)
            {
                return;
            }
            // Units are compared by DbName. When they match, the current selections stay as they
            // are.
            if (savedReport.TimeUnit.DbName == ((TimeUnit)cbTimeUnit.SelectedItem).DbName)
            {
                // the TimeUnit was not changed, quit here:
                return;
            }

            // The unit list is rebuilt with lastTimeUnit preferred. If the saved report no longer
            // offers it, the first unit in the new list is chosen.
            SetupTimeUnit();
            RefreshChangedTimeunit();
        }

        /// <summary>
        /// Filter-data changes also mark the selected named filter as changed and refresh its
        /// buttons. Every call raises the static CustomFilterChanged event.
        /// </summary>
        private void HandleChangedData(bool IsFilterData)
        {
            if (IsFilterData == true)
            {
                HandleChangedFilterData();
                UpdateFilterButtons();
            }

            CustomFilterChanged(this, new EventArgs());
        }

        /// <summary>
        /// Sets what is enabled, in steps. Without a usable time period, everything past the time
        /// controls is disabled. With org areas required but none chosen, only the org-area
        /// controls stay enabled and are marked in error. Otherwise everything is enabled and the
        /// buttons are recomputed.
        /// </summary>
        private void UpdateContent()
        {
            if (currentReport == null)
            {
                return;
            }

            bool enableContent = false;
            bool enableAreaContent = false;

            if (currentIsOrgAreaReport == true)
            {
                HideSubArea();
            }
            else
            {
                ShowSubArea();
            }

            if (cbTimeUnit.SelectedItem == null) { return; }

            // Time-unit restrictions are applied before the completeness checks, so disabled
            // parameters drop out of the views first.
            UpdateFilterParams();

            TimeUnit tu = (TimeUnit)cbTimeUnit.SelectedItem;
            if (tu == DatabaseCache.TimeUnits.Current)
            {
                currentTimePeriod.DisableControl();
                enableContent = true;
            }
            else
            {
                currentTimePeriod.EnableControl();
                enableContent = currentTimePeriodIsValid;
            }

            // RequireControl marks the period control as needing input; DisquireControl below
            // clears that mark once the period is usable.
            if (enableContent == false)
            {
                currentTimePeriod.RequireControl();
                DisableContentFromTimePeriod();
                DisableFilters();
                return;
            }
            currentTimePeriod.DisquireControl();
            EnableFilters();

            enableAreaContent = !currentIsOrgAreaReport;
            // Only reports that are not org-area collections need an org area.
            if (enableAreaContent == true)
            {
                // report have areas - we have to test the org areas:
                if (currentOrgAreas.HasValue == false)
                {
                    // we have no orgarea selected:
                    DisableContentFromTimePeriod();
                    GuiTools.EnableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
                    GuiTools.SetContentState(tbOrgAreas, GuiTools.ContentState.Error);
                    return;
                }
                else
                {
                    // orgarea is selected...
                    EnableContentFromTimePeriod();
                    GuiTools.SetContentState(tbOrgAreas, GuiTools.ContentState.Complete);
                }
            }
            else
            {
                EnableContentFromTimePeriod();

                // report has no areas at all......
                GuiTools.SetContentState(tbOrgAreas, GuiTools.ContentState.Complete);
                // Org-area collection reports have no sub areas to edit, so those controls are
                // turned off after the general enable above.
                GuiTools.DisableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            }

            // Reached only when the settings are complete enough; the early returns leave the show
            // and schedule buttons disabled.
            UpdateButtons();
        }

        public void UpdateButtons()
        {
            UpdateShowReportButton();
            UpdateScheduleReportButton();
            UpdateFilterButtons();
        }

        // clear the selection part of the GUI!
        private void ClearContent()
        {
            tbReportName.Text = ReportLanguage.NO_REPORT_CHOSEN_TEXT;
            tbComment.Text = "";
            cbLayoutType.ItemsSource = null;
            tbOrgAreas.Text = "";
            tbOrgAreas.ToolTip = "";
            tbSubAreas.Text = "";
            tbSubAreas.ToolTip = "";
            tbTimePeriod.Text = "";
            cbTimePeriod.ItemsSource = null;
        }

        private void EnableContent()
        {
            GuiTools.EnableControl(tbReportName);
            GuiTools.EnableControl(cbTimeUnit);
            GuiTools.EnableControl(txtTimePeriod, tbTimePeriod, cbTimePeriod, btnEditTimePeriod);
            GuiTools.EnableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.EnableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.EnableControl(txtComment, tbComment);
            // The schedule button is enabled only for users with hasModifyStatReport, and only
            // when the workspace window shows neither the schedule nor the modify workspace.
            if (this.mainWindow.hasModifyStatReport)
            {
                if (this.mainWindow.myWorkspaceWindow.Content != this.mainWindow.myScheduleWorkspace && this.mainWindow.myWorkspaceWindow.Content != this.mainWindow.myModifyWorkspace)
                {
                    GuiTools.EnableControl(btnScheduleReport);
                }
            }
            GuiTools.EnableControl(dgMainFilterParams);
            GuiTools.EnableControl(cbSubFilterParams);
            GuiTools.EnableControl(btnAddSubFilterParam);
        }

        /// <summary>
        /// Also disables the layout and filter controls, which EnableContent leaves for the Setup
        /// and UpdateContent steps.
        /// </summary>
        private void DisableContent()
        {
            GuiTools.DisableControl(tbReportName);
            GuiTools.DisableControl(txtLayoutType, cbLayoutType);

            GuiTools.DisableControl(cbTimeUnit);
            GuiTools.DisableControl(txtTimePeriod, tbTimePeriod, cbTimePeriod, btnEditTimePeriod);
            GuiTools.DisableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.DisableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.DisableControl(txtComment, tbComment);
            GuiTools.DisableControl(dgMainFilterParams);
            GuiTools.DisableControl(btnShowReport);
            GuiTools.DisableControl(btnScheduleReport);
            GuiTools.DisableControl(cbSubFilterParams);
            GuiTools.DisableControl(btnAddSubFilterParam);

            DisableFilters();
        }

        private void EnableContentFromTimePeriod()
        {
            // Enable the content when the timeperiod has ben have completed...
            GuiTools.EnableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.EnableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.EnableControl(txtComment, tbComment);
            GuiTools.EnableControl(dgMainFilterParams);
            // Gives the grid keyboard focus so the arrow keys work in it straight away.
            this.dgMainFilterParams.Focus();           // set focus the grid, to get cursor key able to work

            GuiTools.EnableControl(cbSubFilterParams);
            GuiTools.EnableControl(btnAddSubFilterParam);
            if (this.mainWindow.hasModifyStatReport)
            {
                if (this.mainWindow.myWorkspaceWindow.Content != this.mainWindow.myScheduleWorkspace && this.mainWindow.myWorkspaceWindow.Content != this.mainWindow.myModifyWorkspace)
                {
                    GuiTools.EnableControl(btnScheduleReport);
                }
            }
        }

        private void DisableContentFromTimePeriod()
        {
            // Disable the content when the timeperiod has not ben have completed...
            GuiTools.DisableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.DisableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.DisableControl(txtComment, tbComment);
            GuiTools.DisableControl(dgMainFilterParams);
            GuiTools.DisableControl(cbSubFilterParams);
            GuiTools.DisableControl(btnAddSubFilterParam);

            GuiTools.DisableControl(btnShowReport);
            GuiTools.DisableControl(btnScheduleReport);
        }

        /// <summary>
        /// Enables all four filter buttons, then lets UpdateFilterButtons turn off the ones that do
        /// not apply.
        /// </summary>
        private void EnableFilters()
        {
            GuiTools.EnableControl(cbFilters);
            GuiTools.EnableControl(btnResetFilter);
            GuiTools.EnableControl(btnDeleteFilter);
            GuiTools.EnableControl(btnSaveFilterAs);
            GuiTools.EnableControl(btnSaveFilter);
            UpdateFilterButtons();
        }

        private void DisableFilters()
        {
            GuiTools.DisableControl(cbFilters);
            GuiTools.DisableControl(btnResetFilter);
            GuiTools.DisableControl(btnDeleteFilter);
            GuiTools.DisableControl(btnSaveFilterAs);
            GuiTools.DisableControl(btnSaveFilter);
        }

        private void SetupComment()
        {
            SetupComment(lastComment);
        }

        private void SetupComment(string comment)
        {
            tbComment.Text = comment;
        }

        /// <summary>
        /// The layout list holds only the report's own layout type. The last layout is selected if
        /// it matches; otherwise index 0 is used.
        /// </summary>
        private void SetupLayout()
        {
            if (currentReport == null)
            {
                return;
            }

            List<LayoutType> ltl = new List<LayoutType>();
            ltl.Add(currentReport.GetLayoutType());
            cbLayoutType.ItemsSource = ltl;
            SetupLayout(lastLayoutType);
        }

        private void SetupLayout(LayoutType? layout)
        {
            if (cbLayoutType.Items.Contains(layout))
            {
                cbLayoutType.SelectedItem = layout;
            }
            else
            {
                cbLayoutType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Runs before currentReport changes. Sub areas, and the org areas they were chosen under,
        /// are stored only for reports that need org areas, so an org-area collection report does
        /// not overwrite them.
        /// </summary>
        private void SaveCurrentSettings()
        {
            lastReport = currentReport;
            lastOrgAreas = currentOrgAreas;
            if (currentIsOrgAreaReport == false)
            {
                lastSubAreas = currentSubAreas;

                lastOrgAreasForSubAreaRpt = currentOrgAreas;
            }

            lastComment = tbComment.Text;
            // A null selection keeps the previously stored layout.
            if (cbLayoutType.SelectedItem != null)
            {
                lastLayoutType = (LayoutType)cbLayoutType.SelectedItem;
            }
        }

        /// <summary>
        /// Asks each grid row to shorten its name and value text to fit, measuring the text in the
        /// grid's font. Names must stay under Constants.MaxLabelSizeInPixels. Values must fit the
        /// second column minus the edit-button width minus 2 pixels, and are cropped only when that
        /// column is more than 20 pixels wider than the button.
        /// </summary>
        private void CropDataGridFieldsIfNecessary()
        {
            if (this.dgMainFilterParams.DataContext != null)
            {
                bool cropped = false;
                foreach (FilterParam fp in this.dgMainFilterParams.Items)
                {
                    string oldGuiName = fp.CroppableGuiName;
                    string oldShortValue = fp.CroppableShortValue;

                    // The callback tells the parameter whether a candidate text fits. The
                    // parameter decides how to shorten it.
                    fp.UpdateCroppableString((string text) =>
                    {
                        Size size = GuiTools.MeasureTextSizeInPixels(text,
                                                this.dgMainFilterParams.FontFamily,
                                                this.dgMainFilterParams.FontStyle,
                                                this.dgMainFilterParams.FontWeight,
                                                this.dgMainFilterParams.FontStretch,
                                                this.dgMainFilterParams.FontSize
                                          );

                        return size.Width < Constants.MaxLabelSizeInPixels;
                    });

                    if (dgMainFilterParams.Columns[1].ActualWidth - btnEditTimePeriod.ActualWidth > 20)
                    {
                        fp.UpdateCroppableValueString((string text) =>
                        {
                            Size size = GuiTools.MeasureTextSizeInPixels(text,
                                                    this.dgMainFilterParams.FontFamily,
                                                    this.dgMainFilterParams.FontStyle,
                                                    this.dgMainFilterParams.FontWeight,
                                                    this.dgMainFilterParams.FontStretch,
                                                    this.dgMainFilterParams.FontSize
                                              );

                            return size.Width < dgMainFilterParams.Columns[1].ActualWidth - btnEditTimePeriod.ActualWidth - 2;
                        });
                    }

                    // The grid is refreshed once, after the loop that enumerates its items, and
                    // only when a text really changed, to avoid extra refreshes.
                    if (fp.CroppableGuiName != oldGuiName || fp.CroppableShortValue != oldShortValue)
                    {
                        cropped = true;
                    }
                }
                if (cropped)
                {
                    this.dgMainFilterParams.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// True only when the selected filter entry is marked changed. A missing combo box or
        /// selection counts as no changes.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (this.cbFilters == null)
            {
                return false;
            }

            var selFli = this.cbFilters.SelectedItem as FilterListItem;
            if (selFli == null)
            {
                return false;
            }

            return selFli.IsChanged;
        }

        /// <summary>
        /// Returns true when the user answers yes to discarding the unsaved filter changes.
        /// </summary>
        public bool SkipUnsavedChanges()
        {
            bool skipUnsavedChanges = GuiTools.ShowYesNoDialog(ReportLanguage.CONFIRM_UNSAVED_CHANGES_IN_FILTER_TEXT, "");
            if (skipUnsavedChanges == false)
            {
                return false;
            }

            return true;
        }

        #endregion local variables

        #region Filter Selection Event handlers

        /// <summary>
        /// Runs after layout, when the filter column has a real ActualWidth to copy to the preview
        /// grid's first column.
        /// </summary>
        private void CustomFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // "fit" the preview grid column with the filter selection tab...
            this.previewDataGrid.Columns[0].Width = this.filterSelectionGrid.ColumnDefinitions[0].ActualWidth;
            UpdateTimePeriodTextBoxWidth();
        }

        /// <summary>
        /// Limits the dock panel to the control width minus a 28-pixel margin, minus the scroll bar
        /// when it is shown, and never less than 20. Example: width 500 with a visible 17-pixel
        /// scroll bar gives 455.
        /// </summary>
        private void CustomFilter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int rightMargin = 28;
            double dockPanelWidth = this.RenderSize.Width - rightMargin;
            if (this.scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
            {
                dockPanelWidth -= SystemParameters.VerticalScrollBarWidth;
            }
            dockPanelWidth = dockPanelWidth < 20 ? 20 : dockPanelWidth;

            this.dockPanel.MaxWidth = dockPanelWidth;
        }

        private void cbTimeUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handles only a swap of one item for another. The first selection made while filling
            // the list (0 removed, 1 added) is ignored.
            if ((e.RemovedItems.Count + e.AddedItems.Count != 2)) { return; }

            RefreshChangedTimeunit();
            HandleChangedData(false);
        }

        private void cbTimePeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.RemovedItems.Count + e.AddedItems.Count != 2)) { return; }
            // The period control may not exist yet while items are being filled in.
            if (cbTimePeriod.SelectedItem == null || currentTimePeriod == null) { return; }

            // The control reads its new selection first, then the validity and remembered values
            // are updated from it.
            currentTimePeriod.Update();
            UpdateTimePeriod();
            HandleChangedData(false);
        }

        private void cbTimePeriod_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            cbTimePeriod.ToolTip = MakeTimePeriodTooltip();
        }

        /// <summary>
        /// Org areas can be edited only once the time period is valid, since the editor is given
        /// that period.
        /// </summary>
        private void tbOrgAreas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsValidTimePeriod() == false)
            {
                return;
            }

            if (EditOrgAreas() == true)
            {
                HandleChangedData(true);
            }
        }

        private void tbOrgAreas_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // An empty tooltip string is suppressed so no empty popup appears.
            if ((string)tbOrgAreas.ToolTip == "")
            {
                e.Handled = true;
            }
        }

        private void tbSubAreas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsValidTimePeriod() == false)
            {
                return;
            }

            if (EditSubAreas() == true)
            {
                HandleChangedData(true);
            }
        }

        private void tbSubAreas_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if ((string)tbSubAreas.ToolTip == "")
            {
                e.Handled = true;
            }
        }

        private void tbFilterParamValue_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (EditFilterParam() == true)
            {
                HandleChangedData(true);
            }
        }

        private void tbFilterParamValue_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock tb = (TextBlock)e.Source;
            if (tb.Text == "")
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every keystroke re-checks the period and refreshes enabling. This is a time change, not
        /// a filter change, so the selected filter is not marked changed.
        /// </summary>
        private void tbTimePeriod_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTimePeriod();
            HandleChangedData(false);
        }

        private void tbTimePeriod_ToolTipOpening_1(object sender, ToolTipEventArgs e)
        {
            this.tbTimePeriod.ToolTip = this.MakeTimePeriodTooltip();
        }

        private void tbTimePeriod_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                // Enter moves focus to the next control instead of being typed into the box.
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }

                e.Handled = true;
            }
        }

        private void dgMainFilterParams_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTimePeriodTextBoxWidth();
            CropDataGridFieldsIfNecessary();
        }

        /// <summary>
        /// Called when the grid's bound data arrives. Setting the second column to width 0, running
        /// a layout pass, and then setting it back to star width makes the column measure again for
        /// the new rows before the cropping runs.
        /// </summary>
        private void dgMainFilterParams_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            dgMainFilterParams.Visibility = Visibility.Visible;
            dgMainFilterParams.Columns[1].Width = 0;
            dgMainFilterParams.UpdateLayout();
            dgMainFilterParams.Columns[1].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
            UpdateTimePeriodTextBoxWidth();
            CropDataGridFieldsIfNecessary();
        }

        /// <summary>
        /// Set just before the selection is changed back after the user keeps unsaved changes. It
        /// makes the handler skip the SelectionChanged raised by that change back.
        /// </summary>
        private bool skipNextFilterSelectionChangedEvent = false;

        private void cbFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.skipNextFilterSelectionChangedEvent == true)
            {
                this.skipNextFilterSelectionChangedEvent = false;
                return;
            }

            if (cbFilters == null || cbFilters.SelectedItem == null) { return; }
            FilterListItem flNew = cbFilters.SelectedItem as FilterListItem;

            // With a previous selection: if its changes are kept, the selection returns to it.
            // Otherwise its entry is reset, and choosing the empty entry clears all parameter
            // values.
            if (e.RemovedItems.Count == 1)
            {
                FilterListItem flOld = e.RemovedItems[0] as FilterListItem;

                if (flOld.IsChanged == true)
                {
                    if (this.SkipUnsavedChanges() == false)
                    {
                        this.skipNextFilterSelectionChangedEvent = true;
                        cbFilters.SelectedItem = flOld;
                        return;
                    }
                }

                ResetFilterListItem(flOld);
                if (flNew.Filter == null)
                {
                    ResetFilter();
                }
            }

            // Applies the new entry's terms; the empty entry applies nothing. The change is
            // reported as non-filter data, so the new entry is not marked changed.
            LoadFilter(flNew);
            HandleChangedData(false);
        }

        private void cbFilters_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (cbFilters.SelectedItem == null)
            {
                e.Handled = true;
                return;
            }

            FilterListItem selectedItem = (FilterListItem)cbFilters.SelectedItem;
            if (selectedItem.Filter == null)
            {
                e.Handled = true;
                return;
            }

            // The tooltip text is built from the selected named filter. The empty entry gets no
            // tooltip.
            cbFiltersTooltip1.Text = GuiTools.FilterToTooltipString(selectedItem.Filter as NamedFilter);
        }

        private void tbComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            HandleChangedData(false);
        }

        private void btnShowReport_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the report is produced, then enabled again even after an error. After
            // that it stays enabled regardless of IsReportShowable.
            btnShowReport.IsEnabled = false;

            try
            {
                ShowReport();
            }
            catch (Exception ex)
            {
                LogHandler.LogError(this, "btnShowReport_Click", "Error when showing report [Message, Exception]", ex.Message, ex);
                MessageBox.Show(ReportLanguage.WSFILTER_UNEXPECTED_CRYSTAL_ERROR_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            btnShowReport.IsEnabled = true;
        }

        private void btnEditFilterParam_Click(object sender, RoutedEventArgs e)
        {
            if (EditFilterParam() == true)
            {
                HandleChangedData(true);
            }
        }

        private void btnEditOrgArea_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidTimePeriod() == false)
            {
                return;
            }

            if (EditOrgAreas() == true)
            {
                HandleChangedData(true);
            }
        }

        private void btnEditSubArea_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidTimePeriod() == false)
            {
                return;
            }

            if (EditSubAreas() == true)
            {
                HandleChangedData(true);
            }
        }

        private void btnEditTimePeriod_Click(object sender, RoutedEventArgs e)
        {
            if (EditTimePeriod() == true)
            {
                HandleChangedData(false);
            }
        }

        private void btnAddSubFilterParam_Click(object sender, RoutedEventArgs e)
        {
            if (AddSubFilterParam() == true)
            {
                HandleChangedData(true);
            }
        }

        private void btnScheduleReport_Click(object sender, RoutedEventArgs e)
        {
            DialogCreateSchedule dcs = new DialogCreateSchedule(this.mainWindow, currentReport);
            dcs.Owner = this.mainWindow;
            bool? result = dcs.ShowDialog();
            // After a schedule is created, this control is disabled and the new job is handed to
            // the schedule workspace, which is then selected.
            if (result == true && result.HasValue)
            {
                this.IsEnabled = false;   // to prevent reseting the GUI by selecting other classes in the report or filter treeview

                this.mainWindow.myScheduleWorkspace.PrepareSelectAndModifyJob(dcs.ReportJob);
                this.mainWindow.SelectScheduleWorkspace();
            }
        }

        private void btnResetFilter_Click(object sender, RoutedEventArgs e)
        {
            ResetFilter();
        }

        private void btnDeleteFilter_Click(object sender, RoutedEventArgs e)
        {
            DeleteFilter();
        }

        private void btnSaveFilterAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFilterAs();
        }

        private void btnSaveFilter_Click(object sender, RoutedEventArgs e)
        {
            SaveFilter();
        }

        #endregion Filter Selection Event handlers

        /// <summary>
        /// Whenever the CustomFilter becomes visible trigger the "update" of the TimePeriod
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.currentTimePeriod != null)
            {
                if ((bool)e.NewValue == true)
                {
                    this.currentTimePeriod.Update();
                    this.UpdateTimePeriod();
                }
            }
        }

    }
}
