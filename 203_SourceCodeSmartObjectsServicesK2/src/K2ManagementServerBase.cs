/*
 * Abstract base that holds one broker per instance plus static settings shared by all derived
 * servers: connection strings, database names, the port and the host services. The install type is
 * parsed once from host configuration and then cached. The cache client is built from the broker
 * on first access, and Lazy's default mode runs that factory only once.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
  using System;
  using SourceCode.SmartObjects.Services.K2Management.Attributes;
  using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

  public abstract class K2ManagementServerBase
  {
    #region Fields
    private readonly BrokerBase _brokerBase;
    private Lazy<CacheClient> _cacheClient;
    #endregion
    #region Constructors
    public K2ManagementServerBase(BrokerBase brokerBase)
    {
      _brokerBase = brokerBase;
      _cacheClient = new Lazy<CacheClient>(() => new CacheClient(_brokerBase));
    }
    #endregion
    #region Properties

    public static string DefaultWorkflowServerConnectionString { get; set; }

    public static string HostServerDB { get; set; } 

    /// <summary>
    /// SecurityManager must be assigned before this is read. Parsing ignores case. A value that
    /// fails to parse throws InvalidCastException and leaves the cache empty, so the next read
    /// tries the lookup again.
    /// </summary>
    public static InstallType InstallType
    {
      get
      {
        if (!_installType.HasValue)
        {
          if(Enum.TryParse(SecurityManager.GetHostServerConfigurationValue("[INSTALLTYPE]"), true, out InstallType installType))
          {
            _installType = installType;
          }
          else
          {
            throw new InvalidCastException(nameof(InstallType));
          }
        }

        return _installType.Value;
      }
    }

    public static string SmartBoxDB { get; set; }

    public static int WorkflowServerPort { get; set; }

    public BrokerBase BrokerBase => _brokerBase;

    internal static global::SourceCode.Hosting.Server.Interfaces.IIdentityService IdentityService { get; set; }

    internal static global::SourceCode.Hosting.Server.Interfaces.ISecurityManager SecurityManager { get; set; }

    internal CacheClient CacheClient => _cacheClient.Value;
    private static InstallType? _installType;
    #endregion
  }
}
