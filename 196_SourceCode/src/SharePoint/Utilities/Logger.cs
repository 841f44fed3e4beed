using SourceCode.Security.UI.LicensingUI;
using System;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace SourceCode.SharePoint.Utilities
{
    public class Logger : IDisposable
    {
        private EventLog _eventLog;
        private LogVerbosity _verbosity;
        private LogLevel[] _level = new LogLevel[] { LogLevel.Information };

        public Logger() { _eventLog = new EventLog(); }

        /// <summary>
        /// This method is used to generate a new Event Log source, based on the LogSourceTypes enum in the Install project.
        /// </summary>
        public void CreateEventLogSources()
        {
            // Go through all enum entries
            foreach (string sourceType in Enum.GetNames(typeof(LogSourceTypes)))
            {
                // Get the resource key for this source type
                string key = "label" + sourceType;

                // The source name is localized, so the name that gets registered depends on the
                // current UI culture.
                string resourceString = SourceCode.Install.Common.Properties.resources.ResourceManager.GetString(key, Thread.CurrentThread.CurrentUICulture);
                // If the return is empty, throw an exception.
                if (resourceString == null)
                {
                    // The message is written through the static method because the source list is
                    // incomplete at this point.
                    EventLog.WriteEntry("Application", "The resource key for the event log source could not be found in the resource file. Cannot continue creating event log sources.");
                    throw new Exception("The resource key for the event log source could not be found in the resource file. Cannot continue creating event log sources.");
                }
                // Now, if that
                // source does not exist, create it, otherwise, don't bother
                if (!EventLog.SourceExists(resourceString))
                {
                    // Creating an event source needs administrative rights, and a new source may
                    // not be usable until the log is reopened.
                    EventLog.CreateEventSource(resourceString, "Application");
                }
            }
        }

        public void Dispose() { this._eventLog.Close(); this._eventLog.Dispose(); }
    }
}
