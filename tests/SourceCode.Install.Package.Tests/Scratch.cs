using System;
using System.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

// Every installer library works through static state (the log, the variable store, the install
// folder), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Install.Package.Tests
{
    /// <summary>
    /// A fresh in-memory log, an empty variable store and an install folder for one test.
    /// </summary>
    public sealed class Scratch : IDisposable
    {
        public Scratch()
        {
            Folder = Path.Combine(Path.GetTempPath(), "package-tests-" + Guid.NewGuid().ToString("N"));
            InstallDir = Path.Combine(Folder, "install");
            Directory.CreateDirectory(InstallDir);
            // No server answers here: a refused connection is not worth waiting out the retries.
            Settings.RetryableExecutionEnabled = false;
            Logger = new ListLogger();
            Log.ReInstantiate(Logger);
            Store.Variables.Clear();
            Store.SetVariable("[INSTALLDIR]", InstallDir);
            DefaultFolderPaths.InstallDir = InstallDir;
            ProgressCounter.InstalledTargets.Clear();
        }

        public string Folder { get; }

        public string InstallDir { get; }

        public ListLogger Logger { get; }

        public string File(string relativePath, string content)
        {
            var path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
