using System.Collections.Generic;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// The rows StatRptDispatcherI sends for a report: one TableMetaData per column of its header
    /// row, then the value rows in header order.
    /// </summary>
    public class StatCollectionData
    {
        public List<TableMetaData> ResultSetMetaData { get; private set; }
        public List<ValueList> ResultSet { get; private set; }

        public StatCollectionData()
        {
            ResultSetMetaData = new List<TableMetaData>();
            ResultSet = new List<ValueList>();
        }
    }

    /// <summary>
    /// A result column: the term's DbName and the .NET type name of its values ("System.Int32",
    /// "System.Double", "System.Boolean" or "System.String").
    /// </summary>
    public class TableMetaData
    {
        public string ColumnName { get; private set; }
        public string OriginalDataType { get; private set; }

        public TableMetaData(string columnName, string originalDataType)
        {
            ColumnName = columnName;
            OriginalDataType = originalDataType;
        }
    }
}
