using System;
using System.Collections.Generic;
using ACE.CGCommon;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// A built-in report (a row of ReportStandardGetAll): the columns it shows of its collection,
    /// its layout kind and the time units it is made for. Standard reports are always published.
    /// </summary>
    public class StandardReport : Report
    {
        public List<StandardReportUnit> Units { get; private set; }
        public StdLayoutType StdLayoutType { get; private set; }
        public List<Term> Terms { get; private set; }

        public StandardReport(KeyValueList dbRow, DatabaseCache cache)
            : base(dbRow["report_id"].ToInt(), dbRow["gui_name"].ToString())
        {
            InfoText = dbRow["info_text"].ToString();
            StatCollection = cache.AllCollections.Find(c => c.Id == dbRow["collection_id"].ToInt());
            StdLayoutType = new StdLayoutType((LayoutType)Enum.Parse(typeof(LayoutType), dbRow["layout_type"].ToString()),
                dbRow["layout_gui_name"].ToString());
            Terms = StatCollection.TermsFromNames(dbRow["terms"].ToString(), cache);
            Media = ReportMedia.ListFromString(dbRow["media"].ToString());
            Published = true;

            // layouts: the engine layout of each unit in the same order, Base64, "" for none.
            Units = new List<StandardReportUnit>();
            string[] layouts = dbRow["layouts"].ToString().Split(',');
            string[] units = dbRow["units"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < units.Length; i++)
                Units.Add(new StandardReportUnit(DatabaseCache.TimeUnits.Get(units[i]), Convert.FromBase64String(i < layouts.Length ? layouts[i] : "")));
        }

        public override bool Complete
        {
            get { return true; }
        }

        public override TimeUnit DefaultTimeUnit
        {
            get { return Units[0].TimeUnit; }
        }

        /// <summary>
        /// StandardCrystalLayout when a unit has an engine layout, else Excel.
        /// </summary>
        public override LayoutType GetLayoutType()
        {
            if (Units.Exists(u => u.LayoutObject.Length > 0))
                return LayoutType.StandardCrystalLayout;
            return LayoutType.Excel;
        }
    }

    /// <summary>
    /// A time unit of a standard report with the engine layout for it (empty when there is none).
    /// </summary>
    public class StandardReportUnit
    {
        public TimeUnit TimeUnit { get; private set; }
        public byte[] LayoutObject { get; private set; }

        public StandardReportUnit(TimeUnit timeUnit, byte[] layoutObject)
        {
            TimeUnit = timeUnit;
            LayoutObject = layoutObject;
        }
    }

    /// <summary>
    /// The layout kind of a standard report (Columns or Graph) with its display name.
    /// </summary>
    public class StdLayoutType : CGObject
    {
        public LayoutType LayoutType { get; private set; }

        public StdLayoutType(LayoutType layoutType, string guiName)
            : base(ReportMedia.DbName(layoutType), guiName)
        {
            LayoutType = layoutType;
        }
    }
}
