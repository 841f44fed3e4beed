/*
 * Added to the OWIN pipeline by UseApiKeyAuthentication; the Katana base class calls CreateHandler
 * for each request, so each request gets a new ApiKeyAuthenticationHandler.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;

namespace SourceCode.Owin.Security.ApiKey
{
	public class ApiKeyAuthenticationMiddleware: AuthenticationMiddleware<ApiKeyAuthenticationOptions>
	{
		public ApiKeyAuthenticationMiddleware(OwinMiddleware next, ApiKeyAuthenticationOptions options) : base(next, options)
		{

		}

		protected override AuthenticationHandler<ApiKeyAuthenticationOptions> CreateHandler()
		{
			return new ApiKeyAuthenticationHandler();
		}

	}
}
