/*
 * Carries the credentials, the normalized environment host and per-session account data.
 * AssureSignService builds one from configuration with the four-argument constructor, which leaves
 * AccountID unset. Credentials and environment are fixed once constructed, while account ID, name
 * and session token stay settable.
 */
namespace SourceCode.SmartObjects.Services.AssureSign
{
    using SourceCode.SmartObjects.Services.AssureSign.Interfaces;

    internal class ServiceContext : IServiceContext, System.ICloneable
    {
        internal ServiceContext(string apiKey, string apiUsername, string contextUsername, string environmentUrl, string accountID)
        {
            ApiKey = apiKey;
            ApiUsername = apiUsername;
            ContextUsername = contextUsername;
            EnvironmentUrl = environmentUrl;
            AccountID = accountID;
        }

        internal ServiceContext(string apiKey, string apiUsername, string contextUsername, string environmentUrl)
        {
            ApiKey = apiKey;
            ApiUsername = apiUsername;
            ContextUsername = contextUsername;
            EnvironmentUrl = environmentUrl;
        }

        public string ApiKey { get; private set; }

        public string ApiUsername { get; private set; }

        public string ContextUsername { get; private set; }

        // The Account ID
        public string AccountID { get; set; }

        // The Account Username
        public string AccountName { get; set; }

        public string SessionToken { get; set; }

        public string EnvironmentUrl { get; private set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, and since every property is a string, setting the
        /// copy's session token leaves the original unchanged.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
