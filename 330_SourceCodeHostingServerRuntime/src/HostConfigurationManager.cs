/*
 * Implements the host server's configuration manager by drawing on two back ends. The hosting
 * framework supplies the port, FIPS flag, execution path, licensing, user counts and session
 * counts. A configuration service client stores features, variables, service types and services.
 * The public constructor builds that client from the endpoint and an optional certificate in
 * appSettings, while the internal constructor accepts a ready client. Feature and variable writes
 * wrap client errors in InvalidOperationException, whereas reads log a debug message and fall back
 * to false, null or an empty sequence.
 */
namespace SourceCode.Hosting.Server.Runtime
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Linq;
  using System.Reflection;
  using System.Security.Cryptography.X509Certificates;

  using SourceCode.Configuration.Client;
  using SourceCode.Configuration.Client.Helpers;
  using SourceCode.Configuration.Client.Interfaces;
  using SourceCode.Configuration.Client.Models;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.Hosting.Utilities;
  using SourceCode.Licensing;
  using SourceCode.Logging;

  using Service = SourceCode.Hosting.Server.Interfaces.Service;
  using ServiceType = SourceCode.Hosting.Server.Interfaces.ServiceType;

  public class HostConfigurationManager : IConfigurationManager2
  {
    private readonly string _filePath;
    private readonly Interfaces.IFramework _framework;
    private readonly IConfigurationClient _configurationClient;
    /// <summary>
    /// Static, so the endpoint is shared by every instance. GetClient overwrites it whenever the
    /// public constructor runs, and the ConfigurationServiceEndpoint property fills it on first
    /// read if it is still null.
    /// </summary>
    private static Uri _configurationServiceEndpoint;
    private readonly ILogger _logger;

    /// <summary>
    /// The client is built before the constructor body runs, so a missing or malformed
    /// configurationEndpoint setting makes construction throw.
    /// </summary>
    public HostConfigurationManager(Interfaces.IFramework framework)
      : this(framework, GetClient(framework))
    {
    }

    /// <summary>
    /// Lets a caller supply its own client, such as a test double, instead of one built from
    /// appSettings; both arguments are required.
    /// </summary>
    internal HostConfigurationManager(Interfaces.IFramework framework, IConfigurationClient configurationClient)
    {
      if (framework == null)
      {
        throw new ArgumentNullException("framework");
      }

      if (configurationClient == null)
      {
        throw new ArgumentNullException("configurationClient");
      }

      _framework = framework;
      // The logger comes from the framework's hosted services. Every later use goes through ?., so
      // a null result only silences the debug messages and never causes a failure.
      _logger = (ILogger)_framework.GetHostedService(typeof(ILogger));
      _configurationClient = configurationClient;

      // ConfigurationUserLevel.None opens the application-wide config of the running executable
      // rather than a per-user file; its path is what HostServerConfigFileName returns.
      _filePath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
    }

    /// <summary>
    /// Does nothing; all setup is done in the constructor.
    /// </summary>
    public void Init()
    {
    }

    public Uri ConfigurationServiceEndpoint
    {
      get { return _configurationServiceEndpoint ?? (_configurationServiceEndpoint = GetConfigurationServiceEndpoint()); }
    }

    private static IConfigurationClient GetClient(Interfaces.IFramework framework)
    {
      if (framework == null)
      {
        throw new ArgumentNullException("framework");
      }

      // Sets the shared static endpoint as a side effect, so the property later returns this value
      // without parsing the setting again.
      _configurationServiceEndpoint = GetConfigurationServiceEndpoint();

      X509Certificate2 clientCertificate = GetClientCertificate();

      IConfigurationClient configurationClient;
      // When no usable certificate was found, the client is created from the endpoint and
      // environment id alone.
      if (clientCertificate != null)
      {
        configurationClient = ConfigurationClient.Create(_configurationServiceEndpoint, framework.GetEnvironmentId(), clientCertificate);
      }
      else
      {
        configurationClient = ConfigurationClient.Create(_configurationServiceEndpoint, framework.GetEnvironmentId());
      }

      return configurationClient;
    }

    private static X509Certificate2 GetClientCertificate()
    {
      // Any failure is swallowed and yields null, which makes GetClient fall back to the client
      // without a certificate. Failures include a missing setting (Convert.FromBase64String throws
      // on null), invalid Base64 or a wrong password. UserKeySet places the private key in the
      // current user's key store.
      try
      {
        var certificate = ConfigurationManager.AppSettings["EnvironmentOwnerCertificate"];
        var certificatePassword = ConfigurationManager.AppSettings["EnvironmentOwnerCertificatePassword"];

        return new X509Certificate2(Convert.FromBase64String(certificate), certificatePassword, X509KeyStorageFlags.UserKeySet);
      }
      catch
      {
        return null;
      }
    }

    private static Uri GetConfigurationServiceEndpoint()
    {
      try
      {
        return new Uri(ConfigurationManager.AppSettings["configurationEndpoint"]);
      }
      catch (Exception ex)
      {
        // new Uri throws on a null or relative value. The rethrow keeps the original as the inner
        // exception and quotes the raw setting in the message.
        throw new Exception(string.Format("The configurationEndpoint '{0}' is not a valid URI.", ConfigurationManager.AppSettings["configurationEndpoint"]), ex);
      }
    }

    public string AssemblyExecutionPath
    {
      get { return _framework.GetAssemblyExecutionPath(); }
    }

    public string HostServerConfigFileName
    {
      get { return _filePath; }
    }

    public string HostServerDBConnectionName
    {
      get { return "HostserverDb"; }
    }

    public int Port
    {
      get { return _framework.GetPort(); }
    }

    public bool UseFips
    {
      get { return _framework.GetFips(); }
    }

    public bool IsRunningAsService()
    {
      return this._framework.IsRunningAsService();
    }

    public Dictionary<string, K2License> GetLicenses(string hostableTypeName)
    {
      return _framework.GetLicenseManagerContext().GetLicenses(hostableTypeName);
    }

    public int GetUserCount()
    {
      return _framework.GetSecurityManagerContext().GetUserCount();
    }

    public int GetUserCount(bool primaryOnly)
    {
      return _framework.GetSecurityManagerContext().GetUserCount(primaryOnly);
    }

    public int GetUserCount(string securityLabel, bool primaryOnly)
    {
      return _framework.GetSecurityManagerContext().GetUserCount(securityLabel, primaryOnly);
    }

    public int GetActiveSessionCount()
    {
      return _framework.GetSessionManagerContext().GetActiveSessionCount();
    }

    public string GetServerKey()
    {
      return _framework.GetLicenseManagerContext().GetServerKey();
    }

    public string GetFixedKey(string inData)
    {
      return _framework.GetLicenseManagerContext().GetFixedKey(inData);
    }

    public void ResetValidationCount(string licenseKey)
    {
      _framework.GetLicenseManagerContext().ResetValidationCount(licenseKey);
    }

    public K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode)
    {
      // GetCallingAssembly returns the assembly of the method that called ValidateLicense. Only
      // when its public key matches this assembly's does the request reach the license manager;
      // otherwise an exception is thrown.
      bool isValid = GeneralUtils.ComparePublicKeys(Assembly.GetExecutingAssembly(), Assembly.GetCallingAssembly());

      if (isValid)
      {
        return _framework.GetLicenseManagerContext().ValidateLicense(licenseText, licenseData, licenseKey, machineCode);
      }

      throw new Exception("Validation called from invalid source.");
    }

    public void RegisterFeature(string featureName, string displayName, string description, bool isActive)
    {
      try
      {
        _configurationClient.RegisterFeature(featureName, displayName, description, isActive);
      }
      catch (Exception ex)
      {
        // The client error is kept as the inner exception. Unlike the variable writes, nothing is
        // logged before rethrowing.
        throw new InvalidOperationException("Could not register the feature. See inner exception for more details.", ex);
      }
    }

    public void UnregisterFeature(string featureName)
    {
      try
      {
        _configurationClient.UnregisterFeature(featureName);
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Could not unregister the feature. See inner exception for more details.", ex);
      }
    }

    public bool GetFeatureStatus(string featureName)
    {
      try
      {
        // Only FeatureState.Enabled counts as true. Any other state gives false, and so does any
        // exception, which is logged at debug level. Callers therefore cannot tell a disabled
        // feature from an unreachable service.
        return _configurationClient.GetFeatureState(featureName) == FeatureState.Enabled;
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.GetFeatureStatus", GetType()), string.Format("Could not get the status of the feature '{0}'. Exception: {1}", featureName, ex.Message));
      }

      return false;
    }

    public void SetFeatureStatus(string featureName, bool isActive)
    {
      try
      {
        // The bool maps onto FeatureState: true becomes Enabled, false becomes Disabled.
        _configurationClient.UpdateFeatureState(featureName, isActive ? FeatureState.Enabled : FeatureState.Disabled);
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Could not set the status of the feature. See inner exception for more details.", ex);
      }
    }

    public string GetVariable(string variableToken)
    {
      try
      {
        SourceCode.Configuration.Client.Models.Variable variable = _configurationClient.GetVariable(variableToken);
        // A missing variable and a failed lookup both end in the null return below, so null does
        // not distinguish the two.
        if (variable != null)
        {
          return variable.VariableValue;
        }
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.GetVariable", GetType()), string.Format("No variable found: '{0}'. Exception: {1}", variableToken, ex.Message));
      }

      return null;
    }

    public void SetVariable(string variableToken, string variableValue, bool encrypt)
    {
      try
      {
        _configurationClient.SetVariable(variableToken, variableValue, encrypt);
      }
      catch (Exception ex)
      {
        // Write failures are both logged and rethrown, so the caller still sees the error with the
        // client exception inside.
        _logger?.LogDebugMessage(string.Format("{0}.SetVariable", GetType()), string.Format("Could not set the variable '{0}'. Exception: {1}", variableToken, ex.Message));
        throw new InvalidOperationException("Could not set the variable. See inner exception for more details.", ex);
      }
    }

    public void DeleteVariable(string variableToken)
    {
      try
      {
        _configurationClient.DeleteVariable(variableToken);
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.DeleteVariable", GetType()), string.Format("Could not delete the variable '{0}'. Exception: {1}", variableToken, ex.Message));
        throw new InvalidOperationException("Could not delete the variable. See inner exception for more details.", ex);
      }
    }

    public ServiceType GetServiceType(string serviceTypeId)
    {
      try
      {
        var serviceType = _configurationClient.GetServiceType(serviceTypeId);

        if (serviceType != null)
        {
          // Copies the client's model field by field into the hosting interface's ServiceType. A
          // null result from the client, or an exception, leads to a null return.
          return new ServiceType
          {
            DisplayName = serviceType.DisplayName,
            Enabled = serviceType.Enabled,
            Endpoint = serviceType.Endpoint,
            Id = serviceType.Id,
            TimeoutInMinutes = serviceType.TimeoutInMinutes
          };
        }
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.GetServiceType", GetType()), string.Format("No service type found: '{0}'. Exception: {1}", serviceTypeId, ex.Message));
      }

      return null;
    }

    public IEnumerable<ServiceType> GetServiceTypes()
    {
      try
      {
        // Projects each client model into the hosting ServiceType. If the client call throws, an
        // empty array is returned instead of null.
        return _configurationClient.GetServiceTypes().Select(serviceType => new ServiceType
        {
          DisplayName = serviceType.DisplayName,
          Enabled = serviceType.Enabled,
          Endpoint = serviceType.Endpoint,
          Id = serviceType.Id,
          TimeoutInMinutes = serviceType.TimeoutInMinutes
        });
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.GetServiceTypes", GetType()), string.Format("No service types found. Exception: {0}", ex.Message));
      }

      return new ServiceType[] { };
    }

    public Service GetService(string serviceTypeId, int serviceId)
    {
      try
      {
        var service = _configurationClient.GetService(serviceTypeId, serviceId);

        if (service != null)
        {
          // A ServiceType object is always attached, even when the client's service has none. Its
          // fields then default to null, false and 0 through the ?. and ?? operators.
          return new Service
          {
            Id = service.Id,
            IsRunning = service.IsRunning,
            LastUpdateDate = service.LastUpdateDate,
            Node = service.Node,
            Port = service.Port,
            ServiceType = new ServiceType
            {
              DisplayName = service.ServiceType?.DisplayName,
              Enabled = service.ServiceType?.Enabled ?? false,
              Endpoint = service.ServiceType?.Endpoint,
              Id = service.ServiceType?.Id,
              TimeoutInMinutes = service.ServiceType?.TimeoutInMinutes ?? 0
            }
          };
        }
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.GetService", GetType()), string.Format("No service found: '{0}'. Service type: '{1}'. Exception: {2}", serviceId, serviceTypeId, ex.Message));
      }

      return null;
    }

    public IEnumerable<Service> GetServices(string serviceTypeId)
    {
      try
      {
        // Uses the same mapping as GetService, applied to every service of the given type; a
        // failing client call yields an empty array.
        return _configurationClient.GetServices(serviceTypeId).Select(service => new Service
        {
          Id = service.Id,
          IsRunning = service.IsRunning,
          LastUpdateDate = service.LastUpdateDate,
          Node = service.Node,
          Port = service.Port,
          ServiceType = new ServiceType
          {
            DisplayName = service.ServiceType?.DisplayName,
            Enabled = service.ServiceType?.Enabled ?? false,
            Endpoint = service.ServiceType?.Endpoint,
            Id = service.ServiceType?.Id,
            TimeoutInMinutes = service.ServiceType?.TimeoutInMinutes ?? 0
          }
        });
      }
      catch (Exception ex)
      {
        _logger?.LogDebugMessage(string.Format("{0}.GetServices", GetType()), string.Format("No services found.  Service type: '{0}'. Exception: {1}", serviceTypeId, ex.Message));
      }

      return new Service[] { };
    }

    /// <summary>
    /// Explicit interface implementation. It first tries the certificate from appSettings and, when
    /// that yields null, falls back to CertificateHelper's local environment owner certificate.
    /// </summary>
    X509Certificate2 IConfigurationManager2.GetClientCertificate()
    {
      X509Certificate2 certificate = GetClientCertificate();
      if (certificate == null)
      {
        certificate = CertificateHelper.GetLocalEnvironmentOwnerCertificate();
      }

      return certificate;
    }
  }
}
