namespace SourceCode.WebDesigner.ServerProvider
{
  using SourceCode.Designer.Client;
  using SourceCode.EnvironmentSettings.Client;
  using SourceCode.SmartObjects.Authoring;
  using SourceCode.SmartObjects.Client;
  using SourceCode.SmartObjects.Management;
  using SourceCode.Workflow.Management;
  using System;
  using System.Xml.XPath;
  using System.Security.Principal;
  using System.Collections.Generic;
  using SourceCode.Hosting.Client.BaseAPI;
  using SourceCode.Workflow.Client;

  /// <summary>
  /// This is the base class for accessing the server. You should only
  /// use this class when you are needing to make direct calls to the server.
  /// </summary>
  public class ServerConnectionClass : IProvideBaseAPI, IServiceProvider
  {

    #region Public Properties

    /// <summary>
    /// Gets the host server connection string from the base API.
    /// </summary>
    /// <value>Host server connection string</value>
    public string HostServerConnectionString
    {
      get
      {
        // This is evaluated on every access, not cached.
        return GetHostServerConnectionString();
      }
    }

    /// <summary>
    /// Gets the workflow server connection string.
    /// </summary>
    /// <value>Workflow server connection string</value>
    public string WorkflowServerConnectionString
    {
      get
      {
        return GetWorkflowServerConnectionString();
      }
    }

    #endregion

    #region Object Methods

    /// <summary>
    /// Returns shared baseapi
    /// </summary>
    /// <typeparam name="T">Type to pull</typeparam>
    /// <returns>Instance of an api</returns>
    public static T GetBaseApi<T>() where T : BaseAPI, new()
    {
      return ConnectionClass.GetBaseApi<T>();
    }

    #region GetWorkflowClientConnection

    /// <summary>
    /// Gets the workflow client connection based on the workflow
    /// connection string.
    /// </summary>
    /// <returns>An open connection</returns>
    public static SourceCode.Workflow.Client.Connection
      GetWorkflowClientConnection()
    {
      // The caller owns the returned open connection and must close it.
      SourceCode.Workflow.Client.Connection connection =
          new SourceCode.Workflow.Client.Connection();
      SourceCode.Workflow.Client.ConnectionSetup connectionSetup =
          new SourceCode.Workflow.Client.ConnectionSetup();

      connectionSetup.ParseConnectionString(
          GetWorkflowServerConnectionString());
      connection.Open(connectionSetup);

      return connection;
    }

    #endregion GetWorkflowClientConnection

    #region GetWorkflowServerConnectionString

    /// <summary>
    /// Gets the workflow server connection string.
    /// </summary>
    /// <returns>Connection string from the configuration file</returns>
    public static string GetWorkflowServerConnectionString()
    {
      SourceCode.Workflow.Client.ConnectionSetup config =
        new SourceCode.Workflow.Client.ConnectionSetup();
      // This throws NullReferenceException if the WorkflowServer connection string is missing from
      // configuration.
      config.ParseConnectionString(System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString);

      SourceCode.Workflow.Client.ConnectionSetup cs =
        new SourceCode.Workflow.Client.ConnectionSetup();
      cs.ParseConnectionString(ConnectionClass.GetWorkflowServerConnectionString());
      // The port comes from local configuration, and the other parameters come from the shared
      // connection string.
      cs.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port] = config.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port];
      // The raw connection-string parameter is removed so it is not echoed back inside the rebuilt
      // string.
      cs.ConnectionParameters.Remove(SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.ConnectionString);
      return cs.ConnectionString;
    }

    #endregion GetWorkflowServerConnectionString

    #region GetHostServerConnectionString

    /// <summary>
    /// Gets the host server connection string from the base API.
    /// </summary>
    /// <returns>Host server connection string</returns>
    public static string GetHostServerConnectionString()
    {
      return ConnectionClass.GetHostServerConnectionString();
    }

    #endregion GetHostServerConnectionString

    /// <summary>
    /// Returns a new instance of an EnvironmentSettingsManager object.
    /// </summary>
    /// <returns>A new EnvironmentSettingsManager object.</returns>
    public IEnvironmentSettingsManager GetEnvironmentSettingsManagerInstance()
    {
      // Every call creates a new manager, and the caller must dispose it.
      IEnvironmentSettingsManager result = new EnvironmentSettingsManager();
      return result;
    }

    /// <summary>
    /// Gets an instance of the designer management client.
    /// </summary>
    /// <returns>A new designer management client.</returns>
    public IDesignerClient GetDesignerManagementClient()
    {
      var client = GetBaseApi<BeltaTiaManagementClient>();
      return client;
    }

    /// <summary>
    /// Gets an instance of the workflow management client.
    /// </summary>
    /// <returns>A new workflow management client.</returns>
    public IWorkflowManagementClient GetWorkflowManagementClient()
    {
      var managementClient = new WorkflowManagementClient();
      return managementClient;
    }

    /// <summary>
    /// Gets a new instance of a SmartObject client server
    /// </summary>
    /// <returns>ISmartObjectClientServerClient Object</returns>
    public ISmartObjectClientServerClient GetSmartObjectClientServer()
    {
      return new SmartObjectClientServerClient();
    }

    /// <summary>
    /// Gets a new instance of smart object management server
    /// </summary>
    /// <returns>ISmartObjectManagementServerClient Object</returns>
    public ISmartObjectManagementServer GetSmartObjecManagementServer()
    {
      return new SmartObjectManagementServerWrapper();
    }

    public ISmartObjectDefinition GetSmartObjecDefinition()
    {
      return new SmartObjectDefinitionWrapper();
    }

    /// <summary>
    /// IDG Version of GetService used to get an instance of a given service type
    /// </summary>
    /// <param name="serviceType">Type of service object to retreive</param>
    /// <returns>Service Object</returns>
    public object GetService(Type serviceType)
    {
      // Types are compared exactly, so a derived or unknown type returns null, as IServiceProvider
      // expects.
      if (serviceType == typeof(IEnvironmentSettingsManager))
      {
        return GetEnvironmentSettingsManagerInstance();
      }

      if (serviceType == typeof(IDesignerClient))
      {
        return GetDesignerManagementClient();
      }

      if (serviceType == typeof(IWorkflowManagementClient))
      {
        return GetWorkflowManagementClient();
      }

      if (serviceType == typeof(ISmartObjectClientServerClient))
      {
        return GetSmartObjectClientServer();
      }

      if (serviceType == typeof(ISmartObjectManagementServer))
      {
        return GetSmartObjecManagementServer();
      }

      if (serviceType == typeof(ISmartObjectDefinition))
      {
        return GetSmartObjecDefinition();
      }

      return null;
    }
    #endregion
  }

}
