/*
 * Public entry point for deploying a connector from its JSON definition. A failed registration
 * returns a Failure result, and other errors throw.
 */
namespace SourceCode.SmartObjects.Runtime.Connector
{
    using System;
    using System.Threading.Tasks;
    using System.Threading;
    using Models;

    public interface IConnectorService
    {
       Task<DeployResult> DeployConnectorAsync(string connectorDefinition, Guid itemId, CancellationToken cancellationToken);
    }
}
