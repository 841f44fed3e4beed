using SourceCode.Install.Logging;
using SourceCode.Install.Windows.InstallChecking;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SourceCode.Install.Windows
{
  /// <summary>
  /// Resets the CALRELIO toolbox in Visual Studio 2013 and 2015 by clearing the per-user cache,
  /// raising the package's Default Items counter and rerunning devenv /setup.
  /// </summary>
  public static class VisualStudioToolbox
  {
    /// <summary>
    /// The force flags run a reset even when no matching product is found. Failures are only
    /// logged, so this always returns true.
    /// </summary>
    public static bool ResetToolBoxes(bool force2013 = false, bool force2015 = false)
    {
      Log.WriteIndent("Start Reset Toolboxes.");
      Log.Write(String.Format("force2013: {0}", force2013));
      Log.Write(String.Format("force2015: {0}", force2015));

      // The cache is cleared first so the installed-product checks below see the current state
      // rather than an earlier lookup.
      InstallCheckingService.ClearCache();

      if (InstallCheckingService.IsProductInstalledfromNamePart("CALRELIO for Visual Studio 2013") || force2013)
      {
        Log.Write("Visual Studio 2013 installed");
        ResetToolBoxVs2013();
        ResetStudioVs2013();
      }

      if (InstallCheckingService.IsProductInstalledfromNamePart("CALRELIO for Visual Studio 2015") || force2015)
      {
        Log.Write("Visual Studio 2015 installed");
        ResetToolBoxVs2015();
        ResetStudioVs2015();
      }
      Log.WriteUnindent("End Reset Toolboxes");
      return true;
    }

    /// <summary>
    /// Tries to reset the Visual Studio toolbox items.
    /// </summary>
    public static void ResetToolBoxOnPath(string registryKey)
    {
      // Open the 32bit registry key.
      string registryPath = registryKey;

      // the next line opens the CALRELIO Designer Package subkey with write permissions.
      Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath, true);

      // Default items is an int value. so we have to convert it to an Int32.
      Int32 defaultItems = Convert.ToInt32(subkey.GetValue("Default Items"));
      // A missing value converts to 0, so the counter then starts at 1. A missing key makes subkey
      // null, and the exception leads the caller to the Wow6432Node path.
      Log.Write("Current value: " + defaultItems.ToString());

      // Add 1 to the value.
      defaultItems++;

      // the next line set the Default items to a new value.
      subkey.SetValue("Default Items", defaultItems.ToString(), subkey.GetValueKind("Default Items"));
      // close the registry key.
      subkey.Close();
      Log.Write("Closed key " + registryKey);

      // reopen the key so we can check the new value
      Log.Write("Reopened key " + registryKey);
      // Reopening reads back what was actually stored, so the log shows the value after the write,
      // not the local copy.
      subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath, true);

      // Default items is an int value. so we have to convert it to an Int32.
      defaultItems = Convert.ToInt32(subkey.GetValue("Default Items"));
      Log.Write("New value: " + defaultItems);
      // close the registry key.
      subkey.Close();
      Log.Write("Closed key " + registryKey + " again.");
      Log.Write("Visual Studio toolbox reset");
      Log.Write("Visual Studio toolbox registry key: " + registryPath);
    }

    /// <summary>
    /// Reset the Visual Studio 2015 toolbox items.
    /// </summary>
    public static void ResetToolBoxVs2015()
    {
      ClearToolboxCache("14.0");
      string registryPath = string.Empty;
      try
      {
        // The native path is tried first. Any exception, including a missing key, falls through to
        // the Wow6432Node copy of the same package key.
        ResetToolBoxOnPath("SOFTWARE\\Microsoft\\VisualStudio\\14.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox");
      }
      catch (Exception ex)
      {
        Log.Write("Failed to reset Visual Studio 2015 Toolbox on 32-bit registry key: " + ex.Message + ". Registry path: " + registryPath);
        Log.Write("Trying to reset Visual Studio 2015 Toolbox on Wow6432Node...");
        try
        {
          ResetToolBoxOnPath("SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\14.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox");
        }
        catch
        {
          // ex is the first failure, so this line repeats the native-path error, not the
          // Wow6432Node one. registryPath is never assigned and logs as empty.
          Log.Write("Failed to reset Visual Studio 2015 Toolbox on Wow6432Node: " + ex.Message + ". Registry path: " + registryPath);


          Log.Write("Could not reset the Visual Studio 2015 Toolbox. You can manually reset the toolbox in Visual Studio.");
        }
      }
    }

    /// <summary>
    /// Reset the Visual Studio 2015.
    /// </summary>
    public static void ResetStudioVs2015()
    {
      // path to devenv.exe
      string devenvFilePath = Path.Combine(DefaultFolderPaths.GetIDE14path(), "devenv.exe");

      // Do not continue if the devenv.exe. file could not be found.
      if (!File.Exists(devenvFilePath))
      {
        Log.Write("Could not reset Visual Studio 2015. Please manually reset Visual Studio 2015 using the /setup flag for devenv.exe. File not found: " + devenvFilePath);
        return;
      }

      // Execute the reset command.
      try
      {
        // Create an process to execute the devenv.exe command
        Process p = new Process { StartInfo = { FileName = devenvFilePath, WorkingDirectory = DefaultFolderPaths.GetIDE14path(), Arguments = "/setup" } };
        // start the process
        p.Start();

        // wait a maximum of 5 minutes (300sec)
        int i = 0;
        // The minutes are not zero-padded, so 9:05 logs as "9:5".
        Log.Write("Applying Visual Studio 2015 settings " + DateTime.Now.Hour + ":" + DateTime.Now.Minute.ToString());
        Log.Write("Applying Visual Studio 2015 settings", i, 300);
        // Polls once a second for at most 300 iterations, about five minutes. On timeout devenv
        // keeps running and the method returns without killing it.
        while ((i < 300) && !p.HasExited)
        {
          Log.Write("Applying Visual Studio 2015 settings", i, 300);
          Thread.Sleep(1000);
          i++;
        }
        // Reports 300 of 300 even when devenv exited early.
        Log.Write("Applying Visual Studio 2015 settings", 300, 300);
        Log.Write("Finished applying Visual Studio 2015 settings " + DateTime.Now.Hour + ":" + DateTime.Now.Minute.ToString());
      }
      catch (Exception ex)
      {
        Log.Write("Could not reset Visual Studio 2015. Please manually reset Visual Studio 2015 using the /setup flag for devenv.exe. Exception: " + ex.Message);
      }
    }

    /// <summary>
    /// Reset the Visual Studio 2013 toolbox items.
    /// </summary>
    public static void ResetToolBoxVs2013()
    {
      ClearToolboxCache("12.0");
      string registryPath = string.Empty;
      try
      {
        ResetToolBoxOnPath("SOFTWARE\\Microsoft\\VisualStudio\\12.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox");
      }
      catch (Exception ex)
      {
        Log.Write("Failed to reset Visual Studio 2013 Toolbox on 32-bit registry key: " + ex.Message + ". Registry path: " + registryPath);
        Log.Write("Trying to reset Visual Studio 2013 Toolbox on Wow6432Node...");
        try
        {
          ResetToolBoxOnPath("SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\12.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox");
        }
        catch
        {
          Log.Write("Failed to reset Visual Studio 2013 Toolbox on Wow6432Node: " + ex.Message + ". Registry path: " + registryPath);


          Log.Write("Could not reset the Visual Studio 2013 Toolbox. You can manually reset the toolbox in Visual Studio.");
        }
      }
    }

    /// <summary>
    /// Deletes toolbox.tbd and toolboxIndex.tbd under the current user's local Visual Studio folder
    /// for the given version, for example "14.0". Any error is logged and swallowed, so the
    /// registry reset still runs.
    /// </summary>
    private static void ClearToolboxCache(string version)
    {
      Log.WriteIndent("Start ClearToolboxCache");
      try
      {
        string vsAppDataPath = Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), @"AppData\Local\Microsoft\VisualStudio\" + version);
        if (Directory.Exists(vsAppDataPath))
        {
          Log.Write("Found toolbox directory");
          string[] possibleFiles = {
                        Path.Combine(vsAppDataPath, "toolbox.tbd"),
                        Path.Combine(vsAppDataPath, "toolboxIndex.tbd")
                    };
          foreach (string fileName in possibleFiles)
          {
            // This is logged for both names even when the file does not exist. Deletion only
            // happens inside the check.
            Log.Write("Delete file: {0}", fileName);
            if (File.Exists(fileName))
            {
              Log.Write("File found, deleting.");
              File.Delete(fileName);
            }
          }
        }
        else
        {
          Log.Write("Could not find toolbox cache directory.");
        }
      }
      catch (Exception ex)
      {
        Log.Write("Could not clear cache: {0}", ex.ToString());
      }
      Log.WriteUnindent("End ClearToolboxCache");
    }

    /// <summary>
    /// Reset the Visual Studio 2013.
    /// </summary>
    public static void ResetStudioVs2013()
    {
      // path to devenv.exe
      string devenvFilePath = Path.Combine(DefaultFolderPaths.GetIDE13path(), "devenv.exe");

      // Do not continue if the devenv.exe. file could not be found.
      if (!File.Exists(devenvFilePath))
      {
        Log.Write("Could not reset Visual Studio 2013. Please manually reset Visual Studio 2013 using the /setup flag for devenv.exe. File not found: " + devenvFilePath);
        return;
      }

      // Execute the reset command.
      try
      {
        // Create an process to execute the devenv.exe command
        Process p = new Process();
        p.StartInfo.FileName = devenvFilePath;
        p.StartInfo.WorkingDirectory = DefaultFolderPaths.GetIDE13path();
        p.StartInfo.Arguments = "/setup";
        // start the process
        p.Start();

        // wait a maximum of 5 minutes (300sec)
        int i = 0;
        Log.Write("Applying Visual Studio 2013 settings " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString());
        Log.Write("Applying Visual Studio 2013 settings", i, 300);
        // Same five-minute cap as the 2015 reset. The process is left running when the cap is hit.
        while ((i < 300) && !p.HasExited)
        {
          Log.Write("Applying Visual Studio 2013 settings", i, 300);
          Thread.Sleep(1000);
          i++;
        }
        Log.Write("Applying Visual Studio 2013 settings", 300, 300);
        Log.Write("Finished applying Visual Studio 2013 settings " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString());
      }
      catch (Exception ex)
      {
        Log.Write("Could not reset Visual Studio 2013. Please manually reset Visual Studio 2013 using the /setup flag for devenv.exe. Exception: " + ex.Message);
      }
    }
  }
}
