/*
 * Shared settings: four flags choose which schemes UseCoreAuthentication registers, and the
 * delegates supply validation for each scheme or the OAuth resources.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using SourceCode.Security.OAuth;

namespace SourceCode.Owin.Security
{
	public class CoreAuthenticationOptions
		: AuthenticationOptions
	{
		/// <summary>
		/// Null means unset, and UseCoreAuthentication then derives the value from the Basic and
		/// Windows flags.
		/// </summary>
		public bool? UseBasicChallenge { get; set; }

		public string Audience { get; private set; }

		public string Realm { get; set; }

		public bool UseBasicAuthentication { get; set; }

		public bool UseWindowsAuthentication { get; set; }

		public bool UseOAuth2Authentication { get; set; }

		public bool UseApiKeyAuthentication { get; set; }

		public Func<AuthenticationHeaderValue, Task<AuthenticationTicket>> OnValidateBasic { get; set; }

		public Func<Task<AuthenticationTicket>> OnValidateWindows { get; set; }

		public Func<IOwinRequest, Task<AuthenticationTicket>> OnValidateApiKey { get; set; }

		public Func<Task<List<OAuthResource>>> OnGetOAuthResources { get; set; }

		public CoreAuthenticationOptions(string audience)
			: base(AuthenticationTypeLabel)
		{
			Audience = audience;
		}

		/// <summary>
		/// The static initializer runs before any constructor, so the base always receives "Core"
		/// as the authentication type.
		/// </summary>
		private static string AuthenticationTypeLabel = "Core";
	}
}
