/*
 * Authenticates a request by passing the entire OWIN request to the OnValidateApiKey delegate and
 * returning its ticket unchanged.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using System;
using System.Threading.Tasks;

namespace SourceCode.Owin.Security.ApiKey
{
	internal class ApiKeyAuthenticationHandler : AuthenticationHandler<ApiKeyAuthenticationOptions>
	{
		protected override async Task<AuthenticationTicket> AuthenticateCoreAsync()
		{
			// A null Options or a null delegate throws here instead of skipping authentication.
			if (Options?.OnValidateApiKey == null)
			{
				throw new ArgumentNullException(nameof(Options.OnValidateApiKey));
			}
			var ticket = await Options.OnValidateApiKey(Request);
			return ticket;
		}
	}
}
