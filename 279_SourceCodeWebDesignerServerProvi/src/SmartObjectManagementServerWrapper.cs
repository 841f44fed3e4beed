/*
 * Wraps a SmartObjectManagementServer obtained through ConnectionClass.GetBaseApi behind
 * ISmartObjectManagementServer and exposes only definition lookup by system name. Disposal closes
 * an open connection, deletes it, and runs at most once.
 */
namespace SourceCode.WebDesigner.ServerProvider
{
  using SourceCode.SmartObjects.Client;
  using System;
  using System.Threading;
  using SourceCode.SmartObjects.Management;

  /// <summary>
  /// Implementes a client wrapper around the smart object management server for IDG
  /// </summary>
  public sealed class SmartObjectManagementServerWrapper : ISmartObjectManagementServer, IDisposable
  {
    private readonly SmartObjectManagementServer _smartObjectManagementServer;
    private volatile int _isDisposed;

    public SmartObjectManagementServerWrapper()
    {
      this._isDisposed = 1;
      this._smartObjectManagementServer = ConnectionClass.GetBaseApi<SmartObjectManagementServer>();
      this._isDisposed = 0;
    }

    public string GetSmartObjectDefinition(string systemName)
    {
      return this._smartObjectManagementServer.GetSmartObjectDefinition(systemName);
    }

    public bool IsDisposed => this._isDisposed == 1;

    private void Dispose(bool disposing)
    {
      // Interlocked.Exchange sets the flag and returns its old value, so only the first caller,
      // which sees 0, goes on, and later or concurrent calls return at once.
      if (!disposing || Interlocked.Exchange(ref this._isDisposed, 1) != 0)
        return;

      if (_smartObjectManagementServer.Connection == null)
        return;

      if (_smartObjectManagementServer.Connection.IsConnected)
        _smartObjectManagementServer.Connection.Close();

      _smartObjectManagementServer.DeleteConnection();
    }

    public void Dispose()
    {
      this.Dispose(true);
    }
  }
}
