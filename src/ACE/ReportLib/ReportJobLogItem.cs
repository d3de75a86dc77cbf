using System;

namespace ACE.ReportLib
{
    /// <summary>
    /// Kinds of rows in a scheduled job's log (event_type of RptSrvLogGet).
    /// </summary>
    public enum JobLogEventType
    {
        manualStart,
        started,
        finished,
        failed
    }

    /// <summary>
    /// One row of a scheduled job's log.
    /// </summary>
    public class ReportJobLogItem
    {
        public JobLogEventType EventType { get; private set; }
        public DateTime EventTime { get; private set; }
        public string EventText { get; private set; }
        public string JobGuiDescription { get; private set; }
        public string AgentName { get; private set; }
        public bool Status { get; private set; }

        public ReportJobLogItem(JobLogEventType eventType, DateTime eventTime, string eventText, string jobGuiDescription, string agentName, bool status)
        {
            EventType = eventType;
            EventTime = eventTime;
            EventText = eventText;
            JobGuiDescription = jobGuiDescription;
            AgentName = agentName;
            Status = status;
        }
    }
}
