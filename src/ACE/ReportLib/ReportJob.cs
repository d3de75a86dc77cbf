/*
 * Represents a scheduled report job that is read from a database row, edited as a clone and
 * written back through stored procedures. The parameterless constructor fills defaults and takes
 * the current ReportUser as creator, while the row constructor decodes text columns into a time
 * period, an export parameters object and one of three schedule kinds. Clone and CopyFields
 * produce an editable copy linked to its source, SameContent compares the fields that matter for
 * saving, and Complete says whether the job holds enough data to be stored. AddToDb, ChangeInDb
 * and DelInDb send a fixed positional parameter list to the job stored procedures and log each
 * action, and the cache hooks add or remove the job in DbPort.DbCache.AllJobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACE.CGCommon;
using ACE.ReportProtocol;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// Report job built on CGObject; the id and GuiName come through the base constructor, and the
    /// base class's persistence and cache hooks are overridden at the end of this class.
    /// </summary>
    public class ReportJob : CGObject
    {
        /// <summary>
        /// Set by both constructors, by CopyFields and by AddToDb; the private setter keeps outside
        /// code from changing it.
        /// </summary>
        public DateTime CreateTime { get; private set; }
        /// <summary>
        /// Updated by ChangeInDb after a successful change call, so it tracks the last save made
        /// through this class.
        /// </summary>
        public DateTime LastChangedTime{ get; private set; }
        public string CreatorAgentName { get; set; }
        public string CreatorAgentFirstName { get; set; }
        public string CreatorAgentLastName { get; set; }
        /// <summary>
        /// Joins first and last name with one space; for first name "A" and last name "B" it yields
        /// "A B", and with both empty it yields a single space.
        /// </summary>
        public string CreatorFirstLastName { get { return CreatorAgentFirstName + " " + CreatorAgentLastName; } }
        public string LastChangedAgentName { get; set; }
        public string LastChangedAgentFirstName { get; set; }
        public string LastChangedAgentLastName { get; set; }
        /// <summary>
        /// For a new job this is the current user's org area; AgentOrgAreaGuiDesc starts empty and
        /// is filled from the stored procedure's out parameter in AddToDb.
        /// </summary>
        public string OrgAreaName { get; set; }
        public string AgentOrgAreaGuiDesc { get; set; }
        public Report Report { get; set; }
        public TimeUnit TimeUnit { get; set; }
        public Filter Filter { get; set; }
        public TimePeriod TimePeriod { get; set; }
        public string Comment { get; set; }
        public string LangName { get; set; }
        public ExportParameters ExportParameters { get; set; }
        public Schedule Schedule { get; set; }
        /// <summary>
        /// Null when the row had an empty last_stop_time, and also for a new job, which has never
        /// run.
        /// </summary>
        public DateTime? LastRun { get; private set; }
        /// <summary>
        /// Read from the job_status column; a new job starts as true so it is not shown as failed
        /// before any run.
        /// </summary>
        public bool LastRunOk { get; private set; }

        /// <summary>
        /// Builds a new unsaved job with an empty base id and name, stamped with the current user
        /// as both creator and last changer.
        /// </summary>
        public ReportJob()
            : base("","")
        {
            CreateTime = DateTime.Now;
            LastChangedTime = DateTime.Now;
            CreatorAgentName = ReportUser.CurrentUser.UserName;
            CreatorAgentFirstName = ReportUser.CurrentUser.FirstName;
            CreatorAgentLastName = ReportUser.CurrentUser.LastName;
            LastChangedAgentName = ReportUser.CurrentUser.UserName;
            LastChangedAgentFirstName = ReportUser.CurrentUser.FirstName;
            LastChangedAgentLastName = ReportUser.CurrentUser.LastName;
            OrgAreaName = ReportUser.CurrentUser.OrgAreaName;
            AgentOrgAreaGuiDesc = "";
            Report = null;
            // TimeUnit must be assigned before the next line, because the default
            // PreviousTimePeriod is built from it.
            TimeUnit = DatabaseCache.TimeUnits.Day;
            Filter = null;
            TimePeriod = new PreviousTimePeriod(TimeUnit);
            Comment = "";
            LangName = ReportUser.CurrentUser.LangName;
            // A new job defaults to email export with no recipients, so Complete stays false until
            // EmailToList is filled in.
            ExportParameters = new EmailExportParameters();
            Schedule = new RepeatSchedule();
            LastRun = null;
            // A new job has no run yet, so it reports the last run as OK rather than failed.
            LastRunOk = true;
        }

        /// <summary>
        /// Loads a saved job from one result row, reading each field by column name; base receives
        /// job_id as an int and job_gui_description as the GUI name.
        /// </summary>
        public ReportJob(KeyValueList dbRow) : base(dbRow["job_id"].ToInt(), dbRow["job_gui_description"].ToString())
        {
            CreateTime = CGDateTime.DbDateTimeToDateTime(dbRow["create_time"].ToString());
            LastChangedTime = CGDateTime.DbDateTimeToDateTime(dbRow["last_changed_time"].ToString());
            CreatorAgentName = dbRow["creator_agent_name"].ToString();
            CreatorAgentFirstName = dbRow["creator_first_name"].ToString();
            CreatorAgentLastName = dbRow["creator_last_name"].ToString();
            LastChangedAgentName = dbRow["last_changed_agent_name"].ToString();
            LastChangedAgentFirstName = dbRow["last_changed_first_name"].ToString();
            LastChangedAgentLastName = dbRow["last_changed_last_name"].ToString();
            OrgAreaName = dbRow["agent_orgarea_name"].ToString();
            AgentOrgAreaGuiDesc = dbRow["agent_orgarea_gui_desc"].ToString();
            // The row gives no Report or Filter object here, so both stay null and Complete
            // returns false until Report is set.
            Report = null;
            // Looked up before the switch below, because every TimePeriod kind is built from this
            // TimeUnit.
            TimeUnit = DatabaseCache.TimeUnits.Get(dbRow["time_unit"].ToString());
            Filter = null;

            // "now" and "previous" pick relative periods; any other text, including an empty
            // string, is handed as is to AbsoluteTimePeriod to interpret.
            switch (dbRow["input_interval"].ToString())
            {
                case "now":
                    TimePeriod = new NowTimePeriod(TimeUnit);
                    break;
                case "previous":
                    TimePeriod = new PreviousTimePeriod(TimeUnit);
                    break;
                default:
                    TimePeriod = new AbsoluteTimePeriod(TimeUnit, dbRow["input_interval"].ToString());
                    break;
            }

            Comment = dbRow["comment"].ToString();
            LangName = dbRow["langname"].ToString();

            // Enum.Parse throws ArgumentException when the text matches no member name; a parsed
            // value that is neither file nor email reaches the default branch and throws
            // ArgumentOutOfRangeException.
            switch ((ReportExportType) Enum.Parse(typeof (ReportExportType), dbRow["output_type"].ToString()))
            {
                case ReportExportType.file:
                    FileExportParameters fileExportParameters = new FileExportParameters();
                    // Directory type is parsed from its enum name like the format; directory and
                    // file names are taken as plain text.
                    fileExportParameters.Format = (ReportExportFormat)Enum.Parse(typeof (ReportExportFormat), dbRow["output_format"].ToString());
                    fileExportParameters.FileDirType = (ReportExportFileDirType)Enum.Parse(typeof (ReportExportFileDirType), dbRow["output_file_dir_type"].ToString());
                    fileExportParameters.FileDirName = dbRow["output_file_dir_name"].ToString();
                    fileExportParameters.FileName = dbRow["output_file_name"].ToString();
                    ExportParameters = fileExportParameters;
                    break;
                case ReportExportType.email:
                    EmailExportParameters emailExportParameters = new EmailExportParameters();
                    // The email branch reads the same output_format column as the file branch, so
                    // both export kinds share one stored format.
                    emailExportParameters.Format = (ReportExportFormat)Enum.Parse(typeof(ReportExportFormat), dbRow["output_format"].ToString());
                    emailExportParameters.EmailToList = dbRow["output_email_to_list"].ToString();
                    emailExportParameters.EmailBodyText = dbRow["output_email_body_text"].ToString();
                    ExportParameters = emailExportParameters;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // These state values are read once and passed unchanged into whichever schedule kind
            // is built below.
            bool scheduleEnabled = dbRow["schedule_enabled"].ToBool();
            bool manualStartPending = dbRow["manual_start_pending"].ToBool();
            bool inProgress = dbRow["in_progress"].ToBool();
            // An empty next_start_time column means no next start is planned and maps to null
            // instead of being parsed.
            DateTime? nextStartTime = dbRow["next_start_time"].ToString() == "" ? null : (DateTime?)CGDateTime.DbDateTimeToDateTime(dbRow["next_start_time"].ToString());

            // Same empty-string rule as nextStartTime: no stop time recorded means LastRun stays
            // null.
            LastRun = dbRow["last_stop_time"].ToString() == "" ? null : (DateTime?)CGDateTime.DbDateTimeToDateTime(dbRow["last_stop_time"].ToString());
            LastRunOk = dbRow["job_status"].ToBool();
            
            // The repetition type selects the schedule class; an unknown name makes Enum.Parse
            // throw, and an unhandled value throws ArgumentOutOfRangeException.
            switch ((ScheduleRepetitionType)Enum.Parse(typeof(ScheduleRepetitionType), dbRow["schedule_repetition_type"].ToString()))
            {
                // A manual schedule carries only the shared state values; the start, stop and day
                // columns are not read.
                case ScheduleRepetitionType.manual:
                    Schedule = new ManualSchedule() 
                    {
                        ScheduleEnabled = scheduleEnabled,
                        ManualStartPending = manualStartPending,
                        InProgress = inProgress,
                        NextStartTime = nextStartTime
                    };
                    break;
                
                // A run-once schedule adds a start date and a start time of day; stop and day-type
                // columns are ignored.
                case ScheduleRepetitionType.runOnce:
                    RunOnceSchedule runOnceSchedule = new RunOnceSchedule()
                    {
                        ScheduleEnabled = scheduleEnabled,
                        ManualStartPending = manualStartPending,
                        InProgress = inProgress,
                        NextStartTime = nextStartTime,
                        FirstDate = CGDateTime.DbShortDateToDateTime(dbRow["schedule_start_date"].ToString()),
                        StartTimeInDay = CGDateTime.DbTimeToDateTime(dbRow["schedule_start_time"].ToString())
                    };
                    Schedule = runOnceSchedule;
                    break;
                
                // A repeat schedule reads a start date and time, a repetition count and an
                // optional stop date and stop time.
                case ScheduleRepetitionType.repeat:
                    DateTime firstDate = CGDateTime.DbShortDateToDateTime(dbRow["schedule_start_date"].ToString());
                    DateTime startTimeInDay = CGDateTime.DbTimeToDateTime(dbRow["schedule_start_time"].ToString());
                    int dayRepetition = dbRow["schedule_day_repetition"].ToInt();
                    // Empty stop date or stop time columns become null, leaving the repeat
                    // schedule without that end bound.
                    DateTime? lastDate = dbRow["schedule_stop_date"].ToString() == "" ? null : (DateTime?)CGDateTime.DbShortDateToDateTime(dbRow["schedule_stop_date"].ToString());
                    DateTime? stopTimeInDay = dbRow["schedule_stop_time"].ToString() == "" ? null : (DateTime?)CGDateTime.DbTimeToDateTime(dbRow["schedule_stop_time"].ToString());
                    ScheduleDayType scheduleDayType;
                    // The day type decides how schedule_day_value is read; daily ignores it,
                    // numbered days and weekdays hand the raw text to their own constructors.
                    switch ((ScheduleDayTypeEnum) Enum.Parse(typeof (ScheduleDayTypeEnum), dbRow["schedule_day_type"].ToString()))
                    {
                        case ScheduleDayTypeEnum.daily:
                            scheduleDayType = new DailyScheduleDayType();
                            break;
                        case ScheduleDayTypeEnum.numberedDays:
                            scheduleDayType = new NumberedDaysScheduleDayType(dbRow["schedule_day_value"].ToString());
                            break;
                        case ScheduleDayTypeEnum.weekDays:
                            scheduleDayType = new WeekDaysScheduleDayType(dbRow["schedule_day_value"].ToString());
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Arguments are positional: state flags and next start first, then first and
                    // last date, start and stop time, day type and repetition count.
                    Schedule = new RepeatSchedule(scheduleEnabled, manualStartPending, inProgress, nextStartTime, firstDate, lastDate, startTimeInDay, stopTimeInDay, scheduleDayType, dayRepetition);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The parameterless constructor's current-user and default values are all overwritten by
        /// CopyFields, so the copy carries the source's creator and timestamps; Original links the
        /// copy back to the job it came from.
        /// </summary>
        public ReportJob Clone()
        {
            ReportJob newObj = new ReportJob();
            newObj.CopyFields(this);
            newObj.Original = this;
            return newObj;
        }

        /// <summary>
        /// Copies every field from another ReportJob after the base fields; Report and TimeUnit are
        /// assigned directly and so refer to the template's objects.
        /// </summary>
        protected override void CopyFields(CGObject template)
        {
            // The template is assumed to be a ReportJob; its fields are read without a type check.
            ReportJob other = template as ReportJob;
            base.CopyFields(template);
            CreatorAgentName = other.CreatorAgentName;
            CreatorAgentFirstName = other.CreatorAgentFirstName;
            CreatorAgentLastName = other.CreatorAgentLastName;
            CreateTime = other.CreateTime;
            LastChangedAgentName = other.LastChangedAgentName;
            LastChangedAgentFirstName = other.LastChangedAgentFirstName;
            LastChangedAgentLastName = other.LastChangedAgentLastName;
            LastChangedTime = other.LastChangedTime;
            OrgAreaName = other.OrgAreaName;
            AgentOrgAreaGuiDesc = other.AgentOrgAreaGuiDesc;
            Report = other.Report;
            TimeUnit = other.TimeUnit;

            // The condition reduces to "null or a NamedFilter": named filters are shared by
            // reference, while any other filter is replaced by its Clone() result.
            if (other.Filter == null || (other.Filter != null && other.Filter as NamedFilter != null))
                Filter = other.Filter;
            else
                Filter = other.Filter.Clone();


            Comment = other.Comment;
            LangName = other.LangName;

            // Schedule, TimePeriod and ExportParameters take their Clone() results, so the copy is
            // given its own instances of these three objects.
            Schedule = other.Schedule.Clone();
            LastRun = other.LastRun;
            LastRunOk = other.LastRunOk;
            TimePeriod = other.TimePeriod.Clone();
            ExportParameters = other.ExportParameters.Clone();
        }

        /// <summary>
        /// Equal content means the base fields match and every listed job field matches;
        /// timestamps, last-changer names, org area fields and last-run state are not compared.
        /// </summary>
        public override bool SameContent(object obj)
        {
            ReportJob other = obj as ReportJob;
            if (!base.SameContent(other))
                return false;

            // Report and TimeUnit are compared with != rather than by content.
            bool reportDiff = Report != other.Report;
            bool timeUnitDiff = TimeUnit != other.TimeUnit;
            // Filter, schedule, time period and export parameters use two-argument SameContent
            // helpers that receive both sides, the same form used for Filter here.
            bool filterDiff = !CGObject.SameContent(Filter, other.Filter);
            bool langNameDiff = LangName != other.LangName;
            bool scheduleDiff = !Schedule.SameContent(Schedule, other.Schedule);
            bool timePeriodDiff = !TimePeriod.SameContent(TimePeriod, other.TimePeriod);
            bool exportParamDiff = !ACE.ReportLib.ExportParameters.SameContent(ExportParameters, other.ExportParameters);
            bool commentDiff = Comment != other.Comment;
            bool creatorAgentNameDiff = CreatorAgentName != other.CreatorAgentName;

            // Any single difference makes the whole comparison false.
            if (reportDiff ||
                timeUnitDiff ||
                filterDiff ||
                langNameDiff ||
                scheduleDiff ||
                timePeriodDiff ||
                exportParamDiff ||
                commentDiff ||
                creatorAgentNameDiff
                )
                return false;

            return true;
        }

        /// <summary>
        /// True only when the job has a non-blank name, a report, a time unit and a time period,
        /// passes the org-area filter rule, and, if exporting by email, has recipients.
        /// </summary>
        public bool Complete
        {
            get
            {
                if (
                    (string.IsNullOrWhiteSpace(GuiName)) ||
                    (Report == null) ||
                    (TimeUnit == null) ||
                    (TimePeriod == null)
                    )
                    return false;

                // When the report's StatCollection has OrgAreaCollection false, the job needs a
                // filter containing a term whose DbName is "org_gui_description"; with no filter
                // at all it is incomplete.
                if(!Report.StatCollection.OrgAreaCollection)
                {
                    if (Filter == null)
                        return false;
                    if (Filter.FilterTerms.Find(ft => ft.Term.DbName == "org_gui_description") == null)
                        return false;
                }

                // Only email export is checked for a target here; a blank or whitespace-only
                // EmailToList makes the job incomplete, while file export passes this step.
                if (ExportParameters as EmailExportParameters != null && string.IsNullOrWhiteSpace((ExportParameters as EmailExportParameters).EmailToList))
                    return false;

               return true;
            }
        }

        /// <summary>
        /// Creates the job through RptSrvJobAdd3, whose parameters are positional, so every branch
        /// below must add the same number of values in the same order.
        /// </summary>
        protected override void AddToDb()
        {
            // The creator name is taken before the call and only stored on the object after RunSp
            // returns, so an exception from the call leaves these fields as they were.
            string creatorAgentName = ReportUser.CurrentUser.UserName;
            // The schedule's enabled flag is sent as a numeric 1 or 0.
            byte scheduleEnabled = Schedule.ScheduleEnabled ? (byte)1 : (byte)0;
            CallSpMsg msg = new CallSpMsg("RptSrvJobAdd3");
            msg.Params.Add(new Literal(GuiName));
            msg.Params.Add(new Num(Report.Id));
            msg.Params.Add(new Literal(TimeUnit.ToString()));

            // The filter block always adds ten values: a filter id, eight value chunks and an
            // interval string; without a filter the id is 0 and the rest are empty.
            if (Filter == null)
            {
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                // A named filter is sent by its Id alone, with the nine text slots left empty.
                if (Filter as NamedFilter != null)
                {
                    msg.Params.Add(new Num(Filter.Id));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                }
                else
                {
                    // An unnamed filter is sent as id 0 plus its value string and its interval
                    // string.
                    string filterString = Filter.ToValueString();
                    int offset = 0;
                    string s1 = "";
                    string s2 = "";
                    string s3 = "";
                    string s4 = "";
                    string s5 = "";
                    string s6 = "";
                    string s7 = "";
                    string s8 = "";

                    // Each assignSubString call fills one slot from filterString starting at
                    // offset, is given 8000 as its size argument, and returns the offset the next
                    // slot starts from, so the eight calls must stay in this order.
                    offset = ReportLib.Filter.assignSubString(ref s1, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s2, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s3, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s4, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s5, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s6, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s7, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s8, filterString, offset, 8000);

                    msg.Params.Add(new Num(0));
                    msg.Params.Add(new Literal(s1));
                    msg.Params.Add(new Literal(s2));
                    msg.Params.Add(new Literal(s3));
                    msg.Params.Add(new Literal(s4));
                    msg.Params.Add(new Literal(s5));
                    msg.Params.Add(new Literal(s6));
                    msg.Params.Add(new Literal(s7));
                    msg.Params.Add(new Literal(s8));
                    msg.Params.Add(new Literal(Filter.ToIntervalString()));
                }
            }

            // Time period, comment and language are sent as text between the filter and export
            // blocks.
            msg.Params.Add(new Literal(TimePeriod.ToString()));
            msg.Params.Add(new Literal(Comment));
            msg.Params.Add(new Literal(LangName));
            // The export block always adds seven values: type, format, directory type, directory
            // name, file name, recipients and body; the slots of the other export kind are empty.
            if (ExportParameters as FileExportParameters != null)
            {
                FileExportParameters fileExportParameters = ExportParameters as FileExportParameters;
                msg.Params.Add(new Literal(ReportExportType.file.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));
                msg.Params.Add(new Literal(fileExportParameters.FileDirType.ToString()));
                msg.Params.Add(new Literal(fileExportParameters.FileDirName));
                msg.Params.Add(new Literal(fileExportParameters.FileName));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                EmailExportParameters emailExportParameters = ExportParameters as EmailExportParameters;
                msg.Params.Add(new Literal(ReportExportType.email.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(emailExportParameters.EmailToList));
                msg.Params.Add(new Literal(emailExportParameters.EmailBodyText));
            }
            // The enabled flag comes before the schedule block, which always adds nine values:
            // start date, start time, repetition type, day type, day value, day repetition, stop
            // date, stop time and next start.
            msg.Params.Add(new Num(scheduleEnabled));

            // A manual schedule sends only its repetition type, with empty text slots and a day
            // repetition of 0.
            if (Schedule as ManualSchedule != null)
            {
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(ScheduleRepetitionType.manual.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else if (Schedule as RunOnceSchedule != null)
            {
                RunOnceSchedule runOnceSchedule = Schedule as RunOnceSchedule;
                // The next start is computed from the current time when saving; a null result is
                // sent as an empty string.
                DateTime? nextScheduledTime = runOnceSchedule.GetNextScheduledTime(DateTime.Now);
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(runOnceSchedule.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(runOnceSchedule.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.runOnce.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(nextScheduledTime == null ? "" : CGDateTime.DateTimeToDbDateTime((DateTime)nextScheduledTime)));
            }
            else
            {
                RepeatSchedule repeatSchedule = Schedule as RepeatSchedule;
                DateTime? nextScheduledTime = repeatSchedule.GetNextScheduledTime(DateTime.Now);
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(repeatSchedule.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(repeatSchedule.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.repeat.ToString()));
                // Daily repeats send no day value; weekday and numbered-day repeats send their day
                // list as text.
                if (repeatSchedule.DayValue as DailyScheduleDayType != null)
                {
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.daily.ToString()));
                    msg.Params.Add(new Literal(""));
                }
                else if (repeatSchedule.DayValue as WeekDaysScheduleDayType != null)
                {
                    WeekDaysScheduleDayType weekDaysScheduleDayType = repeatSchedule.DayValue as WeekDaysScheduleDayType;
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.weekDays.ToString()));
                    // Weekdays are joined with commas, with no comma before the first; two days
                    // give "X,Y", where each part is that ScheduleWeekDays value's ToString name.
                    System.Text.StringBuilder strb = new System.Text.StringBuilder();
                    int p = 0;
                    foreach (ScheduleWeekDays scheduleWeekDays in weekDaysScheduleDayType.WeekDays)
                    {
                        if (p > 0)
                            strb.Append(",");
                        strb.Append(scheduleWeekDays.ToString());
                        p++;
                    }
                    msg.Params.Add(new Literal(strb.ToString()));
                }
                else
                {
                    NumberedDaysScheduleDayType numberedDaysScheduleDayType =
                        repeatSchedule.DayValue as NumberedDaysScheduleDayType;
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.numberedDays.ToString()));
                    msg.Params.Add(new Literal(numberedDaysScheduleDayType.NumberedDays));
                }
                // Day repetition, optional stop date and stop time, and the next start close the
                // repeat block; null optional values are sent as empty strings.
                msg.Params.Add(new Num(repeatSchedule.DayRepetition));
                msg.Params.Add(new Literal(repeatSchedule.LastDate == null ? "" : CGDateTime.DateTimeToDbShortDate((DateTime)repeatSchedule.LastDate)));
                msg.Params.Add(new Literal(repeatSchedule.StopTimeInDay == null ? "" : CGDateTime.DateTimeToDbTime((DateTime)repeatSchedule.StopTimeInDay)));
                msg.Params.Add(new Literal(nextScheduledTime == null ? "" : CGDateTime.DateTimeToDbDateTime((DateTime)nextScheduledTime)));
            }

            // The procedure returns the new job id and the org area description through these two
            // out parameters, which are read back just after the call.
            msg.AddOutParam("Id", DbType.INT);
            msg.AddOutParam("agent_orgarea_gui_desc", DbType.gui_description_type);
            SpResult result = DbPort.RunSp(msg);
            Id = result["Id"].ToInt();
            AgentOrgAreaGuiDesc = result["agent_orgarea_gui_desc"].ToString();
            CreatorAgentName = creatorAgentName;
            CreateTime = DateTime.Now;
            // The admin log entry is written only after the id and creator fields have been set
            // from the call.
            ReportAdminLog.LogScheduledJobCreate(this);
        }

        /// <summary>
        /// Updates the job through RptSrvJobChange3 with the same parameter layout as AddToDb,
        /// preceded by Id and followed by CreatorAgentName; any change to one layout must be
        /// matched in the other.
        /// </summary>
        protected override void ChangeInDb()
        {
            byte scheduleEnabled = Schedule.ScheduleEnabled ? (byte)1 : (byte)0;
            CallSpMsg msg = new CallSpMsg("RptSrvJobChange3");
            msg.Params.Add(new Num(Id));
            msg.Params.Add(new Literal(GuiName));
            msg.Params.Add(new Num(Report.Id));
            msg.Params.Add(new Literal(TimeUnit.ToString()));
            // Same ten-value filter block as in AddToDb, kept in the same order because the
            // parameters are positional.
            if (Filter == null)
            {
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                if (Filter as NamedFilter != null)
                {
                    msg.Params.Add(new Num(Filter.Id));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                    msg.Params.Add(new Literal(""));
                }
                else
                {
                    string filterString = Filter.ToValueString();
                    int offset = 0;
                    string s1 = "";
                    string s2 = "";
                    string s3 = "";
                    string s4 = "";
                    string s5 = "";
                    string s6 = "";
                    string s7 = "";
                    string s8 = "";

                    offset = ReportLib.Filter.assignSubString(ref s1, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s2, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s3, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s4, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s5, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s6, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s7, filterString, offset, 8000);
                    offset = ReportLib.Filter.assignSubString(ref s8, filterString, offset, 8000);

                    msg.Params.Add(new Num(0));
                    msg.Params.Add(new Literal(s1));
                    msg.Params.Add(new Literal(s2));
                    msg.Params.Add(new Literal(s3));
                    msg.Params.Add(new Literal(s4));
                    msg.Params.Add(new Literal(s5));
                    msg.Params.Add(new Literal(s6));
                    msg.Params.Add(new Literal(s7));
                    msg.Params.Add(new Literal(s8));
                    msg.Params.Add(new Literal(Filter.ToIntervalString()));
                }
            }

            msg.Params.Add(new Literal(TimePeriod.ToString()));
            msg.Params.Add(new Literal(Comment));
            msg.Params.Add(new Literal(LangName));
            if (ExportParameters as FileExportParameters != null)
            {
                FileExportParameters fileExportParameters = ExportParameters as FileExportParameters;
                msg.Params.Add(new Literal(ReportExportType.file.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));
                msg.Params.Add(new Literal(fileExportParameters.FileDirType.ToString()));
                msg.Params.Add(new Literal(fileExportParameters.FileDirName));
                msg.Params.Add(new Literal(fileExportParameters.FileName));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                EmailExportParameters emailExportParameters = ExportParameters as EmailExportParameters;
                msg.Params.Add(new Literal(ReportExportType.email.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(emailExportParameters.EmailToList));
                msg.Params.Add(new Literal(emailExportParameters.EmailBodyText));
            }
            msg.Params.Add(new Num(scheduleEnabled));

            // Same nine-value schedule block as in AddToDb, including the next start computed from
            // the current time.
            if (Schedule as ManualSchedule != null)
            {
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(ScheduleRepetitionType.manual.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else if (Schedule as RunOnceSchedule != null)
            {
                RunOnceSchedule runOnceSchedule = Schedule as RunOnceSchedule;
                DateTime? nextScheduledTime = runOnceSchedule.GetNextScheduledTime(DateTime.Now);
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(runOnceSchedule.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(runOnceSchedule.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.runOnce.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(nextScheduledTime == null ? "" : CGDateTime.DateTimeToDbDateTime((DateTime)nextScheduledTime)));
            }
            else
            {
                RepeatSchedule repeatSchedule = Schedule as RepeatSchedule;
                DateTime? nextScheduledTime = repeatSchedule.GetNextScheduledTime(DateTime.Now);
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(repeatSchedule.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(repeatSchedule.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.repeat.ToString()));
                if (repeatSchedule.DayValue as DailyScheduleDayType != null)
                {
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.daily.ToString()));
                    msg.Params.Add(new Literal(""));
                }
                else if (repeatSchedule.DayValue as WeekDaysScheduleDayType != null)
                {
                    WeekDaysScheduleDayType weekDaysScheduleDayType = repeatSchedule.DayValue as WeekDaysScheduleDayType;
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.weekDays.ToString()));
                    System.Text.StringBuilder strb = new System.Text.StringBuilder();
                    int p = 0;
                    foreach (ScheduleWeekDays scheduleWeekDays in weekDaysScheduleDayType.WeekDays)
                    {
                        if (p > 0)
                            strb.Append(",");
                        strb.Append(scheduleWeekDays.ToString());
                        p++;
                    }
                    msg.Params.Add(new Literal(strb.ToString()));
                }
                else
                {
                    NumberedDaysScheduleDayType numberedDaysScheduleDayType =
                        repeatSchedule.DayValue as NumberedDaysScheduleDayType;
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.numberedDays.ToString()));
                    msg.Params.Add(new Literal(numberedDaysScheduleDayType.NumberedDays));
                }
                msg.Params.Add(new Num(repeatSchedule.DayRepetition));
                msg.Params.Add(new Literal(repeatSchedule.LastDate == null ? "" : CGDateTime.DateTimeToDbShortDate((DateTime)repeatSchedule.LastDate)));
                msg.Params.Add(new Literal(repeatSchedule.StopTimeInDay == null ? "" : CGDateTime.DateTimeToDbTime((DateTime)repeatSchedule.StopTimeInDay)));
                msg.Params.Add(new Literal(nextScheduledTime == null ? "" : CGDateTime.DateTimeToDbDateTime((DateTime)nextScheduledTime)));
            }

            // The stored creator name is sent back as the last parameter; unlike AddToDb, this
            // method does not replace it with the current user.
            msg.Params.Add(new Literal(CreatorAgentName));
            // No result is read from the change call; the last-changer fields are set from the
            // current user only after it returns.
            DbPort.RunSp(msg);
            LastChangedAgentName = ReportUser.CurrentUser.UserName;
            LastChangedAgentFirstName = ReportUser.CurrentUser.FirstName;
            LastChangedAgentLastName = ReportUser.CurrentUser.LastName;
            LastChangedTime = DateTime.Now;
            ReportAdminLog.LogScheduledJobModify(this);
        }

        /// <summary>
        /// Deletes the job by Id through RptSrvJobDel and then logs the deletion with this object's
        /// state.
        /// </summary>
        protected override void DelInDb()
        {
            DbPort.RunSp(new CallSpMsg("RptSrvJobDel") { Params = { new Num(Id) } });
            ReportAdminLog.LogScheduledJobDelete(this);
        }

        /// <summary>
        /// The job is removed from the shared job cache by its DbName, not by object reference.
        /// </summary>
        protected override void RemoveFromCache()
        {
            DbPort.DbCache.AllJobs.RemoveByDBName(DbName);
        }

        /// <summary>
        /// Adds this job to the shared job cache.
        /// </summary>
        protected override void AddToCache()
        {
            DbPort.DbCache.AllJobs.Add(this);
        }
    }
}
