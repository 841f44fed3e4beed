using SourceCode.Install.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Windows
{
  /// <summary>
  /// Utility class to call the installutil.exe.
  /// </summary>
  public static class InstallUtility
  {
    /// <summary>
    /// Defines the action the execute on the component.
    /// </summary>
    public enum Action
    {
      /// <summary>
      /// Install the component.
      /// </summary>
      Install = 0,
      /// <summary>
      /// Uninstall the component.
      /// </summary>
      Uninstall = 1,
      /// <summary>
      /// Register the component as a service.
      /// </summary>
      RegisterService = 2,
      /// <summary>
      /// Unregister the component as a service.
      /// </summary>
      UnregisterService = 3,
    }

    private static bool RunUtil(string assemblyPath, Action action)
    {
      Log.WriteIndent("Start Run InstallUtil");
      Log.Write("Assembly: {0}", assemblyPath);

      // Uses installutil from the directory of the runtime this process is running on, so its
      // bitness and version follow the host process.
      string runtimeDir = RuntimeEnvironment.GetRuntimeDirectory();
      string installUtilPath = Path.Combine(runtimeDir, @"installutil.exe");

      // Every action sets its own arguments in the switch below; this default is "-i" with no
      // assembly path.
      string installUtilArgs = "-i";
      // 6000 ms, which is six seconds, passed to ProcessWrapper as its Timeout.
      int timeout = 6000;

      Log.Write("Using InstallUtil: {0}", installUtilPath);

      switch (action)
      {
        case Action.Install:
        case Action.RegisterService:
          // The path is quoted so that paths containing spaces reach installutil as a single
          // argument.
          installUtilArgs = string.Format("-i \"{0}\"", assemblyPath);
          break;
        case Action.Uninstall:
        case Action.UnregisterService:
          installUtilArgs = string.Format("-u \"{0}\"", assemblyPath);
          break;
      }

      bool result;

      try
      {
        var proc = new ProcessWrapper
        {
          ProcessFilename = installUtilPath,
          Arguments = installUtilArgs,
          WorkingDirectory = Path.GetDirectoryName(installUtilPath),
          Timeout = timeout
        };

        result = proc.Execute();

      }
      catch (Exception ex)
      {
        Log.WriteError(string.Format("Could not execute process installutil.exe. The following exception occurred: {0}", ex));
        result = false;
      }

      Log.WriteUnindent("End Run InstallUtil, result: {0}", result);

      return result;
    }

    /// <summary>
    /// Execute the installutil.exe with the -i parameter to install the given assembly.
    /// </summary>
    /// <param name="assemblyPath">Windows file path to the assembly.</param>
    /// <returns>True if execution completed without error otherwise false.</returns>
    public static bool InstallAssembly(string assemblyPath)
    {
      Log.Write("Installing assembly: {0}", assemblyPath);

      return RunUtil(assemblyPath, Action.Install);
    }

    /// <summary>
    /// Execute the installutil.exe with the -u parameter to uninstall the given assembly.
    /// </summary>
    /// <param name="assemblyPath">Windows file path to the assembly.</param>
    /// <returns>True if execution completed without error otherwise false.</returns>
    public static bool UninstallAssembly(string assemblyPath)
    {
      Log.Write("Uninstalling assembly: {0}", assemblyPath);

      return RunUtil(assemblyPath, Action.Uninstall);
    }

    /// <summary>
    /// Execute the installutil.exe to register the given assembly as a service.
    /// </summary>
    /// <param name="assemblyPath">Windows file path to the assembly.</param>
    /// <returns>True if execution completed without error otherwise false.</returns>
    public static bool RegisterService(string assemblyPath)
    {
      Log.Write("Registering service: {0}", assemblyPath);

      return RunUtil(assemblyPath, Action.RegisterService);
    }

    /// <summary>
    /// Execute the installutil.exe to unregister the given assembly as a service.
    /// </summary>
    /// <param name="assemblyPath">Windows file path to the assembly.</param>
    /// <returns>True if execution completed without error otherwise false.</returns>
    public static bool UnregisterService(string assemblyPath)
    {
      Log.Write("Unregistering service: {0}", assemblyPath);

      return RunUtil(assemblyPath, Action.UnregisterService);
    }
  }
}
