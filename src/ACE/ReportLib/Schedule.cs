using System;
using System.Collections.Generic;
using System.Linq;

namespace ACE.ReportLib
{
    /// <summary>
    /// schedule_repetition_type of a job row.
    /// </summary>
    public enum ScheduleRepetitionType
    {
        manual,
        runOnce,
        repeat
    }

    /// <summary>
    /// schedule_day_type of a job row.
    /// </summary>
    public enum ScheduleDayTypeEnum
    {
        daily,
        weekDays,
        numberedDays
    }

    /// <summary>
    /// Week days of a week-day schedule, joined with "," into schedule_day_value.
    /// </summary>
    public enum ScheduleWeekDays
    {
        MONDAY,
        TUESDAY,
        WEDNESDAY,
        THURSDAY,
        FRIDAY,
        SATURDAY,
        SUNDAY
    }

    /// <summary>
    /// When a job runs. The run state (pending manual start, in progress, next start) comes from
    /// the server and is not part of SameContent.
    /// </summary>
    public abstract class Schedule
    {
        public bool ScheduleEnabled { get; set; }
        public bool ManualStartPending { get; set; }
        public bool InProgress { get; set; }
        public DateTime? NextStartTime { get; set; }

        /// <summary>
        /// The first start after now, or null when the schedule starts no more.
        /// </summary>
        public abstract DateTime? GetNextScheduledTime(DateTime now);

        public abstract Schedule Clone();

        /// <summary>
        /// Same kind, enabled flag and times; two nulls are the same.
        /// </summary>
        public static bool SameContent(Schedule schedule1, Schedule schedule2)
        {
            if (schedule1 == null || schedule2 == null)
                return schedule1 == schedule2;

            return schedule1.GetType() == schedule2.GetType() &&
                schedule1.ScheduleEnabled == schedule2.ScheduleEnabled &&
                schedule1.SameTimes(schedule2);
        }

        protected abstract bool SameTimes(Schedule other);

        protected void CopyState(Schedule template)
        {
            ScheduleEnabled = template.ScheduleEnabled;
            ManualStartPending = template.ManualStartPending;
            InProgress = template.InProgress;
            NextStartTime = template.NextStartTime;
        }

        /// <summary>
        /// The time of day kept in the database (HH:mm) put on the given day.
        /// </summary>
        protected static DateTime AtTime(DateTime day, DateTime timeInDay)
        {
            return day.Date.AddHours(timeInDay.Hour).AddMinutes(timeInDay.Minute);
        }

        protected static bool SameTime(DateTime? time1, DateTime? time2)
        {
            if (time1 == null || time2 == null)
                return time1 == time2;
            return time1.Value.Hour == time2.Value.Hour && time1.Value.Minute == time2.Value.Minute;
        }

        protected static bool SameDate(DateTime? date1, DateTime? date2)
        {
            if (date1 == null || date2 == null)
                return date1 == date2;
            return date1.Value.Date == date2.Value.Date;
        }
    }

    /// <summary>
    /// A job that runs only when started by hand.
    /// </summary>
    public class ManualSchedule : Schedule
    {
        public override DateTime? GetNextScheduledTime(DateTime now)
        {
            return null;
        }

        public override Schedule Clone()
        {
            ManualSchedule clone = new ManualSchedule();
            clone.CopyState(this);
            return clone;
        }

        protected override bool SameTimes(Schedule other)
        {
            return true;
        }
    }

    /// <summary>
    /// A job that runs once, on FirstDate at StartTimeInDay.
    /// </summary>
    public class RunOnceSchedule : Schedule
    {
        public DateTime FirstDate { get; set; }
        public DateTime StartTimeInDay { get; set; }

        public RunOnceSchedule()
        {
            FirstDate = DateTime.Today;
            StartTimeInDay = DateTime.Today;
        }

        public override DateTime? GetNextScheduledTime(DateTime now)
        {
            DateTime start = AtTime(FirstDate, StartTimeInDay);
            return start > now ? (DateTime?)start : null;
        }

        public override Schedule Clone()
        {
            RunOnceSchedule clone = new RunOnceSchedule();
            clone.CopyState(this);
            clone.FirstDate = FirstDate;
            clone.StartTimeInDay = StartTimeInDay;
            return clone;
        }

        protected override bool SameTimes(Schedule other)
        {
            RunOnceSchedule o = other as RunOnceSchedule;
            return SameDate(FirstDate, o.FirstDate) && SameTime(StartTimeInDay, o.StartTimeInDay);
        }
    }

    /// <summary>
    /// A job that runs on the days DayValue picks from FirstDate to LastDate (open when null), at
    /// StartTimeInDay and, when DayRepetition (minutes) is not 0, again every DayRepetition minutes
    /// up to StopTimeInDay.
    /// </summary>
    public class RepeatSchedule : Schedule
    {
        public DateTime FirstDate { get; private set; }
        public DateTime? LastDate { get; private set; }
        public DateTime StartTimeInDay { get; private set; }
        public DateTime? StopTimeInDay { get; private set; }
        public ScheduleDayType DayValue { get; private set; }
        public int DayRepetition { get; private set; }

        /// <summary>
        /// A disabled schedule, daily from today at midnight.
        /// </summary>
        public RepeatSchedule()
            : this(false, false, false, null, DateTime.Today, null, DateTime.Today, null, new DailyScheduleDayType(), 0)
        {
        }

        public RepeatSchedule(bool scheduleEnabled, bool manualStartPending, bool inProgress, DateTime firstDate, DateTime? lastDate, DateTime startTimeInDay, DateTime? stopTimeInDay, ScheduleDayType dayValue, int dayRepetition)
            : this(scheduleEnabled, manualStartPending, inProgress, null, firstDate, lastDate, startTimeInDay, stopTimeInDay, dayValue, dayRepetition)
        {
        }

        public RepeatSchedule(bool scheduleEnabled, bool manualStartPending, bool inProgress, DateTime? nextStartTime, DateTime firstDate, DateTime? lastDate, DateTime startTimeInDay, DateTime? stopTimeInDay, ScheduleDayType dayValue, int dayRepetition)
        {
            ScheduleEnabled = scheduleEnabled;
            ManualStartPending = manualStartPending;
            InProgress = inProgress;
            NextStartTime = nextStartTime;
            FirstDate = firstDate;
            LastDate = lastDate;
            StartTimeInDay = startTimeInDay;
            StopTimeInDay = stopTimeInDay;
            DayValue = dayValue;
            DayRepetition = dayRepetition;
        }

        /// <summary>
        /// Looks at most a year and a month ahead (far enough for day 31 of a month).
        /// </summary>
        public override DateTime? GetNextScheduledTime(DateTime now)
        {
            DateTime day = FirstDate.Date > now.Date ? FirstDate.Date : now.Date;
            DateTime end = now.Date.AddDays(400);
            if (LastDate != null && LastDate.Value.Date < end)
                end = LastDate.Value.Date;

            for (; day <= end; day = day.AddDays(1))
            {
                if (!DayValue.IsScheduledDay(day))
                    continue;

                DateTime start = AtTime(day, StartTimeInDay);
                DateTime stop = (DayRepetition > 0 && StopTimeInDay != null) ? AtTime(day, StopTimeInDay.Value) : start;
                if (stop < start)
                    stop = start;
                for (DateTime time = start; time <= stop; time = time.AddMinutes(DayRepetition))
                {
                    if (time > now)
                        return time;
                    if (DayRepetition <= 0)
                        break;
                }
            }
            return null;
        }

        public override Schedule Clone()
        {
            return new RepeatSchedule(ScheduleEnabled, ManualStartPending, InProgress, NextStartTime, FirstDate, LastDate, StartTimeInDay, StopTimeInDay, DayValue.Clone(), DayRepetition);
        }

        protected override bool SameTimes(Schedule other)
        {
            RepeatSchedule o = other as RepeatSchedule;
            return SameDate(FirstDate, o.FirstDate) && SameDate(LastDate, o.LastDate) &&
                SameTime(StartTimeInDay, o.StartTimeInDay) && SameTime(StopTimeInDay, o.StopTimeInDay) &&
                DayRepetition == o.DayRepetition && DayValue.SameContent(o.DayValue);
        }
    }

    /// <summary>
    /// The days a repeating schedule runs on.
    /// </summary>
    public abstract class ScheduleDayType
    {
        internal abstract bool IsScheduledDay(DateTime day);

        internal abstract ScheduleDayType Clone();

        internal abstract bool SameContent(ScheduleDayType other);
    }

    /// <summary>
    /// Every day.
    /// </summary>
    public class DailyScheduleDayType : ScheduleDayType
    {
        internal override bool IsScheduledDay(DateTime day)
        {
            return true;
        }

        internal override ScheduleDayType Clone()
        {
            return new DailyScheduleDayType();
        }

        internal override bool SameContent(ScheduleDayType other)
        {
            return other is DailyScheduleDayType;
        }
    }

    /// <summary>
    /// The given week days.
    /// </summary>
    public class WeekDaysScheduleDayType : ScheduleDayType
    {
        public List<ScheduleWeekDays> WeekDays { get; set; }

        public WeekDaysScheduleDayType()
        {
            WeekDays = new List<ScheduleWeekDays>();
        }

        /// <summary>
        /// Reads schedule_day_value, e.g. "MONDAY,FRIDAY".
        /// </summary>
        public WeekDaysScheduleDayType(string weekDays)
            : this()
        {
            foreach (string weekDay in weekDays.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                WeekDays.Add((ScheduleWeekDays)Enum.Parse(typeof(ScheduleWeekDays), weekDay.Trim()));
        }

        internal override bool IsScheduledDay(DateTime day)
        {
            // ScheduleWeekDays starts on Monday, as Week's day numbers do.
            return WeekDays.Contains((ScheduleWeekDays)Week.DayOfWeekNumber(day));
        }

        internal override ScheduleDayType Clone()
        {
            WeekDaysScheduleDayType clone = new WeekDaysScheduleDayType();
            clone.WeekDays.AddRange(WeekDays);
            return clone;
        }

        internal override bool SameContent(ScheduleDayType other)
        {
            WeekDaysScheduleDayType o = other as WeekDaysScheduleDayType;
            return o != null && WeekDays.OrderBy(d => d).SequenceEqual(o.WeekDays.OrderBy(d => d));
        }
    }

    /// <summary>
    /// Days of the month, given as in the schedule form: "1-3,7" (days 1 to 31, ranges rising).
    /// Days a month lacks are skipped in that month.
    /// </summary>
    public class NumberedDaysScheduleDayType : ScheduleDayType
    {
        private List<int> days = new List<int>();

        public string NumberedDays { get; private set; }

        /// <summary>
        /// Throws ArgumentException on text that is no day list.
        /// </summary>
        public NumberedDaysScheduleDayType(string numberedDays)
        {
            NumberedDays = numberedDays;
            foreach (string item in numberedDays.Split(','))
            {
                string[] ends = item.Split('-');
                int from = ParseDay(ends[0]);
                int to = ends.Length == 2 ? ParseDay(ends[1]) : from;
                if (ends.Length > 2 || (ends.Length == 2 && from >= to))
                    throw new ArgumentException("Bad day list: " + numberedDays);
                for (int day = from; day <= to; day++)
                    days.Add(day);
            }
        }

        private static int ParseDay(string text)
        {
            int day;
            if (!int.TryParse(text.Trim(), System.Globalization.NumberStyles.None, null, out day) || day < 1 || day > 31)
                throw new ArgumentException("Bad day: " + text);
            return day;
        }

        internal override bool IsScheduledDay(DateTime day)
        {
            return days.Contains(day.Day);
        }

        internal override ScheduleDayType Clone()
        {
            return new NumberedDaysScheduleDayType(NumberedDays);
        }

        internal override bool SameContent(ScheduleDayType other)
        {
            NumberedDaysScheduleDayType o = other as NumberedDaysScheduleDayType;
            return o != null && NumberedDays == o.NumberedDays;
        }
    }
}
