using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// Base class for Informant API messaages
    /// </summary>
    public class ReportMsg : InformantMsg
    {
        
        public ReportMsg(string name)
        {
            // Every message starts with the literal "F" before any other data, as in the message
            // examples. Subclasses add their data after it.
            AddVarValue(new Literal("F"));
            this.Data.Name = name;
        }

        /// <summary>
        /// Check if the msg is in response to this request
        /// </summary>
        /// <param name="msg">The reply message</param>
        /// <returns></returns>
        public virtual bool IsValidReply(SrvMsg msg)
        {
            // The base never matches a reply. Subclasses must override this to receive replies.
            return false;
        }
        public virtual bool ReplyComplete(SrvMsg msg)
        {
            // By default the first matching reply ends the exchange. Chunked requests override
            // this.
            return IsValidReply(msg);
        }
        public virtual string ResultFormat()
        {
            return "";
        }
        /// <summary>
        /// Add a message with a chunk of data
        /// </summary>
        /// <param name="msg">Data chunk message</param>
        public virtual void AddChunk(SrvMsg msg)
        {
        }

        /// <summary>
        /// Return the number of added chunks.
        /// </summary>
        /// <returns></returns>
        public virtual int ChunkCount()
        {
            return 0;
        }

        /// <summary>
        /// Return the combined data sets
        /// </summary>
        /// <returns></returns>
        public virtual SrvMsg GetChunks()
        {
            return null;
        }
        
        
        
    }

}
