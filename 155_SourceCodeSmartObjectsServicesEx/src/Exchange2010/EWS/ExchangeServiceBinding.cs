/*
 * Calls the two EWS operations through SoapHttpClientProtocol. Each method hands its request
 * object to Invoke, which serializes it as the literal SOAP body, adds the header fields, posts it
 * and returns the deserialized reply. This class sets no Url, so callers must assign Url and both
 * header fields before calling.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    /// <summary>
    /// The Exchange Web Services SOAP client (the web reference to services.wsdl): CreateItem and
    /// GetUserAvailability, with the impersonation and request version headers.
    /// </summary>
    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Namespaces.Messages)]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        /// <summary>
        /// Read at call time as the ExchangeImpersonation header of both operations; assign it
        /// before any call that should act for another mailbox.
        /// </summary>
        public ExchangeImpersonationType ExchangeImpersonation;

        /// <summary>
        /// Read at call time as the RequestServerVersion header of both operations.
        /// </summary>
        public RequestServerVersion RequestServerVersionValue;

        /// <summary>
        /// The bare parameter style makes the CreateItem element itself the SOAP body; the
        /// SOAPAction is the messages namespace followed by /CreateItem.
        /// </summary>
        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Namespaces.Messages + "/CreateItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateItemResponse", Namespace = Namespaces.Messages)]
        public CreateItemResponseType CreateItem([XmlElement("CreateItem", Namespace = Namespaces.Messages)] CreateItemType CreateItem1)
        {
            // Invoke returns the results as an array, and the reply is its first element.
            return (CreateItemResponseType)Invoke("CreateItem", new object[] { CreateItem1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Namespaces.Messages + "/GetUserAvailability", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetUserAvailabilityResponse", Namespace = Namespaces.Messages)]
        public GetUserAvailabilityResponseType GetUserAvailability([XmlElement("GetUserAvailabilityRequest", Namespace = Namespaces.Messages)] GetUserAvailabilityRequestType GetUserAvailabilityRequest)
        {
            // The single result is cast to the response type; a SOAP fault surfaces as an
            // exception from Invoke rather than as null.
            return (GetUserAvailabilityResponseType)Invoke("GetUserAvailability", new object[] { GetUserAvailabilityRequest })[0];
        }
    }
}
