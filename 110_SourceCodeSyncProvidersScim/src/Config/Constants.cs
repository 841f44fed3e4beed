namespace SourceCode.Sync.Providers.Scim.Config
{
    /// <summary>
    /// Constants utilized by this provider.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Default configuration settings used by this provider.
        /// </summary>
        public static class Defaults
        {
            /// <summary>
            /// Internal configuration element used to configure the SCIM Valet page size for enumeration calls.
            /// </summary>
            public const int ScimValetPageSize = 50;
        }

        /// <summary>
        /// Constants related to the configuration of the provider.
        /// </summary>
        public static class SyncConfig
        {
            /// <summary>
            /// Key for setting and retrieving the synchronization token from the <see cref="SourceCode.Sync.Config.Authentication"/> settings.
            /// </summary>
            public const string TokenKey = "Token";
            /// <summary>
            /// Key for setting and retrieving the swap state token from the <see cref="SourceCode.Sync.Config.Authentication"/> settings.
            /// </summary>
            public const string SetStateKey = "SetState";
        }
    }
}
