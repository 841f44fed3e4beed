/*
 * Names the object and method to execute, along with auth data. AuthHeader defaults to
 * "Authorization", and [NotLogged] keeps Auth and the storage connection string out of
 * destructured logs.
 */
using Destructurama.Attributed;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class ExecuteDefinition : IAuthenticatedRequest, ILoggingRequest
    {
        public string? Object { get; set; }

        public string? Method { get; set; }

        [NotLogged]
        public string? Auth { get; set; }

        public string AuthHeader { get; set; } = "Authorization";

        [NotLogged]
        public string? AzureStorageConnectionString { get; set; }
    }
}
