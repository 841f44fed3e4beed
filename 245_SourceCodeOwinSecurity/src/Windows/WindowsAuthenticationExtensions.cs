using System;
using Owin;

namespace SourceCode.Owin.Security.Windows
{
	/// <summary>
	/// Extension methods for simplifying Windows authentication configuration.
	/// </summary>
	public static class WindowsAuthenticationExtensions
	{
		/// <summary>
		/// Configures Windows authentication using the Owin <see cref="IAppBuilder" /> pipeline.
		/// </summary>
		/// <param name="app"></param>
		/// <param name="options"></param>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <returns></returns>
		public static IAppBuilder UseWindowsAuthentication(this IAppBuilder app, WindowsAuthenticationOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// Checked at setup so the handler can call the callback without a null check.
			if (options.OnValidateWindows == null)
			{
				throw new ArgumentNullException(nameof(options.OnValidateWindows));
			}

			// app is an extra argument that matches the middleware constructor's signature.
			return app.Use(typeof(WindowsAuthenticationMiddleware), app, options);
		}
	}
}
