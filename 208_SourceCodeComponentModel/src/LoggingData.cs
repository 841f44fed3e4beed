/*
 * Immutable record of one log entry: time, code location, message, session, source, stack trace,
 * thread and trace level are all fixed by the constructor. Variables stays an open list of
 * name-value pairs that can be attached afterwards.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
    public class LoggingData
    {
        public struct CodeLocation
        {
            /// <summary>
            /// Line is optional and stays 0 when the caller has no line number.
            /// </summary>
            public CodeLocation(string className, string methodName, int line = 0)
            {
                ClassName = className;
                MethodName = methodName;
                Line = line;
            }

            public string ClassName { get; }
            public int Line { get; }
            public string MethodName { get; }
        }

        public struct Variable
        {
            public Variable(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }
            public string Value { get; }
        }

        public enum LogSource { Client, Server, PackageAndDeploy, Deployment }
        public enum Operation { General, Compare, Validate, Deploy, Package, Null }

        /// <summary>
        /// Every value is stored as given, with no null checks.
        /// </summary>
        public LoggingData(DateTime dateTime, CodeLocation location, string message, string sessionName, LogSource source, string stackTrace, int threadID, System.Diagnostics.TraceLevel traceLevel)
        {
            DateTime = dateTime;
            Location = location;
            Message = message;
            SessionName = sessionName;
            Source = source;
            StackTrace = stackTrace;
            ThreadID = threadID;
            TraceLevel = traceLevel;
        }

        public DateTime DateTime { get; }
        public CodeLocation Location { get; }
        public string Message { get; }
        public string SessionName { get; }
        public LogSource Source { get; }
        public string StackTrace { get; }
        public int ThreadID { get; }
        public System.Diagnostics.TraceLevel TraceLevel { get; }

        /// <summary>
        /// Starts empty for each instance; unlike the other members, both the list and the property
        /// itself can be changed after construction.
        /// </summary>
        public List<Variable> Variables { get; set; } = new List<Variable>();
    }
}
