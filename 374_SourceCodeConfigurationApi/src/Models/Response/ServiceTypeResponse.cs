/*
 * Holds a read-only service type returned by the API, filled by ToServiceTypeResponse. Id takes
 * the DTO's ID, and the other values are copied unchanged through the constructor.
 */
namespace SourceCode.Configuration.Api.Models.Response
{
    public class ServiceTypeResponse
    {
        public ServiceTypeResponse(Guid id, string displayName, string endpoint, bool enabled, int timeoutInMinutes)
        {
            Id = id;
            DisplayName = displayName;
            Endpoint = endpoint;
            Enabled = enabled;
            TimeoutInMinutes = timeoutInMinutes;
        }

        public Guid Id { get; }

        public string DisplayName { get; }

        public string Endpoint { get; }

        public bool Enabled { get; }

        public int TimeoutInMinutes { get; }
    }
}
