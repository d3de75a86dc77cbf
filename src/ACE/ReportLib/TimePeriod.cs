using System;
using System.Collections.Generic;
using System.Globalization;

namespace ACE.ReportLib
{
    /// <summary>
    /// The period a report or job covers, in its time unit. The absolute text is the one
    /// ReportCalendar builds: a comma list of tokens or "from-to" ranges, a token being a day
    /// yyyyMMdd, an ISO week yyyyWW or a month yyyyMM after the unit. For the unit Current the
    /// period is not used and its text is empty. ToString gives what a job stores: "now",
    /// "previous" or the absolute text.
    /// </summary>
    public abstract class TimePeriod
    {
        public TimeUnit TimeUnit { get; private set; }

        protected TimePeriod(TimeUnit timeUnit)
        {
            TimeUnit = timeUnit;
        }

        /// <summary>
        /// The absolute text of the period, "now" and "previous" taken from today.
        /// </summary>
        public string ToAbsoluteTimePeriod()
        {
            return ToAbsoluteTimePeriod(DateTime.Today);
        }

        /// <summary>
        /// The absolute text of the period, "now" and "previous" taken from the given day.
        /// </summary>
        public abstract string ToAbsoluteTimePeriod(DateTime today);

        /// <summary>
        /// One period text per statistics call: the tokens and ranges of the absolute text.
        /// </summary>
        public List<string> PeriodList()
        {
            return new List<string>(ToAbsoluteTimePeriod().Split(','));
        }

        /// <summary>
        /// True when the period covers more days than maxDays; a maxDays of 0 (unknown) sets no
        /// limit.
        /// </summary>
        public bool ExceedsMaxDaysAllowed(int maxDays)
        {
            if (maxDays <= 0 || TimeUnit == DatabaseCache.TimeUnits.Current)
                return false;

            int days = 0;
            foreach (string token in PeriodList())
            {
                DateTime first, last;
                ParseToken(TimeUnit, token, out first, out last);
                days += (int)(last - first).TotalDays + 1;
            }
            return days > maxDays;
        }

        public abstract TimePeriod Clone();

        /// <summary>
        /// Same kind, unit and text; two nulls are the same.
        /// </summary>
        public static bool SameContent(TimePeriod timePeriod1, TimePeriod timePeriod2)
        {
            if (timePeriod1 == null || timePeriod2 == null)
                return timePeriod1 == timePeriod2;

            return timePeriod1.GetType() == timePeriod2.GetType() &&
                timePeriod1.TimeUnit == timePeriod2.TimeUnit &&
                timePeriod1.ToString() == timePeriod2.ToString();
        }

        /// <summary>
        /// The text of one unit long period that holds the day.
        /// </summary>
        protected string UnitText(DateTime day)
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Day)
                return day.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                int isoYear = 0;
                int week = Week.GetIso8601WeekOfYear(day, ref isoYear);
                return isoYear.ToString("D4") + week.ToString("D2");
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
                return day.ToString("yyyyMM", CultureInfo.InvariantCulture);
            return "";
        }

        /// <summary>
        /// The first and last day of a token or "from-to" range; throws ArgumentException on text
        /// that is none.
        /// </summary>
        internal static void ParseToken(TimeUnit timeUnit, string token, out DateTime first, out DateTime last)
        {
            string[] ends = token.Split('-');
            if (ends.Length > 2)
                throw new ArgumentException("Bad period: " + token);

            DateTime dummy;
            ParseUnit(timeUnit, ends[0].Trim(), out first, out last);
            if (ends.Length == 2)
            {
                ParseUnit(timeUnit, ends[1].Trim(), out dummy, out last);
                if (last < first)
                    throw new ArgumentException("Bad period: " + token);
            }
        }

        private static void ParseUnit(TimeUnit timeUnit, string text, out DateTime first, out DateTime last)
        {
            int year, number;
            if (timeUnit == DatabaseCache.TimeUnits.Day)
            {
                first = DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
                last = first;
                return;
            }

            if (text.Length != 6 || !int.TryParse(text.Substring(0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out year) ||
                !int.TryParse(text.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out number) || year < 1)
                throw new ArgumentException("Bad period: " + text);

            if (timeUnit == DatabaseCache.TimeUnits.Week)
            {
                int isoYear = 0;
                if (number < 1 || number > 53)
                    throw new ArgumentException("Bad week: " + text);
                first = Week.FirstDayOfWeek(year, number);
                // Week 53 exists only in long years.
                Week.GetIso8601WeekOfYear(first, ref isoYear);
                if (isoYear != year)
                    throw new ArgumentException("Bad week: " + text);
                last = first.AddDays(6);
            }
            else if (timeUnit == DatabaseCache.TimeUnits.Month)
            {
                if (number < 1 || number > 12)
                    throw new ArgumentException("Bad month: " + text);
                first = new DateTime(year, number, 1);
                last = first.AddMonths(1).AddDays(-1);
            }
            else
                throw new ArgumentException("No period in time unit " + timeUnit);
        }
    }

    /// <summary>
    /// A period given by its text. The constructor throws ArgumentException (or FormatException)
    /// on text that is no period of the unit, and keeps the text trimmed of blanks.
    /// </summary>
    public class AbsoluteTimePeriod : TimePeriod
    {
        private string period;

        public AbsoluteTimePeriod(TimeUnit timeUnit, string period)
            : base(timeUnit)
        {
            if (timeUnit == DatabaseCache.TimeUnits.Current)
            {
                this.period = period;
                return;
            }

            List<string> tokens = new List<string>();
            foreach (string token in period.Split(','))
            {
                DateTime first, last;
                ParseToken(timeUnit, token, out first, out last);
                List<string> ends = new List<string>();
                foreach (string end in token.Split('-'))
                    ends.Add(end.Trim());
                tokens.Add(string.Join("-", ends));
            }
            this.period = string.Join(",", tokens);
        }

        public override string ToAbsoluteTimePeriod(DateTime today)
        {
            return period;
        }

        public override TimePeriod Clone()
        {
            return new AbsoluteTimePeriod(TimeUnit, period);
        }

        public override string ToString()
        {
            return period;
        }
    }

    /// <summary>
    /// The day, week or month that holds today.
    /// </summary>
    public class NowTimePeriod : TimePeriod
    {
        public NowTimePeriod(TimeUnit timeUnit)
            : base(timeUnit)
        {
        }

        public override string ToAbsoluteTimePeriod(DateTime today)
        {
            return UnitText(today);
        }

        public override TimePeriod Clone()
        {
            return new NowTimePeriod(TimeUnit);
        }

        public override string ToString()
        {
            return "now";
        }
    }

    /// <summary>
    /// The day, week or month before the one that holds today.
    /// </summary>
    public class PreviousTimePeriod : TimePeriod
    {
        public PreviousTimePeriod(TimeUnit timeUnit)
            : base(timeUnit)
        {
        }

        public override string ToAbsoluteTimePeriod(DateTime today)
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
                return UnitText(today.AddDays(-7));
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
                return UnitText(today.AddMonths(-1));
            return UnitText(today.AddDays(-1));
        }

        public override TimePeriod Clone()
        {
            return new PreviousTimePeriod(TimeUnit);
        }

        public override string ToString()
        {
            return "previous";
        }
    }
}
