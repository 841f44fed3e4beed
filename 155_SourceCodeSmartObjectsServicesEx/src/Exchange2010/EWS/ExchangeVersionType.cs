/*
 * Server versions a request can claim; the chosen member name goes into RequestServerVersion's
 * Version attribute.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public enum ExchangeVersionType
    {
        Exchange2007,
        Exchange2007_SP1,
        Exchange2010
    }
}
