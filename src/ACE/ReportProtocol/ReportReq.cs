/*
 * Base for requests: it marks each message as a request and accepts a reply whose name matches its
 * own.
 */
using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// Base class for requests
    /// </summary>
    public class ReportReq: ReportMsg
    {
        
        public ReportReq(string name)
            : base(name)
        {

            this.MessageType = "request";
        }
        public override bool IsValidReply(SrvMsg msg)
        {
            // For example, a transactionCommit request accepts only a message of type reply that
            // is also named transactionCommit.
            return ((msg.MessageType == "reply") && (msg.Name == this.Data.Name));
        }
    }
}
