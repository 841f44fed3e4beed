// Stand-in for Mono's xsp4 web server: reads the command line, starts the site's ASP.NET application domain, and
// starts it again when ASP.NET unloads it (a changed Web.config or bin folder), until the process is ended.
using System;
using System.IO;
using System.Threading;

namespace Xsp4
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string root = ".", address = "127.0.0.1";
            int port = 8080;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--root": root = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--address": address = args[i + 1]; break;
                    // Any option but these three ends the program with the usage text, whereas
                    // Mono's xsp4 takes more, such as --verbose; a last argument that has no value
                    // after it is skipped by the loop test without a message.
                    default: Console.Error.WriteLine("Usage: xsp4 --root <folder> --port <port> [--address <ip>]"); return 1;
                }
            }
            root = Path.GetFullPath(root);
            for (Host host = null; ; Thread.Sleep(500))
            {
                try { if (host != null && host.IsAlive()) continue; }
                catch (AppDomainUnloadedException) { }
                host = CreateHost(root, port);
                host.Start(address, port);
                Console.WriteLine("Listening on http://{0}:{1}/ (root {2})", address, port, root);
            }
        }

        // Sets up the application domain as System.Web's ApplicationHost does, but loads the host from this program's file.
        private static Host CreateHost(string root, int port)
        {
            string id = "xsp4-" + port;
            var setup = new AppDomainSetup
            {
                ApplicationBase = root,
                ApplicationName = id,
                ConfigurationFile = Path.Combine(root, "Web.config"),
                PrivateBinPath = "bin",
                PrivateBinPathProbe = "*",
                DynamicBase = Path.Combine(Path.GetTempPath(), Environment.UserName + "-temp-aspnet-xsp4"),
            };
            AppDomain domain = AppDomain.CreateDomain(id, null, setup);
            Directory.CreateDirectory(domain.DynamicDirectory);
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", id);
            domain.SetData(".domainId", id);
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            domain.SetData("DataDirectory", Path.Combine(root, "App_Data"));
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            return (Host)domain.CreateInstanceFromAndUnwrap(typeof(Host).Assembly.Location, typeof(Host).FullName);
        }
    }
}
