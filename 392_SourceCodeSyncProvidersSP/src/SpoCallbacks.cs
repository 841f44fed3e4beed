using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.SP
{
    /// <summary>
    /// A shared delegate for OnStatusChanged.
    /// </summary>
    /// <param name="statusInfo">The Status information.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>An awaitable task.</returns>
    public delegate Task OnStatusChanged(
        StatusInfo statusInfo,
        System.Threading.CancellationToken cancellationToken);
}
