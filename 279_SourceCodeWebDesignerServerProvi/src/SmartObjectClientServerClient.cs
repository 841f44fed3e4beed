namespace SourceCode.WebDesigner.ServerProvider
{
  using Newtonsoft.Json;
  using SourceCode.SmartObjects.Authoring;
  using SourceCode.SmartObjects.Client;
  using SourceCode.SmartObjects.Management;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;

  /// <summary>
  /// Implementes a client wrapper around the smart object client server for IDG
  /// </summary>
  public sealed class SmartObjectClientServerClient : ISmartObjectClientServerClient, IDisposable
  {
    #region Fields

    /// <summary>
    /// The value 1 means disposed or not yet built, and 0 means live.
    /// </summary>
    private volatile int _isDisposed;
    private readonly SmartObjectClientServer _smartObjectClientServer;
    private readonly SmartObjectManagementServer _smartObjectManagementServer;
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="SmartObjectClientServerClient"/> class.
    /// </summary>
    public SmartObjectClientServerClient()
    {
      // The flag stays at 1 until both APIs are obtained, so a failed constructor leaves the
      // object reported as disposed.
      this._isDisposed = 1;
      this._smartObjectClientServer = ConnectionClass.GetBaseApi<SmartObjectClientServer>();
      this._smartObjectManagementServer = ConnectionClass.GetBaseApi<SmartObjectManagementServer>();
      this._isDisposed = 0;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets a value indicating whehter the object is disposed
    /// </summary>
    public bool IsDisposed => this._isDisposed == 1;
    #endregion

    #region IDisposable implementation
    /// <summary>
    /// Disposes the ClientServer Objects
    /// </summary>
    /// <param name="disposing">bool indicating disposing operation</param>
    private void Dispose(bool disposing)
    {
      // Interlocked.Exchange lets only the first caller run the cleanup, even when calls race.
      if (!disposing || Interlocked.Exchange(ref this._isDisposed, 1) != 0)
        return;

      if (_smartObjectClientServer.Connection != null)
      {
        if (_smartObjectClientServer.Connection.IsConnected)
          _smartObjectClientServer.Connection.Close();

        // Closing happens before DeleteConnection, and each server is cleaned up independently.
        _smartObjectClientServer.DeleteConnection();
      }

      if (_smartObjectManagementServer.Connection != null)
      {
        if (_smartObjectManagementServer.Connection.IsConnected)
          _smartObjectManagementServer.Connection.Close();

        _smartObjectManagementServer.DeleteConnection();
      }
    }

    /// <summary>
    /// Disposes the ClientServer Objects
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
    }
    #endregion

    #region GetSmartObject
    /// <summary>
    /// Returns the SmartObject object with the given Name
    /// </summary>
    /// <param name="systemName">SmartObject Name</param>
    /// <returns>SmartObject object</returns>
    public SmartObject GetSmartObject(string systemName)
    {
      return _smartObjectClientServer.GetSmartObject(systemName);
    }
    #endregion

    #region GetSmartObjects
    /// <summary>
    /// Returns a list of SmartObject objects with for the given list of names
    /// </summary>
    /// <param name="sysnames">List of SmartObject Names</param>
    /// <returns>Array of SmartObject objects with given names</returns>
    public SmartObject[] GetSmartObjects(string[] sysnames)
    {
      return _smartObjectClientServer.GetSmartObjects(sysnames);
    }
    #endregion

    #region GetSmartObjectDetails
    /// <summary>
    /// Takes in the smartobject name and gets the smartobject details and properties from the smartobject object
    /// and returns as JSON string
    /// </summary>
    /// <param name="systemName"></param>
    /// <returns></returns>
    public string GetSmartObjectDetails(string systemName)
    {
      if (string.IsNullOrWhiteSpace(systemName))
        throw new ArgumentNullException("systemName");

      // A missing SmartObject is not checked here, so the client library's behaviour decides the
      // result.
      var smartObject = GetSmartObject(systemName);

      return
        JsonConvert.SerializeObject(new
        {
          Guid = smartObject.Guid,
          Name = smartObject.Name,
          DisplayName = smartObject.Metadata.DisplayName,
          Description = smartObject.Metadata.Description,
          SmartObjectTypes = smartObject.Types
        });
    }
    #endregion

    #region GetSmartObjectMethodDetails
    /// <summary>
    /// Takes in the smartobject name and the method name and returns the display name
    /// and type of the method
    /// </summary>
    /// <param name="smartObjectSystemName">SmartObject System Name</param>
    /// <param name="methodSystemName">SmartObject Method System Name</param>
    /// <returns>JSON string representation of the SmartObject Method</returns>
    public string GetSmartObjectMethodDetails(string smartObjectSystemName, string methodSystemName)
    {
      if (string.IsNullOrWhiteSpace(smartObjectSystemName))
        throw new ArgumentNullException("smartObjectSystemName");

      if (string.IsNullOrWhiteSpace(methodSystemName))
        throw new ArgumentNullException("methodSystemName");

      var smartObject = GetSmartObject(smartObjectSystemName);
      // GetSmartObjectMethod throws InvalidOperationException when no method matches.
      var smartObjectMethod = GetSmartObjectMethod(smartObject, methodSystemName);

      return JsonConvert.SerializeObject(new
      {
        DisplayName = smartObjectMethod.Metadata.DisplayName,
        SmartObjectMethodType = smartObjectMethod.Type.ToString()
      });
    }
    #endregion

    #region GetServiceInstanceNameBySmoNameAndServiceType
    /// <summary>
    /// Returns the names of service instances, across all execution blocks of all methods, whose
    /// service type matches case-insensitively. Duplicates are kept, one for each block that uses
    /// an instance.
    /// </summary>
    public List<string> GetServiceInstanceNameBySmoNameAndServiceType(string smartObjectName, string serviceType)
    {
      if (string.IsNullOrWhiteSpace(smartObjectName))
        throw new ArgumentNullException("smartObjectName");

      if (string.IsNullOrWhiteSpace(serviceType))
        throw new ArgumentNullException("serviceType");

      // A new provider is made per call just to obtain a definition parser.
      ServerConnectionClass serviceProvider = new ServerConnectionClass();
      var smartObjectDefinition = (ISmartObjectDefinition)serviceProvider.GetService(typeof(ISmartObjectDefinition));
      var xml = this._smartObjectManagementServer.GetSmartObjectDefinition(smartObjectName);

      List<ServiceInstance> serviceInstances =
      smartObjectDefinition.Create(xml).Methods.Cast<SmartMethodDefinition>().SelectMany(method => method.ExecutionBlocks.Cast<ExecutionBlock>(), (method, executionBlock) => executionBlock.ServiceInstance).ToList();

      return serviceInstances.Where(x => x.ServiceType.ToString().Equals(serviceType, StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).ToList();
    }
    #endregion

    #region GetSmartObjectMethod

    /// <summary>
    /// Gets the SmartObject Method given the Smart Object and the method system name
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="methodSystemName"></param>
    /// <returns></returns>
    private SmartMethodBase GetSmartObjectMethod(SmartObject smartObject, string methodSystemName)
    {
      SmartMethodBase x = null;

      // Search Read/List Methods
      if (smartObject.ListMethods.Contains(methodSystemName))
      {
        // List methods are searched before other methods, so a list method wins when both share a
        // name.
        x = smartObject.ListMethods[methodSystemName];
      }
      // Search Implicit Methods
      else if (smartObject.Methods.Contains(methodSystemName))
      {
        x = smartObject.Methods[methodSystemName];
      }
      else
      {
        var smartObjectDisplayName = smartObject.Metadata?.DisplayName;
        // The error names the SmartObject by display name when it has one, otherwise by system
        // name.
        var smartObjectName = !string.IsNullOrEmpty(smartObjectDisplayName) ? smartObjectDisplayName : smartObject.Name;
        throw new InvalidOperationException(string.Format(Properties.Resources.ex_unable_to_find_smo_method, smartObjectName, methodSystemName));
      }

      return x;
    }
    #endregion
  }

}
