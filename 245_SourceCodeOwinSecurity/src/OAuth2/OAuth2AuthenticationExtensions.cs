/*
 * Fetches OAuth resources through the options delegate, turns them into JWT validation parameters,
 * and registers Katana's bearer middleware with a JwtFormat built from them. The middleware is
 * added only after the fetch completes, so callers must await or wait before the pipeline serves
 * requests.
 */
using System;
using System.IdentityModel.Tokens;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security.Jwt;
using Microsoft.Owin.Security.OAuth;
using Owin;
using SourceCode.IdentityModel.Tokens;

namespace SourceCode.Owin.Security.OAuth2
{
	/// <summary>
	/// Extension methods for simplifying OAuth2 authentication configuration.
	/// </summary>
	public static class OAuth2AuthenticationExtensions
	{
		/// <summary>
		/// Configures OAuth2 authentication using the Owin <see cref="IAppBuilder" /> pipeline.
		/// </summary>
		/// <param name="app"></param>
		/// <param name="options"></param>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <returns></returns>
		public static async Task<global::Owin.IAppBuilder> UseOAuth2Authentication(this global::Owin.IAppBuilder app, OAuth2AuthenticationOptions options)
			
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			if (options.OnGetOAuthResources == null)
			{
				throw new ArgumentNullException(nameof(options.OnGetOAuthResources));
			}

			var oauthResources = await options.GetOAuthResources();
			var validationParameters = await JwtTokenValidation.GetTokenValidationParametersAsync(oauthResources);

			var format = new JwtFormat(validationParameters);
			// A supplied TokenHandler replaces the default handler in the JwtFormat; null keeps
			// the default.
			if (options.TokenHandler != null)
			{
				format.TokenHandler = options.TokenHandler;
			}
			
			// Realm is read through the OAuth2 options getter, so it falls back to Audience.
			// Challenge carries the text from GetChallenge when this is called from
			// UseCoreAuthentication.
			var msOptions = new OAuthBearerAuthenticationOptions
			{
				Realm = options.Realm,
				Provider = options.Provider,
				AccessTokenFormat = format,
				
				AuthenticationMode = options.AuthenticationMode,
				AuthenticationType = options.AuthenticationType,
				Description = options.Description,
				Challenge = options.Challenge
			};

			app.UseOAuthBearerAuthentication(msOptions);

			return app;
		}
	}
}
