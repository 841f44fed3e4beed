/*
 * The request-version SOAP header, written as a RequestServerVersion element with the chosen
 * version in its Version attribute; the default is Exchange2007.
 */
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(AnonymousType = true, Namespace = Namespaces.Types)]
    [XmlRoot(Namespace = Namespaces.Types)]
    public class RequestServerVersion : SoapHeader
    {
        [XmlAttribute]
        public ExchangeVersionType Version;
    }
}
