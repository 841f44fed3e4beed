/*
 * Turns exceptions raised in the forms application framework into log entries, and into an XML
 * error description that the browser side receives, or into a browser script that delivers it.
 * Callers enter through BuildErrorException, the public BuildError or BuildErrorScript. Each first
 * decides whether the request runs in anonymous mode, which needs both the context check (an
 * override value or the app-pool connection flag) and the AnonymousErrorsEnabled flag seeded from
 * a feature setting. In anonymous mode the real detail goes only to the log under a fresh
 * correlation ID, and the caller gets a generic message carrying that ID. Otherwise the internal
 * BuildError picks a ParseException overload by the exception's exact type name. That overload
 * writes an Exception root with child detail elements through WriteExceptionDetail while holding
 * one shared lock.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Diagnostics;

using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Authorization.Client;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Client;
using SourceCode.Framework.Deployment;

namespace SourceCode.Forms.AppFramework {
    /// <summary>
    /// Holds no per-call state; what it shares is the static flags, the cached switch value and the
    /// lock object below. Every public entry point tests IsCurrentContextAnonymous together with
    /// _anonymousErrorsEnabled, and both must be true before a caller is handed the generic
    /// correlation-ID message instead of real detail.
    /// </summary>
    internal static class ExceptionHandler {
        #region Fields

        /// <summary>
        /// Each XML-building ParseException overload locks on this object, so only one of them runs
        /// its writer at a time across threads. ParseExceptionAnonymous takes no lock. The
        /// one-argument ParseException wrapper takes none either, but it forwards into the
        /// two-argument overload, which does.
        /// </summary>
        private static readonly object m_LockObject = new object();
        /// <summary>
        /// Null until ExtendedExceptionDetailEnabled is first read, then holds the switch value for
        /// the rest of the process; nothing in this class resets it.
        /// </summary>
        private static bool? _extendedExceptionDetailEnabled;

        #region ConnectAsAppPool
        /// <summary>
        /// The field initializer runs before the static constructor body, which overwrites this
        /// value with the feature setting before any member can be used. The effective starting
        /// value is therefore the feature result, and the public setter can change it afterwards
        /// for every caller at once.
        /// </summary>
        private static bool _anonymousErrorsEnabled = true;
        /// <summary>
        /// When it has a value it replaces the connection check in IsCurrentContextAnonymous; null
        /// means no override is in force.
        /// </summary>
        private static bool? _overrideCurrentAnonymousContextValue;
        #endregion

        #endregion

        #region Constructors

        #region ExceptionHandler

        /// <summary>
        /// Runs once, before the first use of any member, and seeds the anonymous-error flag from
        /// the named feature setting.
        /// </summary>
        static ExceptionHandler() {
            _anonymousErrorsEnabled = Global.FeatureEnabled("SmartForms.AnonymousErrorHandling");
        }

        #endregion

        #endregion

        #region Properties

        #region ExtendedExceptionDetailEnabled

        /// <summary>
        /// Controls whether the generic ParseException writes ExtendedDetail="T" along with the
        /// Source, target method and StackTrace elements. The typed ParseException overloads ignore
        /// it and always write "T".
        /// </summary>
        internal static bool ExtendedExceptionDetailEnabled {
            get {
                // Lazy read: the System.Diagnostics BooleanSwitch takes its value from the
                // configured switches on the first call, and the result is cached, so later
                // configuration changes are not seen. No lock is taken around this check.
                if (!_extendedExceptionDetailEnabled.HasValue) {
                    _extendedExceptionDetailEnabled = new BooleanSwitch("ExtendedExceptionDetail",
                        "Extended Exception Detail").Enabled;
                }

                return _extendedExceptionDetailEnabled.Value;
            }
        }

        #endregion

        #region AnonymousErrorsEnabled
        /// <summary>
        /// Global on/off for anonymous error handling. It matters only when
        /// IsCurrentContextAnonymous is also true. Because the field is static, a change here
        /// affects every later call on any thread.
        /// </summary>
        public static bool AnonymousErrorsEnabled {
            get {
                return _anonymousErrorsEnabled;
            }
            set {
                _anonymousErrorsEnabled = value;
            }
        }

        #endregion

        #region IsCurrentContextAnonymous
        /// <summary>
        /// Decides whether the current request counts as anonymous: an override set through
        /// OverrideCurrentAnonymousContextValue wins, otherwise the ConnectAsAppPool flag of the
        /// web connection utilities is returned. Example: with the override null and
        /// ConnectAsAppPool true the result is true, and if AnonymousErrorsEnabled is also true the
        /// entry points hide exception detail.
        /// </summary>
        public static bool IsCurrentContextAnonymous {
            get {
                if (OverrideCurrentAnonymousContextValue.HasValue) {
                    return OverrideCurrentAnonymousContextValue.Value;
                } else {
                    return SourceCode.Forms.Controls.Web.Utilities.ConnectionClass.ConnectAsAppPool;
                }
            }
        }

        /// <summary>
        /// Setting true or false forces IsCurrentContextAnonymous to that value whatever the
        /// connection; setting null returns to the connection check. It is a single static value,
        /// so it applies to all threads at once.
        /// </summary>
        internal static bool? OverrideCurrentAnonymousContextValue {
            get { return _overrideCurrentAnonymousContextValue; }
            set { _overrideCurrentAnonymousContextValue = value; }
        }
        #endregion

        #endregion

        #region Methods

        #region BuildErrorException

        /// <summary>
        /// Returns the exception the caller should surface and, through correlationId, the ID under
        /// which the real detail was logged. In anonymous mode the original is logged with a new
        /// ID, and a new generic Exception whose message carries that ID is returned. Otherwise the
        /// original is written to the AppFx log at Error level and returned unchanged.
        /// </summary>
        public static Exception BuildErrorException(Exception exception, out Guid correlationId) {
            if (IsCurrentContextAnonymous && _anonymousErrorsEnabled) {
                // A fresh ID per call ties the generic message shown to the user to the log entry
                // written just after.
                correlationId = Guid.NewGuid();
                try {
                    // The one-argument call binds to the internal BuildError, which does not check
                    // the mode, so this builds the full detailed XML only to extract display text
                    // for the log. Anything thrown while building or extracting that text is
                    // swallowed by the catch below, which still logs the original exception under
                    // the same ID but with no display message.
                    string displayMessage = StringUtilities.ExtractMessageDisplayMessage(ExceptionHandler.BuildError(exception));
                    Logging.Instance.LogException(exception, displayMessage, correlationId: correlationId);
                } catch {
                    Logging.Instance.LogException(exception, null, correlationId: correlationId);
                }

                // Only the correlation ID reaches the caller; the original message, type and stack
                // stay in the log.
                return new Exception(string.Format(Resources.ExceptionHandler.GenericMessageWithCorrelationID, correlationId));
            } else {
                // No correlation ID is created on this path; the out parameter just receives the
                // default Guid so the method can return.
                correlationId = new Guid();
                // Exception.ToString() includes the type, message, inner exceptions and stack
                // trace, so the log entry holds the full chain.
                Logging.Instance.WriteToLog(LoggingCategoryType.AppFx, exception.ToString(), LogType.Error);
                return exception;
            }
        }
        #endregion

        #region BuildError

        /// <summary>
        /// Builds the XML error description for a caller and optionally logs the raw exception
        /// first. Example: with logException true in anonymous mode, the exception is written once
        /// by WriteToLog under the given category and level. It is then written again by
        /// LogException with a new correlation ID, and the returned XML holds only the generic
        /// message. In normal mode the result is the detailed XML from the internal BuildError,
        /// with displayMessage passed through.
        /// </summary>
        public static string BuildError(Exception exception, string displayMessage, LoggingCategoryType category = LoggingCategoryType.AppFx,
             bool logException = true, LogType logType = LogType.Error) {
            #region Argument Validation

            // Checked before logging, so a null never reaches exception.ToString() in the
            // WriteToLog call.
            if (exception == null) throw new ArgumentNullException("exception");

            #endregion

            if (logException)
                Logging.Instance.WriteToLog(category, exception.ToString(), logType);

            
            // Anonymous mode needs both the context check and the global flag; if either is false
            // the detailed branch runs.
            if (IsCurrentContextAnonymous && _anonymousErrorsEnabled) {
                Guid correlationId = Guid.NewGuid();
                // Two arguments with no optional parameters left to fill bind to the internal
                // BuildError overload rather than back to this method, so this builds the detailed
                // XML only to take text for the log entry.
                string fullDisplayMessage = StringUtilities.ExtractMessageDisplayMessage(ExceptionHandler.BuildError(exception, displayMessage));

                Logging.Instance.LogException(exception, fullDisplayMessage, correlationId: correlationId);
                
                // The caller receives only the generic correlation-ID XML, never the detailed
                // description built above.
                return ParseExceptionAnonymous(correlationId);
            } else {
                return ExceptionHandler.BuildError(exception, displayMessage);
            }
        }
        #endregion

        #region BuildErrorScript

        /// <summary>
        /// Produces a browser script that reports the error. It logs the exception through
        /// BuildError (AppFx category, Error level) and writes to the browser console when one
        /// exists. It then hands the escaped XML to the client-side
        /// SourceCode.Forms.ExceptionHandler.handleException when that object is defined, and falls
        /// back to alert() when it is missing or the call throws.
        /// </summary>
        public static string BuildErrorScript(Exception exception, string displayMessage) {
            // Format template: doubled braces become literal braces under string.Format. {0} is
            // the exception text or the title, {1} the escaped XML description and {2} the display
            // message; the console and alert lines both show {2}, a newline, then {0}.
            const string BODY = @"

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
";

            // Logging happens here, before the script is assembled, so the exception is recorded
            // even if the script never runs in the browser. In anonymous mode formattedError is
            // already the generic correlation-ID XML.
            string formattedError = BuildError(exception, displayMessage, LoggingCategoryType.AppFx, true, LogType.Error);

            StringBuilder script = new StringBuilder();
            // In anonymous mode {0} becomes the resource title and {2} an empty string, so neither
            // the exception text nor the caller's displayMessage enters the script. Otherwise both
            // are escaped for a JavaScript string literal, as the XML always is. Example: in
            // anonymous mode the console and alert lines show an empty line followed by the title,
            // and the XML carries only the correlation message.
            script.AppendLine(string.Format(
                BODY,
                (IsCurrentContextAnonymous && _anonymousErrorsEnabled) ? Resources.ExceptionHandler.Title : BasePage.EscapeStringForJsVariable(exception.ToString()),
                BasePage.EscapeStringForJsVariable(formattedError),
                (IsCurrentContextAnonymous && _anonymousErrorsEnabled) ? string.Empty : BasePage.EscapeStringForJsVariable(displayMessage)
                )
            );

            return script.ToString();
        }
        #endregion

        #region BuildError

        /// <summary>
        /// Chooses how to describe the exception by comparing its exact runtime type name against a
        /// fixed list of management exception types. Matching is by full name, not by inheritance,
        /// so a subclass of FormNotFoundException falls to the default branch and gets the generic
        /// description. Each matched case casts to the named type and calls the matching typed
        /// ParseException overload; only the default branch uses displayMessage.
        /// </summary>
        internal static string BuildError(Exception exception, string displayMessage = null) {
            if (exception == null)
                throw new ArgumentNullException("exception");

            string fullDescription;
            switch (exception.GetType().FullName) {
                case "SourceCode.Forms.Management.FormInUseException":
                    fullDescription = ParseException(exception as FormInUseException);
                    break;

                case "SourceCode.Forms.Management.FormNotCheckedOutException":
                    fullDescription = ParseException(exception as FormNotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.FormNotFoundException":
                    fullDescription = ParseException(exception as FormNotFoundException);
                    break;

                case "SourceCode.Forms.Management.FormsCheckedOutByOtherUserException":
                    fullDescription = ParseException(exception as FormsCheckedOutByOtherUserException);
                    break;

                case "SourceCode.Forms.Management.FormsInUseException":
                    fullDescription = ParseException(exception as FormsInUseException);
                    break;

                case "SourceCode.Forms.Management.FormsNotCheckedInException":
                    fullDescription = ParseException(exception as FormsNotCheckedInException);
                    break;

                case "SourceCode.Forms.Management.FormsNotCheckedOutException":
                    fullDescription = ParseException(exception as FormsNotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.FormsNotFoundException":
                    fullDescription = ParseException(exception as FormsNotFoundException);
                    break;

                case "SourceCode.Forms.Management.ViewInUseException":
                    fullDescription = ParseException(exception as ViewInUseException);
                    break;

                case "SourceCode.Forms.Management.ViewNotCheckedOutException":
                    fullDescription = ParseException(exception as ViewNotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.ViewNotFoundException":
                    fullDescription = ParseException(exception as ViewNotFoundException);
                    break;

                case "SourceCode.Forms.Management.ViewsCheckedOutByOtherUserException":
                    fullDescription = ParseException(exception as ViewsCheckedOutByOtherUserException);
                    break;

                case "SourceCode.Forms.Management.ViewsInUseException":
                    fullDescription = ParseException(exception as ViewsInUseException);
                    break;

                case "SourceCode.Forms.Management.ViewsNotCheckedInException":
                    fullDescription = ParseException(exception as ViewsNotCheckedInException);
                    break;

                case "SourceCode.Forms.Management.ViewsNotCheckedOutException":
                    fullDescription = ParseException(exception as ViewsNotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.ViewsNotFoundException":
                    fullDescription = ParseException(exception as ViewsNotFoundException);
                    break;

                case "SourceCode.Forms.Management.StyleProfileInUseException":
                    fullDescription = ParseException(exception as StyleProfileInUseException);
                    break;

                case "SourceCode.Forms.Management.StyleProfileNotCheckedOutException":
                    fullDescription = ParseException(exception as StyleProfileNotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.StyleProfileNotFoundException":
                    fullDescription = ParseException(exception as StyleProfileNotFoundException);
                    break;

                case "SourceCode.Forms.Management.StyleProfilesCheckedOutByOtherUserException":
                    fullDescription = ParseException(exception as StyleProfilesCheckedOutByOtherUserException);
                    break;

                case "SourceCode.Forms.Management.StyleProfilesInUseException":
                    fullDescription = ParseException(exception as StyleProfilesInUseException);
                    break;

                case "SourceCode.Forms.Management.StyleProfilesNotCheckedInException":
                    fullDescription = ParseException(exception as StyleProfilesNotCheckedInException);
                    break;

                case "SourceCode.Forms.Management.StyleProfilesNotCheckedOutException":
                    fullDescription = ParseException(exception as StyleProfilesNotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.StyleProfilesNotFoundException":
                    fullDescription = ParseException(exception as StyleProfilesNotFoundException);
                    break;

                case "SourceCode.Forms.Management.CheckedOutByOtherUserException":
                    fullDescription = ParseException(exception as CheckedOutByOtherUserException);
                    break;

                case "SourceCode.Forms.Management.NotCheckedInException":
                    fullDescription = ParseException(exception as NotCheckedInException);
                    break;

                case "SourceCode.Forms.Management.NotCheckedOutException":
                    fullDescription = ParseException(exception as NotCheckedOutException);
                    break;

                case "SourceCode.Forms.Management.NotFoundException":
                    fullDescription = ParseException(exception as NotFoundException);
                    break;

                case "SourceCode.Forms.Management.InUseException":
                    fullDescription = ParseException(exception as InUseException);
                    break;

                // This class has no CustomException overload, so the call resolves to
                // ParseException(Exception). It differs from the default branch only in dropping
                // displayMessage; the generic formatter then reads the custom exception's Type and
                // Source data entries.
                case "SourceCode.Forms.Management.CustomException":
                    fullDescription = ParseException(exception as CustomException);
                    break;
                // Every other type, including subclasses of the listed ones, gets the generic
                // formatter together with the caller's displayMessage.
                default:
                    fullDescription = ParseException(exception, displayMessage);
                    break;
            }

            return fullDescription;
        }

        /// <summary>
        /// Builds the XML returned in anonymous mode: an Exception root whose Description attribute
        /// and single Message child carry the same generic text with the correlation ID. No type,
        /// stack, title or display message is written.
        /// </summary>
        private static string ParseExceptionAnonymous(Guid correlationId) {
            StringBuilder description = new StringBuilder();

            using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                xmlWriter.WriteStartElement("Exception");
                xmlWriter.WriteAttributeString("Description", string.Format(Resources.ExceptionHandler.GenericMessageWithCorrelationID, correlationId));
                WriteExceptionDetail(xmlWriter, "Message",  string.Format(Resources.ExceptionHandler.GenericMessageWithCorrelationID, correlationId));
                xmlWriter.WriteEndElement();
                // Flush and Close come before the builder is read, so all buffered output is in
                // description by then.
                xmlWriter.Flush();
                xmlWriter.Close();
            }

            return description.ToString();
        }

        #endregion

        #region ParseException

        /// <summary>
        /// Used by the CustomException case; forwards with no display message, and the locking
        /// happens in the overload it calls.
        /// </summary>
        private static string ParseException(Exception exception) {
            return ParseException(exception, null);
        }
        /// <summary>
        /// Generic formatter for every type not listed in BuildError. The output order is fixed:
        /// the ExtendedDetail, Title and Description attributes; then Type, any authentication
        /// fields, an optional DisplayMessage and one Message element. When extended detail is on,
        /// Source, a MethodBase block and StackTrace follow.
        /// </summary>
        private static string ParseException(Exception exception, string displayMessage) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    // Drives the Title choice and the Message source below, and also keeps custom
                    // exceptions off the error-chain path.
                    bool customException = (exception is CustomException);
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("ExtendedDetail", ExtendedExceptionDetailEnabled ? "T" : "F");
                                
                    // A CustomException can carry its own title in Data["Type"]. Any other
                    // exception, or a custom one without that entry, gets the generic error text.
                    if (customException && null != exception.Data["Type"]){
                        xmlWriter.WriteAttributeString("Title", exception.Data["Type"].ToString());
                    }
                    else{
                        xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    }

                    xmlWriter.WriteAttributeString("Description", Resources.ExceptionHandler.Description);

                    // GetBaseException follows InnerException to the innermost exception, so Type,
                    // the fallback Message, Source and StackTrace describe the root cause rather
                    // than any wrapper. Example: a wrapper around a FormatException writes Type
                    // System.FormatException.
                    Exception baseException = exception.GetBaseException();

                    WriteExceptionDetail(xmlWriter, "Type", baseException.GetType().ToString());                   

                    StringBuilder innerMessage;
                    // Tested on the outer exception, not the base one, so an authentication
                    // failure wrapped inside another exception writes none of these fields. Each
                    // field is written only when it is non-empty.
                    AuthenticationException authenticationException = exception as AuthenticationException;
                    if (authenticationException != null)
                    {                        
                        string redirectURL = authenticationException.CustomData;
                        if (!string.IsNullOrEmpty(redirectURL))
                        {
                            WriteExceptionDetail(xmlWriter, "RedirectURL", redirectURL);
                        }

                        string exceptionCode = authenticationException.ExceptionCode.ToString();
                        if (!string.IsNullOrEmpty(exceptionCode))
                        {
                            WriteExceptionDetail(xmlWriter, "ExceptionCode", exceptionCode);
                        }

                        string providerFriendlyName = authenticationException.ProviderFriendlyName;
                        if (!string.IsNullOrEmpty(providerFriendlyName))
                        {
                            WriteExceptionDetail(xmlWriter, "ProviderFriendlyName", providerFriendlyName);
                        }

                        string providerTypeString = authenticationException.ProviderTypeString;
                        if (!string.IsNullOrEmpty(providerTypeString))
                        {
                            WriteExceptionDetail(xmlWriter, "ProviderTypeString", providerTypeString);
                        }
                    }

                    // Declared outside the else branch so the error-chain test below can tell
                    // whether the runtime exception's message was chosen.
                    RuntimeException runtimeException = null;

                    // Message text is chosen in priority order: SmartObject broker messages first,
                    // then the RuntimeException's own message, then a custom exception's
                    // Data["Source"], then the base exception's message. Example: a
                    // SmartObjectException with two broker entries yields both messages on
                    // separate lines; with no entries the message is empty.
                    SmartObjectException soEx = exception as SmartObjectException;
                    if (soEx != null)
                    {
                        innerMessage = new StringBuilder();
                        foreach (SmartObjectExceptionData sods in soEx.BrokerData)
                        {
                            innerMessage.AppendLine(sods.Message);
                        }
                    }
                    else
                    {
                        runtimeException = exception as RuntimeException;
                        // For a RuntimeException the outer Message is used, not the base
                        // exception's message.
                        if (runtimeException != null)
                            innerMessage = new StringBuilder(runtimeException.Message);
                        else if (customException && null != exception.Data["Source"])
                            innerMessage = new StringBuilder(exception.Data["Source"].ToString());
                        else
                            innerMessage = new StringBuilder(baseException.Message);
                    }

                    // Written only when a caller supplied one; the typed overloads instead always
                    // write the exception's own Message as DisplayMessage.
                    if (displayMessage != null)
                        WriteExceptionDetail(xmlWriter, "DisplayMessage", displayMessage);


                    // The error chain is used only for plain exceptions. When it has entries and
                    // the exception is not a SmartObject, runtime or custom exception,
                    // HandleSmartBoxExistingDataMessage writes the Message element, and the
                    // innerMessage built above goes unused.
                    var errChain = SourceCode.Errors.ExceptionTranslator.GetErrorChain(exception);
                    if (errChain.Errors.Count > 0 && soEx == null && runtimeException == null && !customException)
                    {
                        #region Handle ExistingData

                        HandleSmartBoxExistingDataMessage(errChain, exception, xmlWriter);

                        #endregion
                    }
                    else
                    {
                        // innerMessage is written as built; for a SmartObjectException it ends
                        // with the line break that AppendLine adds after the last broker message.
                        WriteExceptionDetail(xmlWriter, "Message", innerMessage.ToString());
                    }
                    
                    // Gated by the configuration switch. TargetSite is read inside a try because
                    // resolving the throwing method can itself throw; such a failure just leaves
                    // out the MethodBase block.
                    if (ExtendedExceptionDetailEnabled) {
                        WriteExceptionDetail(xmlWriter, "Source", baseException.Source);

                        System.Reflection.MethodBase methodBase = null;
                        try {
                            methodBase = baseException.TargetSite;
                        }
                        catch {
                            // ignore any failures in getting the target
                        }

                        if (methodBase != null) {
                            // A null value leaves the element open (see WriteExceptionDetail), so
                            // MethodBase, Module and DeclaringType act as containers. The three
                            // WriteEndElement calls below close Module, then DeclaringType, then
                            // MethodBase. The result is MethodBase holding MemberType, Name,
                            // Module with ScopeName, and DeclaringType with FullName.
                            WriteExceptionDetail(xmlWriter, "MethodBase", null);
                            WriteExceptionDetail(xmlWriter, "MemberType", methodBase.MemberType.ToString());
                            WriteExceptionDetail(xmlWriter, "Name", methodBase.Name);

                            WriteExceptionDetail(xmlWriter, "Module", null);
                            WriteExceptionDetail(xmlWriter, "ScopeName", methodBase.Module.ScopeName);
                            xmlWriter.WriteEndElement();

                            WriteExceptionDetail(xmlWriter, "DeclaringType", null);
                            // DeclaringType is null for a method not declared in any type, such as
                            // a global module method; an empty FullName is written in that case.
                            WriteExceptionDetail(xmlWriter, "FullName",
                                                 methodBase.DeclaringType != null
                                                     ? methodBase.DeclaringType.FullName
                                                     : string.Empty);
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();
                        }

                        WriteExceptionDetail(xmlWriter, "StackTrace", baseException.StackTrace);
                    }

                    // Closes the Exception root, the one element still open once the detail
                    // elements above have been written.
                    xmlWriter.WriteEndElement();

                    xmlWriter.Flush();
                    xmlWriter.Close();
                }

                return description.ToString();
            }
        }
        #endregion

        #endregion

        #region Helper Methods

        #region ParseException

        #region StyleProfileNotFoundException

        /// <summary>
        /// Single-item not-found format, shared by the view and form versions below. The Exception
        /// root gets the generic title and ExtendedDetail always "T", since the switch is not
        /// consulted here. DisplayMessage holds the exception's own message, and Message is built
        /// from the resource with the profile's name, or its Guid when the name is null or empty.
        /// If StyleProfile is null, no Message element is written.
        /// </summary>
        private static string ParseException(StyleProfileNotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    if (exception.StyleProfile != null) {
                        // Example: Name "Corporate" gives the resource template filled with
                        // "Corporate"; an empty Name fills the same template with the Guid's
                        // string form instead.
                        if (!string.IsNullOrEmpty(exception.StyleProfile.Name)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorStyleProfileNotFound, exception.StyleProfile.Name));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorStyleProfileNotFound, exception.StyleProfile.Guid.ToString()));
                        }
                    }

                    // Only the root is open here, so one WriteEndElement is enough; the list-style
                    // overloads need two.
                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfilesNotFoundException

        /// <summary>
        /// List format shared by the plural overloads: a fixed Message from the resource, then a
        /// StyleProfiles container opened by passing null, with one StyleProfile child per entry
        /// named by Name, or by Guid when Name is empty. Example: entries with Name "A" and with
        /// Name "" plus Guid g give StyleProfiles holding "A" and g. An empty collection leaves an
        /// empty container.
        /// </summary>
        private static string ParseException(StyleProfilesNotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorStyleProfilesNotFound);

                    WriteExceptionDetail(xmlWriter, "StyleProfiles", null);
                    foreach (StyleProfilesNotFoundException.StyleProfileInfo typeInfo in exception.StyleProfiles) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Guid.ToString());
                    }

                    // The first call closes the StyleProfiles container and the second the
                    // Exception root; dropping either leaves the wrong element open.
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfileInUseException

        /// <summary>
        /// In-use variant: Message comes first here, formatted with the profile name, then
        /// DisplayMessage, then a Forms container listing each form by Name only, with no Guid
        /// fallback. Requires exception.StyleProfile to be non-null, since its Name and Forms are
        /// read directly.
        /// </summary>
        private static string ParseException(StyleProfileInUseException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "Message",
                        string.Format(Resources.AppStudio.ErrorStyleProfileInUse, exception.StyleProfile.Name));

                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Forms", null);
                    foreach (StyleProfileInUseException.FormInfo typeInfo in exception.StyleProfile.Forms) {
                        WriteExceptionDetail(xmlWriter, "Form", typeInfo.Name);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfilesInUseException

        /// <summary>
        /// Same list structure as the not-found version, but each StyleProfile child is the entry's
        /// Name with no Guid fallback.
        /// </summary>
        private static string ParseException(StyleProfilesInUseException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorStyleProfilesInUse);

                    WriteExceptionDetail(xmlWriter, "StyleProfiles", null);
                    foreach (StyleProfilesInUseException.StyleProfileInfo typeInfo in exception.StyleProfiles) {
                        WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Name);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfileNotCheckedOutException

        /// <summary>
        /// Same shape as the single-item not-found format. The Guid fallback is passed as a Guid
        /// and formatted by string.Format, which produces the same text as Guid.ToString().
        /// </summary>
        private static string ParseException(StyleProfileNotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);
                    if (exception.StyleProfile != null) {
                        if (!string.IsNullOrEmpty(exception.StyleProfile.Name)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorStyleProfileNotCheckedOut, exception.StyleProfile.Name));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorStyleProfileNotCheckedOut, exception.StyleProfile.Guid));
                        }
                    }

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfilesNotCheckedOutException

        /// <summary>
        /// Plural not-checked-out list; names fall back to the Guid exactly as in the not-found
        /// list.
        /// </summary>
        private static string ParseException(StyleProfilesNotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorStyleProfilesNotCheckedOut);

                    WriteExceptionDetail(xmlWriter, "StyleProfiles", null);
                    foreach (StyleProfilesNotCheckedOutException.StyleProfileInfo typeInfo in exception.StyleProfiles) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfilesNotCheckedInException

        /// <summary>
        /// Plural not-checked-in list with the same structure and Guid fallback, using its own
        /// resource message.
        /// </summary>
        private static string ParseException(StyleProfilesNotCheckedInException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorStyleProfilesNotCheckedIn);

                    WriteExceptionDetail(xmlWriter, "StyleProfiles", null);
                    foreach (StyleProfilesNotCheckedInException.StyleProfileInfo typeInfo in exception.StyleProfiles) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region StyleProfilesCheckedOutByOtherUserException

        /// <summary>
        /// Checked-out list where each child's text also names the holder, joined by a fixed
        /// English fragment rather than a resource. Example: Name "Brand" with CheckedOutBy "userA"
        /// gives "Brand is currently checked out by userA"; an empty Name puts the Guid in front
        /// instead.
        /// </summary>
        private static string ParseException(StyleProfilesCheckedOutByOtherUserException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorStyleProfilesCheckedOutByOtherUser);

                    WriteExceptionDetail(xmlWriter, "StyleProfiles", null);
                    foreach (StyleProfilesCheckedOutByOtherUserException.StyleProfileInfo typeInfo in exception.StyleProfiles) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Name + " is currently checked out by " + typeInfo.CheckedOutBy);
                        else
                            WriteExceptionDetail(xmlWriter, "StyleProfile", typeInfo.Guid.ToString() + " is currently checked out by " + typeInfo.CheckedOutBy);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewNotFoundException

        /// <summary>
        /// View counterpart of the single-item not-found format: the name first, the Guid when the
        /// name is empty, and no Message at all when View is null.
        /// </summary>
        private static string ParseException(ViewNotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    if (exception.View != null) {
                        if (!string.IsNullOrEmpty(exception.View.Name)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorViewNotFound, exception.View.Name));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorViewNotFound, exception.View.Guid.ToString()));
                        }
                    }

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewsNotFoundException

        /// <summary>
        /// View list for the not-found case: a Views container with one View child per entry,
        /// falling back to the Guid when the name is empty.
        /// </summary>
        private static string ParseException(ViewsNotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorViewsNotFound);

                    WriteExceptionDetail(xmlWriter, "Views", null);
                    foreach (ViewsNotFoundException.ViewInfo typeInfo in exception.Views) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewInUseException

        /// <summary>
        /// View in-use: requires exception.View to be non-null. It writes Message with the view
        /// name, then DisplayMessage, then a Forms container naming each form listed on the view.
        /// </summary>
        private static string ParseException(ViewInUseException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "Message",
                        string.Format(Resources.AppStudio.ErrorViewInUse, exception.View.Name));

                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Forms", null);
                    foreach (ViewInUseException.FormInfo typeInfo in exception.View.Forms) {
                        WriteExceptionDetail(xmlWriter, "Form", typeInfo.Name);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewsInUseException

        /// <summary>
        /// Views in use: a Views container with one View child per entry by Name only, with no Guid
        /// fallback.
        /// </summary>
        private static string ParseException(ViewsInUseException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorViewsInUse);

                    WriteExceptionDetail(xmlWriter, "Views", null);
                    foreach (ViewsInUseException.ViewInfo typeInfo in exception.Views) {
                        WriteExceptionDetail(xmlWriter, "View", typeInfo.Name);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewNotCheckedOutException

        /// <summary>
        /// Single view not checked out: same null and Guid handling as the style profile version,
        /// with the Guid formatted by string.Format.
        /// </summary>
        private static string ParseException(ViewNotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);
                    if (exception.View != null) {
                        if (!string.IsNullOrEmpty(exception.View.Name)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorViewNotCheckedOut, exception.View.Name));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorViewNotCheckedOut, exception.View.Guid));
                        }
                    }

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewsNotCheckedOutException

        /// <summary>
        /// Plural views not checked out: a Views container where each child uses the Name, or the
        /// Guid when the name is empty.
        /// </summary>
        private static string ParseException(ViewsNotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorViewsNotCheckedOut);

                    WriteExceptionDetail(xmlWriter, "Views", null);
                    foreach (ViewsNotCheckedOutException.ViewInfo typeInfo in exception.Views) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewsNotCheckedInException

        /// <summary>
        /// Plural views not checked in: the same list structure as the other view lists, with its
        /// own resource message.
        /// </summary>
        private static string ParseException(ViewsNotCheckedInException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorViewsNotCheckedIn);

                    WriteExceptionDetail(xmlWriter, "Views", null);
                    foreach (ViewsNotCheckedInException.ViewInfo typeInfo in exception.Views) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ViewsCheckedOutByOtherUserException

        /// <summary>
        /// Views checked out by another user: each View child is the name or Guid joined to the
        /// holder with the same fixed English fragment as the style profile version.
        /// </summary>
        private static string ParseException(ViewsCheckedOutByOtherUserException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorViewsCheckedOutByOtherUser);

                    WriteExceptionDetail(xmlWriter, "Views", null);
                    foreach (ViewsCheckedOutByOtherUserException.ViewInfo typeInfo in exception.Views) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Name + " is currently checked out by " + typeInfo.CheckedOutBy);
                        else
                            WriteExceptionDetail(xmlWriter, "View", typeInfo.Guid.ToString() + " is currently checked out by " + typeInfo.CheckedOutBy);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormNotFoundException

        /// <summary>
        /// Form counterpart of the single-item not-found format: DisplayMessage always, and Message
        /// only when Form is set, with the Guid fallback for an empty name.
        /// </summary>
        private static string ParseException(FormNotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    if (exception.Form != null) {
                        if (!string.IsNullOrEmpty(exception.Form.Name)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorFormNotFound, exception.Form.Name));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorFormNotFound, exception.Form.Guid.ToString()));
                        }
                    }

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormsNotFoundException

        /// <summary>
        /// Form list for the not-found case: a Forms container with one Form child per entry, using
        /// the Name or else the Guid.
        /// </summary>
        private static string ParseException(FormsNotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorFormsNotFound);

                    WriteExceptionDetail(xmlWriter, "Forms", null);
                    foreach (FormsNotFoundException.FormInfo typeInfo in exception.Forms) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormInUseException

        /// <summary>
        /// Form in-use writes only Message (with the form name) and DisplayMessage; unlike the view
        /// and style profile versions it lists no users. Requires exception.Form to be non-null.
        /// </summary>
        private static string ParseException(FormInUseException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "Message",
                        string.Format(Resources.AppStudio.ErrorFormInUse, exception.Form.Name));

                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormNotCheckedOutException

        /// <summary>
        /// Single form not checked out: DisplayMessage, then a Message with the name, or the Guid
        /// when the name is empty, and no Message when Form is null.
        /// </summary>
        private static string ParseException(FormNotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);
                    if (exception.Form != null) {
                        if (!string.IsNullOrEmpty(exception.Form.Name)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorFormNotCheckedOut, exception.Form.Name));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(Resources.AppStudio.ErrorFormNotCheckedOut, exception.Form.Guid));
                        }
                    }

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormsNotCheckedOutException

        /// <summary>
        /// Plural forms not checked out: a Forms container whose Form children use the name or,
        /// when it is empty, the Guid.
        /// </summary>
        private static string ParseException(FormsNotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorFormsNotCheckedOut);

                    WriteExceptionDetail(xmlWriter, "Forms", null);
                    foreach (FormsNotCheckedOutException.FormInfo typeInfo in exception.Forms) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormsNotCheckedInException

        /// <summary>
        /// Plural forms not checked in: same structure and fallback as the other form lists, with
        /// its own resource message.
        /// </summary>
        private static string ParseException(FormsNotCheckedInException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorFormsNotCheckedIn);

                    WriteExceptionDetail(xmlWriter, "Forms", null);
                    foreach (FormsNotCheckedInException.FormInfo typeInfo in exception.Forms) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Name);
                        else
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Guid.ToString());
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region FormsCheckedOutByOtherUserException

        /// <summary>
        /// Forms checked out by another user: each Form child is the name or Guid followed by the
        /// fixed English fragment and the holder.
        /// </summary>
        private static string ParseException(FormsCheckedOutByOtherUserException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorFormsCheckedOutByOtherUser);

                    WriteExceptionDetail(xmlWriter, "Forms", null);
                    foreach (FormsCheckedOutByOtherUserException.FormInfo typeInfo in exception.Forms) {
                        if (!string.IsNullOrEmpty(typeInfo.Name))
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Name + " is currently checked out by " + typeInfo.CheckedOutBy);
                        else
                            WriteExceptionDetail(xmlWriter, "Form", typeInfo.Guid.ToString() + " is currently checked out by " + typeInfo.CheckedOutBy);
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region CheckedOutByOtherUserException

        /// <summary>
        /// Mixed-type checked-out report: an Items container holds one Message child per context,
        /// separate from the top-level Message written before it. The template depends on
        /// ContextType and is filled with {0} the name and {1} the holder. Example: a View context
        /// with an empty DisplayName and Name "OrderView" uses the view template, formatted with
        /// "OrderView" and CheckedOutBy.
        /// </summary>
        private static string ParseException(CheckedOutByOtherUserException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorCheckedOutByOtherUserException);

                    WriteExceptionDetail(xmlWriter, "Items", null);
                    foreach (CheckedOutByOtherUserException.ContextInfo contextInfo in exception.Contexts) {
                        // DisplayName wins when it is non-empty, otherwise Name is used; if both
                        // are empty, the Guid is used in the format below.
                        string displayName = !string.IsNullOrEmpty(contextInfo.DisplayName) ? contextInfo.DisplayName : contextInfo.Name;
                        string message;
                        switch (contextInfo.ContextType) {
                            case CheckedOutByOtherUserException.ContextType.Form:
                                message = Resources.AppStudio.ErrorFormCheckedOutByOtherUser;
                                break;
                            case CheckedOutByOtherUserException.ContextType.View:
                                message = Resources.AppStudio.ErrorViewCheckedOutByOtherUser;
                                break;
                            case CheckedOutByOtherUserException.ContextType.StyleProfile:
                                message = Resources.AppStudio.ErrorStyleProfileCheckedOutByOtherUser;
                                break;
                            // Any context type without its own template uses the general one,
                            // still with the same two arguments.
                            default:
                                message = Resources.AppStudio.ErrorCheckedOutByOtherUser;
                                break;
                        }
                        
                        if (!string.IsNullOrEmpty(displayName)) {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(message, displayName, contextInfo.CheckedOutBy));
                        } else {
                            WriteExceptionDetail(xmlWriter, "Message",
                                 string.Format(message, contextInfo.Guid, contextInfo.CheckedOutBy));
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region NotCheckedInException

        /// <summary>
        /// The Items container holds one child per context, and each child's element name is the
        /// context's type from ContextType.ToString(), so WriteExceptionDetail also looks up its
        /// Name label under that key. Example: a Form context with DisplayName "Invoice" yields a
        /// Form child with the text "Invoice", and an unnamed one gets its Guid.
        /// </summary>
        private static string ParseException(NotCheckedInException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorNotCheckedIn);

                    WriteExceptionDetail(xmlWriter, "Items", null);
                    foreach (NotCheckedInException.ContextInfo contextInfo in exception.Contexts) {
                        string type = contextInfo.ContextType.ToString();
                        string displayName = !string.IsNullOrEmpty(contextInfo.DisplayName) ? contextInfo.DisplayName : contextInfo.Name;
                        if (!string.IsNullOrEmpty(displayName)) {
                            WriteExceptionDetail(xmlWriter, type, displayName);
                        } else {
                            WriteExceptionDetail(xmlWriter, type, contextInfo.Guid.ToString());
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region NotCheckedOutException

        /// <summary>
        /// Same per-type Items layout as the not-checked-in report: the element name comes from the
        /// context type, the text from the display name, name or Guid.
        /// </summary>
        private static string ParseException(NotCheckedOutException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorNotCheckedOut);

                    WriteExceptionDetail(xmlWriter, "Items", null);
                    foreach (NotCheckedOutException.ContextInfo contextInfo in exception.Contexts) {
                        string type = contextInfo.ContextType.ToString();
                        string displayName = !string.IsNullOrEmpty(contextInfo.DisplayName) ? contextInfo.DisplayName : contextInfo.Name;
                        if (!string.IsNullOrEmpty(displayName)) {
                            WriteExceptionDetail(xmlWriter, type, displayName);
                        } else {
                            WriteExceptionDetail(xmlWriter, type, contextInfo.Guid.ToString());
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region NotFoundException

        /// <summary>
        /// Same per-type Items layout again for items that were not found, under the generic
        /// not-found message.
        /// </summary>
        private static string ParseException(NotFoundException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorNotFound);

                    WriteExceptionDetail(xmlWriter, "Items", null);
                    foreach (NotFoundException.ContextInfo contextInfo in exception.Contexts) {
                        string type = contextInfo.ContextType.ToString();
                        string displayName = !string.IsNullOrEmpty(contextInfo.DisplayName) ? contextInfo.DisplayName : contextInfo.Name;
                        if (!string.IsNullOrEmpty(displayName)) {
                            WriteExceptionDetail(xmlWriter, type, displayName);
                        } else {
                            WriteExceptionDetail(xmlWriter, type, contextInfo.Guid.ToString());
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region InUseException

        /// <summary>
        /// In-use report across types: an Items container holds one Message per context. Each
        /// Message is filled with the item's name and the name of whatever uses it, each falling
        /// back from display name to name and then to the Guid. The template is chosen by
        /// ContextType and, for forms and views, by UsedAs.
        /// </summary>
        private static string ParseException(InUseException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorInUse);

                    WriteExceptionDetail(xmlWriter, "Items", null);
                    foreach (InUseException.ContextInfo contextInfo in exception.Contexts) {
                        string displayName = !string.IsNullOrEmpty(contextInfo.DisplayName) ? contextInfo.DisplayName : contextInfo.Name;
                        string usedByDisplayName = !string.IsNullOrEmpty(contextInfo.UsedByDisplayName) ? contextInfo.UsedByDisplayName : contextInfo.UsedByName;

                        if (String.IsNullOrEmpty(displayName))
                            displayName = contextInfo.Guid.ToString();
                        if (String.IsNullOrEmpty(usedByDisplayName))
                            usedByDisplayName = contextInfo.UsedByGuid.ToString();

                        string message;
                        switch (contextInfo.ContextType) {
                            case InUseException.ContextType.Form:
                                // ToUpperInvariant makes the UsedAs match case-insensitive and
                                // independent of the current culture. Example: "SubForm" becomes
                                // "SUBFORM" and selects the subform template, while an
                                // unrecognized value uses the general form template.
                                switch (contextInfo.UsedAs.ToUpperInvariant()) {
                                    case "SUBFORM":
                                        message = Resources.AppStudio.ErrorInUseFormAsSubForm;
                                        break;
                                    case "PREVIEWFORM":
                                        message = Resources.AppStudio.ErrorInUseFormAsPreviewForm;
                                        break;
                                    default:
                                        message = Resources.AppStudio.ErrorInUseForm;
                                        break;
                                }
                                break;
                            case InUseException.ContextType.View:
                                // Example: a View context with UsedAs "formView" matches
                                // "FORMVIEW" and is formatted with the view's name and the name of
                                // the form that uses it.
                                switch (contextInfo.UsedAs.ToUpperInvariant()) {
                                    case "FORMVIEW":
                                        message = Resources.AppStudio.ErrorInUseViewAsFormView;
                                        break;
                                    case "SUBVIEW":
                                        message = Resources.AppStudio.ErrorInUseViewAsSubView;
                                        break;
                                    default:
                                        message = Resources.AppStudio.ErrorInUseView;
                                        break;
                                }
                                break;
                            default:
                                message = Resources.AppStudio.ErrorInUse;
                                break;
                        }

                        WriteExceptionDetail(xmlWriter, "Message",
                            string.Format(message, displayName, usedByDisplayName));
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #region ParseException

        private static string ParseException(AuthenticationException exception) {
            lock (m_LockObject) {
                StringBuilder description = new StringBuilder();

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(description)) {
                    xmlWriter.WriteStartElement("Exception");
                    xmlWriter.WriteAttributeString("Title", Resources.CommonActions.ErrorText);
                    xmlWriter.WriteAttributeString("ExtendedDetail", "T");
                    WriteExceptionDetail(xmlWriter, "DisplayMessage", exception.Message);

                    WriteExceptionDetail(xmlWriter, "Message", Resources.AppStudio.ErrorFormsCheckedOutByOtherUser);

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }

                return description.ToString();
            }
        }

        #endregion

        #endregion
        
        /// <summary>
        /// Writes one named detail element whose Name attribute is the localized label looked up in
        /// the resources under the same key as the element name. A null value is the container
        /// case: the element is left open, and the caller must close it with WriteEndElement after
        /// writing its children. Any other value, including an empty string, is escaped and the
        /// element is closed.
        /// </summary>
        private static void WriteExceptionDetail(XmlWriter xmlWriter, string localName, string value) {
            xmlWriter.WriteStartElement(localName);
            xmlWriter.WriteAttributeString("Name", Resources.ExceptionHandler.ResourceManager.GetString(localName));
            if (value == null) return;
            // WriteValue escapes XML markup itself, so reference text made by
            // EscapeNonXMLCharacters keeps its ampersand escaped. For example, a U+0001 character
            // reads back from the XML as the literal text "&#1;".
            xmlWriter.WriteValue(EscapeNonXMLCharacters(value));
            xmlWriter.WriteEndElement();
        }


        public static string EscapeNonXMLCharacters(string input) {
            var encodedString = new StringBuilder();
            foreach (var ch in input) {
                

                if (XmlConvert.IsXmlChar(ch)) {
                    encodedString.Append(ch);
                } else {
                    try {
                        encodedString.Append("&#" + ((int)ch) + ";");                        
                    } catch (ArgumentException) {
                        // If building the reference text raises an ArgumentException, a question
                        // mark stands in for that char.
                        encodedString.Append('?');
                    }
                }
                
            }
            return encodedString.ToString();
        }

        /// <summary>
        /// Writes the Message element when the error chain is non-empty, looking only at its first
        /// error. An existing-data error becomes a common publish-failure prefix plus a formatted
        /// detail naming the property and the kind of mismatch; any other first error uses the base
        /// exception's message.
        /// </summary>
        private static void HandleSmartBoxExistingDataMessage(SourceCode.Errors.ErrorChain errChain, Exception ex, XmlWriter xmlWriter)
        {
            var firstError = errChain.Errors[0];

            if (firstError is SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo)
            {
                var typedErrInfo = (SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo)firstError;
                StringBuilder message = new StringBuilder();
                message.Append(Resources.ExceptionHandler.ErrorCommonUnableToPublish);

                var entityName = typedErrInfo.Property;

                // Each listed mismatch appends a space and a formatted detail with the property
                // and a fixed English label. Example: Key on property "Amount" appends the common
                // existing-data template filled with "Amount" and "Key". ByteLength uses the
                // larger-value template with "Maximum Size".
                switch(typedErrInfo.Mismatch)
                {
                    case SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo.ExistingDataMismatch.Unique:
                        message.Append(" ");
                        message.Append(string.Format(Resources.ExceptionHandler.ErrorExistingDataCommon, entityName, "Unique"));
                        break;
                    case SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo.ExistingDataMismatch.Key:
                        message.Append(" ");
                        message.Append(string.Format(Resources.ExceptionHandler.ErrorExistingDataCommon, entityName, "Key"));
                        break;
                    case SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo.ExistingDataMismatch.Size:
                        message.Append(" ");
                        message.Append(string.Format(Resources.ExceptionHandler.ErrorExistingDataCommon, entityName, "Constant Size"));
                        break;
                    case SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo.ExistingDataMismatch.Encrypt:
                        message.Append(" ");
                        message.Append(string.Format(Resources.ExceptionHandler.ErrorExistingDataCommon, entityName, "Encrypt"));
                        break;
                    case SourceCode.Errors.SmartObjects.SmartBox.ExistingDataErrorInfo.ExistingDataMismatch.ByteLength:
                        message.Append(" ");
                        message.Append(string.Format(Resources.ExceptionHandler.ErrorExistingDataLargerValue, entityName, "Maximum Size"));
                        break;
                    // An unlisted mismatch drops the prefix and uses the outer exception's
                    // Message, not the base exception's message used in the else branch below.
                    default:
                        message.Clear();
                        message.Append(ex.Message);
                        break;
                }

                WriteExceptionDetail(xmlWriter, "Message", message.ToString());
                
            }
            else
            {
                WriteExceptionDetail(xmlWriter, "Message", ex.GetBaseException().Message);
            }
        }
        #endregion
    }
}
