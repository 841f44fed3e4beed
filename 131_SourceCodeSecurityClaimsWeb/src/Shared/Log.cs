/*
 * Writes formatted log messages to the trace listeners as one comma-separated line and, for every
 * level but Debug, also to the Windows Event Log. The static constructor decides once, by a test
 * write, whether the Event Log can be used. Both full Message overloads then turn the parameters
 * into strings with ConvertToStrings, fill in the message, build the trace line from _logFormat
 * and map the level through parseLogLevel for the Event Log entry.
 */
using System;
using System.Diagnostics;
using System.Security;

namespace SourceCode.Security.Claims.Web.Shared
{
  /// <summary>
  /// Used to log messages to the Event Log
  /// </summary>
  /// <seealso cref="EventLog"/>
  internal static class Log
  {
    /// <summary>
    /// The declared order matters because _levelNames is indexed by the numeric value, so Debug is
    /// 0 and Error is 3.
    /// </summary>
    public enum Level
    {
      /// <summary>
      /// Debug level logging.  Will not be logged to Event Log.
      /// </summary>
      Debug,
      /// <summary>
      /// Information level logging.  Will be logged as Information in Event Log.
      /// </summary>
      Info,
      /// <summary>
      /// Warning level logging.  Will be logged as Warning in Event Log.
      /// </summary>
      Warning,
      /// <summary>
      /// Error level logging.  Will be logged as Error in Event Log.
      /// </summary>
      Error
    }

    /// <summary>
    /// Enum.GetNames returns names in value order, so Level.Warning (2) yields "Warning" for the
    /// trace line.
    /// </summary>
    private static string[] _levelNames = Enum.GetNames(typeof(Level));

    static Log()
    {
      // The assembly's simple name doubles as the Event Log source name for every entry written
      // here.
      DefaultEventSourceName = typeof(Log).Assembly.GetName().Name;
      // The startup write acts as a probe: if it throws for any reason, Event Log output is turned
      // off for the process instead of failing on each later call.
      try
      {
        EventLog.WriteEntry(DefaultEventSourceName, "Starting Logger");
        EventLogEnabled = true;
      }
      catch 
      {
        EventLogEnabled = false;
      }
    }

    public static bool EventLogEnabled
    {
      get;
      set;
    }

    public static string DefaultEventSourceName
    {
      get;
      set;
    }

    public static bool FileLogEnabled
    {
      get;
      set;
    }

    public static string FileLogPath
    {
      get;
      set;
    }

    private static string _logFormat = "{0},{1},{2},{3},{4}";
    private static bool _includeStackTrace = false;

    public static void Message(Level level, string category, string message, params object[] parameters)
    {
      string[] data = ConvertToStrings(parameters);
      // A null parameter array becomes an empty one, so a message with no placeholders still
      // formats; a message with "{0}" and no arguments would throw FormatException.
      string log = String.Format(message, data ?? new string[0]);
      string stack = string.Empty;
      if (_includeStackTrace)
      {
        // StackTrace(1) skips the frame of Message itself, and the newlines are replaced so the
        // trace entry stays on a single line.
        stack = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\");
      }

      // For Level.Warning, category "Auth" and message "User {0} failed {1}" with "x" and 3, the
      // line reads "<round-trip timestamp>,Warning,Auth,User x failed 3," with an empty stack
      // column.
      System.Diagnostics.Trace.WriteLine(
        String.Format(_logFormat,
          DateTime.Now.ToString("o"),
          _levelNames[(int)level],
          category,
          log,
          stack)
          , category);

      if (EventLogEnabled)
      {
        // Debug messages only ever reach the trace listeners.
        if (level != Level.Debug)
        {
          EventLog.WriteEntry(DefaultEventSourceName, category + ": " + log, parseLogLevel(level));
        }
      }
    }

    public static void Message(Level level, bool includeStackTrace, string category, string message, params object[] parameters)
    {
      Message(null, level, includeStackTrace, category, message, parameters);
    }

    public static void Message(string source, Level level, bool includeStackTrace, string category, string message, params object[] parameters)
    {
      string[] data = ConvertToStrings(parameters);
      string log = String.Format(message, data ?? new string[0]);
      string stack = string.Empty;
      if (includeStackTrace)
      {
        stack = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\n");
      }

      System.Diagnostics.Trace.WriteLine(
        String.Format(_logFormat,
          DateTime.Now.ToString("o"),
          _levelNames[(int)level],
          category,
          log,
          stack)
          , category);

      if (EventLogEnabled)
      {
        if (level != Level.Debug)
        {
          EventLog.WriteEntry(DefaultEventSourceName, category + ": " + log, parseLogLevel(level));
        }
      }

    }

    /// <summary>
    /// Returns null for a null array, not an empty one; null elements become the text "null" and
    /// other objects use their ToString.
    /// </summary>
    public static string[] ConvertToStrings(object[] arguments)
    {
      if (arguments == null)
      {
        return null;
      }
      string[] values = new string[arguments.Length];
      for (int i = 0; i < arguments.Length; i++)
      {
        if (arguments[i] == null)
        {
          values[i] = "null";
        }
        else if (arguments[i] is string)
        {
          values[i] = (string)arguments[i];
        }
        else
        {
          values[i] = arguments[i].ToString();
        }
      }
      return values;
    }

    /// <summary>
    /// Info and any value not listed map to Information.
    /// </summary>
    private static EventLogEntryType parseLogLevel(Level level)
    {
      switch (level)
      {
        case Level.Error:
          return EventLogEntryType.Error;
        case Level.Warning:
          return EventLogEntryType.Warning;
        case Level.Info:
        default:
          return EventLogEntryType.Information;
      }
    }
  }
}
