/*
 * Provides one lazily created FileSystemWatcher over the application root that reports file-name
 * and last-write changes in all subfolders, plus settings for folder events and an accumulation
 * delay. Start defaults to DefaultStart, which turns event raising on, and can be replaced.
 */
using System;
using System.Configuration;
using System.IO;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
  public class FileWatcher
  {
    internal static Action Start { get; set; }

    /// <summary>
    /// Built on first access to Instance or DefaultStart, with events off until Start runs.
    /// </summary>
    private static readonly Lazy<FileSystemWatcher> _lazy = new Lazy<FileSystemWatcher>(() =>
    {
      Logging.Instance.LogMessage("FileWatcher: Creating new filewatcher instance");

      var watcher =  new FileSystemWatcher
      {
        Path = DirectoryHelper.MapVirtualPath("~/"),
        NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
        IncludeSubdirectories = true,
        Filter = "*.*"
      };

      return watcher;
    });

    static FileWatcher()
    {
      Start = DefaultStart;
    }

    /// <summary>
    /// Read from configuration on every access, false by default; an unparsable value throws.
    /// </summary>
    public static bool FolderEventsEnabled => Convert.ToBoolean((ConfigurationManager.AppSettings["Forms.FileWatcher.FolderEventsEnabled"] ?? "false").ToLowerInvariant());

    /// <summary>
    /// Also read on every access, 5000 by default.
    /// </summary>
    public static int AccumulationDelay => Convert.ToInt32(ConfigurationManager.AppSettings["Forms.FileWatcher.AccumulationDelay"] ?? "5000");

    public static FileSystemWatcher Instance => _lazy.Value;

    internal static void DefaultStart()
    {
      _lazy.Value.EnableRaisingEvents = true;
    }
  }
}
