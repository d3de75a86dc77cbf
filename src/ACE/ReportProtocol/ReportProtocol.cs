/*
 * Turns raw API messages from the report server into typed reply objects, chosen by message name.
 * SrvMsg wraps the API message and exposes its type and name. The transaction reply classes read
 * their result fields from the first data element when constructed. MyIPAddress reports this
 * host's IPv4 address.
 */
using ACE.InformantAPI;
using System;
using System.Net;
using System.Net.Sockets;

namespace ACE.ReportProtocol
{

    public static class CGReportProtocol
    {

        public static SrvMsg HandleApiMessage(InformantMsg apiMsg)
        {
            // Names not listed fall back to a plain SrvMsg, so callers can still inspect any
            // message by Name.
            switch (apiMsg.Data.Name)
            {
                case "connectClient":
                    return new ConnectClientReply(apiMsg);
                case "encrypt":
                    return new EncryptMsg(apiMsg);
                case "initRequest":
                    return new InitReqReply(apiMsg);
                case "keepAlive":
                    return new KeepAliveReply(apiMsg);

                case "registerClient":
                    return new RegisterClientReply(apiMsg);
                case "spResult":
                    return new SpResult(apiMsg);

                case "transactionBegin":
                    return new BeginTransReply(apiMsg);
                case "transactionCommit":
                    return new CommitTransReply(apiMsg);
                case "transactionRollback":
                    return new RollbackTransReply(apiMsg);

                case "unregisterClient":
                    return new UnregisterMsg(apiMsg);

                case "changePassword":
                    return new ChangePasswordReply(apiMsg);

                default:
                    return new SrvMsg(apiMsg);
            }
        }


        /// <summary>
        /// Gets the current IP address of this host
        /// </summary>
        /// <returns>IP address</returns>
        public static String MyIPAddress()
        {
            // Scans all addresses of the local host name and keeps the last IPv4 one; "?" is
            // returned when none is IPv4.
            IPHostEntry host;
            string localIP = "?";
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }

    }

    /// <summary>
    /// Base reply type that holds the API message; MessageType and Name read through it, so both
    /// need ApiMsg to be set.
    /// </summary>
    public class SrvMsg
    {
        public SrvMsg(InformantMsg apiMsg)
        {
            ApiMsg = apiMsg;
        }


        public InformantMsg ApiMsg { get; set; }

        public String MessageType
        {
            get
            {
                return ApiMsg.MessageType;
            }
        }

        public String Name
        {
            get
            {
                return ApiMsg.Data.Name;
            }
        }



        /// <summary>
        /// Falls back to the default type name when no API message is held.
        /// </summary>
        public override string ToString()
        {
            if (ApiMsg != null)
                return ApiMsg.ToString();
            return base.ToString();
        }
    }

    public class BeginTransReply : SrvMsg
    {

        public BeginTransReply(InformantMsg apiMsg): base(apiMsg)
        {
            // The reply's fields come from the first data element, read as a key/value list with
            // "result" and "transactionId" entries.
            var replyMsg = apiMsg.Data[0] as KeyValueList;
            Result = replyMsg["result"].ToString();
            Transaction = replyMsg["transactionId"].ToString();
        }

        public String Result { get; private set; }

        /// <summary>
        /// Success is true only for the exact text "ok"; any other result, including one differing
        /// only in case, counts as failure.
        /// </summary>
        public Boolean Success { get { return Result == "ok"; } }

        public String Transaction { get; private set; }

    }
    public class CommitTransReply : SrvMsg
    {

        /// <summary>
        /// Only the "result" entry is read from the first data element.
        /// </summary>
        public CommitTransReply(InformantMsg apiMsg): base(apiMsg)
        {
            var replyMsg = apiMsg.Data[0] as KeyValueList;
            Result = replyMsg["result"].ToString();
        }

            public String Result { get; private set; }

            public Boolean Success { get { return Result == "ok"; } }

    }

}
