/*
 * Defines ASP.NET health-monitoring events that record authentication outcomes and credential
 * cache activity. Each event passes a message, the sender and a code from EventCodes to a
 * System.Web.Management base class, which formats the event and hands it to the configured
 * providers. The success and failure events use the base class's username field. The cache events
 * put the username into the message text. The add-error event also carries the exception that
 * caused it.
 */
using System;
using System.Web.Management;

namespace SourceCode.Services.Authentication
{
	internal class EventCodes
	{
		private const int _offset = 0x186A0;

		/// <summary>
		/// Custom web event codes must be above WebEventCodes.WebExtendedBase (100000). Values
		/// below that are reserved by ASP.NET, so these codes run from 100001 to 100006.
		/// </summary>
		public const int AuthenticationFailure = 100001;

		public const int AuthenticationSuccess = 100002;

        public const int CacheHit = 100003;

		public const int CacheMiss = 100004;

		public const int CacheAdd = 100005;

		public const int CacheAddError = 100006;
	}

	public class AuthenticationFailureEvent : WebAuthenticationFailureAuditEvent
	{
		public AuthenticationFailureEvent(object sender, string username)
            : base("Authentication failure", sender, EventCodes.AuthenticationFailure, username)
		{
		}
	}

	public class AuthenticationSuccessEvent : WebAuthenticationSuccessAuditEvent
	{
		public AuthenticationSuccessEvent(object sender, string username)
            : base("Authentication success", sender, EventCodes.AuthenticationSuccess, username)
		{
		}
	}

    /// <summary>
    /// Shared audit base for the cache events, so the three can be handled or filtered as one type.
    /// It has no username field, so subclasses fold the name into the message, for example "Cache
    /// hit for: " plus the name.
    /// </summary>
    public abstract class CacheEvents : WebAuditEvent
    {
        public CacheEvents(string message, object sender, int eventcode)
            : base(message, sender, eventcode)
        {
        }
    }

	public class CredentialCacheHitEvent : CacheEvents
	{
		public CredentialCacheHitEvent(object sender, string username) : 
            base(string.Concat("Cache hit for: ", username), sender, EventCodes.CacheHit)
		{
		}
	}

	public class CredentialCacheMissEvent : CacheEvents
	{
		public CredentialCacheMissEvent(object sender, string username) : 
            base(string.Concat("Cache miss for: ", username), sender, EventCodes.CacheMiss)
		{
		}
	}

	public class CredentialCacheAddEvent : CacheEvents
	{
		public CredentialCacheAddEvent(object sender, string username) : 
            base(String.Concat("Credential identifier added for: ", username), sender, EventCodes.CacheAdd)
		{
		}
	}

	/// <summary>
	/// Derives from WebErrorEvent rather than the audit base, so it is reported as an error event
	/// with the exception attached.
	/// </summary>
	public class CredentialCacheAddErrorEvent : WebErrorEvent
	{
		private Exception _exception;

		public CredentialCacheAddErrorEvent(object sender, string username, Exception exception) :
			base(String.Concat("Failed to add credential identifier for: ", username), sender, EventCodes.CacheAddError, exception)
		{
			_exception = exception;
		}

		public override void FormatCustomEventDetails(WebEventFormatter formatter)
		{
			base.FormatCustomEventDetails(formatter);
			// Adds the full exception text, including its stack trace, after the standard details.
			formatter.AppendLine(_exception.ToString());
		}
	}
}
