// The stand-in for the report server: the listener on 127.0.0.1, the store loaded from data.xml
// and the RSA key, shared by all sessions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;

namespace ACE.ReportServer
{
    public class Server
    {
        /// <summary>
        /// Loads the store. A pwd_changed of -N becomes the date N days before today.
        /// </summary>
        public Server(string dataFile)
        {
            Data = XDocument.Load(dataFile);
            foreach (XElement agent in Table("agent").Elements())
            {
                string changed = (string)agent.Attribute("pwd_changed") ?? "";
                if (changed.StartsWith("-"))
                    agent.SetAttributeValue("pwd_changed", DateTime.Today.AddDays(int.Parse(changed)).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            }
            Rsa = new RSACryptoServiceProvider(1024);
        }

        /// <summary>
        /// The store: under the root one element per table holding row elements, whose attributes
        /// are the columns; and the element config.
        /// </summary>
        public XDocument Data { get; private set; }

        /// <summary>
        /// Held while a request is handled: one request at a time over all sessions.
        /// </summary>
        public object Lock { get; } = new object();

        public int Port { get; private set; }

        internal RSACryptoServiceProvider Rsa { get; private set; }

        /// <summary>
        /// Sessions that passed connectClient.
        /// </summary>
        internal int ConnectedSessions { get; set; }

        public string Config(string name)
        {
            return (string)Data.Root.Element("config").Attribute(name) ?? "";
        }

        public int ConfigInt(string name)
        {
            return int.Parse(Config(name), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The element of a table; made empty when the data file has none.
        /// </summary>
        public XElement Table(string name)
        {
            XElement table = Data.Root.Element(name);
            if (table == null)
            {
                table = new XElement(name);
                Data.Root.Add(table);
            }
            return table;
        }

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free port, found in Port afterwards.
        /// </summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "ReportServer" }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (sessions)
            {
                foreach (Session session in sessions.ToList())
                    session.Close();
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Session session = new Session(this, client);
                lock (sessions)
                    sessions.Add(session);
                new Thread(session.Run) { IsBackground = true, Name = "ReportServer session" }.Start();
            }
        }

        internal void Remove(Session session)
        {
            lock (sessions)
                sessions.Remove(session);
        }

        private TcpListener listener;
        private List<Session> sessions = new List<Session>();
    }
}
