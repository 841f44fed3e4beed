/*
 * Carries a username, password, caching flag, auth data and provider name as plain settable
 * properties.
 */
namespace SourceCode.Deployment.SharePoint.Web
{
    public class SecondaryAuthenticationCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool CacheCredentials { get; set; }
        public string AuthData { get; set; }
        public string ProviderName { get; set; }
    }
}
