/*
 * Builds a transactionRollback request that names the transaction to roll back by its id, laid out
 * like the commit request.
 */
using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// Failed transaction in workflowm invalidates transaction
    /// </summary>
    public class RollbackTransactionReq : ReportReq
    {

        public RollbackTransactionReq(string transaction)
            : base("transactionRollback")
        {
            KeyValueList kvList = new KeyValueList();
            kvList["transactionId"] = new Literal(transaction);
            this.Data.Add(kvList);

        }
    }
}
