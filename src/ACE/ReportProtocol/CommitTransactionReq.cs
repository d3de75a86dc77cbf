/*
 * Builds a transactionCommit request that names the transaction to commit by its id.
 */
using ACE.InformantAPI;


namespace ACE.ReportProtocol
{
    /// <summary>
    /// Normal completion of transaction in workflow
    /// </summary>
    public class CommitTransactionReq : ReportReq
    {
        public CommitTransactionReq(string transaction)
            : base("transactionCommit")
        {
            KeyValueList kvList = new KeyValueList();
            // Uses the same transactionId key and data layout as RollbackTransactionReq.
            kvList["transactionId"] = new Literal(transaction);
            this.Data.Add(kvList);

        }
    }
}
