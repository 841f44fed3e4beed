/*
 * Holds secondary sign-in credentials and provider details as plain settable values with no
 * validation.
 */
namespace SourceCode.Forms.Utilities
{
	public class SecondaryAuthenticationCredentials
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public bool CacheCredentials { get; set; }
		public string AuthData { get; set; }
		public string ProviderName { get; set; }
	}
}
