using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    /// <summary>
    /// Used to group result parts that were received
    /// in several response messages as a result of a 
    /// huge response
    /// </summary>
    public class SpChunkedResult: SpResult
    {
        /// <summary>
        /// The first chunk's data set becomes the accumulator, and later chunks are appended to it.
        /// </summary>
        public SpChunkedResult(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // This empty list is replaced on the next line, so DataSetList may end up null when
            // Data[2] is not a MetaList.
            this.DataSetList = new MetaList();
            DataSetList = apiMsg.Data[2] as MetaList;
        }

        /// <summary>
        /// The combined data set received so far
        /// </summary>
        public MetaList DataSetList { get; private set; }
        /// <summary>
        /// Add a chunk of data. Skips the data title lines if
        /// any were sent.
        /// </summary>
        /// <param name="metaList">The MetaList containing the chunk</param>
        public void AddDataSet(MetaList metaList)
        {
            // Starts at 1 to skip the title row that each following chunk repeats. Rows are
            // appended in the order the chunks arrive.
            for (int i = 1; i < metaList.Length(); i++)
                DataSetList.Add(metaList[i]);
        }
        /// <summary>
        /// Return the number of records in the combined data set.
        /// </summary>
        /// <returns>Return the number or records</returns>
        public int DataSetCount()
        {
            // The count includes the first chunk's title row.
            return this.DataSetList.Length();
        }
    }
}
