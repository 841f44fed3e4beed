/*
 * Abstraction for downloading resource text, so ConnectorService can take a substitute through its
 * internal constructor.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Clients
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface IGenericAppsClient
    {
        Task<string> GetContentAsync(string url, CancellationToken cancellationToken);
    }
}
