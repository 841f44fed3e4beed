/*
 * Added to the OWIN pipeline by UseBasicAuthentication; the Katana base class calls CreateHandler
 * for each request, so each request gets a new BasicAuthenticationHandler.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;

namespace SourceCode.Owin.Security.Basic
{
	internal class BasicAuthenticationMiddleware : AuthenticationMiddleware<BasicAuthenticationOptions>
	{
		public BasicAuthenticationMiddleware(OwinMiddleware next, BasicAuthenticationOptions options)
			: base(next, options)
		{
		}

		protected override AuthenticationHandler<BasicAuthenticationOptions> CreateHandler()
		{
			return new BasicAuthenticationHandler();
		}
	}
}
