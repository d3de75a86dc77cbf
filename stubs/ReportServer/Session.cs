// The stand-in for the report server: one client connection, its requests answered in order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ACE.InformantAPI;

namespace ACE.ReportServer
{
    internal class Session
    {
        public Session(Server server, TcpClient client)
        {
            this.server = server;
            this.client = client;
        }

        /// <summary>
        /// The agent_name of the user that passed registerClient; null before.
        /// </summary>
        public string AgentName { get; private set; }

        public void Run()
        {
            InformantProtocol protocol = new InformantProtocol();
            protocol.CompleteMessage = Handle;
            protocol.IncompleteRequest = text => Console.Error.WriteLine("ReportServer: bad message: " + text);
            byte[] buffer = new byte[8192];
            try
            {
                stream = client.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    protocol.Parse(buffer.Take(count).ToArray());
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (server.Lock)
                {
                    Rollback();
                    if (counted)
                        server.ConnectedSessions--;
                    counted = false;
                }
                server.Remove(this);
                client.Close();
            }
        }

        public void Close()
        {
            client.Close();
        }

        private void Handle(InformantMsg msg)
        {
            lock (server.Lock)
            {
                try
                {
                    KeyValueList request = msg.Data[0] as KeyValueList ?? new KeyValueList();
                    switch (msg.Data.Name)
                    {
                        case "initRequest": InitRequest(request); break;
                        case "connectClient": ConnectClient(); break;
                        case "registerClient": RegisterClient(request); break;
                        case "keepAlive": Send(new MetaList("keepAlive")); break;
                        case "changePassword": ChangePassword(request); break;
                        case "transactionBegin": TransactionBegin(); break;
                        case "transactionCommit":
                        case "transactionRollback": TransactionEnd(msg.Data.Name, request); break;
                        case "callStoredProc":
                            foreach (MetaList reply in CallInTransaction(request["transactionId"].ToString(), msg))
                                Send(reply);
                            break;
                        default:
                            Console.Error.WriteLine("ReportServer: unknown message: " + msg);
                            break;
                    }
                }
                catch (Exception e) when (!(e is IOException || e is ObjectDisposedException))
                {
                    Console.Error.WriteLine("ReportServer: " + msg + " failed: " + e);
                }
            }
        }

        private void Send(MetaList data)
        {
            InformantMsg reply = new InformantMsg();
            reply.MessageType = "reply";
            reply.Data = data;
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The endpoint list is exactly the address and port listened on; the settings come from
        /// the config of data.xml.
        /// </summary>
        private void InitRequest(KeyValueList request)
        {
            KeyValueList kv = new KeyValueList();
            kv["result"] = new Identifier("ok");
            kv["timeoutRequestToServer"] = new Num(server.ConfigInt("timeout"));
            kv["serverPingTime"] = new Num(server.ConfigInt("ping_time"));
            kv["encryptedTcpAgent"] = new Num(0);
            kv["ssoEnabled"] = new Num(server.ConfigInt("sso_enabled"));
            kv["ssoEnforced"] = new Num(server.ConfigInt("sso_enforced"));
            kv["onlineHelpBaseUrl"] = new Literal(server.Config("online_help_url"));
            kv["edgeUrlCompanyName"] = new Literal(request["edgeUrlCompanyName"].ToString());
            ValueList endpoints = new ValueList();
            endpoints.Add(new Literal("127.0.0.1"));
            endpoints.Add(new Num(server.Port));
            Send(new MetaList("initRequest") { kv, endpoints });
        }

        /// <summary>
        /// A fresh challenge each time; more connected sessions than max_sessions are refused.
        /// </summary>
        private void ConnectClient()
        {
            string result = "ok";
            if (!counted)
            {
                if (server.ConnectedSessions >= server.ConfigInt("max_sessions"))
                    result = "maxConcurrentConn";
                else
                {
                    server.ConnectedSessions++;
                    counted = true;
                }
            }
            timeStamp = DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
            KeyValueList kv = new KeyValueList();
            kv["result"] = new Identifier(result);
            kv["timeStamp"] = new Literal(timeStamp);
            kv["licenseStatus"] = new Identifier("valid");
            kv["publicKey"] = new Literal(server.Rsa.ToXmlString(false));
            kv["codePage"] = new Num(28591);
            kv["isoCharSet"] = new Identifier("false");
            Send(new MetaList("connectClient") { kv });
        }

        /// <summary>
        /// The password sent is the lower-case hex MD5 of the Latin-1 bytes of the stored password
        /// followed by this session's challenge. With sso_enabled, a sign-in code (the sign-in
        /// stand-in's: the user's name) and a redirect address log that user in without a
        /// password. A failed attempt keeps an earlier login.
        /// </summary>
        private void RegisterClient(KeyValueList request)
        {
            string code = request["ssoCode"].ToString();
            bool sso = code != "" && server.ConfigInt("sso_enabled") == 1;
            string login = sso ? code : request["userName"].ToString();
            XElement agent = server.Table("agent").Elements()
                .FirstOrDefault(a => string.Equals((string)a.Attribute("agent_name"), login, StringComparison.OrdinalIgnoreCase));
            string result;
            int validDays = -1;
            if (!counted)
                result = "notConnected";
            else if (sso && (agent == null || request["ssoLandingPage"].ToString() == ""))
                result = "samlValidateFailed";
            else if (sso)
            {
                AgentName = (string)agent.Attribute("agent_name");
                result = "ok";
            }
            else if (agent == null || Md5((string)agent.Attribute("password") + timeStamp) != request["password"].ToString())
                result = "passwordNotAccepted";
            else
            {
                AgentName = (string)agent.Attribute("agent_name");
                DateTime changed = DateTime.ParseExact((string)agent.Attribute("pwd_changed"), "yyyyMMdd", CultureInfo.InvariantCulture);
                int daysLeft = server.ConfigInt("pwd_max_age_days") - (DateTime.Today - changed).Days;
                if (daysLeft < 0)
                    result = "passwordExpired";
                else
                {
                    result = "ok";
                    if (daysLeft <= server.ConfigInt("pwd_warn_days"))
                        validDays = daysLeft;
                }
            }
            KeyValueList kv = new KeyValueList();
            kv["result"] = new Identifier(result);
            kv["userName"] = new Literal(result == "ok" || result == "passwordExpired" ? AgentName : "");
            if (validDays >= 0)
                kv["pwdValidDays"] = new Num(validDays);
            Send(new MetaList("registerClient") { kv });
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.GetEncoding(28591).GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Both passwords come RSA-encrypted (PKCS#1 v1.5, Base64) with the key of connectClient.
        /// The old password goes to pwd_history.
        /// </summary>
        private void ChangePassword(KeyValueList request)
        {
            XElement agent = server.Table("agent").Elements().FirstOrDefault(a => (string)a.Attribute("agent_name") == AgentName);
            string result;
            if (agent == null)
                result = "notConnected";
            else
            {
                string current = Decrypt(request["currentPassword"].ToString());
                string password = Decrypt(request["newPassword"].ToString());
                string stored = (string)agent.Attribute("password");
                if (current != stored)
                    result = "invalidCurrentPassword";
                else if (password == stored || server.Table("pwd_history").Elements()
                         .Any(h => (string)h.Attribute("agent_name") == AgentName && (string)h.Attribute("password") == password))
                    result = "passwordAlreadyUsed";
                else
                {
                    server.Table("pwd_history").Add(new XElement("row", new XAttribute("agent_name", AgentName), new XAttribute("password", stored)));
                    agent.SetAttributeValue("password", password);
                    agent.SetAttributeValue("pwd_changed", DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    result = "ok";
                }
            }
            KeyValueList kv = new KeyValueList();
            kv["result"] = new Identifier(result);
            Send(new MetaList("changePassword") { kv });
        }

        private string Decrypt(string base64)
        {
            return Encoding.GetEncoding(28591).GetString(server.Rsa.Decrypt(Convert.FromBase64String(base64), false));
        }

        /// <summary>
        /// A transaction keeps how to undo each change its procedures make to the store; a
        /// rollback undoes them, newest first.
        /// </summary>
        private void TransactionBegin()
        {
            transactionId = (++transactionCount).ToString(CultureInfo.InvariantCulture);
            undo = new List<Action>();
            KeyValueList kv = new KeyValueList();
            kv["result"] = new Identifier("ok");
            kv["transactionId"] = new Literal(transactionId);
            Send(new MetaList("transactionBegin") { kv });
        }

        private void TransactionEnd(string name, KeyValueList request)
        {
            string id = request["transactionId"].ToString();
            string result = "transactionNotFound";
            if (undo != null && id == transactionId)
            {
                if (name == "transactionRollback")
                    Rollback();
                undo = null;
                result = "ok";
            }
            KeyValueList kv = new KeyValueList();
            kv["result"] = new Identifier(result);
            kv["transactionId"] = new Literal(id);
            Send(new MetaList(name) { kv });
        }

        /// <summary>
        /// Runs a procedure; one of the open transaction records how to undo its changes.
        /// </summary>
        private List<MetaList> CallInTransaction(string id, InformantMsg msg)
        {
            if (undo == null || id != transactionId)
                return Procedures.Call(server, AgentName, msg);

            server.Data.Changing += BeforeChange;
            server.Data.Changed += AfterChange;
            try
            {
                return Procedures.Call(server, AgentName, msg);
            }
            finally
            {
                server.Data.Changing -= BeforeChange;
                server.Data.Changed -= AfterChange;
            }
        }

        private void BeforeChange(object sender, XObjectChangeEventArgs e)
        {
            XElement element = sender as XElement;
            XAttribute attribute = sender as XAttribute;
            if (e.ObjectChange == XObjectChange.Remove && element != null)
            {
                XElement parent = element.Parent;
                XNode previous = element.PreviousNode;
                undo.Add(() => { if (previous != null) previous.AddAfterSelf(element); else parent.AddFirst(element); });
            }
            else if ((e.ObjectChange == XObjectChange.Remove || e.ObjectChange == XObjectChange.Value) && attribute != null)
            {
                XElement parent = attribute.Parent;
                XName name = attribute.Name;
                string value = attribute.Value;
                undo.Add(() => parent.SetAttributeValue(name, value));
            }
        }

        private void AfterChange(object sender, XObjectChangeEventArgs e)
        {
            if (e.ObjectChange == XObjectChange.Add && (sender is XElement || sender is XAttribute))
                undo.Add(() => { if (sender is XNode) ((XNode)sender).Remove(); else ((XAttribute)sender).Remove(); });
        }

        private void Rollback()
        {
            if (undo == null)
                return;
            for (int i = undo.Count - 1; i >= 0; i--)
                undo[i]();
            undo = null;
        }

        private static int transactionCount;

        private Server server;
        private TcpClient client;
        private NetworkStream stream;
        private bool counted;
        private string timeStamp;
        private string transactionId;
        private List<Action> undo;
    }
}
