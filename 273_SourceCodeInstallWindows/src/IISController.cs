using Microsoft.Win32;
using SourceCode.Install.Logging;
using System;
using System.Diagnostics;

namespace SourceCode.Install.Windows
{
  /// <summary>
  /// Provides a mechanism to control the IIS service.
  /// </summary>
  public static class IISController
  {
    /// <summary>
    /// Returns the IIS version installed on the server.
    /// </summary>
    /// <returns></returns>
    public static Version GetIisVersion()
    {
      using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
      {
        if (key != null)
        {
          // The cast assumes the values are stored as DWORDs; the -1 default marks a missing
          // value.
          int majorVersion = (int)key.GetValue("MajorVersion", -1);
          int minorVersion = (int)key.GetValue("MinorVersion", -1);

          if (majorVersion != -1 && minorVersion != -1)
          {
            return new Version(majorVersion, minorVersion);
          }
        }
        // 0.0 means IIS is not installed or its version values are incomplete, so callers can
        // compare it against a minimum version.
        return new Version(0, 0);
      }
    }

    #region IIS Reset

    /// <summary>
    /// Reset the IIS service.
    /// </summary>
    public static void Reset()
    {
      ExecuteIIS(IISAction.Reset);
    }

    /// <summary>
    /// Start the IIS service.
    /// </summary>
    public static void Start()
    {
      ExecuteIIS(IISAction.Start);
    }

    /// <summary>
    /// Stop the IIS service.
    /// </summary>
    public static void Stop()
    {
      ExecuteIIS(IISAction.Stop);
    }

    /// <summary>
    /// Performs an action against the IIS service.
    /// </summary>
    /// <param name="action">An <see cref="IISAction"/> enum, specifies the action to perform on the IIS service.</param>
    public static void ExecuteIIS(IISAction action)
    {
      Log.WriteIndent("Start ExecuteIIS");
      try
      {
        Process p = new Process();
        p.StartInfo.FileName = "iisreset";
        // Reset sets no arguments, so iisreset runs with none, which performs a full restart.
        switch (action)
        {
          case IISAction.Start:
            p.StartInfo.Arguments = "/START";
            break;
          case IISAction.Stop:
            p.StartInfo.Arguments = "/STOP";
            break;
        }

        p.StartInfo.CreateNoWindow = true;
        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        p.StartInfo.UseShellExecute = false;

        Log.Write("IIS Action: {0}", action);

        // Waits up to 300000 ms, which is five minutes.
        StartProcessAndWait(p, 300000);

      }
      catch (Exception ex)
      {
        // Failures are only logged as warnings and never rethrown, so setup carries on even if IIS
        // did not change state.
        Log.WriteWarning("Error doing IISReset: {0}", ex.ToString());
      }
      Log.WriteUnindent("End ExecuteIIS");
    }

    private static int StartProcessAndWait(Process p, int timeout)
    {
      try
      {
        Log.Write("Timeout time: {0}", timeout);
        p.Start();

        // The result of WaitForExit is ignored; if the timeout elapses, reading ExitCode below
        // throws because the process is still running, and the catch then returns 1.
        p.WaitForExit(timeout);
        Log.Write("Exit code: {0}", p.ExitCode);
        return p.ExitCode;
      }
      catch (Exception ex)
      {
        Log.Write("IIS Reset execute failed: {0}", ex.ToString());
      }

      // 1 is returned both for a failed start and for a timeout.
      return 1;

    }

    #endregion
  }
}
