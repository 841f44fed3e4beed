using System;
using System.Threading;
using SourceCode.Hosting.Server.Runtime;

namespace SourceCode.Hosting.Server
{
    /// <summary>
    /// Starts the host server from its configuration file and stops it on Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Relative paths of the configuration, such as the service broker path (Bin), are
            // the exe folder's, whatever folder the start is run from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (HostServerEngine engine = new HostServerEngine())
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
                {
                    e.Cancel = true;
                    stop.Set();
                };
                engine.StartHostServer();
                stop.WaitOne();
                engine.StopHostServer();
            }
        }
    }
}
