/*
 * Reads the Authorization header, and when its scheme is "Basic" with a non-empty parameter, hands
 * the parsed header to OnValidateBasic and returns that ticket; any other header yields no ticket.
 * On the response side it appends a Basic realm challenge to 401 responses, but only when OAuth2
 * is off, UseBasicChallenge is true and the System.Web request is not reported as unauthenticated.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;

namespace SourceCode.Owin.Security.Basic
{
	internal class BasicAuthenticationHandler
		: AuthenticationHandler<BasicAuthenticationOptions>
	{
		private AuthenticationHeaderValue AuthHeaderValue
		{
			get
			{
				AuthenticationHeaderValue headerValue = null;
				// TryParse leaves headerValue null for a missing or malformed header; the getter
				// parses again on every access.
				AuthenticationHeaderValue.TryParse(Request.Headers.Get("Authorization"), out headerValue);

				return headerValue;
			}
		}

		private bool IsBasicAuthenticationScheme
		{
			// string.Equals is ordinal and case-sensitive, so a scheme sent as "basic" is not
			// matched.
			get { return ((AuthHeaderValue != null) && (AuthHeaderValue.Scheme.Equals("Basic"))); }
		}

		protected override async Task<AuthenticationTicket> AuthenticateCoreAsync()
		{
			if (IsBasicAuthenticationScheme)
			{
				if (Options.OnValidateBasic == null)
				{
					throw new ArgumentNullException(nameof(Options.OnValidateBasic));
				}

				//Invalid format
				if (string.IsNullOrEmpty(AuthHeaderValue.Parameter))
				{
					return null;
				}

				var auth = await Options.OnValidateBasic(AuthHeaderValue);
				return auth;
			}

			return null;
		}

		protected override Task ApplyResponseChallengeAsync()
		{
			// Lifted nullable logic: with no HttpContext the negation is null and becomes false,
			// so the challenge may still be sent; the flag is true only when System.Web reports an
			// unauthenticated request.
			bool isPostredirect = (!(HttpContext.Current?.Request?.IsAuthenticated)) ?? false;
			if (!Options.UseOAuth2Authentication)
			{
				if (Options.UseBasicChallenge.GetValueOrDefault() && !isPostredirect)
				{
					if (Response.StatusCode == 401)
					{
						Response.Headers.Append(Constants.WwwAuthenticateHeader,
							string.Format(CultureInfo.CurrentCulture, Constants.BasicAuthorizationHeaderFormat, Options.Realm));
					}
				}
			}

			return Task.FromResult<object>(null);
		}
	}
}
