namespace ACE.ReportLib
{
    /// <summary>
    /// A server-side transaction, opened when it is created. The stored procedures given it share
    /// it until Commit or Rollback.
    /// </summary>
    public class Transaction
    {
        public Transaction()
        {
            Id = DbPort.BeginTransaction();
        }

        public string Id { get; private set; }

        public void Commit()
        {
            DbPort.CommitTransaction(Id);
        }

        public void Rollback()
        {
            DbPort.RollbackTransaction(Id);
        }
    }
}
