/*
 * Writes log rows as quoted, comma-separated fields to numbered files beside the executing
 * assembly. Every public method first tests the shared K2UserManager2.LoggingLevel flags for its
 * own level, then hands type, location, message, stack trace and any extra strings to
 * LogMessageImpl, which builds one line and appends it under a lock. Init must run once before any
 * logging, since it creates the lock object and advances the file number past files already on
 * disk; on each write GetNextFileName may move to a new file once the current one outgrows
 * LogFileSize.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace SourceCode.Security.ADManager
{
  /// <summary>
  /// Class for Logging Errors in CSV Format
  /// </summary>
  internal class ErrorFile
  {
    private static int _currentLogNumber = 1;
    /// <summary>
    /// Captured once when the class is first used, so every file written during the process carries
    /// that day's stamp.
    /// </summary>
    private static string _dateTime = DateTime.Now.ToString("yyMMdd");
    /// <summary>
    /// Rollover limit in megabytes, compared in GetNextFileName; zero or less keeps writing to one
    /// file.
    /// </summary>
    public static int LogFileSize = 0;
    private const string quoteChar = "\"";
    private const string commaQuoteChar = ", \"";
    private static string _file;
    /// <summary>
    /// Stays null until Init runs, and LogMessageImpl locks on it, so logging before Init fails.
    /// </summary>
    private static object _sync;

    /// <summary>
    /// Log Initialization
    /// </summary>
    public static void Init()
    {
      _file = GetNewFileName();
      _sync = new Object();
    }

    /// <summary>
    /// Method for logging an error
    /// </summary>
    /// <param name="location">Used to locate where error occurs</param>
    /// <param name="e">Exception to be logged to logfile</param>
    public static void Add(string location, Exception e)
    {
      // A level passes when its own bit is set in LoggingLevel or when every bit of LogLevel.All
      // is set; the same test, with its own level, guards each public method.
      if ((K2UserManager2.LoggingLevel & LogLevel.Error) == LogLevel.Error || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        // GetBaseException follows InnerException to the innermost exception, so the extra info is
        // picked up only when that innermost exception is itself an ErrorFileException.
        e = e.GetBaseException();

        string[] info = null;
        if (e is ErrorFileException)
        {
          info = (string[])((ErrorFileException)e).mInfo.ToArray();
        }

        LogMessageImpl("Error", location, e.Message, e.StackTrace, info);
      }
    }

    public static void Add(string location, string message, string stackTrace)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Error) == LogLevel.Error || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Error", location, message, stackTrace, null);
      }
    }

    public static void Add(string location, string message)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Error) == LogLevel.Error || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Error", location, message, null, null);
      }
    }

    #region Logging method
    public static void LogInfoMessage(string location, string message)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Info) == LogLevel.Info || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Info", location, message, null, null);
      }
    }

    public static void LogDebugMessage(string location, string message)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Debug) == LogLevel.Debug || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Debug", location, message, null, null);
      }
    }

    public static void LogWarningMessage(string location, string message)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Warning) == LogLevel.Warning || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Warning", location, message, null, null);
      }
    }

    public static void LogErrorMessage(string location, string message)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Error) == LogLevel.Error || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Error", location, message, null, null);
      }
    }

    public static void LogErrorMessage(string location, Exception error)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Error) == LogLevel.Error || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        LogMessageImpl("Error", location, error.Message, error.StackTrace ?? error.StackTrace, null);
      }
    }

    public static void LogErrorMessage(string location, ErrorFileException efx)
    {
      if ((K2UserManager2.LoggingLevel & LogLevel.Error) == LogLevel.Error || (K2UserManager2.LoggingLevel & LogLevel.All) == LogLevel.All)
      {
        // Logs the wrapped inner exception's message and stack trace, followed by each string
        // collected in mInfo as its own column.
        LogMessageImpl("Error", location, efx.InnerException.Message, efx.InnerException.StackTrace ?? efx.InnerException.StackTrace, efx.mInfo.ToArray() ?? efx.mInfo.ToArray());
      }
    }
    #endregion

    /// <summary>
		/// The Actually Writing to file will now take place here
		/// </summary>
		/// <param name="type">Log type (Info | Debug | Warning | Error)</param>
		/// <param name="location">Location of code posting message</param>
		/// <param name="message">Message</param>
		/// <param name="stackTrace">The Stack Trace of the Method</param>
		/// <param name="additionalInfo">Additional information to print out</param>
    
    private static void LogMessageImpl(string type, string location, string message, string stackTrace, object[] additionalInfo)
    {
      StringBuilder sb = new StringBuilder();
      lock (_sync)
      {
        try
        {
          // The file choice is remade under the lock on every write, so a rollover check and the
          // append it governs cannot interleave with another thread's.
          _file = GetNextFileName();
          sb.Append(quoteChar);
          sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss::fff"));
          sb.Append(quoteChar);
          sb.Append(commaQuoteChar);
          sb.Append(type);
          sb.Append(quoteChar);
          sb.Append(commaQuoteChar);
          sb.Append(location);
          sb.Append(quoteChar);
          // Null or empty message and stack trace columns are left out rather than written blank,
          // so rows from different callers can have different column counts; an error with only a
          // message yields four quoted fields.
          if (message != null && message.Length > 0)
          {
            sb.Append(commaQuoteChar);
            sb.Append(message);
            sb.Append(quoteChar);
          }
          if (stackTrace != null && stackTrace.Length > 0)
          {
            sb.Append(commaQuoteChar);
            sb.Append(stackTrace);
            sb.Append(quoteChar);
          }
          if (additionalInfo != null)
          {
            sb.Append(commaQuoteChar);
            sb.Append("Additional Information: ");
            sb.Append(quoteChar);
            foreach (object o in additionalInfo)
            {
              sb.Append(commaQuoteChar);
              sb.Append(o);
              sb.Append(quoteChar);
            }
          }
          sb.AppendLine();

          File.AppendAllText(_file, sb.ToString(), Encoding.UTF8);
        }

        catch (Exception e)
        {
          // A write failure is shown on the console and then passed on to the caller; the lock is
          // released as the exception leaves the block.
          Console.WriteLine("**************Error: " + e.Message);
          throw e;
        }
        finally
        {
          sb.Remove(0, sb.Length);
          sb = null;
        }
      }
    }


    /// <summary>
    /// Get the Next File Name
    /// </summary>
    /// <returns>The log file path</returns>
    private static string GetNextFileName()
    {
      FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);

      try
      {
        if (File.Exists(Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber))))
        {
          // Length / 1024 is whole kilobytes and LogFileSize * 1024 the limit in kilobytes: with
          // LogFileSize 5 the limit is 5120, so a file of 5,242,880 bytes (5120) is still used
          // while one of 5,243,904 bytes (5121) moves on to the next number not yet on disk.
          if (new FileInfo(Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber))).Length / 1024 > (LogFileSize * 1024) && LogFileSize > 0)
          {
            _currentLogNumber++;

            while (File.Exists(Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber))))
            {
              _currentLogNumber++;
            }
          }
        }
        return Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber));
      }
      catch
      {
        // If the file checks throw, the path for the current number is returned unchanged.
        return Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber));
      }
    }

    /// <summary>
    /// Get a New File Name
    /// </summary>
    /// <returns>The log file path</returns>
    private static string GetNewFileName()
    {
      FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);

      try
      {
        // Skips every numbered file already present for the stamp: with files 1 and 2 on disk and
        // the counter at 1, it ends at 3, so each Init starts a fresh file.
        while (File.Exists(Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber))))
        {
          _currentLogNumber++;
        }
        return Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber));
      }
      catch
      {
        return Path.Combine(fileInfo.Directory.FullName, string.Format("AdumError{0}_{1}.log", _dateTime, _currentLogNumber));
      }
    }
  }
}
