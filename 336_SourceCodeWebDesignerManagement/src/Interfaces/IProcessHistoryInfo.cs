namespace SourceCode.WebDesigner.Management.Interfaces
{
    /// <summary>
    /// Extends the process record with one saved version of its JSON model and the comment entered
    /// with it.
    /// </summary>
    public interface IProcessHistoryInfo : IProcessInfo
    {
        /// <summary>
        /// History id
        /// </summary>
        int HistoryId { get; set; }

        /// <summary>
        /// The JSON workflow model
        /// </summary>
        string Json { get; set; }

        /// <summary>
        /// Comments
        /// </summary>
        string Comment { get; set; }
    }
}
