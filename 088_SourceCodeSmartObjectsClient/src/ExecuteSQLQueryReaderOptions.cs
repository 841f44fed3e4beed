using System;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Provides optional arguments to the SmartObject.GetRunTimeInstance(ExecuteSQLQueryReaderOptions) method.
    /// </summary>
    [Serializable]
    public sealed class ExecuteSQLQueryReaderOptions : ExecuteSQLQueryOptions, IReaderOptions
    {
        /// <summary>
        /// Optionally enables or disables the <see cref="SmartObjectReader.RecordsAffected"/> property.
        /// </summary>
        public bool OmitRecordsAffected { get; set; }

        /// <summary>
        /// Optionally enables or disables the calculation of the total record count, see the <see cref="SmartObjectReader.TotalRecordCount"/> property.
        /// </summary>
        public bool IncludeTotalRecordCount { get; set; }

        /// <summary>
        /// Converts an <see cref="ExecuteSQLQueryOptions"/> to an <see cref="ExecuteSQLQueryReaderOptions"/>.
        /// </summary>
        /// <param name="options"></param>
        /// <returns>ExecuteSQLQueryReaderOptions.</returns>
        static internal ExecuteSQLQueryReaderOptions Convert(ExecuteSQLQueryOptions options)
        {
            // This conversion always omits the records-affected figure and never requests a total
            // count, whatever the caller wanted. Only the paging and transfer settings are copied.
            return new ExecuteSQLQueryReaderOptions()
            {
                OmitRecordsAffected = true,
                TransferRecords = options.TransferRecords,
                AutoAlias = options.AutoAlias,
                StartRecord = options.StartRecord,
                MaxRecords = options.MaxRecords,
                IncludeTotalRecordCount = false
            };
        }

        internal override void Load(ArchiveX ax)
        {
            // The two flags come before the base fields. Save writes them in the same order, and
            // reversing either side breaks the reading of all later fields.
            OmitRecordsAffected = ax.GetBool();
            IncludeTotalRecordCount = ax.GetBool();
            base.Load(ax);
        }

        internal override void Save(ArchiveX ax)
        {
            ax.AddBool(OmitRecordsAffected);
            ax.AddBool(IncludeTotalRecordCount);
            base.Save(ax);
        }
    }
}
