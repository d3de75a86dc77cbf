/*
 * Builds stored-procedure call messages for report data, filters, job logs, schedules and
 * publications, sends them through the current user's server port, and turns the returned rows
 * into typed lists or objects. Each public wrapper adds positional parameters to a CallSpMsg and
 * passes it to RunSp, which picks a wait time by result format, checks the return code and throws
 * when no usable reply arrives. A lazily built database cache is shared by all callers;
 * ReportLegacyGetStoredProcColumns reads its terms, so FillDbCache has to run first or that lookup
 * hits a null cache. Transaction begin, commit and rollback requests go through the same port.
 */
using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.ReportProtocol;
using System;
using System.Collections.Generic;
using System.Data;

namespace ACE.ReportLib
{
	public static class DbPort
	{
		// -------------------------------------------------------------------------------------------
		// The database cache and object loader
		// -------------------------------------------------------------------------------------------

		static DbPort()
		{
			// The cache starts empty and stays null until FillDbCache is called.
			DbCache = null;
		}

		public static void FillDbCache()
		{
			// Only the first call builds the cache; later calls keep the existing instance, so
			// nothing here rebuilds it.
			if (DbCache == null)
			{
				DbCache = new DatabaseCache();
			}
		}

		public static DatabaseCache DbCache { get; private set; }

		// -------------------------------------------------------------------------------------------
		// General ObjectDataAccessMethod

		public static MetaList GetDataSet(CallSpMsg sp)
		{
			// Returns only the row list; the timeout handling and return-code check in RunSp have
			// already run.
			return RunSp(sp).DataSet;
		}

		public static SpResult RunSp(CallSpMsg sp)
		{
			// The message reports its own result format: "splitFlatList" waits 20 * 60 * 1000 =
			// 1,200,000 ms and expects an SpChunkedResult, and every other format waits 60,000 ms
			// and expects an SpResult.
			if(sp.ResultFormat() == "splitFlatList")
            {
				// Special treatment for result formats that can be very large, like type EcluResultData

				SpChunkedResult res2 = SrvPort.sendAndWait(sp, 20 * 60 * 1000) as SpChunkedResult; 

				// The as cast gives null both when no reply arrives and when the reply has another
				// type, and both cases are raised as a timeout.
				if (res2 != null)
				{
					// The procedure name is passed with the result code so a failing check can
					// name the procedure that failed.
					StoredProcedureReturnCode.Check(sp.SpName, res2.Result);
				}
				else
				{
					throw new StoredProcedureException(sp.SpName, StoredProcedureReturnStatus.timeout);
				}
				// Returning the chunked result as SpResult compiles only because SpChunkedResult
				// converts to SpResult, so callers use both paths the same way.
				return res2;
			}
			else
            {
				SpResult res = SrvPort.sendAndWait(sp, 60 * 1000) as SpResult;

				if (res != null)
				{
					StoredProcedureReturnCode.Check(sp.SpName, res.Result);
				}
				else
				{
					throw new StoredProcedureException(sp.SpName, StoredProcedureReturnStatus.timeout);
				}
				return res;
			}
		}
		// -------------------------------------------------------------------------------------------

		public static List<string> ReportFilterGetValueSet(
			string orgGuiDescription,
			string subAreaGuiDescription,
			string filterMode,
			string termName
			)
		{
			// Parameters are positional, so the order of the four Add calls must match the
			// procedure's parameter order.
			CallSpMsg sp = new CallSpMsg("ReportFilterGetValueSet");

			sp.Params.Add(new Literal(orgGuiDescription));
			sp.Params.Add(new Literal(subAreaGuiDescription));
			sp.Params.Add(new Literal(filterMode));
			sp.Params.Add(new Literal(termName));

			MetaList valueSetList = GetDataSet(sp);

			List<string> valueList = new List<string>();

			foreach (KeyValueList row in valueSetList)
			{
				// Reads only the "value" column of each row; an empty result gives an empty list.
				valueList.Add(row["value"].ToString());
			}

			return valueList;
		}

		// -------------------------------------------------------------------------------------------

		public static List<ReportJobLogItem> ReportJobLogGet(
			string jobGuiDesc,
			DateTime? firstDate,
			DateTime? lastDate)
		{
			// A null date is sent as an empty string rather than omitted, so the parameter count
			// stays at three.
			string firstDateStr = "";
			string lastDateStr = "";

			if (firstDate != null)
			{
				firstDateStr = CGDateTime.DateTimeToDbShortDate(firstDate.Value);
			}

			if (lastDate != null)
			{
				lastDateStr = CGDateTime.DateTimeToDbShortDate(lastDate.Value);
			}

			CallSpMsg sp = new CallSpMsg("RptSrvLogGet");

			sp.Params.Add(new Literal(jobGuiDesc));
			sp.Params.Add(new Literal(firstDateStr));
			sp.Params.Add(new Literal(lastDateStr));

			MetaList logList = GetDataSet(sp);

			List<ReportJobLogItem> log = new List<ReportJobLogItem>();

			foreach (KeyValueList row in logList)
			{
				// Enum.Parse matches the stored text against JobLogEventType names,
				// case-sensitively, and throws if no member matches; RptSrvLogAdd writes these
				// names with ToString.
				JobLogEventType leventType = (JobLogEventType)Enum.Parse(typeof(JobLogEventType), row["event_type"].ToString());
				// Event times come back as database date-time text and are converted here.
				DateTime leventTime= CGDateTime.DbDateTimeToDateTime(row["event_time"].ToString());
				bool lstatus = row["job_status"].ToBool();
				log.Add(new ReportJobLogItem(
						leventType,
						leventTime,
						row["event_text"].ToString(),
						row["job_gui_description"].ToString(),
						row["agent_name"].ToString(),
                        lstatus
						));
			}

			return log;
		}

		// -------------------------------------------------------------------------------------------

		public static List<ReportJobValidOwner> ReportJobGetValidOwners(int job_id, string orgarea_list)
		{
			CallSpMsg sp = new CallSpMsg("RptSrvJobValidOwners");
			// The org-area list goes to the procedure as one literal string, not one parameter per
			// area.
			sp.Params.Add(new Num(job_id));
			sp.Params.Add(new Literal(orgarea_list));

			MetaList validList = GetDataSet(sp);

			List<ReportJobValidOwner> owners = new List<ReportJobValidOwner>();

			foreach (KeyValueList row in validList)
			{
				string agent_name = row["agent_name"].ToString();
				string first_name = row["first_name"].ToString();
				string last_name = row["last_name"].ToString();
				string orgarea_name = row["orgarea_name"].ToString();
				string orgarea_gui_desc = row["orgarea_gui_desc"].ToString();

				owners.Add(new ReportJobValidOwner(agent_name, first_name, last_name, orgarea_name, orgarea_gui_desc));
			}
			return owners;
		}

		// -------------------------------------------------------------------------------------------

		public static LegacyStoredProc ReportLegacyGetStoredProcColumns(string spName)
		{
			CallSpMsg sp = new CallSpMsg("ReportLegacyGetStoredProcColumns");
			sp.Params.Add(new Literal(spName));

			MetaList columnList = GetDataSet(sp);

			LegacyStoredProc legacyStoredProc = new LegacyStoredProc();
			legacyStoredProc.SpName = spName;
			legacyStoredProc.terms = new List<Term>();
			foreach (KeyValueList row in columnList)
			{
				// Each returned term_name is matched by DbName against the cached terms; Find
				// takes the first match, and names with no cached term are skipped, so the result
				// can hold fewer terms than rows.
				Term t = DbCache.AllTerms.Find(term => term.DbName == row["term_name"].ToString());
				if (t != null)
				{
					legacyStoredProc.terms.Add(t);
				}
			}
			return legacyStoredProc;
		}

        // -------------------------------------------------------------------------------------------

        public static void ReportPublicationAdd(Transaction tran, int report_id, string orgarea_name)
        {
            // Passing tran makes this insert part of the caller's transaction instead of a
            // standalone call.
            CallSpMsg spUserOrg = new CallSpMsg("ReportPublicationAdd", tran);

            spUserOrg.Params.Add(new Num(report_id));
            spUserOrg.Params.Add(new Literal(orgarea_name));

            RunSp(spUserOrg);
        }

        // ------------------------------------------------------------------------------------

        public static void ReportPublicationDel(Transaction tran, int report_id, string orgarea_name)
        {
            CallSpMsg spUserOrg = new CallSpMsg("ReportPublicationDel", tran);

            spUserOrg.Params.Add(new Num(report_id));
            spUserOrg.Params.Add(new Literal(orgarea_name));

            RunSp(spUserOrg);
        }

        // -------------------------------------------------------------------------------------------

        public static void ReportFilterPublicationAdd(Transaction tran, int filter_id, string orgarea_name)
        {
            CallSpMsg spUserOrg = new CallSpMsg("ReportFilterPublicationAdd", tran);

            spUserOrg.Params.Add(new Num(filter_id));
            spUserOrg.Params.Add(new Literal(orgarea_name));

            RunSp(spUserOrg);
        }

        // ------------------------------------------------------------------------------------

        public static void ReportFilterPublicationDel(Transaction tran, int filter_id, string orgarea_name)
        {
            CallSpMsg spUserOrg = new CallSpMsg("ReportFilterPublicationDel", tran);

            spUserOrg.Params.Add(new Num(filter_id));
            spUserOrg.Params.Add(new Literal(orgarea_name));

            RunSp(spUserOrg);
        }

        // -------------------------------------------------------------------------------------------

        public static void RptSrvJobStartManual(int job_id)
        {
            // No transaction is given, so the manual start runs on its own.
            CallSpMsg spJobStart = new CallSpMsg("RptSrvJobStartManual");
            spJobStart.Params.Add(new Num(job_id));

            RunSp(spJobStart);
        }

        // -------------------------------------------------------------------------------------------

        public static void RptSrvLogAdd(int job_id, JobLogEventType eventType, bool jobStatus, string eventText)
        {
            CallSpMsg spLogAdd = new CallSpMsg("RptSrvLogAdd");

            spLogAdd.Params.Add(new Num(job_id));
            // The event type is sent by enum name and the status as 1 or 0, the same form
            // ReportJobLogGet parses back.
            spLogAdd.Params.Add(new Literal(eventType.ToString()));
            spLogAdd.Params.Add(new Num(jobStatus ? 1 : 0));
            spLogAdd.Params.Add(new Literal(eventText));

            RunSp(spLogAdd);
        }

        // -------------------------------------------------------------------------------------------

        public static void RptSrvJobEnableSchedule(int job_id, bool schedule_enabled, DateTime? nextStartTime)
        {
            int status;
            String nextTime = "";

            // When scheduling is disabled, nextTime stays empty even if a start time was given.
            // When it is enabled without a start time, it is also sent as empty.
            if (schedule_enabled == true)
            {
                status = 1;
                if (nextStartTime != null)
                {
                    // Uses the full date-time conversion, while the log query sends short dates.
                    nextTime = CGDateTime.DateTimeToDbDateTime((DateTime)nextStartTime);
                }
            }
            else
            {
                status = 0;
            }

            CallSpMsg spJobEnable = new CallSpMsg("RptSrvJobEnableSchedule");

            spJobEnable.Params.Add(new Num(job_id));
            spJobEnable.Params.Add(new Num(status));
            spJobEnable.Params.Add(new Literal(nextTime));

            RunSp(spJobEnable);
        }

        // ---------------------------------------------------------------------
        // Internal static methods
        // ---------------------------------------------------------------------

        internal static string BeginTransaction()
        {
            // The reply's transaction id is returned for use with CommitTransaction or
            // RollbackTransaction; a missing reply, a reply of another type, or an unsuccessful
            // reply all become a generic exception.
            BeginTransactionReq tranreq = new BeginTransactionReq("cgAdm");
            BeginTransReply reply = SrvPort.sendAndWait(tranreq) as BeginTransReply;

            if (reply != null && reply.Success)
                return reply.Transaction;
            else 
                throw new Exception("Failed transaction");
        }

        /// <summary>
        /// Id is the string returned by BeginTransaction.
        /// </summary>
        internal static void CommitTransaction(string Id)
        {
            CommitTransactionReq tranreq = new CommitTransactionReq(Id);
            CommitTransReply reply = SrvPort.sendAndWait(tranreq) as CommitTransReply;

            // No reply and a failed commit are reported with the same message, so the caller
            // cannot tell them apart.
            if (reply == null || reply.Success == false)
                throw new Exception("Failed transaction");
        }

        /// <summary>
        /// Fails the same way as commit when the reply is missing or reports failure.
        /// </summary>
        internal static void RollbackTransaction(string Id)
        {
            RollbackTransactionReq tranreq = new RollbackTransactionReq(Id);
            RollbackTransReply reply = SrvPort.sendAndWait(tranreq) as RollbackTransReply;

            if (reply == null || reply.Success == false)
                throw new Exception("Failed transaction");
        }

        // ---------------------------------------------------------------------
        // Static internals
        // ---------------------------------------------------------------------

        private static ReportPort SrvPort
        {
            get
            {
                // Resolved on every access, so each call uses the port of whichever user is
                // current at that moment.
                return ReportUser.CurrentUser.SrvPort;
            }
        }

    }
}
