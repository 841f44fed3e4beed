/*
 * Combines named health check results into one overall status by picking the most severe state
 * found.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.BeltaTia.Enums;

namespace SourceCode.BeltaTia.Models
{
    public class HealthCheckResponse
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, HealthCheckResult> Results { get; set; }

        /// <summary>
        /// States are tested in fixed order (Unhealthy, Maintenance, Degraded, Unknown) and the
        /// first match wins, so results of Degraded and Maintenance report Maintenance.
        /// </summary>
        public HealthStatus Status
        {
            get
            {
                // With no results nothing is failing, so a null or empty dictionary reports
                // Healthy.
                if (Results == null || Results.Count == 0)
                {
                    return HealthStatus.Healthy;
                }

                if (Results.Values.Any(r => r.Status == HealthStatus.Unhealthy))
                {
                    return HealthStatus.Unhealthy;
                }

                if (Results.Values.Any(r => r.Status == HealthStatus.Maintenance))
                {
                    return HealthStatus.Maintenance;
                }

                if (Results.Values.Any(r => r.Status == HealthStatus.Degraded))
                {
                    return HealthStatus.Degraded;
                }

                if (Results.Values.Any(r => r.Status == HealthStatus.Unknown))
                {
                    return HealthStatus.Unknown;
                }

                // Reached only when every result is Healthy.
                return HealthStatus.Healthy;
            }
        }
    }

    /// <summary>
    /// One named check's outcome, stored in HealthCheckResponse.Results under its name.
    /// </summary>
    public class HealthCheckResult
    {
        public HealthStatus Status { get; set; }
        public string Description { get; set; }
        public object Data { get; set; }
    }
}
