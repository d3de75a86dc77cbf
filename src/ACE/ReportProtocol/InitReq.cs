using ACE.InformantAPI;
using ACE.ReportLib;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// Request to start the client using Report service. Must be the first message to the server.
    /// </summary>
    public class InitReq : ReportReq
    {
        /// <summary>
        /// Create the request
        /// </summary>
        /// <param name="clientType">On web this is always "report"</param>
        /// <param name="clientName">This can be anything the developer wants. In the ACE case it will be the application and URL</param>
        public InitReq(string clientType, string clientName, string edgeUrlCompanyName)
            : base("initRequest")
        {
            // workPlaceId is taken from this machine's IP address, and version from the current
            // user's assembly file version.
            KeyValueList kvList = new KeyValueList();
            kvList["workPlaceId"] = new Literal(CGReportProtocol.MyIPAddress());
            // The client type is sent as an identifier, while the other values are sent as
            // literals.
            kvList["client"] = new Identifier(clientType);
            kvList["product"] = new Literal(clientName);
            kvList["version"] = new Literal(ReportUser.CurrentUser.AssemblyInfo.FileVersion);
            kvList["edgeUrlCompanyName"] = new Literal(edgeUrlCompanyName);
            this.Data.Add(kvList);
        }
    }
}
