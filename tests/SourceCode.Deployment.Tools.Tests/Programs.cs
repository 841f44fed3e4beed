using System;
using System.IO;

// The programs and the installer libraries write through the process's console and the one static
// installer log, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Deployment.Tools.Tests
{
    /// <summary>
    /// Runs a program of the build from its entry point, as its README command does, and keeps what it
    /// printed.
    /// </summary>
    internal static class Programs
    {
        public static int Run(string program, out string output, params string[] args)
        {
            var saved = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), args);
            }
            finally
            {
                Console.SetOut(saved);
                output = writer.ToString();
            }
        }
    }
}
