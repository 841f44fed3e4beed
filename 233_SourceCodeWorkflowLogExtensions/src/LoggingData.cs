/*
 * Carries one log entry's values, built by Extensions.LogMessage and read back to format trace
 * text. The constructor copies each argument into a getter-only property, so the fields are fixed
 * after construction except the mutable Variables list. The nested CodeLocation struct names the
 * class, method and optional line that produced the entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Workflow.LogExtensions
{
    class LoggingData
    {
        #region Constructors
        public LoggingData(int processInstanceID, DateTime dateTime, CodeLocation location, LogType logType, string message, string stackTrace, int threadID, TraceLevel traceLevel)
        {
            ProcessInstanceID = processInstanceID;
            DateTime = dateTime;
            Location = location;
            LogType = logType;
            Message = message;
            StackTrace = stackTrace;
            ThreadID = threadID;
            TraceLevel = traceLevel;
        }
        #endregion

        #region Type Declarations
        public struct CodeLocation
        {
            #region Constructors
            /// <summary>
            /// The line number defaults to 0 when the caller omits it.
            /// </summary>
            public CodeLocation(string className, string methodName, int line = 0)
            {
                ClassName = className;
                MethodName = methodName;
                Line = line;
            }
            #endregion
            public string ClassName { get; }
            public int Line { get; }
            public string MethodName { get; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Starts as an empty list and can be replaced through its public setter.
        /// </summary>
        public List<KeyValuePair<string, string>> Variables { get; set; } = new List<KeyValuePair<string, string>>();
        
        public DateTime DateTime { get; }

        public CodeLocation Location { get; }
                
        /// <summary>
        /// The private setter is assigned only in the constructor shown.
        /// </summary>
        public int ProcessInstanceID { get; private set; }

        public LogType LogType { get; }
        
        public string Message { get; }

        public string StackTrace { get; }

        public int ThreadID { get; }

        public TraceLevel TraceLevel { get; }
        #endregion
    }
}
