using System;
using System.Linq;

using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// The result set from a stored procedure call
    /// </summary>
    public class SpResult: SrvMsg
    {
        /// <summary>
        /// Internal so that CallSpMsg can match a reply to its request by this id.
        /// </summary>
        internal string reqId;
        protected KeyValueList outParams;     
        /// <summary>
        /// Create a result from a stored procedure
        /// </summary>
        /// <param name="apiMsg"></param>
        public SpResult(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // Data[0] holds the header, Data[1] the output parameters and Data[2] the data set. A
            // missing or differently typed entry leaves the property null.
            KeyValueList kl = apiMsg.Data[0] as KeyValueList;
            this.SpName = kl["name"].ToString();
            reqId = kl["requestId"].ToString();
            // LastPart marks the end of a chunked series. Complete tells whether this one message
            // carries the whole result.
            this.LastPart = kl["lastPart"].ToBool();
            this.Complete = kl["resultComplete"].ToBool();
            this.Result = kl["resultCode"].ToInt();
            Transaction = kl["transactionId"].ToString();
            this.ResultFormat = kl["resultFormat"].ToString();
            this.outParams = apiMsg.Data[1] as KeyValueList;
            this.DataSet = apiMsg.Data[2] as MetaList;
        }

        /// <summary>
        /// True if the results are complete. Sometime results that
        /// are too large to transfer this flag will become false. In
        /// that case additional chunks of results will succeed.
        /// </summary>
        public bool Complete { get; private set; }
        /// <summary>
        /// The returned data set
        /// </summary>
        public MetaList DataSet { get; private set; }
        /// <summary>
        /// Indicates if this reply is the last part of a chunked 
        /// result set
        /// </summary>
        public bool LastPart { get; private set; }
        /// <summary>
        /// Get Out parameter value
        /// </summary>
        /// <param name="key">Index of parameter value</param>
        /// <returns>The indexed parameter value</returns>
        public VarValue this[string key]
        {
            // Throws a null reference if the reply carried no output parameter list.
            get { return this.outParams[key]; }
        }
        /// <summary>
        /// Gets the result status as an int.
        /// </summary>
        public int Result { get; private set; }
        /// <summary>
        /// Returns the name of the called SP
        /// </summary>
        public string SpName { get; private set; }
        /// <summary>
        /// Transaction id associated with the result
        /// </summary>
        public string Transaction { get; private set; }
        /// <summary>
        /// As specified in the request, the format of
        /// the result can be customized
        /// </summary>
        public string ResultFormat { get; private set; }

    }
}
