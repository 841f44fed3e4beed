using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.MigrationTool.Common;

// Host engines share their log file, and the tool's settings are process wide: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.MigrationTool.Tests
{
    /// <summary>
    /// The migration tool as its pages drive the core: the logging service registered as the tool
    /// registers it, a messenger whose messages are kept, and a fresh copy of the recovery database
    /// that ships with the core. The K2 server is a host server engine in this process with the
    /// SmartObject client server hosted as the type loader hosts a licensed server; the core's
    /// connection reaches it without the socket, as clients inside the host do. There is no host
    /// server database, so its SmartObject calls stop at authentication.
    /// </summary>
    internal sealed class Tool : IDisposable, IServerContext
    {
        public const string Server = "Host=localhost;Port=1;Authenticate=False";
        private const string ClientServer = "SourceCode.SmartObjects.Runtime.SmartObjectClientServer";

        public readonly HostServerEngine Engine = new HostServerEngine();
        public readonly StrongReferenceMessenger Messenger = new StrongReferenceMessenger();
        public readonly Ioc Services = new Ioc();
        public readonly List<object> Messages = new List<object>();
        public readonly List<string> Log = new List<string>();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "migration-" + Guid.NewGuid().ToString("N"));
        private readonly long _logLength;

        public Tool()
        {
            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Recovery.db"), Path.Combine(_folder, "Recovery.db"));
            AppDomain.CurrentDomain.SetData("DataDirectory", _folder);

            var logging = new LoggingService();
            logging.LogReceived += (sender, e) => { lock (Log) Log.Add(e.Message); };
            Services.ConfigureServices(new ServiceCollection().AddSingleton<ILoggingService>(logging).BuildServiceProvider());
            Listen<StartRetryMessage>();
            Listen<SiteMigrationStartedMessage>();
            Listen<SiteMigrationErrorMessage>();
            Listen<SiteMigrationRecoverMessage>();
            Listen<MigrationFailedMessage>();
            Listen<ScanConnectionErrorMessage>();

            Engine.StartHostServer();
            var server = (IHostableType)Activator.CreateInstance(Engine.GetHostedType(ClientServer));
            server.Init(Engine.GetServiceMarshallingContext(), Engine.GetServerMarshallingContext());
            Engine.EnrollHostableTypeInstance(server);
            HostServerContext.Current = this;
            _logLength = LogFile.Exists ? LogFile.Length : 0;
        }

        private void Listen<T>() where T : class
        {
            Messenger.Register<Tool, T>(this, (recipient, message) => { lock (recipient.Messages) recipient.Messages.Add(message); });
        }

        /// <summary>
        /// The core's log file beside the program; the core builds its path with a backslash, which
        /// only Mono's IO map turns into a folder.
        /// </summary>
        private static FileInfo LogFile
        {
            get
            {
                string folder = Path.GetDirectoryName(Application.ExecutablePath);
                var mapped = new FileInfo(Path.Combine(folder, "Logs", "Log.txt"));
                return mapped.Exists ? mapped : new FileInfo(Path.Combine(folder, "Logs\\Log.txt"));
            }
        }

        /// <summary>
        /// What the core wrote to its log file during this test.
        /// </summary>
        public string LogWritten()
        {
            using (var stream = LogFile.OpenRead())
            using (var reader = new StreamReader(stream))
            {
                stream.Seek(_logLength, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(IServerMarshalingService) ? Engine.GetHostedService("SourceCode.SocketService.AsyncSocketService") : null;
        }

        string IServerContext.NLBServerName => string.Empty;

        public void Dispose()
        {
            HostServerContext.Current = null;
            Engine.StopHostServer();
            Engine.Dispose();
            AppDomain.CurrentDomain.SetData("DataDirectory", null);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
