/*
 * Entry point that starts the PDF converter web host either as a Windows service or as a console
 * process, then always shuts down Chromium and flushes Serilog on the way out.
 * CreateWebHostBuilder sets the content root to the executable's folder and wires Startup. It
 * configures Serilog from configuration with the LogSanitizer enricher and the SSL certificate
 * setup. It also adds an optional, reloadable appsettings.xml on top of the default configuration
 * sources.
 */
using CefSharp;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SourceCode.Extensions.Certificate.Kestrel;
using Serilog;
using Serilog.Enrichers;
using Serilog.Settings.Configuration;
using System;
using System.Diagnostics;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.PdfConverter.Api
{
    [ExcludeFromCodeCoverage]
    public class Program
    {
        public static int Main(string[] args)
        {
            // Exposes the base directory as the BASEDIR environment variable so configuration
            // values can refer to it.
            Environment.SetEnvironmentVariable("BASEDIR", AppDomain.CurrentDomain.BaseDirectory);
            Activity.DefaultIdFormat = ActivityIdFormat.W3C;

            const string serviceArg = "--service";
            // Service mode needs both no attached debugger and a case-insensitive "--service"
            // argument, so "--SERVICE" also counts, while a debug session always runs in console
            // mode.
            var isService = !Debugger.IsAttached && args.Contains(serviceArg, StringComparer.OrdinalIgnoreCase);

            try
            {
                // The service flag is stripped before the host sees the arguments, so it never
                // reaches command-line configuration.
                var webHost = CreateWebHostBuilder(args.Where(arg => !StringComparer.OrdinalIgnoreCase.Equals(arg, serviceArg)).ToArray()).Build();

                if (isService)
                {
                    webHost.RunAsService();
                    Log.Information("PDFConverter Service Running");
                }
                else
                {
                    webHost.Run();
                }
            }
            catch(Exception ex)
            {
                Log.Error("PDFConverter Service Exception: {0}", ex.Message);
                // Rethrowing keeps the failure visible to the process; the finally block still
                // runs first, and 0 is returned only after a normal stop.
                throw;
            }
            finally
            {
                // Runs on both normal and failing exits. Log.CloseAndFlush comes last so the final
                // message is still written.
                Cef.Shutdown();
                Log.Information("PDFConverter Service End");
                Log.CloseAndFlush();
            }
            
            return 0;
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {

            var builder = WebHost.CreateDefaultBuilder(args);

            builder.UseContentRoot(AppDomain.CurrentDomain.BaseDirectory)
                .UseStartup<Startup>()
                .UseSerilog((ctx, cfg) =>
                {
                    cfg.ReadFrom.Configuration(ctx.Configuration)
                        .Enrich.With(new LogSanitizer());
                })
                .ConfigureSslCertificate() //This allows the server cert and chain to be set from appsettings.xml
                .ConfigureAppConfiguration((hostingContext, config) =>
                {
                    // The XML file is added after the default sources, so its keys take precedence
                    // over them; a missing file is tolerated and edits are reloaded.
                    config.AddXmlFile("appsettings.xml", optional: true, reloadOnChange: true);
                });
            return builder;
        }
    }
}
