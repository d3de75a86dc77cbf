/*
 * Builds a keepAlive request with no data fields.
 */
using  ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    public class KeepaliveRequest : ReportMsg
    {
        public KeepaliveRequest() : base("keepAlive")
        {
            // Sets the request type here because this class derives from ReportMsg rather than
            // ReportReq.
            this.MessageType = "request";
        }
    }
}
