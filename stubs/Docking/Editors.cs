// Stand-in for the month calendar of the editor controls: a WPF Calendar whose selected days are
// handed out as ranges of consecutive days. By default several ranges can be selected; SingleDay
// allows one day.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/editors", "ActiproSoftware.Windows.Controls.Editors")]

namespace ActiproSoftware.Windows.Controls.Editors
{
    public enum CalendarSelectionMode
    {
        MultipleRanges,
        SingleDay
    }

    public class DateRange
    {
        public DateRange(DateTime firstDate, DateTime lastDate)
        {
            FirstDate = firstDate;
            LastDate = lastDate;
        }

        public DateTime FirstDate { get; private set; }
        public DateTime LastDate { get; private set; }

        /// <summary>
        /// The number of days in the range.
        /// </summary>
        public int Count
        {
            get { return (LastDate - FirstDate).Days + 1; }
        }
    }

    public class MonthCalendar : ContentControl
    {
        private readonly Calendar calendar = new Calendar() { SelectionMode = System.Windows.Controls.CalendarSelectionMode.MultipleRange };
        private CalendarSelectionMode selectionMode;

        public MonthCalendar()
        {
            Content = calendar;
            // The WPF Calendar keeps the mouse captured after a click on a day, which would swallow
            // the next click outside it (such as on the OK button).
            calendar.PreviewMouseUp += (s, e) =>
            {
                if (Mouse.Captured is CalendarItem)
                    Mouse.Capture(null);
            };
        }

        public bool IsWeekNumberSelectionEnabled { get; set; }

        public CalendarSelectionMode SelectionMode
        {
            get { return selectionMode; }
            set
            {
                selectionMode = value;
                calendar.SelectionMode = value == CalendarSelectionMode.SingleDay
                    ? System.Windows.Controls.CalendarSelectionMode.SingleDate
                    : System.Windows.Controls.CalendarSelectionMode.MultipleRange;
            }
        }

        public DateTime? SelectedDate
        {
            get { return calendar.SelectedDate; }
            set
            {
                calendar.SelectedDate = value;
                if (value.HasValue)
                    calendar.DisplayDate = value.Value;
            }
        }

        /// <summary>
        /// The selected days in date order, joined into ranges of consecutive days.
        /// </summary>
        public IEnumerable<DateRange> SelectedDates
        {
            get
            {
                List<DateRange> ranges = new List<DateRange>();
                foreach (DateTime date in calendar.SelectedDates.Select(d => d.Date).Distinct().OrderBy(d => d))
                {
                    if (ranges.Count > 0 && ranges[ranges.Count - 1].LastDate.AddDays(1) == date)
                        ranges[ranges.Count - 1] = new DateRange(ranges[ranges.Count - 1].FirstDate, date);
                    else
                        ranges.Add(new DateRange(date, date));
                }
                return ranges;
            }
        }
    }
}
