/*
 * Serializable enum with three values: Continue is 0 and the default, Stop is 1, Rollback is 2.
 */
using System;
using System.Security.Permissions;
using System.Xml.Serialization;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.ServiceBroker
{
    [Serializable]
    public enum TransactionType
    {
        Continue,
        Stop,
        Rollback
    }
}
