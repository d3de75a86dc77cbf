namespace ACE.ReportLib
{
    /// <summary>
    /// What a report is run for: time unit, period, filter and the comment printed with it.
    /// </summary>
    public class ReportParameters
    {
        public TimeUnit TimeUnit { get; set; }
        public TimePeriod TimePeriod { get; set; }
        public string Comment { get; set; }
        public Filter FilterSettings { get; set; }

        public ReportParameters()
        {
            Comment = "";
        }
    }
}
