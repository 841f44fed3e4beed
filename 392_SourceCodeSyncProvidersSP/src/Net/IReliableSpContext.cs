/*
 * Declares a disposable query runner with a settable access token, client context and retry count.
 */
using System;

namespace SourceCode.Sync.Providers.SP.Net
{
  interface IReliableSpContext : IDisposable
  {
    string AccessToken { get; set; }

    int RetryCount { get; }

    ISpClientContext SpClientContext { get; set; }

    void ExecuteQuery(QueryDetails queryDetails);
  }
}
