using System.Collections.Generic;
using System.Linq;
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    /// <summary>
    /// The user's favourite or latest reports (list_type "favorite" or "latest"), newest first.
    /// Kept on the server by ReportListGet and ReportListSave.
    /// </summary>
    public class ReportList
    {
        private string listType;
        private List<Report> reports = new List<Report>();

        public ReportList(string listType)
        {
            this.listType = listType;
        }

        /// <summary>
        /// Takes this list's rows of ReportListGet in the order of their position; ids of reports
        /// that no longer exist are left out.
        /// </summary>
        internal void FillFromRows(MetaList rows, DatabaseCache cache)
        {
            foreach (KeyValueList row in rows.Cast<KeyValueList>().Where(r => r["list_type"].ToString() == listType).OrderBy(r => r["position"].ToInt()))
            {
                int id = row["report_id"].ToInt();
                Report report = (Report)cache.AllStdReports.Find(r => r.Id == id) ?? cache.AllTailoredReports.Find(r => r.Id == id);
                if (report != null)
                    reports.Add(report);
            }
        }

        /// <summary>
        /// Puts the report first; a report already in the list is moved, not added twice.
        /// </summary>
        public void Add(Report report)
        {
            Remove(report);
            reports.Insert(0, report);
        }

        /// <summary>
        /// A null report (no report selected) removes nothing.
        /// </summary>
        public void Remove(Report report)
        {
            reports.RemoveAll(r => r.Id == report?.Id);
        }

        public bool IsFavoriteReport(Report report)
        {
            return reports.Exists(r => r.Id == report.Id);
        }

        public bool IsLatestReport(Report report)
        {
            return reports.Exists(r => r.Id == report.Id);
        }

        /// <summary>
        /// Replaces the list on the server with this one.
        /// </summary>
        public void SaveToDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("ReportListSave");
            callSpMsg.Params.Add(new Literal(listType));
            callSpMsg.Params.Add(new Literal(string.Join(",", reports.Select(r => r.Id))));

            DbPort.RunSp(callSpMsg);
        }
    }
}
