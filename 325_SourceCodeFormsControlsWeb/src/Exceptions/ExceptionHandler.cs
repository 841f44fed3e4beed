/*
 * Turns an exception into an XML string for the client, choosing between a detailed report and a
 * generic one. ParseException is the entry point and runs under the shared lock. When the
 * connection runs as the app pool with anonymous error handling on, it still builds the detailed
 * XML, logs it with a new correlation id and returns only a short element carrying that id.
 * Otherwise it returns the detailed XML from ParseExceptionConditionally directly.
 * WriteExceptionDetail writes each child element and leaves it open when given a null value, so
 * callers can nest children and close it themselves.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities;
using SourceCode.HostClientAPI;
using smo = SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.Exceptions
{
    using Exceptions = SourceCode.Forms.Controls.Web.Properties.Exceptions;

    internal class ExceptionHandler
    {
        /// <summary>
        /// Every call to ParseException locks on this object, so only one exception is formatted
        /// and logged at a time.
        /// </summary>
        static readonly object m_LockObject = new object();

        /// <summary>
        /// The true initializer is replaced in the static constructor by the feature flag result,
        /// so the flag alone decides whether the anonymous path can be taken.
        /// </summary>
        static readonly bool _anonymousErrorsEnabled = true;

        static ExceptionHandler()
        {
            _anonymousErrorsEnabled = Client.Features.FeatureEnabled("SmartForms.AnonymousErrorHandling");
        }

        /// <summary>
        /// Parse exception information to an XML structure that can be returned to the client.
        /// </summary>
        /// <param name="exception">An <see cref="Exception"/> object</param>
        /// <returns>XML string</returns>
        internal static string ParseException(Exception exception, string displayMessage)
        {
            lock (m_LockObject)
            {
                // Both conditions must hold; if either is false the client receives the full
                // detail XML.
                if (ConnectionClass.ConnectAsAppPool && _anonymousErrorsEnabled)
                {
                    // A new id on each call links the logged entry to the generic message the
                    // client sees.
                    var correlationId = Guid.NewGuid();
                    // The detailed XML is built anyway, so the log entry is based on the same text
                    // a non-anonymous client would get.
                    var exceptionMessageWithoutNewLines = StringUtilities.ExtractMessageDisplayMessage(ParseExceptionConditionally(exception, displayMessage));
                    Logging.Instance.LogException(exception, exceptionMessageWithoutNewLines, correlationId: correlationId, isAnonymous: true);

                    return ParseExceptionAnonymous(correlationId);
                }

                return ParseExceptionConditionally(exception, displayMessage);
            }
        }

        private static string ParseExceptionConditionally(Exception exception, string displayMessage, Guid? correlationId = null)
        {
            // Read from the diagnostics switch configuration on each call; when enabled,
            // ExtendedDetail is "T" and the output gains Source, method and StackTrace elements.
            BooleanSwitch Extended = new BooleanSwitch("ExtendedExceptionDetail",
                  "Extended Exception Detail");

            StringBuilder buff = new StringBuilder();
            using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(buff))
            {
                xmlWriter.WriteStartElement("Exception");
                xmlWriter.WriteAttributeString("ExtendedDetail", Extended.Enabled ? "T" : "F");
                // The title includes the id only when a correlationId is passed; ParseException
                // passes none, so its output uses the plain error text.
                xmlWriter.WriteAttributeString("Title", correlationId.HasValue ? string.Format(Exceptions.ErrorTextWithCorrelationID, correlationId.Value) : Exceptions.ErrorText);
                xmlWriter.WriteAttributeString("Description", Exceptions.Description);

                // The innermost exception supplies the type, message, source and stack trace, so
                // exceptions wrapping it are not described.
                var exposeException = exception.GetBaseException();

                WriteExceptionDetail(xmlWriter, "Type", exposeException.GetType().ToString());

                StringBuilder messageBuffer;
                // Tests the outer exception, not the base one; for a SmartObject exception the
                // message is every broker data message, one per line, in place of the base
                // exception's message.
                if (exception is smo.SmartObjectException)
                {
                    messageBuffer = new StringBuilder();
                    foreach (smo.SmartObjectExceptionData data in (exception as smo.SmartObjectException).BrokerData)
                    {
                        messageBuffer.AppendLine(data.Message);
                    }
                }
                else
                {
                    messageBuffer = new StringBuilder(exposeException.Message);
                }

                // A null argument leaves out the DisplayMessage element entirely; when present it
                // comes before Message.
                if (displayMessage != null)
                {
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", displayMessage);
                }

                WriteExceptionDetail(xmlWriter, "Message", messageBuffer.ToString());

                if (Extended.Enabled)
                {
                    WriteExceptionDetail(xmlWriter, "Source", exposeException.Source);

                    // Any exception thrown while reading TargetSite is swallowed, leaving
                    // methodBase null so the whole method block is skipped.
                    MethodBase methodBase = null;
                    try
                    {
                        methodBase = exposeException.TargetSite;
                    }
                    catch
                    {
                    }

                    if (methodBase != null)
                    {
                        // Null values leave MethodBase, Module and DeclaringType open; the three
                        // WriteEndElement calls close Module, DeclaringType and then MethodBase,
                        // giving MethodBase with MemberType, Name, Module/ScopeName and
                        // DeclaringType/FullName inside it.
                        WriteExceptionDetail(xmlWriter, "MethodBase", null);
                        WriteExceptionDetail(xmlWriter, "MemberType", methodBase.MemberType.ToString());
                        WriteExceptionDetail(xmlWriter, "Name", methodBase.Name);
                        WriteExceptionDetail(xmlWriter, "Module", null);
                        WriteExceptionDetail(xmlWriter, "ScopeName", methodBase.Module.ScopeName);
                        xmlWriter.WriteEndElement();
                        WriteExceptionDetail(xmlWriter, "DeclaringType", null);
                        WriteExceptionDetail(xmlWriter, "FullName", methodBase.DeclaringType.FullName);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                    }

                    WriteExceptionDetail(xmlWriter, "StackTrace", exposeException.StackTrace);
                }

                // Closes the root Exception element; flushing and closing before buff is read
                // ensures all written text has reached the builder.
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            return buff.ToString();
        }

        /// <summary>
        /// The client gets only an Exception element whose Description is the generic message with
        /// the correlation id; no type, message or stack detail is written.
        /// </summary>
        private static string ParseExceptionAnonymous(Guid correlationId)
        {
            StringBuilder buff = new StringBuilder();
            using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(buff))
            {
                xmlWriter.WriteStartElement("Exception");
                xmlWriter.WriteAttributeString("Description", string.Format(Exceptions.GenericMessageWithCorrelationID, correlationId));
            }
            return buff.ToString();
        }

        /// <summary>
        /// Writes an element whose Name attribute is the localized label looked up by the element
        /// name. With a non-null value the text is written and the element closed; with null it
        /// stays open and the caller must add children and call WriteEndElement.
        /// </summary>
        private static void WriteExceptionDetail(XmlWriter xmlWriter, string localName, string value)
        {
            xmlWriter.WriteStartElement(localName);
            xmlWriter.WriteAttributeString("Name", Exceptions.ResourceManager.GetString(localName));
            if (value != null)
            {
                xmlWriter.WriteValue(value);
                xmlWriter.WriteEndElement();
            }
        }
    }
}
