namespace SourceCode.SmartObjects.Services.K2Management
{
  using System;
  using SourceCode.SmartObjects.Services.K2Management.Extensions;

  /// <seealso cref="System.IDisposable" />
  public class K2Connection<T> : IDisposable
    where T : SourceCode.Hosting.Client.BaseAPI.BaseAPI, new()
  {
    /// <summary>
    /// Wraps a typed server API connection; disposing closes the connection.
    /// </summary>
    private readonly SourceCode.Hosting.Client.BaseAPI.BaseAPI _server;
    private bool _disposed;

    /// <summary>
    /// Opens the connection straight away, so a constructor failure leaves nothing to dispose.
    /// </summary>
    internal K2Connection(string connectionString)
    {
      _server = new T();
      _server.CreateConnection();
      _server.Connection.Open(connectionString);
    }

    /// <summary>
    /// Opens on the session connection string and then impersonates the session user, so calls run
    /// with that user's rights.
    /// </summary>
    public K2Connection(BrokerBase brokerBase) : this(brokerBase.SessionConnectionString)
    {
      _server.Connection.ImpersonateSessionUser(brokerBase);
    }

    public bool Disposed => _disposed;

    public T Server => _server as T;

    #region Methods 
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeat calls do nothing, so Dispose may be called more than once.
      if (_disposed)
        return;

      if (disposing)
      {
        if (_server?.Connection != null)
          _server.Connection.Dispose();
      }

      _disposed = true;
    }
    #endregion
  }
}
