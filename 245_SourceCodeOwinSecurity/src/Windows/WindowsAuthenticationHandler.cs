using System.Threading.Tasks;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;

namespace SourceCode.Owin.Security.Windows
{
	internal class WindowsAuthenticationHandler : AuthenticationHandler<WindowsAuthenticationOptions>
	{
		/// <summary>
		/// The ticket comes entirely from the callback; the request itself is not inspected.
		/// </summary>
		protected override Task<AuthenticationTicket> AuthenticateCoreAsync()
		{
			return Options.OnValidateWindows();
		}

		/// <summary>
		/// Called once per request to apply any response challenge information.
		/// </summary>
		/// <returns></returns>
		protected override Task ApplyResponseChallengeAsync()
		{
			if (Response.StatusCode == 401)
			{
				// An unset UseBasicChallenge is treated as false.
				if (!Options.UseBasicChallenge.GetValueOrDefault())
				{
					Response.Headers.Append(Constants.WwwAuthenticateHeader, Constants.NtlmHeader);
				}
			}

			return Task.FromResult<object>(null);
		}
	}
}
