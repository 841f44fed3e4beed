using SourceCode.Sync.Providers.SP.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.SP.Net
{
  /// <summary>
  /// This is a custom interface for making HTTP requests to SharePoint
  /// </summary>
  interface ISpHttpClient: IDisposable
  {
    /// <summary>
    /// Gets the provider context for updating access tokens.
    /// </summary>
    /// <value>The provider context.</value>
    IProviderContext ProviderContext { get; }

    /// <summary>
    /// Gets the site users.
    /// </summary>
    /// <returns></returns>
    Task<IDictionary<int, SpUser>> GetSiteUsers();

    /// <summary>
    /// Gets the site groups.
    /// </summary>
    /// <returns></returns>
    Task<IDictionary<int, SpGroup>> GetSiteGroups();

    /// <summary>
    /// The stream is returned with a 200 OK or other 2xx success status code.
    /// </summary>
    /// <remarks>
    /// If the response contains a 401 response, the bearer token will be renewed and the request reattempted.
    /// </remarks>
    /// <param name="queryUri">The query URI.</param>
    /// <returns>A stream of the response.</returns>
    Task<Stream> GetStreamAsync(Uri queryUri);

    /// <summary>
    /// Get the <see cref="HttpResponseMessage"/> asynchronously with the custom configuration.
    /// </summary>
    /// <remarks>
    /// If the response contains a 401 response, the bearer token will be renewed and the request reattempted.
    /// </remarks>
    /// <param name="queryUri">The query URI.</param>
    /// <param name="completionOption">The completion option.</param>
    /// <returns>The response message.</returns>
    Task<HttpResponseMessage> GetAsync(Uri queryUri, HttpCompletionOption completionOption);

    /// <summary>
    /// Executes the HTTP GET reliably.
    /// </summary>
    /// <param name="queryUri">The query URI.</param>
    Task<string> ExecuteReliableWebRequest(Uri queryUri);
  }
}
