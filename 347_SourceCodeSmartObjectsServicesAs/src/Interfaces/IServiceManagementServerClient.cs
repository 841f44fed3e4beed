/*
 * Reads and replaces a service instance's definition string, looked up by its GUID.
 */
using System;

namespace SourceCode.SmartObjects.Services.AssureSign.Interfaces
{
    public interface IServiceManagementServerClient
    {
        string GetServiceInstance(Guid serviceInstanceGuid);

        bool UpdateServiceInstance(Guid serviceInstanceGuid, string serviceInstanceDefinition);
    }
}
