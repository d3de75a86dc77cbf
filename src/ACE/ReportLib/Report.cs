using System.Collections.Generic;
using System.Linq;
using ACE.CGCommon;

namespace ACE.ReportLib
{
    /// <summary>
    /// How a report or layout is laid out. StandardCrystalLayout (STANDARD) is a report the
    /// report engine shows, Excel a standard report without an engine layout; Columns
    /// (Hierarchical, ReportNo) and Graph are the kinds of layouts.
    /// </summary>
    public enum LayoutType
    {
        StandardCrystalLayout,
        Excel,
        Columns,
        Graph,

        STANDARD = StandardCrystalLayout,
        Hierarchical = Columns,
        ReportNo = Columns
    }

    /// <summary>
    /// A report on a statistics collection: a standard report or a tailored one. Standard and
    /// tailored reports share one id space.
    /// </summary>
    public abstract class Report : CGObject
    {
        public StatCollection StatCollection { get; set; }
        public string InfoText { get; set; }
        public List<ReportMedia> Media { get; set; }
        public bool Published { get; set; }

        protected Report(int id, string guiName)
            : base(id, guiName)
        {
            InfoText = "";
            Media = new List<ReportMedia>();
        }

        /// <summary>
        /// True when the report can be run and saved.
        /// </summary>
        public abstract bool Complete { get; }

        /// <summary>
        /// The time unit a new job for the report gets.
        /// </summary>
        public abstract TimeUnit DefaultTimeUnit { get; }

        public abstract LayoutType GetLayoutType();

        /// <summary>
        /// A new list of the named filters whose terms all belong to the report's collection and
        /// may be used in the time unit.
        /// </summary>
        public List<NamedFilter> GetValidFilters(TimeUnit timeUnit)
        {
            return DbPort.DbCache.AllFilters.Where(f => f.FilterTerms.All(ft =>
                StatCollection.Terms.Exists(t => t.DbName == ft.Term.DbName) &&
                (ft.Term.TimeUnitRestriction == null || ft.Term.TimeUnitRestriction == timeUnit))).ToList();
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
