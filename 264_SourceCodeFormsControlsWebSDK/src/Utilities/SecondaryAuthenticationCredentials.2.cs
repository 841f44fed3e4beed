/*
 * Plain data holder for a second set of credentials: user name, password, a CacheCredentials flag,
 * extra authentication data and a provider name.
 */
namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    public class SecondaryAuthenticationCredentials
    {
        public string Username
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public bool CacheCredentials
        {
            get;
            set;
        }

        public string AuthData
        {
            get;
            set;
        }

        public string ProviderName
        {
            get;
            set;
        }
    }
}
