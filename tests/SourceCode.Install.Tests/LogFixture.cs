using System;
using System.IO;
using SourceCode.Install.Logging;

// Every installer library writes through the one static Log, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Install.Tests
{
    /// <summary>
    /// A fresh in-memory logger and a scratch folder for one test.
    /// </summary>
    public sealed class Scratch : IDisposable
    {
        public Scratch()
        {
            Folder = Path.Combine(Path.GetTempPath(), "install-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // No server answers here: a refused connection is not worth waiting out the retries.
            Settings.RetryableExecutionEnabled = false;
            Logger = new ListLogger();
            Log.ReInstantiate(Logger);
        }

        public string Folder { get; }

        public ListLogger Logger { get; }

        public string File(string name, string content)
        {
            var path = Path.Combine(Folder, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
