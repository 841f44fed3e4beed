/*
 * Serializable enum of method kinds numbered by declaration order: List is 0 and the default,
 * Execute is 5.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    using System;
    using System.Security.Permissions;
    using System.Xml.Serialization;
    using SourceCode.Data.SmartObjectsClient;

    [Serializable]
    public enum MethodType 
    {
        List, 
        Read, 
        Update, 
        Create, 
        Delete,
        Execute
    }
}
