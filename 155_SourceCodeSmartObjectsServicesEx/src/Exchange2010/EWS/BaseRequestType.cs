/*
 * Abstract base for request bodies; XmlInclude lets the serializer handle CreateItemType and
 * GetUserAvailabilityRequestType wherever this base type is declared.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlInclude(typeof(CreateItemType))]
    [XmlInclude(typeof(GetUserAvailabilityRequestType))]
    [XmlType(Namespace = Namespaces.Messages)]
    public abstract class BaseRequestType
    {
    }
}
