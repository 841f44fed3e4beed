/*
 * Sync instruction that pairs a read-only collection of identity properties with a single
 * SyncOperation value.
 */
using SourceCode.Sync;
using SourceCode.Sync.Interfaces;
using System.Collections.Generic;

namespace SourceCode.Identity.Sync.Interfaces
{
    public interface IPropertyInstruction : ISyncInstruction
    {
        IReadOnlyCollection<IIdentityProperty> Properties { get; set; }
        SyncOperation Operation { get; set; }
    }
}
