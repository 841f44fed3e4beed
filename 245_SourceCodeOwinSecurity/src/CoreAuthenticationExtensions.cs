/*
 * Splits one CoreAuthenticationOptions into separate OWIN middlewares, registered in a fixed
 * order: API key, Basic, OAuth2 bearer, then Windows. Each enabled scheme gets a new options
 * object copied from the shared one, and Basic and Windows receive the same computed challenge
 * flag. GetChallenge builds the challenge text handed to the bearer middleware.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Owin;
using SourceCode.Owin.Security.ApiKey;
using SourceCode.Owin.Security.Basic;
using SourceCode.Owin.Security.OAuth2;
using SourceCode.Owin.Security.Windows;

namespace SourceCode.Owin.Security
{
	/// <summary>
	/// Extension methods that simplify the act of adding different authentication middleware types
	/// </summary>
	public static class CoreAuthenticationExtensions
	{
		/// <summary>
		/// Configures basic, oauth and windows authentication using the Owin <see cref="IAppBuilder" /> pipeline.
		/// </summary>
		/// <param name="app"></param>
		/// <param name="options"></param>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <returns></returns>
		public static IAppBuilder UseCoreAuthentication(this IAppBuilder app, CoreAuthenticationOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// An explicit UseBasicChallenge wins; when it is null, the Basic challenge is on only
			// with Basic enabled and Windows disabled. Example: Basic on, Windows on, unset gives
			// false.
			bool useBasicChallenge = options.UseBasicChallenge ?? (options.UseBasicAuthentication && !options.UseWindowsAuthentication);

			if (options.UseApiKeyAuthentication)
			{
				ApiKeyAuthenticationOptions apiKeyAuthOptions = new ApiKeyAuthenticationOptions
				{
					OnValidateApiKey = options.OnValidateApiKey
				};
				app.UseApiKeyAuthentication(apiKeyAuthOptions);
			}

			if (options.UseBasicAuthentication)
			{
				// Realm falls back to Audience; the OAuth2 flag makes the Basic handler skip its
				// own challenge, because GetChallenge already puts the Basic realm into the bearer
				// challenge.
				BasicAuthenticationOptions basicOptions = new BasicAuthenticationOptions
				{
					Realm = (options.Realm ?? options.Audience),
					OnValidateBasic = options.OnValidateBasic,
					UseBasicChallenge = useBasicChallenge,
					UseOAuth2Authentication = options.UseOAuth2Authentication
				};
				app.UseBasicAuthentication(basicOptions);
			}

			if (options.UseOAuth2Authentication)
			{
				OAuth2AuthenticationOptions oAuthOptions = new OAuth2AuthenticationOptions(options.Audience)
				{
					Realm = options.Realm,
					OnGetOAuthResources = options.OnGetOAuthResources,
					Challenge = GetChallenge(options)
				};

				// Wait blocks startup until the OAuth resources and token validation parameters
				// are fetched, because the bearer registration method is async.
				app.UseOAuth2Authentication(oAuthOptions).Wait();
			}

			if (options.UseWindowsAuthentication)
			{
				WindowsAuthenticationOptions windowsOptions = new WindowsAuthenticationOptions
				{
					OnValidateWindows = options.OnValidateWindows,
					UseBasicChallenge = useBasicChallenge,
				};

				app.UseWindowsAuthentication(windowsOptions);
			}
			
			return app;
		}

		private static string GetChallenge(CoreAuthenticationOptions options)
		{
			string challenge = string.Empty;

			if (options.UseBasicAuthentication)
			{
				challenge = string.Format(CultureInfo.CurrentCulture, "Basic realm={0}", (options.Realm ?? options.Audience));

				if (options.UseWindowsAuthentication)
				{
					// Example: Basic and Windows both on with UseBasicChallenge unset or false
					// gives "NTLM"; true keeps "Basic realm=x". With Basic off the result stays
					// empty.
					if (!options.UseBasicChallenge.GetValueOrDefault())
					{
						challenge = "NTLM";
					}
				}
			}

			return challenge;
		}
	}
}
