/*
 * Every public Log and Throw overload builds or takes a MessageObject and passes it to Log. Log
 * drops messages below LogLevel, fills in a missing timestamp, host and user, redacts the text and
 * gives the message a sequence number. The message is then either written at once on the caller's
 * thread or, after StartLogger has started a worker with the async queue enabled, queued and
 * written by that worker. Write formats one quoted CSV line and hands it to each extension that
 * the scoped log locations allow. The constructor loads the configuration, StartLogger must run
 * before anything is queued, and StopLogger drains the queue and closes the extensions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SourceCode.Logging.Configuration;
using SourceCode.Logging.Extension;

namespace SourceCode.Logging
{
    /// <summary>
    /// SourceCode Logger: builds a MessageObject for each call and writes it through every
    /// extension whose log location (scope and extension name) is active at the message's
    /// severity. Settings, extensions and log locations come from the logging configuration file.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// The scope used for a message source that no configured namespace scope covers.
        /// </summary>
        public const string DefaultScope = "Default";

        /// <summary>
        /// State of the worker thread that empties the async queue.
        /// </summary>
        public enum WorkerState
        {
            /// <summary>
            /// This is the state before StartLogger and after StopLogger, and it is the only state
            /// from which StartLogger starts. While in it, Log writes synchronously.
            /// </summary>
            Stopped,
            Starting,
            /// <summary>
            /// Log queues only in this state, and in every other state it writes on the caller's
            /// thread.
            /// </summary>
            Running,
            /// <summary>
            /// StopLogger sets this so that the worker loop ends after its current pass.
            /// </summary>
            Stopping
        }

        /// <summary>
        /// One extension (Name) under one scope, the only place a message given it is written.
        /// </summary>
        public class LogLocation
        {
            public LogLocation(string scope, string name)
            {
                Scope = scope;
                Name = name;
            }

            public string Scope { get; private set; }

            public string Name { get; private set; }
        }

        /// <summary>
        /// AddExtension replaces the whole array instead of changing it in place, so a loop already
        /// running in Write or GetExtension keeps the array it started with.
        /// </summary>
        private IExtension[] extensions = new IExtension[0];
        /// <summary>
        /// Maps a scope name to that scope's extension settings. It is also the lock object for
        /// those settings and for replacing the extensions array.
        /// </summary>
        private readonly Dictionary<string, ApplicationLevelLogSettings> logLocations = new Dictionary<string, ApplicationLevelLogSettings>();
        /// <summary>
        /// Message templates by ID, filled from the configuration's Messages section.
        /// </summary>
        private readonly Dictionary<long, MessageObject> messages = new Dictionary<long, MessageObject>();
        /// <summary>
        /// A message and its optional fixed log location, waiting for the worker thread. It is used
        /// only while the async queue is running.
        /// </summary>
        private readonly LoggerQueue<Tuple<MessageObject, LogLocation>> queue = new LoggerQueue<Tuple<MessageObject, LogLocation>>();
        private readonly object sequenceLock = new object();
        /// <summary>
        /// The last sequence number handed out. It starts at 0, so the first message logged gets 1.
        /// </summary>
        private long sequence;
        private Thread worker;
        /// <summary>
        /// Volatile because the worker thread reads it in its loop without taking the queue lock.
        /// </summary>
        private volatile WorkerState runningState = WorkerState.Stopped;

        /// <summary>
        /// Reads HostServerLogging.config from the application's base folder.
        /// </summary>
        public Logger() : this(LoggerConfiguration.DefaultPath)
        {
        }

        /// <summary>
        /// Reads the given logging configuration file; a missing file leaves the logger without
        /// extensions until some are added.
        /// </summary>
        public Logger(string configFilePath)
        {
            // These defaults are set before Load so that only attributes present in the file
            // override them. AsyncQueueEnabled, IncludeStackTrace, AddGUID and RowHash stay false
            // unless configured.
            LogLevel = Severity.All;
            LogThreadPriority = ThreadPriority.Normal;
            PreserveSequence = true;
            RowHashAlgorithm = new CRC32();
            // Load runs last. It may replace any of the settings above, and it adds extensions,
            // locations and message templates.
            LoggerConfiguration.Load(configFilePath, this);
        }

        /// <summary>
        /// The setters are internal, so only code in this assembly, such as LoggerConfiguration,
        /// changes these settings.
        /// </summary>
        public bool AddGUID { get; internal set; }

        /// <summary>
        /// Queuing also needs StartLogger, so until then messages are written synchronously even
        /// when this is true.
        /// </summary>
        public bool AsyncQueueEnabled { get; internal set; }

        public bool IncludeStackTrace { get; internal set; }

        /// <summary>
        /// Log drops a message whose severity compares lower than this before any per-extension
        /// check.
        /// </summary>
        public Severity LogLevel { get; internal set; }

        /// <summary>
        /// This is applied only when StartLogger creates the worker, so a later change does not
        /// affect a running worker.
        /// </summary>
        public ThreadPriority LogThreadPriority { get; internal set; }

        /// <summary>
        /// When true, queued messages carry sequence numbers in queue order, as Log explains.
        /// </summary>
        public bool PreserveSequence { get; internal set; }

        public bool RowHash { get; internal set; }

        /// <summary>
        /// FormatMessage locks this instance, because one object serves every thread that formats
        /// lines.
        /// </summary>
        public HashAlgorithm RowHashAlgorithm { get; internal set; }

        public WorkerState RunningState
        {
            get { return runningState; }
        }

        #region Extensions and log locations

        public void AddExtension(IExtension extension)
        {
            // The lock stops two concurrent adds from losing one. Names are not checked for
            // duplicates, so GetExtension returns the first match.
            lock (logLocations)
            {
                List<IExtension> list = new List<IExtension>(extensions);
                list.Add(extension);
                extensions = list.ToArray();
            }
        }

        /// <summary>
        /// The new extension is named but neither initialised nor registered. The caller sets its
        /// properties, calls Init and then calls AddExtension.
        /// </summary>
        public IExtension CreateExtension(string name, string type, string assemblyPath)
        {
            // Without an assembly path, the name must resolve through Type.GetType, which means an
            // assembly-qualified name for types outside this assembly and the core library.
            // Because throwOnError is true, an unknown type throws instead of returning null.
            Type extensionType = string.IsNullOrEmpty(assemblyPath)
                ? Type.GetType(type, true)
                : Assembly.LoadFrom(assemblyPath).GetType(type, true);
            // The type needs a public parameterless constructor, and a type that does not
            // implement IExtension throws InvalidCastException on the cast.
            IExtension extension = (IExtension)Activator.CreateInstance(extensionType);
            extension.Name = name;
            return extension;
        }

        public IExtension GetExtension(string name)
        {
            // Reads the array without locking and returns the first extension whose name is
            // exactly equal (case-sensitive), or null.
            foreach (IExtension extension in extensions)
            {
                if (extension.Name == name)
                    return extension;
            }
            return null;
        }

        public void AddLogLocation(string scope, string name, bool active, Severity logLevel)
        {
            lock (logLocations)
            {
                ApplicationLevelLogSettings settings;
                // A scope is created the first time one of its locations is added.
                if (!logLocations.TryGetValue(scope, out settings))
                {
                    settings = new ApplicationLevelLogSettings();
                    logLocations.Add(scope, settings);
                }
                settings.AddLogger(name, active, logLevel);
            }
        }

        public void SetLogLocationActive(string scope, string name, bool active)
        {
            lock (logLocations)
            {
                ApplicationLevelLogSettings settings;
                // An unknown scope is ignored silently, and nothing is created.
                if (logLocations.TryGetValue(scope, out settings))
                    settings.SetLoggerActive(name, active);
            }
        }

        public void SetLogLocationLogLevel(string scope, string name, Severity logLevel)
        {
            lock (logLocations)
            {
                ApplicationLevelLogSettings settings;
                // As in SetLogLocationActive, an unknown scope is ignored.
                if (logLocations.TryGetValue(scope, out settings))
                    settings.SetLoggerLogLevel(name, logLevel);
            }
        }

        /// <summary>
        /// The extension's settings come from the most specific scope that lists it: a scope named
        /// after the message source's namespace (or a parent namespace), else Default.
        /// </summary>
        private bool OkToLog(string source, string name, Severity severity)
        {
            lock (logLocations)
            {
                ApplicationLevelLogSettings best = null;
                // The value -1 means no match, so a scope that is neither Default nor a cover of
                // the source can never be chosen.
                int bestLength = -1;
                foreach (KeyValuePair<string, ApplicationLevelLogSettings> scope in logLocations)
                {
                    // Scopes that do not list this extension are skipped, so a less specific scope
                    // that does list it can still decide.
                    if (!scope.Value.ContainsLogger(name))
                        continue;
                    int length = -1;
                    // Default matches every source with the lowest rank, 0, and a named scope
                    // ranks by its key length. The required dot after the key stops "A.B" from
                    // covering "A.Bx.C", and a null source can match only Default.
                    if (scope.Key == DefaultScope)
                        length = 0;
                    else if (source != null && (source == scope.Key || source.StartsWith(scope.Key + ".", StringComparison.Ordinal)))
                        length = scope.Key.Length;
                    // For example, if source "A.B.C" has scopes Default (0), "A" (1) and "A.B" (3)
                    // that all list the extension, "A.B" wins.
                    if (length > bestLength)
                    {
                        best = scope.Value;
                        bestLength = length;
                    }
                }
                // Only the chosen scope is asked. An inactive or stricter entry in a specific
                // scope therefore silences the extension even when Default would allow it, and if
                // no scope lists it the result is false.
                return best != null && best.OkToLog(name, severity);
            }
        }

        #endregion

        #region Messages by ID

        internal void AddMessage(long messageID, Severity severity, string messageString)
        {
            // Stored with the indexer, so a repeated ID replaces the earlier template.
            messages[messageID] = new MessageObject { MessageID = messageID, MessageSeverity = severity, MessageString = messageString };
        }

        public MessageObject GetMessageObjFromID(long MessageID)
        {
            MessageObject template;
            // An unknown ID leaves template null, which gives Severity.Info and an empty string
            // below.
            messages.TryGetValue(MessageID, out template);
            // This is always a new object, so callers can change the result without touching the
            // stored template.
            return new MessageObject
            {
                MessageID = MessageID,
                MessageSeverity = template != null ? template.MessageSeverity : Severity.Info,
                MessageString = template != null ? template.MessageString : string.Empty,
                MessageCategory = string.Empty,
                MessageName = string.Empty
            };
        }

        /// <summary>
        /// Fills the message's numbered placeholders with the parameters. A message ID without a
        /// configured text gives the ID followed by the parameters.
        /// </summary>
        public MessageObject GetMessageAndParseObjFromID(long MessageID, string[] MessageParameters)
        {
            MessageObject messageObject = GetMessageObjFromID(MessageID);
            // Null parameters are treated as none.
            string[] parameters = MessageParameters ?? new string[0];
            string template = messageObject.MessageString;
            // An empty template is replaced by numbered placeholders joined by spaces. With
            // parameters "a" and "b" it becomes "{0} {1}" and then "a b", and with no parameters
            // it stays empty.
            if (template.Length == 0)
            {
                string[] placeholders = new string[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    placeholders[i] = "{" + i + "}";
                template = string.Join(" ", placeholders);
            }

            StringBuilder text = new StringBuilder();
            // MessageToken.Build splits the template into literal text and placeholder indices.
            foreach (MessageToken token in MessageToken.Build(MessageID, template))
            {
                // A placeholder with no matching parameter is written back as "{n}". For example,
                // a template that uses {0} and {1}, given one parameter, keeps "{1}" in the text.
                if (token.Literal != null)
                    text.Append(token.Literal);
                else if (token.Index < parameters.Length)
                    text.Append(parameters[token.Index]);
                else
                    text.Append("{" + token.Index + "}");
            }
            // Only MessageString changes, and the severity and ID remain those from
            // GetMessageObjFromID.
            messageObject.MessageString = text.ToString();
            return messageObject;
        }

        #endregion

        #region Start and stop

        /// <summary>
        /// With the async queue enabled, messages are queued and written by a worker thread from
        /// here on; otherwise every message is written on the caller's thread.
        /// </summary>
        public void StartLogger()
        {
            // The queue lock serialises StartLogger and StopLogger.
            lock (queue)
            {
                // Any state other than Stopped makes this call do nothing, so a second call does
                // not start a second worker.
                if (runningState != WorkerState.Stopped)
                    return;
                runningState = WorkerState.Starting;
                // With the queue disabled no thread is created, yet the state still becomes
                // Running. Log then writes synchronously because it also checks AsyncQueueEnabled.
                if (AsyncQueueEnabled)
                {
                    worker = new Thread(Work);
                    // The thread is a background thread, so it does not keep the process alive.
                    worker.IsBackground = true;
                    worker.Priority = LogThreadPriority;
                    worker.Name = GetType().FullName;
                }
                // Running is set before Start so that the worker's first loop check already sees
                // it.
                runningState = WorkerState.Running;
                if (worker != null)
                    worker.Start();
            }
        }

        /// <summary>
        /// Writes what is still queued, then closes every extension.
        /// </summary>
        public void StopLogger()
        {
            lock (queue)
            {
                // From here on, Log sees a state other than Running and writes on the caller's
                // thread. Anything enqueued by a caller that checked the state just before is
                // picked up by the Drain below.
                runningState = WorkerState.Stopping;
                if (worker != null)
                {
                    // The worker leaves its loop after its current wait of at most about 500 ms
                    // and its last Drain.
                    worker.Join();
                    worker = null;
                }
                // Runs on this thread and writes whatever the worker left in the queue.
                Drain();
                // This runs even if StartLogger never ran.
                foreach (IExtension extension in extensions)
                    extension.Close();
                runningState = WorkerState.Stopped;
            }
        }

        private void Work()
        {
            // The volatile field is re-read on each pass, so a state change from StopLogger is
            // seen.
            while (runningState == WorkerState.Running)
            {
                // Wakes when the queue's handle is signalled or after 500 ms, whichever comes
                // first.
                queue.WaitHandle.WaitOne(500);
                Drain();
            }
        }

        private void Drain()
        {
            Tuple<MessageObject, LogLocation> item;
            // Continues until the queue is empty, including items added while draining. Both the
            // worker and StopLogger call this.
            while (queue.TryDequeue(out item))
                Write(item.Item1, item.Item2);
        }

        #endregion

        #region Writing

        /// <summary>
        /// Logs a complete message object: below the logger's LogLevel it is dropped, otherwise
        /// passwords are redacted and it is queued or written at once.
        /// </summary>
        private bool Log(MessageObject messageObject, LogLocation logLocation)
        {
            // The message is dropped here and false is returned, before any default is filled or
            // sequence number taken. True below only means the message passed this check, not that
            // an extension wrote it.
            if (messageObject.MessageSeverity < LogLevel)
                return false;

            // Only missing values are filled, so a timestamp, host or user supplied by the caller
            // is kept.
            if (messageObject.MessageTimestamp == default(DateTime))
                messageObject.MessageTimestamp = DateTime.Now;
            if (messageObject.MessageHost == null)
                messageObject.MessageHost = Environment.MachineName;
            // An identity without a user, such as default(MessageIdentityObject), becomes the OS
            // user name with an empty second value.
            if (messageObject.MessageIdentity.MessageUser == null)
                messageObject.MessageIdentity = new MessageIdentityObject(Environment.UserName, string.Empty);
            // Redaction runs before queuing and formatting, so both the queued text and the
            // written line carry the redacted text.
            messageObject.MessageString = Security.RedactSensitiveInfo(messageObject.MessageString, this);

            // Both the setting and the Running state are needed. Before StartLogger or during
            // Stopping, the message goes straight to Write.
            if (AsyncQueueEnabled && runningState == WorkerState.Running)
            {
                if (PreserveSequence)
                {
                    // The number and the queue slot are taken together, so numbers follow queue order.
                    lock (sequenceLock)
                    {
                        messageObject.MessageOriginalSeqNum = ++sequence;
                        queue.Enqueue(Tuple.Create(messageObject, logLocation));
                    }
                }
                else
                {
                    // The numbers are unique, but two threads may enqueue in the opposite order to
                    // their numbers.
                    messageObject.MessageOriginalSeqNum = Interlocked.Increment(ref sequence);
                    queue.Enqueue(Tuple.Create(messageObject, logLocation));
                }
            }
            else
            {
                // Synchronous writes from several threads may also reach the extensions out of
                // number order.
                messageObject.MessageOriginalSeqNum = Interlocked.Increment(ref sequence);
                Write(messageObject, logLocation);
            }
            return true;
        }

        private void Write(MessageObject messageObject, LogLocation logLocation)
        {
            // The line is formatted once and given to every allowed extension, so all extensions
            // share one GUID and one row hash per message.
            string logStrMsg = FormatMessage(messageObject);
            foreach (IExtension extension in extensions)
            {
                bool ok;
                // A fixed location sends the message only to the extension with that name, checked
                // only against that scope's settings with no namespace or Default fallback. An
                // unknown scope writes nothing.
                if (logLocation != null)
                {
                    ApplicationLevelLogSettings settings;
                    lock (logLocations)
                        ok = extension.Name == logLocation.Name && logLocations.TryGetValue(logLocation.Scope, out settings) && settings.OkToLog(extension.Name, messageObject.MessageSeverity);
                }
                else
                {
                    // Without a location, the scope is chosen from the message source as in
                    // OkToLog.
                    ok = OkToLog(messageObject.MessageSource, extension.Name, messageObject.MessageSeverity);
                }
                if (ok)
                    extension.DoLogMessage(messageObject, logStrMsg);
            }
        }

        /// <summary>
        /// One line of quoted, comma separated fields in the order of the archive table, then the
        /// GUID and the row hash of the line when those are configured.
        /// </summary>
        private string FormatMessage(MessageObject m)
        {
            StringBuilder line = new StringBuilder();
            // Uses the invariant culture and a 24-hour clock, so the text does not depend on the
            // machine's culture settings. Fractions of a second are dropped.
            AppendField(line, m.MessageTimestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            AppendField(line, m.MessageID.ToString(CultureInfo.InvariantCulture));
            AppendField(line, m.MessageCategory);
            AppendField(line, m.MessageName);
            AppendField(line, m.MessageSeverity.ToString());
            AppendField(line, m.MessageSource);
            AppendField(line, m.MessageString);
            AppendField(line, m.MessageIdentity.MessageUser);
            AppendField(line, m.MessageIdentity.MessageUserIP);
            AppendField(line, m.MessageHost);
            AppendField(line, m.MessageOriginalSeqNum.ToString(CultureInfo.InvariantCulture));
            // A new GUID is generated for each formatted line.
            if (AddGUID)
                AppendField(line, Guid.NewGuid().ToString());
            if (RowHash)
            {
                // The hash covers every field appended so far, including the GUID, and is appended
                // as the last field. The lock is needed because one HashAlgorithm instance is
                // shared by the worker thread and caller threads.
                lock (RowHashAlgorithm)
                    AppendField(line, LoggerHash.HashStringData(RowHashAlgorithm, line.ToString()));
            }
            return line.ToString();
        }

        private static void AppendField(StringBuilder line, string value)
        {
            // A comma goes only between fields, never before the first.
            if (line.Length > 0)
                line.Append(',');
            // Null becomes an empty quoted field, and each quote is doubled, so He said "hi" is
            // written as "He said ""hi""".
            line.Append('"').Append((value ?? string.Empty).Replace("\"", "\"\"")).Append('"');
        }

        private static MessageObject Message(Severity severity, string source, string name, string text, string category, long id, MessageIdentityObject identity)
        {
            // Name and category become empty strings when null, while text and source stay as
            // given. Timestamp, host and sequence number stay unset for Log to fill.
            return new MessageObject
            {
                MessageSeverity = severity,
                MessageSource = source,
                MessageName = name ?? string.Empty,
                MessageString = text,
                MessageCategory = category ?? string.Empty,
                MessageID = id,
                MessageIdentity = identity
            };
        }

        private MessageObject MessageFromID(string source, long id, string[] parameters, MessageIdentityObject identity)
        {
            // Severity comes from the template, which is Info for an unknown ID. Source and
            // identity then overwrite whatever the template object had.
            MessageObject messageObject = GetMessageAndParseObjFromID(id, parameters);
            messageObject.MessageSource = source;
            messageObject.MessageIdentity = identity;
            return messageObject;
        }

        #endregion

        #region LogMessage

        /// <summary>
        /// A null logLocation routes by the scope that matches the message source, while a location
        /// pins the message to one extension and scope.
        /// </summary>
        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject, LogLocation logLocation)
        {
            return Log(Message(MessageSeverity, MessageSource, MessageName, MessageString, MessageCategory, MessageID, messageIdentityObject), logLocation);
        }

        /// <summary>
        /// default(MessageIdentityObject) leads Log to fill in the OS user.
        /// </summary>
        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, LogLocation logLocation)
            => LogMessage(MessageSeverity, MessageSource, MessageName, MessageString, MessageCategory, MessageID, default(MessageIdentityObject), logLocation);

        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
            => LogMessage(MessageSeverity, MessageSource, MessageName, MessageString, MessageCategory, MessageID, messageIdentityObject, null);

        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
            => LogMessage(MessageSeverity, MessageSource, MessageName, MessageString, MessageCategory, MessageID, default(MessageIdentityObject), null);

        /// <summary>
        /// The object keeps its own severity and any values it already has, and Log fills only the
        /// missing ones.
        /// </summary>
        public bool LogMessage(MessageObject LogMessageObj) => Log(LogMessageObj, null);

        /// <summary>
        /// The text comes from the configured template for MessageID with the parameters filled in.
        /// </summary>
        public bool LogMessage(string MessageSource, long MessageID, string[] MessageParameters, MessageIdentityObject messageIdentityObject)
            => Log(MessageFromID(MessageSource, MessageID, MessageParameters, messageIdentityObject), null);

        /// <summary>
        /// Parameters may be left out, and a null array is treated as none.
        /// </summary>
        public bool LogMessage(string MessageSource, long MessageID, params string[] MessageParameters)
            => LogMessage(MessageSource, MessageID, MessageParameters, default(MessageIdentityObject));

        public bool LogMessage(string MessageSource, long MessageID, MessageIdentityObject messageIdentityObject)
            => LogMessage(MessageSource, MessageID, null, messageIdentityObject);

        public bool LogMessage(string MessageSource, long MessageID)
            => LogMessage(MessageSource, MessageID, null, default(MessageIdentityObject));

        #endregion

        #region LogDebugMessage

        /// <summary>
        /// Overloads without an ID log the message as ID 0, and a missing name or category becomes
        /// an empty string. The Info, Warning and Error groups below follow the same pattern.
        /// </summary>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Debug, MessageSource, MessageName, MessageString, MessageCategory, MessageID, messageIdentityObject);

        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
            => LogMessage(Severity.Debug, MessageSource, MessageName, MessageString, MessageCategory, MessageID);

        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Debug, MessageSource, MessageName, MessageString, MessageCategory, 0, messageIdentityObject);

        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
            => LogMessage(Severity.Debug, MessageSource, MessageName, MessageString, MessageCategory, 0);

        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Debug, MessageSource, MessageName, MessageString, null, 0, messageIdentityObject);

        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString)
            => LogMessage(Severity.Debug, MessageSource, MessageName, MessageString, null, 0);

        public bool LogDebugMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Debug, MessageSource, null, MessageString, null, 0, messageIdentityObject);

        public bool LogDebugMessage(string MessageSource, string MessageString)
            => LogMessage(Severity.Debug, MessageSource, null, MessageString, null, 0);

        #endregion

        #region LogInfoMessage

        /// <summary>
        /// These have the same shapes as LogDebugMessage, with Severity.Info.
        /// </summary>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Info, MessageSource, MessageName, MessageString, MessageCategory, MessageID, messageIdentityObject);

        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
            => LogMessage(Severity.Info, MessageSource, MessageName, MessageString, MessageCategory, MessageID);

        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Info, MessageSource, MessageName, MessageString, MessageCategory, 0, messageIdentityObject);

        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
            => LogMessage(Severity.Info, MessageSource, MessageName, MessageString, MessageCategory, 0);

        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Info, MessageSource, MessageName, MessageString, null, 0, messageIdentityObject);

        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString)
            => LogMessage(Severity.Info, MessageSource, MessageName, MessageString, null, 0);

        public bool LogInfoMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Info, MessageSource, null, MessageString, null, 0, messageIdentityObject);

        public bool LogInfoMessage(string MessageSource, string MessageString)
            => LogMessage(Severity.Info, MessageSource, null, MessageString, null, 0);

        #endregion

        #region LogWarningMessage

        /// <summary>
        /// These have the same shapes as LogDebugMessage, with Severity.Warning.
        /// </summary>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Warning, MessageSource, MessageName, MessageString, MessageCategory, MessageID, messageIdentityObject);

        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
            => LogMessage(Severity.Warning, MessageSource, MessageName, MessageString, MessageCategory, MessageID);

        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Warning, MessageSource, MessageName, MessageString, MessageCategory, 0, messageIdentityObject);

        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
            => LogMessage(Severity.Warning, MessageSource, MessageName, MessageString, MessageCategory, 0);

        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Warning, MessageSource, MessageName, MessageString, null, 0, messageIdentityObject);

        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString)
            => LogMessage(Severity.Warning, MessageSource, MessageName, MessageString, null, 0);

        public bool LogWarningMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Warning, MessageSource, null, MessageString, null, 0, messageIdentityObject);

        public bool LogWarningMessage(string MessageSource, string MessageString)
            => LogMessage(Severity.Warning, MessageSource, null, MessageString, null, 0);

        #endregion

        #region LogErrorMessage

        /// <summary>
        /// These have the same shapes as LogDebugMessage, with Severity.Error.
        /// </summary>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Error, MessageSource, MessageName, MessageString, MessageCategory, MessageID, messageIdentityObject);

        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
            => LogMessage(Severity.Error, MessageSource, MessageName, MessageString, MessageCategory, MessageID);

        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Error, MessageSource, MessageName, MessageString, MessageCategory, 0, messageIdentityObject);

        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
            => LogMessage(Severity.Error, MessageSource, MessageName, MessageString, MessageCategory, 0);

        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Error, MessageSource, MessageName, MessageString, null, 0, messageIdentityObject);

        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString)
            => LogMessage(Severity.Error, MessageSource, MessageName, MessageString, null, 0);

        public bool LogErrorMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
            => LogMessage(Severity.Error, MessageSource, null, MessageString, null, 0, messageIdentityObject);

        public bool LogErrorMessage(string MessageSource, string MessageString)
            => LogMessage(Severity.Error, MessageSource, null, MessageString, null, 0);

        #endregion

        #region Exceptions

        /// <summary>
        /// Logs the exception's message object as an error, with the stack trace when
        /// IncludeStackTrace is set.
        /// </summary>
        public bool LogExceptionMsg(LoggerException loggerException)
        {
            MessageObject thrown = loggerException.MsgObject;
            string text = thrown.MessageString;
            // StackTrace is null for an exception that was never thrown, and in that case nothing
            // is appended.
            if (IncludeStackTrace && loggerException.StackTrace != null)
                text += Environment.NewLine + loggerException.StackTrace;
            // A new object is logged with Error severity, whatever the thrown object had. Its
            // timestamp, host and sequence number come from this call, not from the thrown object.
            return Log(Message(Severity.Error, thrown.MessageSource, thrown.MessageName, text, thrown.MessageCategory, thrown.MessageID, thrown.MessageIdentity), null);
        }

        public bool LogExceptionMsg(string MessageSource, long MessageID, string[] MessageParameters, Exception genericException)
        {
            MessageObject messageObject = MessageFromID(MessageSource, MessageID, MessageParameters, default(MessageIdentityObject));
            messageObject.MessageSeverity = Severity.Error;
            // String concatenation appends the exception's ToString(), which includes its type,
            // message and stack trace. A null exception adds nothing.
            if (IncludeStackTrace && genericException != null)
                messageObject.MessageString += Environment.NewLine + genericException;
            return Log(messageObject, null);
        }

        public void ThrowLogMessage(LoggerException loggerException)
        {
            // The message is written or queued before the throw, and the result of Log is not
            // used.
            LogExceptionMsg(loggerException);
            // Throwing the variable makes the exception's stack trace start at this method.
            throw loggerException;
        }

        public void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters, Exception rootException)
        {
            MessageObject messageObject = MessageFromID(MessageSource, MessageID, MessageParameters, default(MessageIdentityObject));
            // Forced to Error, because otherwise the template's severity would apply.
            messageObject.MessageSeverity = Severity.Error;
            ThrowLogMessage(messageObject, rootException);
        }

        public void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters)
            => ThrowLogMessage(MessageSource, MessageID, MessageParameters, null);

        public void ThrowLogMessage(string MessageSource, long MessageID)
            => ThrowLogMessage(MessageSource, MessageID, null, null);

        public void ThrowLogMessage(MessageObject LogMessageObj) => ThrowLogMessage(LogMessageObj, null);

        public void ThrowLogMessage(MessageObject LogMessageObj, Exception rootException)
        {
            // Logged with the object's own severity, and the exception is thrown whether or not
            // Log accepted the message.
            Log(LogMessageObj, null);
            // The new exception wraps the same message object and the root exception, which may be
            // null.
            throw new LoggerException(LogMessageObj, rootException);
        }

        #endregion
    }
}
