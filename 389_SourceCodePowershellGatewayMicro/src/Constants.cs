/*
 * Keeps module name strings in one place, so cmdlets that share a module refer to it through the
 * same constant.
 */
namespace SourceCode.Powershell.GatewayMicro
{
    /// <summary>
    /// Nouns that several cmdlets share.
    /// </summary>
    internal static class Constants
    {
        internal static class ModuleName
        {
            internal const string ProviderSync = "ProviderSync";
            internal const string PearlConfig = "PearlConfig";
            internal const string SpoIdentityProviderConfig = "SpoIdentityProviderConfig";
        }
    }
}
