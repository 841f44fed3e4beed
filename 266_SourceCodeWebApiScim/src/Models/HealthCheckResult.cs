using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents the result of an individual health check.
    /// </summary>
    public class HealthCheckResult : IHealthCheckResult
    {
        /// <summary>
        /// Gets the status of this particular result.
        /// </summary>
        public HealthStatus Status { get; set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public object Data { get; set; }
    }
}
