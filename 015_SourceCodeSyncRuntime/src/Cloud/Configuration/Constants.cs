/*
 * String constants for the configuration gateway: the config controller name, the JSON media type,
 * the "api" path segment and a default API version that is already in "v" form.
 */
namespace SourceCode.Sync.Runtime.Cloud.Configuration
{
    internal static class Constants
    {
        internal static class ArmadilloGateWayControllers
        {
            internal const string Config = "config";
        }

        #region Http
        internal static class Http
        {
            internal const string JsonMediaType = "application/json";
        }
        #endregion

        internal static string Api = "api";

        internal static string ArmadilloApiVersion = "v1.0";
    }
}
