/*
 * Created by UseWindowsAuthentication with the app builder as an extra constructor argument; the
 * base class calls CreateHandler for each request, so each request gets a new
 * WindowsAuthenticationHandler.
 */
using Microsoft.Owin;
using Microsoft.Owin.Logging;
using Microsoft.Owin.Security.Infrastructure;
using Owin;

namespace SourceCode.Owin.Security.Windows
{
	internal class WindowsAuthenticationMiddleware : AuthenticationMiddleware<WindowsAuthenticationOptions>
	{
		public WindowsAuthenticationMiddleware(OwinMiddleware next, IAppBuilder app, WindowsAuthenticationOptions options)
			:base(next, options)
		{
		}

		protected override AuthenticationHandler<WindowsAuthenticationOptions> CreateHandler()
		{
			return new WindowsAuthenticationHandler();
		}
	}
}
