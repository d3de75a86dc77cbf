// The stand-in for the report server: the stored procedures of the login and the session cache.
using System;
using System.Linq;
using System.Xml.Linq;
using ACE.ReportLib;
using static ACE.ReportLib.StoredProcedureReturnStatus;

namespace ACE.ReportServer
{
    public partial class Procedures
    {
        /// <summary>
        /// 1: the database version the client needs.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportVerifyUser2()
        {
            if ((string)Agent.Attribute("has_stat_user") != "1")
                return userDoesNotExist;
            if (new Version(Server.Config("db_version")) < new Version(Str(1)))
                return dbTooOld;
            if (Server.Config("service_mode") != "0")
                return serviceMode;
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus AgentGetByCurrent()
        {
            Row(Agent, "agent_name", "first_name", "last_name", "orgarea_name");
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus AccessFunctionGetByCurrent()
        {
            foreach (XElement right in Rows("access_function", "agent_name", AgentName))
                Row(right, "right_name", "right_gui_description", "object_class_name", "object_class_gui_description");
            return ok;
        }

        /// <summary>
        /// A row per area access: a whole org area (subarea_name "") or one sub area.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus ReportAreaAccessGet()
        {
            foreach (XElement access in Rows("area_access", "agent_name", AgentName))
            {
                string orgAreaName = (string)access.Attribute("orgarea_name");
                string subAreaName = (string)access.Attribute("subarea_name");
                XElement orgArea = Rows("orgarea", "orgarea_name", orgAreaName).First();
                XElement subArea = subAreaName == "" ? null
                    : Rows("subarea", "orgarea_name", orgAreaName).First(s => (string)s.Attribute("subarea_name") == subAreaName);
                Row(new
                {
                    orgarea_name = orgAreaName,
                    org_gui_description = (string)orgArea.Attribute("gui_description"),
                    subarea_name = subAreaName,
                    subarea_gui_description = subArea == null ? "" : (string)subArea.Attribute("gui_description"),
                    existing = (int)(subArea ?? orgArea).Attribute("existing")
                });
            }
            return ok;
        }

        /// <summary>
        /// 1 org area, 2 object class, 3 category, 4 operation, 5 object gui description,
        /// 6 object name, 7 workplace.
        /// </summary>
        [StoredProc]
        private StoredProcedureReturnStatus AdminLogAdd()
        {
            Insert("admin_log", new
            {
                id = NextId("admin_log", "id"),
                time = Now,
                agent_name = AgentName,
                orgarea = Str(1),
                object_class_name = Str(2),
                object_category = Str(3),
                operation = Str(4),
                object_gui_description = Str(5),
                object_name = Str(6),
                workplace_id = Str(7)
            });
            return ok;
        }

        [StoredProc]
        private StoredProcedureReturnStatus GlobalParamGet()
        {
            foreach (XElement param in Rows("global_param"))
                Row(param, "name", "value");
            return ok;
        }
    }
}
