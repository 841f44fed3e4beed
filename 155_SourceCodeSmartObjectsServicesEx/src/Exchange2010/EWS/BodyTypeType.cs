/*
 * Body formats, written by member name; HTML, as the first member, is the default value.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public enum BodyTypeType
    {
        HTML,
        Text
    }
}
