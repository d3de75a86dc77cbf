/*
 * Filter term holding an interval as lower and upper value strings plus an Include flag,
 * defaulting to true with empty bounds; Clone and SameContent extend the base copy and comparison
 * with these three fields.
 */
namespace ACE.ReportLib
{
    public class FilterIntervalTerm : FilterTerm
    {
        public bool Include { get; set; }
        public string LowerValue { get; set; }
        public string UpperValue { get; set; }

        #region Public methods

        public FilterIntervalTerm()
            : base()
        {
            Include = true;
            LowerValue = "";
            UpperValue = "";
        }

        public override FilterTerm Clone()
        {
            FilterIntervalTerm filterIntervalTerm = new FilterIntervalTerm();

            filterIntervalTerm.CopyFields(this);

            return filterIntervalTerm;
        }

        #endregion

        #region Other members

        /// <summary>
        /// The template must be a FilterIntervalTerm, since the cast with as gives null otherwise
        /// and the first field read throws.
        /// </summary>
        protected override void CopyFields(FilterTerm template)
        {
            base.CopyFields(template);

            FilterIntervalTerm filterIntervalTerm = template as FilterIntervalTerm;

            Include = filterIntervalTerm.Include;
            LowerValue = filterIntervalTerm.LowerValue;
            UpperValue = filterIntervalTerm.UpperValue;
        }

        /// <summary>
        /// An obj of another type reaches base.SameContent as null.
        /// </summary>
        public override bool SameContent(object obj)
        {
            FilterIntervalTerm other = obj as FilterIntervalTerm;

            if (!base.SameContent(other))
                return false;

            if ((Include != other.Include) ||
                (LowerValue != other.LowerValue) ||
                (UpperValue != other.UpperValue))
                return false;

            return true;
        }

        #endregion
    }
}
