/*
 * Sends web designer log calls, with details of the user's session attached, to a replaceable
 * logging implementation. By default that implementation is a file writer. InitConfig fills a
 * LoggingConfiguration from application settings, and the shared instance from GetLogger passes
 * that configuration to a FileLogger. Each LogMessage call is checked by AllowSeverity against a
 * cached integer threshold, and CreateCompleteMessage then merges the text with SessionLogInfo
 * fields before forwarding it. SessionLogInfo setters ask the GetLogger instance whether logging
 * is enabled, so that instance decides whether session fields are stored.
 */
using SourceCode.Logging;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace SourceCode.WebDesigner.Logging
{
    public class Logger : IWebLogger
    {
        /// <summary>
        /// This constructor is here for when logging interface overrides are required (such as to a file logger, or to a console logger)
        /// </summary>

        public Logger(ILogger logger)
        {
            // The configuration is still read here so severity filtering and IsEnabled work, but
            // it is not handed to the supplied implementation.
            InitConfig();
            _loggingImplementation = logger;
        }
        /// <summary>
        /// This is initialised before either constructor body runs, so InitConfig always has an
        /// object to fill.
        /// </summary>
        internal LoggingConfiguration _loggingConfig = new LoggingConfiguration();

        private Logger()
        {
            InitConfig();
            // This must come after InitConfig, because FileLogger copies IsEnabled once when it is
            // built and never sees later changes to that flag.
            _loggingImplementation = new FileLogger(_loggingConfig);
        }
        private static Logger _logger;

        /// <summary>
        /// Creates the shared instance on the first call and returns the same one afterwards; it
        /// always uses the file implementation.
        /// </summary>
        public static Logger GetLogger()
        {
            if (_logger == null)
            {
                _logger = new Logger();
            }
            return _logger;
        }
        public Severity ConfiguredSeverity { get; set; }
        /// <summary>
        /// Integer copy of the configured severity, set by InitConfig, so AllowSeverity can compare
        /// without reading the configuration again.
        /// </summary>
        private int configuredSeverityInt;
        #region Public Methods

        private ILogger _loggingImplementation;

        /// <summary>
        /// Whether or not logging is enabled.
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            return _loggingConfig.IsEnabled;
        }
        /// <summary>
        /// Initialises the config.
        /// </summary>
        public void InitConfig()
        {
            //logging enabled
            bool isEnabled;
            // A missing or unparsable value counts as false, which leaves logging off.
            _loggingConfig.IsEnabled = bool.TryParse(ConfigurationManager.AppSettings["Logging.Enabled"], out isEnabled) ? isEnabled : false;



            // log stack trace
            bool logStackTrace;
            _loggingConfig.LogStackTrace = bool.TryParse(ConfigurationManager.AppSettings["Logging.LogStackTrace"], out logStackTrace) ? logStackTrace : false;

            // log severity
            Severity configuredSeverity;
            bool hasValue = Enum.TryParse<Severity>(ConfigurationManager.AppSettings["Logging.LogSeverity"], out configuredSeverity);
            // Falls back to Error when the setting is absent or does not parse as a Severity.
            _loggingConfig.ConfiguredSeverity = hasValue ? configuredSeverity : Severity.Error;

            this.configuredSeverityInt = (int)_loggingConfig.ConfiguredSeverity;

            // log path
            var logPath = ConfigurationManager.AppSettings["Logging.LogPath"];
            if (_loggingConfig.IsEnabled)
            {
                if (!string.IsNullOrEmpty(logPath))
                {
                    // The setting is a full file path. For "C:\Logs\designer.log" the folder
                    // becomes "C:\Logs", the extension ".log" and the name "designer", and
                    // FileLogger appends the local year, month and day to that name.
                    DirectoryInfo logPathInfo = new DirectoryInfo(logPath);
                    _loggingConfig.LogPath = logPathInfo.Parent.FullName;
                    _loggingConfig.LogFileExtension = logPathInfo.Extension;
                    _loggingConfig.LogFileName = Path.GetFileNameWithoutExtension(logPath);
                    if (!Directory.Exists(_loggingConfig.LogPath))
                    {
                        // Turning logging off here stops FileLogger from writing into a folder
                        // that does not exist.
                        _loggingConfig.IsEnabled = false; // avoids nullreference
                    }
                }
                else
                {
                    // With no path, LogPath and the name parts stay null, so logging is switched
                    // off rather than building a file name from them.
                    _loggingConfig.IsEnabled = false; // avoids nullreference
                }
            }


        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        public bool LogMessage(Severity severity, string message, SessionLogInfo sessionInfo, LogMessageCategory category = LogMessageCategory.General, [CallerMemberName] string messageSource = "")
        {
            // An empty message is rejected as well as a null one, whereas LogException accepts an
            // empty string.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }
            if (sessionInfo == null)
            {
                throw new ArgumentNullException("sessionInfo");
            }
            // When the severity is below the threshold this returns false without building the
            // combined text.
            if (AllowSeverity(severity))
            {
                string completeMessage = CreateCompleteMessage(message, sessionInfo);
                // The message name is passed empty and the id as 0, and the category's enum name
                // becomes the category text.
                return this._loggingImplementation.LogMessage(severity, messageSource, string.Empty, completeMessage, category.ToString(), 0);
            }
            return false;
        }

        /// <summary>
        /// Creates the complete message.
        /// </summary>
        internal static string CreateCompleteMessage(string message, SessionLogInfo sessionInfo)
        {
            if (sessionInfo == null)
            {
                throw new ArgumentNullException("sessionInfo");
            }
            // The arguments fill positional placeholders in the SessionMessage resource, with the
            // message fourth, so reordering them changes what each placeholder shows. The current
            // culture formats the values.
            return string.Format(CultureInfo.CurrentCulture,
                                 Resource.SessionMessage,
                                 sessionInfo.UserName,
                                 sessionInfo.ProcessName,
                                 sessionInfo.ConnectionId,
                                 message,
                                 sessionInfo.NewlyCreatedWorkflow,
                                 sessionInfo.LoadedWorkflow,
                                 sessionInfo.LoadFromCollaborationDB,
                                 sessionInfo.LoadFromProcessDB,
                                 sessionInfo.SaveCount,
                                 sessionInfo.ConnectionCount,
                                 sessionInfo.UserCount
                                );
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        public bool LogMessage(Severity severity, Func<string> message, SessionLogInfo sessionInfo, LogMessageCategory category = LogMessageCategory.General, [CallerMemberName] string method = "")
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // The delegate runs only after the threshold passes, so costly message building is
            // skipped for filtered severities; the inner overload checks the threshold again.
            if (AllowSeverity(severity))
                return this.LogMessage(severity, message(), sessionInfo, category: category, messageSource: method);
            else
                return false;

        }

        /// <summary>
        /// Allows the severity. This reduces the need to evaluate a message string which we might not need to log
        /// </summary>
        public bool AllowSeverity(Severity severity)
        {
            // Compares the enum's underlying values: a severity at or above the configured one
            // passes.
            return ((int)severity >= configuredSeverityInt);
        }
        /// <summary>
        /// Logs the exception.
        /// </summary>
        public bool LogException(Exception exception, string message, SessionLogInfo sessionInfo, [CallerMemberName] string messageSource = "")
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (sessionInfo == null)
            {
                throw new ArgumentNullException("sessionInfo");
            }
            // No severity check applies here. The combined text travels as the first message
            // parameter, which FileLogger writes as additional information beside the exception.
            string completeMessage = CreateCompleteMessage(message, sessionInfo);
            return this._loggingImplementation.LogExceptionMsg(messageSource, 0, new string[] { completeMessage }, exception);
        }
        #endregion Public Methods
    }
}
