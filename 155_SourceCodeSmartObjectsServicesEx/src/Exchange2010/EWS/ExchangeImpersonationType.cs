/*
 * The impersonation SOAP header, written as an ExchangeImpersonation element;
 * ExchangeServiceBinding sends it from its ExchangeImpersonation field with each call.
 */
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    [XmlRoot("ExchangeImpersonation", Namespace = Namespaces.Types)]
    public class ExchangeImpersonationType : SoapHeader
    {
        public ConnectingSIDType ConnectingSID;
    }
}
