/*
 * Writes this library's messages to the Windows event log. The constructor first makes sure each
 * event source is registered under the custom log named in the resources, then reads a LogLevel
 * setting from the executing assembly's .config file. LogError, LogInformation and LogWarning each
 * check the shared level array, build text according to Verbosity, and pass it through
 * SetLogEntry, which picks the source the shared EventLog writes under. A failed write is rethrown
 * as a new Exception built from the FailedToLog resource text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using SourceCode.SharePoint15.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;

namespace SourceCode.SharePoint15.Utilities
{
	/// <summary>
	/// Owns one EventLog instance for its whole lifetime; Dispose closes it, so a Logger must not
	/// be used after disposal.
	/// </summary>
	public class Logger : IDisposable
	{
        /// <summary>
        /// Shared by every write; SetLogEntry changes its Source before each entry, and ClearLog
        /// changes its Log.
        /// </summary>
        readonly EventLog _eventLog;

        /// <summary>
        /// Starts by accepting all three kinds of entry; SetLogLevel in the constructor may replace
        /// this array, and the Level setter can replace it later.
        /// </summary>
        private LogLevel[] _level = new[] { LogLevel.Errors, LogLevel.Information, LogLevel.Warnings };
        /// <summary>
        /// Specify the level of events that will be reported in the event log.
        /// </summary>
        public LogLevel[] Level {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Detailed by default, so errors include inner exception and stack trace unless a caller
        /// lowers it.
        /// </summary>
        private LogVerbosity _verbosity = LogVerbosity.Detailed;

        /// <summary>
        /// Determines how much information will be logged when an event occurs.
        /// </summary>
        public LogVerbosity Verbosity {
            get { return _verbosity; }
            set { _verbosity = value; }
        }

        /// <summary>
        /// Get log level from config
        /// </summary>
        private void SetLogLevel()
        {
            // Any failure here, such as an unreadable config file, falls to the catch, which
            // narrows logging to errors only.
            try
            {
                var appLocation = Assembly.GetExecutingAssembly().Location;

                var map = new ExeConfigurationFileMap
                {
                    ExeConfigFilename = appLocation + ".config"
                };

                var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                // When the LogLevel key is absent, the element is null and the constructor-time
                // default of Errors, Information and Warnings stays in place.
                var keyValueConfigurationElement = configuration.AppSettings.Settings["LogLevel"];

                if (keyValueConfigurationElement != null)
                {
                    var logLevel = keyValueConfigurationElement.Value;
                    // The comparison is exact and case-sensitive, so only "Debug" selects
                    // LogLevel.All, which HasLogLevelSpecified treats as matching every level.
                    if (logLevel == "Debug")
                    {
                        _level = new [] { LogLevel.All };
                    }
                    else
                    {
                        // Any other value, including an empty one, drops warnings and keeps errors
                        // and information.
                        _level = new [] { LogLevel.Errors, LogLevel.Information };
                    }
                }
            }
            catch
            {
                // Errors only, so warnings and information entries are skipped when the config
                // cannot be read.
                _level = new [] { LogLevel.Errors };
            }
        }
        
        /// <summary>
        /// Constructs EventLog instance and initializes the custom CALRELIO source
        /// </summary>
        public Logger()
		{
            // Source is left unset here; SetLogEntry assigns it before every write.
            _eventLog = new EventLog();
			
            //ensure CALRELIO sources are available
            CreateLogAndSource();

            // Runs after source creation, so a failure there does not stop the level from being
            // read.
            SetLogLevel();
        }

        /// <summary>
        /// Gets all EventLog sources, used by this application
        /// </summary>
        /// <returns></returns>
        public string[] GetAllEventLogSources()
        {
            var list = new List<string>();

            // The "None" member is skipped, so it never becomes an event source.
            foreach (var member in Enum.GetNames(typeof(LogSourceTypes)))
            {
                if (!member.Equals("None"))
                {
                    var name = "label" + member;
                    // Looks up a resource named "label" plus the enum member name in the current
                    // UI culture; for a member X the key is "labelX".
                    var resource = LoggerResources.ResourceManager.GetString(name, Thread.CurrentThread.CurrentUICulture);

                    // A missing resource still yields an entry, the key name followed by the
                    // NoResource text, so the array always has one item per member other than
                    // None.
                    if (resource == null)
                        list.Add(name+LoggerResources.NoResource);
                    else
                    {
                        list.Add(resource);
                    }
                }
            }

            return list.ToArray();
        }

        private void CreateLogAndSource()
		{
		    // Each source is registered under the custom log; one registered under a different log
		    // is deleted and re-registered, because a source can belong to only one log.
		    foreach (var source in GetAllEventLogSources())
			{
				try
				{
					// Checked against the local machine by name; creating or deleting sources
					// usually needs administrative rights.
					if (!EventLog.SourceExists(source, Environment.MachineName))
					{
						EventLog.CreateEventSource(source, LoggerResources.K2EventLog);
					}
					else if (!EventLog.LogNameFromSourceName(source, Environment.MachineName).Equals(LoggerResources.K2EventLog, StringComparison.OrdinalIgnoreCase))
					{
						//The source already exists, but it has to be deleted and recreated under the new log.
						EventLog.DeleteEventSource(source, Environment.MachineName);
						// Source-to-log mappings may not take effect until the event log service
						// reloads them, so entries can still go to the old log for a while.
						EventLog.CreateEventSource(source, LoggerResources.K2EventLog);
					}
				}
				catch
				{
					// The first failure, typically a permissions error, ends the loop; later
					// sources are not attempted and no error is reported.
					break;
				}
			}		
		}

		/// <summary>
		/// Sets the log source and returns the current log source.
		/// </summary>
		/// <param name="sourceType"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private string SetLogEntry(LogSourceTypes sourceType, string message)
        {
            // Set to true only when the requested source could be probed; when it stays false, the
            // source name is prepended to the message.
            var useDefault = false;

            //Find log source, if it's not found, use the default
			var source = GetSourceTypeString(sourceType);

			try
			{
				// Only whether this call throws SecurityException matters; its true or false
				// result is not used, so a source that does not exist is still assigned.
				EventLog.SourceExists(source);
				_eventLog.Source = source;
				useDefault = true;
			}
			catch(System.Security.SecurityException)
			{
				try
				{
					// Fallback probe for the application log source; if this also throws, the
					// EventLog keeps whatever Source it had from an earlier call.
					EventLog.SourceExists(LoggerResources.ApplicationEventLog);
					_eventLog.Source = LoggerResources.ApplicationEventLog;
				}
				catch (System.Security.SecurityException)
				{
					//do nothing
				}
			}

            //If the source can't be applied, then include the source name in the log message
            if (!useDefault)
            {
                // With source "S" and message "M", the result is "S", two newlines, then "M", so
                // the reader can still tell which component wrote it.
                message = source + Environment.NewLine + Environment.NewLine + message;
            }

			return message;
		}

        /// <summary>
        /// Log custom entry
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="entryType"></param>
        /// <param name="header"></param>
        /// <param name="message"></param>
        public void LogEntry(LogSourceTypes sourceType, EventLogEntryType entryType, string header, string message)
        {
            try
            {
                // Header "Init" and message "started" give "[Init]: started"; only an empty string
                // skips the prefix.
                if (header != String.Empty)
                {
                    message = "[" + header + "]: " + message;
                }

                _eventLog.WriteEntry(SetLogEntry(sourceType, message), entryType);
            }
            catch
            {
                // The original exception is discarded here; only the source type name reaches the
                // new message.
                throw new Exception(string.Format(LoggerResources.FailedToLog, sourceType.ToString()));
            }
        }
        
        /// <summary>
        /// Log error entry
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="exception"></param>
        /// <param name="extraInformation"></param>
        public void LogError(LogSourceTypes sourceType, string assemblyName, string className, string methodName, Exception exception, string extraInformation)
        {
            // Nothing is built or written unless errors are accepted; exception must be non-null,
            // since its Message is read before any check.
            if (HasLogLevelSpecified(LogLevel.Errors))
            {
                var logMessage = new StringBuilder();
                logMessage.Append(LoggerResources.labelErrorMessage);
                logMessage.Append(Environment.NewLine);
                logMessage.Append(Environment.NewLine);
                logMessage.Append(LoggerResources.labelErrorDetails);
                logMessage.Append(Environment.NewLine);
                logMessage.Append(exception.Message);

                // Minimal verbosity stops after the exception message; Normal and Detailed add
                // assembly, class and method lines.
                if (Verbosity == LogVerbosity.Normal || Verbosity == LogVerbosity.Detailed)
                {
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(Environment.NewLine);
                    // Replace substitutes only the literal {0} token, so other braces in the label
                    // or in the name are not parsed as format items.
                    logMessage.Append(LoggerResources.labelAssembly.Replace("{0}", assemblyName));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelClass.Replace("{0}", className));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelMethod.Replace("{0}", methodName));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(Environment.NewLine);
                }

                // Inner exception message (one level only) and stack trace appear only at
                // Detailed.
                if (Verbosity == LogVerbosity.Detailed)
                {
                    if (exception.InnerException != null)
                    {
                        logMessage.Append(Environment.NewLine);
                        logMessage.Append(Environment.NewLine);
                        logMessage.Append(LoggerResources.labelInnerException);
                        logMessage.Append(Environment.NewLine);
                        logMessage.Append(exception.InnerException.Message);
                        logMessage.Append(Environment.NewLine);
                    }

                    if (exception.StackTrace != null)
                    {
                        logMessage.Append(Environment.NewLine);
                        logMessage.Append(Environment.NewLine);
                        logMessage.Append(LoggerResources.labelStackTrace);
                        logMessage.Append(Environment.NewLine);
                        logMessage.Append(exception.StackTrace);
                        logMessage.Append(Environment.NewLine);
                    }
                }

                // Extra information is added at every verbosity level when it is non-empty.
                if (!string.IsNullOrEmpty(extraInformation))
                {
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(string.Format(LoggerResources.lableDetail, extraInformation));
                    logMessage.Append(Environment.NewLine);
                }

                logMessage.Append(Environment.NewLine);
                // Every entry ends with the verbosity label, so a reader can tell which sections
                // were left out.
                logMessage.Append(LoggerResources.labelVerbosityLevel.Replace("{0}", GetVerbosityLevelText(Verbosity)));

                try
                {
                    // An exception already marked as logged is skipped, so the same exception
                    // object passed up through several catch blocks produces one entry.
                    if (CanLogException(exception))
                    {
                        _eventLog.WriteEntry(SetLogEntry(sourceType, logMessage.ToString()), EventLogEntryType.Error);

                        // The mark is set only after a successful write; if WriteEntry throws, the
                        // exception stays unmarked and a later call may try again.
                        if (exception.Data["Logged"] == null)
                            exception.Data.Add("Logged", true);
                        else
                            exception.Data["Logged"] = true;
                    }
                }
                catch
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, LoggerResources.FailedToLog, sourceType.ToString(), exception.Message), exception);
                }
            }
        }

        /// <summary>
        /// Log information entry
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="infoMinimal"></param>
        /// <param name="infoNormal"></param>
        /// <param name="infoDetailed"></param>
        public void LogInformation(LogSourceTypes sourceType, string assemblyName, string className, string methodName, string infoMinimal, string infoNormal, string infoDetailed)
        {
            // Gated by the Information level, so the config fallback to errors only silences this
            // method.
            if (HasLogLevelSpecified(LogLevel.Information))
            {
                var logMessage = new StringBuilder();

                // Exactly one of the three texts is used, the one matching the current verbosity;
                // the other two are ignored even when set.
                if (Verbosity == LogVerbosity.Minimal)
                {
                    if (!string.IsNullOrEmpty(infoMinimal))
                    {
                        logMessage.Append(string.Format(LoggerResources.lableDetail, infoMinimal));
                    }
                }

                if (Verbosity == LogVerbosity.Normal)
                {
                    if (!string.IsNullOrEmpty(infoNormal))
                    {
                        logMessage.Append(string.Format(LoggerResources.lableDetail, infoNormal));
                    }
                }

                if (Verbosity == LogVerbosity.Detailed)
                {
                    if (!string.IsNullOrEmpty(infoDetailed))
                    {
                        logMessage.Append(string.Format(LoggerResources.lableDetail, infoDetailed));
                    }
                }

                // As in LogError, location lines appear at Normal and Detailed but not at Minimal.
                if (Verbosity == LogVerbosity.Normal || Verbosity == LogVerbosity.Detailed)
                {
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelAssembly.Replace("{0}", assemblyName));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelClass.Replace("{0}", className));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelMethod.Replace("{0}", methodName));
                }

                logMessage.Append(Environment.NewLine);
                logMessage.Append(LoggerResources.labelVerbosityLevel.Replace("{0}", GetVerbosityLevelText(Verbosity)));

                try
                {
                    _eventLog.WriteEntry(SetLogEntry(sourceType, logMessage.ToString()), EventLogEntryType.Information);
                }
                catch
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, LoggerResources.FailedToLog, sourceType.ToString(), logMessage.ToString()));
                }
            }
        }

        /// <summary>
        /// Log warning entry
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="detail"></param>
        public void LogWarning(LogSourceTypes sourceType, string assemblyName, string className, string methodName, string detail)
        {
            // The builder is created before the level check, but nothing is written when warnings
            // are not accepted.
            var logMessage = new StringBuilder();

            if (HasLogLevelSpecified(LogLevel.Warnings))
            {
                if (!string.IsNullOrEmpty(detail))
                {
                    logMessage.Append(string.Format(LoggerResources.lableDetail, detail));
                }

                // Unlike errors and information, warnings include assembly, class and method only
                // at Detailed.
                if (Verbosity == LogVerbosity.Detailed)
                {
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelAssembly.Replace("{0}", assemblyName));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelClass.Replace("{0}", className));
                    logMessage.Append(Environment.NewLine);
                    logMessage.Append(LoggerResources.labelMethod.Replace("{0}", methodName));
                }

                logMessage.Append(Environment.NewLine);
                logMessage.Append(LoggerResources.labelVerbosityLevel.Replace("{0}", GetVerbosityLevelText(Verbosity)));

                try
                {
                    _eventLog.WriteEntry(SetLogEntry(sourceType, logMessage.ToString()), EventLogEntryType.Warning);
                }
                catch
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, LoggerResources.FailedToLog, sourceType.ToString(), logMessage.ToString()));
                }
            }
        }

        /// <summary>
        /// Gets a source type string
        /// </summary>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public string GetSourceTypeString(LogSourceTypes sourceType)
        {
			// The three named source types map to their own labels; None and any other value go to
			// the application event log source.
			try
			{
				switch (sourceType)
				{
					case LogSourceTypes.K2SharePointWorkflowIntegration:
						return LoggerResources.labelK2SharePointWorkflowIntegration;
					case LogSourceTypes.K2SourceCodeSharePointClient:
						return LoggerResources.labelK2SourceCodeSharePointClient;
					case LogSourceTypes.K2SourceCodeSharePointBroker:
						return LoggerResources.labelK2SourceCodeSharePointBroker;
					// With this mapping, SetLogEntry writes under the application log source
					// rather than a custom source.
					default:
						return LoggerResources.ApplicationEventLog;
				}
			}
			catch
			{
				return LoggerResources.ApplicationEventLog;
			}
        }

        /// <summary>
        /// Gets a verbosity level text
        /// </summary>
        /// <param name="verbosity"></param>
        /// <returns></returns>
        private string GetVerbosityLevelText(LogVerbosity verbosity)
        {
            // Minimal and any value outside the three named cases both produce the Minimal label.
            switch (verbosity)
            {
                case LogVerbosity.Normal:
                    return LoggerResources.labelVerbosityNormal;
                case LogVerbosity.Detailed:
                    return LoggerResources.labelVerbosityDetailed;
                default:
                    return LoggerResources.labelVerbosityMinimal;
            }
        }

        /// <summary>
        /// Determines if the logLevel is specified on the current instance
        /// </summary>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        private bool HasLogLevelSpecified(LogLevel logLevel)
        {
            var logAccepted = false;

            // An empty array accepts nothing, so every Log method except LogEntry writes no entry.
            foreach (var level in _level)
            {
                // LogLevel.All in the array acts as a wildcard, so { All } accepts errors,
                // information and warnings alike.
                if (level.Equals(logLevel) || level.Equals(LogLevel.All))
                {
                    logAccepted = true;
                    break;
                }
            }

            return logAccepted;
        }

        /// <summary>
        /// Clears the CALRELIO Log
        /// </summary>
        public void ClearLog()
        {
            if (_eventLog != null)
            {
                // Log is set to the custom log before clearing, and it stays set afterwards for
                // this instance.
                _eventLog.Log = LoggerResources.K2EventLog;
                _eventLog.Clear();
            }
        }

        /// <summary>
        /// Determines whether an exception can be logged or not
        /// </summary>
        /// <param name="ex">Exception object</param>
        /// <returns>True or false</returns>
        private bool CanLogException(Exception ex)
        {
            // Logging is allowed when the "Logged" key is missing or its value parses as false; a
            // value of true blocks it.
            var canLog = false;

            //Checks if the exception has been logged
            if (ex.Data.Contains("Logged") && !Boolean.Parse(ex.Data["Logged"].ToString()))
            {
                canLog = true;
            }

            // Fresh exceptions have no "Logged" entry in Data, so this is the usual route to true.
            if (!ex.Data.Contains("Logged"))
            {
                canLog = true;
            }

            return canLog;
        }

        /// <summary>
        /// Perform dispose on the event log object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing from the finalizer path (disposing false) does not touch the EventLog,
            // which is a managed object that may already have been finalized.
            if (!disposing || _eventLog == null) return;
            _eventLog.Close();
            _eventLog.Dispose();
        }
    }
}
