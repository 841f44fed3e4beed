/*
 * Shape of one health check's outcome: status, description and arbitrary data.
 */
using SourceCode.Web.Api.Scim.Models;
namespace SourceCode.Web.Api.Scim.Interfaces
{
    public interface IHealthCheckResult
    {
        HealthStatus Status { get; set; }
        string Description { get; set; }
        object Data { get; set; }
    }
}
