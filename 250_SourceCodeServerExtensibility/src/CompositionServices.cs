/*
 * Hosts a MEF composition service in the server. Init stores the marshalling interfaces, reads the
 * host port and execution path from the configuration manager, and reads a second port from the
 * setup file beside the assemblies. Only after all of that succeeds does it publish itself through
 * Instance. GetContainer builds one CompositionContainer per configuration section name, from that
 * section's catalogs over the Extensions folder plus this type's own exports. It caches each
 * container in a static dictionary under a lock and reuses it afterwards, and Unload disposes
 * every cached container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Server.Extensibility.Configuration;


namespace SourceCode.Server.Extensibility
{
  public class CompositionServices : IHostableService, IHostableType
  {
    public static readonly System.Xml.Linq.XNamespace Namespace = "http://schemas.k2.com/server/extensibility";
    public static readonly string Source = typeof(CompositionServices).FullName;

    /// <summary>
    /// This cache is keyed by configuration section name and shared by every instance. It is also
    /// the lock object in GetContainer, and Unload swaps it to null.
    /// </summary>
    private static Dictionary<string, CompositionContainer> _containers = new Dictionary<string, CompositionContainer>();

    internal static Logger _logger;
    private string _root;

    #region MEF exports

    /// <summary>
    /// These static properties become exports once GetContainer adds a TypeCatalog of this type, so
    /// composed parts can import the marshalling interfaces and ports.
    /// </summary>
    [Export(typeof(IServiceMarshalling))]
    public static IServiceMarshalling ServiceMarshalling { get; private set; }

    [Export(typeof(IServerMarshaling))]
    public static IServerMarshaling ServerMarshaling { get; private set; }

    [Export("SourceCode.HostServer.Port", typeof(int))]
    public static int HostServerPort { get; private set; }

    [Export("SourceCode.K2Server.Port", typeof(int))]
    public static uint K2ServerPort { get; private set; }

    #endregion

    /// <summary>
    /// Instance is assigned only at the end of a successful Init, so null means startup has not
    /// finished or has failed.
    /// </summary>
    public static CompositionServices Instance { get; private set; }

    #region Explicit interface implementations

    event ServiceEvent IHostableService.serviceEvent
    {
      add { }
      remove { }
    }

    void IHostableService.SetSessionManager(ISessionManager SessionManager)
    {
      //ignore sessions
    }

    void IHostableType.Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
    {
      // A failed Init leaves Instance null, so a later call tries again; a successful one makes
      // every later call return here.
      if (Instance != null) return;

      CompositionServices.ServiceMarshalling = ServiceMarshalling;
      CompositionServices.ServerMarshaling = ServerMarshaling;

      _logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).FullName);
      LogMessage("Init", SourceCode.Server.Extensibility.LogMessage.Starting);
      var configManager = ServerMarshaling.GetConfigurationManagerContext();

      try
      {
        if (configManager == null)
          throw new InvalidOperationException(Properties.Resources.NoConfigurationManager);

        HostServerPort = configManager.Port;
        _root = configManager.AssemblyExecutionPath;

        var k2ServerSetupPath = Path.Combine(configManager.AssemblyExecutionPath, "K2Server.setup");
        // XDocument.Load throws if the setup file is missing. The catch below then logs the error
        // and Instance stays null.
        this.LoadK2ServerSetup(System.Xml.Linq.XDocument.Load(k2ServerSetupPath));

        LogMessage("Init", SourceCode.Server.Extensibility.LogMessage.Started);
        Instance = this;
      }
      catch (Exception ex)
      {
        LogError("Init", ex, SourceCode.Server.Extensibility.LogMessage.StartFailed);
      }
    }

    private void LoadK2ServerSetup(System.Xml.Linq.XDocument doc)
    {
      // This takes the first matching Port element's Value attribute. If none exists, the uint
      // cast of a null XAttribute throws and Init fails.
      K2ServerPort = (uint)doc.Elements("Setup").Elements("K2Server").Elements("Communications").Elements("Communication")
                              .Elements("Port").Attributes("Value")
                              .FirstOrDefault();
    }

    void IHostableType.Unload()
    {
      // Interlocked.Exchange detaches the dictionary in one step, so a second Unload sees null and
      // does nothing.
      var containers = Interlocked.Exchange(ref _containers, null);

      if (containers != null)
      {
        foreach (var c in containers)
          c.Value.Dispose();

        containers.Clear();
      }
    }

    #endregion


    public CompositionContainer GetContainer(string configurationName, ComposablePartCatalog additionalCatalog)
    {
      CompositionContainer container = null;

      // This is a _terrible_ lock, but the issue is that the Root catalog must be
      // locked while mapping the SourceCode.Execution.Host.Core assembly. The only
      // possible way of doing this would be to create a k2host section, pass the cat
      // through and expose it as a child export, but that won't work. This lock makes
      // the container retrieval process single threaded. Once it's created, this has
      // no effect on the rest of the code.
      lock (_containers)
      {
        // A cached container is returned as it is, so an additionalCatalog passed on a later call
        // for the same name is not used.
        if (_containers.TryGetValue(configurationName, out container))
          return container;

        var extensionDirectory = Path.Combine(_root, "Extensions");

        var section = (CatalogsConfigurationSectionBase)ConfigurationManager.GetSection(configurationName);

        if (section == null)
          throw new ConfigurationErrorsException(Properties.Resources.NoConfigurationSection);

        var catalog = new AggregateCatalog(section.CreateCatalogs(extensionDirectory).ToArray());
        // Adding this type makes its static exports available to parts in every container.
        catalog.Catalogs.Add(new TypeCatalog(typeof(CompositionServices))); // For ServiceManagers

        if (additionalCatalog != null)
          catalog.Catalogs.Add(additionalCatalog);

        container = new CompositionContainer(catalog);

        // Needed for CompositionExtensions
        AttributedModelServices.ComposeExportedValue(container, container);

        // The container is stored only after it is fully built. Because this happens inside the
        // lock, two threads cannot add the same name.
        _containers.Add(configurationName, container);
      }

      return container;
    }

    private void LogMessage(string method, LogMessage message, params object[] arguments)
    {
      // Logging failures are swallowed so that they never interrupt Init or its error handling.
      try
      {
        var arrayStrings = LogConvertToStrings(arguments);

        if (_logger != null)
          _logger.LogMessage(Source + "::" + method, (long)message, arrayStrings);
      }
      catch (Exception) { }
    }

    private void LogError(string method, Exception exception, LogMessage message, params object[] arguments)
    {
      try
      {
        var arrayStrings = LogConvertToStrings(arguments);

        if (_logger != null)
          _logger.LogExceptionMsg(Source + "::" + method, (long)message, arrayStrings, exception);
      }
      catch (Exception) { }
    }

    private static string[] LogConvertToStrings(object[] arguments)
    {
      // A null array passes through as null. Null elements become the text "null" and other
      // elements use ToString, so {5, null} becomes {"5", "null"}.
      if (arguments == null)
        return null;

      string[] converted = new string[arguments.Length];

      for (int i = 0; i < arguments.Length; i++)
      {
        if (arguments[i] == null)
          converted[i] = "null";
        else if (arguments[i] is string)
          converted[i] = (string)arguments[i];
        else
          converted[i] = arguments[i].ToString();
      }

      return converted;
    }
  }
}
