// The stand-in for the report server: the stored procedures of scheduled jobs and their log. It
// runs no job: a manual start only marks the job pending and writes a log row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ACE.ReportLib;
using static ACE.ReportLib.StoredProcedureReturnStatus;

namespace ACE.ReportServer
{
    public partial class Procedures
    {
        /// <summary>
        /// The jobs of the org areas the user reaches and the user's own; the row ReportJob reads
        /// plus report_id, filter_id (0 = none or inline) and the filter's value and interval
        /// strings (those of the named filter when it has one).
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobGetAll()
        {
            HashSet<string> areas = new HashSet<string>(Rows("area_access", "agent_name", AgentName).Select(a => (string)a.Attribute("orgarea_name")));
            foreach (XElement job in Rows("job").Where(j => areas.Contains(Column(j, "agent_orgarea_name")) || Column(j, "creator_agent_name") == AgentName))
            {
                XElement creator = AgentRow(Column(job, "creator_agent_name"));
                XElement changer = AgentRow(Column(job, "last_changed_agent_name"));
                XElement orgArea = Rows("orgarea", "orgarea_name", Column(job, "agent_orgarea_name")).FirstOrDefault();
                XElement filter = Rows("filter", "filter_id", Column(job, "filter_id")).FirstOrDefault();
                Row(new
                {
                    job_id = (int)job.Attribute("job_id"),
                    job_gui_description = Column(job, "job_gui_description"),
                    create_time = Column(job, "create_time"),
                    last_changed_time = Column(job, "last_changed_time"),
                    creator_agent_name = Column(job, "creator_agent_name"),
                    creator_first_name = creator == null ? "" : Column(creator, "first_name"),
                    creator_last_name = creator == null ? "" : Column(creator, "last_name"),
                    last_changed_agent_name = Column(job, "last_changed_agent_name"),
                    last_changed_first_name = changer == null ? "" : Column(changer, "first_name"),
                    last_changed_last_name = changer == null ? "" : Column(changer, "last_name"),
                    agent_orgarea_name = Column(job, "agent_orgarea_name"),
                    agent_orgarea_gui_desc = orgArea == null ? "" : Column(orgArea, "gui_description"),
                    time_unit = Column(job, "time_unit"),
                    input_interval = Column(job, "input_interval"),
                    comment = Column(job, "comment"),
                    langname = Column(job, "langname"),
                    output_type = Column(job, "output_type"),
                    output_format = Column(job, "output_format"),
                    output_file_dir_type = Column(job, "output_file_dir_type"),
                    output_file_dir_name = Column(job, "output_file_dir_name"),
                    output_file_name = Column(job, "output_file_name"),
                    output_email_to_list = Column(job, "output_email_to_list"),
                    output_email_body_text = Column(job, "output_email_body_text"),
                    schedule_enabled = (int)job.Attribute("schedule_enabled"),
                    manual_start_pending = (int)job.Attribute("manual_start_pending"),
                    in_progress = (int)job.Attribute("in_progress"),
                    next_start_time = Column(job, "next_start_time"),
                    last_stop_time = Column(job, "last_stop_time"),
                    job_status = (int)job.Attribute("job_status"),
                    schedule_repetition_type = Column(job, "schedule_repetition_type"),
                    schedule_start_date = Column(job, "schedule_start_date"),
                    schedule_start_time = Column(job, "schedule_start_time"),
                    schedule_day_repetition = (int)job.Attribute("schedule_day_repetition"),
                    schedule_stop_date = Column(job, "schedule_stop_date"),
                    schedule_stop_time = Column(job, "schedule_stop_time"),
                    schedule_day_type = Column(job, "schedule_day_type"),
                    schedule_day_value = Column(job, "schedule_day_value"),
                    report_id = (int)job.Attribute("report_id"),
                    filter_id = (int)job.Attribute("filter_id"),
                    filter_value_string = filter == null ? Column(job, "filter_value_string") : Column(filter, "value_string"),
                    filter_interval_string = filter == null ? Column(job, "filter_interval_string") : Column(filter, "interval_string")
                });
            }
            return ok;
        }

        /// <summary>
        /// The 33 parameters ReportJob.AddToDb sends; out Id and agent_orgarea_gui_desc. The
        /// creator is the user, the job belongs to the user's org area.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobAdd3()
        {
            StoredProcedureReturnStatus status = CheckJob("", 0);
            if (status != ok)
                return status;

            int id = NextId("job", "job_id");
            XElement job = Insert("job", new
            {
                job_id = id,
                create_time = Now,
                creator_agent_name = AgentName,
                agent_orgarea_name = Column(Agent, "orgarea_name"),
                in_progress = 0,
                manual_start_pending = 0,
                last_stop_time = "",
                job_status = 1
            });
            SetJob(job, 0);
            Out("Id", id);
            Out("agent_orgarea_gui_desc", Column(Rows("orgarea", "orgarea_name", Column(Agent, "orgarea_name")).First(), "gui_description"));
            return ok;
        }

        /// <summary>
        /// 1 job_id, 2-34 the parameters of RptSrvJobAdd3, 35 the owner (creator_agent_name). A new
        /// owner must be one of RptSrvJobValidOwners for the job's filter; the job then belongs to
        /// the owner's org area.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobChange3()
        {
            XElement job = JobRow(Int(1));
            if (job == null)
                return JobDoesNotExist;
            if (Column(job, "in_progress") == "1")
                return JobIsInProgress;
            StoredProcedureReturnStatus status = CheckJob(Int(1).ToString(), 1);
            if (status != ok)
                return status;

            if (Str(35) != Column(job, "creator_agent_name"))
            {
                XElement filter = Int(5) == 0 ? null : Rows("filter", "filter_id", Int(5).ToString()).First();
                string values = filter == null ? ValueString(6) : Column(filter, "value_string");
                XElement owner = ValidOwners(FilterOrgAreas(values)).FirstOrDefault(a => Column(a, "agent_name") == Str(35));
                if (owner == null)
                    return UserDoesNotExist;
                job.SetAttributeValue("creator_agent_name", Str(35));
                job.SetAttributeValue("agent_orgarea_name", Column(owner, "orgarea_name"));
            }
            SetJob(job, 1);
            return ok;
        }

        /// <summary>
        /// 1 job_id. Its log stays.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobDel()
        {
            XElement job = JobRow(Int(1));
            if (job == null)
                return JobDoesNotExist;
            if (Column(job, "in_progress") == "1")
                return JobIsInProgress;

            job.Remove();
            return ok;
        }

        /// <summary>
        /// 1 job_id, 2 enabled (1/0), 3 next start time (DB date-time or "").
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobEnableSchedule()
        {
            XElement job = JobRow(Int(1));
            if (job == null)
                return JobDoesNotExist;
            if (Str(3) != "" && !IsDate(Str(3), "yyyyMMdd HH:mm:ss"))
                return JobIncorrectSchedule;

            job.SetAttributeValue("schedule_enabled", Int(2) == 1 ? "1" : "0");
            job.SetAttributeValue("next_start_time", Str(3));
            return ok;
        }

        /// <summary>
        /// 1 job_id: marks the job pending and logs the start.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobStartManual()
        {
            XElement job = JobRow(Int(1));
            if (job == null)
                return JobDoesNotExist;
            if (Column(job, "in_progress") == "1")
                return JobIsInProgress;

            job.SetAttributeValue("manual_start_pending", "1");
            Insert("job_log", new
            {
                id = NextId("job_log", "id"),
                job_id = Int(1),
                job_gui_description = Column(job, "job_gui_description"),
                event_type = JobLogEventType.manualStart.ToString(),
                event_time = Now,
                job_status = 1,
                event_text = "Manual start",
                agent_name = AgentName
            });
            return ok;
        }

        /// <summary>
        /// 1 job_id, 2 event_type, 3 job_status 1/0, 4 event_text: a row of the job's log, written by
        /// the batch run. A started run is in progress; a finished or failed one ends it.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvLogAdd()
        {
            XElement job = JobRow(Int(1));
            if (job == null)
                return JobDoesNotExist;
            JobLogEventType eventType;
            if (!Enum.TryParse(Str(2), out eventType))
                return OtherError;

            Insert("job_log", new
            {
                id = NextId("job_log", "id"),
                job_id = Int(1),
                job_gui_description = Column(job, "job_gui_description"),
                event_type = eventType.ToString(),
                event_time = Now,
                job_status = Int(3),
                event_text = Str(4),
                agent_name = AgentName
            });
            if (eventType == JobLogEventType.started)
            {
                job.SetAttributeValue("in_progress", "1");
                job.SetAttributeValue("manual_start_pending", "0");
            }
            else if (eventType != JobLogEventType.manualStart)
            {
                job.SetAttributeValue("in_progress", "0");
                job.SetAttributeValue("last_stop_time", Now);
                job.SetAttributeValue("job_status", Int(3).ToString());
            }
            return ok;
        }

        /// <summary>
        /// 1 job_id, 2 org area gui descriptions ("~" joined, "\" escaped): the agents with a
        /// statistics user that reach every one of the areas.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvJobValidOwners()
        {
            if (JobRow(Int(1)) == null)
                return JobDoesNotExist;
            List<string> orgAreas = TildeList(Str(2));
            if (orgAreas.Any(a => !Rows("orgarea", "gui_description", a).Any()))
                return OrgAreaDoesNotExist;

            foreach (XElement agent in ValidOwners(orgAreas))
            {
                XElement orgArea = Rows("orgarea", "orgarea_name", Column(agent, "orgarea_name")).First();
                Row(new
                {
                    agent_name = Column(agent, "agent_name"),
                    first_name = Column(agent, "first_name"),
                    last_name = Column(agent, "last_name"),
                    orgarea_name = Column(agent, "orgarea_name"),
                    orgarea_gui_desc = Column(orgArea, "gui_description")
                });
            }
            return ok;
        }

        /// <summary>
        /// 1 job gui description ("" = every job), 2 first and 3 last date (yyyyMMdd, "" = open):
        /// the log rows, newest first.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus RptSrvLogGet()
        {
            if ((Str(2) != "" && !IsDate(Str(2), "yyyyMMdd")) || (Str(3) != "" && !IsDate(Str(3), "yyyyMMdd")))
                return InvalidDateFormat;
            IEnumerable<XElement> log = Rows("job_log").Where(l => Str(1) == "" || Column(l, "job_gui_description") == Str(1));
            if (Str(1) != "" && !log.Any() && !Rows("job", "job_gui_description", Str(1)).Any())
                return JobDoesNotExist;

            foreach (XElement entry in log
                .Where(l => Str(2) == "" || string.CompareOrdinal(Column(l, "event_time").Substring(0, 8), Str(2)) >= 0)
                .Where(l => Str(3) == "" || string.CompareOrdinal(Column(l, "event_time").Substring(0, 8), Str(3)) <= 0)
                .OrderByDescending(l => Column(l, "event_time")).ThenByDescending(l => (int)l.Attribute("id")))
                Row(entry, "event_type", "event_time", "job_status", "event_text", "job_gui_description", "agent_name");
            return ok;
        }

        /// <summary>
        /// The job of the id, else null.
        /// </summary>
        private XElement JobRow(int id)
        {
            return Rows("job", "job_id", id.ToString()).FirstOrDefault();
        }

        private XElement AgentRow(string agentName)
        {
            return Rows("agent", "agent_name", agentName).FirstOrDefault();
        }

        /// <summary>
        /// Agents with a statistics user that reach every one of the org areas (gui descriptions).
        /// </summary>
        private IEnumerable<XElement> ValidOwners(List<string> orgAreaGuiDescs)
        {
            List<string> names = orgAreaGuiDescs.Select(g => Column(Rows("orgarea", "gui_description", g).First(), "orgarea_name")).ToList();
            return Rows("agent").Where(a => Column(a, "has_stat_user") == "1" &&
                names.All(n => Rows("area_access", "agent_name", Column(a, "agent_name")).Any(x => Column(x, "orgarea_name") == n)));
        }

        /// <summary>
        /// The org_gui_description values of a filter value string.
        /// </summary>
        private static List<string> FilterOrgAreas(string values)
        {
            List<string> orgAreas = new List<string>();
            if (values == "")
                return orgAreas;
            foreach (string term in EscapedSplit(values, '~'))
            {
                List<string> parts = EscapedSplit(term, ';');
                if (parts[0] == "org_gui_description")
                    orgAreas.AddRange(parts.Skip(1).Select(Unescaped));
            }
            return orgAreas;
        }

        private static bool IsDate(string text, string format)
        {
            DateTime date;
            return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// Checks the Add3 parameters, which start after o parameters.
        /// </summary>
        private StoredProcedureReturnStatus CheckJob(string jobId, int o)
        {
            if (Str(o + 1).Trim() == "" || Rows("job", "job_gui_description", Str(o + 1)).Any(j => Column(j, "job_id") != jobId))
                return JobNameNotUnique;

            XElement report = Rows("report", "report_id", Int(o + 2).ToString())
                .FirstOrDefault(r => Column(r, "kind") == "standard" || Visible(r));
            if (report == null)
                return ReportDoesNotExist;
            TimeUnit timeUnit = DatabaseCache.TimeUnits.Get(Str(o + 3));
            if (timeUnit == null)
                return TimeUnitNotSupported;
            if (Int(o + 4) != 0 && NamedFilterRow(Int(o + 4)) == null)
                return FilterDoesNotExist;
            StoredProcedureReturnStatus status = CheckFilterTerms(ValueString(o + 5), Str(o + 13));
            if (status != ok)
                return status;
            if (Str(o + 14) != "now" && Str(o + 14) != "previous")
            {
                try
                {
                    new AbsoluteTimePeriod(timeUnit, Str(o + 14));
                }
                catch (Exception)
                {
                    return PeriodListIncorrect;
                }
            }
            if (!new[] { "swedish", "english", "finnish" }.Contains(Str(o + 16)))
                return LanguageNotSupported;

            ReportExportType type;
            ReportExportFormat format;
            ReportExportFileDirType dirType;
            if (!Enum.TryParse(Str(o + 17), out type) || !Enum.TryParse(Str(o + 18), out format) ||
                (type == ReportExportType.file && !Enum.TryParse(Str(o + 19), out dirType)))
                return JobIncorrectOutputParams;

            ScheduleRepetitionType repetition;
            if (!Enum.TryParse(Str(o + 27), out repetition))
                return JobIncorrectSchedule;
            if (repetition != ScheduleRepetitionType.manual)
            {
                if (!IsDate(Str(o + 25), "yyyyMMdd") || !IsDate(Str(o + 26), "HH:mm"))
                    return JobIncorrectSchedule;
            }
            if (repetition == ScheduleRepetitionType.repeat)
            {
                ScheduleDayTypeEnum dayType;
                if (!Enum.TryParse(Str(o + 28), out dayType) || Int(o + 30) < 0 ||
                    (Int(o + 30) > 0 && !IsDate(Str(o + 32), "HH:mm")) ||
                    (Str(o + 31) != "" && !IsDate(Str(o + 31), "yyyyMMdd")))
                    return JobIncorrectSchedule;
                try
                {
                    if (dayType == ScheduleDayTypeEnum.weekDays)
                        new WeekDaysScheduleDayType(Str(o + 29));
                    else if (dayType == ScheduleDayTypeEnum.numberedDays)
                        new NumberedDaysScheduleDayType(Str(o + 29));
                }
                catch (Exception)
                {
                    return JobIncorrectSchedule;
                }
            }
            if (Str(o + 33) != "" && !IsDate(Str(o + 33), "yyyyMMdd HH:mm:ss"))
                return JobIncorrectSchedule;
            return ok;
        }

        /// <summary>
        /// Writes the Add3 parameters, which start after o parameters, into the job; the user made
        /// the change.
        /// </summary>
        private void SetJob(XElement job, int o)
        {
            string[] columns =
            {
                "job_gui_description", "report_id", "time_unit", "filter_id", null, null, null, null, null, null, null, null,
                "filter_interval_string", "input_interval", "comment", "langname", "output_type", "output_format",
                "output_file_dir_type", "output_file_dir_name", "output_file_name", "output_email_to_list",
                "output_email_body_text", "schedule_enabled", "schedule_start_date", "schedule_start_time",
                "schedule_repetition_type", "schedule_day_type", "schedule_day_value", "schedule_day_repetition",
                "schedule_stop_date", "schedule_stop_time", "next_start_time"
            };
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i] != null)
                    job.SetAttributeValue(columns[i], Str(o + 1 + i));
            }
            job.SetAttributeValue("filter_value_string", ValueString(o + 5));
            job.SetAttributeValue("last_changed_agent_name", AgentName);
            job.SetAttributeValue("last_changed_time", Now);
        }
    }
}
