/*
 * Keeps install-wide settings as static members: timeouts in seconds with millisecond forms
 * computed on each read, retry defaults, stop-on-failure switches, and two toggles that also reach
 * the logger when set.
 */
using System.IO;
using System.Reflection;
using SourceCode.Install.Logging;


namespace SourceCode.Install
{
  public static class Settings
  {
    /// <summary>
    /// The default of 7200 seconds is two hours.
    /// </summary>
    public static int VeryLongProcessTimeoutInSeconds { get; set; } = 7200;

    public static int ShortProcessTimeOutInSeconds { get; set; } = 60;
    public static int LongProcessTimeOutInSeconds { get; set; } = 300;

    public static bool ReleaseLocks { get; set; } = false;

    private static bool _diagnosticMode;
    public static bool DiagnosticMode
    {
      get => _diagnosticMode;
      set
      {
        // Debug logging is set to the same value, so both switch together.
        _diagnosticMode = value;
        Log.DebugLogging = value;
      }
    }

    /// <summary>
    /// Computed on each read, so changing the seconds value takes effect here at once; 60 seconds
    /// gives 60000.
    /// </summary>
    public static int ShortProcessTimeOutInMilliseconds { get { return ShortProcessTimeOutInSeconds * 1000; } }
    public static int LongProcessTimeOutInMilliseconds { get { return LongProcessTimeOutInSeconds * 1000; } }
    public static int VeryLongProcessTimeoutInMiliseconds { get { return VeryLongProcessTimeoutInSeconds * 1000; } }

    public static string TempDir { get; set; }
    /// <summary>
    /// Set once on the class's first use, to the folder holding the executing assembly.
    /// </summary>
    public static string PatchLoadDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    public const int DefaultRetryCount = 5;
    public const int DefaultRetryDelay = 5000; // in milliseconds

    private static bool _retryableExecutionEnabled = true;

    public static bool RetryableExecutionEnabled
    {
      get => _retryableExecutionEnabled;
      set
      {
        _retryableExecutionEnabled = value;
        // Logged on every assignment, even when the value does not change.
        Log.Write($"RetryableExecutionEnabled changed to: '{_retryableExecutionEnabled}'");
      }
    }

    public static bool BreakOnFailure { get; set; }

    /// <summary>
    /// A failed install target stops the install.
    /// </summary>
    public static bool BreakOnError { get; set; }

    /// <summary>
    /// A failed critical install target stops the install.
    /// </summary>
    public static bool BreakOnCritical { get; set; } = true;

    public static bool ForceLoadDialogs { get; set; }

    /// <summary>
    /// Components load without their dependencies.
    /// </summary>
    public static bool NoDependency { get; set; }
  }
}
