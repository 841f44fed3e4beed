/*
 * Holds the process-wide gateway settings as static, settable properties: endpoint URIs, API
 * versions, a subscription key and a certificate thumbprint. Every reader sees the last value
 * assigned.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro
{
    public static class GlobalVariables
    {
        public static Uri FireAntUri { get; set; }
        public static Uri BadgerUri { get; set; }
        public static string SubscriptionKey { get; set; }
        public static string BadgerApiVersion { get; set; }
        public static string FireAntApiVersion { get; set; }
        public static Uri ArmadilloUri { get; set; }
        public static string ArmadilloApiVersion { get; set; }
        public static string ArmadilloCertThumbprint { get; set; }
        public static Uri MeerkatUri { get; set; }
    }
}
