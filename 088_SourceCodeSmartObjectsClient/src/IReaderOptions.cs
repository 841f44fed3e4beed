namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Exposes options and/or properties for a reader, such as sorting and heading creation.
    /// </summary>
    public interface IReaderOptions
    {
        /// <summary>
        /// Specifies whether all the data records affected by the statement are to be returned.
        /// </summary>
        bool OmitRecordsAffected { get; }

        /// <summary>
        /// Specifies whether to return the total number of records that satisfy the selection
        /// criteria of a start readers response when returning a range of records.
        /// </summary>
        bool IncludeTotalRecordCount { get; }
    }
}
