using SourceCode.Sync.Interfaces;
using System;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncAuditStartEventArgs : EventArgs, ISyncAuditStartEventArgs
    {
    }
}
