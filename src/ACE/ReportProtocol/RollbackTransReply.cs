/*
 * Reads the result string from the reply's first key-value list; Success is true only when that
 * string is ok.
 */
using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    public class RollbackTransReply : SrvMsg
    {
        public RollbackTransReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // The reply's first data item must be a key-value list, or kl is null.
            KeyValueList kl = apiMsg.Data[0] as KeyValueList;
            this.Result = kl["result"].ToString();
        }
        public string Result { get; private set; }
        public bool Success
        {
            get { return this.Result == "ok"; }

        }
    }
}
