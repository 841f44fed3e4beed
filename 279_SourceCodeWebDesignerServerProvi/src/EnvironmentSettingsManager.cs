using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using ESmOAP = SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager;

namespace SourceCode.WebDesigner.ServerProvider
{
  #region EnvironmentSettingsManager Class - Thread Safe and UnThread Safe Version 
  /// <summary>
  /// Wrapper on top of SourceCode.EnvironmentSettings.Client.EnvironmentSettings Wcf client
  /// </summary>
  public class EnvironmentSettingsManager : IEnvironmentSettingsManager, IDisposable
  {
    #region Private Variables
    /// <summary>
    /// EnvironmentSettings WCF Client
    /// </summary>
    private ESmOAP _environmentManager;
    #endregion

    #region Public Properties
    /// <summary>
    /// Property describing if the Object has been disposed
    /// </summary>
    public bool Disposed { get; set; }

    #endregion

    #region Constructor
    /// <summary>
    /// Default Constructor
    /// </summary>
    public EnvironmentSettingsManager()
    {
      // Each wrapper holds its own client from ConnectionClass and releases it in Dispose.
      _environmentManager = ConnectionClass.GetEnvironmentSettingsManagerInstance();
      Disposed = false;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Property describing the state of the connection to the EnvironmentSettings Wcf Service
    /// </summary>
    public EnvironmentSettingsHelper.ConnectionState ConnectionState => _environmentManager.ConnectionState;

    /// <summary>
    /// Property Describing the Default Environment Name on this server
    /// </summary>
    public string DefaultEnvironment => _environmentManager.EnvironmentTemplates.DefaultTemplate.DefaultEnvironment.EnvironmentName;

    /// <summary>
    /// Returns an EnvironmentField Object based on the given field name and environment name
    /// </summary>
    /// <param name="environmentFieldName">Name of the Environment Field</param>
    /// <param name="environmentName">Name of the Environment</param>
    /// <returns>EnvironmentField Object</returns>
    public EnvironmentField GetDefaultEnvironmentFieldObjectByName(string environmentFieldName, string environmentName)
    {
      // A blank name throws ArgumentNullException as well as a null one.
      if (string.IsNullOrWhiteSpace(environmentFieldName))
      {
        throw new ArgumentNullException("environmentFieldName");
      }

      if (string.IsNullOrWhiteSpace(environmentName))
      {
        throw new ArgumentNullException("environmentName");
      }

      // The environment indexer is used without a HasEnvironment check, so an unknown environment
      // name fails in the client library.
      var environmentFields = _environmentManager.EnvironmentTemplates.DefaultTemplate.Environments[environmentName].EnvironmentFields;
      if (environmentFields.Contains(environmentFieldName))
      {
        // The method returns null instead of throwing when the field is absent.
        return environmentFields.GetItemByName(environmentFieldName);
      }

      return null;
    }

    /// <summary>
    /// Returns a EnvironmentField Object based on the given field type and environment name
    /// </summary>
    /// <param name="environmentFieldType">Type of the Environment Field</param>
    /// <param name="environmentName">Name of the Environment</param>
    /// <returns>EnvironmentField Object</returns>
    public EnvironmentField GetDefaultEnvironmentFieldObjectByType(Type environmentFieldType, string environmentName)
    {
      if (environmentFieldType == null)
      {
        throw new ArgumentNullException("environmentFieldType");
      }

      if (string.IsNullOrWhiteSpace(environmentName))
      {
        throw new ArgumentNullException("environmentName");
      }

      // The field type must match exactly; subclasses do not match. Only a field flagged as
      // default is returned, otherwise null.
      return _environmentManager.EnvironmentTemplates.DefaultTemplate.Environments[environmentName].EnvironmentFields.Cast<EnvironmentField>().FirstOrDefault(x => x.GetType() == environmentFieldType && x.IsDefaultField);
    }

    /// <summary>
    /// Returns true if the given environment name exists for the current server
    /// </summary>
    /// <param name="environmentName">Name of the Environment</param>
    /// <returns>bool indicating if the given environment name exists</returns>
    public bool HasEnvironment(string environmentName)
    {
      if (string.IsNullOrWhiteSpace(environmentName))
      {
        throw new ArgumentNullException("environmentName");
      }

      return _environmentManager.EnvironmentTemplates.DefaultTemplate.Environments.Contains(environmentName);
    }

    /// <summary>
    /// Refreshes the connection to the EnvironmentSettings Wcf service
    /// </summary>
    public void Refresh()
    {
      _environmentManager.Refresh();
    }

    #region GetEnvironmentFields
    /// <summary>
    /// Get environment fields of a given environment
    /// </summary>
    /// <param name="environmentName">Environment name</param>
    /// <returns>Field List</returns>
    public IEnumerable<EnvironmentField> GetEnvironmentFields(string environmentName)
    {
      // The environment name is not validated here, unlike the lookups above.
      return _environmentManager.EnvironmentTemplates.DefaultTemplate.Environments[environmentName].EnvironmentFields.Cast<EnvironmentField>();
    }
    #endregion

    #region GetItemById
    /// <summary>
    /// Get the environment field type for a given field type Id
    /// </summary>
    /// <param name="fieldTypeId">Field Type Id</param>
    /// <returns>Environment Field Type</returns>
    public EnvironmentFieldType GetItemById(string fieldTypeId)
    {
      return _environmentManager.EnvironmentFieldTypes.GetItemById(fieldTypeId);
    }
    #endregion

    #region Thread Safe and UnThread Safe Dispose Pattern
    /// <summary>
    /// Dispose Pattern
    /// </summary>
    private bool disposedValue;

    /// <summary>
    /// Disposing function
    /// </summary>
    /// <param name="disposing">bool indicating disposing operation</param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeated Dispose calls are no-ops. Disposed stays false if the client was null.
      if (!disposedValue)
      {
        if (disposing)
        {
          if (_environmentManager != null)
          {
            _environmentManager.Dispose();
            Disposed = true;
          }
        }

        disposedValue = true;
      }
    }

    /// <summary>
    /// Disposes the Environment Settings Object
    /// </summary>
    public void Dispose()
    {
      // There is no finalizer, so GC.SuppressFinalize is not needed.
      this.Dispose(true);
    }
    #endregion

    #endregion

  }
  #endregion
}
