/*
 * Server operations that deployment needs: list existing service types to find a match, then
 * register a new one or update an existing one from an XML definition string.
 */
namespace SourceCode.SmartObjects.Runtime.Connector
{
    using System;
    using System.Collections.Generic;
    using ServiceBrokerStore;

    public interface ISupportConnectorDeployment
    {
        void RegisterServiceType(Guid serviceTypeGuid, string serviceTypeDefinition);
        void UpdateServiceType(Guid serviceTypeGuid, string serviceTypeDefinition);
        IReadOnlyCollection<IServiceType> GetServiceTypesList();
    }
}
