/*
 * Holds per-logger switches keyed by logger name, each with an active flag and a minimum severity,
 * and answers whether a message at a given severity may be logged. Entries are added or replaced
 * with AddLogger, changed in place by the setters, and read by OkToLog, which checks both the flag
 * and the threshold. Lookups of unknown names yield false rather than throwing.
 */
using System.Collections.Generic;

//******************************************************************************
//
//          Class:      ApplicationLevelLogSettings
//
//******************************************************************************
namespace SourceCode.Logging {
    public class ApplicationLevelLogSettings {
        private Dictionary<string, LoggerSettings> loggers;

        public ApplicationLevelLogSettings() {
            loggers = new Dictionary<string, LoggerSettings>();
        }

        //----------------------------------------------------------------------
        public ApplicationLevelLogSettings(ApplicationLevelLogSettings applicationLevelLogSettings) {
            // The copy rebuilds each entry through AddLogger, so the new instance gets its own
            // LoggerSettings objects and later changes to either instance do not affect the other.
            loggers = new Dictionary<string, LoggerSettings>();

            foreach (KeyValuePair<string, LoggerSettings> loggerKVP in applicationLevelLogSettings.loggers) {
                this.AddLogger(loggerKVP.Value.name, loggerKVP.Value.active, loggerKVP.Value.logLevel);
            }
        }

        //----------------------------------------------------------------------
        public void AddLogger(string name, bool active, Severity logLevel) {
            LoggerSettings ls = new LoggerSettings();
            ls.name = name;
            ls.active = active;
            ls.logLevel = logLevel;
            // Assigning through the indexer replaces any existing entry with the same name, where
            // Add would throw.
            loggers[name] = ls;
        }

        //----------------------------------------------------------------------
        public void RemoveLogger(string name) {
            // Removing a missing name just returns false; the catch only swallows the exception a
            // null name raises.
            try {
                loggers.Remove(name);
            } catch {
            }
        }

        //----------------------------------------------------------------------
        public bool ContainsLogger(string name) {
            return loggers.ContainsKey(name);
        }

        //----------------------------------------------------------------------
        public void SetLoggerActive(string name, bool active) {
            if (loggers.ContainsKey(name)) {
                LoggerSettings ls = loggers[name];
                // LoggerSettings is a class, so changing the fetched reference updates the entry
                // stored in the dictionary without reassigning it; unknown names are ignored.
                ls.active = active;
            }
        }

        //----------------------------------------------------------------------
        public void SetLoggerLogLevel(string name, Severity logLevel) {
            if (loggers.ContainsKey(name)) {
                LoggerSettings ls = loggers[name];
                ls.logLevel = logLevel;
            }
        }

        //----------------------------------------------------------------------
        public bool IsLoggerActive(string name) {
            try {
                // An unknown name throws KeyNotFoundException here, which is caught so the method
                // reports false.
                LoggerSettings ls = loggers[name];
                return ls.active;
            } catch {
            }
            return false;
        }

        //----------------------------------------------------------------------
        public bool OkToLog(string name, Severity logLevel) {
            try {
                LoggerSettings ls = loggers[name];
                if (ls.active == true) {
                    // Compares the enums' underlying values: a message passes when its severity is
                    // equal to or above the logger's threshold, and inactive or unknown loggers
                    // never pass.
                    if (logLevel >= ls.logLevel) {
                        return true;
                    }
                }
            } catch {
            }
            return false;
        }

        //----------------------------------------------------------------------
        class LoggerSettings {
            public string name;
            public bool active;
            public Severity logLevel;

            public LoggerSettings() {
            }
        }
    }
}
