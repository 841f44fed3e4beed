/*
 * Static validators that return OWIN AuthenticationTicket tasks. ValidateBasicCredentials decodes
 * a Basic header through TryParseAuthorizationHeader into a K2AuthenticationIdentity and
 * authenticates it against the data context. On success it makes that identity the thread and
 * HttpContext principal; the returned ticket always has a null identity, so only those principals
 * carry the result. ValidateApiKey gives refresh requests with a valid single X-Api-Key a ticket
 * holding the current Windows identity plus a claim named after the key.
 * ServerRightsAuthorizationFilterAttribute later reads that claim.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security;
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dependencies;

namespace SourceCode.Web.Api.Common.Security
{
	/// <summary>
	/// Handles basic authentication validation.
	/// </summary>
	public class Validation
	{
		/// <summary>
		/// Static and shared by all requests; once a non-null value is resolved it is kept for the
		/// process lifetime.
		/// </summary>
		static IDataContext _dataContext;

		/// <summary>
		/// Data Context
		/// </summary>
		internal static IDataContext DataContext
		{
			private get
			{
				if (_dataContext != null)
				{
					return _dataContext;
				}
				// Unlike the filter attribute, there is no fallback to MVC's resolver here.
				_dataContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IDataContext)) as IDataContext;
				return _dataContext;
			}
			set => _dataContext = value;
		}

		/// <summary>
		/// Validate basic credentials.
		/// </summary>
		/// <param name="authHeader"></param>
		/// <returns></returns>
		public static Task<AuthenticationTicket> ValidateBasicCredentials(AuthenticationHeaderValue authHeader)
		{
			DevLog.Debug($"{nameof(ValidateBasicCredentials)}()");

			K2AuthenticationIdentity k2Identity = null;
			// Resolved on every call instead of through the cached DataContext property.
			var dataContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IDataContext)) as IDataContext;

			if (dataContext == null)
			{
				DevLog.Warn("No IDataContext provided.");
				return Task.FromResult(new AuthenticationTicket(null, null));
			}

			if (!TryParseAuthorizationHeader(authHeader, out k2Identity, ref dataContext))
			{
				DevLog.Warn("Failed to parse Authorization header.");
				return Task.FromResult(new AuthenticationTicket(null, null));
			}
			
			if (!dataContext.Authenticate(k2Identity))
			{
				DevLog.Warn($"{nameof(IDataContext)}.{nameof(IDataContext.Authenticate)}('{k2Identity.K2UserID}') failed.");
				return Task.FromResult(new AuthenticationTicket(null, null));
			}

			// Roles are null, so role checks against this principal find none.
			Thread.CurrentPrincipal = new GenericPrincipal(k2Identity, null);
			if (HttpContext.Current != null)
			{
				DevLog.Debug("HttpContext exists - setting User.");
				HttpContext.Current.User = Thread.CurrentPrincipal;
			}
			// Even on success the ticket's identity is null; the principals set above carry the
			// authenticated user.
			return Task.FromResult(new AuthenticationTicket(null, null));
		}

		internal static bool TryParseAuthorizationHeader(AuthenticationHeaderValue authorizationHeader, out K2AuthenticationIdentity k2Identity, ref IDataContext dataContext)
		{
			DevLog.Debug($"{nameof(TryParseAuthorizationHeader)}()");

			Requires.NotNull(dataContext, nameof(dataContext));

			k2Identity = null;
			string encoded = authorizationHeader?.Parameter;
			if (string.IsNullOrEmpty(encoded))
			{
				DevLog.Warn("Authorization header did not include Basic Auth credentials.");
				return false;
			}

			// we manually decode the base64 instead of using authorizationHeader.GetCredentials() to avoid garbled special chars.
			var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
			// At most three parts, so colons in the password survive: "lbl:user:pa:ss" gives
			// ["lbl","user","pa:ss"]. Invalid base64 makes Convert.FromBase64String throw a
			// FormatException out of this method.
			var credentialParts = decoded.Split(new[] { ':' }, 3);
			if (credentialParts.Length < 2)
			{
				DevLog.Warn("Credentials are not in expected format.");
				return false;
			}

			// Check the first item, if it is not a valid label then default to a split on 2, rather than 3
			if (!dataContext.SecurityLabels.Contains(credentialParts[0]))
			{
				// With no known label the text is split again into two parts: "user:pa:ss" gives
				// ["user","pa:ss"], and the colon stays in the password.
				credentialParts = decoded.Split(new[] { ':' }, 2);
			}

			string securityLabel;
			if (credentialParts.Length > 2)
			{
				// Three parts remain only when the first part is a known label. An empty first
				// part becomes a null label.
				securityLabel = (credentialParts[0] == string.Empty) ? null : credentialParts[0];
			}
			else
			{
				// Two parts mean no label was supplied, so the data context's default label is
				// used.
				securityLabel = dataContext.DefaultSecurityLabel;
			}

			DevLog.Debug($"Label: '{securityLabel}'");

			// In both layouts the second-to-last part is the username and the last part is the
			// password.
			var usernamePart = credentialParts[credentialParts.Length - 2];
			if (string.IsNullOrWhiteSpace(usernamePart))
			{
				DevLog.Warn("Username is empty.");
				return false;
			}

			var fullyqualifiedname = dataContext.FormatUsername(usernamePart, securityLabel);

			DevLog.Debug($"FQN: '{fullyqualifiedname}'");

			// The formatted name is split on its first backslash: "DOM\jdoe" gives domain "DOM"
			// and name "jdoe". Without a backslash the domain stays null.
			var k2Username = fullyqualifiedname.Split(new[] { '\\' }, 2);
			fullyqualifiedname = k2Username[k2Username.Length - 1];
			string domain = null;
			if (k2Username.Length == 2)
			{
				domain = k2Username[0];
			}
			
			DevLog.Debug($"Domain: '{domain}'");

			k2Identity = new K2AuthenticationIdentity(securityLabel, domain, fullyqualifiedname, credentialParts[credentialParts.Length - 1]);
			return true;
		}
		
		/// <summary>
		/// validate windows credentials
		/// </summary>
		/// <returns></returns>
		public static Task<AuthenticationTicket> ValidateWindowsCredentials()
		{
			DevLog.Debug($"{nameof(ValidateWindowsCredentials)}()");
			return Task.FromResult(new AuthenticationTicket(null, null));
		}

		/// <summary>
		/// Don't do anything really important, just get past the authorize attribute
		/// 
		/// Then the IsAuthenticated flag lets us know....
		/// 
		/// This is certainly not the way claims are suppose to be done, but since we know we can connect to CALRELIO we should be ok.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public static Task<AuthenticationTicket> ValidateApiKey(IOwinRequest request)
		{
			// Trailing slashes are trimmed and the comparison ignores case, so "/API/OP/Refresh/"
			// matches.
			if (request?.Path.Value?.TrimEnd('/').EndsWith("op/refresh", StringComparison.OrdinalIgnoreCase) == true)
			{
				string[] headerValues = null;
				// The key is accepted only when the header has exactly one value.
				if (request?.Headers?.TryGetValue("X-Api-Key", out headerValues) == true && headerValues != null && headerValues.Length == 1)
				{
					// trying to get around the need to configure identity forwarding
					if (DataContext == null)
					{
						DevLog.Warn("No IDataContext provided. Cannot validate API key.");
						return Task.FromResult(new AuthenticationTicket(null, null));
					}

					if (DataContext.ValidateApiToken(headerValues[0]))
					{
						// The claim's type is the key itself and its value is "True"; the filter
						// attribute matches this pair.
						var identity = WindowsIdentity.GetCurrent();
						identity.AddClaim(new Claim(headerValues[0], true.ToString()));
						return Task.FromResult(new AuthenticationTicket(identity, null));
					}
				}
				// This is also reached when a key was present but failed validation.
				DevLog.Warn("{0} header token is not present.", "X-Api-Key");
			}
			
			return Task.FromResult(new AuthenticationTicket(null, null));
		}
	}
}
