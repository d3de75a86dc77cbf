// The stand-in for the report server: the stored procedures of named filters, the values a term
// takes (ReportFilterGetValueSet) and the columns of a statistics procedure.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ACE.ReportLib;
using static ACE.ReportLib.StoredProcedureReturnStatus;

namespace ACE.ReportServer
{
    public partial class Procedures
    {
        /// <summary>
        /// 1 org area gui descriptions, 2 sub area gui descriptions ("~" joined, "\" escaped; none
        /// = all the user sees), 3 mode now (current values) or ever (also historic ones), 4 term.
        /// The term's distinct values in those areas, sorted.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterGetValueSet()
        {
            List<string> orgAreas = TildeList(Str(1));
            List<string> subAreas = TildeList(Str(2));
            if (orgAreas.Any(a => !Rows("orgarea", "gui_description", a).Any()))
                return OrgAreaDoesNotExist;
            if (subAreas.Any(a => !Rows("subarea", "gui_description", a).Any()))
                return SubAreaDoesNotExist;
            if (Str(3) != "now" && Str(3) != "ever")
                return FilterModeNotSupported;
            if (!Rows("term", "term_name", Str(4)).Any())
                return TermDoesNotExist;

            HashSet<string> visible = VisibleOrgAreas();
            IEnumerable<string> values = Rows("term_value", "term_name", Str(4))
                .Where(v => visible.Contains(Column(v, "org_gui_description")))
                .Where(v => orgAreas.Count == 0 || orgAreas.Contains(Column(v, "org_gui_description")))
                .Where(v => subAreas.Count == 0 || subAreas.Contains(Column(v, "subarea_gui_description")))
                .Where(v => Str(3) == "ever" || Column(v, "current") == "1")
                .Select(v => Column(v, "value"))
                .Distinct()
                .OrderBy(v => v, StringComparer.Ordinal);
            foreach (string value in values)
                Row(new { value = value });
            return ok;
        }

        /// <summary>
        /// The global filters and the user's personal ones.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterGetAll()
        {
            foreach (XElement filter in Rows("filter").Where(FilterVisible))
            {
                List<string> areas = FilterPublications(filter).Select(p => (string)p.Attribute("orgarea_name")).ToList();
                Row(new
                {
                    filter_id = (int)filter.Attribute("filter_id"),
                    gui_description = (string)filter.Attribute("gui_description"),
                    info_text = (string)filter.Attribute("info_text"),
                    filter_type = (string)filter.Attribute("filter_type"),
                    creator_agent_name = (string)filter.Attribute("creator_agent_name"),
                    create_time = (string)filter.Attribute("create_time"),
                    last_changed_time = (string)filter.Attribute("last_changed_time"),
                    published = areas.Count > 0,
                    value_string = (string)filter.Attribute("value_string"),
                    interval_string = (string)filter.Attribute("interval_string"),
                    published_areas = string.Join(",", areas)
                });
            }
            return ok;
        }

        /// <summary>
        /// 1 gui_description, 2 info_text, 3 filter_type (any NamedFilterType name), 4-11 the value
        /// string in chunks, 12 the interval string; out Id.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterAdd3()
        {
            NamedFilterType type;
            if (!Enum.TryParse(Str(3), out type) || !Enum.IsDefined(typeof(NamedFilterType), type))
                return FilterTypeNotSupported;
            bool global = type == NamedFilterType.global;
            if (global && !CanModifyStatReport())
                return UserNotAuthorizedToConfigureGlobalFilter;
            string values = ValueString(4);
            StoredProcedureReturnStatus status = CheckFilter("", Str(1), global, values, Str(12));
            if (status != ok)
                return status;

            int id = NextId("filter", "filter_id");
            Insert("filter", new
            {
                filter_id = id,
                gui_description = Str(1),
                info_text = Str(2),
                filter_type = global ? "global" : "personal",
                creator_agent_name = AgentName,
                create_time = Now,
                last_changed_time = Now,
                value_string = values,
                interval_string = Str(12)
            });
            Out("Id", id);
            return ok;
        }

        /// <summary>
        /// 1 filter_id, 2 gui_description, 3 info_text, 4-11 the value string in chunks, 12 the
        /// interval string. The type stays.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterChange3()
        {
            XElement filter = NamedFilterRow(Int(1));
            if (filter == null)
                return FilterDoesNotExist;
            bool global = (string)filter.Attribute("filter_type") == "global";
            if (global && !CanModifyStatReport())
                return UserNotAuthorizedToConfigureGlobalFilter;
            string values = ValueString(4);
            StoredProcedureReturnStatus status = CheckFilter(Int(1).ToString(), Str(2), global, values, Str(12));
            if (status != ok)
                return status;

            filter.SetAttributeValue("gui_description", Str(2));
            filter.SetAttributeValue("info_text", Str(3));
            filter.SetAttributeValue("value_string", values);
            filter.SetAttributeValue("interval_string", Str(12));
            filter.SetAttributeValue("last_changed_time", Now);
            return ok;
        }

        /// <summary>
        /// 1 filter_id. A filter a job uses or that is published is kept.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterDel()
        {
            XElement filter = NamedFilterRow(Int(1));
            if (filter == null)
                return FilterDoesNotExist;
            if ((string)filter.Attribute("filter_type") == "global" && !CanModifyStatReport())
                return UserNotAuthorizedToConfigureGlobalFilter;
            if (Rows("job", "filter_id", Int(1).ToString()).Any())
                return FilterIsUsedInScheduledJob;
            if (FilterPublications(filter).Any())
                return FilterIsPublished;

            filter.Remove();
            return ok;
        }

        /// <summary>
        /// 1 filter_id, 2 orgarea_name.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterPublicationAdd()
        {
            XElement filter = NamedFilterRow(Int(1));
            if (filter == null)
                return FilterDoesNotExist;
            if ((string)filter.Attribute("filter_type") != "global")
                return FilterNotGlobal;
            if (!CanModifyStatReport())
                return UserNotAuthorizedToPublish;
            if (!Rows("orgarea", "orgarea_name", Str(2)).Any())
                return OrgAreaDoesNotExist;
            if (FilterPublications(filter).Any(p => (string)p.Attribute("orgarea_name") == Str(2)))
                return FilterAlreadyPublished;

            Insert("filter_publication", new { filter_id = Int(1), orgarea_name = Str(2) });
            return ok;
        }

        /// <summary>
        /// 1 filter_id, 2 orgarea_name.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportFilterPublicationDel()
        {
            XElement filter = NamedFilterRow(Int(1));
            if (filter == null)
                return FilterDoesNotExist;
            if (!CanModifyStatReport())
                return UserNotAuthorizedToPublish;
            XElement publication = FilterPublications(filter).FirstOrDefault(p => (string)p.Attribute("orgarea_name") == Str(2));
            if (publication == null)
                return FilterNotPublished;

            publication.Remove();
            return ok;
        }

        /// <summary>
        /// 1 a statistics procedure of a collection unit: the terms of its collection for the unit,
        /// in order (the header of StatRptDispatcherI).
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportLegacyGetStoredProcColumns()
        {
            XElement unit = StatUnit(Str(1));
            if (unit == null)
                return StatCollectionDoesNotExist;
            foreach (XElement term in UnitTerms(unit))
                Row(term, "term_name");
            return ok;
        }

        /// <summary>
        /// The named filter of the id if the user sees it, else null.
        /// </summary>
        private XElement NamedFilterRow(int id)
        {
            return Rows("filter", "filter_id", id.ToString()).FirstOrDefault(FilterVisible);
        }

        private bool FilterVisible(XElement filter)
        {
            return (string)filter.Attribute("filter_type") == "global" || (string)filter.Attribute("creator_agent_name") == AgentName;
        }

        private IEnumerable<XElement> FilterPublications(XElement filter)
        {
            return Rows("filter_publication", "filter_id", (string)filter.Attribute("filter_id"));
        }

        /// <summary>
        /// The name is unique among the global filters (global) or the user's personal ones, and
        /// the filter holds terms.
        /// </summary>
        private StoredProcedureReturnStatus CheckFilter(string filterId, string name, bool global, string values, string intervals)
        {
            if (Rows("filter").Any(f => (string)f.Attribute("filter_id") != filterId &&
                    (string)f.Attribute("gui_description") == name &&
                    (global ? (string)f.Attribute("filter_type") == "global"
                            : (string)f.Attribute("filter_type") != "global" && (string)f.Attribute("creator_agent_name") == AgentName)))
                return FilterNameNotUnique;
            if (values == "" && intervals == "")
                return FilterEmpty;
            return CheckFilterTerms(values, intervals);
        }

        /// <summary>
        /// The value string (term;v1;v2~term2;v3, "\" escaping "\", "~" and ";") names known terms,
        /// each with values; the interval string holds groups of term~include(1/0)~lower~upper.
        /// </summary>
        private StoredProcedureReturnStatus CheckFilterTerms(string values, string intervals)
        {
            if (values != "")
            {
                foreach (string term in EscapedSplit(values, '~'))
                {
                    List<string> parts = EscapedSplit(term, ';');
                    if (!Rows("term", "term_name", parts[0]).Any())
                        return TermDoesNotExist;
                    if (parts.Count < 2)
                        return FilterValueListIncorrect;
                }
            }
            if (intervals != "")
            {
                string[] fields = intervals.Split('~');
                if (fields.Length % 4 != 0)
                    return FilterIntervalListIncorrect;
                for (int i = 0; i < fields.Length; i += 4)
                {
                    if (!Rows("term", "term_name", fields[i]).Any())
                        return TermDoesNotExist;
                    if (fields[i + 1] != "0" && fields[i + 1] != "1")
                        return FilterIntervalListIncorrect;
                }
            }
            return ok;
        }
    }
}
