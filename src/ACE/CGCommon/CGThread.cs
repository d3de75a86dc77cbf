namespace ACE.CGCommon
{
    /// <summary>
    /// A message handler with its own background thread, whatever thread it is made on.
    /// </summary>
    public class CGThread : CGMsgHandler
    {
        public CGThread(CGMsgHandler owner, bool createStarted, double timeoutMilliSec)
            : base(owner, timeoutMilliSec, null)
        {
            if (createStarted) Start();
        }

        public void Start()
        {
            StartThread();
        }
    }
}
