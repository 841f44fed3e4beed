/*
 * Sends email through the message bus destination that EventBusInterop exposes, as one message per
 * address in the To list. The shared Instance waits once for EventBusInterop.Container and takes
 * the destination, throwing if the container never appears. Each send normalises ';' to ',' and
 * builds the sender and recipient collections, with cc and bcc entries added to every To message.
 * When the container exports a MessageParameterFormatter, the addresses are resolved and the body
 * is formatted first. The body is then wrapped as HTML or plain text and handed to the
 * destination, and the eight-argument overload also turns an XML fragment into attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml;
using SourceCode.EventBus.MessageBusRecorder.Properties;
using SourceCode.MessageBus;

namespace SourceCode.EventBus.MessageBusRecorder
{
    public class MessageBusMailer
    {
        /// <summary>
        /// The instance is built during type initialisation, so a constructor failure surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        public static readonly MessageBusMailer Instance = new MessageBusMailer();

        private IMessageDestination _destination;
        /// <summary>
        /// Starts true and is cleared by the first CheckEventBusInterop call, whatever its result,
        /// so the wait for the container runs at most once per instance.
        /// </summary>
        private bool ShouldWaitEventBusInterop = true;

        /// <summary>
        /// Runs the wait because the flag starts true; if Container is still null when the wait
        /// ends, construction throws and no instance exists.
        /// </summary>
        public MessageBusMailer()
        {
            if (!ShouldWaitEventBusInterop || !CheckEventBusInterop())
            {
                throw new InvalidOperationException(Resources.EventBusInteropDestinationNull);
            }

            _destination = EventBusInterop.Destination;
        }

        /// <summary>
        /// Polls EventBusInterop.Container until it is non-null or the strategy's should-retry
        /// delegate returns false; any pacing between checks comes only from that delegate.
        /// </summary>
        private bool CheckEventBusInterop()
        {
            var retryStrategy = new Net.TransientFaultRecovery.ExponentialIntervalStrategy();

            var checkRetry = retryStrategy.GetShouldRetry();
            // The same Exception object is passed on every call of the retry delegate.
            var exception = new Exception();
            var isReady = false;
            while (!isReady && checkRetry(exception))
            {
                isReady = EventBusInterop.Container != null;
            }

            // Cleared even on failure, so a later send with no container throws at once instead of
            // waiting again.
            ShouldWaitEventBusInterop = false;

            return isReady;
        }

        /// <summary>
        /// to, cc and bcc must be non-null because Replace is called on each of them; pass empty
        /// strings when there are no cc or bcc addresses.
        /// </summary>
        private void SendMailImpl(string to, string from, string cc, string bcc, string subject, string body, bool isHtml, string attachments)
        {
            if (EventBusInterop.Container == null)
            {
                // The constructor has already run the wait and cleared the flag, so this branch
                // throws whenever Container is null here.
                if (!ShouldWaitEventBusInterop || !CheckEventBusInterop())
                {
                    throw new InvalidOperationException(Resources.EventBusInteropContainerNull);
                }
            }

            var formatter = EventBusInterop.Container.GetExportedValueOrDefault<MessageParameterFormatter>();

            var alternativeFrom = new AlternativeCollection
                {
                    { "Email", from }
                };

            // "a@x;b@x" becomes "a@x,b@x" and produces two sends; Split neither trims nor drops
            // empty entries, so "a@x, b@x" yields " b@x" and a trailing comma yields an empty
            // address.
            to = to.Replace(';', ',');
            cc = cc.Replace(';', ',');
            bcc = bcc.Replace(';', ',');

            // Each To address gets its own message, and every message carries the full cc and bcc
            // lists: two To addresses and one cc give two sends that both list the cc.
            foreach (var recepient in to.Split(new[] { ',' }))
            {

                // Created fresh on each pass so one recipient's parameters never carry into the
                // next message.
                var messageParameters = new MessageExtendedInformation();
                var message = new AnonymousMessage(messageParameters);
                var alternativeTo = new List<AlternativeCollection>();

                var alternative = new AlternativeCollection { { "Email", recepient } };
                alternativeTo.Add(alternative);

                if (!string.IsNullOrEmpty(cc))
                {
                    alternativeTo.AddRange(cc.Split(new[] { ',' }).Select(x =>
                    {
                        var carbonCopy = new AlternativeCollection { IsCarbonCopy = true };
                        carbonCopy.Add("Email", x);
                        return carbonCopy;
                    }));
                }
                if (!string.IsNullOrEmpty(bcc))
                {
                    alternativeTo.AddRange(bcc.Split(new[] { ',' }).Select(x =>
                    {
                        var blindCarbonCopy = new AlternativeCollection { IsBlindCarbonCopy = true };
                        blindCarbonCopy.Add("Email", x);
                        return blindCarbonCopy;
                    }));
                }

                var messageBody = body;

                // With a formatter, the addresses are resolved and the body is formatted against a
                // context wrapping this message. Without one, the raw body and unresolved
                // addresses are used.
                if (formatter != null)
                {
                    EventBusInterop.Resolve(alternativeFrom, false);
                    EventBusInterop.Resolve(alternativeTo, false);
                    messageParameters.Initialize(message, alternativeFrom, alternativeTo.ToArray());

                    var messageContext = new ListenerContext(new MessageReceivedEventArgs(message));
                    messageBody = formatter.Format(messageContext, body);
                }
                else
                {
                    messageParameters.Initialize(message, alternativeFrom, alternativeTo.ToArray());
                }

                var extendedBody = new MessageBodyReader(isHtml ? "text/html" : "text/plain", new StringReader(messageBody));

                //Attachments
                var attachmentList = new List<Attachment>();
                if (!string.IsNullOrEmpty(attachments))
                {
                    var xmlDoc = new XmlDocument();
                    // The root wrapper lets several sibling elements parse as one document.
                    // Malformed XML throws an XmlException out of this method, because only
                    // ProcessAttachment catches errors.
                    xmlDoc.LoadXml("<root>" + attachments + "</root>");
                    if (xmlDoc.DocumentElement.ChildNodes.Count > 0)
                    {
                        // Attachments are parsed again for each recipient, so each message gets
                        // its own attachment objects and streams.
                        foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
                        {
                            if (childNode is XmlElement)
                            {
                                // file and image elements are always decoded as Base64. Any other
                                // element is a container whose child elements each become an
                                // attachment, using their own encoding attribute.
                                if (childNode.Name == "file" || childNode.Name == "image")
                                {
                                    // file or image
                                    ProcessAttachment(ref attachmentList, (XmlElement)childNode, "Base64");
                                }
                                else
                                {
                                    // Every child must be an element; a text or comment child
                                    // makes the XmlElement cast throw.
                                    foreach (XmlElement column in childNode.ChildNodes)
                                    {
                                        ProcessAttachment(ref attachmentList, column, string.Empty);
                                    }
                                }
                            }
                        }
                    }
                }

                _destination.Send(subject, messageParameters, attachmentList, new[] { extendedBody });
            }
        }

        /// <summary>
        /// Reads the name and content child elements. A missing child, bad Base64 or any other
        /// exception is swallowed and that attachment is skipped, and empty content adds nothing.
        /// </summary>
        private void ProcessAttachment(ref List<Attachment> attachmentsList, XmlElement fileAttachment, string overrideEncoding)
        {
            Attachment Attachment = null;

            try
            {
                // A non-empty override wins. Otherwise the element's encoding attribute is used,
                // or the empty string when it is absent.
                var sEncoding = string.IsNullOrEmpty(overrideEncoding) ? (fileAttachment.Attributes["encoding"] != null ? fileAttachment.Attributes["encoding"].Value : string.Empty) : overrideEncoding;
                var sFileName = fileAttachment.SelectSingleNode("name").InnerText;
                var sData = fileAttachment.SelectSingleNode("content").InnerText;

                if (sData.Length > 0)
                {
                    byte[] bData = null;
                    // InfoPath, Base64 and SharePoint content is Base64-decoded, so "QUJD" becomes
                    // the three bytes of "ABC". Every other value, including "Xml" and empty,
                    // sends the text's UTF-8 bytes.
                    switch (sEncoding)
                    {
                        case "InfoPath":
                        case "Base64":
                        case "SharePoint":
                            bData = Convert.FromBase64String(sData);
                            break;
                        case "Xml":
                        case "":
                        default:
                            bData = Encoding.UTF8.GetBytes(sData);
                            break;
                    }

                    if (bData != null && bData.Length > 0)
                    {
                        // The Attachment takes the memory stream and uses the name element's text
                        // as its file name.
                        Attachment = new Attachment(new MemoryStream(bData), sFileName);
                    }
                }
            }
            catch
            {
                Attachment = null;
            }

            if (Attachment != null)
            {
                attachmentsList.Add(Attachment);
            }
        }

        /// <summary>
        /// Follows the same flow as the attachment overload but sends no attachments.
        /// </summary>
        private void SendMailImpl(string to, string from, string cc, string bcc, string subject, string body, bool isHtml)
        {
            if (EventBusInterop.Container == null)
            {
                if (!ShouldWaitEventBusInterop || !CheckEventBusInterop())
                {
                    throw new InvalidOperationException(Resources.EventBusInteropContainerNull);
                }
            }

            var formatter = EventBusInterop.Container.GetExportedValueOrDefault<MessageParameterFormatter>();

            var alternativeFrom = new AlternativeCollection
                {
                    { "Email", from }
                };

            to = to.Replace(';', ',');
            cc = cc.Replace(';', ',');
            bcc = bcc.Replace(';', ',');

            foreach (var recepient in to.Split(new[] { ',' }))
            {

                var messageParameters = new MessageExtendedInformation();
                var message = new AnonymousMessage(messageParameters);
                var alternativeTo = new List<AlternativeCollection>();

                var alternative = new AlternativeCollection { { "Email", recepient } };

                alternativeTo.Add(alternative);

                if (!string.IsNullOrEmpty(cc))
                {
                    alternativeTo.AddRange(cc.Split(new[] { ',' }).Select(x =>
                    {
                        var carbonCopy = new AlternativeCollection { IsCarbonCopy = true };
                        carbonCopy.Add("Email", x);
                        return carbonCopy;
                    }));
                }
                if (!string.IsNullOrEmpty(bcc))
                {
                    alternativeTo.AddRange(bcc.Split(new[] { ',' }).Select(x =>
                    {
                        var blindCarbonCopy = new AlternativeCollection { IsBlindCarbonCopy = true };
                        blindCarbonCopy.Add("Email", x);
                        return blindCarbonCopy;
                    }));
                }

                var messageBody = body;

                if (formatter != null)
                {
                    EventBusInterop.Resolve(alternativeFrom, false);
                    EventBusInterop.Resolve(alternativeTo, false);
                    messageParameters.Initialize(message, alternativeFrom, alternativeTo.ToArray());

                    var messageContext = new ListenerContext(new MessageReceivedEventArgs(message));
                    messageBody = formatter.Format(messageContext, body);
                }
                else
                {
                    messageParameters.Initialize(message, alternativeFrom, alternativeTo.ToArray());
                }

                var extendedBody = new MessageBodyReader(isHtml ? "text/html" : "text/plain", new StringReader(messageBody));

                // The typed null makes the message go out with no attachments.
                _destination.Send(subject, messageParameters, (IEnumerable<Attachment>)null, new[] { extendedBody });
            }
        }

        /// <summary>
        /// The first call of either overload triggers construction of Instance and its one-time
        /// wait for the container.
        /// </summary>
        public static void SendMail(string to, string from, string cc, string bcc, string subject, string body, bool isHtml, string attachments)
        {
            Instance.SendMailImpl(to, from, cc, bcc, subject, body, isHtml, attachments);
        }

        public static void SendMail(string to, string from, string cc, string bcc, string subject, string body, bool isHtml)
        {
            Instance.SendMailImpl(to, from, cc, bcc, subject, body, isHtml);
        }
    }
}
