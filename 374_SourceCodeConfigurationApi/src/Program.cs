/*
 * Runs the configuration API: a default web host with Startup and the certificate settings,
 * blocking until shutdown.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using SourceCode.Extensions.Certificate.Kestrel;

namespace SourceCode.Configuration.Api
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args).Build().Run();
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            // Rooting content at the binary folder instead of the working directory lets the
            // appsettings files load wherever the process is started.
            return WebHost.CreateDefaultBuilder(args)
                .UseContentRoot(AppDomain.CurrentDomain.BaseDirectory)
                .UseStartup<Startup>()
                // The server certificate, and whether clients give theirs, come from the SslCertificate settings.
                .ConfigureSslCertificate();
        }
    }
}
