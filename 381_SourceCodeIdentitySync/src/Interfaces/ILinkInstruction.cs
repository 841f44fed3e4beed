/*
 * Sync instruction that links an item to a read-only collection of other SyncKeys, together with a
 * link type, a sync operation and an enabled flag.
 */
using SourceCode.Sync;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;
using System.Collections.Generic;

namespace SourceCode.Identity.Sync.Interfaces
{
    public interface ILinkInstruction : ISyncInstruction
    {
        IReadOnlyCollection<SyncKey> LinkedKeys { get; set; }
        LinkType LinkType { get; set; }
        SyncOperation SyncOperation { get; set; }
        bool Enabled { get; set; }
    }
}
