/*
 * Combines named health check results into one overall status, which is serialized alongside the
 * per-check results.
 */
using Newtonsoft.Json;
using SourceCode.BeltaTia.Enums;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.Conversion.Models
{
	public class HealthCheckResponse
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, HealthCheckResult> Results { get; set; }

		public HealthStatus Status
		{
			get
			{
				// An absent or empty result set counts as Healthy, not Unknown.
				if (Results == null || Results.Count == 0)
				{
					return HealthStatus.Healthy;
				}

				// Precedence runs Unhealthy, Maintenance, Degraded, Unknown, then Healthy; for
				// example, one Degraded and one Maintenance result yields Maintenance.
				if (Results.Values.Any(r => r.Status == HealthStatus.Unhealthy))
				{
					return HealthStatus.Unhealthy;
				}
				else if (Results.Values.Any(r => r.Status == HealthStatus.Maintenance))
				{
					return HealthStatus.Maintenance;
				}
				else if (Results.Values.Any(r => r.Status == HealthStatus.Degraded))
				{
					return HealthStatus.Degraded;
				}
				else if (Results.Values.Any(r => r.Status == HealthStatus.Unknown))
				{
					return HealthStatus.Unknown;
				}
				else
				{
					return HealthStatus.Healthy;
				}
			}
		}
	}
}
