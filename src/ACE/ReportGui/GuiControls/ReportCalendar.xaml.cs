/*
 * Shows a calendar dialog whose date selection becomes a comma-separated period string in
 * TimePeriod, formatted for the chosen time unit (day, week or month). The private constructor
 * dims the owner and registers a Closing handler that restores it; the public constructors then
 * build the UI and place the window near the mouse pointer. Pressing OK builds the string and
 * closes the dialog, and Window_Loaded later moves the window to fit the owner's screen.
 * TimePeriod stays empty unless OK is pressed with one of those three units.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Editors;
using ACE.ReportLib;

namespace ACE.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for ReportCalendar.xaml
    /// </summary>
    public partial class ReportCalendar : Window
    {
        /// <summary>
        /// Selects the formatting branch in ClickOkButton; the date constructor fixes it to Day.
        /// </summary>
        TimeUnit TimeUnit;

        /// <summary>
        /// Gets the time period.
        /// </summary>
        /// <value>The time period.</value>
        public string TimePeriod { get; private set; }

        /// <summary>
        /// Shared by both public constructors; those call owner.PointToScreen right after, so they
        /// expect a non-null owner.
        /// </summary>
        ReportCalendar(Window owner)
        {
            Owner = owner;
            if (owner != null)
            {
                Owner.Opacity = GuiTools.DialogOpacityOff;
                // Runs on any close, through OK or otherwise, so the owner is never left dimmed.
                Closing += (s, e) => Owner.Opacity = GuiTools.DialogOpacityOn;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCalendar" /> class.
        /// </summary>
        /// <param name="selectedDate">The selected date.</param>
        public ReportCalendar(DateTime selectedDate, Window owner)
            : this(owner)
        {
            InitializeComponent();
            TimeUnit = DatabaseCache.TimeUnits.Day;
            TimePeriod = "";

            WindowStartupLocation = WindowStartupLocation.Manual;
            // Initial placement is 100 units above and left of the pointer in screen coordinates:
            // pointer at (500, 400) gives Left 400 and Top 300.
            Point p = owner.PointToScreen(Mouse.GetPosition(owner));
            Left = p.X - 100;
            Top = p.Y - 100;

            monthCalendar1.IsWeekNumberSelectionEnabled = false;
            monthCalendar1.SelectionMode = CalendarSelectionMode.SingleDay;
            // Single-day selection with week-number picking off, starting at the given date.
            monthCalendar1.SelectedDate = selectedDate;
        }

        /// <summary>
        /// Unlike the date constructor, this one sets no calendar selection options and preselects
        /// no date.
        /// </summary>
        public ReportCalendar(TimeUnit timeUnit, Window owner)
            : this(owner)
        {
            InitializeComponent();

            TimeUnit = timeUnit;
            TimePeriod = "";

            WindowStartupLocation = WindowStartupLocation.Manual;
            Point p = owner.PointToScreen(Mouse.GetPosition(owner));
            Left = p.X - 100;
            Top = p.Y - 100;
        }

        /// <summary>
        /// Each selected DateRange becomes one comma-separated item: a one-day range gives a single
        /// value, a longer range gives "start-end". For Day this is yyyyMMdd or yyyyMMdd-yyyyMMdd.
        /// </summary>
        private void ClickOkButton()
        {
            StringBuilder str;
            int i;
            int year, month;
            int year2, month2;
            int iYear = 0, iMonth;
            int iYear2 = 0;
            int iWeek, iWeek2;

            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                str = new StringBuilder();
                i = 0;
                foreach (DateRange range in monthCalendar1.SelectedDates)
                {
                    if (i > 0)
                    {
                        str.Append(",");
                    }

                    if (range.Count == 1)
                    {
                        str.Append(range.FirstDate.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        str.Append(range.FirstDate.ToString("yyyyMMdd"));
                        str.Append("-");
                        str.Append(range.LastDate.ToString("yyyyMMdd"));
                    }

                    i++;
                }

                TimePeriod = str.ToString();
            }
            else if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                str = new StringBuilder();
                i = 0;
                foreach (DateRange range in monthCalendar1.SelectedDates)
                {
                    if (i > 0)
                    {
                        str.Append(",");
                    }

                    if (range.Count == 1)
                    {
                        // The call fills iYear through ref, and that year, not the date's calendar
                        // year, is written first, giving a yyyyWW item such as week 5 written as
                        // "05".
                        iWeek = Week.GetIso8601WeekOfYear(range.FirstDate, ref iYear);
                        month = range.FirstDate.Month;

                        str.Append(iYear.ToString("D4"));
                        str.Append(iWeek.ToString("D2"));
                    }
                    else
                    {
                        iWeek = Week.GetIso8601WeekOfYear(range.FirstDate, ref iYear);
                        month = range.FirstDate.Month;

                        str.Append(iYear.ToString("D4"));
                        str.Append(iWeek.ToString("D2"));

                        iWeek2 = Week.GetIso8601WeekOfYear(range.LastDate, ref iYear2);
                        iMonth = range.LastDate.Month;

                        // A multi-day range inside one week collapses to a single week item; only
                        // a range crossing into another week or year gets "-" and an end week.
                        if (iWeek != iWeek2 || iYear != iYear2)
                        {
                            str.Append("-");
                            str.Append(iYear2.ToString("D4"));
                            str.Append(iWeek2.ToString("D2"));
                        }
                    }

                    i++;
                }

                TimePeriod = str.ToString();
            }
            else if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                str = new StringBuilder();
                i = 0;
                foreach (DateRange range in monthCalendar1.SelectedDates)
                {
                    if (i > 0)
                    {
                        str.Append(",");
                    }

                    if (range.Count == 1)
                    {
                        year = range.FirstDate.Year;
                        month = range.FirstDate.Month;

                        str.Append(year.ToString("D4"));
                        str.Append(month.ToString("D2"));
                    }
                    else
                    {
                        year = range.FirstDate.Year;
                        month = range.FirstDate.Month;

                        str.Append(year.ToString("D4"));
                        str.Append(month.ToString("D2"));

                        year2 = range.LastDate.Year;
                        month2 = range.LastDate.Month;

                        // Likewise a range within one month writes only yyyyMM, while one spanning
                        // months writes yyyyMM-yyyyMM.
                        if (year != year2 || month != month2)
                        {
                            str.Append("-");
                            str.Append(year2.ToString("D4"));
                            str.Append(month2.ToString("D2"));
                        }
                    }

                    i++;
                }

                TimePeriod = str.ToString();
            }

            // Closing fires the handler set in the private constructor, restoring the owner's
            // opacity.
            Close();
        }

        private void monthCalendar1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ClickOkButton();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The anchor point comes from whatever element raised Loaded.
            PositionWindowBySenderObject(sender);
        }

        private void PositionWindowBySenderObject(object sender)
        {
            Point p = new Point(0, 0);
            FrameworkElement fe = sender as FrameworkElement;

            if (fe != null)
            {
                // Translating to the element itself leaves (10, 10), which is then turned into
                // screen coordinates; a sender that is not a FrameworkElement leaves p at (0, 0).
                p = fe.TranslatePoint(new Point(10, 10), fe);
                p = fe.PointToScreen(p);
            }

            int margin = 15;
            // Size and origin of the work area come from the screen returned for Owner.
            var primaryScreen = Owner.GetScreen();
            int width = primaryScreen.WorkingArea.Width;
            int height = primaryScreen.WorkingArea.Height;
            int x = primaryScreen.WorkingArea.X;
            int y = primaryScreen.WorkingArea.Y;

            // The window is centred vertically on the anchor and starts horizontally at it.
            double newY = p.Y - (ActualHeight / 2);
            double newX = p.X;

            // Keeps 15 units from the edges: with height 1040 and ActualHeight 300, a newY of 900
            // becomes 1040 - 300 - 15 = 725.
            if (newY < margin)
                newY = margin;
            else if (newY + ActualHeight > height)
                newY = height - ActualHeight - margin;

            if (newX < margin)
                newX = margin;
            else if (newX + ActualWidth > width)
                newX = width - ActualWidth - margin;

            // Then stops the window sitting above or left of the work area's origin plus the
            // margin.
            if (newY < y + margin)
                newY = y + margin;
            if (newX < x + margin)
                newX = x + margin;

            if (newX < 0)
                newX = 0;
            if (newY < 0)
                newY = 0;

            Top = newY;

            SizeToContent = SizeToContent.Manual;
            // Caps the window at the primary screen size minus 40 units each way.
            this.MaxHeight = SystemParameters.PrimaryScreenHeight - 40;
            this.MaxWidth = SystemParameters.PrimaryScreenWidth - 40;

            // If the bottom passes MaxHeight the window moves up by the excess: Top 800, Height
            // 400 and MaxHeight 1040 move it up 160 to 640.
            var bottom = Top + Height;
            if (bottom > MaxHeight)
            {
                var difference = bottom - MaxHeight;
                Top -= difference;
            }
            if (Left > MaxWidth)
                Left = MaxWidth - ActualWidth;
            if (Top < 0)
                Top = 0;
            if (Left < 0)
                Left = 0;

            // Clears any application-wide cursor override so the normal cursor shows again.
            Mouse.OverrideCursor = null;
        }
    }
}
