/*
 * Exposes one method, tagged for the Management broker with Everyone authorization, that returns a
 * new Guid on each call; the constructor only forwards the broker to its base.
 */
using SourceCode.SmartObjects.Services.K2Management.Categories.Client;
using SourceCode.SmartObjects.Services.K2Management.Common;

namespace SourceCode.SmartObjects.Services.K2Management.Common
{
    using System;
    using Attributes;

    public class ManagementService : K2ManagementServerBase
    {
        public ManagementService(BrokerBase brokerBase) : base(brokerBase) { }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Guid NewGuid()
        {
            return Guid.NewGuid();
        }
    }
}
