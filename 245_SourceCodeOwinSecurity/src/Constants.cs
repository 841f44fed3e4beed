/*
 * Header name and values for WWW-Authenticate challenges written by the handlers; the format's {0}
 * receives the realm.
 */
namespace SourceCode.Owin.Security
{
	internal class Constants
	{
		public const string WwwAuthenticateHeader = "WWW-Authenticate";

		public const string BasicAuthorizationHeaderFormat = "Basic realm={0}";

		public const string NegotiateHeader = "Negotiate";

		public const string NtlmHeader = "NTLM";
	}
}
