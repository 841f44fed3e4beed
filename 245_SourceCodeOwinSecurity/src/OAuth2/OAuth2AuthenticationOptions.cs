using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Threading.Tasks;
using Microsoft.Owin.Security.OAuth;
using SourceCode.Security.OAuth;

namespace SourceCode.Owin.Security.OAuth2
{
	/// <summary>
	/// Bearer options plus an audience, a realm that defaults to it, and a callback that supplies
	/// the resources for token validation.
	/// </summary>
	public class OAuth2AuthenticationOptions
		: OAuthBearerAuthenticationOptions
	{
		private string _realm;

		public string Audience { get; set; }

		/// <remarks>If null, the specified <see cref="Audience" /> will be used as the default value.</remarks>
		public string Realm
		{
			get
			{
				//Audience could be set after this object is constructed, so deffer setting realm to audience
				return _realm ?? Audience;
			}
			set
			{
				_realm = value;
			}
		}

		public Func<Task<List<OAuthResource>>> OnGetOAuthResources { get; set; }

		public JwtSecurityTokenHandler TokenHandler { get; set; }

		public OAuth2AuthenticationOptions(string audience)
		{
			Audience = audience;
		}

		/// <summary>
		/// Calls the callback directly, so it must be set; the extension checks this first.
		/// </summary>
		public Task<List<OAuthResource>> GetOAuthResources()
		{
			return OnGetOAuthResources();
		}
	}
}
