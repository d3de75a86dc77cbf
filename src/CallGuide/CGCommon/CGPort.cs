/*
 * Keeps one TCP link to a server and routes socket work through messages posted to the port's own
 * thread, so socket, stream and latestAr are changed only by posted handlers. Connect, Disconnect
 * and SendToSrv only post work, while Connected posts a request and returns its result. Each read
 * callback posts handleData, which copies the received bytes and posts doHandleData. That step
 * feeds the parser, whose callbacks reach the subclass's two abstract handlers, and only then
 * starts the next read. A failed or zero-byte read, or a failed write, leads to
 * handleDisconnected, which closes the link and hands ConnectionLost to the owner.
 */
using System;
using System.Text;
using System.Net.Sockets;
using ACE.CGCommon;
using System.Threading;
using ACE.InformantAPI;



namespace ACE.CGCommon
{
    //============================================================================
    public abstract class CGPort : CGThread
    {
        /// <summary>
        /// Host of the current link; handleDisconnected compares reports against it to ignore those
        /// about an earlier host.
        /// </summary>
        protected string activeHost;
        private object clLocker = new object();
        /// <summary>
        /// Guarded by clLocker so setting it and reading it in handleDisconnected cannot race.
        /// </summary>
        private Action<string> fConnectionLost;

        /// <summary>
        /// Called through the parser for each complete message from the server.
        /// </summary>
        protected abstract void handleMsgFromSrv(InformantMsg apiMsg);
        /// <summary>
        /// Called through the parser with the text of a request it could not complete.
        /// </summary>
        protected abstract void handleIncompleteRequestFromSrv(string faultyRequest);
        
        //**********************************
        //  PUBLIC
        //**********************************

        //----------------------------------
        public CGPort(CGMsgHandler owner, bool CreateStarted, double timeoutMilliSec = 30000d) : base(owner, false, timeoutMilliSec)
        {
            // The base is built with false for starting, so the thread can only start below, after
            // both parser handlers are set.
            parser.CompleteMessage = handleMsgFromSrv;
            parser.IncompleteRequest = handleIncompleteRequestFromSrv;

            if (CreateStarted)
            {
                Start();
            }
        }




        //----------------------------------
        public bool Connected
        {
            get
            {
                // The flag is read on the port's thread by posting doGetConnected, and GetResult
                // returns the answer, with Timeout passed along.
                Request<object, bool> r = new Request<object, bool>(doGetConnected, this, Timeout);
                Post(r);
                return r.GetResult();
            }
        }

        //----------------------------------
        public bool Connect(string host, int port)
        {
            // Connected posts its request after this connect, so with posts handled in order the
            // answer reflects this attempt.
            Post(new EventMsg<string, int>(doConnect, host, port));
            return Connected;
        }

        //----------------------------------
        public Action<string> ConnectionLost
        {
            get
            {
                lock (clLocker)
                {
                    return fConnectionLost;
                }
            }
            set
            {
                lock (clLocker)
                {
                    fConnectionLost = value;
                }
            }
        }

        //----------------------------------
        public void Disconnect()
        {
            // Only queues the close, so the link may still be open when this returns.
            Post(new EventMsg(doDisconnect));
        }

        //----------------------------------
        public void SendToSrv(InformantMsg ApiMsg)
        {
            Post(new EventMsg<InformantMsg>(doSendToSrv, ApiMsg));
        }

        //----------------------------------
        protected void doSendToSrv(InformantMsg Msg)
        {
            LogHandler.LogDebug(this, "doSendToSrv", "Sending message to server.", Msg);
            try
            {
                // Only the message's ToString text is sent, as UTF-8 bytes, with no framing added
                // around it.
                byte[] data = Encoding.UTF8.GetBytes(Msg.ToString());
                stream.Write(data, 0, data.Length);
            }

            catch (Exception err)
            {
                LogHandler.LogDebug(this, "doSendToSrv", "Failed to send message to server.", Msg, err.Message);
                // A failed write is treated as a lost link for the current host.
                handleDisconnected(activeHost);
            }
        }

        //----------------------------------
        protected void handleDisconnected(string host)
        {
            LogHandler.LogDebug(this, "handleDisconnected", "Socket disconnected for host: "+host);
            // A report about a host that is no longer active, such as one posted before a
            // reconnect to another host, is ignored.
            if (activeHost == host)
            {
                doDisconnect();

                // doDisconnect does not clear activeHost, so it still names the lost host when the
                // owner runs the callback.
                if (ConnectionLost != null) Owner.RunCode2(ConnectionLost, activeHost);
            }
            else
            {
                LogHandler.LogDebug(this, "handleDisconnected", "Disconnect for a host not used anymore: "+host);
            }
        }




        //**********************************
        //  PRIVATE
        //**********************************

        private const int buffersize = 8192;

        /// <summary>
        /// Receives raw byte chunks and reports results through the two abstract handlers.
        /// </summary>
        InformantProtocol parser = new InformantProtocol();


        private NetworkStream stream;
        private TcpClient socket;
        /// <summary>
        /// Null after doDisconnect, so the result of any earlier read fails the match in
        /// handleData.
        /// </summary>
        private IAsyncResult latestAr;


        //----------------------------------
        private void handleData(IAsyncResult ar)
        {
            // Runs on the port's thread, posted by the read's callback. A null stream means the
            // link was already closed, so the result is dropped.
            if (stream == null) return;

            // A result of an older read is dropped too: its link was closed or replaced meanwhile.
            if (ar != latestAr)
            {
                LogHandler.LogDebug(this, "handleData", "Result on old BeginRead");
                return;
            }

            try
            {
                // A result of zero bytes means the server closed its side of the link.
                int bytes = stream.EndRead(ar);
                if (bytes > 0)
                {
                    // create a copy of recived data
                    byte[] buffer = ar.AsyncState as byte[];
                    // Only the filled part is copied; for example, 300 bytes read into the
                    // 8192-byte buffer give a 300-byte chunk.
                    byte[] trimmedBuffer = new byte[bytes];
                    Array.Copy(buffer, trimmedBuffer, bytes);
                    // ar goes along so doHandleData can check that the link is still current
                    // before reading again.
                    Post(new EventMsg(() => doHandleData(trimmedBuffer, ar)));
                }
                else
                {
                    LogHandler.LogDebug(this, "handleData", "Failed to read socket.");
                    Post(new EventMsg<string>(handleDisconnected, activeHost));
                }
            }
            catch (Exception err)
            {
                LogHandler.LogDebug(this, "handleData", "Failed to read socket.", err.Message);
                Post(new EventMsg<string>(handleDisconnected, activeHost));
            }
        }

        //----------------------------------
        private void doDisconnect()
        {
            // Every field ends up null, so connected turns false and late read results fail the
            // checks in handleData.
            if (socket != null) socket.Close();
            socket = null;
            if (stream != null) stream.Dispose();
            stream = null;
            latestAr = null;
        }

        //----------------------------------
        private bool doGetConnected(object o)
        {
            return connected;
        }

        //----------------------------------
        private void doConnect(string host, int port)
        {
            // Any earlier link is dropped first, open or not, so only one socket is active at a
            // time.
            doDisconnect();

            try
            {
                socket = new TcpClient();
                LogHandler.LogDebug(this, "doConnect", "Open socket to ACE Agent Server.", host, port);
                socket.Connect(host, port);
                stream = socket.GetStream();
                // activeHost is set only after a successful connect, so a failed attempt keeps the
                // earlier name.
                activeHost = host;
                askSocketForData();
            }
            catch (Exception)
            {
                // A failed attempt can leave socket set but unconnected and stream null, so
                // connected reads false.
                LogHandler.LogDebug(this, "doConnect", "Failed to connect to ACE Agent Server.", host, port);
            }
        }

        //----------------------------------
        private bool connected
        {
            get
            {
                // TcpClient.Connected reports the state as of the last socket operation, so a
                // dropped link can read true until a read or write fails.
                return socket != null && socket.Connected;
            }
        }

        //----------------------------------
        private void askSocketForData()
        {
            // Each read gets its own buffer of buffersize bytes.
            byte[] buffer = new byte[buffersize];
            // The buffer goes in as the async state so handleData can read the bytes from it. The
            // callback is posted, so handleData runs on the port's thread after latestAr is set.
            latestAr = stream.BeginRead(buffer, 0, buffersize, ar => Post(new EventMsg(() => handleData(ar))), buffer);
        }

        //----------------------------------
        private void doHandleData(byte[] buffer, IAsyncResult ar)
        {
            // Each chunk goes to the parser as received, so any message boundaries are left to the
            // parser.
            parser.Parse(buffer);
            // The next read starts only after this chunk is parsed, which keeps chunks in arrival
            // order, and only while the link the chunk came on is still the current one.
            if (ar == latestAr) askSocketForData();
        }




    }
}
