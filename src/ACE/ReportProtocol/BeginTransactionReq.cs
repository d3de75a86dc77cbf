using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
 //   beginTransaction [ database = "(" program ")"
 //| txid = "(" transactionId ")"]
 //([ timeout = "(" timeLimit ")" ]
 //([ minLevel = "(" isolation ")" ]
 //([ maxLevel = "(" isolation ")" ]
 //([ minAutoDuration = "(" number ")" ]
 //([ maxAutoDuration = "(" number ")" ]))))) eoc

    /// <summary>
    /// Start a transaction in workflow
    /// </summary>
    public class BeginTransactionReq: ReportReq
    {
        /// <summary>
        /// Only the database is sent; the timeout and isolation options in the syntax above are not
        /// set. The default database is "cgAdm".
        /// </summary>
        public BeginTransactionReq(string db = "cgAdm")
            : base("transactionBegin")
        {
            KeyValueList kvList = new KeyValueList();
            kvList["database"] = new Literal(db);
            this.Data.Add(kvList);

        }
    }
}
