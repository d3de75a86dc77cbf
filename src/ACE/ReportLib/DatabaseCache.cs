/*
 * Loads the user's record and all the lookup data the report client needs, once per session, and
 * keeps it in memory as lists that other classes search by id or name. The constructor runs a
 * fixed sequence of stored-procedure reads through DbPort. Each object built from a row is given
 * this cache, so later steps depend on lists filled by earlier ones: reports resolve collections,
 * layouts, formats and areas, and jobs resolve reports, filters and terms. An empty list of access
 * functions or report areas stops construction with a LoginException. Time units are static and
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    /// <summary>
    /// What the session reads from the server once, after login: made by DbPort.FillDbCache.
    /// </summary>
    public class DatabaseCache
    {
        public DatabaseCache()
        {
            // Runs before any list is read, so a failure here stops the load before the cache
            // holds anything.
            ReportUser.CurrentUser.FillFromDb();

            AccessFunctions = new CGAccessFunctionList();
            AccessFunctions.FillFromDb();
            // An empty list is treated as a failed login, not as a user without rights, so no
            // cache is created for such a user.
            if (AccessFunctions.All.Count == 0)
                throw new LoginException(this, "DatabaseCache", LoginResult.statAccessFunctionsMissing);

            ReportAccessAreas = new OrgAreaList();
            ReportAccessAreas.FillFromDb();
            // The same rule applies to areas: a user with no report area cannot get past this
            // point.
            if (ReportAccessAreas.Count == 0)
                throw new LoginException(this, "DatabaseCache", LoginResult.noAreaAccess);

            GlobalParams = new GlobalParams();
            GlobalParams.FillFromDb();

            AllFormulaFormats = new List<FormulaFormat>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("FormulaFormatGetAll")))
                AllFormulaFormats.Add(new FormulaFormat(row, this));

            AllTerms = new List<Term>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("TermGetAll")))
                AllTerms.Add(new Term(row, this));

            AllCollections = new List<StatCollection>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("StatCollectionGetAll")))
                AllCollections.Add(new StatCollection(row, this));

            AllStdReports = new List<StandardReport>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("ReportStandardGetAll")))
                AllStdReports.Add(new StandardReport(row, this));

            AllTailoredLayouts = new List<TailoredReportLayout>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("ReportLayoutGetAll")))
                AllTailoredLayouts.Add(new TailoredReportLayout(row, this));

            AllTailoredReports = new CGObjectList<TailoredReport>();
            // The TailoredReport constructor reads AllCollections, AllTailoredLayouts,
            // AllFormulaFormats and, through AreasFromNames, ReportAccessAreas. Those lists must
            // therefore be filled before this loop runs.
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("ReportTailoredGetAll")))
                AllTailoredReports.Add(new TailoredReport(row, this));
            // Sorted by GuiName with string.CompareTo; AddToCache sorts again with the same
            // comparison after each addition.
            AllTailoredReports.Sort((r1, r2) => r1.GuiName.CompareTo(r2.GuiName));

            // MakeXmlSchema builds its columns from AllTerms, so it must run after TermGetAll has
            // been read.
            XmlSchema = MakeXmlSchema();

            // A single ReportListGet result set is read once and passed to both the favorite and
            // the latest list.
            MetaList reportLists = DbPort.GetDataSet(new CallSpMsg("ReportListGet"));
            FavoriteReports = new ReportList("favorite");
            FavoriteReports.FillFromRows(reportLists, this);
            LatestReports = new ReportList("latest");
            LatestReports.FillFromRows(reportLists, this);

            AllFilters = new CGObjectList<NamedFilter>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("ReportFilterGetAll")))
                AllFilters.Add(new NamedFilter(row, this));
            AllFilters.Sort((t1, t2) => t1.GuiName.CompareTo(t2.GuiName));

            // Last: the jobs point at the reports and filters loaded above.
            GetReportJobs();
        }

        /// <summary>
        /// The static constructor runs before the type is first used. TimeUnits are therefore ready
        /// even before any cache exists, for example for the DatabaseCache.TimeUnits.Get call in
        /// TailoredReport.ReadDefinition.
        /// </summary>
        static DatabaseCache()
        {
            TimeUnits = new TimeUnits();
        }

        public static TimeUnits TimeUnits { get; private set; }

        public CGAccessFunctionList AccessFunctions { get; private set; }

        public OrgAreaList ReportAccessAreas { get; private set; }

        public GlobalParams GlobalParams { get; private set; }

        public List<FormulaFormat> AllFormulaFormats { get; private set; }

        public List<Term> AllTerms { get; private set; }

        public List<StatCollection> AllCollections { get; private set; }

        public List<StandardReport> AllStdReports { get; private set; }

        public List<TailoredReportLayout> AllTailoredLayouts { get; private set; }

        public CGObjectList<TailoredReport> AllTailoredReports { get; private set; }

        /// <summary>
        /// XSD of the DataSet "StatRptDispatcher" the report engine reads: one table of that name
        /// with a column per term, typed by its data type.
        /// </summary>
        public string XmlSchema { get; private set; }

        public ReportList FavoriteReports { get; private set; }

        public ReportList LatestReports { get; private set; }

        public CGObjectList<NamedFilter> AllFilters { get; private set; }

        public CGObjectList<ReportJob> AllJobs { get; private set; }

        /// <summary>
        /// (Re)loads AllJobs (RptSrvJobGetAll). Each job gets its report by report_id and its
        /// filter: the named filter of filter_id, else a ScheduledFilter made from
        /// filter_value_string and filter_interval_string, else none.
        /// </summary>
        public void GetReportJobs()
        {
            CGObjectList<ReportJob> jobs = new CGObjectList<ReportJob>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("RptSrvJobGetAll")))
            {
                ReportJob job = new ReportJob(row);
                int reportId = row["report_id"].ToInt();
                // Standard reports are searched first, so a tailored report with the same id is
                // never chosen. If neither list has the id, Report stays null. The cast gives both
                // sides of ?? the type Report.
                job.Report = (Report)AllStdReports.FirstOrDefault(r => r.Id == reportId) ?? AllTailoredReports.FirstOrDefault(r => r.Id == reportId);

                int filterId = row["filter_id"].ToInt();
                // filter_id 0 means no named filter. A nonzero id that is not in AllFilters also
                // gives null, and both cases fall through to the scheduled filter below.
                job.Filter = filterId == 0 ? null : AllFilters.Find(f => f.Id == filterId);
                if (job.Filter == null)
                {
                    ScheduledFilter filter = new ScheduledFilter();
                    filter.AddTermsFromStrings(row["filter_value_string"].ToString(), row["filter_interval_string"].ToString(), AllTerms);
                    // A scheduled filter that yields no terms is dropped, so such a job keeps a
                    // null Filter.
                    if (filter.FilterTerms.Count > 0)
                        job.Filter = filter;
                }
                jobs.Add(job);
            }
            // The new list is built apart and assigned only at the end. AllJobs keeps its previous
            // content until the reload finishes, and keeps it if a read throws midway.
            AllJobs = jobs;
        }

        /// <summary>
        /// The org areas of a "," list of names (published_areas); an area the user has no access
        /// to gets an OrgArea of its name alone.
        /// </summary>
        internal List<OrgArea> AreasFromNames(string names)
        {
            List<OrgArea> areas = new List<OrgArea>();
            // "North,,South" gives two areas because empty pieces are skipped. Names are not
            // trimmed, so " South" does not match an area named "South". A null string throws
            // NullReferenceException.
            foreach (string name in names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                areas.Add(ReportAccessAreas.Find(a => a.DbName == name) ?? new OrgArea(name, name));
            return areas;
        }

        private string MakeXmlSchema()
        {
            DataSet dataSet = new DataSet("StatRptDispatcher");
            DataTable dataTable = new DataTable("StatRptDispatcher");
            foreach (Term term in AllTerms)
                if (!dataTable.Columns.Contains(term.DbName))
                    dataTable.Columns.Add(term.DbName, term.ValueType);
            dataSet.Tables.Add(dataTable);

            // Without the declaration (GetXmlSchema says utf-16), so the file it is written to
            // reads as the UTF-8 it is.
            StringBuilder schema = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(schema, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                dataSet.WriteXmlSchema(writer);
            return schema.ToString();
        }
    }
}
