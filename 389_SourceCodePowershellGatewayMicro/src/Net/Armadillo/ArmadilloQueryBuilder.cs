/*
 * Builds Armadillo gateway URIs by resolving a relative path of the form {Api}/{version}/...
 * against a base URI. Constants.Api supplies the first segment and
 * GlobalVariables.ArmadilloApiVersion the second. Config has two builders: one for the collection
 * and one for a single id, both ending in a slash.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.Net.Armadillo
{
    internal static class ArmadilloQueryBuilder
    {
        internal static class Health
        {
            internal static Uri BuildArmadilloPingUri(Uri baseUri)
            {
                var resolvedPingUri = new Uri(baseUri, Constants.Api + "/" + GlobalVariables.ArmadilloApiVersion + "/" + "Health");
                return resolvedPingUri;
            }
        }

        internal static class Config
        {
            internal static Uri BuildPearlConfigQuery(Uri baseUri)
            {
                var path = Constants.Api + "/" +
                           GlobalVariables.ArmadilloApiVersion + "/" +
                           "Config/";
                
                var resolvedConfigUri = new Uri(baseUri, path);
                return resolvedConfigUri;
            }
            
            internal static Uri BuildPearlConfigInstanceQuery(Uri baseUri, Guid subscriptionId)
            {
                // The Guid is formatted with D, as 32 hex digits in hyphenated 8-4-4-4-12 groups.
                // The trailing slash keeps later relative paths under the id.
                var path = $"{Constants.Api}/{GlobalVariables.ArmadilloApiVersion}/{"Config"}/{subscriptionId:D}/";
                
                var resolvedConfigInstanceUri = new Uri(baseUri, path);
                return resolvedConfigInstanceUri;
            }
        }
    }
}
