using System.Linq;

using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// Sent from agent to manager on termination
    /// </summary>
    public class UnregisterMsg : SrvMsg
    {
        /// <summary>
        /// Sent on termination and has no payload of its own.
        /// </summary>
        public UnregisterMsg(InformantMsg apiMsg)
            : base(apiMsg)
        {

        }
    }
}
