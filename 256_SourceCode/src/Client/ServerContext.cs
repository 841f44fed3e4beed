namespace SourceCode.Client
{
  using System;
  using System.Collections.Concurrent;
  using System.Configuration;
  using SourceCode.Client.Identities;
  using SourceCode.Client.Workflow;

  /// <summary>
  /// ServerContext
  /// </summary>
  public class ServerContext :
    IServerContext
  {
    /// <summary>
    /// Gets the <see cref="IServerBinding"/> that was passed into the <see cref="ServerContext" />.
    /// </summary>
    public IServerBinding ServerBinding { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceCode.Client.ServerContext" /> class.
    /// </summary>
    public ServerContext()
      : this(null)
    { }

    /// <summary>
    /// Keyed by the registered interface's type handle, so each interface holds at most one
    /// component.
    /// </summary>
    private readonly ConcurrentDictionary<RuntimeTypeHandle, IServiceProvider> _services = new ConcurrentDictionary<RuntimeTypeHandle, IServiceProvider>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceCode.Client.ServerContext" /> class.
    /// </summary>
    /// <param name="serverBinding">The server binding.</param>
    public ServerContext(IServerBinding serverBinding = null)
    {
      // The binding must be resolved before the factories run, because they receive this context
      // and may read ServerBinding.
      ServerBinding = ResolveServerBinding(serverBinding);

      Register<IWorkflowContext>(WorkflowContext.Factory);
      Register<IIdentityContext>(IdentityContext.Factory);
    }

    /// <summary>
    /// Registers the given component into the context.
    /// </summary>
    /// <typeparam name="T">The type of component to register.</typeparam>
    /// <param name="factory">A factory function that creates the component.</param>
    public void Register<T>(Func<IServerContext, T> factory)
      where T : class, IServiceProvider
    {
      if (factory == null)
        throw new ArgumentNullException("factory");

      T newValue = null;
      // The add delegate runs only when no entry exists; an existing registration is always kept,
      // so registering a type twice never replaces the first component.
      var old = _services.AddOrUpdate(
        typeof(T).TypeHandle,
        _ => (IServiceProvider)(newValue = factory(this)),
        (_, old2) => old2) as IDisposable;

      // newValue is set only when the factory ran; if another thread added the entry first, the
      // component built here was never stored and is disposed.
      var current = newValue as IDisposable;
      if (old != current && current != null)
        current.Dispose();
    }

    /// <summary>
    /// Returns an object that represents a service provided by the context.
    /// </summary>
    /// <param name="serviceType">A service that is to be retrieved from the context.</param>
    /// <returns>An object that represents the requested service or null if the <paramref name="serviceType"/> is not found.</returns>
    public object GetService(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      // The binding is answered directly and is never stored in the service table.
      if (serviceType == typeof(IServerBinding))
        return ServerBinding;

      IServiceProvider service;
      // Matching is by exact type handle; asking for a concrete class or a base interface falls
      // through to the components below.
      if (_services.TryGetValue(serviceType.TypeHandle, out service))
        return service;

      // Go through all extended components if any
      foreach (var extendedService in _services.Values)
      {
        var extendedServiceInstance = extendedService.GetService(serviceType);
        if (extendedServiceInstance != null)
          return extendedServiceInstance;
      }

      return null;
    }

    /// <summary>
    /// Resolve the server binding using the available parameters.
    /// </summary>
    /// <param name="serverBinding">The Server binding</param>
    /// <returns>A <see cref="IServerBinding"/> based on the given <paramref name="serverBinding"/> or one constructed using the given parameters.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Could not find connection string '{0}' in the <code>ConnectionStrings</code> section.\r\nEnsure that a connection string '{0}' is registered in the connectionStrings section of your web.config file.
    /// or
    /// Could not find connection string '{0}' in the <code>ConnectionStrings</code> section.\r\nEnsure that a connection string '{0}' is registered in the connectionStrings section of your web.config file.
    /// </exception>
    private static IServerBinding ResolveServerBinding(IServerBinding serverBinding)
    {
      string hostServerConnectionString = null;
      string workflowConnectionString = null;

      // A supplied binding is used as given, so configuration is read only when none is passed.
      if (serverBinding != null)
        return serverBinding;

      // Apply and validate the Host Server ConnectionString
      if (string.IsNullOrEmpty(hostServerConnectionString))
      {
        ConnectionStringSettings connectionStringSetting = ConfigurationManager.ConnectionStrings["CALRELIO.HostServer"];

        if (connectionStringSetting == null || string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
          throw new ArgumentOutOfRangeException("serverBinding", string.Format(Properties.Resources.ArgumentOutOfRange_NoDefaultConnectionString, "HostServerConnectionString", "CALRELIO.HostServer"));

        hostServerConnectionString = connectionStringSetting.ConnectionString;
      }

      // Apply and validate the Workflow Server ConnectionString
      if (string.IsNullOrEmpty(workflowConnectionString))
      {
        ConnectionStringSettings connectionStringSetting = ConfigurationManager.ConnectionStrings["CALRELIO.Workflow"];

        if (connectionStringSetting == null || string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
          throw new ArgumentOutOfRangeException("serverBinding", string.Format(Properties.Resources.ArgumentOutOfRange_NoDefaultConnectionString, "WorkflowConnectionString", "CALRELIO.Workflow"));

        workflowConnectionString = connectionStringSetting.ConnectionString;
      }

      return new ServerBinding(workflowConnectionString, hostServerConnectionString);
    }
  }
}
