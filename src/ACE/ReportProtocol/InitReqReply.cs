using System;
using System.Linq;

using ACE.InformantAPI;
using ACE.Registry;


namespace ACE.ReportProtocol
{
    /// <summary>
    /// 
    /// Result
    /// string: The value “ok” indicates no problems. The value “noLicensePresent” indicates that no valid license file was found on the server. This value only applies to clients that use licensed functions.
    /// Timeout
    ///  integer: The maximum number of seconds allowed to pass between server requests. If no request has been issued during the last Timeout seconds the connection to the server has been cut. Furthermore, client and server together guarantee that when a connection is not used for Timeout seconds, the application on the client side is informed. This allows an application, for example, to refresh the screen to show the updated data. When not specified, the value of Timeout is 10.
    /// Encrypt
    /// Indicates whether the connection is to be encrypted or not. A value of 1, true, or yes will make the connection encrypted.
    /// ConnectionPoints
    /// The value is a comma-separated list of IP-addresses of servers as well as the ports that can be connected to by the client. The addresses and ports can be specified in the following format: “<ipaddress>:<port>, <ipaddress>:<port>”. For example: “203.0.113.11:4800, 203.0.113.5:4800”. First, the client attempts to connect to the first IP-address and after a timeout of five seconds attempted to the then following and so forth.
    ///  PingTime
    /// Indicates the interval in seconds that are between ping messages over a connection to a broker or a agent. 
    ///  OnlineHelpBaseUrl
    /// The root of the URL for online help. Help file names and extensions are prepended to this string.
    /// SsoEnabled
    /// 1 if SSO login is enabled for broker users, 0 otherwise. This means that there must be a Broker side ADFS connection that the agent can use to contact Microsoft to perform the SSO login.
    /// SsoEnforced
    /// 1 if sso login is enforced, 0 otherwise.
    /// EdgeUrlCompanyName
    /// Base url say https://login.microsoftonline.com for all, “company name” is used to contact a broker specific url e.g. https://login.microsoftonline.com/&lt;company name&gt; is used.
    /// SsoAdfsEndpoint
    /// e.g. /adfs/oauth2/authorize if user and client is enabled for SSO login.

    /// </summary>
    public class InitReqReply : SrvMsg
    {
        /// <summary>
        /// Data[0] must be a key-value list and Data[1] a value list of connection points; a
        /// missing entry throws here.
        /// </summary>
        public InitReqReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            
            KeyValueList kl = apiMsg.Data[0] as KeyValueList;
            this.Result = kl["result"].ToString();

             
            // Defaults apply when the key gives no number: 10 seconds for the request timeout and
            // 120 seconds for the ping interval.
            Timeout = kl["timeoutRequestToServer"].ToInt(10);
            PingTime = kl["serverPingTime"].ToInt(120);
            ConnectionPoints = new ConnectionPointList();
            var conPoints = apiMsg.Data[1] as ValueList;
            // Connection points arrive flattened as host, port, host, port, so they are read two
            // values at a time from index 0.
            AddConPoints(conPoints, 0);
            Encrypt = kl["encryptedTcpAgent"].ToBool();
            
            OnlineHelpBaseUrl = kl["onlineHelpBaseUrl"].ToString();
            SsoEnabled = kl["ssoEnabled"].ToBool();
            SsoEnforced = kl["ssoEnforced"].ToBool();
            EdgeUrlCompanyName = kl["edgeUrlCompanyName"].ToString();
            SsoAdfsEndpoint = kl["ssoAdfsEndpoint"].ToString();

            // The SSO values are read with no default, unlike Timeout and PingTime.
            SsoCodeChallenge = kl["ssoCodeChallenge"].ToString();
            SsoLoopbackPort = kl["ssoLoopbackPort"].ToInt();
            SsoLoopbackPortSpan = kl["ssoLoopbackPortSpan"].ToInt();
            SsoLoginTimeout = kl["ssoLoginTimeout"].ToInt();
            
        }
        public ConnectionPointList ConnectionPoints { get; private set; }
        public bool Encrypt { get; private set; }
        public int PingTime { get; private set; }
        public string Result { get; private set; }
        public bool Success
        {
            // Only the exact string "ok" counts as success; "noLicensePresent" and any other value
            // are failures.
            get { return this.Result == "ok"; }

        }
        public int Timeout { get; private set; }
        public string OnlineHelpBaseUrl { get; private set; }
        public bool SsoEnabled { get; private set; }
        public bool SsoEnforced { get; private set; }
        

        /// <summary>
        /// The name of the registered company.
        /// </summary>
        public string EdgeUrlCompanyName { get; private set; }
        /// <summary>
        /// The adfs endpoint url
        /// if sso login is enabled for the user and client.
        /// </summary>
        public string SsoAdfsEndpoint { get; private set; }


        public string SsoCodeChallenge { get; private set; }
        public int SsoLoopbackPort { get; private set; }
        public int SsoLoopbackPortSpan { get; private set; }
        public int SsoLoginTimeout { get; private set; }

        /// <summary>
        /// Reads pairs recursively from index. A trailing host with no port is dropped, so a list
        /// of five values gives two points. The port must be a Num or the cast yields null and the
        /// call throws.
        /// </summary>
        private void AddConPoints(ValueList list, int index)
        {
            // index + 1 < Count makes sure both the host and its port exist before either is read.
            if (index + 1 < list.Count)
            {
                string host = list[index].ToString();
                int port = (list[index + 1] as Num).ToInt();
                this.ConnectionPoints.Add(host, port);
                this.AddConPoints(list, index + 2);
            }

        }
    }
}
