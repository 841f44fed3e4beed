/*
 * Routes calls from static Log methods to one registered Logging instance and optionally echoes
 * them to the console. Instantiate registers a logger only the first time; ReInstantiate replaces
 * it unconditionally. Most methods call the logger first and then WriteToConsole, which prints
 * redacted text when LogToConsole is set and the logger is not disabled. Console colors are set
 * around these calls and reset afterwards. ListLogWriter is a separate TextWriter that keeps every
 * line passed to WriteLine(string) in a list.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace SourceCode.Install.Logging
{
    public static class Log
    {
        /// <summary>
        /// Set by the first AddLogger call and never cleared here, so Instantiate accepts only the
        /// first logger.
        /// </summary>
        private static bool _instantiated;

        public static Logging Logger { get; private set; }

        ///<Summary>Gets whether or not the Log has logged any errors</Summary>
        public static bool HasLoggedError => Logger != null && Logger.HasLoggedError;

        ///<Summary>Gets whether or not the Log has logged any warnings</Summary>
        public static bool HasLoggedWarning => Logger != null && Logger.HasLoggedWarning;

        /// <summary>
        /// Only an InstallTrace has a file; any other logger, or none, gives an empty string.
        /// </summary>
        public static string LogFile
        {
            get
            {
                var installTrace = Logger as InstallTrace;
                if (installTrace != null)
                {
                    return installTrace.TraceFile;
                }

                return string.Empty;
            }
        }

        public static string LogFileName
        {
            get
            {
                var installTrace = Logger as InstallTrace;
                if (installTrace != null)
                {
                    return installTrace.TraceFileName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gates WriteDebug and also turns off redaction inside InstallTrace.Write.
        /// </summary>
        public static bool DebugLogging { get; set; }

        /// <summary>
        /// Stored on the registered logger, so with no logger this reads false and assignments are
        /// dropped; set it after Instantiate.
        /// </summary>
        public static bool LogToConsole
        {
            get => (Logger != null) && Logger.LogToConsole;
            set
            {
                if (Logger != null)
                {
                    Logger.LogToConsole = value;
                }
            }
        }

        public static void Finish()
        {
            Logger?.Finish();
        }

        public static void ReInstantiate(Logging logger)
        {
            AddLogger(logger);
        }

        public static void Instantiate(Logging logger)
        {
            if (!_instantiated)
            {
                AddLogger(logger);
            }
            else
            {
                // The notice goes to the logger that is already registered; the new logger is not
                // used.
                Write("Log already instantiated.");
            }
        }

        private static void AddLogger(Logging logger)
        {
            Logger = logger;
            _instantiated = true;
        }

        public static void Write(string msg)
        {
            Logger?.Write(msg);
            // The console echo follows the logger call and is governed by LogToConsole and
            // Disabled.
            WriteToConsole(msg);
        }

        public static void Write(string msg, params object[] messageArgs)
        {
            Logger?.Write(msg, messageArgs);
            WriteToConsole(msg, messageArgs);
        }

        /// <summary>
        /// Use for messages that are meant for users and should be highlighted.
        /// </summary>
        public static void WriteSpecial(string msg)
        {
            Console.ForegroundColor = ConsoleColor.Magenta;
            Logger?.WriteSpecial(msg);
            WriteToConsole(msg);
            // Resets the console color to its default, not to the color in effect before the call.
            Console.ResetColor();
        }

        /// <summary>
        /// Use for messages that are meant for users and should be highlighted.
        /// </summary>
        public static void WriteSpecial(string msg, params object[] messageArgs)
        {
            Console.ForegroundColor = ConsoleColor.Magenta;
            Logger?.WriteSpecial(msg, messageArgs);
            WriteToConsole(msg, messageArgs);
            Console.ResetColor();
        }

        public static void WriteImportant(string msg, ConsoleColor color = ConsoleColor.Gray)
        {
            Console.ForegroundColor = color;
            // No WriteToConsole call here; any console output comes from the logger itself, and
            // ConsoleLogger sets its own cyan color.
            Logger?.WriteImportant(msg);
            Console.ResetColor();
        }

        public static void WriteImportant(string msg, ConsoleColor color = ConsoleColor.Gray, params object[] messageArgs)
        {
            Console.ForegroundColor = color;
            Logger?.WriteImportant(msg, messageArgs);
            Console.ResetColor();
        }

        public static void WriteError(string msg, params object[] messageArgs)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            // Written to standard error on every call, independent of LogToConsole and Disabled,
            // and formatted with string.Format directly rather than FormatMessage.
            Console.Error.WriteLine(messageArgs?.Length > 0 ? string.Format(msg, messageArgs) : msg);
            Logger?.WriteError(msg, messageArgs);
            Console.ResetColor();
        }

        public static void WriteIndent(string msg)
        {
            Logger?.WriteIndent(msg);
            WriteToConsole(msg);
        }

        public static void WriteIndent(string msg, params object[] messageArgs)
        {
            Logger?.WriteIndent(msg, messageArgs);
            WriteToConsole(msg, messageArgs);
        }

        public static void WriteUnindent(string msg)
        {
            Logger?.WriteUnindent(msg);
            WriteToConsole(msg);
        }

        public static void WriteUnindent(string msg, params object[] messageArgs)
        {
            Logger?.WriteUnindent(msg, messageArgs);
            WriteToConsole(msg, messageArgs);
        }

        public static void WriteWarning(string msg, params object[] messageArgs)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Logger?.WriteWarning(msg, messageArgs);
            WriteToConsole(msg, messageArgs);
            Console.ResetColor();
        }

        public static void WriteDebug(string msg, params object[] messageArgs)
        {
            // Debug messages are dropped entirely, including the logger call, unless DebugLogging
            // is set.
            if (!DebugLogging)
            {
                return;
            }

            Console.ForegroundColor = ConsoleColor.White;
            Logger?.WriteDebug(msg, messageArgs);
            WriteToConsole(msg, messageArgs);

            Console.ResetColor();
        }

        /// <summary>
        /// When called through a single-argument overload, messageArgs is an empty array, so Length
        /// is zero and the text prints without string.Format.
        /// </summary>
        static void WriteToConsole(string msg, params object[] messageArgs)
        {
            // With no logger this check passes, but LogToConsole then reads false, so nothing
            // prints.
            if (Logger?.Disabled ?? false)
            {
                return;
            }

            if (LogToConsole)
            {
                Console.WriteLine(RedactionStore.RedactMessage(messageArgs.Length > 0 ? string.Format(msg, messageArgs) : msg));
            }
        }
    }

    /// <summary>
    /// Of the TextWriter members, only WriteLine(string) is overridden; each line goes into FullLog
    /// and LastMessage.
    /// </summary>
    public class ListLogWriter : TextWriter
    {
        public string LastMessage { get; set; }
        public List<string> FullLog { get; set; }
        public ListLogWriter()
        {
            FullLog = new List<string>();
        }

        public override void WriteLine(string value)
        {
            LastMessage = value;
            FullLog.Add(value);
        }

        public override Encoding Encoding => Encoding.Unicode;
    }
}
