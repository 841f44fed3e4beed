/*
 * Delegate for an asynchronous handler given an AadPageInfo and a CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.AAD
{
    public delegate Task OnNextPageAsync(AadPageInfo pageInfo, CancellationToken cancellationToken);
}
