/*
 * Entry point that either runs a database deployment or builds and runs the web host. If the first
 * argument is deploydb, the remaining arguments go to the deployment and its exit code is returned
 * without starting the host. Otherwise the builder is created and Serilog and the SSL certificate
 * setup are attached. Startup then registers services before Build and configures the pipeline
 * after it, and controllers are mapped before Run blocks until shutdown.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Serilog.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using SourceCode.JsServiceProvider.Host.Config;
using SourceCode.JsServiceProvider.Host.Database;
using Serilog;
using System.Runtime.Versioning;
using SourceCode.Extensions.Certificate.Kestrel;
using Destructurama;
using Serilog.Enrichers.Span;

namespace SourceCode.JsServiceProvider.Host;

[ExcludeFromCodeCoverage]
public class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine();
		Console.WriteLine("    __ _____    _____             _            _____             _   _         ");
		Console.WriteLine(" __|  |   __|  |   __|___ ___ _ _|_|___ ___   |  _  |___ ___ _ _|_|_| |___ ___ ");
		Console.WriteLine("|  |  |__   |  |__   | -_|  _| | | |  _| -_|  |   __|  _| . | | | | . | -_|  _|");
		Console.WriteLine("|_____|_____|  |_____|___|_|  \\_/|_|___|___|  |__|  |_| |___|\\_/|_|___|___|_|  ");
		Console.WriteLine();

		if (args.Length > 0 && args[0].Equals("deploydb", StringComparison.OrdinalIgnoreCase))
		{
			return JsspDatabase.Deploy(args.Skip(1));
		}

		WebApplicationBuilder builder;

		Environment.SetEnvironmentVariable("BASEDIR", AppDomain.CurrentDomain.BaseDirectory);

		System.Diagnostics.Activity.DefaultIdFormat = System.Diagnostics.ActivityIdFormat.W3C;

		// --service takes effect only when no debugger is attached, and it is stripped from the
		// arguments the host sees; it switches to Windows service hosting only on Windows.
		var isService = !Debugger.IsAttached && args.Contains("--service", StringComparer.OrdinalIgnoreCase);
		var applicationArgs = args.Where(arg => !StringComparer.OrdinalIgnoreCase.Equals(arg, "--service")).ToArray();

		try
		{
			string? appName = Process.GetCurrentProcess().ProcessName;

			// Under a test host or the dotnet launcher the process name does not identify the app,
			// so ApplicationName is left null for the builder to choose.
			if (appName == "testhost" || appName == "dotnet")
			{
				appName = null;
			}

			WebApplicationOptions options = new()
			{
				ContentRootPath = AppContext.BaseDirectory,
				Args = applicationArgs,
				ApplicationName = appName
			};

			builder = WebApplication.CreateBuilder(options);

			var services = builder.Services;
			var host = builder.Host;
			var webHost = builder.WebHost;
			var configuration = builder.Configuration;

			if (isService)
			{
				if (OperatingSystem.IsWindows())
				{
					builder.Host.UseWindowsService();
				}
			}

			host.UseSerilog((ctx, cfg) =>
				cfg.ReadFrom.Configuration(ctx.Configuration)
					.Destructure.UsingAttributes()
					.Enrich.WithSpan());
			webHost.UseContentRoot(AppDomain.CurrentDomain.BaseDirectory).ConfigureSslCertificate();

			var startup = new Startup(configuration);
			startup.ConfigureServices(services);

			var app = builder.Build();

			startup.Configure(app, app.Environment);

			Log.Information("Service Running");
			app.MapControllers();
			app.Run();
		}
		catch (Exception ex)
		{
			// Startup and runtime failures are logged and rethrown, and the finally block still
			// flushes the log before the process ends.
			Log.Error("Service Exception: {0}", ex.Message);
			throw;
		}
		finally
		{
			Log.Information("Service exited");
			Log.CloseAndFlush();
		}
		return 0;
	}
}
