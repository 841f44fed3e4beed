/*
 * Repository operations keyed by a configuration Guid: a cancellable provider-data processing step
 * and an ETL interval lookup, both returning int.
 */
using System;
using System.Threading;

namespace SourceCode.Identity.Sync.Interfaces
{
    public interface IIdentityRepository
    {
        int ProcessProviderData(Guid configId, CancellationToken cancellationToken);
        int GetETLInterval(Guid configId);
    }
}
