using SourceCode.Sync.Interfaces;
using System;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncAuditCancelEventArgs : EventArgs, ISyncAuditCancelEventArgs
    {
        /// <summary />
        public ISyncResult SyncResult { get; set; }
    }
}
