/*
 * Turns exceptions into XML strings for display, logging them first when asked. The public
 * ParseException either builds the full report through the private overloads or, when the
 * connection runs as the app pool and the anonymous-error feature is on, logs the detailed message
 * under a new correlation ID and returns a report holding only that ID. The detailed builder sends
 * InUseException to its own overload, which lists each usage context. Otherwise it writes type and
 * message, plus source, method and stack trace when a diagnostic switch is on.
 * WriteExceptionDetail is the shared element writer, and the builders rely on whether it leaves an
 * element open or closes it.
 */
#region Assembly SourceCode.Forms.SP15.ArtifactPage.dll

using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.SP15.Artifacts;
using SourceCode.Forms.SP15.Artifacts.Properties;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;

#endregion

namespace SourceCode.Forms.SP15.Artifacts
{
    #region ExceptionHandler

    internal static class ExceptionHandler
    {
        #region Members

        /// <summary>
        /// Both detailed builders share this lock, so only one report is built at a time across
        /// threads.
        /// </summary>
        private static readonly object lockObject = new object();
        private static bool _anonymousErrorsEnabled = true;

        #endregion

        #region Static Constructor

        static ExceptionHandler()
        {
            // This is read once, when the class is first used. The true initializer is always
            // replaced here, and later changes to the feature are not seen by this cached value.
            _anonymousErrorsEnabled = ManagementFeatures.FeatureEnabled("SmartForms.AnonymousErrorHandling");
        }

        #endregion

        #region Properties

        public static bool AnonymousErrorsEnabled
        {
            get { return _anonymousErrorsEnabled; }
        }

        public static bool IsCurrentContextAnonymousErrorLogging
        {
            get
            {
                // Both conditions must hold for the anonymous report; if either is false, the
                // caller gets the full detail.
                return ConnectionClass.ConnectAsAppPool && _anonymousErrorsEnabled;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Logs the passed exception and parses it for presentation.
        /// </summary>
        public static string ParseException(Exception exception, string displayMessage, LoggingCategoryType category = LoggingCategoryType.Forms, bool logException = true, LogType logType = LogType.Error)
        {
            if (logException)
            {
                // This write is separate from the anonymous branch's LogException call, so when
                // both are active the exception reaches the log through both calls.
                Logging.Instance.WriteToLog(category, exception.ToString(), logType);
            }

            if (IsCurrentContextAnonymousErrorLogging)
            {
                var correlationID = Guid.NewGuid();
                // This call binds to the private two-argument overload, not back to this method,
                // because C# prefers the candidate that needs no default arguments. The display
                // message is then extracted from that XML.
                var refinedMessage = StringUtilities.ExtractMessageDisplayMessage(ParseException(exception, displayMessage));
                Logging.Instance.LogException(exception, refinedMessage, false, true, correlationID);
                // The client sees only the correlation ID, which matches the entry just logged and
                // can be used for diagnosis.
                return ParseExceptionAnonymous(correlationID);
            }
            else
            {
                return ParseException(exception, displayMessage);
            }

        }

        /// <summary>
        /// Performs the main parsing of a generic exception.
        /// </summary>
        private static string ParseException(Exception exception, string displayMessage)
        {
            lock (lockObject)
            {
                // Null is rejected before any XML is written.
                if (exception == null)
                    throw new ArgumentNullException("exception");

                string fullName = exception.GetType().FullName;
                // The match is on the full type name. Such exceptions get the usage-list report
                // instead, which ignores displayMessage and always marks extended detail as "T".
                if (fullName == "SourceCode.Forms.Management.InUseException")
                    return ParseException(exception as InUseException);

                // The switch is read from diagnostics configuration. When it is off, the report
                // holds only the type, the optional display message and the message.
                var extendedExceptionDetail = new BooleanSwitch("ExtendedExceptionDetail", "Extended Exception Detail");

                var stringBuilder = new StringBuilder();

                using (var xmlWriter = XmlHelper.CreateXmlWriter(stringBuilder))
                {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("ExtendedDetail", extendedExceptionDetail.Enabled ? "T" : "F");
                    xmlWriter.WriteAttributeString("Title", Exceptions.ErrorText);
                    xmlWriter.WriteAttributeString("Description", Exceptions.Description);

                    // Re-retrieve the base exception and write it to the message.
                    var baseException = exception.GetBaseException();

                    WriteExceptionDetail(xmlWriter, "Type", baseException.GetType().ToString());

                    StringBuilder message;
                    // The check is made on the outer exception, while Type and the default message
                    // come from the innermost one. For SmartObject errors, the message is every
                    // broker message, one per line.
                    if (exception is SmartObjectException)
                    {
                        message = new StringBuilder();
                        foreach (SmartObjectExceptionData exceptionData in (exception as SmartObjectException).BrokerData)
                        {
                            message.AppendLine(exceptionData.Message);
                        }
                    }
                    else
                        message = new StringBuilder(baseException.Message);

                    // A null display message leaves the element out entirely.
                    if (displayMessage != null)
                        WriteExceptionDetail(xmlWriter, "DisplayMessage", displayMessage);

                    WriteExceptionDetail(xmlWriter, "Message", message.ToString());

                    if (extendedExceptionDetail.Enabled)
                    {
                        WriteExceptionDetail(xmlWriter, "Source", baseException.Source);

                        MethodBase targetSite = null;
                        // Reading TargetSite can throw. Any failure leaves it null, and the whole
                        // method section is skipped.
                        try
                        {
                            targetSite = baseException.TargetSite;
                        }
                        catch { }

                        if (targetSite != null)
                        {
                            // Passing null leaves MethodBase open, so MemberType, Name, Module and
                            // DeclaringType nest inside it. The braces only mark that nesting;
                            // each null-valued element is closed by a matching WriteEndElement
                            // call that follows.
                            WriteExceptionDetail(xmlWriter, "MethodBase", null);
                            {
                                WriteExceptionDetail(xmlWriter, "MemberType", targetSite.MemberType.ToString());
                                WriteExceptionDetail(xmlWriter, "Name", targetSite.Name);

                                WriteExceptionDetail(xmlWriter, "Module", null);
                                {
                                    WriteExceptionDetail(xmlWriter, "ScopeName", targetSite.Module.ScopeName);
                                }
                                xmlWriter.WriteEndElement();

                                WriteExceptionDetail(xmlWriter, "DeclaringType", null);
                                {
                                    WriteExceptionDetail(xmlWriter, "FullName", targetSite.DeclaringType.FullName);
                                }
                                xmlWriter.WriteEndElement();

                            }
                            // This closes MethodBase; Module and DeclaringType were already closed
                            // just above.
                            xmlWriter.WriteEndElement();
                        }

                        WriteExceptionDetail(xmlWriter, "StackTrace", baseException.StackTrace);
                    }

                    // This closes the root Exception element before the buffer is read.
                    xmlWriter.WriteEndElement();
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Parses the InUse Exception for presentation.
        /// </summary>
        private static string ParseException(InUseException exception)
        {
            lock (lockObject)
            {
                var stringBuilder = new StringBuilder();

                using (var xmlWriter = XmlHelper.CreateXmlWriter(stringBuilder))
                {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.Error);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");

                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);
                    WriteExceptionDetail(xmlWriter, "Message", Resources.ErrorInUse);
                    WriteExceptionDetail(xmlWriter, "Items", null);

                    string name;
                    string usedBy;
                    string message;
                    foreach (var context in (exception as InUseException).Contexts)
                    {
                        // Each name falls back from display name to name to Guid. For example, an
                        // empty DisplayName with Name "Orders" gives "Orders", and if both are
                        // empty the Guid text is used.
                        name = String.IsNullOrEmpty(context.DisplayName) ? context.Name : context.DisplayName;
                        usedBy = String.IsNullOrEmpty(context.UsedByDisplayName) ? context.UsedByName : context.UsedByDisplayName;

                        if (String.IsNullOrEmpty(name))
                            name = context.Guid.ToString();
                        if (String.IsNullOrEmpty(usedBy))
                            usedBy = context.UsedByGuid.ToString();

                        switch (context.ContextType)
                        {
                            case InUseException.ContextType.Form:
                                // Upper-casing with the invariant culture makes the usage match
                                // case-insensitive, so "SubForm" selects the sub-form text.
                                switch (context.UsedAs.ToUpperInvariant())
                                {
                                    case "APPLICATIONFORM":
                                        message = Resources.ErrorInUseFormAsApplicationForm;
                                        break;
                                    case "SUBFORM":
                                        message = Resources.ErrorInUseFormAsSubForm;
                                        break;
                                    default:
                                        message = Resources.ErrorInUseForm;
                                        break;
                                }
                                break;
                            case InUseException.ContextType.View:
                                switch (context.UsedAs.ToUpperInvariant())
                                {
                                    case "FORMVIEW":
                                        message = Resources.ErrorInUseViewAsFormView;
                                        break;
                                    case "SUBVIEW":
                                        message = Resources.ErrorInUseViewAsSubView;
                                        break;
                                    default:
                                        message = Resources.ErrorInUseView;
                                        break;
                                }
                                break;
                            // Contexts that are neither a form nor a view use the generic in-use
                            // text.
                            default:
                                message = Resources.ErrorInUse;
                                break;
                        }

                        // {0} takes the item's name and {1} the name of whatever uses it.
                        WriteExceptionDetail(xmlWriter, "Message", String.Format(message, name, usedBy));
                    }
                    // The first call closes Items, which the null-valued write left open; the
                    // second closes Exception.
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Builds an error report that holds no sensitive information about the error(s), only the correlation ID.
        /// </summary>
        private static string ParseExceptionAnonymous(Guid correlationId)
        {
            // The report holds only a Description carrying the correlation ID, with no type,
            // message or stack data.
            var stringBuilder = new StringBuilder();

            using (var xmlWriter = XmlHelper.CreateXmlWriter(stringBuilder))
            {
                xmlWriter.WriteStartElement("Exception");
                xmlWriter.WriteAttributeString("Description", String.Format(Resources.GenericMessageWithCorrelationID, correlationId));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the passed exception detail.
        /// </summary>
        private static void WriteExceptionDetail(XmlWriter xmlWriter, string localName, string value)
        {
            // The Name attribute is looked up in the Exceptions resources, keyed by the element
            // name, which gives a localized label.
            xmlWriter.WriteStartElement(localName);
            xmlWriter.WriteAttributeString("Name", Exceptions.ResourceManager.GetString(localName));

            // A null value leaves the element open so the caller can nest children, and the caller
            // must then close it itself. Any other value is written as text and the element is
            // closed here.
            if (value == null)
                return;

            xmlWriter.WriteValue(value);

            xmlWriter.WriteEndElement();
        }

        #endregion
    }

    #endregion
}
