/*
 * Manages the single report user and its link to the ACE Agent Server. The constructor starts the
 * server port, attaches the lost-connection and message callbacks, and registers the instance as
 * CurrentUser; building a second instance throws. ConnectSrv walks a connection's points until one
 * accepts an init request, and it is the only code that fills the SSO settings LoginToSrv later
 * reads. Login registers the client with an encrypted password or an SSO code, verifies the user
 * through VerifyStatDatabase and fills the database cache, returning a hint about password expiry
 * or license state.
 */
using System;
using System.Linq;
using System.Text;

using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.Registry;
using ACE.Crypto;
using ACE.ReportProtocol;
using System.Net.Sockets;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ACEOidcClient;

namespace ACE.ReportLib
{
    public class ReportUser
    {
        #region User Properties
        public AssemblyInfo AssemblyInfo { get; private set; }
        /// <summary>
        /// Set only by the constructor. It is null until the first ReportUser is built and then
        /// always refers to that one instance. LoginToSrv and MySignInAsync read their SSO settings
        /// through it.
        /// </summary>
        public static ReportUser CurrentUser
        {
            get
            {
                return fCurrentUser;
            }
        }
        public string LangName { get; private set; }
        public string LoginStr { get; private set; }
        public string Password { get; private set; }
        public ReportPort SrvPort { get; private set; }
        public string UserName { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string OrgAreaName { get; private set; }
        public JobInformation JobInfo { get; private set; }
        /// <summary>
        /// codePage, isoCharSet and currentEncoding are filled from the ConnectClient reply in
        /// LoginToSrv, where currentEncoding is built from codePage.
        /// </summary>
        public int codePage { get; set;}
        public string isoCharSet { get; set; }
        public Encoding currentEncoding { get; set; }
        public string publicKey { get; private set; }
        public string OnlineHelpBaseUrl { get; private set; }
        public bool SsoEnabled { get; private set; }
        public bool SsoEnforced { get; private set; }
        public string EdgeUrlCompanyName { get; private set; }
        public string SsoAdfsEndpoint { get; private set; }
        public string SsoCodeChallenge { get; private set; }
        public int SsoLoopbackPort { get; private set; }
        public int SsoLoopbackPortSpan { get; private set; }
        public int SsoLoginTimeout { get; private set; }

        /// <summary>
        /// The credentials are stored before the server is contacted, so they stay set even when a
        /// later step throws. The steps run in order: register with the server, verify the user in
        /// the database, then fill the database cache. A LoginException from either of the first
        /// two skips the rest.
        /// </summary>
        public async Task<LoginHint> Login(string loginStr, string password, string langName)
        {
            LoginStr = loginStr;
            Password = password;
            LangName = langName;

            LoginHint hint = await LoginToSrv();
            VerifyStatDatabase();
            DbPort.FillDbCache();
     
            return hint;
        }

        public void SetPassword(string newpassword)
        {
            Password = newpassword;
        }

        /// <summary>
        /// Runs the AgentGetByCurrent procedure and copies the name fields from its rows. If
        /// several rows come back the last one wins; with no rows the names keep their previous
        /// values.
        /// </summary>
        public void FillFromDb()
        {
            CallSpMsg msg = new CallSpMsg("AgentGetByCurrent", null, null);

            MetaList list = DbPort.GetDataSet(msg);

            foreach (KeyValueList row in list)
            {
                row.AllowNonExistingKeys = false;

                FirstName = row["first_name"].ToString();
                LastName = row["last_name"].ToString();
                OrgAreaName = row["orgarea_name"].ToString();
            }
        }
        #endregion

        #region User internals

        static ReportUser()
        {
        }

        /// <summary>
        /// The singleton check runs first, and fCurrentUser is set only at the end, so a
        /// constructor that throws part-way leaves no current user. Both callbacks are attached
        /// before SrvPort.Start, so lost-socket and message events reach this instance from the
        /// start.
        /// </summary>
        public ReportUser(CGMsgHandler msgHandler, string langName, AssemblyInfo assemblyInfo, int jobId = 0)
        {
            if (fCurrentUser != null)
            {
                throw new Exception("ReportUser is a singleton pattern class");
            }

            SrvPort = new ReportPort(msgHandler, false, 30000);
            SrvPort.ConnectionLost = new Action<string>(this.handleLostSocket);
            SrvPort.MsgHandler = new ReportPort.ReportMsgHandler(this.handleNewMsg);
            SrvPort.Start();

            UserName = "";
            LoginStr = "";
            Password = "";
            LangName = langName;
            AssemblyInfo = assemblyInfo;
            JobInfo = new JobInformation(jobId);
            Connected = false;
            fCurrentUser = this;
        }

        /// <summary>
        /// Runs the ReportVerifyUser2 procedure with a fixed version literal. Every failure becomes
        /// a LoginException reported for CheckDataSource.
        /// </summary>
        private void VerifyStatDatabase()
        {
            try
            {
                CallSpMsg msg = new CallSpMsg("ReportVerifyUser2", null, null);
                msg.Params.Add(new Literal("11.0.0.0"));
                DbPort.RunSp(msg);
            }
            catch(StoredProcedureException ex)
            {
                // Each known return status maps to its own error number, and any other status
                // falls back to the generic other-error number.
                switch (ex.ReturnStatus)
                {
                    case StoredProcedureReturnStatus.userDoesNotExist:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseUserNotFound);
                    case StoredProcedureReturnStatus.dbTooOld:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseTooOld);
                    case StoredProcedureReturnStatus.serviceMode:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseServiceMode);
                    default:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseOtherError);
                }
            }
            catch(Exception)
            {
                throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseOtherError);
            }
        }

        /// <summary>
        /// Holds the address of the connection point in use. It is cleared at each connect attempt
        /// and set only on success, which lets handleLostSocket ignore losses from other hosts.
        /// </summary>
        private string connectedHost { get; set; }
        private bool Connected { get; set; }
        /// <summary>
        /// Tries the connection points in turn and stops at the first whose init reply reports
        /// success. Throws LoginException when the connection is null, has no points, or no point
        /// succeeds.
        /// </summary>
        public void ConnectSrv(Connection conn, string clientType, string clientName)
        {
            if (conn == null)
                throw new LoginException(this, "ConnectSrv", LoginException.ERROR_NUM_noDefaultConnection);

            // cplist keeps referring to this list even if conn.ConnectionPoints is replaced below,
            // so the remaining attempts use the points fetched at the start.
            ConnectionPointList cplist = conn.ConnectionPoints;
            if (cplist.Count() == 0)
                throw new LoginException(this, "ConnectSrv", LoginException.ERROR_NUM_noConnectionEndPoints);

            // A call made while already connected is logged as an error, and the old connection is
            // closed first. Connected then becomes true again only after a fresh success.
            if(Connected)
            {
                LogHandler.LogError(this, "ConnectSrv", "Connecting socket when already connected!");
                SrvPort.Disconnect();
                Connected = false;
            }

            // Starts as the no-reply error, which is what gets thrown when no point answers at
            // all. Replies that turn the client away replace it through PrioritizeInitReqResult.
            int prioritized_problem = LoginException.ERROR_NUM_failedToConnectToAgentServer; // No reply
            while(cplist.Count > 0)
            {
                ConnectionPointList.ConnectionPoint cp = cplist.Next();
                connectedHost = "";

                if(SrvPort.Connect(cp.Adress, cp.Port))
                {
                    InitReqReply reply = SrvPort.sendAndWait(new InitReq(clientType, clientName, conn.EdgeUrlCompanyName)) as InitReqReply;
                    if (reply != null)
                    {
                        // The stored list of points is replaced by the server's list whenever the
                        // two differ, even when this attempt does not succeed.
                        if (!ConnectionPointList.ComparesEqual(conn.ConnectionPoints, reply.ConnectionPoints))
                        {
                            LogHandler.LogDebug(this, "ConnectSrv", "Save new list of connection points in registry");
                            conn.ConnectionPoints = reply.ConnectionPoints;
                        }

                        // Server-provided settings are copied only from a successful reply, so
                        // failed replies leave the earlier values untouched.
                        Connected = reply.Success;
                        if (Connected)
                        {
                            connectedHost = cp.Adress;

                            OnlineHelpBaseUrl = reply.OnlineHelpBaseUrl;
                            SsoEnabled = reply.SsoEnabled;
                            SsoEnforced = reply.SsoEnforced;
                            EdgeUrlCompanyName = reply.EdgeUrlCompanyName;
                            SsoAdfsEndpoint = reply.SsoAdfsEndpoint;
                            SsoCodeChallenge = reply.SsoCodeChallenge;
                            SsoLoopbackPort = reply.SsoLoopbackPort;
                            SsoLoopbackPortSpan = reply.SsoLoopbackPortSpan;
                            SsoLoginTimeout = reply.SsoLoginTimeout;

                            break; // Successfully connected to server
                        }

                        // Connection attempt did not produce a successful connection
                        LoginResult connectResult = (LoginResult)Enum.Parse(typeof(LoginResult), reply.Result);
                        // Example: replies of unknownClient and then connectionRefused give
                        // connectionRefused, and a later protocolVersionNotSupported does not
                        // replace it. A result name missing from LoginResult makes the parse above
                        // throw. A result outside the four ranked ones throws in
                        // PrioritizeInitReqResult. Either case ends the loop.
                        prioritized_problem = PrioritizeInitReqResult(prioritized_problem, connectResult);
                        LogHandler.LogDebug(this, "ConnectSrv", "Login result was not ok: " + connectResult.ToString());
                    }
                }

            }

            // Connected is false here only when every point was tried without success. The error
            // thrown is the highest-ranked problem seen.
            if (!Connected)
            {
                LogHandler.LogError(this, "ConnectSrv", "Connection to ACE Agent Server failed for default connection " + conn.Name);
                throw new LoginException(this, "ConnectSrv", prioritized_problem);
            }
        }

        /// <summary>
        /// Registered as SrvPort's lost-connection callback. A loss is ignored unless the user is
        /// connected and the host matches connectedHost. Otherwise Connected is cleared before
        /// throwing, so a later ConnectSrv does not log a duplicate connection.
        /// </summary>
        private void handleLostSocket(string host)
        {
            LogHandler.LogDebug(this, "handleLostSocket", "host: " + host);
            if(!Connected || connectedHost != host)
            {
                LogHandler.LogDebug(this, "handleLostSocket", "Discard lost socket since it is from a host we have stopped using: " + host);
                return;
            }

            Connected = false;
            throw new ReportException(this, "handleLostSocket", 14012, "Report lost connection with ACE Server");
        }

        /// <summary>
        /// Every message passed to this handler is logged as unhandled and otherwise ignored.
        /// </summary>
        private void handleNewMsg(SrvMsg apiMsg)
        {
            LogHandler.LogError(this, "handleNewMsg", "Unhandled message from ACE Server", apiMsg);
        }
        /// <summary>
        /// Ranks problems from worst to least: maxConcurrentConn, connectionRefused,
        /// protocolVersionNotSupported, unknownClient, then the initial no-reply error. The new
        /// result wins unless majorProblem is already ranked higher. For example, majorProblem
        /// maxConcurrentConn with newResult unknownClient returns maxConcurrentConn.
        /// </summary>
        private int PrioritizeInitReqResult(int majorProblem, LoginResult newResult)
        {
            // Connection refused is a sign that the agent server is Shutting down or undergoing maintenance.
            // This situation will be handled as if the 'no reply' situation
            if (newResult == LoginResult.maxConcurrentConn)
            {
                return LoginException.ERROR_NUM_maxConcurrentConn;
            }
            else if (newResult == LoginResult.connectionRefused)
            {
                if (majorProblem == LoginException.ERROR_NUM_maxConcurrentConn) return majorProblem; // Keep the worst problem
                else return LoginException.ERROR_NUM_connectionRefused;
            }
            else if (newResult == LoginResult.protocolVersionNotSupported)
            {
                if (majorProblem == LoginException.ERROR_NUM_maxConcurrentConn || majorProblem == LoginException.ERROR_NUM_connectionRefused) return majorProblem; // Keep the worst problem
                else return LoginException.ERROR_NUM_protocolVersionNotSupported;
            }
            else if (newResult == LoginResult.unknownClient)
            {
                if (majorProblem == LoginException.ERROR_NUM_maxConcurrentConn || majorProblem == LoginException.ERROR_NUM_connectionRefused || majorProblem == LoginException.ERROR_NUM_protocolVersionNotSupported) return majorProblem; // Keep the worst problem
                else return LoginException.ERROR_NUM_unknownClient;
            }
            else
                throw new ReportException(this, "PrioritizeInitReqResult", "Unknown result from initReq");
        }

        /// <summary>
        /// Performs a two-step handshake. A ConnectClient request yields the encoding, the public
        /// key and a timestamp. A register request then carries the login string, the password
        /// encrypted with that timestamp and, when SSO is used, an authorization code and a
        /// redirect URI. Returns a hint built from the combined results or throws LoginException.
        /// </summary>
        private async Task<LoginHint> LoginToSrv()
        {
            // result is what the caller sees. regClResult comes from the ConnectClient reply and
            // inputResult from the register reply.
            LoginResult result = LoginResult.ok;
            LoginResult regClResult = LoginResult.ok;
            LoginResult inputResult = LoginResult.ok;
            int days = 0;
            // code and redirectUri are sent empty when SSO is not used.
            string code = "";
            string redirectUri = "";

            SrvMsg reply = SrvPort.sendAndWait(new ConnectClientReq());
            if (reply is ConnectClientReply)
            {
                ConnectClientReply connectClientReply = reply as ConnectClientReply;

                publicKey = connectClientReply.PublicKey;
                codePage = connectClientReply.codePage;
                isoCharSet = connectClientReply.isoCharSet;
                currentEncoding = Encoding.GetEncoding(codePage);

                string timestamp = connectClientReply.Timestamp;

                // Uses the fixed code page 28591 rather than the server's codePage, so the
                // encrypted password does not depend on the negotiated encoding.
                string crypt = CGMD5Crypto.Encrypt(Password, timestamp, Encoding.GetEncoding(28591));
                regClResult = (LoginResult)Enum.Parse(typeof(LoginResult), connectClientReply.Result);
                if (connectClientReply.Success)
                {
                    // On success, licensesExceededAllowed is only logged here. It reaches the user
                    // later if nothing more important applies.
                    if (regClResult == LoginResult.licensesExceededAllowed)
                    {
                        LogHandler.LogDebug(this, "LoginToSrv", regClResult.ToString());
                    }

                    // SSO runs in two cases: no job id was given, the server enforces SSO and
                    // -nosso is absent; or the server enables SSO and -sso was given. Example:
                    // JobId 7 with SSO enforced and no -sso skips SSO and logs in with the
                    // password.
                    if ((ReportCommandLine.JobId == 0 && ReportUser.CurrentUser.SsoEnforced && !ReportCommandLine.NoSso)
                        || (ReportUser.CurrentUser.SsoEnabled && ReportCommandLine.Sso))
                    {

                        // Any failure here becomes the openid failed-to-get-code LoginException,
                        // including an empty AuthenticationCodes array. Only the first code is
                        // used.
                        try
                        {
                            ACEOidcClient.SignInResult input = await MySignInAsync();
                            code = input.AuthenticationCodes[0];
                            redirectUri = input.RedirectUrl;
                        }
                        catch (Exception ex)
                        {
                            LogHandler.LogDebug(this, "LoginToSrv", "Exception from ACEOidcClient.dll: " + ex.Message);
                            throw new LoginException(this, "LoginToSrv", LoginException.ERROR_NUM_openidFailedToGetCode);
                        }
                    }

                    SrvMsg registerMsg = SrvPort.sendAndWait(new registerReq(LoginStr, crypt, code, redirectUri));
                    if (registerMsg is RegisterClientReply)
                    {
                        RegisterClientReply registerClientReply = registerMsg as RegisterClientReply;
                        inputResult = (LoginResult)Enum.Parse(typeof(LoginResult), registerClientReply.Result);
                        // passwordExpired still counts as a login: the user name is stored and the
                        // caller receives the expired result to act on.
                        if (inputResult == LoginResult.ok || inputResult == LoginResult.passwordExpired)
                        {
                            UserName = registerClientReply.UserName;

                            if (inputResult == LoginResult.passwordExpired)
                            {
                                result = LoginResult.passwordExpired;
                            }
                            else
                            {
                                // For an ok login the hint is chosen in this order: password
                                // ending soon (with its days), then licenses exceeded, then ok.
                                if (registerClientReply.AllertPwdEnds)
                                {
                                    result = LoginResult.pwdSoonToBeExpired;
                                    days = registerClientReply.PwdValidDays;
                                }
                                else if (regClResult == LoginResult.licensesExceededAllowed)
                                {
                                    result = LoginResult.licensesExceededAllowed; // So, this is a message to user but does not prevent him to run report
                                }
                                else
                                {
                                    result = LoginResult.ok; // No licensesExceededAllowed specified and also not err_PWD_CHANGE
                                }
                            }

                            // When the login string differs from the server's user name, the login
                            // string is remembered in the registry. When they match, any stored
                            // login string is removed. The user id is stored in both cases.
                            if (LoginStr != UserName)
                            {
                                CGRegistry.SetLatestLoginStr("Report", LoginStr);
                            }
                            else
                            {
                                CGRegistry.DelLatestLoginStr("Report");
                            }

                            CGRegistry.SetLatestUserId("Report", UserName);

                            LogHandler.LogDebug(this, "LoginToSrv", "Successful login to ACE Server.");

                            LogHandler.SetUserName(UserName);
                        }
                        else
                        {
                            throw new LoginException(this, "LoginToSrv", inputResult);
                        }
                    }
                    else
                    {
                        LogHandler.LogError(this, "LoginToSrv", "No reply on registerClient!");
                        throw new LoginException(this, "LoginToSrv", LoginException.ERROR_NUM_failedToConnectToAgentServer); // No reply
                    }
                }
                else
                    throw new LoginException(this, "LoginToSrv", regClResult);
            }
            else
            {
                LogHandler.LogError(this, "LoginToSrv", "No reply on connectClient!");
                throw new LoginException(this, "LoginToSrv", LoginException.ERROR_NUM_failedToConnectToAgentServer); // No reply
            }

            // Only pwdSoonToBeExpired carries the remaining days, and every other result gives a
            // plain LoginHint.
            if (result == LoginResult.pwdSoonToBeExpired)
            {
                return new PasswordLoginHint(LoginException.MapResultToErrorNum(result), days);
            }
            else
            {
                return new LoginHint(LoginException.MapResultToErrorNum(result));
            }
        }
        /// <summary>
        /// Reads all SSO settings from CurrentUser, as filled by ConnectSrv. SsoLoginTimeout is
        /// multiplied by 1000 before it is passed, so 60 becomes 60000.
        /// </summary>
        private async Task<ACEOidcClient.SignInResult> MySignInAsync()
        {
            ACEOidcClient.AceOpenIdConnectClient client = new ACEOidcClient.AceOpenIdConnectClient();


            return await client.SignInAsync(ReportUser.CurrentUser.SsoAdfsEndpoint, ReportUser.CurrentUser.EdgeUrlCompanyName, ReportUser.CurrentUser.SsoCodeChallenge, ReportUser.CurrentUser.SsoLoginTimeout*1000, ReportUser.CurrentUser.SsoLoopbackPort, ReportUser.CurrentUser.SsoLoopbackPortSpan, 1);
        }

        /// <summary>
        /// Describes the job the report runs for. Only JobId comes from the caller; the other ids
        /// start at 0 with StandardReport true, and all of them can be set later.
        /// </summary>
        public class JobInformation
        {
            public JobInformation(int jobId)
            {
                JobId = jobId;
                ReportId = 0;
                StandardReport = true;
                FilterId = 0;
                CollectionId = 0;
                LayoutId = 0;
            }
            public int JobId { get; set; }
            public int ReportId { get; set; }
            public bool StandardReport { get; set; }
            public int FilterId { get; set; }
            public int CollectionId { get; set; }
            public int LayoutId { get; set; }
        }

        /// <summary>
        /// Backing field for CurrentUser, assigned only at the end of the constructor.
        /// </summary>
        private static ReportUser fCurrentUser;

        #endregion
    }
}
