using System;
using Owin;

namespace SourceCode.Owin.Security.ApiKey
{
	/// <summary>
	/// Extension methods for simplifying API key authentication configuration.
	/// </summary>
	public static class ApiKeyAuthenticationExtensions
	{
		/// <summary>
		/// Configures API key authentication using the Owin <see cref="IAppBuilder" /> pipeline.
		/// </summary>
		/// <param name="app"></param>
		/// <param name="options"></param>
		/// <see cref="System.ArgumentNullException"/>
		/// <returns></returns>
		public static IAppBuilder UseApiKeyAuthentication(this IAppBuilder app, ApiKeyAuthenticationOptions options)
		{
			if (app == null)
			{
				throw new ArgumentNullException(nameof(app));
			}

			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// Checked at setup so a missing callback fails at startup.
			if (options.OnValidateApiKey == null)
			{
				throw new ArgumentNullException(nameof(options.OnValidateApiKey));
			}

			// Extra arguments must match the middleware constructor after next.
			return app.Use(typeof(ApiKeyAuthenticationMiddleware), options);
		}
	}
}
