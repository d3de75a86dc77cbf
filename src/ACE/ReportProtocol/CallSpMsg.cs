using System;
using System.Linq;
using System.Threading;

using ACE.InformantAPI;
using ACE.ReportLib;


namespace ACE.ReportProtocol
{
//    callSp
//Syntax:
//callSp =
//"(" sp = "(" program ")"
//([ inParams = "(" asIs ")" ]
//([ outParams = "(" asDefined ")" ]
//([ txid = "(" transactionId ")" ]
//([ resultFormat = "(" format ")" ]))))) eoc
//Semantics:
//Call the named stored procedure. The data elements must match the SP interface.
//When there are no input or output registers simply omit the corresponding AIs.
//The SP might be executed as part of a larger transaction. The transaction id might
//have been returned by the client upon request. Without a transaction, the procedure
//will run as a stand alone process in its own transaction.
//The resultFormat sets the format of the result messages. The following formats are
//available:
//Description (default)
//stringList Output register values are returned as a comma-separated
//string sequence.
//keyValueList Output register values are returned as a key-value list of
//corresponding Informant APIs name-value constructs.

    /// <summary>
    /// Calls a stored procedure
    /// </summary>
    public class CallSpMsg : ReportMsg
    {
        public enum ParamFormat
        {
            /// <summary>
            /// Its name is sent as the identifier for a parameter format.
            /// </summary>
            tildeList
        }
        private string resultFormat;
        /// <summary>
        /// The counter is shared by every instance and taken atomically, so construction on several
        /// threads at once gives each call its own id.
        /// </summary>
        static int reqIdCounter = 0;
        private MetaList inParams;
        protected KeyValueList kvList { get; private set; }
        private MetaList outP;
        private string reqId;
        private SpChunkedResult resultList;
        
        /// <summary>
        /// Create request to call stored procedure in manager
        /// </summary>
        /// <param name="procName">asName of stored procedure</param>
        /// <param name="tran">Transaction the call will share if any</param>
        /// <param name="resultFormat">One of default, stringList or keyValueName</param>
        public CallSpMsg(string procName,
            Transaction tran = null,
            String resultFormat = null)
            : base("callStoredProc")
        {
            // The request id is what IsValidReply compares, so each call must be unique among
            // requests in flight.
            reqId = (Interlocked.Increment(ref reqIdCounter) - 1).ToString();
            this.kvList = new KeyValueList();
            kvList["name"] = new Literal(procName);
            kvList["requestId"] = new Literal(reqId);

            if (tran != null)
                this.kvList["transactionId"] = new Literal(tran.Id);
            if (resultFormat != null)
            {
                this.resultFormat = resultFormat;
                kvList["resultFormat"] = new Identifier(this.resultFormat);
            }
            else
            {
                // When no format is given, "keyValueList" is sent explicitly instead of leaving
                // the server to choose.
                this.resultFormat = "keyValueList";
                kvList["resultFormat"] = new Identifier(this.resultFormat);
            }

            Data.Add(kvList);
            resultList = null;
        }
        /// <summary>
        /// the input SP paramters MetaList 
        /// </summary>
        public MetaList Params
        {
            get
            {
                // The list is added to Data only on first use, so a call without input parameters
                // omits inParams entirely, as the syntax requires. Data order follows first
                // access.
                if (inParams == null)
                {
                    inParams = new MetaList("inParams");
                    Data.Add(inParams);
                }
                return inParams;
            }
        }
        /// <summary>
        /// The output parameters MetaList
        /// </summary>
        protected MetaList OutParams
        {
            get
            {
                if (outP == null)
                {
                    outP = new MetaList("outParams");
                    Data.Add(outP);
                }
                return outP;
            }

        }
        /// <summary>
        /// Add an input parameter.
        /// </summary>
        /// <param name="param"></param>
        public void AddInParam(VarValue param)
        {
            Params.Add(param);
        }
        /// <summary>
        /// Add an input parameter on a custom submitted format
        /// </summary>
        /// <param name="param"></param>
        /// <param name="format"></param>
        public void AddInParam(MetaItem param, ParamFormat format)
        {
            Params.Add(param);
            // The index is counted after adding the parameter, so it starts at 1: the first custom
            // parameter is keyed "param1".
            int index = Params.Count();
            KeyValueList metaInfo = 
                Data[0] as KeyValueList;
            
            metaInfo[string.Concat(
                "param", index.ToString())]
                = new Identifier(format.ToString());
            
        }
        /// <summary>
        /// The type is sent by its enum name.
        /// </summary>
        public void AddOutParam(string name, DbType type)
        {
            KeyValueList parInfo = new KeyValueList();
            parInfo["name"] = new Literal(name);
            parInfo["type"] = new Literal(type.ToString());
            OutParams.Add(parInfo);
        }
        public string SpName
        {
            get
            {
                return (this.kvList["name"]).ToString();
            }
        }
        public override string ResultFormat()
        {
            return this.resultFormat;
        }

        public override bool IsValidReply(SrvMsg msg)
        {
            SpResult spResult = msg as SpResult;
            if (spResult == null)
                return false;
            // Matches only on the request id, not on the procedure name.
            return (this.reqId == spResult.reqId);
        }

        public override bool ReplyComplete(SrvMsg msg)
        {
            SpResult spResult = msg as SpResult;
            if (spResult == null)
                return false;
            // The exchange stays open until a reply has LastPart set, even if earlier parts
            // reported Complete.
            return spResult.LastPart;
        }
        public override void AddChunk(SrvMsg msg)
        {
            // The first chunk is stored whole, title row included. Later chunks contribute only
            // their data rows.
            if (this.resultList == null)
            {
                this.resultList = new SpChunkedResult(msg.ApiMsg);
                return;
            }
            // Chunks after the first add only Data[2], so their header and output parameters are
            // ignored.
            MetaList dataSet = msg.ApiMsg.Data[2] as MetaList;
            resultList.AddDataSet(dataSet);
        }
        public override int ChunkCount()
        {
            if (this.resultList == null)
                return 0;
            // Returns rows, not messages received. This includes the first chunk's title row.
            return resultList.DataSetCount();
        }
        public override SrvMsg GetChunks()
        {
            return this.resultList;
        }
    }
}
