/*
 * Holds one check's status, a readable description and an arbitrary payload object.
 */
using SourceCode.BeltaTia.Enums;

namespace SourceCode.BeltaTia.Conversion.Models
{
	public class HealthCheckResult
	{
		public HealthStatus Status { get; set; }

		public string Description { get; set; }

		public object Data { get; set; }
	}
}
