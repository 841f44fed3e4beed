/*
 * Writes diagnostics for the forms web layer through three paths that share one process-wide
 * instance. LogMessage appends timestamped lines to a text file. LogException builds a
 * multi-section report (exception chain, request details, stack, principal and identity data) and
 * sends it to both the Windows event log and an error file. WriteToLog emits comma-separated trace
 * lines through System.Diagnostics.Trace, optionally into a daily file listener. The static
 * constructor creates the instance, whose constructor calls Init to read app settings; _sync
 * serializes initialization and file writes, and interlocked flags stop exception reporting from
 * re-entering itself, including through the optional first-chance handler.
 */
using System;
using System.IO;
using SourceCode.Security.Windows;

namespace SourceCode.Forms.Utilities
{
    using SourceCode.Forms.Client.Utilities;
    using SourceCode.Security.Claims.Authentication;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Runtime.ExceptionServices;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// A Logging Class
    /// </summary>
    public class Logging : ILogging
    {
        /// <summary>
        /// Replaceable through the Instance setter, so static callers such as PerformanceLogger
        /// reach whatever ILogging was last assigned, not necessarily this class.
        /// </summary>
        private static ILogging _loggingInstance;

        /// <summary>
        /// Set at the end of Init while holding _sync, so settings are read and the first-chance
        /// handler is attached only once even if Init is called again.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Listener for the daily trace CSV file; CheckForFileLogging creates, adds, removes and
        /// disposes it.
        /// </summary>
        private TextWriterTraceListener tracer;
        /// <summary>
        /// Categories parsed from the TraceFilter setting on the first HasFilter call; null means
        /// the setting has not been read yet.
        /// </summary>
        private HashSet<LoggingCategoryType> _filters;
        /// <summary>
        /// Cached tracing on/off value; null until Enabled is first read or assigned.
        /// </summary>
        private bool? _enabled;
        /// <summary>
        /// Makes CheckForFileLogging do its work once per instance, even when that single run
        /// fails.
        /// </summary>
        private bool _checkedFileLogging = false;
        private TraceSwitch _typeOfTrace;
        /// <summary>
        /// 1 while a LogException call is building or writing a report, 0 otherwise; changed only
        /// through Interlocked so other threads and nested calls see it.
        /// </summary>
        private int _logggingException;
        /// <summary>
        /// Same kind of guard for OnFirstChanceException, so an exception raised while one
        /// first-chance event is being handled is not handled again.
        /// </summary>
        private int _logggingFirstChange;

        static Logging()
        {
            // Runs once per AppDomain before first use, so Instance is never null unless a caller
            // assigns null.
            _loggingInstance = new Logging();
        }

        /// <summary>
        /// Folder for the trace CSV files; CheckForFileLogging replaces it with the TracingPath
        /// setting when that setting is present.
        /// </summary>
        string path = @"C:\Debug";
        private object _sync = new object();

        /// <summary>
        /// Prevents a default instance of the <see cref="Logging" /> class from being created.
        /// </summary>
        private Logging()
        {
            Init();
        }

        internal void Init()
        {
            // Init is internal and may be called more than once; the lock plus _initialized keeps
            // concurrent first calls from reading settings twice or subscribing the first-chance
            // handler twice.
            lock (_sync)
            {
                if (!_initialized)
                {
                    // Missing settings default to "false"; lowering case lets "True" or "TRUE"
                    // pass, because XmlConvert.ToBoolean accepts only lowercase true/false or 1/0,
                    // and any other text throws out of Init and so out of the static constructor.
                    ErrorLoggingEnabled = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Global.ErrorLogging.Enabled"] ?? "false").ToLowerInvariant());
                    FirstChangeExceptionLoggingEnabled = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Global.ErrorLogging.FirstChangeExceptions.Enabled"] ?? "false").ToLowerInvariant());
                    ErrorLoggingPath = System.Configuration.ConfigurationManager.AppSettings["Forms.Global.ErrorLogging.FilePath"] ?? @"C:\Debug\SourceCode.Forms.Web.error";
                    // A setting that names an existing folder rather than a file gets the default
                    // file name appended, e.g. D:\Logs becomes D:\Logs\SourceCode.Forms.Web.error;
                    // a path that is neither a file nor a folder is used as a file path unchanged.
                    if (!File.Exists(ErrorLoggingPath) && Directory.Exists(ErrorLoggingPath))
                    {
                        ErrorLoggingPath = Path.Combine(ErrorLoggingPath, "SourceCode.Forms.Web.error");
                    }

                    LoggingEnabled = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Global.Logging.Enabled"] ?? "false").ToLowerInvariant());
                    LoggingPath = System.Configuration.ConfigurationManager.AppSettings["Forms.Global.Logging.FilePath"] ?? @"C:\Debug\SourceCode.Forms.Web.log";
                    // Same folder-to-file rule as the error path, using the .log file name.
                    if (!File.Exists(LoggingPath) && Directory.Exists(LoggingPath))
                    {
                        LoggingPath = Path.Combine(LoggingPath, "SourceCode.Forms.Web.log");
                    }

                    // Read by AppendHttpLogDetails to decide whether Cookie headers are written
                    // into reports.
                    LogCookieInfo = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Global.Logging.LogCookieInfo"] ?? "false").ToLowerInvariant());

                    // Event log source used by LogException; this name is fixed in code, not read
                    // from settings.
                    EventSourceName = "SourceCode.Forms.Web";

                    if (FirstChangeExceptionLoggingEnabled == true)
                    {
                        // From here on every exception thrown anywhere in the AppDomain, including
                        // ones later caught, is reported as a warning through LogException.
                        AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
                    }

                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Gets an instance of the Logging Class
        /// </summary>
        /// <value>The instance.</value>
        public static ILogging Instance
        {
            get { return _loggingInstance; }
            // Assigning another ILogging redirects all later static callers; the Logging object
            // built by the static constructor stays subscribed to first-chance events if Init
            // enabled them.
            set { _loggingInstance = value; }
        }

        #region Framework Specific Logging

        /// <summary>
        /// Gets or sets a value indicating whether exceptions should be logged.
        /// </summary>
        /// <value>
        /// <c>true</c> if [error logging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool ErrorLoggingEnabled { get; set; }
        /// <summary>
        /// Gets or sets the error logging path.
        /// </summary>
        /// <value>
        /// The error logging path.
        /// </value>
        public string ErrorLoggingPath { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [logging enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [logging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool LoggingEnabled { get; set; }
        /// <summary>
        /// Gets or sets the logging path.
        /// </summary>
        /// <value>
        /// The logging path.
        /// </value>
        public string LoggingPath { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [first change logging enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [first change logging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool FirstChangeExceptionLoggingEnabled { get; set; }
        /// <summary>
        /// Gets or sets the name of the event source.
        /// </summary>
        /// <value>
        /// The name of the event source.
        /// </value>
        public string EventSourceName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether cookie information should be logged or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if [log cookie information]; otherwise, <c>false</c>.
        /// </value>
        public bool LogCookieInfo { get; set; }

        #endregion Framework Specific Logging

        #region General SourceCode Logging

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get
            {
                // The first read takes the EnableTracing BooleanSwitch from configuration; that
                // first read, or an explicit set, fixes the value for all later calls.
                if (!_enabled.HasValue)
                {
                    // check app setting
                    var sw = new BooleanSwitch("EnableTracing", "EnableTracing");
                    _enabled = sw.Enabled;
                }
                return _enabled.Value;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Determines whether [has filter] [the specified category].
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>
        /// 	<c>true</c> if [has filter] [the specified category]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasFilter(LoggingCategoryType category)
        {
            // The first call splits the TraceFilter setting on ';' or ',', skips empty parts and
            // parses each name case-insensitively, e.g. "performance;PerformanceSummary" yields
            // both performance categories.
            if (_filters == null)
            {
                _filters = new HashSet<LoggingCategoryType>();
                var types = (System.Configuration.ConfigurationManager.AppSettings["TraceFilter"] ?? string.Empty).Split(';', ',');
                foreach (var type in types)
                {
                    if (!string.IsNullOrEmpty(type))
                    {
                        // An unknown name makes Enum.Parse throw to the caller; _filters is
                        // already assigned by then, so later calls check only the names added
                        // before that point.
                        _filters.Add((LoggingCategoryType)Enum.Parse(typeof(LoggingCategoryType), type, true));
                    }
                }
            }
            return _filters.Contains(category);
        }

        private TraceSwitch TypeOfTrace
        {
            get
            {
                if (_typeOfTrace == null)
                {
                    // Level comes from the MessageTypeToTrace switch in configuration; the switch
                    // is created once and reused.
                    _typeOfTrace = new TraceSwitch("MessageTypeToTrace", "MessageTypeToTrace");
                }
                return _typeOfTrace;
            }
        }

        /// <summary>
        /// Writes to the log.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="arguments">The arguments.</param>
        public void LogMessage(string format, params object[] arguments)
        {
            // Same as the overload below without the request section.
            LogMessage(false, format, arguments);
        }

        /// <summary>
        /// Writes to log.
        /// </summary>
        /// <param name="logHttpDetails">if set to <c>true</c> [log HTTP details].</param>
        /// <param name="format">The format.</param>
        /// <param name="arguments">The arguments.</param>
        public void LogMessage(bool logHttpDetails, string format, params object[] arguments)
        {
            // Only LoggingEnabled gates this path; Enabled and the trace filters play no part.
            if (LoggingEnabled)
            {
                try
                {
                    var log = new StringBuilder();
                    // Each entry starts with the UTC time in round-trip "o" format followed by a
                    // tab.
                    log.Append(string.Format("{0}\t", DateTime.UtcNow.ToString("o")));
                    // A format whose placeholders outnumber the arguments throws FormatException,
                    // which the catch below swallows, so that message is dropped.
                    log.AppendLine(string.Format(format, arguments));

                    if (logHttpDetails)
                    {
                        // Outside a request HttpContext.Current is null and AppendHttpLogDetails
                        // appends nothing.
                        this.AppendHttpLogDetails(log, System.Web.HttpContext.Current);
                        log.AppendLine();
                    }

                    // Shares _sync with Init and LogException, so only one of these writes at a
                    // time.
                    lock (_sync)
                    {
                        File.AppendAllText(LoggingPath, log.ToString());
                    }
                }
                catch
                {
                    // swallow
                }
            }
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="additional">The additional.</param>
        /// <param name="asWarning">if set to <c>true</c> [as warning]. Defaults to <code>false</code> when omitted.</param>
        /// <param name="generateStackTrace">If set to <c>true</c> [generate stack trace]. Defaults to <code>true</code> when omitted.</param>
        /// <param name="correlationId">The trace calling chain Id. Defaults to <code>null</code> when omitted.</param>
        /// <param name="isAnonymous">If set to <c>true</c>, the user was shown only the correlation id (the anonymous error of the form controls), which the report says.</param>
        public void LogException(Exception exception, string additional = null, bool asWarning = false, bool generateStackTrace = true, Guid? correlationId = null, bool isAnonymous = false)
        {
            // The exchange moves _logggingException from 0 to 1 only when no other report is in
            // progress; a call on another thread, or a nested call from code run while reporting,
            // finds 1 and returns without logging anything.
            if (this.ErrorLoggingEnabled && Interlocked.CompareExchange(ref _logggingException, 1, 0) == 0)
            {
                try
                {
                    var log = new StringBuilder();
                    string exceptionDetails = string.Format("Exception on {0:o}", DateTime.UtcNow);
                    // With both options the header reads like "Exception on <UTC time>.
                    // CorrelationId: <guid>. Shown to the user as an anonymous error".
                    exceptionDetails = correlationId.HasValue ? $"{exceptionDetails}. CorrelationId: {correlationId}" : exceptionDetails;
                    exceptionDetails = isAnonymous ? $"{exceptionDetails}. Shown to the user as an anonymous error" : exceptionDetails;
                    log.AppendLine(exceptionDetails);

                    if (!string.IsNullOrEmpty(additional))
                    {
                        log.AppendLine(string.Format("Addtional: {0}", additional));
                    }

                    if (exception != null)
                    {
                        log.AppendLine("Exception:");
                        log.AppendLine(exception.ToString());
                        // Exception.ToString already embeds inner exceptions, so each inner one
                        // appears again under its own heading, walked from outermost to innermost.
                        for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                        {
                            log.AppendLine("InnerException:");
                            log.AppendLine(inner.ToString());
                        }
                    }

                    // Request details go into every report made during a request, including form
                    // field names. Only Cookie headers (unless LogCookieInfo is set) and Authorization
                    // headers are left out.
                    this.AppendHttpLogDetails(log, System.Web.HttpContext.Current);
                    log.AppendLine();

                    if (generateStackTrace)
                    {
                        log.Append("StackTrace:");
                        try
                        {
                            // Skipping one frame leaves LogException itself out, so the trace
                            // starts at its caller.
                            log.AppendLine(new StackTrace(1).ToString());
                        }
                        catch (Exception ex)
                        {
                            log.AppendLine(ex.ToString());
                        }
                        log.AppendLine();
                    }

                    log.Append("Thread.CurrentPrincipal: ");
                    // Each principal source is written inside its own try, so a failing getter
                    // becomes a FAILED entry instead of ending the report.
                    if (Thread.CurrentPrincipal != null && Thread.CurrentPrincipal.Identity != null)
                    {
                        try
                        {
                            this.LogPrincipal(log, Thread.CurrentPrincipal);
                        }
                        catch (Exception ex)
                        {
                            log.Append("FAILED " + ex.ToString());
                        }
                    }
                    log.AppendLine();

                    log.Append("HttpContext.Current.User: ");
                    if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.User != null &&
                        System.Web.HttpContext.Current.User.Identity != null)
                    {
                        try
                        {
                            this.LogPrincipal(log, HttpContext.Current.User);
                        }
                        catch (Exception ex)
                        {
                            log.Append("FAILED " + ex.ToString());
                        }
                    }
                    log.AppendLine();

                    log.Append("WindowsIdentity.GetCurrent(): ");
                    if (WindowsIdentity.GetCurrent() != null)
                    {
                        try
                        {
                            var wi = WindowsIdentity.GetCurrent();
                            LogIdentity(log, wi);
                        }
                        catch (Exception ex)
                        {
                            log.Append("FAILED " + ex.ToString());
                        }
                    }
                    else
                    {
                        // A null result gets its own line rather than being left blank.
                        log.AppendLine("GetCurrent() is null");
                    }
                    log.AppendLine();

                    var logMessage = log.ToString();

                    // Both sinks are written under _sync, each in its own try, so a failure
                    // writing to one still lets the other run.
                    lock (_sync)
                    {
                        try
                        {
                            // Long reports are cut only for the event log: a 40,000-character
                            // report goes there as its first 32,700 characters plus "...", while
                            // the file below receives all 40,000.
                            EventLog.WriteEntry(EventSourceName, logMessage.Length < 32700 ? logMessage : (logMessage.Substring(0, 32700) + "..."),
                                asWarning ? EventLogEntryType.Warning : EventLogEntryType.Error);
                        }
                        catch
                        {
                            //swallow
                        }

                        try
                        {
                            File.AppendAllText(ErrorLoggingPath, logMessage);
                        }
                        catch
                        {
                            //swallow
                        }
                    }
                }
                catch
                {
                    // swallow
                }
                finally
                {
                    // Reset in finally so the guard reopens even if building the report throws.
                    Interlocked.Exchange(ref _logggingException, 0);
                }
            }
        }

        /// <summary>
        /// Appends the HTTP Log details.
        /// </summary>
        /// <param name="builder">The builder class instance to append log details to.</param>
        /// <param name="context">The HTTP context.</param>
        private void AppendHttpLogDetails(StringBuilder builder, HttpContext context)
        {
            // With no request context nothing is appended.
            if (context != null)
            {
                var request = context.Request;
                builder.AppendLine(string.Format("URL: {0}", request.RawUrl));
                builder.AppendLine(string.Format("QueryString: {0}", request.QueryString));
                builder.AppendLine("Headers:");
                for (int i = 0; i < request.Headers.Count; i++)
                {
                    if ((this.LogCookieInfo || !request.Headers.Keys[i].Equals("Cookie", StringComparison.OrdinalIgnoreCase)) &&
                        !request.Headers.Keys[i].Equals("Authorization", StringComparison.OrdinalIgnoreCase))
                    {
                        builder.AppendLine(string.Format("\t{0}:{1}", request.Headers.Keys[i], request.Headers[i]));
                    }
                }
                builder.AppendLine("QueryString:");
                for (int i = 0; i < request.QueryString.Count; i++)
                {
                    // Query string values are written in full, unlike the form values below.
                    builder.AppendLine(string.Format("\t{0}:{1}", request.QueryString.Keys[i], request.QueryString[i]));
                }
                builder.AppendLine("Form:");
                // Form fields are written by name only, with their values masked.
                for (int i = 0; i < request.Form.Count; i++)
                {
                    builder.AppendLine(string.Format("\t{0}:***", request.Form.Keys[i]));
                }
            }
        }

        /// <summary>
        /// Logs the principal.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="principal">The principal.</param>
        private void LogPrincipal(StringBuilder builder, IPrincipal principal)
        {
            // A null principal prints a marker instead of throwing.
            if (principal == null)
            {
                builder.Append("\tIPrincipal=null");
            }
            else
            {
                builder.Append("\tIPrincipal(Type=");
                try
                {
                    builder.Append(principal.GetType().FullName);
                }
                catch (Exception ex)
                {
                    builder.Append(ex.Message);
                }
                builder.Append(")");

                // Identity details continue on the same line through LogIdentity.
                LogIdentity(builder, principal.Identity);
            }
        }

        /// <summary>
        /// Logs the identity.
        /// </summary>
        /// <param name="builder">The builder instance.</param>
        /// <param name="identity">The identity if instance.</param>
        private void LogIdentity(StringBuilder builder, IIdentity identity)
        {
            if (identity == null)
            {
                builder.Append("\tIIdentity=null");
            }
            else
            {
                // Each property read sits in its own try, so an identity whose getter throws still
                // yields the other fields, with the exception message in place of the failing
                // value.
                builder.Append("\tIIdentity(Name=");
                try
                {
                    builder.Append(identity.Name);
                }
                catch (Exception ex)
                {
                    builder.Append(ex.Message);
                }
                builder.Append(", AuthenticationType=");
                try
                {
                    builder.Append(identity.AuthenticationType);
                }
                catch (Exception ex)
                {
                    builder.Append(ex.Message);
                }
                builder.Append(", IsAuthenticated=");
                try
                {
                    builder.Append(identity.IsAuthenticated);
                }
                catch (Exception ex)
                {
                    builder.Append(ex.Message);
                }
                builder.Append(", Type=");
                try
                {
                    builder.Append(identity.GetType().FullName);
                }
                catch (Exception ex)
                {
                    builder.Append(ex.Message);
                }
                builder.Append(")");

                // WindowsIdentity derives from ClaimsIdentity, so a Windows identity gets both
                // this block and the claims block below.
                var wid = identity as WindowsIdentity;
                if (wid != null)
                {
                    builder.AppendLine();
                    builder.Append("\t\tWindowsIdentity(.ImpersonationLevel=");
                    builder.Append(wid.ImpersonationLevel);

                    builder.AppendLine(")");
                    builder.Append("\t\tWindowsIdentity.Token(.Level=");
                    try
                    {
                        // The token level is read only for authenticated identities; otherwise the
                        // parentheses stay empty.
                        builder.Append(wid.IsAuthenticated ? WindowsTokenClient.GetTokenLevel(wid.Token).ToString() : string.Empty);
                    }
                    catch (Exception ex)
                    {
                        builder.AppendLine(ex.ToString());
                    }
                    builder.Append(")");
                }

                var cid = identity as System.Security.Claims.ClaimsIdentity;
                if (cid != null)
                {
                    builder.AppendFormat("\t\tClaimsIdentity(Name={0}, Label={1}, NameClaimType={2}, RoleClaimType={3}", cid.Name, cid.Label, cid.NameClaimType, cid.RoleClaimType);
                    builder.AppendLine();
                    // Every claim's type, value, issuer, original issuer and subject is written
                    // without masking.
                    foreach (var claim in cid.Claims)
                    {
                        builder.AppendFormat("\t\t[{0}] = [{1}] <{2}, {3}, {4}>", claim.Type, claim.Value, claim.Issuer, claim.OriginalIssuer, claim.Subject);
                        builder.AppendLine();
                    }
                }
            }
        }
        #endregion General SourceCode Logging

        #region Trace Logging

        /// <summary>
        /// Writes to log.
        /// </summary>
        /// <param name="logType">Type of the log.</param>
        /// <param name="category">The category.</param>
        /// <param name="type">The type.</param>
        /// <param name="method">The method.</param>
        /// <param name="message">The message.</param>
        /// <param name="parameters">The parameters.</param>
        public void WriteToLog(LogType logType, LoggingCategoryType category, string type, string method, string message, params object[] parameters)
        {
            // Parameters are converted to strings at once, but formatting waits inside the lambda,
            // which the core overload runs only after the enabled and filter checks pass.
            WriteToLog(category, type, method, () => string.Format(message, LoggingHelper.ConvertToStrings(parameters)), logType);
        }

        /// <summary>
        /// Writes to log.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="message">The message.</param>
        /// <param name="logType">Type of the log.</param>
        public void WriteToLog(LoggingCategoryType category, string message, LogType logType)
        {
            WriteToLog(category, null, null, () => message, logType);
        }

        /// <summary>
        /// Taking a delegate lets callers defer building an expensive message until the line is
        /// known to be traced.
        /// </summary>
        public void WriteToLog(LoggingCategoryType category, Func<string> message, LogType logType)
        {
            WriteToLog(category, null, null, message, logType);
        }

        /// <summary>
        /// Writes to log.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="page">The page.</param>
        /// <param name="method">The method.</param>
        /// <param name="message">The message.</param>
        /// <param name="logType">Type of the log.</param>
        public void WriteToLog(LoggingCategoryType category, string page, string method, string message, LogType logType = LogType.Info)
        {
            WriteToLog(category, page, method, () => message, logType);
        }

        /// <summary>
        /// Writes to log.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="page">The page.</param>
        /// <param name="method">The method.</param>
        /// <param name="message">The message.</param>
        /// <param name="logType">Type of the log.</param>
        public void WriteToLog(LoggingCategoryType category, string page, string method, Func<string> message, LogType logType)
        {
            // Every failure, including a bad format or an unknown filter name, is swallowed, so
            // tracing never throws to callers.
            try
            {
                bool writeMessage = false;
                // Both the EnableTracing switch and the TraceFilter list must admit the category
                // before anything else runs.
                if (Enabled && HasFilter(category))
                {
                    // Runs before the line is built, so a file listener is attached before the
                    // first Trace.WriteLine.
                    CheckForFileLogging();

                    string user = "(NoContext)";
                    string session = "(NoContext)";
                    var context = HttpContext.Current;
                    if (context != null && context.User != null && context.User.Identity != null)
                    {
                        user = context.User.Identity.Name;
                        // Within a request the session field is the request timestamp's ticks,
                        // shared by every line of that request; without a user it falls back to
                        // the managed thread id.
                        session = context.Timestamp.Ticks.ToString();
                    }
                    else
                    {
                        session = "Thread " + Thread.CurrentThread.ManagedThreadId.ToString();
                    }

                    // Eight comma-separated fields: local time in sortable "s" format, level,
                    // category, page, method, message, user and session, joined as they are
                    // without quoting.
                    string itemToTrace = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
                        DateTime.Now.ToString("s"),
                        logType.ToString(),
                        category.ToString(),
                        page,
                        method,
                        message(),
                        user,
                        session);

                    // The TraceSwitch flags follow the configured level: at level 2 (Warning)
                    // TraceError and TraceWarning are true, so Warning and Error lines are written
                    // while Info and Verbose lines are dropped.
                    if (TypeOfTrace.TraceWarning && logType == LogType.Warning)
                    {
                        Trace.WriteLine(itemToTrace);
                        writeMessage = true;
                    }

                    if (TypeOfTrace.TraceError && logType == LogType.Error)
                    {
                        Trace.WriteLine(itemToTrace);
                        writeMessage = true;
                    }

                    if (TypeOfTrace.TraceInfo && logType == LogType.Info)
                    {
                        Trace.WriteLine(itemToTrace);
                        writeMessage = true;
                    }

                    if (TypeOfTrace.TraceVerbose && logType == LogType.Verbose)
                    {
                        Trace.WriteLine(itemToTrace);
                        writeMessage = true;
                    }
                    if (writeMessage)
                    {
                        // Flushes only when at least one listener write happened.
                        Trace.Flush();
                    }
                }
            }
            catch
            {
            }
        }

        private void CheckForFileLogging()
        {
            // The flag is set before the work, so this runs once per instance even if it throws,
            // and later changes to the TracingToFile switch are not seen.
            if (!_checkedFileLogging)
            {
                try
                {
                    _checkedFileLogging = true;
                    if (System.Configuration.ConfigurationManager.AppSettings["TracingPath"] != null)
                    {
                        path = System.Configuration.ConfigurationManager.AppSettings["TracingPath"].ToString();
                    }

                    var sw = new BooleanSwitch("TracingToFile", "TracingToFile");
                    if (sw.Enabled)
                    {
                        if (tracer == null)
                        {
                            // Year, month and day are concatenated without padding, giving one
                            // file per local day under path.
                            string day = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
                            tracer = new TextWriterTraceListener(path + "\\Debugout" + day + ".csv");
                            if (Trace.Listeners.IndexOf(tracer) == -1)
                                Trace.Listeners.Add(tracer);
                            // AutoFlush makes every later Trace write reach the file immediately.
                            Trace.AutoFlush = true;
                        }
                    }
                    else
                    {
                        // With the switch off, an existing listener is detached from Trace and
                        // closed.
                        if (tracer != null)
                        {
                            Trace.Listeners.Remove(tracer);
                            tracer.Dispose();
                            tracer = null;
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        private void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // Skips events while a LogException report is in progress, so exceptions thrown and
            // caught inside the report code do not start new reports; the second flag stops
            // nesting through this handler itself.
            if (this._logggingException == 0 && Interlocked.CompareExchange(ref this._logggingFirstChange, 1, 0) == 0)
            {
                try
                {
                    // Reported as a warning, with the handler name as the additional text.
                    this.LogException(e.Exception, "Logging.OnFirstChangeException", true);
                }
                finally
                {
                    Interlocked.Exchange(ref this._logggingFirstChange, 0);
                }
            }
        }

    }
}
