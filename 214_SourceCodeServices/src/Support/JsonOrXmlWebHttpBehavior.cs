/*
 * Replaces WebHttpBehavior's reply formatting and error handling so that each operation can answer
 * in JSON or XML, chosen per request. For every operation, GetReplyDispatchFormatter asks the base
 * class for two reply formatters. It temporarily sets the operation's response format to JSON for
 * one and to XML for the other, then wraps both in JsonOrXmlReplyDispatchFormatter. When the
 * operation carries an XmlSerializerOperationBehavior, a DataContractSerializer behavior is
 * swapped in while the JSON formatter is built, and the original behaviors are put back before the
 * XML formatter is built. Faults go through the nested MessageErrorHandler, which picks the fault
 * body format from the request headers and query.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.Net;
using SourceCode.Services.DataContracts;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;
using System.Linq;

namespace SourceCode.Services.Support
{
    /// <summary>
    /// Class used for dynamically determining how to serialize the JSON or XML
    /// </summary>
    public class JsonOrXmlWebHttpBehavior : WebHttpBehavior
    {
        /// <summary>
        /// The base method is not called, and the list is cleared first, so MessageErrorHandler
        /// ends up as the only error handler on the channel dispatcher.
        /// </summary>
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new MessageErrorHandler());
        }

        /// <summary>
        /// The order of steps is fixed. The JSON formatter is built while the serializer swap is in
        /// place, the swap is undone, and only then is the XML formatter built. Building the XML
        /// formatter before AddFormatter runs would give it the DataContractSerializer instead of
        /// the XmlSerializer.
        /// </summary>
        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            // determine the type of the service
            var webGetAttrib = operationDescription.Behaviors.Find<WebGetAttribute>();
            var webInvokeAttrib = operationDescription.Behaviors.Find<WebInvokeAttribute>();
            var operBehavior = operationDescription.Behaviors.Find<XmlSerializerOperationBehavior>();
            // Looks up a behavior by its assembly-qualified type name string. It is null when no
            // behavior of that exact type is attached.
            var notDcs = operationDescription.Behaviors.Where(x => x.GetType().AssemblyQualifiedName == "System.ServiceModel.Description.XmlSerializerOperationGenerator, System.ServiceModel, Version=3.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").FirstOrDefault();

            // Receives the DataContractSerializerOperationBehavior that RemoveFormatter adds, so
            // that AddFormatter can take that same instance out again.
            IOperationBehavior replacedBehavior = null;
            // formatter1 ends up as the XML formatter and formatter2 as the JSON formatter.
            IDispatchMessageFormatter formatter1 = null;
            IDispatchMessageFormatter formatter2 = null;

            if (webGetAttrib != null)
            {
                // Keeps the effective format, which is the behavior default when the attribute
                // sets none, so that it can be written back once both formatters exist.
                var rfs = webGetAttrib.IsResponseFormatSetExplicitly ? webGetAttrib.ResponseFormat : this.DefaultOutgoingResponseFormat;
                webGetAttrib.ResponseFormat = WebMessageFormat.Json;
                RemoveFormatter(operationDescription, operBehavior, notDcs, ref replacedBehavior);
                formatter2 = base.GetReplyDispatchFormatter(operationDescription, endpoint);
                AddFormatter(operationDescription, operBehavior, notDcs, ref replacedBehavior);
                webGetAttrib.ResponseFormat = WebMessageFormat.Xml;
                formatter1 = base.GetReplyDispatchFormatter(operationDescription, endpoint);
                // Writes the saved format back after both base calls have mutated the attribute.
                webGetAttrib.ResponseFormat = rfs;
            }
            else if (webInvokeAttrib != null)
            {
                var rfs = webInvokeAttrib.IsResponseFormatSetExplicitly ? webInvokeAttrib.ResponseFormat : this.DefaultOutgoingResponseFormat;
                webInvokeAttrib.ResponseFormat = WebMessageFormat.Json;
                RemoveFormatter(operationDescription, operBehavior, notDcs, ref replacedBehavior);
                formatter2 = base.GetReplyDispatchFormatter(operationDescription, endpoint);
                AddFormatter(operationDescription, operBehavior, notDcs, ref replacedBehavior);
                webInvokeAttrib.ResponseFormat = WebMessageFormat.Xml;
                formatter1 = base.GetReplyDispatchFormatter(operationDescription, endpoint);
                webInvokeAttrib.ResponseFormat = rfs;
            }
            else
            {
                // With neither WebGet nor WebInvoke present, a temporary WebInvokeAttribute gives
                // the base class a response format to read. It is removed again after both
                // formatters are built, so the operation's behaviors are left as they were.
                webInvokeAttrib = new WebInvokeAttribute();
                operationDescription.Behaviors.Add(webInvokeAttrib);

                webInvokeAttrib.ResponseFormat = WebMessageFormat.Json;
                RemoveFormatter(operationDescription, operBehavior, notDcs, ref replacedBehavior);
                formatter2 = base.GetReplyDispatchFormatter(operationDescription, endpoint);
                AddFormatter(operationDescription, operBehavior, notDcs, ref replacedBehavior);
                webInvokeAttrib.ResponseFormat = WebMessageFormat.Xml;
                formatter1 = base.GetReplyDispatchFormatter(operationDescription, endpoint);

                operationDescription.Behaviors.Remove(webInvokeAttrib);
            }

            // The constructor takes the JSON formatter first and the XML formatter second.
            return new JsonOrXmlReplyDispatchFormatter(formatter2, formatter1);
        }

        /// <summary>
        /// Undoes RemoveFormatter: it re-adds the XmlSerializer behavior and the behavior matched
        /// by type name, then removes the DataContractSerializer behavior held in op3. It does
        /// nothing when op1 is null, because in that case RemoveFormatter changed nothing.
        /// </summary>
        private static void AddFormatter(OperationDescription operationDescription, XmlSerializerOperationBehavior op1, IOperationBehavior op2, ref IOperationBehavior op3)
        {
            //if these items are present, we're using the correct set of serializers
            if (op1 != null)
            {
                operationDescription.Behaviors.Add(op1);
                if (op2 != null)
                    operationDescription.Behaviors.Add(op2);
                if (op3 != null)
                {
                    operationDescription.Behaviors.Remove(op3);
                }
            }
        }

        /// <summary>
        /// Only when an XmlSerializerOperationBehavior is present, takes it and op2 out and adds a
        /// new DataContractSerializerOperationBehavior. That new behavior is handed back through
        /// op3 so the caller can remove it later.
        /// </summary>
        private static void RemoveFormatter(OperationDescription operationDescription, XmlSerializerOperationBehavior op1, IOperationBehavior op2, ref IOperationBehavior op3)
        {
            //if these items are present, we're using the correct set of serializers
            if (op1 != null)
            {
                operationDescription.Behaviors.Remove(op1);
                operationDescription.Behaviors.Remove(op2);
                op3 = new DataContractSerializerOperationBehavior(operationDescription);
                operationDescription.Behaviors.Add(op3);
            }
        }

        /// <summary>
        /// Handle a logic error
        /// </summary>
        private class MessageErrorHandler : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                // Returning true tells WCF the error has been handled.
                return true;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                // Uses the Failure detail of a typed FaultException when it has one; any other
                // exception is wrapped in a new Failure.
                var f = error as FaultException<Failure>;
                var detail = f != null && f.Detail != null ? f.Detail : new Failure(error);

                // Determine message type (changes serializer)
                WebContentFormat contentType = WebContentFormat.Xml;

                if (OperationContext.Current != null)
                {
                    if (OperationContext.Current.IncomingMessageProperties.ContainsKey(WebBodyFormatMessageProperty.Name))
                    {
                        contentType = ((WebBodyFormatMessageProperty)OperationContext.Current.IncomingMessageProperties[WebBodyFormatMessageProperty.Name]).Format;
                    }
                    else if (WebOperationContext.Current.IncomingRequest.ContentType != null && WebOperationContext.Current.IncomingRequest.ContentType.EndsWith("/json"))
                    {
                        contentType = WebContentFormat.Json;
                    }
                    else if (WebOperationContext.Current.IncomingRequest.Accept != null && WebOperationContext.Current.IncomingRequest.Accept.Contains("/json"))
                    {
                        contentType = WebContentFormat.Json;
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
                            }
                        }
                    }
                }

                if (contentType == WebContentFormat.Json)
                {
                    // When the response status is already 401 Unauthorized, the method returns
                    // without assigning fault, leaving the fault message as it came in. The XML
                    // branch does the same.
                    if (WebOperationContext.Current.OutgoingResponse.StatusCode == HttpStatusCode.Unauthorized)
                        return;

                    fault = Message.CreateMessage(version, "fault", detail, _jsonSerializer);
                    // Setting the body-format property to JSON makes the web encoder write this
                    // fault as JSON rather than XML.
                    fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                }
                else
                {
                    if (WebOperationContext.Current.OutgoingResponse.StatusCode == HttpStatusCode.Unauthorized)
                        return;

                    // The XML fault carries no body-format property and is serialized with
                    // XmlSerializer over Failure.
                    fault = Message.CreateMessage(version, "fault", detail, _serializer);
                }
            }

            /// <summary>
            /// These serializers are static and are shared by every fault that this handler type
            /// produces.
            /// </summary>
            static readonly XmlSerializerObjectSerializer _serializer = new XmlSerializerObjectSerializer(typeof(Failure));
            static readonly DataContractJsonSerializer _jsonSerializer = new DataContractJsonSerializer(typeof(Failure));
        }
    }
}
