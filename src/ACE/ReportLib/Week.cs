using System;

namespace ACE.ReportLib
{
    /// <summary>
    /// ISO 8601 weeks: weeks start on Monday, and week 1 is the week that holds the year's first
    /// Thursday.
    /// </summary>
    public static class Week
    {
        /// <summary>
        /// Returns the ISO week of the date and sets isoYear to the year that week belongs to, which
        /// differs from the calendar year around New Year (2021-01-01 is in week 53 of 2020).
        /// </summary>
        public static int GetIso8601WeekOfYear(DateTime date, ref int isoYear)
        {
            // The Thursday of the date's week decides both the year and the week number.
            DateTime thursday = date.Date.AddDays(3 - DayOfWeekNumber(date));
            isoYear = thursday.Year;
            return (thursday.DayOfYear - 1) / 7 + 1;
        }

        /// <summary>
        /// The Monday that starts the given ISO week of the given ISO year.
        /// </summary>
        internal static DateTime FirstDayOfWeek(int isoYear, int week)
        {
            // 4 January is always in week 1.
            DateTime jan4 = new DateTime(isoYear, 1, 4);
            return jan4.AddDays(-DayOfWeekNumber(jan4) + 7 * (week - 1));
        }

        /// <summary>
        /// Monday 0 to Sunday 6.
        /// </summary>
        internal static int DayOfWeekNumber(DateTime date)
        {
            return ((int)date.DayOfWeek + 6) % 7;
        }
    }
}
