namespace SourceCode.SmartObjects.ServiceBroker
{
    using System.Security;
    using System.Xml.Serialization;
    using SourceCode.Data.SmartObjectsClient;

    /// <summary>
    /// Says whether a table refers to a smart object or a service object.
    /// </summary>
    public enum TableType
    {
        SmartObject,
        ServiceObject
    }
}
