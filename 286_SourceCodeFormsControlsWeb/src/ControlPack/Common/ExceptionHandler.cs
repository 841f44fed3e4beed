using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Reflection;
using System.Security.Authentication;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCodeEnvSettingsClient = SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    using Logging = SourceCode.Forms.Utilities.Logging;
    using Resources = SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.Resources;

    /// <summary>
    /// This provides a way to handle exceptions in a format that is usable to control developers.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Serialises building the exception XML in ParseException.
        /// </summary>
        private static readonly object m_LockObject;
        private static bool? _extendedExceptionDetailEnabled;
        private static bool _anonymousErrorsEnabled = true;
        private static bool? _overrideCurrentAnonymousContextValue = null;
        /// <summary>
        /// Reads the switch once and caches it for the process lifetime; later config changes are
        /// not picked up.
        /// </summary>
        internal static bool ExtendedExceptionDetailEnabled
        {
            get
            {
                if (_extendedExceptionDetailEnabled == null)
                {
                    BooleanSwitch booleanSwitch = new BooleanSwitch("ExtendedExceptionDetail", "Extended Exception Detail");
                    _extendedExceptionDetailEnabled = booleanSwitch.Enabled;
                }

                return _extendedExceptionDetailEnabled.Value;
            }
        }

        internal static bool AnonymousErrorsEnabled
        {
            get { return _anonymousErrorsEnabled; }
            set { _anonymousErrorsEnabled = value; }
        }

        /// <summary>
        /// Gets whether the current user context for the request is anonymous.  This will allow you to
        /// manipulate the current user context to simulate an anonymous user for testing.
        /// </summary>
        public static bool IsCurrentContextAnonymous
        {
            get
            {
                // A set override wins over the real connection mode, so tests can force either
                // branch.
                if (OverrideCurrentAnonymousContextValue != null)
                {
                    return OverrideCurrentAnonymousContextValue.Value;
                }
                else
                {
                    return ConnectionClass.ConnectAsAppPool;
                }
            }
        }

        internal static bool? OverrideCurrentAnonymousContextValue
        {
            get { return _overrideCurrentAnonymousContextValue; }
            set { _overrideCurrentAnonymousContextValue = value; }
        }

        static ExceptionHandler()
        {
            m_LockObject = new object();
            // Replaces the field initialiser value of true, so the feature flag decides the
            // default.
            _anonymousErrorsEnabled = Features.FeatureEnabled("SmartForms.AnonymousErrorHandling");
        }

        /// <summary>
        /// Use this to build the exception to pass back to client.
        /// </summary>
        /// <param name="exception">The base exception thrown.</param>
        /// <returns>The exception itself, or a generic exception with a correlation id for anonymous users.</returns>
        public static Exception BuildErrorException(Exception exception)
        {
            // Anonymous callers get only a correlation id; the full detail is logged under that
            // same id so it can be matched later.
            if (IsCurrentContextAnonymous && _anonymousErrorsEnabled)
            {
                Guid correlationGuid = Guid.NewGuid();
                // Builds the full XML only to extract its display message for the log entry; it is
                // never returned to the caller.
                string message = StringUtilities.ExtractMessageDisplayMessage(BuildError(exception, (string)null));
                Logging.Instance.LogException(exception, message, false, true, correlationGuid);
                return new Exception(string.Format(Resources.GenericMessageWithCorrelationID, correlationGuid));
            }
            else
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Data, exception.ToString(), LogType.Error);
                return exception;
            }
        }

        /// <summary>
        /// Use this to build the exception error string to pass back to client.
        /// </summary>
        /// <param name="exception">The base exception thrown.</param>
        /// <param name="displayMessage">A friendly message to show to the client.</param>
        /// <param name="category">The logging category for the exception.</param>
        /// <param name="logException">Indicates if the message should be logged</param>
        /// <param name="logType">The log type for the exception.</param>
        /// <returns>An xml string in layout format the is usable by client side code.</returns>
        public static string BuildError(Exception exception, string displayMessage, LoggingCategoryType category = LoggingCategoryType.Data,
            bool logException = true, LogType logType = LogType.Error)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            if (logException)
            {
                // Log the full exception information
                Logging.Instance.WriteToLog(category, exception.ToString(), logType);
            }

            // This runs after the optional logging above, so the anonymous path logs the exception
            // a second time through LogException.
            if (IsCurrentContextAnonymous && _anonymousErrorsEnabled)
            {
                Guid correlationGuid = Guid.NewGuid();
                string message = StringUtilities.ExtractMessageDisplayMessage(BuildError(exception, displayMessage));
                Logging.Instance.LogException(exception, message, false, true, correlationGuid);
                // The returned XML carries only the generic message with the correlation id, not
                // the type or stack.
                return ParseExceptionAnonymous(correlationGuid);
            }
            else
            {
                // Resolves to the private two-argument overload, which does not log.
                return BuildError(exception, displayMessage);
            }
        }

        /// <summary>
        /// Use this to build the exception error script to pass back to client.
        /// </summary>
        /// <param name="exception">The base exception thrown.</param>
        /// <param name="displayMessage">A friendly message to show to the client.</param>
        /// <param name="category">The logging category for the exception.</param>
        /// <param name="logException">Indicates if the message should be logged</param>
        /// <param name="logType">The log type for the exception.</param>
        /// <returns>A client side script that reports the error.</returns>
        public static string BuildErrorScript(Exception exception, string displayMessage, LoggingCategoryType category = LoggingCategoryType.Data,
            bool logException = true, LogType logType = LogType.Error)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // Logging and anonymous masking already happen inside BuildError; the script only
            // wraps its result.
            string errorBuild = BuildError(exception, displayMessage, category, logException, logType);

            StringBuilder script = new StringBuilder();
            // Arguments are JavaScript-string encoded before being inserted into single-quoted
            // JavaScript strings. Braces are doubled
            // because of string.Format.
            script.AppendLine(
                string.Format(
    @"

if ((typeof console !== ""undefined"") && (console != null) &&
	(typeof console.error !== ""undefined"") && (console.error != null))
{{
	console.error('{2}\n{0}');
}}
if ((typeof SourceCode !== ""undefined"") && (SourceCode != null) &&
	(typeof SourceCode.Forms !== ""undefined"") && (SourceCode.Forms != null) &&
	(typeof SourceCode.Forms.ExceptionHandler !== ""undefined"") && (SourceCode.Forms.ExceptionHandler != null))
{{
	try
	{{
		jQuery(document).ready(SourceCode.Forms.ExceptionHandler.handleException('{1}'));
	}}
	catch(err)
	{{
		alert('{2}\n{0}');
	}}
}}
else
{{
	alert('{2}\n{0}');
}}
",
HttpUtility.JavaScriptStringEncode(IsCurrentContextAnonymous && _anonymousErrorsEnabled ? Resources.ExceptionTitle : exception.ToString()),
HttpUtility.JavaScriptStringEncode(errorBuild),
HttpUtility.JavaScriptStringEncode(IsCurrentContextAnonymous && _anonymousErrorsEnabled ? string.Empty : displayMessage))
            );

            return script.ToString();
        }

        #region Private Methods

        /// <summary>
        /// Use this to build the exception error string to pass back to client.
        /// </summary>
        /// <param name="exception">The base exception thrown.</param>
        /// <param name="displayMessage">A friendly message to show to the client.</param>
        /// <returns>An xml string in layout format the is usable by client side code.</returns>
        private static string BuildError(Exception exception, string displayMessage)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            string retVal = string.Empty;

            retVal = ParseException(exception, displayMessage);
            return retVal;
        }

        /// <summary>
        /// Description and Message both carry the same generic text, so the client shows the
        /// correlation id whichever field it reads.
        /// </summary>
        private static string ParseExceptionAnonymous(Guid correlationId)
        {
            StringBuilder retVal = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(retVal))
            {
                writer.WriteStartElement("Exception");
                writer.WriteAttributeString("Description", string.Format(Resources.GenericMessageWithCorrelationID, correlationId));
                WriteExceptionDetail(writer, "Message", string.Format(Resources.GenericMessageWithCorrelationID, correlationId));
                writer.WriteEndElement(); // Close Exception
                writer.Flush();
                writer.Close();
            }

            return retVal.ToString();
        }

        private static string ParseException(Exception exception)
        {
            return ParseException(exception, null);
        }

        private static string ParseException(Exception exception, string displayMessage)
        {
            lock (m_LockObject)
            {
                // Set extended on/off
                BooleanSwitch booleanSwitch = new BooleanSwitch("ExtendedExceptionDetail", "Extended Exception Detail");

                StringBuilder retVal = new StringBuilder();

                using (XmlWriter writer = XmlWriter.Create(retVal))
                {
                    writer.WriteStartElement("Exception");
                    writer.WriteAttributeString("ExtendedDetail", booleanSwitch.Enabled ? "T" : "F");
                    writer.WriteAttributeString("Title", "Error");
                    writer.WriteAttributeString("Description", "Description");

                    // The innermost exception supplies the type, source and stack, while the
                    // SmartObject check below tests the outer exception.
                    Exception baseException = exception.GetBaseException();
                    WriteExceptionDetail(writer, "Type", baseException.GetType().ToString());

                    StringBuilder message;
                    // For SmartObject errors every broker message goes on its own line in place of
                    // the base exception message.
                    if (exception is SmartObjectException)
                    {
                        message = new StringBuilder();
                        foreach (SmartObjectExceptionData exceptionData in (exception as SmartObjectException).BrokerData)
                        {
                            message.AppendLine(exceptionData.Message);
                        }
                    }
                    else
                    {
                        message = new StringBuilder(baseException.Message);
                    }

                    if (displayMessage != null)
                    {
                        WriteExceptionDetail(writer, "DisplayMessage", displayMessage);
                    }
                    WriteExceptionDetail(writer, "Message", message.ToString());

                    if (booleanSwitch.Enabled)
                    {
                        WriteExceptionDetail(writer, "Source", baseException.Source);

                        MethodBase method = null;
                        // Reading TargetSite can throw, for example when the method cannot be
                        // resolved; extended detail is written without it in that case.
                        try
                        {
                            method = baseException.TargetSite;
                        }
                        catch
                        {
                            // Leave null if cannot get TargetSite
                        }

                        if (method != null)
                        {
                            // Passing null leaves the element open so the following details nest
                            // inside it; each is closed by a matching WriteEndElement below.
                            WriteExceptionDetail(writer, "MethodBase", null);
                            WriteExceptionDetail(writer, "MemberType", method.MemberType.ToString());
                            WriteExceptionDetail(writer, "Name", method.Name);
                            WriteExceptionDetail(writer, "Module", null);
                            WriteExceptionDetail(writer, "ScopeName", method.Module.ScopeName);
                            writer.WriteEndElement(); // Module
                            WriteExceptionDetail(writer, "DeclaringType", null);
                            WriteExceptionDetail(writer, "FullName", method.DeclaringType.FullName);
                            writer.WriteEndElement(); // DeclaringType
                            writer.WriteEndElement(); // MethodBase
                        }

                        WriteExceptionDetail(writer, "StackTrace", baseException.StackTrace);
                    }

                    writer.WriteEndElement(); // Close Exception
                    writer.Flush();
                    writer.Close();
                }

                return retVal.ToString();
            }
        }

        /// <summary>
        /// Writes an element whose Name attribute repeats the element name. With a null value the
        /// element is left open and the caller must close it.
        /// </summary>
        private static void WriteExceptionDetail(XmlWriter xmlWriter, string localName, string value)
        {
            xmlWriter.WriteStartElement(localName);
            xmlWriter.WriteAttributeString("Name", localName);
            if (value == null)
            {
                return;
            }
            else
            {
                xmlWriter.WriteValue(value);
                xmlWriter.WriteEndElement(); // Close localName
            }
        }

        #endregion
    }
}
