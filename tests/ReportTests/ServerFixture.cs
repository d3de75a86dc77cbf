// Runs the stand-in for the report server (stubs/ReportServer) inside the test process for the
// server-backed tests, points the client's registry at it and logs in as the GUI does.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ACE.CGCommon;
using ACE.Registry;
using ACE.ReportLib;
using ACE.ReportServer;
using Microsoft.Win32;
using Xunit;

namespace ACE.Tests
{
    /// <summary>
    /// Every test class that talks to the server is [Collection("server")]: ReportUser and
    /// DbPort.DbCache are one per process, so they share one server and one login.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    public class ServerFixture : IDisposable
    {
        public const string ConnectionName = "stub";
        public const string UserName = "anna";
        public const string Password = "secret1";

        /// <summary>
        /// Starts the server on a free loopback port with the data.xml beside the tests, writes the
        /// connection keys (the default connection, host 127.0.0.1 and its port) before anything
        /// reads CGRegistry, makes the one ReportUser and logs in as anna.
        /// </summary>
        public ServerFixture()
        {
            Server = new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
            Server.Start(0);
            WriteConnection(Server.Port);

            // With no synchronization context the message handler runs on its own thread, as it
            // does outside the GUI.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                new ReportUser(new CGMsgHandler(null, 30000), "english", new AssemblyInfo(typeof(ServerFixture).Assembly), 0);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            Connect();
        }

        public Server Server { get; private set; }

        public ReportUser User
        {
            get { return ReportUser.CurrentUser; }
        }

        /// <summary>
        /// Connects to the default connection and logs in as anna, as DialogLogin does.
        /// </summary>
        public void Connect()
        {
            User.ConnectSrv(CGRegistry.Connections.DefaultConnection, "report", "ACE Report");
            LogIn(UserName, Password);
        }

        /// <summary>
        /// Logs in on the open connection, as DialogLogin does on a second OK.
        /// </summary>
        public LoginHint LogIn(string userName, string password)
        {
            return User.Login(userName, password, "english").GetAwaiter().GetResult();
        }

        /// <summary>
        /// The term of the name in the login's cache.
        /// </summary>
        public static Term TermOf(string name)
        {
            return DbPort.DbCache.AllTerms.Find(t => t.DbName == name);
        }

        /// <summary>
        /// DialogCreateSchedule: a new job on the standard report with the report's time unit.
        /// </summary>
        public static ReportJob NewJob(string name)
        {
            ReportJob job = new ReportJob();
            job.Report = DbPort.DbCache.AllStdReports.First(r => r.GuiName == "Agent calls");
            job.TimeUnit = job.Report.DefaultTimeUnit;
            job.TimePeriod = new PreviousTimePeriod(job.TimeUnit);
            job.GuiName = name;
            return job;
        }

        public void Dispose()
        {
            Server.Stop();
        }

        private static void WriteConnection(int port)
        {
            using (RegistryKey connections = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ACE\Connections"))
            {
                connections.SetValue("DefaultConnection", ConnectionName);
                connections.DeleteSubKeyTree(ConnectionName, false);
                using (RegistryKey connection = connections.CreateSubKey(ConnectionName))
                {
                    connection.SetValue("AutoUpdateEndpoints", 0, RegistryValueKind.DWord);
                    connection.SetValue("edgeUrlCompanyName", "");
                    using (RegistryKey endpoint = connection.CreateSubKey("127.0.0.1"))
                        endpoint.SetValue("Port", port, RegistryValueKind.DWord);
                }
            }
        }
    }
}
