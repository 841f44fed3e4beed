using System;
using System.Xml;
using System.Security.Permissions;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Provides ExecuteListReader operation options.  This class provides data paging as well as versioning options.
    /// </summary>
    [Serializable]
    public sealed class ExecuteListReaderOptions : ExecuteListOptions, IReaderOptions
    {
        /// <summary>
        /// The SourceCode.SmartObjects.Services.Management.SmartObjectService may insert a records affected block at the beginning of the stream.  This may cause XmlReader readers to fail on the stream
        /// </summary>
        public bool OmitRecordsAffected { get; set; }        
        /// <summary>
        /// Subsequent execute list requests will return the total record count.  This options is primarily used in conjunction with data paging for results
        /// </summary>
        public bool IncludeTotalRecordCount { get; set; }

        internal static ExecuteListReaderOptions Convert(ExecuteListOptions options)
        {
            return new ExecuteListReaderOptions()
            {
                IncludeTotalRecordCount = false,
                OmitRecordsAffected = true,
                ExecutionData = options.ExecutionData,
                PageNumber = options.PageNumber,
                PageSize = options.PageSize,
                TransferRecords = options.TransferRecords
            };
        }

        internal override void Load(SourceCode.Serialization.ArchiveX ax)
        {
            // These two flags are read before the base fields and must stay in the same order as
            // Save writes them.
            OmitRecordsAffected = ax.GetBool();
            IncludeTotalRecordCount = ax.GetBool();
            base.Load(ax);
        }

        internal override void Save(SourceCode.Serialization.ArchiveX ax)
        {
            ax.AddBool(OmitRecordsAffected);
            ax.AddBool(IncludeTotalRecordCount);
            base.Save(ax);
        }
    }
}
