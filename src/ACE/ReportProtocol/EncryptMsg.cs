/*
 * Wraps a server message without reading any of its fields.
 */
using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    public class EncryptMsg: SrvMsg
    {
        public EncryptMsg(InformantMsg apiMsg) : base(apiMsg)
        {
        }
    }
}
