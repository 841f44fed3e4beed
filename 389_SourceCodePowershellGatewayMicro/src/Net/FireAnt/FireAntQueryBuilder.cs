/*
 * Builds FireAnt gateway URIs for health, tenants, subscriptions and environments by resolving
 * {Api}/{version}/... against a base URI. The paths nest:
 * tenants/{tenantId}/subscriptions/{subscriptionId}/environments/{kuid}. Each level has a base
 * builder for the collection and an instance builder for one item. Only the tenant instance path
 * ends in a slash.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    internal static class FireAntQueryBuilder
    {
        internal static class Health
        {
            internal static Uri BuildFireAntPingUri(Uri baseUri)
            {
                var resolvedPingUri = new Uri(baseUri, Constants.Api + "/" + GlobalVariables.FireAntApiVersion + "/" + "ping");
                return resolvedPingUri;
            }
        }

        internal static class Tenant
        {
            internal static Uri BuildTenantBaseQuery(Uri baseUri)
            {
                // There is no trailing slash, so a relative path resolved against this URI would
                // replace tenants rather than be added after it.
                var resolvedGetTenantUri =
                    new Uri(baseUri, Constants.Api + "/" + GlobalVariables.FireAntApiVersion + "/" + "tenants");

                return resolvedGetTenantUri;
            }
            
            internal static Uri BuildTenantInstanceQuery(Uri baseUri, Guid tenantId)
            {
                // The Guid's default ToString gives the same hyphenated form as D, and a trailing
                // slash is added, unlike the other FireAnt builders.
                var tenant = Constants.Api + "/" +
                             GlobalVariables.FireAntApiVersion + "/" +
                             "tenants" + "/" +
                             tenantId + "/";

                var resolvedTenantUri = new Uri(
                    baseUri,
                    tenant
                );

                return resolvedTenantUri;
            }
        }

        internal static class Subscription
        {
            internal static Uri BuildSubscriptionBaseQuery(Uri baseUri, Guid tenantId)
            {
                var resolvedBaseUri = new Uri
                (
                    baseUri,
                    $"{Constants.Api}/{GlobalVariables.FireAntApiVersion}/{"tenants"}/{tenantId:D}/{"subscriptions"}"
                );

                return resolvedBaseUri;
            }
            
            internal static Uri BuildFireAntSubscriptionInstanceQuery(Uri baseUri, Guid tenantId, Guid subscriptionId)
            {
                var resolvedInstanceUri = new Uri
                (
                    baseUri,
                    $"{Constants.Api}/{GlobalVariables.FireAntApiVersion}/{"tenants"}/{tenantId:D}/{"subscriptions"}/{subscriptionId:D}"
                );

                return resolvedInstanceUri;
            }
        }
        

        internal static class Environment
        {
            internal static Uri BuildEnvironmentBaseQuery(Uri baseUri, Guid tenantId, Guid subscriptionId)
            {
                var resolvedBaseUri = new Uri
                (
                    baseUri,
                    $"{Constants.Api}/{GlobalVariables.FireAntApiVersion}/{"tenants"}/{tenantId:D}/{"subscriptions"}/{subscriptionId:D}/{"environments"}"
                );

                return resolvedBaseUri;
            }
            
            /// <summary>
            /// kuid is a string inserted as given. No illegal-character check runs here, unlike in
            /// the Badger builders.
            /// </summary>
            internal static Uri BuildFireAntEnvironmentInstanceQuery(Uri baseUri, Guid tenantId, Guid subscriptionId, string kuid)
            {
                var resolvedInstanceUri = new Uri
                (
                    baseUri,
                    $"{Constants.Api}/{GlobalVariables.FireAntApiVersion}/{"tenants"}/{tenantId:D}/{"subscriptions"}/{subscriptionId:D}/{"environments"}/{kuid}"
                );

                return resolvedInstanceUri;
            }
        }
    }
}
