using SourceCode.Sync.Interfaces;
using System;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncAuditProgressUpdateEventArgs : EventArgs, ISyncAuditProgressUpdateEventArgs
    {
        /// <summary />
        public ISyncResult SyncResult { get; set; }

        /// <summary />
        public string Message { get; set; }
    }
}
