using System;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncAuditFailEventArgs : EventArgs, ISyncAuditFailEventArgs
    {
        /// <summary />
        public ISyncResult SyncResult { get; set; }

        /// <summary />
        public Exception Exception { get; set; }
    }
}
