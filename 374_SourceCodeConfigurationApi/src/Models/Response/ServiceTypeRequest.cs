/*
 * Body of a service type request, carrying no id. DisplayName and Endpoint are required, while
 * Enabled and TimeoutInMinutes default to false and 0.
 */
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Configuration.Api.Models.Response
{
    public class ServiceTypeRequest
    {
        [Required]
        public string DisplayName { get; set; }

        [Required]
        public string Endpoint { get; set; }

        public bool Enabled { get; set; }

        public int TimeoutInMinutes { get; set; }
    }
}
