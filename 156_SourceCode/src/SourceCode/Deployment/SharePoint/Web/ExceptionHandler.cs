/*
 * Turns an exception into an XML string rooted at an Exception element with localized Title and
 * Description attributes and one child per detail. ParseException takes details from the innermost
 * exception and writes each through WriteExceptionDetail, which leaves elements open when given
 * null so ParseException can nest groups and close them itself. A BooleanSwitch named
 * ExtendedExceptionDetail adds source, target method and stack trace, and is echoed as T or F.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Deployment.SharePoint.Web.Properties;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Deployment.SharePoint.Web
{
    internal static class ExceptionHandler
    {
        #region Static Methods

        /// <summary>
        /// Shared by every ParseException call, so only one thread builds exception XML at a time.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Parses the exception, with no display message.
        /// </summary>
        internal static string ParseException(Exception exception)
        {
            // Null means no DisplayMessage element is written.
            return ParseException(exception, null);
        }

        /// <summary>
        /// Parses the exception.
        /// </summary>
        internal static string ParseException(Exception exception, string displayMessage)
        {
            lock (lockObject)
            {
                // Read from the diagnostic switch settings on each call; when not enabled only
                // Type, the optional DisplayMessage and Message are written.
                BooleanSwitch extendedExceptionDetailSwitch = new BooleanSwitch("ExtendedExceptionDetail", "Extended Exception Detail");
                StringBuilder xmlBuilder = new StringBuilder();
                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(xmlBuilder))
                {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("ExtendedDetail", extendedExceptionDetailSwitch.Enabled ? "T" : "F");
                    xmlWriter.WriteAttributeString("Title", Exceptions.ErrorText);
                    xmlWriter.WriteAttributeString("Description", Exceptions.Description);

                    // The innermost exception, or the exception itself if it wraps none, supplies
                    // Type, Source, TargetSite and StackTrace.
                    Exception innerException = exception.GetBaseException();

                    WriteExceptionDetail(xmlWriter, "Type", innerException.GetType().ToString());

                    StringBuilder messageBuilder;
                    // The test is on the outer exception: each broker message goes on its own
                    // line, so messages A and B give A, line break, B, line break.
                    if (exception is SmartObjectException)
                    {
                        messageBuilder = new StringBuilder();
                        foreach (SmartObjectExceptionData message in (exception as SmartObjectException).BrokerData)
                        {
                            messageBuilder.AppendLine(message.Message);
                        }
                    }
                    else
                    {
                        messageBuilder = new StringBuilder(innerException.Message);
                    }

                    if (displayMessage != null)
                    {
                        WriteExceptionDetail(xmlWriter, "DisplayMessage", displayMessage);
                    }

                    WriteExceptionDetail(xmlWriter, "Message", messageBuilder.ToString());

                    if (extendedExceptionDetailSwitch.Enabled)
                    {
                        WriteExceptionDetail(xmlWriter, "Source", innerException.Source);

                        MethodBase targetMethodBase = null;
                        // If TargetSite throws, the variable stays null and the whole MethodBase
                        // group is skipped.
                        try
                        {
                            targetMethodBase = innerException.TargetSite;
                        }
                        catch
                        {
                            // Swallow TargetSite exception for InnerException; it is not required for cascaded errors
                        }

                        if (targetMethodBase != null)
                        {
                            // Null leaves MethodBase open so MemberType, Name, Module and
                            // DeclaringType nest inside it.
                            WriteExceptionDetail(xmlWriter, "MethodBase", null);

                            WriteExceptionDetail(xmlWriter, "MemberType", targetMethodBase.MemberType.ToString());
                            WriteExceptionDetail(xmlWriter, "Name", targetMethodBase.Name);
                            WriteExceptionDetail(xmlWriter, "Module", null);

                            WriteExceptionDetail(xmlWriter, "ScopeName", targetMethodBase.Module.ScopeName);
                            // Closes Module; the next two end elements close DeclaringType and
                            // then MethodBase.
                            xmlWriter.WriteEndElement();

                            WriteExceptionDetail(xmlWriter, "DeclaringType", null);

                            WriteExceptionDetail(xmlWriter, "FullName", targetMethodBase.DeclaringType.FullName);
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();
                        }

                        WriteExceptionDetail(xmlWriter, "StackTrace", innerException.StackTrace);
                    }

                    // Closes the root element, then flushes so all text reaches xmlBuilder before
                    // it is returned.
                    xmlWriter.WriteEndElement();
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }

                return xmlBuilder.ToString();
            }
        }

        /// <summary>
        /// Writes a file containing request detail.
        /// </summary>
        /// <param name="xmlWriter">The XML Writer used to compose the outgoing message.</param>
        /// <param name="localName">Name of the parameter to include in the request detail output.</param>
        /// <param name="value">The value of the parameter to include in the request detail output.</param>
        private static void WriteExceptionDetail(XmlWriter xmlWriter, string localName, string value)
        {
            // Writes an element named localName whose Name attribute is the resource text for that
            // key and whose content is value; null returns with the element still open, and the
            // caller must close it.
            xmlWriter.WriteStartElement(localName);
            xmlWriter.WriteAttributeString("Name", Exceptions.ResourceManager.GetString(localName));
            if (value == null) return;
            xmlWriter.WriteValue(value);
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
