using System;
using Owin;

namespace SourceCode.Owin.Security.Basic
{
	/// <summary>
	/// Extension methods for simplifying Basic authentication configuration.
	/// </summary>
	public static class BasicAuthenticationExtensions
	{
		/// <summary>
		/// Configures Basic authentication using the Owin <see cref="IAppBuilder" /> pipeline.
		/// </summary>
		/// <param name="app"></param>
		/// <param name="options"></param>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <returns></returns>
		public static IAppBuilder UseBasicAuthentication(this IAppBuilder app, BasicAuthenticationOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// Checked at setup, before any request reaches the handler.
			if (options.OnValidateBasic == null)
			{
				throw new ArgumentNullException(nameof(options.OnValidateBasic));
			}

			// Extra arguments must match the middleware constructor after next.
			return app.Use(typeof(BasicAuthenticationMiddleware), options);
		}
	}
}
