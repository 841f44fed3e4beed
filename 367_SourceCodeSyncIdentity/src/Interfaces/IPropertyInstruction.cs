/*
 * A sync instruction carrying a set of identity properties and one operation for them.
 */
using System.Collections.Generic;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IPropertyInstruction : SourceCode.Sync.Interfaces.ISyncInstruction
    {
        IReadOnlyCollection<IIdentityProperty> Properties { get; set; }

        SyncOperation Operation { get; set; }
    }
}
