/*
 * A SOAP client that sends GetFolder requests to the Exchange web service at Url. Each call
 * carries the requested server version as a SOAP header, and the bare XML reply is deserialized
 * into typed response objects in the types namespace.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// The client of the Exchange web service (SOAP over HTTP, at Url), for the operations the
    /// installer calls.
    /// </summary>
    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Messages)]
    [XmlInclude(typeof(BaseFolderIdType))]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        internal const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        internal const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";

        /// <summary>
        /// Sent as the SOAP header on GetFolder; the SoapHeader attribute names this property by
        /// string, so renaming it breaks the header.
        /// </summary>
        public RequestServerVersion RequestServerVersionValue { get; set; }

        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Messages + "/GetFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetFolderResponse", Namespace = Messages)]
        public GetFolderResponseType GetFolder([XmlElement("GetFolder", Namespace = Messages)] GetFolderType getFolder)
        {
            // Invoke serializes the bare request element, posts it, and returns the one response
            // body as the first array entry.
            object[] results = Invoke("GetFolder", new object[] { getFolder });
            return (GetFolderResponseType)results[0];
        }
    }
}
