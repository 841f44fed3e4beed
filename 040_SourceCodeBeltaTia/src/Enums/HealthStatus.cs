/*
 * Lists the states a health check can report, written to JSON as their names through the string
 * converter and EnumMember values.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SourceCode.BeltaTia.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HealthStatus
    {
        [EnumMember(Value = "Healthy")]
        Healthy,
        [EnumMember(Value = "Degraded")]
        Degraded,
        [EnumMember(Value = "Unhealthy")]
        Unhealthy,
        [EnumMember(Value = "Unknown")]
        Unknown,
        /// <summary>
        /// HealthCheckResponse ranks this state below Unhealthy but above Degraded and Unknown.
        /// </summary>
        [EnumMember(Value = "Maintenance")]
        Maintenance
    }
}
