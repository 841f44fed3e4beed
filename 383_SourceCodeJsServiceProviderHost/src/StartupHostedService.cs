/*
 * Hosted service that, when the host starts, logs the effective TLS protocol setting and the HTTPS
 * endpoint SslProtocols configured for Kestrel; it does nothing on stop. The Kestrel options are
 * reached by reflecting over the server's Options property, whether public or not. Any failure
 * while reading them is caught and logged, so this logging cannot stop the host from starting.
 */
using System.Net;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SourceCode.JsServiceProvider.Host;

public class StartupHostedService : IHostedService
{
	private readonly ILogger<StartupHostedService> _logger;
	private readonly Microsoft.AspNetCore.Hosting.Server.IServer _webServer;

	public StartupHostedService(ILogger<StartupHostedService> logger, Microsoft.AspNetCore.Hosting.Server.IServer webServer)
	{
		_logger = logger;
		_webServer = webServer;
	}

	public Task StartAsync(CancellationToken cancellationToken)
	{
		// Logs the value set in the Startup constructor both as a number and as its enum name.
		_logger.LogInformation("SecurityProtocol: " + (int)ServicePointManager.SecurityProtocol + " (" + ServicePointManager.SecurityProtocol.ToString() + ")");

		try
		{
			if (_webServer == null)
			{
				_logger.LogInformation("_webServer not loaded");
			}
			else
			{
				var optionsProperty = _webServer.GetType().GetProperty("Options", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				if (optionsProperty != null)
				{
					// The cast yields null for a server whose options are not
					// KestrelServerOptions, and nothing about SslProtocols is logged then.
					var optionsValue = optionsProperty.GetValue(_webServer) as KestrelServerOptions;
					if (optionsValue != null)
					{
						if (optionsValue.ConfigurationLoader.Configuration.GetSection("Endpoints:Https:SslProtocols").GetChildren().ToList().Count > 0)
						{
							var sslProtocol = String.Empty;
							// Each child value is appended with a trailing comma, so children
							// Tls12 and Tls13 are logged as Tls12,Tls13,.
							foreach (var section in optionsValue.ConfigurationLoader.Configuration.GetSection("Endpoints:Https:SslProtocols").GetChildren().ToList())
							{
								sslProtocol = sslProtocol + optionsValue.ConfigurationLoader.Configuration.GetSection("Endpoints:Https:SslProtocols:" + section.Key).Value + ",";
							}
							if (String.IsNullOrEmpty(sslProtocol))
								_logger.LogInformation("SslProtocol: default (" + optionsValue.ConfigurationLoader.Configuration.GetSection("Endpoints:Https:SslProtocols")?.ToString() + ")");
							else
								_logger.LogInformation("SslProtocol: " + sslProtocol);
						}
						else
						{
							_logger.LogInformation("SslProtocol section not found: default");
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// The exception is logged at information level and swallowed, and StartAsync still
			// completes.
			_logger.LogInformation("Configuration Service Exception reading SslProtocol value: " + ex.Message);
		}

		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}
}
