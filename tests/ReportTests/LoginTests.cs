/*
 * Exercises login and connection handling against the fixture shared by the "server" collection,
 * whose tests xUnit runs one at a time on a single fixture instance. Tests that log in as another
 * user, change the server's config or add registry keys restore the fixture's user and connection
 * in a finally block, because later tests read server.User and the process cache. ChangePassword
 * builds the same encrypted request that the password dialog sends and returns the server's reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ACE.Crypto;
using ACE.Registry;
using ACE.ReportLib;
using ACE.ReportProtocol;
using Microsoft.Win32;
using Xunit;

namespace ACE.Tests
{
    /// <summary>
    /// The login dialog's jobs: connect and log in, a refused password, single sign-on, the
    /// password change, a connection whose server does not answer, and the machine settings that a
    /// start copies down.
    /// </summary>
    [Collection("server")]
    public class LoginTests
    {
        private readonly ServerFixture server;

        public LoginTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void LoginFillsTheCacheWithTheUsersRightsAndAreas()
        {
            Assert.Equal("anna", server.User.UserName);
            // The cache keeps rights per right and object class: modify is granted on statReport,
            // while reportToFile has USER but not modify.
            Assert.True(DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.modify, "statReport"));
            Assert.True(DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.USER, "reportToFile"));
            Assert.False(DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.modify, "reportToFile"));
            OrgArea sales = DbPort.DbCache.ReportAccessAreas.Find(o => o.GuiName == "Sales");
            Assert.True(sales.HasOrgAreaAccess);
            // The sub-areas are listed in this order under their parent area.
            Assert.Equal(new[] { "North", "South" }, sales.SubAreas.ConvertAll(s => s.GuiName));
            Assert.Equal(366, DbPort.DbCache.GlobalParams.AsInt("reportMaxDaysAllowed"));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            LoginException refused = Assert.Throws<LoginException>(() => server.LogIn("anna", "wrong"));
            Assert.Equal(LoginException.ERROR_NUM_passwordNotAccepted, refused.ErrorCode);
        }

        [Fact]
        public void PasswordChangeIsStoredAndTheOldPasswordNoLongerCounts()
        {
            // Logs in as a second user so that the fixture user's password is never changed; the
            // finally block logs the fixture user back in for the tests that follow.
            server.LogIn("bert", "secret2");
            try
            {
                Assert.Equal("ok", ChangePassword("secret2", "other22").Result);
                // Once the password has changed, the old one no longer counts as current, so a
                // second change that uses it is refused with a status rather than an exception.
                Assert.Equal("invalidCurrentPassword", ChangePassword("secret2", "third33").Result);
                Assert.Throws<LoginException>(() => server.LogIn("bert", "secret2"));
                server.LogIn("bert", "other22");
            }
            finally
            {
                server.LogIn(ServerFixture.UserName, ServerFixture.Password);
            }
        }

        [Fact]
        public void EnforcedSingleSignOnLogsInTheSignedInUserAndRefusesAnUnknownOne()
        {
            // Turns on enforced single sign-on in the fixture server's config; the finally block
            // turns it off again.
            server.Server.Data.Root.Element("config").SetAttributeValue("sso_enforced", "1");
            try
            {
                server.User.ConnectSrv(CGRegistry.Connections.DefaultConnection, "report", "ACE Report");
                // With sign-on enforced, the user comes from this environment variable, while
                // LogIn is given an empty name and password.
                Environment.SetEnvironmentVariable("ACE_SSO_USER", "bert");
                server.LogIn("", "");
                Assert.Equal("bert", server.User.UserName);
                // The process keeps the cache of its first login: load the one a start as bert makes.
                DatabaseCache cache = new DatabaseCache();
                Assert.Contains(cache.AccessFunctions.All, a => a.Right == AccessRight.view && a.ObjectClassName == "reportToFile");
                Assert.False(cache.AccessFunctions.HasAccessFunction(AccessRight.own, "statReport"));

                Environment.SetEnvironmentVariable("ACE_SSO_USER", "nobody");
                // A name the server does not know fails validation with its own error number.
                LoginException refused = Assert.Throws<LoginException>(() => server.LogIn("", ""));
                Assert.Equal(LoginException.ERROR_NUM_samlValidateFailed, refused.ErrorCode);
            }
            finally
            {
                // Clears the variable and the flag, then reconnects, which the next test shows
                // leaves the fixture user logged in.
                Environment.SetEnvironmentVariable("ACE_SSO_USER", null);
                server.Server.Data.Root.Element("config").SetAttributeValue("sso_enforced", "0");
                server.Connect();
            }
        }

        [Fact]
        public void ConnectingAgainToTheSameServerKeepsTheNewLink()
        {
            server.Connect();
            server.Connect();
            Assert.Equal("anna", server.User.UserName);
        }

        [Fact]
        public void ConnectionWithNoServerFailsWithItsNumber()
        {
            // Binding to port 0 lets the operating system pick a free port; stopping the listener
            // leaves nothing listening there, so the connection attempt fails.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // A connection entry under the current user: its subkey names the host and holds the
            // port as a DWORD.
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ACE\Connections\nothing"))
            {
                using (RegistryKey endpoint = key.CreateSubKey("127.0.0.1"))
                    endpoint.SetValue("Port", port, RegistryValueKind.DWord);
                try
                {
                    LoginException failed = Assert.Throws<LoginException>(() => server.User.ConnectSrv(new Connection(key, "nothing"), "report", "ACE Report"));
                    Assert.Equal(LoginException.ERROR_NUM_failedToConnectToAgentServer, failed.ErrorCode);
                }
                finally
                {
                    server.Connect();
                }
            }
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ACE\Connections\nothing");
        }

        [Fact]
        public void MachineStampWithoutConnectionsKeepsTheUsersConnections()
        {
            using (RegistryKey machine = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ACE"))
                machine.SetValue("LatestUpdate", "20240101 12:00:00");
            try
            {
                // A start: CGRegistry syncs the machine's settings down to the user once.
                typeof(CGRegistry).TypeInitializer.Invoke(null, null);
                // The default connection is still the fixture's, so a sync from a machine key with
                // no connections keeps the user's connections.
                Assert.Equal(ServerFixture.ConnectionName, CGRegistry.Connections.DefaultConnection.Name);
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ACE");
                // The false arguments keep DeleteValue and DeleteSubKeyTree from throwing when the
                // value or subtree is missing.
                using (RegistryKey user = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ACE", true))
                    user.DeleteValue("LatestSyncToLocalMachine", false);
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ACE\Logging", false);
            }
        }

        /// <summary>
        /// What DialogChangePwd sends: both passwords encrypted with the server's key.
        /// </summary>
        private ChangePasswordReply ChangePassword(string current, string changed)
        {
            // The key comes from the login. Each password is encrypted separately from its Latin-1
            // bytes, and the reply is cast from the result of sendAndWait.
            RSACrypto crypto = new RSACrypto(server.User.publicKey);
            Encoding latin1 = Encoding.GetEncoding(28591);
            ChangePasswordReq msg = new ChangePasswordReq(crypto.Encrypt(latin1.GetBytes(current)), crypto.Encrypt(latin1.GetBytes(changed)));
            return (ChangePasswordReply)server.User.SrvPort.sendAndWait(msg);
        }
    }
}
