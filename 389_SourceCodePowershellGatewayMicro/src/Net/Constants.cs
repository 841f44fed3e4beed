/*
 * Gathers the fixed strings used to address the gateways: an API path segment, route names for
 * each gateway's controllers, and the JSON media type and HTTP header names. The values are
 * grouped into nested classes by gateway, so routes with the same name, such as Ping, stay
 * separate.
 */
namespace SourceCode.Powershell.GatewayMicro.Net
{
    internal static class Constants
    {
        internal static string Api = "api";

        internal static class MeerkatGatewayControllers
        {
            internal static string AppIndex = "appindex";
            internal static string Aadv1 = "aadv1";
            internal static string Spv1 = "spv1";
        }

        internal static class Http
        {
            internal const string JsonMediaType = "application/json";
            internal const string ClientRequestIdHeader = "client-request-id";
            /// <summary>
            /// Unlike the two header names above it, this is a static field rather than a const, so
            /// it can be reassigned at run time.
            /// </summary>
            internal static string SubscriptionKeyHeader = "Ocp-Apim-Subscription-Key";
        }

        internal static class ArmadilloGateWayControllers
        {
            /// <summary>
            /// The Armadillo routes are capitalised, while the Badger and FireAnt routes use lower
            /// case, such as "ping".
            /// </summary>
            internal const string Ping = "Health";
            internal const string Config = "Config";
        }

        internal static class BadgerGateWayControllers
        {
            internal const string Ping = "ping";
            internal const string Subscriptions = "subscriptions";
            internal const string Providers = "providers";
            internal const string Environments = "environments";
            /// <summary>
            /// These values contain slashes, so each one names a multi-segment path rather than a
            /// single controller.
            /// </summary>
            internal const string AadProviderInstances = "providers/aad/instances";
            internal const string SpoProviderInstances = "providers/spo/instances";
            internal const string SqsValet = "valets/sqs";
            internal const string Sqd = "sqd";
        }

        internal static class FireAntGateWayControllers
        {
            internal const string Ping = "ping";
            internal const string Tenants = "tenants";
            internal const string Subscriptions = "subscriptions";
            internal const string Environments = "environments";
        }
    }
}
