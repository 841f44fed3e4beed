using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// Class that handles control of writing entries to the Windows Event Log on the computer.
    /// </summary>
    public class Logger : IDisposable
    {
        /// <summary>
        /// Defaults to Information only, so Errors, Warnings and Debug entries that are gated by
        /// HasLogLevelSpecified are skipped until Level is set.
        /// </summary>
        private LogLevel[] _level = new LogLevel[] { LogLevel.Information };
        private string _logSource;
        private EventLog _eventLog;
        private LogVerbosity _verbosity;

        /// <summary>
        /// Get or Set the log levels being used within the source code.
        /// </summary>
        public LogLevel[] Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Get or set the level of verbosity being used.
        /// </summary>
        public LogVerbosity Verbosity
        {
            get { return _verbosity; }
            set { _verbosity = value; }
        }

        /// <summary>
        /// Constructor used to initialize a Logger instance.
        /// </summary>
        public Logger()
        {
            // Creates the EventLog instance that the LogXxx methods and Dispose write through;
            // the other constructor chains to this one.
            _eventLog = new EventLog();
        }

        /// <summary>
        /// Finalize - destructure method for ensure cleanup during garbage collection
        /// </summary>
        ~Logger()
        {
        }

        /// <summary>
        /// Overridden constructor used to initialize a Logger instance with specified log level and verbosity level
        /// </summary>
        public Logger(LogLevel[] level, LogVerbosity verbosity)
            : this()
        {
            // The array is kept as passed, not copied, so later changes by the caller to its
            // elements change which levels are enabled.
            _level = level;
            _verbosity = verbosity;
        }

        /// <summary>
        /// Returns a list of all of the log sources from the assembly resource
        /// </summary>
        public string[] GetAllEventLogSources()
        {
            List<string> logSources = new List<string>();
            // Walks every name in LogSourceTypes, so adding an enum member also requires a
            // matching "label" + name resource entry.
            foreach (string logSource in Enum.GetNames(typeof(LogSourceTypes)))
            {
                string resourceKey = "label" + logSource;
                // Resources are looked up in the current UI culture, so the returned source names
                // can differ between threads with different cultures.
                string result = resources.ResourceManager.GetString(resourceKey, Thread.CurrentThread.CurrentUICulture);

                // A missing resource does not stop the listing. The key is returned with a marker
                // so the gap shows up in the result.
                if (result == null)
                {
                    logSources.Add(resourceKey + " - no resource entry found");
                }
                else
                {
                    logSources.Add(result);
                }
            }
            return logSources.ToArray();
        }

        /// <summary>
        /// Determines whether the event log source exists on the current computer.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public bool EventLogSourceExists(string source)
        {
            // Queries the local machine only. The farm-wide check is done in
            // CreateEventLogSourcesForAllSPServers.
            return EventLog.SourceExists(source);
        }

        /// <summary>
        /// Create a single instance of a log source.
        /// </summary>
        /// <param name="source"></param>
        public void CreateLogSource(string sourceName)
        {
            EventLog _eLog = null;
            try
            {
                // Assigning Source binds the instance to the Application log on this machine. Any
                // exception from the try block is swallowed, so the caller gets no signal of
                // failure.
                _eLog = new EventLog("Application", Environment.MachineName);
                _eLog.Source = sourceName;
            }
            catch
            {
            }
            finally
            {
                _eLog.Close();
                _eLog.Dispose();
            }
        }

        /// <summary>
        /// Creates all the event log sources for the current machine.
        /// </summary>
        public void CreateEventLogSources()
        {
            // Creates one Application-log source per LogSourceTypes member on the local machine,
            // using the localized label as the source name.
            foreach (string logSource in Enum.GetNames(typeof(LogSourceTypes)))
            {
                string resourceKey = "label" + logSource;
                string result = resources.ResourceManager.GetString(resourceKey, Thread.CurrentThread.CurrentUICulture);

                // This stops at the first missing resource entry. Sources created for earlier enum
                // members stay registered.
                if (result == null)
                {
                    string message = "The resource key for the event log source could not be found in the resource file. Cannot continue creating event log sources.";

                    // log to the application event log since we don't have a source yet for the CALRELIO event log source
                    EventLog.WriteEntry("Application", message);
                    throw new Exception(message);
                }

                if (!EventLog.SourceExists(result))
                {
                    // Creating an event source normally needs administrative rights. The new
                    // source may only become usable after the registry change is seen by the
                    // system.
                    EventLog.CreateEventSource(result, "Application");
                }
            }
        }

        /// <summary>
        /// Registers every LogSourceTypes source in the Application log of each server in the local
        /// SharePoint farm, working remotely by machine name.
        /// </summary>
        public void CreateEventLogSourcesForAllSPServers()
        {
            bool erroroccured = false;
            string failedserverNames = string.Empty;

            // Servers are handled one after another. An exception from one remote server ends the
            // loop, and later servers are not processed.
            foreach (SPServer server in SPFarm.Local.Servers)
            {
                // This instance only writes the missing-resource message to the remote server's
                // Application log.
                EventLog EventLogNew = new EventLog("Application", server.Name);
                
                foreach (string logSource in Enum.GetNames(typeof(LogSourceTypes)))
                {
                    string resourceKey = "label" + logSource;
                    string result = resources.ResourceManager.GetString(resourceKey, Thread.CurrentThread.CurrentUICulture);

                    // A missing resource is recorded and the loop goes on. The exception thrown
                    // after the loop reports the recorded error.
                    if(result == null)
                    {
                        string message = "The resource key for the event log source could not be found in the resource file. Cannot continue creating event log sources.";
                        EventLogNew.WriteEntry(message, EventLogEntryType.Error);
                        erroroccured = true;
                        failedserverNames = server.Name + ";";  
                    }
                    // Checks existence on the remote server by name, so the source is created only
                    // where it is not already registered.
                    if (!EventLog.SourceExists(result, server.Name))
                    {
                        EventSourceCreationData eventsource = new EventSourceCreationData(result, "Application");
                        eventsource.MachineName = server.Name;
                        EventLog.CreateEventSource(eventsource);
                    }
                }
            }

            // The exception is raised only after every server has been visited, so sources that
            // could be created are still created.
            if (erroroccured)
            {
                throw new Exception("An error occurred trying to create the required CALRELIO event log sources on the following servers in the farm: " + Environment.NewLine + "\t" + failedserverNames);
            }
            
        }

        /// <summary>
        /// Sets the log entry text displayed.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="message"></param>
        private string SetLogEntry(LogSourceTypes sourceType, string message)
        {
            bool logSourceExists = false;
            string sourceName = GetSourceTypeString(sourceType);

            try
            {
                // Called only to learn whether querying is permitted. Its return value is ignored,
                // so logSourceExists means "query did not throw", not "source is registered".
                EventLog.SourceExists(sourceName);
                _eventLog.Source = sourceName;

                logSourceExists = true;
            }
            catch (System.Security.SecurityException)
            {
                // There is a potential that the logging source did not yet exist in the EventLog and could not be queried
                // for existence. Set the current source to the SharePoint 3 source or regular event log source as an attempt 
                // to not lose the actual log information that was lost.
                try
                {
                    // Same probe pattern as above, this time for the SharePoint Services 3 source,
                    // which is tried as the first fallback.
                    EventLog.SourceExists("Windows SharePoint Services 3");

                    // set the source to the WSS3 source
                    _eventLog.Source = "Windows SharePoint Services 3";
                }
                catch (System.Security.SecurityException)
                {
                    // still denied permission to verify. set the source to the default application source
                    try
                    {
                        // Last fallback probe. If this one is also denied, the source set by an
                        // earlier call on this instance stays in place.
                        EventLog.SourceExists("EventSystem");

                        _eventLog.Source = "EventSystem";
                    }
                    catch (System.Security.SecurityException)
                    {
                        // Just bypass 
                    }
                }
            }
            finally
            {
                // Runs on every path out of the try, so any fallback path prefixes the message
                // with the intended source name. Example: "Source X" + two newlines + "original
                // text".
                if (!logSourceExists)
                {
                    message = sourceName + Environment.NewLine + Environment.NewLine + message;
                }
            }
            return message;
        }

        /// <summary>
        /// Method for specifying a log entry with a specified log source type and description.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="loggerMessage"></param>
        public void LogEntry(LogSourceTypes sourceType, EventLogEntryType entryType, string message)
        {
            // Unlike the detailed overloads, this writes without checking Level.
            try
            {
                // SetLogEntry runs first because it sets _eventLog.Source, which WriteEntry uses.
                _eventLog.WriteEntry(SetLogEntry(sourceType, message), entryType); 
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Entry. Log source [" + sourceType.ToString() + "] failed to write.");
            }
        }

        /// <summary>
        /// Overridden method for specifying a log entry with a specified log source type, description and event id.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="loggerMessage"></param>
        public void LogEntry(LogSourceTypes sourceType, EventLogEntryType entryType, string message, int eventId)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, message), entryType, eventId);
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Entry. Log source [" + sourceType.ToString() + "] failed to write.");
            }
        }

        /// <summary>
        /// Method for specifying a log error message entry for the specified log source.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="errorMessage"></param>
        public void LogError(LogSourceTypes sourceType, string errorMessage)
        {
            // The two-argument form always throws when writing fails.
            this.LogError(sourceType, errorMessage, true);
        }

        /// <summary>
        /// Overridden method for specifying a log error message entry for the specified log source.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="errorMessage"></param>
        public void LogError(LogSourceTypes sourceType, string errorMessage, bool throwOnError)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, errorMessage), EventLogEntryType.Error);
            }
            catch
            {
                // When throwOnError is false, a failed write is silently dropped.
                if (throwOnError)
                {
                    // can't write to log. possible log source registry or event log security issue.
                    throw new Exception("Failed to Log Error. Log source [" + sourceType.ToString() + "] failed to write. Error: " + errorMessage);
                }
            }
        }

        /// <summary>
        /// Overridden method for specifying a log error message entry with associated event Id for the specified log source.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="errorMessage"></param>
        /// <param name="eventId"></param>
        public void LogError(LogSourceTypes sourceType, string errorMessage, int eventId)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, errorMessage), EventLogEntryType.Error, eventId);
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Error. Log source [" + sourceType.ToString() + "] failed to write. Error: " + errorMessage);
            }
        }

        /// <summary>
        /// Overridden method specifying assembly class and method name for detailed information
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="exception"></param>
        public void LogError(LogSourceTypes sourceType, string assemblyName, string className, string methodName, Exception exception)
        {
            // Only this error overload honours Level. With the default Level of Information only,
            // nothing is written.
            if (HasLogLevelSpecified(LogLevel.Errors))
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.Append(resources.labelErrorMessage);
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(resources.labelErrorDetails);
                errorMessage.Append(Environment.NewLine);
                // The Message is always included. Verbosity only adds the location lines and the
                // inner-exception and stack-trace detail.
                errorMessage.Append(exception.Message);
                // Minimal verbosity skips the assembly, class and method lines. Any other value
                // than Normal or Detailed is treated as Minimal.
                if (_verbosity == LogVerbosity.Normal || _verbosity == LogVerbosity.Detailed)
                {
                    errorMessage.Append(Environment.NewLine);
                    errorMessage.Append(Environment.NewLine);
                    // Resource templates are filled with Replace on "{0}" rather than
                    // string.Format, so braces elsewhere in the text need no escaping.
                    errorMessage.Append(resources.labelAssembly.Replace("{0}", assemblyName));
                    errorMessage.Append(Environment.NewLine);
                    errorMessage.Append(resources.labelClass.Replace("{0}", className));
                    errorMessage.Append(Environment.NewLine);
                    errorMessage.Append(resources.labelMethod.Replace("{0}", methodName));
                    errorMessage.Append(Environment.NewLine);
                    errorMessage.Append(Environment.NewLine);
                }
                if (_verbosity == LogVerbosity.Detailed)
                {
                    // Only one inner exception level is written. Deeper nested exceptions are not
                    // walked.
                    if (exception.InnerException != null)
                    {
                        errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(resources.labelInnerException);
                        errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(exception.InnerException.Message);
                        errorMessage.Append(Environment.NewLine);
                    }
                    if (exception.StackTrace != null)
                    {
                        errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(resources.labelStackTrace);
                        errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(exception.StackTrace);
                        errorMessage.Append(Environment.NewLine);
                    }
                }

                // Always appended last, so every detailed entry states the verbosity it was built
                // with.
                errorMessage.Append(resources.labelVerbosityLevel.Replace("{0}", GetVerbosityLevelText(_verbosity)));

                try
                {
                    _eventLog.WriteEntry(SetLogEntry(sourceType, errorMessage.ToString()), EventLogEntryType.Error);
                }
                catch
                {
                    // can't write to log. possible log source registry or event log security issue.
                    throw new Exception("Failed to Log Entry. Log source [" + sourceType.ToString() + "] failed to write. Error: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Method for specifying log information message for the specified log source.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="infoMessage"></param>
        public void LogInformation(LogSourceTypes sourceType, string infoMessage)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, infoMessage), EventLogEntryType.Information);
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Information. Log source [" + sourceType.ToString() + "] failed to write. Message: " + infoMessage);
            }
        }

        /// <summary>
        /// Overridden method for specifying log information message for the specified log source and event id.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="infoMessage"></param>
        /// <param name="eventId"></param>
        public void LogInformation(LogSourceTypes sourceType, string infoMessage, int eventId)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, infoMessage), EventLogEntryType.Information, eventId);
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Information. Log source [" + sourceType.ToString() + "] failed to write. Message: " + infoMessage);
            }
        }

        /// <summary>
        /// Method for specifying log information message for the specified log source with method name in the description.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="infoMethod"></param>
        /// <param name="infoMessage"></param>
        public void LogInformation(LogSourceTypes sourceType, string infoMethod, string infoMessage)
        {
            try
            {
                // The method label goes before the SetLogEntry result, so any fallback source-name
                // prefix appears on the second line, not the first.
                _eventLog.WriteEntry(resources.labelMethod.Replace("{0}", infoMethod) + Environment.NewLine + SetLogEntry(sourceType, infoMessage), EventLogEntryType.Information);
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Information. Log source [" + sourceType.ToString() + "] failed to write. Message: " + infoMessage);
            }
        }

        /// <summary>
        /// Method for speciying verbose log information message for the specified log source.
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
            // Written only when Information is in Level. infoNormal and infoDetailed are ignored
            // below their verbosity.
            if (HasLogLevelSpecified(LogLevel.Information))
            {
                StringBuilder informationMessage = new StringBuilder();
                informationMessage.Append(infoMinimal);
                if (_verbosity == LogVerbosity.Normal || _verbosity == LogVerbosity.Detailed)
                {
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(resources.labelAssembly.Replace("{0}", assemblyName));
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(resources.labelClass.Replace("{0}", className));
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(resources.labelMethod.Replace("{0}", methodName));
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(infoNormal);
                }
                if (_verbosity == LogVerbosity.Detailed)
                {
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(Environment.NewLine);
                    informationMessage.Append(infoDetailed);
                }
                // No newline is appended before this label, so at Minimal it directly follows
                // infoMinimal on the same line.
                informationMessage.Append(resources.labelVerbosityLevel.Replace("{0}", GetVerbosityLevelText(_verbosity)));

                try
                {
                    _eventLog.WriteEntry(SetLogEntry(sourceType, informationMessage.ToString()), EventLogEntryType.Information);
                }
                catch
                {
                    // can't write to log. possible log source registry or event log security issue.
                    throw new Exception("Failed to Log Information. Log source [" + sourceType.ToString() + "] failed to write. Message: " + infoDetailed);
                }
            }
        }

        /// <summary>
        /// Method for specifying a log warning message for a specified log source.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="warningMessage"></param>
        public void LogWarning(LogSourceTypes sourceType, string warningMessage)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, warningMessage), EventLogEntryType.Warning);

            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Warning. Log source [" + sourceType.ToString() + "] failed to write. Warning: " + warningMessage);

            }
        }

        /// <summary>
        /// Overridden method for specifying a log warning message for a specified log source with associated event id.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="warningMessage"></param>
        /// <param name="eventId"></param>
        public void LogWarning(LogSourceTypes sourceType, string warningMessage, int eventId)
        {
            try
            {
                _eventLog.WriteEntry(SetLogEntry(sourceType, warningMessage), EventLogEntryType.Warning, eventId);

            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Warning. Log source [" + sourceType.ToString() + "] failed to write. Warning: " + warningMessage);

            }
        }

        /// <summary>
        /// Overridden method for specifying a log warning message for a specified log source with method name in the description.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="warningMethod"></param>
        /// <param name="warningMessage"></param>
        public void LogWarning(LogSourceTypes sourceType, string warningMethod, string warningMessage)
        {
            try
            {
                // No Level check here. Only the four-argument warning overload consults
                // LogLevel.Warnings.
                _eventLog.WriteEntry(resources.labelMethod.Replace("{0}", warningMethod) + Environment.NewLine + SetLogEntry(sourceType, warningMessage), EventLogEntryType.Warning);
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Warning. Log source [" + sourceType.ToString() + "] failed to write. Warning: " + warningMessage);

            }
        }

        /// <summary>
        /// Overridden method for specifying a log warning message for a specified log source with associated event id and method name in the description.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="warningMethod"></param>
        /// <param name="warningMessage"></param>
        /// <param name="eventId"></param>
        public void LogWarning(LogSourceTypes sourceType, string warningMethod, string warningMessage, int eventId)
        {
            try
            {
                // The Level check is inside the try, so if Warnings is not enabled the call
                // returns without writing or throwing.
                if (HasLogLevelSpecified(LogLevel.Warnings))
                {
                    _eventLog.WriteEntry(resources.labelMethod.Replace("{0}", warningMethod) + Environment.NewLine + SetLogEntry(sourceType, warningMessage), EventLogEntryType.Warning, eventId);
                }
            }
            catch
            {
                // can't write to log. possible log source registry or event log security issue.
                throw new Exception("Failed to Log Warning. Log source [" + sourceType.ToString() + "] failed to write. Warning: " + warningMessage);

            }
        }

        /// <summary>
        /// Writes at Debug level as an Information-type entry, since the event log has no debug
        /// entry type. The assembly's load details are added at every verbosity.
        /// </summary>
        public void LogDebug(LogSourceTypes sourceType, string assemblyName, string className, string methodName, System.Reflection.Assembly assembly, string debugMinimal, string debugNormal, string debugDetailed)
        {
            if (HasLogLevelSpecified(LogLevel.Debug))
            {
                StringBuilder debugMessage = new StringBuilder();
                debugMessage.Append(debugMinimal);
                if (_verbosity == LogVerbosity.Normal || _verbosity == LogVerbosity.Detailed)
                {
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(resources.labelAssembly.Replace("{0}", assemblyName));
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(resources.labelClass.Replace("{0}", className));
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(resources.labelMethod.Replace("{0}", methodName));
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(debugNormal);
                }
                if (_verbosity == LogVerbosity.Detailed)
                {
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(Environment.NewLine);
                    debugMessage.Append(debugDetailed);
                }

                // Starts directly after the verbosity text with no separator. Code base and
                // Location are read without null checks, so the assembly must be non-null.
                debugMessage.Append("Code base: " + assembly.CodeBase);
                debugMessage.Append(Environment.NewLine);

                // EntryPoint is null for library assemblies, which is the usual case here.
                if (assembly.EntryPoint != null)
                {
                    debugMessage.Append("Entry Point: " + assembly.EntryPoint.Name);
                    debugMessage.Append(Environment.NewLine);
                }

                if (assembly.Evidence != null)
                {
                    debugMessage.Append("Evidence: " + assembly.Evidence.ToString());
                    debugMessage.Append(Environment.NewLine);
                }

                // Shows whether the assembly was loaded from the global assembly cache, which
                // matters when checking which copy was used.
                debugMessage.Append("In GAC: " + assembly.GlobalAssemblyCache.ToString());
                debugMessage.Append(Environment.NewLine);

                if (assembly.ImageRuntimeVersion != null)
                {
                    debugMessage.Append("CLR Version: " + assembly.ImageRuntimeVersion.ToString());
                    debugMessage.Append(Environment.NewLine);
                }

                debugMessage.Append("Location: " + assembly.Location);
                debugMessage.Append(Environment.NewLine);

                if (assembly.ManifestModule != null)
                {
                    debugMessage.Append("Manifest Module: " + assembly.ManifestModule.FullyQualifiedName);
                    debugMessage.Append(Environment.NewLine);
                }

                debugMessage.Append(resources.labelVerbosityLevel.Replace("{0}", GetVerbosityLevelText(_verbosity)));

                try
                {
                    _eventLog.WriteEntry(SetLogEntry(sourceType, debugMessage.ToString()), System.Diagnostics.EventLogEntryType.Information);
                }
                catch
                {
                    // can't write to log. possible log source registry or event log security issue.
                    throw new Exception("Failed to Log Bug. Log source [" + sourceType.ToString() + "] failed to write.");
                }
            }
        }

        /// <summary>
        /// Get the standard log source status message
        /// </summary>
        /// <param name="sourceTypes"></param>
        /// <returns></returns>
        public string GetSourceTypeString(LogSourceTypes sourceType)
        {
            // Maps each enum member to its localized source name. A new LogSourceTypes member also
            // needs a case here, or it is logged under the Unspecified label.
            try
            {
                switch (sourceType)
                {
                    case LogSourceTypes.K2SharePoint:
                        return resources.labelK2SharePoint;

                    case LogSourceTypes.K2SharePointAdministration:
                        return resources.labelK2SharePointAdministration;

                    case LogSourceTypes.K2SharePointWorkflowIntegration:
                        return resources.labelK2SharePointWorkflowIntegration;

                    case LogSourceTypes.K2SharePointEventsIntegration:
                        return resources.labelK2SharePointEventsIntegration;

                    case LogSourceTypes.K2SharePointWebServices:
                        return resources.labelK2SharePointWebServices;

                    case LogSourceTypes.K2SharePointProcessPortal:
                        return resources.labelK2SharePointProcessPortal;

                    case LogSourceTypes.K2SharePointManagementConsole:
                        return resources.labelK2SharePointManagementConsole;

                    case LogSourceTypes.K2SharePointSettings:
                        return resources.labelK2SharePointSettings;

                    case LogSourceTypes.K2SharePointSiteSettings:
                        return resources.labelK2SharePointSiteSettings;
                    case LogSourceTypes.K2SharePointBcsSmartObject:
                        return resources.labelK2SharePointBcsSmartObject;
                    default:
                        return resources.labelUnspecified;
                }
            }
            catch
            {
                // Reached only if reading the resource throws. A null resource value is returned
                // as null, not as this text.
                return "(None) - resource missing";
            }
        }

        /// <summary>
        /// Any value other than Normal or Detailed is reported as Minimal, which matches how the
        /// message builders treat it.
        /// </summary>
        private string GetVerbosityLevelText(LogVerbosity _verbosity)
        {
            switch (_verbosity)
            {
                case LogVerbosity.Normal:
                    return resources.labelVerbosityNormal;
                case LogVerbosity.Detailed:
                    return resources.labelVerbosityDetailed;
                default:
                    return resources.labelVerbosityMinimal;
            }
        }

        /// <summary>
        /// Determine whether the specified log level has been enabled by the user
        /// </summary>
        /// <param name="logLevel">A LogLevel type</param>
        /// <returns></returns>
        private bool HasLogLevelSpecified(LogLevel logLevel)
        {
            bool enabled = false;
            // Linear scan. An empty Level array disables every gated entry, and a null one throws
            // when iterated.
            foreach (LogLevel l in _level)
            {
                if (l.Equals(logLevel))
                {
                    enabled = true;
                    break;
                }
            }   

            return enabled;
        }

        /// <summary>
        /// Interface implementation to release the resources for garbage collection
        /// </summary>
        public void Dispose()
        {
            // Closes the event log handle. Using this instance after Dispose is not supported by
            // the shown code.
            _eventLog.Close();
            _eventLog.Dispose();
        }
    }
}
