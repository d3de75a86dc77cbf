using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ACE.CGCommon
{
    /// <summary>
    /// A message queue with one consumer: posted messages run one at a time, in the order posted.
    /// A root handler (no owner) made on a thread with a SynchronizationContext (the WPF UI thread)
    /// runs its messages there; any other handler runs them on its own background thread.
    /// </summary>
    public class CGMsgHandler
    {
        private readonly SynchronizationContext syncContext;
        private readonly BlockingCollection<Msg> queue = new BlockingCollection<Msg>();
        private readonly Thread thread;

        public CGMsgHandler(CGMsgHandler owner, double timeoutMilliSec)
            : this(owner, timeoutMilliSec, owner == null ? SynchronizationContext.Current : null)
        {
            if (thread != null) thread.Start();
        }

        /// <summary>
        /// With no context the handler gets its own background thread, created unstarted.
        /// </summary>
        protected CGMsgHandler(CGMsgHandler owner, double timeoutMilliSec, SynchronizationContext context)
        {
            Owner = owner;
            Timeout = timeoutMilliSec;
            Context = new MsgContext();
            syncContext = context;
            if (syncContext == null)
                thread = new Thread(run) { IsBackground = true, Name = GetType().Name };
        }

        public CGMsgHandler Owner { get; private set; }

        /// <summary>
        /// Default wait for requests, in milliseconds.
        /// </summary>
        public double Timeout { get; private set; }

        public MsgContext Context { get; private set; }

        public void Post(Msg m)
        {
            if (syncContext != null)
                syncContext.Post(s => dispatch(m), null);
            else
                queue.Add(m);
        }

        public void RunCode(Action a)
        {
            Post(new EventMsg(a));
        }

        public void RunCode2<T>(Action<T> a, T arg)
        {
            Post(new EventMsg<T>(a, arg));
        }

        protected void StartThread()
        {
            thread.Start();
        }

        /// <summary>
        /// A message without code goes to Context.EventHandler.
        /// </summary>
        private void dispatch(Msg m)
        {
            if (!m.Run())
                Context.Raise(this, m);
        }

        /// <summary>
        /// An exception from posted code is logged; the thread goes on with the next message.
        /// </summary>
        private void run()
        {
            foreach (Msg m in queue.GetConsumingEnumerable())
            {
                try
                {
                    dispatch(m);
                }
                catch (Exception e)
                {
                    LogHandler.LogError(this, "run", "Unhandled exception in posted code.", m, e);
                }
            }
        }

        public class MsgContext
        {
            public event Action<object, Msg> EventHandler;

            internal void Raise(object from, Msg m)
            {
                Action<object, Msg> handler = EventHandler;
                if (handler != null) handler(from, m);
            }
        }

        /// <summary>
        /// Base of everything that can be posted. Run returns false when there is no code to run.
        /// </summary>
        public abstract class Msg
        {
            internal abstract bool Run();
        }

        public class EventMsg : Msg
        {
            private readonly Action code;

            public EventMsg(Action code)
            {
                this.code = code;
            }

            internal override bool Run()
            {
                if (code == null) return false;
                code();
                return true;
            }
        }

        public class EventMsg<T> : EventMsg
        {
            public EventMsg(Action<T> code, T arg) : base(() => code(arg)) { }
        }

        public class EventMsg<T1, T2> : EventMsg
        {
            public EventMsg(Action<T1, T2> code, T1 a, T2 b) : base(() => code(a, b)) { }
        }

        /// <summary>
        /// A result that can be waited for. GetResult blocks until Reply (even with null) or throws
        /// a TimeoutException when the timeout passes first.
        /// </summary>
        public class Request<TOut> : Msg
        {
            private readonly Func<TOut> func;
            private readonly ManualResetEvent replied = new ManualResetEvent(false);
            private readonly double timeout;
            private TOut result;

            public Request(Func<TOut> func, double timeoutMilliSec)
            {
                this.func = func;
                timeout = timeoutMilliSec;
            }

            public virtual TOut GetResult()
            {
                if (!replied.WaitOne(TimeSpan.FromMilliseconds(timeout)))
                    throw new TimeoutException(ToString() + "got no reply within " + timeout + " ms");
                return result;
            }

            public void Reply(TOut result)
            {
                this.result = result;
                replied.Set();
            }

            internal override bool Run()
            {
                if (func == null) return false;
                Reply(func());
                return true;
            }

            public override string ToString()
            {
                return GetType().Name + " ";
            }
        }

        public class Request<TIn, TOut> : Request<TOut>
        {
            public Request(Func<TIn, TOut> func, TIn arg, double timeoutMilliSec)
                : base(() => func(arg), timeoutMilliSec) { }
        }
    }
}
