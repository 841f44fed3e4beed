using System;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncAuditCompleteEventArgs : EventArgs, ISyncAuditCompleteEventArgs
    {
        /// <summary />
        public ISyncResult SyncResult { get; set; }
    }
}
