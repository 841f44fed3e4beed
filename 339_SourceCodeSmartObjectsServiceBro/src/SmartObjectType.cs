/*
 * Serializable enum of smart object kinds numbered by declaration order, so User (0) is the
 * default and None is 5.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    using System;
    using System.Security.Permissions;
    using System.Xml.Serialization;
    using SourceCode.Data.SmartObjectsClient;

    [Serializable()]
    public enum SmartObjectType
    {
        User,
        LookUp,
        System,
        Composite,
        OutOfBoxReport,
        None,
        Internal,
        WorkflowAnalytics
    }
}
