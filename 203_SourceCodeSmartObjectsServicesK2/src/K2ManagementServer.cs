namespace SourceCode.SmartObjects.Services.K2Management
{
  using SourceCode.Hosting.Client.BaseAPI;

  /// <summary>
  /// A management service that calls one kind of host server API, opened for the caller's session.
  /// </summary>
  public abstract class K2ManagementServer<T> : K2ManagementServerBase
    where T : BaseAPI, new()
  {
    protected K2ManagementServer(BrokerBase brokerBase)
      : base(brokerBase)
    {
    }

    /// <summary>
    /// Returns the API with its connection open; the caller disposes the connection.
    /// </summary>
    protected T GetBaseAPIServer()
    {
      return GetBaseAPIServer<T>();
    }

    protected TServer GetBaseAPIServer<TServer>()
      where TServer : BaseAPI, new()
    {
      return new K2Connection<TServer>(BrokerBase).Server;
    }
  }
}
