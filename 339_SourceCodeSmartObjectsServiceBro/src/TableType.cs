namespace SourceCode.SmartObjects.ServiceBroker
{
    using System.Security;
    using System.Xml.Serialization;
    using SourceCode.Data.SmartObjectsClient;

    /// <summary>
    /// Says whether a table refers to a smart object, a service object or a transaction result.
    /// </summary>
    public enum TableType
    {
        SmartObject,
        ServiceObject,
        Transaction
    }
}
