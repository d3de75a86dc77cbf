using ACE.CGCommon;

namespace ACE.ReportLib
{
    /// <summary>
    /// A time unit of the statistics. There is one object per unit (DatabaseCache.TimeUnits), so
    /// units are compared with ==. ToString gives the name the database keeps.
    /// </summary>
    public class TimeUnit : CGObject
    {
        public TimeUnit(string dbName, string guiName)
            : base(dbName, guiName)
        {
        }

        public override string ToString()
        {
            return DbName;
        }
    }

    /// <summary>
    /// The four time units, one object each.
    /// </summary>
    public class TimeUnits
    {
        public TimeUnit Day { get; private set; }
        public TimeUnit Week { get; private set; }
        public TimeUnit Month { get; private set; }
        public TimeUnit Current { get; private set; }

        public TimeUnits()
        {
            Day = new TimeUnit("day", "Day");
            Week = new TimeUnit("week", "Week");
            Month = new TimeUnit("month", "Month");
            Current = new TimeUnit("current", "Current");
        }

        /// <summary>
        /// Returns null for a name that is no time unit.
        /// </summary>
        public TimeUnit Get(string dbName)
        {
            foreach (TimeUnit unit in new TimeUnit[] { Day, Week, Month, Current })
            {
                if (unit.DbName == dbName)
                    return unit;
            }
            return null;
        }
    }
}
