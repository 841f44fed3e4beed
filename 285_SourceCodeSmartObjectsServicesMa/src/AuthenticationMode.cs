namespace SourceCode.SmartObjects.Services.Management
{
    #region AuthenticationMode Enumeration

    /// <summary>
    /// The numeric values are fixed explicitly; renumbering them would change how existing values
    /// map to these names.
    /// </summary>
    public enum AuthenticationMode
    {

        /// <summary>
        /// The service account.
        /// </summary>
        ServiceAccount = 0,

        /// <summary>
        /// The impersonate.
        /// </summary>
        Impersonate = 1,

        /// <summary>
        /// The SSO.
        /// </summary>
        SSO = 2,

        /// <summary>
        /// The static.
        /// </summary>
        Static = 3,

        /// <summary>
        /// The oauth
        /// </summary>
        OAuth = 4,
    }

    #endregion
}
