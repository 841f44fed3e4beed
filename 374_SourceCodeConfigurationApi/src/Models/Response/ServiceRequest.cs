/*
 * Body of a service request: Name is required, and an omitted Port binds as 0.
 */
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Configuration.Api.Models.Response
{
    public class ServiceRequest
    {
        [Required]
        public string Name { get; set; }

        public int Port { get; set; }
    }
}
