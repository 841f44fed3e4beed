/*
 * Contract for uploading a script file to an environment's scripts endpoint and for building the
 * services URL of the script id that comes back.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Clients
{
    using System.Net.Http;
    using System;
    using System.Threading.Tasks;
    using System.Threading;

    public interface IJsspClient
    {
        Uri BaseAddress { get; }
        UriBuilder GetServicesUriBuilderForScript(Guid scriptId);
        Task<Guid> SendScript(HttpMethod httpMethod, string fileName, string fileContent, CancellationToken cancellationToken);
    }
}
