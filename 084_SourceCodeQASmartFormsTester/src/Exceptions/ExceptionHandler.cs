/*
 * Builds an XML report of an exception as a string while holding a process-wide lock.
 * ParseException writes an Exception root element with fixed attributes and then adds child
 * elements through WriteExceptionDetail. When WriteExceptionDetail gets a null value it leaves the
 * element open, so the caller can nest children inside it and must close it itself. Extended
 * detail is added only when the ExtendedExceptionDetail BooleanSwitch is enabled in configuration.
 * That detail covers the source, the throwing method with its module and declaring type, and the
 * stack trace.
 */
using SourceCode.Forms.Utilities;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml;
using XmlHelper = SourceCode.Xml.XmlExtensions;

namespace SourceCode.QA.SmartFormsTester.Exceptions
{
    internal class ExceptionHandler
    {
        #region Fields and Constructors
        /// <summary>
        /// Every call to ParseException locks on this one object, so only one report is built at a
        /// time. The static constructor creates it, so it exists before any call can lock on it.
        /// </summary>
        private static readonly object m_LockObject;

        static ExceptionHandler()
        {
            ExceptionHandler.m_LockObject = new Object();
        }
        #endregion

        internal static string ParseException(Exception exception, string displayMessage)
        {
            lock (ExceptionHandler.m_LockObject)
            {
                // The switch value comes from the application configuration. When the switch is
                // not configured, Enabled is false, and the report holds only Type, the optional
                // DisplayMessage and Message.
                BooleanSwitch extendedExceptionDetail = new BooleanSwitch("ExtendedExceptionDetail", "Extended Exception Detail");
                StringBuilder exceptionStringBuilder = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(exceptionStringBuilder))
                {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("ExtendedDetail", (extendedExceptionDetail.Enabled) ? "T" : "F");
                    xmlWriter.WriteAttributeString("Title", "Exception");
                    xmlWriter.WriteAttributeString("Description", "An error has occurred");

                    // GetBaseException returns the innermost exception. When the input wraps an
                    // inner cause, Type, the default Message, Source, TargetSite and StackTrace
                    // all describe that inner cause.
                    Exception baseException = exception.GetBaseException();

                    ExceptionHandler.WriteExceptionDetail(xmlWriter, "Type", baseException.GetType().ToString());

                    StringBuilder sbMessage;
                    // This test runs on the outer exception, not the base one. For a
                    // SmartObjectException the message joins the broker messages one per line: two
                    // entries A and B give A and B, each followed by a line break.
                    if (exception is SourceCode.SmartObjects.Client.SmartObjectException)
                    {
                        sbMessage = new StringBuilder();
                        foreach (SourceCode.SmartObjects.Client.SmartObjectExceptionData sodata in (exception as SourceCode.SmartObjects.Client.SmartObjectException).BrokerData)
                        {
                            sbMessage.AppendLine(sodata.Message);
                        }
                    }
                    else
                    {
                        sbMessage = new StringBuilder(baseException.Message);
                    }

                    // DisplayMessage is written only when it is non-null, so a null argument
                    // leaves the element out rather than producing an open, empty element.
                    if (displayMessage != null)
                    {
                        ExceptionHandler.WriteExceptionDetail(xmlWriter, "DisplayMessage", displayMessage);
                    }

                    ExceptionHandler.WriteExceptionDetail(xmlWriter, "Message", sbMessage.ToString());

                    if (extendedExceptionDetail.Enabled)
                    {
                        ExceptionHandler.WriteExceptionDetail(xmlWriter, "Source", baseException.Source);

                        MethodBase targetSite = null;
                        // Reading TargetSite can throw. Any failure is swallowed, targetSite stays
                        // null, and the MethodBase section is left out while StackTrace is still
                        // written.
                        try
                        {
                            targetSite = baseException.TargetSite;
                        }
                        catch { }
                        if (targetSite != null)
                        {
                            // A null value leaves MethodBase open, so MemberType, Name, Module and
                            // DeclaringType nest inside it. Module and DeclaringType are opened
                            // the same way, and each is closed by the WriteEndElement that follows
                            // it.
                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "MethodBase", null);
                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "MemberType", targetSite.MemberType.ToString());
                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "Name", targetSite.Name);
                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "Module", null);
                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "ScopeName", targetSite.Module.ScopeName);
                            // This closes Module, so DeclaringType becomes a sibling of Module
                            // under MethodBase rather than a child of it.
                            xmlWriter.WriteEndElement();

                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "DeclaringType", null);
                            ExceptionHandler.WriteExceptionDetail(xmlWriter, "FullName", targetSite.DeclaringType.FullName);
                            xmlWriter.WriteEndElement();

                            //close method base
                            xmlWriter.WriteEndElement();
                        }
                        ExceptionHandler.WriteExceptionDetail(xmlWriter, "StackTrace", baseException.StackTrace);
                    }

                    // This closes the Exception root. Flush and Close push all the XML into the
                    // StringBuilder before its text is returned.
                    xmlWriter.WriteEndElement();
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                return exceptionStringBuilder.ToString();
            }
        }

        /// <summary>
        /// Writes an element whose Name attribute repeats its local name, for example &lt;Message
        /// Name="Message"&gt;text&lt;/Message&gt;. With a non-null value the element is closed
        /// here. With null it stays open, and the caller must close it with WriteEndElement.
        /// </summary>
        private static void WriteExceptionDetail(XmlWriter xmlWriter, string localName, string value)
        {
            xmlWriter.WriteStartElement(localName);
            xmlWriter.WriteAttributeString("Name", localName);

            if (value == null)
            {
                return;
            }

            xmlWriter.WriteValue(value);
            xmlWriter.WriteEndElement();
        }
    }
}
