using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Security.Cryptography;

using SourceCode.Logging;
using SourceCode.Logging.Extension;

namespace SourceCode.WebDesigner.Logging
{
    /// <summary>
    /// FileLogger class implements the ILogger interface to log messages to a file.
    /// </summary>
    public class FileLogger : ILogger
    {
        #region Private Variable(s)

        private object sync = new object();
        private LoggingConfiguration loggingConfiguration;
        private bool enabled = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>The logging level.</value>
        public Severity LogLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include stack trace].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [include stack trace]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeStackTrace { get; set; }

        /// <summary>
        /// Flag if row hash is to be created for every row
        /// </summary>
        public bool RowHash { get; set; }

        /// <summary>
        /// RowHash function to use - consumer provided
        /// </summary>
        public System.Security.Cryptography.HashAlgorithm RowHashAlgorithm { get; set; }

        #region Enhancement(ignored for now)
        /// <summary>
        /// Gets or sets the log thread priority.
        /// </summary>
        /// <value>The log thread priority.</value>
        public ThreadPriority LogThreadPriority { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [asynchronous queue enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [asynchronous queue enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool AsyncQueueEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [preserve sequence].
        /// </summary>
        /// <value><c>true</c> if [preserve sequence]; otherwise, <c>false</c>.</value>
        public bool PreserveSequence { get; set; }

        /// <summary>
        /// <c>true</c> if [add Guid to message]; otherwise, <c>false</c>.
        /// </summary>
        public bool AddGUID { get; set; }

        /// <summary>
        /// log state for particular ILogger(StartLogger(On)/(Off))
        /// </summary>
        public global::SourceCode.Logging.Logger.WorkerState RunningState { get; set; }

        /// <summary>
        /// The interface property reads the configured severity, while the public LogLevel property
        /// is a separate value that nothing here sets or reads.
        /// </summary>
        Severity ILogger.LogLevel { get { return loggingConfiguration.ConfiguredSeverity; } }
        #endregion Enhancement(ignored for now)
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogger"/> class.
        /// </summary>
        /// <param name="loggingConfig">The logging config.</param>
        public FileLogger(LoggingConfiguration loggingConfig)
        {
            // Every write path dereferences the configuration, so a null one must be refused here
            // rather than fail on first use.
            if (loggingConfig == null)
            {
                throw new ArgumentNullException("loggingConfig");
            }

            loggingConfiguration = loggingConfig;
            enabled = loggingConfiguration.IsEnabled;
        }

        #endregion Constructors

        #region Private Method(s)
        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="message">The message.</param>
        void WriteToFile(string message)
        {
            // Enabled is copied from the configuration once in the constructor, so later changes
            // to IsEnabled on the configuration do not switch this logger on or off.
            if (enabled)
            {
                var logMessage = new StringBuilder();
                // Entry timestamps are UTC round-trip ("o") format, while the file name uses local
                // time, so near midnight an entry can carry a different date from its file.
                logMessage.Append(string.Format(CultureInfo.InvariantCulture, "{0}\t", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
                logMessage.AppendLine(message);

                // The lock covers only this instance; a second FileLogger or another process
                // writing the same path is not serialised with it.
                lock (sync)
                {
                    try
                    {
                        // The file name is the configured name followed by the local year, month
                        // and day with no padding and no separators, so 1 November and 11 January
                        // share the name ...2024111, and entries from both days land in the same
                        // file.
                        File.AppendAllText(string.Format("{0}\\{1}{2}{3}{4}{5}", loggingConfiguration.LogPath, loggingConfiguration.LogFileName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, loggingConfiguration.LogFileExtension), logMessage.ToString());
                    }
                    catch (FileNotFoundException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Always returns true, whether or not anything was written; callers cannot use the result
        /// to tell that logging is off.
        /// </summary>
        private bool Log(Severity severity, string message, string category, string method)
        {
            if (enabled)
            {
                // FinalMessage places the category first and the severity second, followed by
                // method and message; category.ToString() throws if category is null.
                string logMessage = string.Format(CultureInfo.InvariantCulture, Resource.FinalMessage, severity.ToString(), category.ToString(), method, message);
                WriteToFile(logMessage);
            }

            return true;
        }

        #region  Logger Methods

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageSource">The message source.</param>
        public bool LogException(Exception exception, string message, string messageSource)
        {
            // The resource text is prepended to the parameter name, so the exception's ParamName
            // carries the whole sentence, not just "exception".
            if (exception == null)
            {
                throw new ArgumentNullException(Resource.ExceptionArgumentNull + "exception");
            }

            if (enabled)
            {
                // Read per call from the shared configuration, so a change to LogStackTrace
                // applies to the next exception without rebuilding the logger.
                bool isStackTraceIncluded = loggingConfiguration.LogStackTrace;
                var exceptionMessage = new StringBuilder();
                exceptionMessage.AppendLine(string.Format(CultureInfo.InvariantCulture, Resource.ExceptionOn, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
                if (!string.IsNullOrEmpty(messageSource))
                    exceptionMessage.AppendLine(messageSource);

                if (!string.IsNullOrEmpty(message))
                    exceptionMessage.AppendLine(string.Format(CultureInfo.InvariantCulture, Resource.AdditionalInfo, message));

                exceptionMessage.AppendLine("Exception:");
                // Exception.ToString already includes inner exceptions, so each inner exception
                // below appears twice: once nested here and once on its own.
                exceptionMessage.AppendLine(exception.ToString());

                Exception innerException = exception.InnerException;
                // Walks the whole chain; an exception chain with n inner levels adds n separate
                // blocks.
                while (innerException != null)
                {
                    exceptionMessage.AppendLine("InnerException:");
                    exceptionMessage.AppendLine(innerException.ToString());
                    innerException = innerException.InnerException;
                }

                exceptionMessage.AppendLine();

                #region Log Stack Trace
                if (isStackTraceIncluded)
                {
                    exceptionMessage.Append("StackTrace:");
                    //In certain scenarios where the stack is unavailable for whatever reason, do not crush the workflow system
                    try
                    {
                        // Skips one frame so the trace starts at the caller of LogException; this
                        // is the logging call site's stack, not the stack where the exception was
                        // thrown.
                        exceptionMessage.AppendLine(new StackTrace(1).ToString());
                    }
                    catch (NullReferenceException nullReferenceException)
                    {
                        exceptionMessage.AppendLine(nullReferenceException.ToString());
                    }
                    exceptionMessage.AppendLine();
                }
                #endregion

                string logException = exceptionMessage.ToString();
                // The exception path bypasses Log and the severity filter; exceptions are written
                // whenever the logger is enabled.
                WriteToFile(logException);
            }

            return true;
        }

        /// <summary>
        /// This and every other member that throws NotSupportedException is part of ILogger that
        /// this file logger does not provide; callers must reach it only through the members that
        /// write.
        /// </summary>
        public void AddExtension(IExtension extension)
        {
            throw new NotSupportedException();
        }

        /// <param name="scope">scope</param>
        /// <param name="name">log location name</param>
        /// <param name="active">true - Active, false - Passive</param>
        /// <param name="logLevel">Severity</param>
        public void AddLogLocation(string scope, string name, bool active, Severity logLevel)
        {
            throw new NotSupportedException();
        }

        public IExtension CreateExtension(string name, string type, string assemblyPath)
        {
            throw new NotSupportedException();
        }

        /// <param name="name">extension.Name</param>
        public IExtension GetExtension(string name)
        {
            throw new NotSupportedException();
        }

        public MessageObject GetMessageAndParseObjFromID(long MessageID, string[] MessageParameters)
        {
            throw new NotSupportedException();
        }

        public MessageObject GetMessageObjFromID(long MessageID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
        {
            // Name and category are joined as "name - category"; overloads without a category pass
            // the name alone, and those without a name pass an empty category.
            return this.Log(Severity.Debug, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category.</param>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
        {
            return this.Log(Severity.Debug, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">MessageID</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Debug, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">MessageID</param>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
        {
            return this.Log(Severity.Debug, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogDebugMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Debug, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageString">Message string.</param>
        public bool LogDebugMessage(string MessageSource, string MessageString)
        {
            return this.Log(Severity.Debug, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Debug, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the debug message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString)
        {
            return this.Log(Severity.Debug, MessageString, MessageName, MessageSource);
        }

        #region LogErrorMessage

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString)
        {
            return this.Log(Severity.Error, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Error, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageString">Message string.</param>
        public bool LogErrorMessage(string MessageSource, string MessageString)
        {
            return this.Log(Severity.Error, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogErrorMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Error, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">MessageID</param>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
        {
            return this.Log(Severity.Error, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        /// <param name="MessageID">MessageID</param>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Error, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
        {
            return this.Log(Severity.Error, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the error message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Error, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }
        #endregion LogErrorMessage

        /// <summary>
        /// Logs the exceptions.
        /// </summary>
        /// <param name="loggerException">Logger exception</param>
        /// <returns></returns>
        public bool LogExceptionMsg(LoggerException loggerException)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs the exceptions
        /// </summary>
        /// <param name="MessageSource">Message source</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="MessageParameters">Message parameters</param>
        /// <param name="genericException">root exception</param>
        public bool LogExceptionMsg(string MessageSource, long MessageID, string[] MessageParameters, Exception genericException)
        {
            // Only the first parameter is used as the additional message; any further entries are
            // dropped, and a null or empty array logs with no additional text.
            if (MessageParameters != null && MessageParameters.Length != 0)
                return LogException(genericException, MessageParameters[0], MessageSource);
            else
                return LogException(genericException, string.Empty, MessageSource);
        }

        #region LogInfoMessge
        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
        {
            return this.Log(Severity.Info, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">MessageID</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Info, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">MessageID</param>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
        {
            return this.Log(Severity.Info, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString)
        {
            return this.Log(Severity.Info, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogInfoMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Info, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Info, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Info, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the informational message
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageString">Message string.</param>
        public bool LogInfoMessage(string MessageSource, string MessageString)
        {
            return this.Log(Severity.Info, MessageString, string.Empty, MessageSource);
        }
        #endregion LogInfoMessge

        #region LogMessage
        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSeverity">Message severity.</param>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(MessageSeverity, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageID">Message ID.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogMessage(string MessageSource, long MessageID, MessageIdentityObject messageIdentityObject)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSeverity">Message severity.</param>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, global::SourceCode.Logging.Logger.LogLocation logLocation)
        {
            return this.Log(MessageSeverity, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSeverity">Message severity.</param>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
        {
            // This overload logs the category alone and drops MessageName, unlike the other
            // LogMessage overloads that join them; Logger.LogMessage relies on this one and passes
            // an empty name.
            return this.Log(MessageSeverity, MessageString, MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSeverity">Message severity.</param>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageName">Message name.</param>
        /// <param name="MessageString">Message string.</param>
        /// <param name="MessageCategory">Message Category</param>
        public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject, global::SourceCode.Logging.Logger.LogLocation logLocation)
        {
            return this.Log(MessageSeverity, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageID">Message ID.</param>
        /// <param name="MessageParameters">Message parameters.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogMessage(string MessageSource, long MessageID, string[] MessageParameters, MessageIdentityObject messageIdentityObject)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="LogMessageObj">The message.</param>
        public bool LogMessage(MessageObject LogMessageObj)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageID">Message ID.</param>
        /// <param name="MessageParameters">Message parameters.</param>
        public bool LogMessage(string MessageSource, long MessageID, string[] MessageParameters)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="MessageSource">Message source.</param>
        /// <param name="MessageID">Message ID.</param>
        public bool LogMessage(string MessageSource, long MessageID)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region LogWarningMessage
        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageString">The message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogWarningMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Warning, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageName">The message name.</param>
        /// <param name="MessageString">The message string.</param>
        /// <param name="MessageCategory">The Message Category.</param>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
        {
            return this.Log(Severity.Warning, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageName">The message name.</param>
        /// <param name="MessageString">The message string.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Warning, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageName">The message name.</param>
        /// <param name="MessageString">The message string.</param>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString)
        {
            return this.Log(Severity.Warning, MessageString, MessageName, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageName">The message name.</param>
        /// <param name="MessageString">The message string.</param>
        /// <param name="MessageCategory">The Message Category.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Warning, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageString">The message string.</param>
        public bool LogWarningMessage(string MessageSource, string MessageString)
        {
            return this.Log(Severity.Warning, MessageString, string.Empty, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageName">The message name.</param>
        /// <param name="MessageString">The message string.</param>
        /// <param name="MessageCategory">The Message Category.</param>
        /// <param name="MessageID">MessageID.</param>
        /// <param name="messageIdentityObject">IdentityObject</param>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject)
        {
            return this.Log(Severity.Warning, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="MessageSource">The message source.</param>
        /// <param name="MessageName">The message name.</param>
        /// <param name="MessageString">The message string.</param>
        /// <param name="MessageCategory">The Message Category.</param>
        /// <param name="MessageID">MessageID.</param>
        public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
        {
            return this.Log(Severity.Warning, MessageString, MessageName + " - " + MessageCategory, MessageSource);
        }

        #endregion

        /// <param name="scope">scope</param>
        /// <param name="name">log location name</param>
        /// <param name="active">true - Active, false - Passive</param>
        public void SetLogLocationActive(string scope, string name, bool active)
        {
            throw new NotSupportedException();
        }

        /// <param name="scope">scope</param>
        /// <param name="name">log location name</param>
        /// <param name="logLevel">Severity</param>
        public void SetLogLocationLogLevel(string scope, string name, Severity logLevel)
        {
            throw new NotSupportedException();
        }

        public void StartLogger()
        {
            throw new NotSupportedException();
        }

        public void StopLogger()
        {
            throw new NotSupportedException();
        }

        public void ThrowLogMessage(LoggerException loggerException)
        {
            throw new NotSupportedException();
        }

        public void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters, Exception rootException)
        {
            throw new NotSupportedException();
        }

        public void ThrowLogMessage(MessageObject LogMessageObj)
        {
            throw new NotSupportedException();
        }

        public void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters)
        {
            throw new NotSupportedException();
        }

        public void ThrowLogMessage(MessageObject LogMessageObj, Exception rootException)
        {
            throw new NotSupportedException();
        }

        #endregion Logger Methods
        #endregion Private Method(s)
    }
}
