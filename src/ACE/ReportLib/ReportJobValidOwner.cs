namespace ACE.ReportLib
{
    /// <summary>
    /// An agent that may own a scheduled job (a row of RptSrvJobValidOwners). UserName is the
    /// agent name, the value a job keeps as its CreatorAgentName.
    /// </summary>
    public class ReportJobValidOwner
    {
        public string UserName { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string OrgAreaName { get; private set; }
        public string OrgAreaGuiDesc { get; private set; }

        public ReportJobValidOwner(string agentName, string firstName, string lastName, string orgAreaName, string orgAreaGuiDesc)
        {
            UserName = agentName;
            FirstName = firstName;
            LastName = lastName;
            OrgAreaName = orgAreaName;
            OrgAreaGuiDesc = orgAreaGuiDesc;
        }

        /// <summary>
        /// The text the owner list shows.
        /// </summary>
        public override string ToString()
        {
            return FirstName + " " + LastName + " (" + UserName + ") - " + OrgAreaGuiDesc;
        }
    }
}
