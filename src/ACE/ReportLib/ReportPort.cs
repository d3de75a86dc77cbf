/*
 * Connects the report client to its server on top of CGPort. Incoming API messages are turned into
 * typed SrvMsg objects and checked against the single outstanding request; anything else goes to
 * the MsgHandler callback. sendAndWait blocks the caller while the send itself is posted to the
 * port as an event. doSendAndWait then stores the request as DelayedReq, and handleInternal later
 * completes it, assembling chunked replies along the way. A successful init reply starts a
 * keep-alive timer whose pings and replies share keepAliveCount, and too many unanswered pings are
 * treated as a disconnect.
 */
using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.ReportProtocol;
using System;
using System.Linq;
using System.Threading;

namespace ACE.ReportLib
{
    public class ReportPort: CGPort
    {


        public delegate void ReportMsgHandler(SrvMsg Msg);

        private ReportMsgHandler fMsgHandler;
        private Object mhLocker = new object();

        /// <summary>
        /// The base is always created stopped, so the event handler below is attached before Start
        /// runs; any DelayedRequest event seen by the context becomes the pending request.
        /// </summary>
        public ReportPort(CGMsgHandler owner, bool CreateStarted, double timeoutMilliSec = 30000):
            base(owner, false, timeoutMilliSec)
        {
            this.Context.EventHandler += (from, msg) =>
            {
                if (msg is DelayedRequest)
                {
                    DelayedReq = msg as DelayedRequest;
                };
            };

            if (CreateStarted)
                Start();
        }

        /// <summary>
        /// Blocks until the pending request is answered. Any exception from GetResult is logged and
        /// turned into null, and a request superseded by a newer one also gets null.
        /// </summary>
        public SrvMsg sendAndWait(ReportMsg msg, double timelimit)
        {
            DelayedRequest request = new DelayedRequest(msg, timelimit);
            Post(new EventMsg<DelayedRequest>(doSendAndWait, request));
            try
            {
                return request.GetResult();

            }
            catch (Exception e)
            {
                LogHandler.LogError(this, "sendAndWait", "Could not get result on message to server", msg, e);
                return null;
            }

        }

        public SrvMsg sendAndWait(ReportMsg msg)
        {
            return sendAndWait(msg, Timeout);
        }


        /// <summary>
        /// Guarded by mhLocker so the callback can be swapped from another thread while replies are
        /// being dispatched.
        /// </summary>
        public ReportMsgHandler MsgHandler {
            get
            {
                lock(mhLocker)
                {
                    return fMsgHandler;
                }
            }
            set
            {
                lock(mhLocker)
                {
                    fMsgHandler = value;
                }
            }
        }

        protected override void handleMsgFromSrv(InformantMsg apiMsg)
        {
            LogApiMsg("handleMsgFromSrv",apiMsg);

            ReportProtocol.SrvMsg msg = CGReportProtocol.HandleApiMessage(apiMsg);
            if (!handleInternal(msg) && MsgHandler != null)
            {
                // The handler property is read again inside the lambda, so a value changed in
                // between is the one that gets invoked, and none if it was set to null.
                Owner.RunCode(() => { MsgHandler?.Invoke(msg); });
            }
        }

        /// <summary>
        /// spResult messages are left out of debug logging; every other name is logged.
        /// </summary>
        private void LogApiMsg(string method, InformantMsg apiMsg)
        {
            switch (apiMsg.Data.Name)
            {
                case "spResult": return;
            }
            LogHandler.LogDebug(this, method, "New message from server.", apiMsg);
        }

        /// <summary>
        /// Logs the unparsable text and sends it back to the server inside an InvalidRequestReply.
        /// </summary>
        protected override void handleIncompleteRequestFromSrv(string faultyRequest)
        {
            LogHandler.LogError(this, "handleIncompleteRequestFromSrv", "Could not handle message from server.", faultyRequest);
            doSendToSrv(new ReportProtocol.InvalidRequestReply(faultyRequest));
        }


        DelayedRequest DelayedReq { get; set; }

        /// <summary>
        /// Binds a ReportMsg to a waiting result; validity checks, completion tests and chunk
        /// storage are all delegated to the wrapped message.
        /// </summary>
        protected class DelayedRequest: Request<SrvMsg>
        {

            public DelayedRequest(ReportMsg msg, double timelimit): base(null, timelimit)
            {
                ReqMsg = msg;
            }


            public virtual Boolean IsValidReply(SrvMsg msg)
            {
                return ReqMsg.IsValidReply(msg);
            }

            public virtual Boolean ReplyComplete(SrvMsg msg)
            {
                return ReqMsg.ReplyComplete(msg);
            }

            public virtual void AddChunk(SrvMsg msg)
            {
                ReqMsg.AddChunk(msg);
            }

            public virtual Int32 ChunkCount()
            {
                return ReqMsg.ChunkCount();
            }

            public virtual SrvMsg GetChunks()
            {
                return ReqMsg.GetChunks();

                
            }

            public ReportMsg ReqMsg { get; private set; }

            public virtual String ResultFormat()
            {
                return ReqMsg.ResultFormat();
            }

            public new SrvMsg GetResult()
            {
                return base.GetResult();
            }

            public override string ToString()
            {
                return base.ToString() + ReqMsg.ToString();
            }

            

        }

        private Timer keepAlive;
        private int keepAliveCount;

        
        /// <summary>
        /// Returns true when the message was consumed here, either as a reply to the pending
        /// request or as a keep-alive reply. InitReqReply only starts the keep-alive and then falls
        /// through, so it can still reach the pending request or MsgHandler.
        /// </summary>
        private Boolean handleInternal(SrvMsg msg)
        {
            if (msg is InitReqReply && (msg as InitReqReply).Success)
                startKeepAlive((msg as InitReqReply).PingTime);

            if (DelayedReq != null && DelayedReq.IsValidReply(msg))
            {
                if (DelayedReq.ReplyComplete(msg))
                {
                    // For "splitFlatList" the final message is added as a chunk and the assembled
                    // chunks become the result; for any other format the final message alone is
                    // the result, even if earlier chunks were stored.
                    if (DelayedReq.ResultFormat() != "splitFlatList")
                    {
                        DelayedReq.Reply(msg);
                    }
                    else
                    {
                        DelayedReq.AddChunk(msg);
                        DelayedReq.Reply(DelayedReq.GetChunks());
                    }
                    // Clearing the pending request lets later matching messages reach MsgHandler
                    // instead.
                    DelayedReq = null;
                }
                else
                {
                    DelayedReq.AddChunk(msg);
                }
                return true;
            }

            if (msg is KeepAliveReply)
            {
                handleKeepAliveReply();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs as a posted event. Only one request can be pending: an older one still waiting is
        /// answered with null before the new one is sent and stored.
        /// </summary>
        private void doSendAndWait(DelayedRequest request)
        {
            if (DelayedReq != null)
            {
                DelayedReq.Reply(null);

                LogHandler.LogError(this, "doSendAndWait", "New delayed request before previous is answered!", DelayedReq, request);
            }
            doSendToSrv(request.ReqMsg);
            DelayedReq = request;
        }

        private void startKeepAlive(int timeout)
        {
            // Each successful init reply creates a new timer and disposes of the previous one.
            if (keepAlive != null)
                keepAlive.Dispose();
            // PingTime is scaled by 1000 because Timer works in milliseconds; e.g. 10 gives a
            // first tick after 10000 ms and another every 10000 ms after that.
            keepAlive = new Timer((s) =>
            {
                RunCode(handleKeepAlive);
            }, this, timeout * 1000, timeout * 1000);
        }

        private void handleKeepAliveReply()
        {
            keepAliveCount = 0;
        }

        /// <summary>
        /// Each tick sends a ping and counts it, and any keep-alive reply resets the count to 0.
        /// After four pings with no reply between them the count is 4, so the next tick stops the
        /// timer with Change(-1, -1) and reports the active host as disconnected.
        /// </summary>
        private void handleKeepAlive()
        {
            if (keepAliveCount > 3)
            {
                keepAlive.Change(-1, -1);
                LogHandler.LogError(this, "handleKeepAlive", "Missing three consecutive keep alive messages.");
                handleDisconnected(activeHost);
                return;
            }
            doSendToSrv(new KeepaliveRequest());
            keepAliveCount++;
        }
    }
}
