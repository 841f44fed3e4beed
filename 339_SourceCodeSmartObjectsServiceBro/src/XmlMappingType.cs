/*
 * Two-value enum: Text is 0 and the default, XML is 1.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    using System.Xml.Serialization;
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.Hosting.Client.BaseAPI;
    public enum XmlMappingType
    {
        Text,
        XML
    }
}
