/*
 * Describe request body: credentials for the auth header, whose name defaults to "Authorization",
 * plus a storage connection string and configuration entries. [NotLogged] keeps Auth and the
 * connection string out of destructured logs.
 */
using Destructurama.Attributed;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class DescribeRequestModel : IAuthenticatedRequest, ILoggingRequest
    {
        [NotLogged]
        public string? Auth { get; set; }

        public string AuthHeader { get; set; } = "Authorization";

        [NotLogged]
        public string? AzureStorageConnectionString { get; set; }

        public IList<ServiceConfigurationModel> Configuration { get; set; } = [];
    }
}
