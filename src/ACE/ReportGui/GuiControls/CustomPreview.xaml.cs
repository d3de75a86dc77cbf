/*
 * Shows a read-only preview of one selected report or statistics collection: its name and icon,
 * layout, time units, media, a description and a sorted list of terms. The public SelectReport is
 * the entry point. It stores the selection in currentRptStatColl, reveals the shared parts of the
 * panel, then hands the wrapped item to a private overload for a Report or a StatCollection. Each
 * overload sets visibilities, builds the description through CreateFlowDocument and rebuilds the
 * term list through FillTermBox. DeselectReport resets everything to the empty, dimmed state,
 * UpdateWindow replays the stored selection, and the tooltip handlers read currentRptStatColl only
 * when a tooltip opens.
 */
using ACE.CGCommon;
using ACE.ReportGui.Properties;
using ACE.ReportLib;
using ACEClientLib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;


namespace ACE.ReportGui.GuiControls
{


    /// <summary>
    /// Interaction logic for CustomPreview.xaml
    /// </summary>
    public partial class CustomPreview : UserControl
    {
        /// <summary>
        /// Taken from the application's main window when the control is built; the cast throws if
        /// that window exists but is not a MainWindow.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// The last selection passed to the public SelectReport, or null after DeselectReport;
        /// UpdateWindow and both tooltip handlers read it.
        /// </summary>
        ReportOrStatCollection currentRptStatColl = null;


        /// <summary>
        /// One row of the term list: Name is the displayed text and Tooltip its hint. Implementing
        /// IComparable lets List.Sort order rows by Name.
        /// </summary>
        public class TermBoxItem : IComparable
        {
            public string Name { get; set; }
            public string Tooltip { get; set; }


            public TermBoxItem(string name, string value)
            {
                this.Name = name;
                this.Tooltip = value;
            }


            /// <summary>
            /// Compares by Name with the string's culture-sensitive CompareTo, so entries with a "*
            /// " prefix are ordered by their full text, prefix included. Comparing against anything
            /// other than a TermBoxItem throws ArgumentException.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is TermBoxItem)
                {
                    TermBoxItem tbi = (TermBoxItem)obj;
                    return this.Name.CompareTo(tbi.Name);
                }
                else
                {
                    throw new ArgumentException("Object is not a TermBoxItem.");
                }
            }
        }


        /// <summary>
        /// A single list that every FillTermBox call clears, refills, sorts and binds again as the
        /// list view's ItemsSource.
        /// </summary>
        System.Collections.Generic.List<TermBoxItem> termBoxItems = new System.Collections.Generic.List<TermBoxItem>();


        /// <summary>
        /// The control starts in the deselected, dimmed state until SelectReport is called.
        /// </summary>
        public CustomPreview()
        {
            InitializeComponent();
            DeselectReport();
            this.SizeChanged += CustomPreview_SizeChanged;
        }


        /// <summary>
        /// Keeps dockPanel 28 units narrower than the control, with a floor of 20. For example, a
        /// width of 300 gives 272, while a width of 40 gives 12, which is raised to 20.
        /// </summary>
        private void CustomPreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int margin = 28;
            double width = this.RenderSize.Width-margin;
            width = width < 20 ? 20 : width;
            dockPanel.MaxWidth = width;
        }


        /// <summary>
        /// Returns every part of the preview to its empty state. The creator checkbox and group box
        /// are Hidden rather than Collapsed, so they keep their layout space.
        /// </summary>
        public void DeselectReport()
        {
            // Header
            spReportName.Visibility = Visibility.Visible;
            imgReport.Source = null;
            tbReportName.Text = ReportLanguage.NO_REPORT_CHOSEN_TEXT;


            imgStatCollection.Visibility = Visibility.Collapsed;
            tbStatCollectionName.Text = "";


            spLayout.Visibility = Visibility.Collapsed;
            tbTimeUnit.Visibility = Visibility.Collapsed;
            spTimeUnits.Visibility = Visibility.Collapsed;
            tbMedia.Visibility = Visibility.Collapsed;
            spMedia.Visibility = Visibility.Collapsed;
            cbCreator.Visibility = Visibility.Hidden;
            gbCreator.Visibility = Visibility.Hidden;


            // Replaces any earlier description with an empty paragraph instead of leaving the old
            // document shown.
            tbReportDesc.Document = new FlowDocument(new Paragraph(new Run("")));


            txtReportContents.Visibility = Visibility.Collapsed;
            lvTermBox.Visibility = Visibility.Collapsed;
            // Detaching the list first leaves the view with no rows; clearing currentRptStatColl
            // makes the tooltip handlers return early and makes UpdateWindow simply call
            // DeselectReport again.
            lvTermBox.ItemsSource = null;
            currentRptStatColl = null;


            txtUnderNotes.Visibility = Visibility.Collapsed;


            // Dims the whole control to show that nothing is selected.
            this.Opacity = GuiTools.WindowOpacityOff;
        }


        /// <summary>
        /// A null argument behaves like DeselectReport. Otherwise the selection is stored, the
        /// shared sections are shown, and the item's kind picks which private overload fills in the
        /// details.
        /// </summary>
        public void SelectReport(ReportOrStatCollection rptStatColl)
        {
            if (rptStatColl == null)
            {
                DeselectReport();
                return;
            }


            // Stored before the details are filled in, so UpdateWindow can replay exactly this
            // selection later.
            currentRptStatColl = rptStatColl;


            imgStatCollection.Visibility = Visibility.Visible;
            tbTimeUnit.Visibility = Visibility.Visible;
            spTimeUnits.Visibility = Visibility.Visible;
            tbMedia.Visibility = Visibility.Visible;
            spMedia.Visibility = Visibility.Visible;
            txtReportContents.Visibility = Visibility.Visible;
            lvTermBox.Visibility = Visibility.Visible;
            txtUnderNotes.Visibility = Visibility.Visible;


            // If the item is neither a report nor a statistics collection, only the shared
            // sections are made visible and no details are filled in.
            if (rptStatColl.IsReport())
            {
                ReportItem rptItem = (ReportItem)rptStatColl;
                SelectReport(rptItem.Item);
            }
            else if (rptStatColl.IsStatCollection())
            {
                StatCollectionItem statCollItem = (StatCollectionItem)rptStatColl;
                SelectReport(statCollItem.Item);
            }


            // Opacity is restored only after the detail overload has run.
            this.Opacity = GuiTools.WindowOpacityOn;
        }


        /// <summary>
        /// Fills in the preview for a standard or tailored report. All four time-unit icons are
        /// collapsed first, so only the units this report uses become visible.
        /// </summary>
        private void SelectReport(Report report)
        {
            if (report == null)
            {
                DeselectReport();
                return;
            }


            spReportName.Visibility = Visibility.Visible;
            spLayout.Visibility = Visibility.Visible;


            imgDay.Visibility = Visibility.Collapsed;
            imgWeek.Visibility = Visibility.Collapsed;
            imgMonth.Visibility = Visibility.Collapsed;
            imgCurrent.Visibility = Visibility.Collapsed;


            string reportDescription;
            if (report is StandardReport)
            {
                StandardReport stdReport = report as StandardReport;
                imgReport.Source = Images.Image086_StandardReport;


                // Every layout type other than Columns gets the graph icon.
                if (stdReport.StdLayoutType.LayoutType == LayoutType.Columns)
                {
                    imgLayoutType.Source = Images.Image093_Columns;
                }
                else
                {
                    imgLayoutType.Source = Images.Image092_Graph;
                }


                tbLayoutName.Text = stdReport.StdLayoutType.GuiName;


                // A standard report can have several units, so several time-unit icons may be
                // shown together.
                foreach (StandardReportUnit standardReportUnit in stdReport.Units)
                {
                    if (standardReportUnit.TimeUnit == DatabaseCache.TimeUnits.Day)
                    {
                        imgDay.Visibility = Visibility.Visible;
                    }


                    if (standardReportUnit.TimeUnit == DatabaseCache.TimeUnits.Week)
                    {
                        imgWeek.Visibility = Visibility.Visible;
                    }


                    if (standardReportUnit.TimeUnit == DatabaseCache.TimeUnits.Month)
                    {
                        imgMonth.Visibility = Visibility.Visible;
                    }
                    if (standardReportUnit.TimeUnit == DatabaseCache.TimeUnits.Current)
                    {
                        imgCurrent.Visibility = Visibility.Visible;
                    }
                }


                // Standard reports have no creator details, so the checkbox is removed from the
                // layout.
                cbCreator.Visibility = Visibility.Collapsed;
                gbCreator.Visibility = Visibility.Hidden;


                // Passed to CreateFlowDocument unchanged: any p, b or br tags in it become markup,
                // and plain line breaks are not converted.
                reportDescription = report.InfoText;
            }
            else
            {
                // Every Report that is not a StandardReport is handled as a TailoredReport here.
                TailoredReport tailRpt = report as TailoredReport;
                if (tailRpt.Global)
                {
                    imgReport.Source = Images.Image085_TailoredReportGlobal;
                }
                else
                {
                    imgReport.Source = Images.Image084_TailoredReportPersonal;
                }


                imgLayoutType.Source = Images.Image093_Columns;


                tbLayoutName.Text = (report as TailoredReport).Layout.GuiName;


                // A tailored report has a single TimeUnit, so at most one time-unit icon is shown.
                if (tailRpt.TimeUnit == DatabaseCache.TimeUnits.Day)
                {
                    imgDay.Visibility = Visibility.Visible;
                }
                else if (tailRpt.TimeUnit == DatabaseCache.TimeUnits.Week)
                {
                    imgWeek.Visibility = Visibility.Visible;
                }
                else if (tailRpt.TimeUnit == DatabaseCache.TimeUnits.Month)
                {
                    imgMonth.Visibility = Visibility.Visible;
                }
                else if (tailRpt.TimeUnit == DatabaseCache.TimeUnits.Current)
                {
                    imgCurrent.Visibility = Visibility.Visible;
                }


                cbCreator.Visibility = Visibility.Visible;
                cbCreator.IsEnabled = true;


                // The group box follows the checkbox's current state, which is kept from one
                // selection to the next.
                if ((bool)cbCreator.IsChecked)
                {
                    gbCreator.Visibility = Visibility.Visible;
                }
                else
                {
                    gbCreator.Visibility = Visibility.Hidden;
                }


                // Built-in tailored reports show "-" for both creator and last change; other
                // reports show the formatted time followed by the agent name in parentheses.
                string creatorString = "-";
                if (!tailRpt.Builtin)
                {
                    creatorString = CGDateTime.DateTimeToGuiDateTime(tailRpt.CreateTime) + " (" + tailRpt.CreatorAgentName + ")";
                }
                tbCreator.Text = creatorString;
                creatorString = "-";
                if (!tailRpt.Builtin)
                {
                    creatorString = CGDateTime.DateTimeToGuiDateTime(tailRpt.LastChangedTime) + " (" + tailRpt.LastChangingAgentName + ")";
                }
                tbChangedBy.Text = creatorString;


                // Tailored text is wrapped in a paragraph and each Environment.NewLine becomes a
                // br tag, so "A" + NewLine + "B" becomes a paragraph holding A, a LineBreak and B.
                // Empty text stays empty, so CreateFlowDocument shows its missing-description text
                // instead.
                if (report.InfoText != "")
                {
                    reportDescription = "<p>" + report.InfoText.Replace(Environment.NewLine, "<br/>") + "</p>";
                }
                else
                {
                    reportDescription = report.InfoText;
                }
            }


            // Set report name
            tbReportName.Text = report.GuiName;


            // Set stat collection name
            tbStatCollectionName.SetValue(TextBlock.FontWeightProperty, FontWeights.Normal);
            // Normal weight here, while the statistics-collection view shows this name in bold.
            tbStatCollectionName.Text = report.StatCollection.GuiName;


            // Create media images.
            if (report.Media.Find(m => (m.Media == Media.Call && m.Direction == Direction.Incoming)) != null)
            {
                // Each of the five media icons is shown when at least one entry in Media matches
                // its media and direction; Find returns null when no entry matches.
                imgCallInc.Visibility = Visibility.Visible;
            }
            else
            {
                imgCallInc.Visibility = Visibility.Collapsed;
            }


            if (report.Media.Find(m => (m.Media == Media.Call && m.Direction == Direction.Outgoing)) != null)
            {
                imgCallOut.Visibility = Visibility.Visible;
            }
            else
            {
                imgCallOut.Visibility = Visibility.Collapsed;
            }


            if (report.Media.Find(m => (m.Media == Media.Call && m.Direction == Direction.Campaign)) != null)
            {
                imgCallCamp.Visibility = Visibility.Visible;
            }
            else
            {
                imgCallCamp.Visibility = Visibility.Collapsed;
            }


            if (report.Media.Find(m => (m.Media == Media.Email && m.Direction == Direction.Incoming)) != null)
            {
                imgEmailInc.Visibility = Visibility.Visible;
            }
            else
            {
                imgEmailInc.Visibility = Visibility.Collapsed;
            }


            if (report.Media.Find(m => (m.Media == Media.Chat && m.Direction == Direction.Incoming)) != null)
            {
                imgChatInc.Visibility = Visibility.Visible;
            }
            else
            {
                imgChatInc.Visibility = Visibility.Collapsed;
            }
            // Set report description


            tbReportDesc.Document = this.CreateFlowDocument(reportDescription);


            // Create term box.
            FillTermBox(report);


            // The legend under the term list differs between the report view and the
            // statistics-collection view.
            txtUnderNotes.Content = ReportLanguage.WSPREVIEW_DIMENSIONAL_LEGEND_TEXT;
        }


        /// <summary>
        /// Fills in the preview for a statistics collection. The report name and layout rows are
        /// Hidden, so they keep their space, and the collection name is shown in bold.
        /// </summary>
        private void SelectReport(StatCollection collection)
        {
            if (collection == null)
            {
                DeselectReport();
                return;
            }


            spReportName.Visibility = Visibility.Hidden;
            spLayout.Visibility = Visibility.Hidden;


            // Set stat collection name
            tbStatCollectionName.Text = collection.GuiName;
            tbStatCollectionName.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);


            imgDay.Visibility = Visibility.Collapsed;
            imgWeek.Visibility = Visibility.Collapsed;
            imgMonth.Visibility = Visibility.Collapsed;
            imgCurrent.Visibility = Visibility.Collapsed;


            // A collection can list several units, so any mix of the four time-unit icons may be
            // shown.
            foreach (StatCollectionUnit collUnit in collection.Units)
            {
                if (collUnit.TimeUnit == DatabaseCache.TimeUnits.Day)
                {
                    imgDay.Visibility = Visibility.Visible;
                }


                if (collUnit.TimeUnit == DatabaseCache.TimeUnits.Week)
                {
                    imgWeek.Visibility = Visibility.Visible;
                }


                if (collUnit.TimeUnit == DatabaseCache.TimeUnits.Month)
                {
                    imgMonth.Visibility = Visibility.Visible;
                }
                if (collUnit.TimeUnit == DatabaseCache.TimeUnits.Current)
                {
                    imgCurrent.Visibility = Visibility.Visible;
                }
            }


            // Create media images.
            if (collection.Media.Find(m => (m.Media == Media.Call && m.Direction == Direction.Incoming)) != null)
            {
                imgCallInc.Visibility = Visibility.Visible;
            }
            else
            {
                imgCallInc.Visibility = Visibility.Collapsed;
            }


            if (collection.Media.Find(m => (m.Media == Media.Call && m.Direction == Direction.Outgoing)) != null)
            {
                imgCallOut.Visibility = Visibility.Visible;
            }
            else
            {
                imgCallOut.Visibility = Visibility.Collapsed;
            }


            if (collection.Media.Find(m => (m.Media == Media.Call && m.Direction == Direction.Campaign)) != null)
            {
                imgCallCamp.Visibility = Visibility.Visible;
            }
            else
            {
                imgCallCamp.Visibility = Visibility.Collapsed;
            }


            if (collection.Media.Find(m => (m.Media == Media.Email && m.Direction == Direction.Incoming)) != null)
            {
                imgEmailInc.Visibility = Visibility.Visible;
            }
            else
            {
                imgEmailInc.Visibility = Visibility.Collapsed;
            }


            if (collection.Media.Find(m => (m.Media == Media.Chat && m.Direction == Direction.Incoming)) != null)
            {
                imgChatInc.Visibility = Visibility.Visible;
            }
            else
            {
                imgChatInc.Visibility = Visibility.Collapsed;
            }


            cbCreator.Visibility = Visibility.Hidden;
            gbCreator.Visibility = Visibility.Hidden;
            // The collection's InfoText is used unchanged, with no paragraph wrapping or
            // line-break conversion, and the creator controls are hidden.
            tbReportDesc.Document = this.CreateFlowDocument(collection.InfoText);


            // Create term box.
            FillTermBox(collection);


            // Picks the statistics-collection wording of the legend.
            txtUnderNotes.Content = ReportLanguage.WSPREVIEW_DIMENSIONAL_LEGEND_STAT_COLL_TEXT;
        }


        /// <summary>
        /// Turns description text into a FlowDocument. Everything is XML-escaped first, then only
        /// exact lowercase p, b and br forms are turned back into Paragraph, Bold and LineBreak.
        /// For example, "&lt;p&gt;A &amp; &lt;b&gt;B&lt;/b&gt;&lt;/p&gt;" becomes
        /// "&lt;Paragraph&gt;A &amp;amp; &lt;Bold&gt;B&lt;/Bold&gt;&lt;/Paragraph&gt;", while
        /// "&lt;br&gt;" or tags with attributes stay as literal text.
        /// </summary>
        public FlowDocument CreateFlowDocument(string s)
        {
            FlowDocument document = null;


            // Only an exactly empty string is replaced; text made only of whitespace is passed
            // through as it is.
            if (s == "")
            {
                s = "<p>" + ReportLanguage.DESCRIPTION_MISSING_TEXT + "</p>";
            }


            // Only the simple formatting tags are turned into markup; all other text stays plain.
            string newS = System.Security.SecurityElement.Escape(s).
                Replace("&lt;p&gt;", "<Paragraph>").
                Replace("&lt;/p&gt;", "</Paragraph>").
                Replace("&lt;b&gt;", "<Bold>").
                Replace("&lt;/b&gt;", "</Bold>").
                Replace("&lt;br/&gt;", "<LineBreak/>");

            // The escaped text is inserted inside a FlowDocument element that declares the
            // standard WPF XAML namespaces and is then parsed.
            try
            {
                document = (FlowDocument)XamlReader.Parse(
                string.Format(
                    "<FlowDocument " +
                    "   xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                    "   xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">" +
                    "   {0}" +
                    "</FlowDocument>", newS));
            }
            catch (XamlParseException)
            {
                // Any XamlParseException, for example one caused by unbalanced tags such as
                // "<p><b>x</p>", is replaced by a document with one fixed paragraph whose markup
                // is static.
                document = (FlowDocument)XamlReader.Parse(
                    string.Format(
                        "<FlowDocument " +
                        "   xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                        "   xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">" +
                        "   {0}" +
                        "</FlowDocument>", "<Paragraph>*Syntax errror in description*</Paragraph>"));
            }


            return document;
        }


        /// <summary>
        /// Rebuilds the preview from the stored selection, for example after the underlying data
        /// has changed. With no selection it resets the panel.
        /// </summary>
        public void UpdateWindow()
        {
            SelectReport(currentRptStatColl);
        }


        /// <summary>
        /// Detaching ItemsSource before the list is changed, then assigning it again after sorting,
        /// makes the view show the new rows, because a List gives no change notification.
        /// Dimensional terms get a "* " prefix and the grouping hint; the others get the
        /// built-in-term hint.
        /// </summary>
        public void FillTermBox(StatCollection collection)
        {
            termBoxItems.Clear();
            lvTermBox.ItemsSource = null;
            foreach (Term term in collection.Terms)
            {
                if (term.DimensionalTerm)
                {
                    AddToTermBox("* " + term.GuiName, ReportLanguage.WSPREVIEW_GROUPING_STAT_COLL_HINT);
                }
                else
                {
                    AddToTermBox(term.GuiName, ReportLanguage.WSPREVIEW_BUILTIN_TERM_STAT_COLL_HINT);
                }
            }


            termBoxItems.Sort();


            lvTermBox.ItemsSource = termBoxItems;
        }


        /// <summary>
        /// Clears the list, lets the matching overload add rows, then sorts and rebinds. A Report
        /// of any other subclass leaves the list empty.
        /// </summary>
        public void FillTermBox(Report report)
        {
            termBoxItems.Clear();
            lvTermBox.ItemsSource = null;


            if (report is StandardReport)
            {
                FillTermBox((StandardReport)report);
            }
            else if (report is TailoredReport)
            {
                FillTermBox((TailoredReport)report);
            }


            termBoxItems.Sort();


            lvTermBox.ItemsSource = termBoxItems;
        }


        /// <summary>
        /// Only appends rows. Clearing, sorting and rebinding are left to FillTermBox(Report), so a
        /// direct call adds rows without refreshing the view.
        /// </summary>
        public void FillTermBox(StandardReport report)
        {
            foreach (Term term in report.Terms)
            {
                if (term.DimensionalTerm)
                {
                    AddToTermBox("* " + term.GuiName, ReportLanguage.WSPREVIEW_GROUPING_HINT);
                }
                else
                {
                    AddToTermBox(term.GuiName, ReportLanguage.WSPREVIEW_BUILTIN_TERM_HINT);
                }
            }
        }


        /// <summary>
        /// Also only appends rows: every grouping is added with a "* " prefix and the grouping
        /// hint, and every formula is added under its GuiDescription with a tooltip that depends on
        /// its type.
        /// </summary>
        public void FillTermBox(TailoredReport report)
        {
            var groupings = (from t in report.Groupings
                             select t.GuiName);


            foreach (string grouping in groupings)
            {
                AddToTermBox("* " + grouping, ReportLanguage.WSPREVIEW_GROUPING_HINT);
            }


            foreach (TailoredReportFormula tailoredReportFormula in report.Formulas)
            {
                AddToTermBox(tailoredReportFormula.GuiDescription, GetTermBoxTooltip(tailoredReportFormula));
            }
        }


        private void AddToTermBox(string name, string value)
        {
            termBoxItems.Add(new TermBoxItem(name, value));
        }


        /// <summary>
        /// Picks the tooltip by the formula's runtime type; any type other than complex or simple
        /// gets an empty tooltip.
        /// </summary>
        private string GetTermBoxTooltip(TailoredReportFormula formula)
        {
            if (formula is TailoredReportComplexFormula)
            {
                return GetTermBoxTooltip((TailoredReportComplexFormula)formula);
            }
            else if (formula is TailoredReportSimpleFormula)
            {
                return GetTermBoxTooltip((TailoredReportSimpleFormula)formula);
            }
            else
            {
                return "";
            }
        }


        private string GetTermBoxTooltip(TailoredReportComplexFormula formula)
        {
            return ReportLanguage.WSPREVIEW_ADVANCED_FORMULA_HINT;
        }


        /// <summary>
        /// Shows the formula as the parser writes it out in external form.
        /// </summary>
        private string GetTermBoxTooltip(TailoredReportSimpleFormula formula)
        {
            return formula.SimpleFormulaParser.ExternalRepresentation;
        }


        /// <summary>
        /// Keeps the list display-only: any selection is undone at once. Setting -1 raises
        /// SelectionChanged once more, but that call finds nothing selected and changes nothing
        /// further.
        /// </summary>
        private void lvTermBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lvTermBox.SelectedIndex = -1;
            e.Handled = true;
        }


        /// <summary>
        /// Works out the tooltip when it opens, so it always matches the current selection. A
        /// statistics collection gets an empty tooltip; with no selection the handler returns and
        /// the previous tooltip stays.
        /// </summary>
        private void imgReport_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (currentRptStatColl == null)
            {
                return;
            }
            string tooltip = "";


            if (currentRptStatColl.IsReport())
            {
                ReportItem rptItem = (ReportItem)currentRptStatColl;


                if (rptItem.Item is StandardReport)
                {
                    tooltip = ReportLanguage.STANDARD_REPORT_TEXT;
                }
                else if ((rptItem.Item as TailoredReport).Global)
                {
                    tooltip = ReportLanguage.REPORT_GLOBAL_TEXT;
                }
                else
                {
                    tooltip = ReportLanguage.REPORT_PERSONAL_TEXT;
                }
            }


            imgReport.SetValue(ToolTipProperty, tooltip);
        }


        /// <summary>
        /// Standard reports are checked first; any other report reaches the tailored branches. A
        /// layout type other than Columns or Graph gives an empty tooltip.
        /// </summary>
        private void imgLayoutType_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (currentRptStatColl == null)
            {
                return;
            }
            string tooltip = "";


            if (currentRptStatColl.IsReport())
            {
                ReportItem rptItem = (ReportItem)currentRptStatColl;


                if (rptItem.Item is StandardReport && (rptItem.Item as StandardReport).StdLayoutType.LayoutType == LayoutType.Columns)
                {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_COLUMNS_HINT;
                }
                else if (rptItem.Item is StandardReport && (rptItem.Item as StandardReport).StdLayoutType.LayoutType == LayoutType.Graph)
                {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_GRAPH_HINT;
                }
                else if ((rptItem.Item as TailoredReport).Layout.LayoutType == LayoutType.Columns)
                {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_COLUMNS_HINT;
                }
                else if ((rptItem.Item as TailoredReport).Layout.LayoutType == LayoutType.Graph)
                {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_GRAPH_HINT;
                }
            }
            imgLayoutType.SetValue(ToolTipProperty, tooltip);
        }


        /// <summary>
        /// Checking the box shows the creator details; unchecking it hides them again with Hidden,
        /// so the group box keeps its space.
        /// </summary>
        private void cbCreator_Checked(object sender, RoutedEventArgs e)
        {
            gbCreator.Visibility = Visibility.Visible;
        }


        private void cbCreator_Unchecked(object sender, RoutedEventArgs e)
        {
            gbCreator.Visibility = Visibility.Hidden;
        }
    }
}
