/*
 * Identity storage calls for one sync configuration: process provider data, read the ETL interval,
 * record status.
 */
using System;
using System.Threading;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IIdentityRepository
    {
        int ProcessProviderData(Guid configId, System.Threading.CancellationToken cancellationToken);
        
        int GetETLInterval(Guid configId);

        void AddOrUpdateSyncStatus(string hostName, string target, string status);
    }
}
