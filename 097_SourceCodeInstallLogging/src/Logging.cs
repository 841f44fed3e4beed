using System.Collections.Generic;
using System.Linq;
using System;

namespace SourceCode.Install.Logging
{
    /// <summary>
    /// Base for all loggers. MarshalByRefObject lets one logger instance be used across application
    /// domains by reference.
    /// </summary>
    public abstract class Logging : MarshalByRefObject
    {
        public bool Instantiated;

        /// <summary>
        /// The list of errors logged, if the log has been instantiated
        /// </summary>
		public readonly List<string> LoggedErrors = new List<string>();

        /// <summary>
        /// The list of warnings logged, if the log has been instantiated
        /// </summary>
		public readonly List<string> LoggedWarnings = new List<string>();

        public bool LogToConsole = false;

        ///<Summary>Gets whether or not this log has logged an error</Summary>
		public bool HasLoggedError => LoggedErrors.Count > 0;

        ///<Summary>Gets whether or not this log has logged a warning</Summary>
		public bool HasLoggedWarning => LoggedWarnings.Count > 0;

        public bool Disabled { get; set; }

        public string NameTemplate;

        ///<Summary> The last message written to the log </Summary>
        public string LastMessage;

        public delegate void MessageLogged(string message);

        ///<Summary> Fires when a message is logged, passing that message as the param </Summary>
        public abstract event MessageLogged OnMessageLogged;

        public abstract void Finish();
        public abstract void Write(string msg);
        public abstract void Write(string msg, params object[] messageArgs);
        public abstract void WriteSpecial(string msg);
        public abstract void WriteSpecial(string msg, params object[] messageArgs);
        public abstract void WriteImportant(string msg);
        public abstract void WriteImportant(string msg, params object[] messageArgs);
        public abstract void WriteError(string msg, params object[] messageArgs);
        public abstract void WriteIndent(string msg);
        public abstract void WriteIndent(string msg, params object[] messageArgs);
        public abstract void WriteUnindent(string msg);
        public abstract void WriteUnindent(string msg, params object[] messageArgs);
        public abstract void WriteWarning(string msg, params object[] messageArgs);
        public abstract void WriteDebug(string msg, params object[] messageArgs);

        /// <summary>
        /// Never throws: a bad format string falls back to appending the args, and any other
        /// failure is appended to the message.
        /// </summary>
        public string FormatMessage(string msg, params object[] messageArgs)
        {
            try
            {
                for (int i = 0; i < messageArgs.Length; i++)
                {
                    // Null args are replaced in the caller's array, so the same array reused later
                    // already holds "NULL".
                    if (messageArgs[i] == null)
                    {
                        // This goes through the concrete Write, so it is logged before the message
                        // being formatted.
                        Write("Null param received");
                        messageArgs[i] = "NULL";
                    }
                }

                if (messageArgs.Length > 0)
                {
                    try
                    {
                        msg = string.Format(msg, messageArgs);
                    }
                    catch
                    {
                        // With args "a" and 5 this appends ". Args: , a, 5"; the seed is empty, so
                        // a leading comma is kept.
                        msg = msg + ". Args: " + messageArgs.Aggregate("",
                        (current, next) =>
                            current + ", " +
                            ((next != null) ? next.ToString() : "NULL"));
                    }
                }
            }
            catch (Exception ex)
            {
                msg += $". FormatMessage threw an exception: {ex.Message}";
            }

            return msg;
        }
    }
}
