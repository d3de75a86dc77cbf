/*
 * Writes admin log entries for global tailored reports, global filters and scheduled report jobs.
 * Each public method stores the entry's fields in static properties and then calls AddToDb, which
 * reads them back into an AdminLogAdd procedure call. The two steps must run in that order, and
 * between calls the properties hold the values of the last entry written.
 */
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    static public class ReportAdminLog
    {
        const string ObjectClassName = "statReport";
        static string OrgArea { get; set; }
        static string ObjectCategory { get; set; }
        static string Operation { get; set; }
        static string ObjectGuiDescription { get; set; }
        static string ObjectName { get; set; }
        /// <summary>
        /// Read on each access, so every entry carries the address as it is at the time of logging.
        /// </summary>
        static string WorkPlaceId { get { return CGReportProtocol.MyIPAddress(); } }

        static public void LogReportCreate(TailoredReport t)
        {
            // Reports and filters are logged without an org area.
            OrgArea = "";
            ObjectCategory = "Global tailored report";
            ObjectGuiDescription = t.GuiName;
            ObjectName = t.DbName;
            Operation = "new";

            AddToDb();
        }

        static public void LogReportModify(TailoredReport t)
        {
            OrgArea = "";
            ObjectCategory = "Global tailored report";
            ObjectGuiDescription = t.GuiName;
            ObjectName = t.DbName;
            Operation = "modify";

            AddToDb();
        }

        static public void LogReportDelete(TailoredReport t)
        {
            OrgArea = "";
            ObjectCategory = "Global tailored report";
            ObjectGuiDescription = t.GuiName;
            ObjectName = t.DbName;
            Operation = "delete";

            AddToDb();
        }

        static public void LogFilterCreate(Filter f)
        {
            OrgArea = "";
            ObjectCategory = "Global filter";
            ObjectGuiDescription = f.GuiName;
            ObjectName = f.DbName;
            Operation = "new";

            AddToDb();
        }

        static public void LogFilterModify(Filter f)
        {
            OrgArea = "";
            ObjectCategory = "Global filter";
            ObjectGuiDescription = f.GuiName;
            ObjectName = f.DbName;
            Operation = "modify";

            AddToDb();
        }

        static public void LogFilterDelete(Filter f)
        {
            OrgArea = "";
            ObjectCategory = "Global filter";
            ObjectGuiDescription = f.GuiName;
            ObjectName = f.DbName;
            Operation = "delete";

            AddToDb();
        }

        static public void LogScheduledJobCreate(ReportJob j)
        {
            // Job entries are the only ones that carry an org area, taken from the job's
            // OrgAreaName.
            OrgArea = j.OrgAreaName;
            ObjectCategory = "Scheduled report";
            ObjectGuiDescription = j.GuiName;
            ObjectName = j.DbName;
            Operation = "new";

            AddToDb();
        }

        static public void LogScheduledJobModify(ReportJob j)
        {
            OrgArea = j.OrgAreaName;
            ObjectCategory = "Scheduled report";
            ObjectGuiDescription = j.GuiName;
            ObjectName = j.DbName;
            Operation = "modify";

            AddToDb();
        }

        static public void LogScheduledJobDelete(ReportJob j)
        {
            OrgArea = j.OrgAreaName;
            ObjectCategory = "Scheduled report";
            ObjectGuiDescription = j.GuiName;
            ObjectName = j.DbName;
            Operation = "delete";

            AddToDb();
        }

        /// <summary>
        /// Sends the fields in this order: org area, the fixed object class name, category,
        /// operation, GUI name, DbName and workplace.
        /// </summary>
        static void AddToDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("AdminLogAdd");
            callSpMsg.Params.Add(new Literal(OrgArea));
            callSpMsg.Params.Add(new Literal(ObjectClassName));
            callSpMsg.Params.Add(new Literal(ObjectCategory));
            callSpMsg.Params.Add(new Literal(Operation));
            callSpMsg.Params.Add(new Literal(ObjectGuiDescription));
            callSpMsg.Params.Add(new Literal(ObjectName));
            callSpMsg.Params.Add(new Literal(WorkPlaceId));

            // Any exception from running the procedure is caught and dropped, so a failed log
            // write does not reach the report, filter or job code that called the logger.
            try
            {
                DbPort.RunSp(callSpMsg);
            }
            catch
            { }
        }
    }
}
