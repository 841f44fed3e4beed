/*
 * Implements HTTP Basic authentication as an ASP.NET module. On AuthenticateRequest it reads the
 * Authorization header and decodes the user name and password. It then checks them against a
 * short-lived cache of hashed credentials or by opening a host server connection with them.
 * Success replaces HttpContext.User with a generic principal, a rejected login ends the request
 * with 401, and server or network errors end it with 500 or 503. On EndRequest, any 401 response
 * gets a WWW-Authenticate challenge carrying a realm.
 */
#region Namespaces.

using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Net;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Security.Principal;
using System.Security.Cryptography;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using System.Security;

#endregion

namespace SourceCode.Services.Authentication
{
	public class BasicAuthenticationModule : IHttpModule
	{
		/// <summary>
		/// Reloaded at the start of every AuthenticateRequest; context_EndRequest reads whatever
		/// that handler last stored, so it relies on the authenticate step having run first.
		/// </summary>
		private Configuration.BasicAuthenticationConfigurationElement Configuration;

		private const string AUTH_TYPE_ID = "HostServerBasicAuth";
		private const string CACHE_PREFIX = "_cp_HostServerBasicAuth_";

		/// <summary>
		/// Initializes the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		public void Init(System.Web.HttpApplication context)
		{
			context.AuthenticateRequest += new System.EventHandler(context_AuthenticateRequest);
			context.EndRequest += new System.EventHandler(context_EndRequest);
		}

		private void context_AuthenticateRequest(object sender, System.EventArgs e)
		{
			this.Configuration = SourceCode.Services.Configuration.ServicesConfigurationSection.Current.BasicAuthentication;

			HttpContext context = System.Web.HttpContext.Current;

			//If the user is already authenticated then don't check for Auth header
			try
			{
				// Requests that already carry a non-anonymous Windows identity skip Basic
				// handling, and if reading LogonUserIdentity throws, the request is also left as
				// it is.
				if (context.Request.IsAuthenticated && !context.Request.LogonUserIdentity.IsAnonymous)
					return;
			}
			catch // Potentially a context exception
			{
				return;
			}

			if (this.IsHeaderPresent)
			{
				// Basic authentication is not enabled, continue
				if (!this.Configuration.Enabled)
					return;

				// The 403 is thrown outside the try below, so it reaches ASP.NET as an
				// HttpException instead of being turned into a 500 response.
				if (this.Configuration.RequireSSL)
				{
					if (!context.Request.IsSecureConnection)
					{
						// Not https
						throw new HttpException(403, "SSL required for Basic Authentication");
					}
				}
				HttpApplication app = (HttpApplication)sender;
				try
				{
					// A failed check ends the pipeline here with a bare Basic challenge;
					// EndRequest still runs and, seeing the 401, adds the realm challenge as well.
					if (!this.Authenticate())
					{
						app.Context.Response.Status = "401 Unauthorized";
						app.Context.Response.StatusCode = 401;

						//Send Authentication Header
						app.Context.Response.AddHeader("WWW-Authenticate", "Basic");

						//Complete Request
						app.CompleteRequest();
					}

				}
				catch (System.Net.Sockets.SocketException ex)
				{
					// Socket failures while reaching the host server are reported as 503, with the
					// exception message appended to the status line.
					app.Context.Response.Status = "503 Service unavailable - " + ex.Message;
					app.Context.Response.StatusCode = 503;
					app.CompleteRequest();
				}
				catch (Exception ex)
				{
					app.Context.Response.Status = "500 Internal Server Error - " + ex.Message;
					app.Context.Response.StatusCode = 500;
					app.CompleteRequest();
				}
			}
		}

		private void context_EndRequest(object sender, System.EventArgs e)
		{
			if (this.Configuration.Enabled)
			{
				HttpContext context = System.Web.HttpContext.Current;
				if (context.Response.StatusCode == 401)
				{
					if (this.Configuration.RequireSSL)
					{
						if (!context.Request.IsSecureConnection)
						{
							// No WWW-Authenticate header if not https
							return;
						}
					}

					// Only 401 responses get the realm challenge, and with RequireSSL set, only
					// when the request came over HTTPS.
					this.SendAuthenticationHeader();
				}
			}
		}

		public void Dispose()
		{
		}

		private bool Authenticate()
		{
			string rawAuth = HttpContext.Current.Request.Headers["Authorization"];
			string username = string.Empty;
			string password = string.Empty;

			// ParseAuthHeader rejects headers without both a user name and a non-empty password,
			// so those fall through to the failure event.
			if (null != rawAuth && rawAuth.StartsWith("Basic") && this.ParseAuthHeader(rawAuth, out username, out password))
			{
				username = Helpers.UnescapeAlways(username);
				// The unqualified name is kept for the cache key, while username is overwritten
				// below with the fully qualified name that ValidateUser returns.
				var authenticatedUser = username;
				// Check cache
				if (this.IsCredentialCached(username, password))
				{
					// A cache hit skips the host server; the principal name is rebuilt by
					// qualifying the user name again, which yields the same value ValidateUser
					// would return.
					BasicAuthenticationModule.SetPrincipal(this.Qualify(username).FQN);
					return true;
				}
				// Validate
				if (this.ValidateUser(username, password, out username))
				{
					if (this.Configuration.CachingEnabled) this.CacheCredential(authenticatedUser, password);
					BasicAuthenticationModule.SetPrincipal(username);

					// Success
					(new AuthenticationSuccessEvent(this, username)).Raise();
					return true;
				}
			}

			// Fail
			(new AuthenticationFailureEvent(this, username)).Raise();
			return false;
		}

		private FQName Qualify(string username)
		{
			FQName fq = new FQName(username);
			// Example: a plain "bob" with no label becomes an FQName built from
			// DefaultSecurityLabel and "bob".
			if (string.IsNullOrEmpty(fq.Label))
				fq = new FQName(this.Configuration.DefaultSecurityLabel, username);
			return fq;
		}

		private bool ValidateUser(string username, string password, out string newUser)
		{
			return this.ValidateUser(username, password, WebConfigurationManager.ConnectionStrings["HostServer"].ConnectionString, out newUser);
		}

		private bool ValidateUser(string username, string password, string connectionString, out string newUser)
		{
			FQName fq = this.Qualify(username);
			newUser = fq.FQN;

			SCConnectionStringBuilder cs = new SCConnectionStringBuilder(connectionString);
			cs.UserID = fq.Name;
			cs.Password = password;
			cs.WindowsDomain = fq.ProviderName;
			cs.SecurityLabelName = fq.Label;
			cs.Integrated = false;
			// Example: provider "CORP" and name "bob" give UserID "CORP\bob" with WindowsDomain
			// emptied, so the provider travels inside the user id.
			if (!string.IsNullOrEmpty(cs.WindowsDomain))
			{
				cs.UserID = cs.WindowsDomain + "\\" + cs.UserID;
				cs.WindowsDomain = "";
			}

			BaseAPI api = null;
			try
			{
				api = new BaseAPI();
				api.CreateConnection();
				try
				{
					api.Connection.Open(cs.ToString());
					return api.Connection.IsAuthenticated;
				}
				catch (SourceCode.Hosting.Exceptions.AuthenticationException)
				{
					return false;
				}
				catch (Exception e)
				{
					// Authentication errors raised by the host server library count as a failed login
					if (e.Source == "SourceCode.HostServerLib")
					{
						return false;
					}
					throw;
				}
			}
			finally
			{
				// The connection is closed on every path, including rethrown exceptions.
				if (api != null && api.Connection != null)
				{
					api.Connection.Close();
				}
			}
		}

		protected bool IsHeaderPresent
		{
			get
			{
				string rawAuth = HttpContext.Current.Request.Headers["Authorization"];
				return !string.IsNullOrEmpty(rawAuth) && rawAuth.StartsWith("Basic");
			}
		}

		protected bool IsAnotherHeaderPresent
		{
			get
			{
				string rawAuth = HttpContext.Current.Request.Headers["Authorization"];
				return !string.IsNullOrEmpty(rawAuth) && !rawAuth.StartsWith("Basic");
			}
		}

		private static void SetPrincipal(string username)
		{
			GenericIdentity identity = new GenericIdentity(username, AUTH_TYPE_ID);
			// Roles are null, so IsInRole on this principal returns false for any role.
			GenericPrincipal principal = new GenericPrincipal(identity, null);
			System.Web.HttpContext.Current.User = principal;
		}

		private bool ParseAuthHeader(string authHeader, out string username, out string password)
		{
			username = null;
			password = null;

			if (string.IsNullOrEmpty(authHeader) ||
			  !authHeader.StartsWith("Basic") ||
			  authHeader.Length < "Basic".Length + 1)
			  return false;

			//Decode Header
			string authHeaderValue = authHeader.Substring("Basic".Length + 1);
			// Bad Base64 throws a FormatException, which ends the request as a 500. The decoded
			// bytes are read as UTF-8.
			string usernamePassword = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(authHeaderValue));

			//Split Username password
			int passwordPos = usernamePassword.LastIndexOf(':');
			if (passwordPos <= 1)
			{
				return false;
			}

			// LastIndexOf puts any earlier colon into the user name: "a:b:pw" gives user "a:b" and
			// password "pw".
			username = usernamePassword.Substring(0, passwordPos);
			password = usernamePassword.Substring(passwordPos + 1);

			//Do not allow blank username or passwords
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
				return false;

			return true;
		}

		private void CacheCredential(string username, string password)
		{
			string id = this.GetIdentifier(username, password);
			try
			{
				// Cache.Add keeps an existing entry instead of replacing it, so adding again does
				// not extend the absolute expiry of CachingDuration minutes.
				HttpContext.Current.Cache.Add(id, "ok", null, DateTime.Now.AddMinutes(this.Configuration.CachingDuration), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
				(new CredentialCacheAddEvent(this, username)).Raise();
			}
			catch (Exception ex)
			{
				(new CredentialCacheAddErrorEvent(this, username, ex)).Raise();
			}
		}

		private bool IsCredentialCached(string username, string password)
		{
			// With caching off, this returns false without raising a hit or miss event.
			if (!this.Configuration.CachingEnabled)
				return false;
			string id = this.GetIdentifier(username, password);
			bool hit = HttpContext.Current.Cache[id] != null;
			if (hit)
			{
				(new CredentialCacheHitEvent(this, username)).Raise();
				return hit;
			}
			else
			{
				(new CredentialCacheMissEvent(this, username)).Raise();
				return hit;
			}
		}

		/// <summary>
		/// The key is the SHA-256 hash of "user:password" in UTF-8, Base64-encoded to 44 characters
		/// after CACHE_PREFIX. The password itself is never used as the key, and a changed password
		/// misses the cache.
		/// </summary>
		private string GetIdentifier(string username, string password)
		{
			SHA256CryptoServiceProvider csp = new SHA256CryptoServiceProvider();
			string combo = username + ":" + password;
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(combo);
			byte[] hb = csp.ComputeHash(bytes);

			return CACHE_PREFIX + Convert.ToBase64String(hb);
		}

		private void SendAuthenticationHeader()
		{
			HttpContext context = HttpContext.Current;

			string realm = this.Configuration.Realm;
			if (string.IsNullOrEmpty(realm))
			{
				// Without a configured realm, the machine's host name is used.
				realm = Dns.GetHostName();
			}

			context.Response.StatusCode = 401;

			context.Response.AddHeader("WWW-Authenticate", string.Format("Basic realm=\"{0}\"", realm));
		}
	}
}
