// The stand-in for the report server: the stored procedures of formula formats, terms, statistics
// collections, standard and tailored reports, layouts, publications, the favourite and latest
// report lists, and the statistics themselves (StatRptDispatcherI).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ACE.ReportLib;
using static ACE.ReportLib.StoredProcedureReturnStatus;

namespace ACE.ReportServer
{
    public partial class Procedures
    {
        [StoredProc]
        private StoredProcedureReturnStatus FormulaFormatGetAll()
        {
            foreach (XElement format in Rows("formula_format"))
                Row(format, "format_name", "gui_name", "alignment");
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus TermGetAll()
        {
            foreach (XElement term in Rows("term"))
                Row(term, "term_name", "gui_name", "datatype", "category", "dimensional", "time_unit_restriction",
                    "detail_formula_macro", "grouping_formula_macro", "summary_formula_macro", "default_formula_format",
                    "current_config_filtering", "historic_config_filtering", "manual_config_filtering");
            return ok;
        }

        /// <summary>
        /// units: the collection's rows of stat_unit as "time_unit:sp_name" pairs.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus StatCollectionGetAll()
        {
            foreach (XElement collection in Rows("stat_collection"))
            {
                string id = (string)collection.Attribute("collection_id");
                Row(new
                {
                    collection_id = int.Parse(id),
                    gui_name = (string)collection.Attribute("gui_name"),
                    info_text = (string)collection.Attribute("info_text"),
                    perspective = (string)collection.Attribute("perspective"),
                    org_area_collection = (int)collection.Attribute("org_area_collection"),
                    has_language_param = (int)collection.Attribute("has_language_param"),
                    has_arealist_param = (int)collection.Attribute("has_arealist_param"),
                    has_errandlist_param = (int)collection.Attribute("has_errandlist_param"),
                    supports_tailored = (int)collection.Attribute("supports_tailored"),
                    terms = (string)collection.Attribute("terms"),
                    units = string.Join(",", Rows("stat_unit", "collection_id", id)
                        .Select(u => (string)u.Attribute("time_unit") + ":" + (string)u.Attribute("sp_name"))),
                    media = (string)collection.Attribute("media")
                });
            }
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus ReportStandardGetAll()
        {
            foreach (XElement report in Rows("report", "kind", "standard"))
            {
                Row(new
                {
                    report_id = (int)report.Attribute("report_id"),
                    gui_name = (string)report.Attribute("gui_description"),
                    info_text = (string)report.Attribute("info_text"),
                    collection_id = (int)report.Attribute("collection_id"),
                    layout_type = (string)report.Attribute("layout_type"),
                    layout_gui_name = (string)report.Attribute("layout_gui_name"),
                    terms = (string)report.Attribute("terms"),
                    units = (string)report.Attribute("units"),
                    media = (string)report.Attribute("media"),
                    layouts = string.Join(",", ((string)report.Attribute("units")).Split(',')
                        .Select(u => LayoutFile(report.Elements("unit").FirstOrDefault(e => (string)e.Attribute("time_unit") == u))))
                });
            }
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus ReportLayoutGetAll()
        {
            foreach (XElement layout in Rows("layout"))
            {
                Row(new
                {
                    layout_id = (int)layout.Attribute("layout_id"),
                    gui_name = (string)layout.Attribute("gui_name"),
                    layout_type = (string)layout.Attribute("layout_type"),
                    layout_sub_type = (string)layout.Attribute("layout_sub_type"),
                    max_formulas = (int)layout.Attribute("max_formulas"),
                    max_width = (int)layout.Attribute("max_width"),
                    layout_object = LayoutFile(layout)
                });
            }
            return ok;
        }

        /// <summary>
        /// The report engine's layout file that the element holds (its Report child), as Base64 of
        /// its UTF-8 text; "" when there is none.
        /// </summary>
        private static string LayoutFile(XElement holder)
        {
            XElement file = holder == null ? null : holder.Element("Report");
            return file == null ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(file.ToString()));
        }

        /// <summary>
        /// The global tailored reports and the user's personal ones.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportTailoredGetAll()
        {
            foreach (XElement report in Rows("report", "kind", "tailored").Where(Visible))
            {
                List<string> areas = Publications(report).Select(p => (string)p.Attribute("orgarea_name")).ToList();
                Row(new
                {
                    report_id = (int)report.Attribute("report_id"),
                    gui_description = (string)report.Attribute("gui_description"),
                    global = (int)report.Attribute("global"),
                    builtin = (int)report.Attribute("builtin"),
                    published = areas.Count > 0,
                    published_areas = string.Join(",", areas),
                    creator_agent_name = (string)report.Attribute("creator_agent_name"),
                    create_time = (string)report.Attribute("create_time"),
                    last_changed_agent_name = (string)report.Attribute("last_changed_agent_name"),
                    last_changed_time = (string)report.Attribute("last_changed_time"),
                    definition = (string)report.Attribute("definition")
                });
            }
            return ok;
        }

        /// <summary>
        /// 1 gui_description, 2 global (1/0), 3 definition; out Id. Standard and tailored reports
        /// share the ids.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportTailoredAdd3()
        {
            bool global = Int(2) == 1;
            if (global && !CanModifyStatReport())
                return UserNotAuthorizedToAddGlobalReport;
            StoredProcedureReturnStatus status = CheckTailored("", Str(1), global, Str(3));
            if (status != ok)
                return status;

            int id = NextId("report", "report_id");
            Insert("report", new
            {
                report_id = id,
                kind = "tailored",
                gui_description = Str(1),
                global = global,
                builtin = false,
                creator_agent_name = AgentName,
                create_time = Now,
                last_changed_agent_name = AgentName,
                last_changed_time = Now,
                definition = Str(3)
            });
            Out("Id", id);
            return ok;
        }

        /// <summary>
        /// 1 report_id, 2 gui_description, 3 global (1/0), 4 definition. Global reports need the
        /// right to modify statistics reports; a published one stays global.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportTailoredChange3()
        {
            XElement report = Tailored(Int(1));
            bool global = Int(3) == 1;
            if (report == null)
                return TailoredReportDoesNotExist;
            if ((string)report.Attribute("builtin") == "1")
                return ReportIsBuiltin;
            if ((global || (string)report.Attribute("global") == "1") && !CanModifyStatReport())
                return UserNotAuthorizedToChangeReport;
            if (!global && Publications(report).Any())
                return ReportIsPublished;
            StoredProcedureReturnStatus status = CheckTailored(Int(1).ToString(), Str(2), global, Str(4));
            if (status != ok)
                return status;

            report.SetAttributeValue("gui_description", Str(2));
            report.SetAttributeValue("global", global ? "1" : "0");
            report.SetAttributeValue("definition", Str(4));
            report.SetAttributeValue("last_changed_agent_name", AgentName);
            report.SetAttributeValue("last_changed_time", Now);
            return ok;
        }

        /// <summary>
        /// 1 report_id. A report a job uses or that is published is kept.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportTailoredDel()
        {
            XElement report = Tailored(Int(1));
            if (report == null)
                return TailoredReportDoesNotExist;
            if ((string)report.Attribute("builtin") == "1")
                return ReportIsBuiltin;
            if ((string)report.Attribute("global") == "1" && !CanModifyStatReport())
                return UserNotAuthorizedToChangeReport;
            if (Rows("job", "report_id", Int(1).ToString()).Any())
                return ReportIsUsedInScheduledJob;
            if (Publications(report).Any())
                return ReportIsPublished;

            report.Remove();
            Rows("agent_report_list", "report_id", Int(1).ToString()).Remove();
            return ok;
        }

        /// <summary>
        /// 1 report_id, 2 orgarea_name.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportPublicationAdd()
        {
            XElement report = Tailored(Int(1));
            if (report == null)
                return ReportDoesNotExist;
            if ((string)report.Attribute("global") != "1")
                return ReportNotGlobal;
            if (!CanModifyStatReport())
                return UserNotAuthorizedToPublish;
            if (!Rows("orgarea", "orgarea_name", Str(2)).Any())
                return OrgAreaDoesNotExist;
            if (Publications(report).Any(p => (string)p.Attribute("orgarea_name") == Str(2)))
                return ReportAlreadyPublished;

            Insert("report_publication", new { report_id = Int(1), orgarea_name = Str(2) });
            return ok;
        }

        /// <summary>
        /// 1 report_id, 2 orgarea_name.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportPublicationDel()
        {
            XElement report = Tailored(Int(1));
            if (report == null)
                return ReportDoesNotExist;
            if (!CanModifyStatReport())
                return UserNotAuthorizedToPublish;
            XElement publication = Publications(report).FirstOrDefault(p => (string)p.Attribute("orgarea_name") == Str(2));
            if (publication == null)
                return ReportNotPublished;

            publication.Remove();
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus ReportListGet()
        {
            foreach (XElement entry in Rows("agent_report_list", "agent_name", AgentName).OrderBy(e => (int)e.Attribute("position")))
                Row(entry, "list_type", "report_id", "position");
            return ok;
        }

        /// <summary>
        /// 1 list_type (favorite or latest), 2 the report ids in order, joined by ",".
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportListSave()
        {
            Rows("agent_report_list", "agent_name", AgentName).Where(e => (string)e.Attribute("list_type") == Str(1)).Remove();
            int position = 1;
            foreach (string id in Split(Str(2), ','))
                Insert("agent_report_list", new { agent_name = AgentName, list_type = Str(1), report_id = id, position = position++ });
            return ok;
        }

        /// <summary>
        /// 1 unit procedure, 2 period (a token or "from-to" range of the unit; "" for current,
        /// which is today), 3 org area gui description (collections of sub areas: only its rows),
        /// 4 area list, 5 errand list ("~" joined, "\" escaped; "" or " " filter nothing),
        /// 6 language. The collection's day rows in the period, of the org areas the user may see,
        /// summed per the values of the dimensional columns. The header row holds the collection's
        /// terms for the unit.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus StatRptDispatcherI()
        {
            XElement unit = StatUnit(Str(1));
            if (unit == null)
                return StatCollectionDoesNotExist;
            XElement collection = Rows("stat_collection", "collection_id", (string)unit.Attribute("collection_id")).First();
            TimeUnit timeUnit = DatabaseCache.TimeUnits.Get((string)unit.Attribute("time_unit"));

            int first, last;
            if (timeUnit == DatabaseCache.TimeUnits.Current)
                first = last = UnitKey(DatabaseCache.TimeUnits.Day, DateTime.Today);
            else
            {
                try
                {
                    new AbsoluteTimePeriod(timeUnit, Str(2));
                    string[] ends = Str(2).Split('-');
                    first = int.Parse(ends[0].Trim(), CultureInfo.InvariantCulture);
                    last = int.Parse(ends[ends.Length - 1].Trim(), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return PeriodListIncorrect;
                }
            }
            TimeUnit factUnit = timeUnit == DatabaseCache.TimeUnits.Current ? DatabaseCache.TimeUnits.Day : timeUnit;

            List<XElement> terms = UnitTerms(unit);
            List<string> columns = terms.Select(t => (string)t.Attribute("term_name")).ToList();
            List<string> dimensions = terms.Where(t => (string)t.Attribute("dimensional") == "1").Select(t => (string)t.Attribute("term_name")).ToList();

            HashSet<string> visibleOrgAreas = VisibleOrgAreas();
            bool orgAreaCollection = (string)collection.Attribute("org_area_collection") == "1";
            List<string> areas = TildeList(Str(4));
            List<string> errands = TildeList(Str(5));

            IEnumerable<XElement> facts = Rows("stat_fact", "collection_id", (string)collection.Attribute("collection_id"))
                .Where(f =>
                {
                    int key = UnitKey(factUnit, DateTime.ParseExact((string)f.Attribute("date"), "yyyyMMdd", CultureInfo.InvariantCulture));
                    return key >= first && key <= last;
                })
                .Where(f => visibleOrgAreas.Contains(Column(f, "org_gui_description")))
                .Where(f => Str(3) == "" || Column(f, "org_gui_description") == Str(3))
                .Where(f => areas.Count == 0 || areas.Contains(Column(f, orgAreaCollection ? "org_gui_description" : "subarea_gui_description")))
                .Where(f => errands.Count == 0 || errands.Contains(Column(f, "errand_desc")));

            FlatRow(columns.ToArray());
            foreach (IGrouping<string, XElement> group in facts.GroupBy(f => string.Join("\u0001", dimensions.Select(d => Column(f, d)))))
            {
                List<object> values = new List<object>();
                foreach (XElement term in terms)
                {
                    string name = (string)term.Attribute("term_name");
                    string datatype = (string)term.Attribute("datatype");
                    if (dimensions.Contains(name))
                        values.Add(Column(group.First(), name));
                    else if (datatype == "Int")
                        values.Add(group.Sum(f => int.Parse(Column(f, name) == "" ? "0" : Column(f, name), CultureInfo.InvariantCulture)));
                    else if (datatype == "Double")
                        values.Add(group.Sum(f => double.Parse(Column(f, name) == "" ? "0" : Column(f, name), CultureInfo.InvariantCulture)));
                    else
                        values.Add(Column(group.First(), name));
                }
                FlatRow(values.ToArray());
            }
            return ok;
        }

        /// <summary>
        /// The stat_unit row of a statistics procedure, named in any case; else null.
        /// </summary>
        private XElement StatUnit(string spName)
        {
            return Rows("stat_unit").FirstOrDefault(u => string.Equals(Column(u, "sp_name"), spName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The terms of the unit's collection that have no time unit restriction or the unit's, in
        /// order: the columns of the unit's statistics.
        /// </summary>
        private List<XElement> UnitTerms(XElement unit)
        {
            XElement collection = Rows("stat_collection", "collection_id", Column(unit, "collection_id")).First();
            return Split(Column(collection, "terms"), ',')
                .Select(name => Rows("term", "term_name", name).First())
                .Where(t => Column(t, "time_unit_restriction") == "" || Column(t, "time_unit_restriction") == Column(unit, "time_unit"))
                .ToList();
        }

        /// <summary>
        /// The tailored report of the id if the user sees it, else null.
        /// </summary>
        private XElement Tailored(int id)
        {
            return Rows("report", "report_id", id.ToString()).FirstOrDefault(r => (string)r.Attribute("kind") == "tailored" && Visible(r));
        }

        /// <summary>
        /// A global report, or a personal one of the user.
        /// </summary>
        private bool Visible(XElement report)
        {
            return (string)report.Attribute("global") == "1" || (string)report.Attribute("creator_agent_name") == AgentName;
        }

        private IEnumerable<XElement> Publications(XElement report)
        {
            return Rows("report_publication", "report_id", (string)report.Attribute("report_id"));
        }

        /// <summary>
        /// The name is unique among the global reports (global) or the user's personal ones; the
        /// definition names a collection, one of its units, a layout, grouping terms of the
        /// collection, formula names once each and known formats.
        /// </summary>
        private StoredProcedureReturnStatus CheckTailored(string reportId, string name, bool global, string definition)
        {
            if (Rows("report", "kind", "tailored").Any(r => (string)r.Attribute("report_id") != reportId &&
                    (string)r.Attribute("gui_description") == name &&
                    (global ? (string)r.Attribute("global") == "1"
                            : (string)r.Attribute("global") != "1" && (string)r.Attribute("creator_agent_name") == AgentName)))
                return ReportNameNotUnique;

            XElement root = XElement.Parse(definition);
            XElement collection = Rows("stat_collection", "collection_id", (string)root.Attribute("collection")).FirstOrDefault();
            if (collection == null)
                return StatCollectionDoesNotExist;
            if (!Rows("stat_unit", "collection_id", (string)collection.Attribute("collection_id")).Any(u => (string)u.Attribute("time_unit") == (string)root.Attribute("timeUnit")))
                return TimeUnitNotSupported;
            if (!Rows("layout", "layout_id", (string)root.Attribute("layout")).Any())
                return LayoutDoesNotExist;
            List<string> terms = Split((string)collection.Attribute("terms"), ',');
            if (Split((string)root.Attribute("groupings"), ',').Any(t => !terms.Contains(t)))
                return GroupingTermDoesNotExist;
            IEnumerable<XElement> formulas = root.Elements();
            if (formulas.GroupBy(f => (string)f.Attribute("name")).Any(g => g.Count() > 1))
                return FormulaNameNotUnique;
            if (formulas.Where(f => f.Name == "Simple").Any(f => !Rows("formula_format", "format_name", (string)f.Attribute("format")).Any()))
                return InvalidFormulaFormat;
            return ok;
        }

        /// <summary>
        /// The number of the day (yyyyMMdd), ISO week (yyyyWW) or month (yyyyMM) that holds the
        /// date.
        /// </summary>
        private static int UnitKey(TimeUnit timeUnit, DateTime date)
        {
            if (timeUnit == DatabaseCache.TimeUnits.Week)
            {
                int isoYear = 0;
                int week = Week.GetIso8601WeekOfYear(date, ref isoYear);
                return isoYear * 100 + week;
            }
            if (timeUnit == DatabaseCache.TimeUnits.Month)
                return date.Year * 100 + date.Month;
            return date.Year * 10000 + date.Month * 100 + date.Day;
        }
    }
}
