using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using SourceCode.Services.DataContracts;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;

namespace SourceCode.Services.Support
{
    /// <summary>
    /// A formatter to determine dynamically how the operation needs to be transformed
    /// </summary>
    public class JsonOrXmlReplyDispatchFormatter : IDispatchMessageFormatter
    {
        IDispatchMessageFormatter _jsonFormatter;
        IDispatchMessageFormatter _xmlFormatter;

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonOrXmlReplyDispatchFormatter"/> class.
        /// </summary>
        /// <param name="jsonFormatter">The JSON formatter.</param>
        /// <param name="xmlFormatter">The XML formatter.</param>
        public JsonOrXmlReplyDispatchFormatter(IDispatchMessageFormatter jsonFormatter, IDispatchMessageFormatter xmlFormatter)
        {
            _jsonFormatter = jsonFormatter;
            _xmlFormatter = xmlFormatter;
        }

        /// <summary>
        /// Chooses the formatter for one request and returns the wire format. The order of checks
        /// is: incoming body-format property, then Content-Type ending "/json", then Accept
        /// containing "/json", then Accept containing "/atom+xml", then "$format". Atom still
        /// returns Xml.
        /// </summary>
        private WebContentFormat DetermineType(out IDispatchMessageFormatter dispatcherToUse, bool supportAtom, ref object resultValue)
        {
            // Set by default to the XmlFormatter
            dispatcherToUse = _xmlFormatter;

            HttpContext context = HttpContext.Current;

            try
            {
                // Anonymous callers always get XML. If there is no HttpContext, reading Request
                // throws, and the catch also falls back to XML.
                if (!context.Request.IsAuthenticated && context.Request.LogonUserIdentity.IsAnonymous)
                    return WebContentFormat.Xml; //Required to not break with anonymous access
            }
            catch
            {
                return WebContentFormat.Xml;
            }

            WebContentFormat contentType = WebContentFormat.Xml;
            var supportsAtom = false;

            // Determine Outgoing if we are not an Add operation.
            if (OperationContext.Current != null)
            {
                // A body format WCF already set on the request wins over every header and over
                // "$format".
                if (OperationContext.Current.IncomingMessageProperties.ContainsKey(WebBodyFormatMessageProperty.Name))
                {
                    //The clients WebBodyFormat always overrides the server, IOW if the client is XML and the server configured to JSON we still reply in XML.
                    contentType = ((WebBodyFormatMessageProperty)OperationContext.Current.IncomingMessageProperties[WebBodyFormatMessageProperty.Name]).Format;
                }
                else if (WebOperationContext.Current.IncomingRequest != null && WebOperationContext.Current.IncomingRequest.ContentType != null && WebOperationContext.Current.IncomingRequest.ContentType.EndsWith("/json"))
                {
                    contentType = WebContentFormat.Json;
                }
                else if (WebOperationContext.Current.IncomingRequest != null && WebOperationContext.Current.IncomingRequest.Accept != null && WebOperationContext.Current.IncomingRequest.Accept.Contains("/json"))
                {
                    contentType = WebContentFormat.Json;
                }
                else if (WebOperationContext.Current.IncomingRequest != null && WebOperationContext.Current.IncomingRequest.Accept != null && WebOperationContext.Current.IncomingRequest.Accept.Contains("/atom+xml"))
                {
                    // Accept with Atom switches to Atom only when supportAtom is true.
                    supportsAtom = supportAtom;
                }
                else if(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters.HasKeys())
                {
                    var odataFormatKey = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters.AllKeys;

                    foreach (var key in odataFormatKey)
                    {
                        if (key == "$format")
                        {
                            var formatValue = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters[key];
                            if (string.Compare(formatValue, "JSON", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                contentType = WebContentFormat.Json;
                                break;
                            }
                            else if (string.Compare(formatValue, "ATOM", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // Only SerializeReply passes supportAtom true, so "$format=atom"
                                // does nothing while deserializing.
                                supportsAtom = supportAtom;
                                break;
                            }
                        }
                    }
                }
            }

            // Both property bags are rewritten so later stages read JSON. MessageErrorHandler
            // checks the incoming property first, so faults match the reply. Remove comes before
            // Add because Add rejects a key that is already present.
            if (contentType == WebContentFormat.Json)
            {
                dispatcherToUse = _jsonFormatter;

                // Change the outgoing content-type
                WebOperationContext.Current.OutgoingResponse.ContentType = "application/json";

                // We need to update the incoming/outgoing message format to make sure the rest always return Json
                OperationContext.Current.OutgoingMessageProperties.Remove(WebBodyFormatMessageProperty.Name);
                OperationContext.Current.OutgoingMessageProperties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));

                OperationContext.Current.IncomingMessageProperties.Remove(WebBodyFormatMessageProperty.Name);
                OperationContext.Current.IncomingMessageProperties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            }
            else if (supportsAtom)
            {
                // Atom keeps the XML formatter and only changes the content type.
                WebOperationContext.Current.OutgoingResponse.ContentType = "application/atom+xml";

                // We need to update the incoming/outgoing message format to make sure the rest always return Xml
                OperationContext.Current.OutgoingMessageProperties.Remove(WebBodyFormatMessageProperty.Name);
                OperationContext.Current.OutgoingMessageProperties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Xml));

                OperationContext.Current.IncomingMessageProperties.Remove(WebBodyFormatMessageProperty.Name);
                OperationContext.Current.IncomingMessageProperties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Xml));

                // A feed conversion takes priority over an item conversion. Any other non-null
                // result becomes one item titled "value" that links to the request URL. A null
                // result stays null.
                var feed = resultValue as IConvertible<SyndicationFeed>;
                var item = resultValue as IConvertible<SyndicationItem>;

                if (feed != null)
                {
                    resultValue = K2Convert.ConvertToSyndicationFeed(feed).GetAtom10Formatter();
                }
                else if (item != null)
                {
                    resultValue = K2Convert.ConvertToSyndicationItem(item).GetAtom10Formatter();
                }
                else if(resultValue != null)
                {
                    resultValue = new SyndicationItem("value", K2Convert.ToString(resultValue), context.Request.Url).GetAtom10Formatter();
                }
            }

            return contentType;
        }

        /// <summary>
        /// Deserializes the request if needed.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parameters">The parameters.</param>
        public void DeserializeRequest(Message message, object[] parameters)
        {
            IDispatchMessageFormatter dispatcherToUse;
            object resultValue = null;

            // There is no result yet, so a dummy null is passed. The format and message properties
            // are still set for the request.
            this.DetermineType(out dispatcherToUse, false, ref resultValue);

            dispatcherToUse.DeserializeRequest(message, parameters);
        }

        /// <summary>
        /// Serializes the reply.
        /// </summary>
        /// <param name="messageVersion">The message version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            IDispatchMessageFormatter dispatcherToUse;

            // The result is passed by ref so an Atom wrapper replaces what the chosen formatter
            // serializes.
            this.DetermineType(out dispatcherToUse, true, ref result);

            return dispatcherToUse.SerializeReply(messageVersion, parameters, result);
        }
    }
}
