using System;
using System.Collections.Generic;
using ACE.CGCommon;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// Whose statistics a collection holds. Names that callers spell differently share a value.
    /// </summary>
    public enum StatisticsPerspective
    {
        agent,
        campaign,
        outcome,
        queue,
        system,
        task,
        online,
        ivr,

        Agent = agent,
        Campaign = campaign,
        Outcome = outcome,
        Queue = queue,
        System = system,
        Task = task
    }

    /// <summary>
    /// The area level a collection's statistics are kept on (StatCollection.OrgAreaCollection).
    /// </summary>
    public enum AreaType
    {
        orgArea,
        subArea
    }

    /// <summary>
    /// A statistics collection (a row of StatCollectionGetAll): its terms, and per time unit the
    /// statistics procedure StatRptDispatcherI runs for it.
    /// </summary>
    public class StatCollection : CGObject
    {
        public string InfoText { get; private set; }
        public StatisticsPerspective StatPerspective { get; private set; }
        public bool OrgAreaCollection { get; private set; }
        public bool HasLanguageParam { get; private set; }
        public bool HasArealistParam { get; private set; }
        public bool HasErrandlistParam { get; private set; }
        public bool SupportsTailoredReports { get; private set; }
        public List<Term> Terms { get; private set; }
        public List<StatCollectionUnit> Units { get; private set; }
        public List<ReportMedia> Media { get; private set; }

        public StatCollection(KeyValueList dbRow, DatabaseCache cache)
            : base(dbRow["collection_id"].ToInt(), dbRow["gui_name"].ToString())
        {
            InfoText = dbRow["info_text"].ToString();
            StatPerspective = (StatisticsPerspective)Enum.Parse(typeof(StatisticsPerspective), dbRow["perspective"].ToString());
            OrgAreaCollection = dbRow["org_area_collection"].ToBool();
            HasLanguageParam = dbRow["has_language_param"].ToBool();
            HasArealistParam = dbRow["has_arealist_param"].ToBool();
            HasErrandlistParam = dbRow["has_errandlist_param"].ToBool();
            SupportsTailoredReports = dbRow["supports_tailored"].ToBool();
            Terms = TermsFromNames(dbRow["terms"].ToString(), cache);
            Media = ReportMedia.ListFromString(dbRow["media"].ToString());

            Units = new List<StatCollectionUnit>();
            foreach (string pair in dbRow["units"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(':');
                Units.Add(new StatCollectionUnit(DatabaseCache.TimeUnits.Get(parts[0]), parts[1]));
            }
        }

        public override string ToString()
        {
            return GuiName;
        }

        /// <summary>
        /// The cache's terms named in a "," list, in its order; unknown names are left out.
        /// </summary>
        internal static List<Term> TermsFromNames(string names, DatabaseCache cache)
        {
            List<Term> terms = new List<Term>();
            foreach (string name in names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Term term = cache.AllTerms.Find(t => t.DbName == name);
                if (term != null)
                    terms.Add(term);
            }
            return terms;
        }
    }

    /// <summary>
    /// A time unit of a collection with the statistics procedure that gives its rows.
    /// </summary>
    public class StatCollectionUnit
    {
        public TimeUnit TimeUnit { get; private set; }
        public string SpName { get; private set; }

        public StatCollectionUnit(TimeUnit timeUnit, string spName)
        {
            TimeUnit = timeUnit;
            SpName = spName;
        }
    }
}
