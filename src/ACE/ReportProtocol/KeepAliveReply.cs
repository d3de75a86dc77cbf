/*
 * Wraps a server message without reading any of its fields.
 */
using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    public class KeepAliveReply: SrvMsg
    {
        
        public KeepAliveReply(InformantMsg apiMsg) : base(apiMsg)
        {
            
        }
    }
}
