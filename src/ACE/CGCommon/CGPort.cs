using System;
using System.Net.Sockets;
using System.Text;

using ACE.InformantAPI;

namespace ACE.CGCommon
{
    /// <summary>
    /// Creates a socket in its own thread. A read is always asked for with an
    /// event-based structure (CGMsgHandler.EventMsg).
    /// This means that each action taken corresponds to something that actually
    /// happened in the thread. E.g. to ask for a read, the class must already
    /// be connected. Asking for a read blocks the thread (non-blocking in state-terms)
    /// until a message has arrived.
    /// The actual reading is done in handleData, which is an asynch-callback. This has been
    /// neccessary to perform due to the difficulty of finding some way to detect
    /// a brokencable while in a synch-read.
    /// </summary>
    public abstract class CGPort : CGThread
    {
        /// <summary>
        /// Each read allocates a fresh buffer of this size, so one read returns at most 8192 bytes
        /// and longer messages arrive over several reads.
        /// </summary>
        private const int buffersize = 8192;
        protected string activeHost;

        private Action<string> fConnectionLost;

        /// <summary>
        /// The parser is given raw byte chunks and raises CompleteMessage or IncompleteRequest when
        /// a chunk finishes a message or a request it cannot complete.
        /// </summary>
        private InformantProtocol parser = new InformantProtocol();

        private NetworkStream stream;
        TcpClient socket;

        /// <summary>
        /// Only the most recent BeginRead is kept, so handleData can tell a callback from an
        /// earlier read apart from the current one.
        /// </summary>
        IAsyncResult latestAr;

        /// <summary>
        /// Guards only the ConnectionLost delegate, which is set from outside but read on the port
        /// thread.
        /// </summary>
        private object clLocker = new object();

        protected abstract void handleMsgFromSrv(InformantMsg apiMsg);
        protected abstract void handleIncompleteRequestFromSrv(string faultyRequest);

        /// <summary>
        /// The base thread is always created unstarted so the parser callbacks are wired before any
        /// message can be handled; Start is called only afterwards when CreateStarted is set.
        /// </summary>
        public CGPort(CGMsgHandler owner, bool CreateStarted, double timeoutMilliSec = 30000)
                : base(owner, false, timeoutMilliSec)
        {
            parser.CompleteMessage = handleMsgFromSrv;
            parser.IncompleteRequest = handleIncompleteRequestFromSrv;

            if (CreateStarted) Start();
        }

        public bool Connected
        {
            get
            {
                // Runs doGetConnected on the port thread and waits up to Timeout for the answer,
                // so the state read matches the order of posted actions.
                CGMsgHandler.Request<object, bool> Req = new CGMsgHandler.Request<object, bool>(doGetConnected, this, Timeout);
                Post(Req);
                return Req.GetResult();
            }
        }

        /// <summary>
        /// ALWAYS returns actual result. Call this function to be sure that
        /// connection is up. No unmanaged exceptions.
        /// </summary>
        public bool Connect(string host, int port)
        {
            // The connect is queued before the Connected query, so the query runs only after
            // doConnect has finished; a failed connect is logged and swallowed there, leaving
            // Connected false.
            Post(new CGMsgHandler.EventMsg<string, int>(doConnect, host,port));
            return Connected;
        }

        public Action<string> ConnectionLost
        {
            get { lock (clLocker) { return fConnectionLost; } }
            set { lock (clLocker) { fConnectionLost = value; } }
        }

        /// <summary>
        /// Non-blocking.
        /// </summary>
        public void Disconnect()
        {
            Post(new CGMsgHandler.EventMsg(doDisconnect));
        }

        /// <summary>
        /// Non-blocking.
        /// </summary>
        public void SendToSrv(InformantMsg ApiMsg)
        {
            Post(new CGMsgHandler.EventMsg<InformantMsg>(doSendToSrv, ApiMsg));
        }

        protected void doSendToSrv(InformantMsg Msg)
        {
            LogHandler.LogDebug(this, "doSendToSrv", "Sending message to server.", Msg);

            try
            {
                // Messages are sent as their UTF-8 string form with no added framing.
                byte[] outStream = System.Text.Encoding.UTF8.GetBytes(Msg.ToString());
                stream.Write(outStream, 0, outStream.Length);
            }
            catch (Exception e)
            {
                LogHandler.LogDebug(this, "doSendToSrv", "Failed to send message to server.", Msg, e.Message);
                // A failed write is handled like a lost link: the socket is closed and
                // ConnectionLost is raised.
                handleDisconnected(activeHost);
            }
       }

        protected void handleDisconnected(string host)
        {
            LogHandler.LogDebug(this, "handleDisconnected", "Socket disconnected for host: " + host);

            // A disconnect posted by a callback from an earlier connection carries the old host
            // name and is ignored here, so a newer link is not torn down by a stale event.
            if (activeHost == host)
            {
                // Closing first clears socket, stream and latestAr, so any read callback still
                // pending returns at the stream null check.
                doDisconnect();
                if (ConnectionLost != null)
                    Owner.RunCode2(ConnectionLost, activeHost);
            }
            else
            {
                LogHandler.LogDebug(this, "handleDisconnected", "Disconnect for a host not used anymore: " + host);
            }
        }

        /// <summary>
        /// Asynchronous read callback.
        /// </summary>
        private void handleData(IAsyncResult ar)
        {
            // This runs on the port thread, posted by the read's callback; it only finishes the
            // read and posts the real work.
            if (stream == null) return;
            // A result from an older read is dropped: its link was closed or replaced meanwhile.
            if (ar != latestAr)
            {
                LogHandler.LogDebug(this, "handleData", "Result on old BeginRead");
                return;
            }

            //
            // Check socket
            //
            try
            {
                int bytesReceived = stream.EndRead(ar);
                // EndRead returning zero means the remote side closed the connection.
                if (bytesReceived > 0)
                {
                    // There is data available
                    byte[] buffer = ar.AsyncState as byte[];
                    // The received bytes are copied to an array of the exact length, so the parser
                    // never sees the unused tail of the 8192-byte buffer.
                    byte[] trimmedBuffer = new byte[bytesReceived];
                    Array.Copy(buffer, trimmedBuffer, bytesReceived);

                    Post(new CGMsgHandler.EventMsg(() => this.doHandleData(trimmedBuffer, ar)));
                }
                else
                {
                    // Host disconnected
                    LogHandler.LogDebug(this, "handleData", "Failed to read socket.");
                    // Disconnects are posted rather than handled here so that all socket state is
                    // changed only on the port thread.
                    Post(new CGMsgHandler.EventMsg<string>(handleDisconnected, activeHost));
                }
            }
            catch (Exception e)
            {
                LogHandler.LogDebug(this, "handleData", "Failed to read socket.", e.Message);
                Post(new CGMsgHandler.EventMsg<string>(handleDisconnected, activeHost));
                return;
            }
        }

        private void doDisconnect()
        {
            if (socket != null)
                socket.Close();
            socket = null;
            if (stream != null)
                stream.Dispose();
            stream = null;

            latestAr = null;
        }

        private bool doGetConnected(object o)
        {
            return connected;
        }

        private void doConnect(string host,int port)
        {
            // Reconnecting always drops the current link first, connected or not, so only one
            // socket and one pending read exist at a time.
            doDisconnect();

            try
            {
                // Create socket and connect
                socket = new TcpClient();

                LogHandler.LogDebug(this, "doConnect", "Open socket to ACE Agent Server.", host, port);
                socket.Connect(host, port);

                stream = socket.GetStream();

                // activeHost is set only after a successful connect; handleDisconnected compares
                // against it to discard events from older links.
                activeHost = host;

                //
                // Setup to read available data
                //
                askSocketForData();
            }
            catch (Exception)
            {
                LogHandler.LogDebug(this, "doConnect", "Failed to connect to ACE Agent Server.", host, port);
            }
        }

        private bool connected
        {
            get
            {
                return socket != null && socket.Connected == true;
            }
        }

        private void askSocketForData()
        {
            byte[] dataBuffer = new byte[buffersize];
            // The buffer is passed as async state so handleData can reach it without a shared
            // field. The callback is handled on the port thread, where handleData drops it unless
            // it is the latest read: a closed link's read cannot tear down a newer link to the
            // same host.
            latestAr = stream.BeginRead(dataBuffer, 0, buffersize, ar => Post(new CGMsgHandler.EventMsg(() => handleData(ar))), dataBuffer);
        }

        /// <summary>
        /// Parses received data and asks for more.
        /// </summary>
        private void doHandleData(byte[] buffer, IAsyncResult ar)
        {
            // The next read is requested only after parsing, so reads and parsing stay strictly
            // ordered and at most one read is pending.
            parser.Parse(buffer);

            // Ask again, unless the link the chunk came on was closed or replaced meanwhile
            if (ar == latestAr) askSocketForData();
        }

    }
}
