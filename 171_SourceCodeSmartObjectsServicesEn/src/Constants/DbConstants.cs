/*
 * Holds three bracketed token-name strings as compile-time constants, usable only inside this
 * assembly.
 */
#region Imports


#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Constants
{
    internal static class DbConstants
    {
        #region Consts

        /// <summary>
        /// Each value keeps its square brackets as part of the token name.
        /// </summary>
        public const string IntegratorBaseUrlTokenName = @"[INTEGRATION_BASE_URL]";
        public const string IntegratorKeyTokenName = @"[INTEGRATOR_KEY]";
        public const string AccountIdTokenName = @"[ACCOUNT_ID]";

        #endregion
    }
}
