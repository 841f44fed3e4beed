using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents the response to a health check.
    /// </summary>
    public class HealthCheckResponse : IHealthCheckResponse
    {
        /// <summary>
        /// Gets or sets the overall status of this response.
        /// </summary>
        /// <value>
        /// The overall status of this response.
        /// </value>
        public HealthStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the collection of individual results, from which we derived the overall <see cref="Status"/>.
        /// </summary>
        /// <value>
        /// The collection of individual results, from which we derived the overall <see cref="Status"/>.
        /// </value>
        public Dictionary<string, IHealthCheckResult> Results { get; } = new Dictionary<string, IHealthCheckResult>();
    }
}
