/*
 * Health-response contract pairing an overall status with check results keyed by name, plus the
 * HealthStatus values. StringEnumConverter and the EnumMember values make Json.NET write statuses
 * as names such as "Degraded" instead of numbers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim.Models
{
    public interface IHealthCheckResponse
    {
        HealthStatus Status { get; set; }
        Dictionary<string, IHealthCheckResult> Results { get; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum HealthStatus
    {
        [EnumMember(Value = "Healthy")]
        Healthy = 0,
        [EnumMember(Value = "Degraded")]
        Degraded = 1,
        [EnumMember(Value = "Unhealthy")]
        Unhealthy = 2,
        [EnumMember(Value = "Unknown")]
        Unknown = 3,
        [EnumMember(Value = "Maintenance")]
        Maintenance = 4
    }
}
