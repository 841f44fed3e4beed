/*
 * Contract for the two string queries that ServiceManagementClient forwards to its server.
 */
using System;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces
{
    public interface IServiceManagementClient
    {
        string GetServiceTypes();

        string GetServiceInstancesCompact(Guid ServiceTypeGuid);
    }
}
