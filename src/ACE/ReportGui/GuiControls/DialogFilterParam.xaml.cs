/*
 * Shows a dialog for editing one FilterParam, either as a list of values to choose from or as a
 * lower/upper interval with an include/exclude choice. The constructor stores the parameter and
 * its context and runs Init, which fills the value lists, the interval fields and the list box.
 * Only after that does it set isInitialized, which switches GetListBoxItems from reading the saved
 * filter values to reading the list box selection. Current and historic value sets come from
 * DbCache area queries for org and sub areas, and from the term's FilterGetValueSet for any other
 * term. OK writes the dialog state back through SaveContent, while Cancel closes without writing.
 * On load the window is placed within the owner's screen, and a window hook turns left, right and
 * corner resize hits into plain border hits.
 */
using ACE.ReportLib;
using static ACE.ReportLib.DbPort;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ACE.ReportGui.GuiControls
{
    public partial class DialogFilterParam : Window
    {
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out Point pt);

        /// <summary>
        /// Window message IDs that WndProc compares against; only the non-client hit-test message
        /// is handled.
        /// </summary>
        public enum WM
        {
            NCHITTEST = 0x0084
        }

        /// <summary>
        /// Win32 hit-test codes that DefWindowProc returns for the hit-test message; WndProc
        /// rewrites some of them before returning.
        /// </summary>
        public enum HitTestResult
        {
            HTBORDER = 18,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
        }

        // These are simple helper utility functions that are helpful when
        // you're writing windows messaging code
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// One row of lbFilterValues. Label is the filter value string. IsSelected marks a value as
        /// chosen when the list is built, but SaveContent reads the list box's SelectedItems rather
        /// than this flag.
        /// </summary>
        private class MyListBoxItem
        {
            public MyListBoxItem(string label, bool isSelected)
            {
                this.Label = label;
                this.IsSelected = isSelected;
            }

            public bool IsSelected { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Stays false while the constructor runs Init. GetListBoxItems and the historic checkbox
        /// handler change their behaviour once it is true.
        /// </summary>
        private bool isInitialized = false;
        private FilterParam filterParam;
        private TimePeriod timePeriod;
        private List<OrgArea> orgAreas;
        /// <summary>
        /// Stays empty when no org areas are passed; it is handed to FilterGetValueSet as is.
        /// </summary>
        private List<string> orgAreaNames = new List<string>();
        private List<string> subAreaNames = new List<string>();
        /// <summary>
        /// Null until the current-config branch of InitFilterValues fills it. The historic getters
        /// union with it, so they must run after it is set.
        /// </summary>
        private List<string> currentValues;
        private List<string> historicValues;
        /// <summary>
        /// The list box's ItemsSource. btnAddValue_Click appends to it directly and then refreshes
        /// the view.
        /// </summary>
        private List<MyListBoxItem> currentListBoxItems = new List<MyListBoxItem>();

        public DialogFilterParam(FilterParam fi, TimePeriod timePeriodArg, List<OrgArea> orgAreasArg, List<string> subAreaNamesArg, Window ownerArg)
        {
            // The wait cursor set here is cleared only at the end of PositionWindowBySenderObject,
            // which runs on Loaded.
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();
            this.filterParam = fi;
            this.timePeriod = timePeriodArg;
            this.Owner = ownerArg;
            this.orgAreas = orgAreasArg;
            // Replaces the empty default list and may itself be null.
            this.subAreaNames = subAreaNamesArg;
            // Runs while isInitialized is still false, so the first list build uses the saved
            // FilterValues rather than the list box selection.
            this.Init();
            this.MouseLeftButtonDown += new MouseButtonEventHandler(title_MouseLeftButtonDown);
            this.Loaded += new RoutedEventHandler(DialogFilterParam_Loaded);
            // Dims the owner while this dialog exists; the Closing handler restores its opacity on
            // both OK and Cancel.
            ownerArg.Opacity = GuiTools.DialogOpacityOff;
            this.Closing += (s, e) =>
            {
                ownerArg.Opacity = GuiTools.DialogOpacityOn;
            };
            this.isInitialized = true;
        }

        private void Init()
        {
            this.tbName.Text = filterParam.GuiName;
            if (orgAreas != null)
            {
                this.orgAreaNames = orgAreas.Select(o => o.GuiName).ToList();
            }
            this.InitFilterValues();
            this.InitFilterInterval();
            this.UpdateContent();

            // InitFilterValues makes the add-value area visible, so it is hidden again here when
            // the term does not allow manual entry.
            if (!filterParam.Term.ManualConfigFiltering)
            {
                areaAddValue.Visibility = System.Windows.Visibility.Hidden;
            }

            // First placement puts the window 100 pixels up and left of the mouse in screen
            // coordinates, e.g. a cursor at (500, 400) gives Left 400 and Top 300. The Loaded
            // handler moves it again later.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            Point p = this.Owner.PointToScreen(Mouse.GetPosition(this.Owner));
            this.Left = p.X - 100;
            this.Top = p.Y - 100;
        }

        private void InitFilterValues()
        {
            // Without a values term, currentValues and historicValues stay null and the value
            // controls keep their XAML state.
            if (this.filterParam.FilterValuesTerm == null)
            {
                return;
            }
            // Shows the value controls and hides the interval area.
            this.EnableContentForFilterValues();

            // Habe ich ggf. schon historische Werte?
            showHistoricValuesCheckBox.IsEnabled = false;
            if (filterParam.Term.CurrentConfigFiltering)
            {
                showHistoricValuesCheckBox.IsEnabled = false;
                if (!filterParam.ShowHistoricData)
                {
                    showHistoricValuesCheckBox.IsChecked = false;
                }
                // The term's DbName picks the source: the org area names, the sub area names, or a
                // generic value query with "now".
                if (filterParam.Term.DbName == "org_gui_description")
                {
                    currentValues = this.GetCurrentOrgAreas();
                }
                else if (filterParam.Term.DbName == "subarea_gui_description")
                {
                    currentValues = this.GetCurrentSubAreas();
                }
                else
                {
                    currentValues = filterParam.Term.FilterGetValueSet(orgAreaNames, subAreaNames, timePeriod, "now");
                }
            }

            // Habe ich ggf. nicht verwendete Werte
            if (filterParam.Term.HistoricConfigFiltering)
            {
                // Defaults to true for generic terms, which have no existence check. For those the
                // checkbox is disabled again only by the empty-list check at the end of this
                // method.
                bool existsHistoricAreas = true;
                if (filterParam.Term.DbName == "org_gui_description")
                {
                    // The historic org area list already contains the current values, so showing
                    // historic values widens the list rather than replacing it.
                    historicValues = GetHistoricOrgAreas();
                    existsHistoricAreas = ExistsHistoricOrgAreas();
                }
                else if (filterParam.Term.DbName == "subarea_gui_description")
                {
                    historicValues = GetHistoricSubAreas();
                    existsHistoricAreas = ExistsHistoricSubAreas();
                }
                else
                {
                    historicValues = filterParam.Term.FilterGetValueSet(orgAreaNames, subAreaNames, timePeriod, "ever");
                }
                // The checkbox is checked here only if historic data was saved as shown. That
                // fires the Checked handler, which returns early because isInitialized is still
                // false.
                if (existsHistoricAreas)
                {
                    showHistoricValuesCheckBox.IsEnabled = true;
                    if (filterParam.ShowHistoricData)
                    {
                        showHistoricValuesCheckBox.IsChecked = true;
                    }
                }
            }

            tbValue.IsEnabled = false;
            if (filterParam.Term.ManualConfigFiltering)
            {
                tbValue.IsEnabled = true;
            }

            // A filter on org areas in a report that is not an org area report allows only one
            // value. It gets radio buttons, single selection and no Choose All.
            if (filterParam.Term.DbName == "org_gui_description" && !filterParam.IsOrgAreaReport)
            {
                lbFilterValues.ItemTemplate = this.Resources["myRadioButtons"] as DataTemplate;
                lbFilterValues.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                btnChooseAll.IsEnabled = false;
            }
            else
            {
                lbFilterValues.ItemTemplate = this.Resources["myCheckBoxes"] as DataTemplate;
                lbFilterValues.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
                btnChooseAll.IsEnabled = true;
            }


            // Overrides the enabling above: with no historic list, or an empty one, the checkbox
            // cannot be used.
            if (historicValues == null || (historicValues != null && historicValues.Count == 0))
            {
                showHistoricValuesCheckBox.IsEnabled = false;
            }

        }

        private void InitFilterInterval()
        {
            if (this.filterParam.FilterIntervalTerm == null)
            {
                return;
            }
            this.EnableContentForFilterInterval();
            // For FLOAT terms both bound text boxes are given GuiTools.IsFloatChar.
            if (filterParam.Term.TermDatatype == TermDataType.FLOAT)
            {
                tbLowerValue.Update(GuiTools.IsFloatChar);
                tbUpperValue.Update(GuiTools.IsFloatChar);
            }
            if (filterParam.FilterIntervalTerm.Include)
            {
                rbInclude.IsChecked = true;
                rbExclude.IsChecked = false;
            }
            else
            {
                rbInclude.IsChecked = false;
                rbExclude.IsChecked = true;
            }
            // The bounds are kept as text exactly as stored and are written back unparsed by
            // SaveContent.
            tbLowerValue.Text = filterParam.FilterIntervalTerm.LowerValue;
            tbUpperValue.Text = filterParam.FilterIntervalTerm.UpperValue;
        }

        /// <summary>
        /// Rebuilds the rows from GetListBoxItems and binds them. It then scrolls through every
        /// flagged row and ends with the first flagged row, in sorted order, in view.
        /// </summary>
        private void UpdateContent()
        {
            // Filter Values
            if (this.filterParam.FilterValuesTerm != null)
            {

                // Replacing the list also resets what the add button appends to, so earlier added
                // rows survive only if they were selected.
                this.currentListBoxItems = GetListBoxItems();
                lbFilterValues.ItemsSource = currentListBoxItems;
                // Jetzt alle anzeigen       
                MyListBoxItem first = null;
                foreach (MyListBoxItem itemVon in currentListBoxItems.FindAll(v => v.IsSelected == true))
                {
                    // Finde ein Objekt, was positiviert werden soll.
                    int index = lbFilterValues.Items.IndexOf(itemVon);
                    ((MyListBoxItem)lbFilterValues.Items[index]).IsSelected = true;
                    if (first == null)
                    {
                        first = (MyListBoxItem)lbFilterValues.Items[index];
                    }
                    lbFilterValues.ScrollIntoView(((MyListBoxItem)lbFilterValues.Items[index]));
                }
                if (first != null)
                {
                    // Each flagged row was scrolled into view in turn, so this final scroll leaves
                    // the topmost flagged row visible instead of the last one.
                    lbFilterValues.ScrollIntoView(first);
                }
            }
        }

        /// <summary>
        /// Writes the dialog state into the FilterParam. FilterValues is rebuilt from the list box
        /// selection in display order, and duplicate labels are kept once, e.g. selected "A", "B",
        /// "A" give A, B.
        /// </summary>
        private void SaveContent()
        {
            // Filter Values
            if (this.filterParam.FilterValuesTerm != null)
            {
                filterParam.FilterValuesTerm.FilterValues.Clear();
                foreach (MyListBoxItem item in lbFilterValues.SelectedItems)
                {
                    if (filterParam.FilterValuesTerm.FilterValues.Find(s => s == item.Label) == null)
                    {
                        filterParam.FilterValuesTerm.FilterValues.Add(item.Label);
                    }
                }
                // A null, indeterminate checkbox state leaves the stored ShowHistoricData
                // unchanged.
                if (showHistoricValuesCheckBox.IsChecked != null)
                {
                    filterParam.ShowHistoricData = (bool)showHistoricValuesCheckBox.IsChecked;
                }
            }

            // Filter Interval
            if (this.filterParam.FilterIntervalTerm != null)
            {
                // Anything other than a definite check on rbInclude, including null, stores
                // Include as false.
                if (rbInclude.IsChecked == true && rbInclude.IsChecked != null)
                {
                    filterParam.FilterIntervalTerm.Include = true;
                }
                else
                {
                    filterParam.FilterIntervalTerm.Include = false;
                }
                filterParam.FilterIntervalTerm.LowerValue = tbLowerValue.Text;
                filterParam.FilterIntervalTerm.UpperValue = tbUpperValue.Text;
            }
        }

        /// <summary>
        /// Resets the controls only; the FilterParam changes only if OK is pressed afterwards.
        /// </summary>
        private void ClearContent()
        {

            // Filter Values
            if (this.filterParam.FilterValuesTerm != null)
            {
                this.ChooseNone();
            }

            // Filter Interval
            if (this.filterParam.FilterIntervalTerm != null)
            {
                tbLowerValue.Text = "";
                tbUpperValue.Text = "";
            }

        }

        /// <summary>
        /// Listed values come from either the current or the historic set. The selected values
        /// (at first the saved filter values, later those selected in the dialog, added ones
        /// among them) that are not in that set are added as selected, so the selection is never
        /// dropped from view.
        /// </summary>
        private List<MyListBoxItem> GetListBoxItems()
        {
            // Before initialization the selection is the saved filter values. After it, it is the
            // current list box selection, so toggling the historic checkbox keeps the user's
            // choices.
            List<string> selectedValues = isInitialized ? lbFilterValues.SelectedItems.Cast<MyListBoxItem>().Select(i => i.Label).ToList()
                : filterParam.FilterValuesTerm.FilterValues;
            List<string> possibleValues = null;
            // Unchecked shows the current values and checked shows the historic ones. An
            // indeterminate (null) state matches neither branch and ends with an empty list of
            // possible values.
            if (showHistoricValuesCheckBox.IsChecked == false)
            {
                possibleValues = currentValues;
            }
            else
            {
                if (showHistoricValuesCheckBox.IsChecked == true)
                {
                    possibleValues = historicValues;
                }
            }
            if (possibleValues == null)
            {
                possibleValues = new List<string>();
            }
            // Jetzt die verschiedenen Listen Zusammenbringen
            List<MyListBoxItem> items = new List<MyListBoxItem>();
            // mit der FilterValues-Liste beginnen (is_shown==true)
            foreach (string value in possibleValues)
            {
                // Example: possible values ["A", "B"] and selected ["B", "X"] give A unselected
                // and B selected. The loop below then appends X as selected, and sorting yields A,
                // B, X.
                bool selected = selectedValues.Contains(value);
                items.Add(new MyListBoxItem(value, selected));
            }
            // die restliche Liste der gewählten Values hinzufügen. Vorher prüfen, ob diese vorhanden sind.
            foreach (string value in selectedValues)
            {
                // Selected values missing from the possible set are appended as selected rows, so
                // a value added by hand or no longer present stays visible and selected.
                if (items.Find(item => item.Label == value) == null)
                {
                    items.Add(new MyListBoxItem(value, true));
                }
            }
            // Sortierung durchführen
            if (filterParam.Term.DbName == "interval_start_dayofweek")
            {
                // hier nicht sortieren, es ist schon richtig über das Bindingset sortiert
                return items.Select(i => i).ToList();
            }
            else
            {
                // Rows are ordered by Label with the default string comparer, so appended selected
                // values are mixed in alphabetically. Day-of-week terms skip this and keep the
                // order in which they were built.
                return items.OrderBy(i => i.Label).ToList();
            }
        }

        /// <summary>
        /// For an org area report only directly existing areas count; otherwise areas existing
        /// directly or implicitly are listed.
        /// </summary>
        private List<string> GetCurrentOrgAreas()
        {
            List<OrgArea> orgAreas = null;
            if (this.filterParam.IsOrgAreaReport)
            {
                orgAreas = DbCache.ReportAccessAreas.ReportDirectExistingOrgAreas();
            }
            else
            {
                orgAreas = DbCache.ReportAccessAreas.ReportDirectOrImplicitExistingOrgAreas();
            }
            return orgAreas.Select(o => o.GuiName).ToList();
        }

        /// <summary>
        /// Removed org areas merged with the current values. Union drops duplicate names and the
        /// result is sorted.
        /// </summary>
        private List<string> GetHistoricOrgAreas()
        {
            List<OrgArea> orgAreas = null;
            if (this.filterParam.IsOrgAreaReport)
            {
                orgAreas = DbCache.ReportAccessAreas.ReportDirectRemovedOrgAreas();
            }
            else
            {
                orgAreas = DbCache.ReportAccessAreas.ReportDirectRemovedOrgAreas();
            }
            List<string> names = orgAreas.Select(o => o.GuiName).ToList();
            if (currentValues != null)
            {
                names = names.Union(currentValues).ToList();
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Only removed org areas count here, so a term with no removed areas keeps the checkbox
        /// disabled even though the historic list includes the current values.
        /// </summary>
        private bool ExistsHistoricOrgAreas()
        {
            return DbCache.ReportAccessAreas.ReportDirectRemovedOrgAreas().Count() > 0;
        }

        /// <summary>
        /// Collects the existing sub areas of every org area passed to the constructor. A null
        /// orgAreas list throws in the foreach.
        /// </summary>
        private List<string> GetCurrentSubAreas()
        {
            List<SubArea> subAreas = new List<SubArea>();
            foreach (OrgArea oa in orgAreas)
            {
                foreach (SubArea sa in oa.ReportExistingSubAreas())
                {
                    subAreas.Add(sa);
                }
            }
            // Names are not de-duplicated, so the same sub area name under two org areas appears
            // twice.
            List<string> names = subAreas.Select(o => o.GuiName).ToList();
            names.Sort();
            return names;
        }

        /// <summary>
        /// Removed sub areas of all org areas, merged with the current values. Union removes
        /// duplicates and the result is sorted.
        /// </summary>
        private List<string> GetHistoricSubAreas()
        {
            List<SubArea> subAreas = new List<SubArea>();
            foreach (OrgArea oa in orgAreas)
            {
                foreach (SubArea sa in oa.ReportRemovedSubAreas())
                {
                    subAreas.Add(sa);
                }
            }
            List<string> names = subAreas.Select(o => o.GuiName).ToList();
            if (currentValues != null)
            {
                names = names.Union(currentValues).ToList();
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// True as soon as any org area has at least one removed sub area; the loop checks them
        /// all, but the result is the same.
        /// </summary>
        private bool ExistsHistoricSubAreas()
        {
            bool existsHistoricSubAreas = false;
            foreach (OrgArea oa in orgAreas)
            {
                if (oa.ReportRemovedSubAreas().Count() > 0)
                {
                    existsHistoricSubAreas = true;
                }
            }
            return existsHistoricSubAreas;
        }

        /// <summary>
        /// Accepts any non-empty text, including text that is only spaces.
        /// </summary>
        private bool IsValidValue(string value)
        {
            if (value.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ChooseAll()
        {
            lbFilterValues.SelectAll();
        }

        /// <summary>
        /// Clears every row's flag and the list box selection. The refresh makes the item templates
        /// re-read the cleared flags.
        /// </summary>
        private void ChooseNone()
        {
            foreach (MyListBoxItem item in lbFilterValues.Items)
            {
                item.IsSelected = false;
            }
            lbFilterValues.SelectedItem = null;
            lbFilterValues.Items.Refresh();
        }

        /// <summary>
        /// Value mode and interval mode hide each other, so only one set of controls is visible at
        /// a time.
        /// </summary>
        private void EnableContentForFilterValues()
        {
            this.DisableContentForFilterInterval();
            this.areaAddValue.Visibility = System.Windows.Visibility.Visible;
            this.areaChooseAllNone.Visibility = System.Windows.Visibility.Visible;
            this.showHistoricValuesCheckBox.Visibility = System.Windows.Visibility.Visible;
            this.lbFilterValues.Visibility = System.Windows.Visibility.Visible;
        }

        private void DisableContentForFilterValues()
        {
            this.areaAddValue.Visibility = System.Windows.Visibility.Hidden;
            this.areaChooseAllNone.Visibility = System.Windows.Visibility.Hidden;
            this.showHistoricValuesCheckBox.Visibility = System.Windows.Visibility.Hidden;
            this.lbFilterValues.Visibility = System.Windows.Visibility.Hidden;
        }

        private void EnableContentForFilterInterval()
        {
            this.DisableContentForFilterValues();
            this.areaFilterInterval.Visibility = System.Windows.Visibility.Visible;
        }

        private void DisableContentForFilterInterval()
        {
            this.areaFilterInterval.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Does nothing before layout has given the list box a width. Example: a widest label of
        /// 120 pixels plus the 45 reserve gives 165. With an actual width of 150 the list is set to
        /// 165 and the window to 173. With an actual width of 200 the list width becomes NaN
        /// (automatic), and NaN plus 8 makes the window width automatic too.
        /// </summary>
        private void AdjustWidthToContent()
        {
            if(this.lbFilterValues.ActualWidth > 0)
            {
                double width = 0;
                foreach (MyListBoxItem item in this.lbFilterValues.Items)
                {
                    System.Windows.Size size = GuiTools.MeasureTextSizeInPixels(item.Label.ToString(),
                        this.lbFilterValues.FontFamily, this.lbFilterValues.FontStyle, this.lbFilterValues.FontWeight,
                        this.lbFilterValues.FontStretch, this.lbFilterValues.FontSize);
                    width = size.Width > width ? size.Width : width;
                };
                int reserve = 45;
                width = width + reserve;
                this.lbFilterValues.Width = width > this.lbFilterValues.ActualWidth ? width : double.NaN;
                this.Width = this.lbFilterValues.Width + 8;
            }
        }

        /// <summary>
        /// Saving happens before DialogResult is set, so the caller sees the updated FilterParam
        /// once the dialog reports true.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SaveContent();
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnAddValue_Click(object sender, RoutedEventArgs e)
        {
            string charsToAdd = tbValue.Text;
            if (!IsValidValue(charsToAdd))
            {
                return;
            }
            // The typed value becomes a selected row at the end of the bound list. It is not added
            // to the possible values, but GetListBoxItems keeps it as long as it stays selected.
            currentListBoxItems.Add(new MyListBoxItem(charsToAdd, true));
            lbFilterValues.Items.Refresh();
            GuiTools.ScrollToListBoxBottom(lbFilterValues);
            tbValue.Text = "";
            this.AdjustWidthToContent();
        }

        private void btnChooseAll_Click(object sender, RoutedEventArgs e)
        {
            ChooseAll();
        }

        private void btnChooseNone_Click(object sender, RoutedEventArgs e)
        {
            ChooseNone();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.ClearContent();
        }

        /// <summary>
        /// The same handler serves Checked and Unchecked. It rebuilds the list from either the
        /// current or the historic values while keeping the selection made in the dialog.
        /// </summary>
        private void ShowHistoricValuesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box during InitFilterValues raises this event before the list exists,
            // so the handler waits until construction has finished.
            if (this.isInitialized == false)
            {
                return;
            }
            this.UpdateContent();
        }

        private void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left press on the window that reaches this handler starts a window drag.
            this.DragMove();
        }

        /// <summary>
        /// Runs from Loaded with the window itself as sender, so p is the window's own point (10,
        /// 10) converted to screen coordinates. The window is centred vertically on p and kept 15
        /// pixels inside the working area of the owner's screen. It is then limited to the primary
        /// screen size minus 40.
        /// </summary>
        private void PositionWindowBySenderObject(object sender)
        {
            Point p = new Point(0, 0);
            int deltaToScreen = 15;

            // Wir holen den absoluten Bildchirm-Pixel-Positionswert des Senders (etwas in den Sender hinein skaliert um die Randeffekte zu vermeiden)
            if (sender is FrameworkElement senderFrameworkElement)
            {
                Point translPoint = senderFrameworkElement.TranslatePoint(new Point(10, 10), senderFrameworkElement);
                p = senderFrameworkElement.PointToScreen(translPoint);
            }

            // Jetzt berücksichtigen wir den Bildschirmbereich, den diese App im Moment auf diesem aktuellen Bildschirm benutzt
            System.Windows.Forms.Screen screen = ExtensionsForWPF.GetScreen(this.Owner);

            int screenWidth = screen.WorkingArea.Width;
            int screenHeight = screen.WorkingArea.Height;

            int appScreenX = screen.WorkingArea.X;
            int appScreenY = screen.WorkingArea.Y;

            // Jetzt definieren wir die Bildschirmkoordinaten, in denn das Fenster liegen darf
            double absTopY = p.Y - this.ActualHeight / 2;
            // Example: p at (300, 200) with a window height of 400 gives a top of 0, which the
            // check below raises to 15.
            double absLeftX = p.X;

            // These clamps compare against the working area's width and height without its offset.
            // The checks that follow against appScreenX and appScreenY add the offset for screens
            // that do not start at 0.
            if (absTopY < deltaToScreen)
            {
                absTopY = deltaToScreen;
            }
            else if (absTopY + this.ActualHeight > screenHeight)
            {
                absTopY = screenHeight - this.ActualHeight - deltaToScreen;
            }

            if (absLeftX < deltaToScreen)
            {
                absLeftX = deltaToScreen;
            }
            else if (absLeftX + this.ActualWidth > screenWidth)
            {
                absLeftX = screenWidth - this.ActualWidth - deltaToScreen;
            }
            if(absTopY < (appScreenY + deltaToScreen))
            {
                absTopY = (appScreenY + deltaToScreen);
            }
            if (absLeftX < (appScreenX + deltaToScreen))
            {
                absLeftX = (appScreenX + deltaToScreen);
            }
            // Last guard so that no coordinate is negative, even when the working area offset is
            // negative.
            if (absLeftX < 0)
            {
                absLeftX = 0;
            }
            if (absTopY < 0)
            {
                absTopY = 0;
            }
            this.Top = absTopY;
            this.Left = absLeftX;
            // Jetzt noch die Breite an den Inhalt anpassen
            this.AdjustWidthToContent();
            // After this the window keeps its current size instead of following its content.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            // Maximale Breite ermitteln:
            this.MaxHeight = System.Windows.SystemParameters.PrimaryScreenHeight - 40; // kann eventuell zu hoch sein
            this.MaxWidth = System.Windows.SystemParameters.PrimaryScreenWidth - 40;  // kann noch auf mehreren Bildschirmen sein
            // Jetzt berücksichtigen wir weitere Bildschirmbereiche (aber nur bis zum Hauptbildschirm !!)
            // Prüfe, ob ein Teil des Dialogs außerhalb des aktuell von der App benutzten Bildschirmbereich ist.
            // Wenn ja, dann positioniere darüber.
            double desiredWindowBottom = this.Top + this.Height;
            // Example: Top 900 and Height 300 give a bottom of 1200. With a MaxHeight of 1040 the
            // window moves up by 160 to Top 740.
            if (desiredWindowBottom > MaxHeight)
            {
                double delta = desiredWindowBottom - this.MaxHeight;
                this.Top -= delta;
            }
            if (this.Left > this.MaxWidth)
            {
                this.Left = this.MaxWidth - this.ActualWidth;
            }
            if (this.Top < 0)
            {
                this.Top = 0;
            }
            if (this.Left < 0)
            {
                this.Left = 0;
            }

            // Ends the wait cursor set in the constructor, now that the window is placed.
            Mouse.OverrideCursor = null;
        }

        private void DialogFilterParam_Loaded(object sender, RoutedEventArgs e)
        {
            this.PositionWindowBySenderObject(sender);
        }

        /// <summary>
        /// The hook can only be attached once the window's HWND exists, which is the case from this
        /// point on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// For the hit-test message it asks the default window procedure where the point lies. It
        /// then reports left, right and corner hits as plain border hits, so the window cannot be
        /// resized there, while top and bottom hits pass through unchanged. All other messages are
        /// left unhandled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)WM.NCHITTEST)
            {
                handled = true;
                var hit = (HitTestResult)(int)DefWindowProc(hwnd, msg, wParam, lParam);
                switch (hit)
                {
                    case HitTestResult.HTLEFT:
                    case HitTestResult.HTRIGHT:
                    case HitTestResult.HTTOPLEFT:
                    case HitTestResult.HTTOPRIGHT:
                    case HitTestResult.HTBOTTOMLEFT:
                    case HitTestResult.HTBOTTOMRIGHT:
                        hit = HitTestResult.HTBORDER;
                        break;
                }
                return new IntPtr((int)hit);
            }
            return IntPtr.Zero;
        }
    }
}
