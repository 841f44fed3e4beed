namespace SourceCode.Security.Identity.WebServices.Common
{

    /// <summary>
    /// These strings are the shared key names for session and resource data, so writers and readers
    /// must use the same constant; changing a value breaks lookup of data stored under the old key.
    /// </summary>
    public static class OAuthConsts
    {
        public const string ResourceID = "ResourceID";
        public const string PrimaryCredentialID = "PrimaryCredentialID";
        public const string K2Fqn = "K2FQN";
        public const string Originator = "Originator";
        public const string ResourceAudience = "ResourceAudience";

        // Well-known custom state
        public const string Return_Uri = "return_uri";

        // whether to transparently use consent, in the case an OIDC admin_consent action could occur for the current resource
        // which should redirect to the settings page to do so
        public const string AdminConsentPrompt = "admin_consent";

        /// <summary>
        /// Lower-case snake case follows OAuth parameter naming, unlike the Pascal case keys above.
        /// </summary>
        public const string ClientId = "client_id";

        public const string EntityId = "entity_id";
    }

}
