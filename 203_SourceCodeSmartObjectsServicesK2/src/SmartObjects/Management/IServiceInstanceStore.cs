/*
 * Disposable store that returns a service type string for a type Guid and an existing
 * configuration string for an instance Guid.
 */
using System;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    public interface IServiceInstanceStore : IDisposable
    {
        string GetServiceType(Guid ServiceTypeGuid);

        string GetExistingServiceInstanceConfiguration(Guid ServiceInstanceGuid);
    }
}
