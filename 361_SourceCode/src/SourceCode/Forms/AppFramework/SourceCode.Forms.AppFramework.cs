/*
 * Carries five independently settable credential values with no validation, so any property may be
 * null, and CacheCredentials defaults to false.
 */
namespace SourceCode.Forms.AppFramework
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
