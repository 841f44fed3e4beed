/*
 * Disposable HTTP client contract: token-free GetAsync and GetByteArrayAsync, token-taking
 * QueryAsync and GetStreamAsync, and properties exposing a RetryDecision and an
 * InstructionSetBuilder.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Providers.AAD.Builder;
using SourceCode.Sync.Providers.AAD.Elephant;

namespace SourceCode.Sync.Providers.AAD.Net
{
    internal interface IAadHttpClient : IDisposable
    {
        RetryDecision RetryDecision { get; }

        Task<byte[]> GetByteArrayAsync(Uri requestUri);

        Task<HttpResponseMessage> GetAsync(Uri requestUri);

        InstructionSetBuilder InstructionSetBuilder { get; }

        Task QueryAsync(Uri queryUri, string accessToken, CancellationToken cancellationToken);

        Task<Stream> GetStreamAsync(Uri query, string accessToken);
    }
}
