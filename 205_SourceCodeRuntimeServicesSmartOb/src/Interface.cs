/*
 * Declares the contracts through which the SmartObject runtime reaches its data layer, and the
 * model objects that layer hands back. IDataService is the central contract. It deploys and looks
 * up services, service instances, service objects, SmartObject definitions and associations. It
 * moves row data in and out through IDataReader and DataTable, and it expires cache entries by
 * SmartObject name or all at once. The model interfaces form a graph that callers walk from a
 * definition to its properties, methods, associations and service instances, and from an
 * association back to its definition. Definitions and items expose their raw form as a Stream
 * through GetItemDefinition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.SmartObjects
{
  #region Service Interfaces
  /// <summary>
  /// Members are grouped by item: service instances, services, service objects, then SmartObjects
  /// including associations. Cache expiry, QueryContext and Initialize sit outside those groups.
  /// </summary>
  public interface IDataService
  {
    void ExpireCacheForSmartObjectName(string smartObjectName);

    void ExpireAllCache();

    IQueryContext QueryContext { get; }

    //Service Instance
    bool DeployServiceInstance(IServiceInstance serviceInstance, Guid serviceGuid, string servicePath);

    /// <summary>
    /// Filters by both service name and instance name and returns every match. GetServiceInstance
    /// and FindServiceInstance each return a single instance, found by name or by Guid.
    /// </summary>
    IEnumerable<IServiceInstance> FindServiceInstances(string serviceName, string serviceInstanceName);

    IServiceInstance GetServiceInstance(string serviceInstanceName);

    IServiceInstance FindServiceInstance(Guid guid);

    //Service
    void RegisterServiceType(IService service);

    IEnumerable<IService> GetServices();

    IService GetService(string serviceName);

    IService GetService(Guid guid);

    //Service Object
    IEnumerable<IServiceObject> FindServiceObjects(string serviceObjectName, string serviceInstanceName);

    string GetServiceObject(string serviceObjectName, string serviceInstanceName);

    string GetServiceObjectVersion(string serviceObjectName, Guid serviceInstanceGuid);

    bool DeployServiceObject(Guid guid, IServiceObject serviceObject, string xmlString);

    //Smart Object - Includes association
    ISmartObject GetSmartObject(string smartObjectName);

    void InsertSmartBoxData(ISmartObject smartObject, IDataReader dataReader);

    IEnumerable<ISmartObject> GetDataDeployableSmartObjects();

    ISmartObject GetDataDeployableSmartObject(string smartObjectName);

    /// <summary>
    /// Three overloads count rows: by runtime object, by definition, or by name plus the list
    /// method to run.
    /// </summary>
    int GetDataRowCount(ISmartObject smartObject);

    int GetDataRowCount(ISmartObjectDefinition smartObject);

    int GetDataRowCount(string smartObjectName, string listMethod);

    IDataReader GetDataForSmartObject(ISmartObject smartObject);

    IEnumerable<ISmartObject> GetMethodReturnSmartObjects(ISmartObject smartObject);

    void ReplaceSmartObjectData(ISmartObject smartObject, IDataReader dataReader);

    void DeploySmartObject(ISmartObjectDefinition smartObjectDefintition);

    IEnumerable<ISmartMethodDefinition> FindSmartObjectMethods(string smartObject, string method, string returnType);

    IEnumerable<Tuple<string, string, bool>> FindServiceInstanceSmartObjects(string smartObjectName, string serviceInstanceName);

    IEnumerable<KeyValuePair<string, PropertyDefinitionType>> GetSmartObjectMethodParameters(ISmartObjectDefinition smartObject, string methodName);

    IEnumerable<ISmartPropertyDefinition> GetSmartObjectReturnProperties(ISmartObjectDefinition smartObject, string methodName);

    IEnumerable<ISmartPropertyDefinition> GetSmartObjectInputProperties(ISmartObjectDefinition smartObject, string methodName);

    IEnumerable<ISmartPropertyDefinition> FindSmartObjectProperties(string smartObject, string property);

    /// <summary>
    /// The options value selects between Direct and Cached retrieval of the definition.
    /// </summary>
    ISmartObjectDefinition GetSmartObjectDefinition(string smartObjectName, SmartObjectDefinitionOptions options);

    bool DeployAssociation(ISmartObjectDefinition smartObjectDefinition);

    string GetAssociationSmartObjectName(string associationName);

    IEnumerable<ISmartObjectDefinition> GetSmartObjectDefinitions(SmartObjectDefinitionOptions options);

    string GetSmartObjectName(Guid guid);

    void ExtendService(IExtendObject extendObject);

    DataTable GetAllData(ISmartObject smartObject);

    string SerializeSmartObjectInputData(ISmartObject smartObject);

    /// <summary>
    /// Takes the read inputs as a DataTable serialized to XML rather than as an ISmartObject.
    /// </summary>
    ISmartObject ExecuteReadOnSmartObject(string smartObjectName, string dataTableXml);

    IEnumerable<IAssociationDefinition> GetDeploymentAssociations(ISmartObjectDefinition smartObjectDefinition);

    IAssociationDefinition GetDeploymentAssociationByName(ISmartObjectDefinition smartObjectDefinition, string associationName);

    IEnumerable<IAssociatedProperty> GetAssociationProperties(IAssociationDefinition association);

    void Initialize();
  }

  public interface IMetaDataDefinition
  {
    IEnumerable<IServiceElementDefinition> ServiceElements { get; }
  }

  public interface IMetadata
  {
    MetaDataDefinition Metadata { get; }
  }

  public interface IService
  {
    string Name { get; }
    string DisplayName { get; }
    Guid Guid { get; }
    string Path { get; }

    Stream GetItemDefinition();
  }

  public interface IServiceAuthentication
  {
    bool Impersonate { get; set; }
    string UserName { get; set; }
    string Password { get; set; }
    string SecurityProvider { get; set; }

    string Extra { get; set; }
  }

  public interface IServiceConfiguration
  {
    IServiceAuthentication ServiceAuthentication { get; }
    /// <summary>
    /// Keys are IServiceConfigurationKey objects, so a lookup matches only through the key
    /// implementation's Equals and GetHashCode. Without overrides, only the same key instance finds
    /// a setting.
    /// </summary>
    Dictionary<IServiceConfigurationKey, string> Settings { get; }
  }

  public interface IServiceConfigurationKey
  {
    string Key { get; }
    bool IsRequired { get; }
  }

  public interface IServiceElementDefinition
  {
    string Name { get; }
    string Value { get; }
  }

  /// <summary>
  /// Ties an instance to its service through ServiceName and ServiceType, and carries its
  /// configuration and the service objects it exposes.
  /// </summary>
  public interface IServiceInstance
  {
    Guid Guid { get; }
    string Name { get; }
    string DisplayName { get; }
    string ServiceName { get; }
    string ServiceType { get; }
    bool IsExtendible { get; }

    Stream GetItemDefinition();

    IServiceConfiguration ServiceConfiguration { get; }
    IEnumerable<IServiceObject> ServiceObjects { get; }
  }

  public interface IServiceObject
  {
    string Name { get; set; }
    string DisplayName { get; set; }
    string ServiceInstanceName { get; set; }
    string Version { get; set; }
    /// <summary>
    /// Read-only, unlike the other members, so the metadata is supplied by the implementation.
    /// </summary>
    IMetaDataDefinition Metadata { get; }
  }

  public interface ISmartMethodDefinition
  {
    //Identification
    string Name { get; }
    string DisplayName { get; }

    MethodDefinitionType Type { get; }

    string SmartObjectName { get; }
  }

  public interface ISmartObject
  {
    string Name { get; }
    string DisplayName { get; }
    string MethodToExecute { get; set; }

    Stream GetItemDefinition();

    bool IsEmpty { get; set; }
  }

  /// <summary>
  /// Properties, methods, associations and backing service instances all hang off this definition.
  /// Each property and method reports its SmartObjectName back to it.
  /// </summary>
  public interface ISmartObjectDefinition
  {
    string DisplayName { get; }
    Guid Guid { get; }
    string Name { get; }
    string BaseServiceObjectName { get; set; }

    Stream GetItemDefinition();

    bool IsExtendible { get; set; }

    bool IsDeployable { get; }

    Stream GetDefinitionWithAssociation(string associationName);

    IEnumerable<ISmartPropertyDefinition> Properties { get; }

    IEnumerable<IAssociationDefinition> Associations { get; }

    bool Exists { get; }

    IEnumerable<IServiceInstance> ServiceInstances { get; }

    IEnumerable<ISmartMethodDefinition> Methods { get; }

    bool CanDataDeploy { get; }

    IEnumerable<string> SmartBoxServiceObjectNames { get; }

    /// <summary>
    /// Because this is a list, a definition can carry more than one SmartObjectDefinitionType at
    /// once.
    /// </summary>
    List<SmartObjectDefinitionType> Types { get; }
  }

  public interface ISmartPropertyDefinition
  {
    string Name { get; }
    string DisplayName { get; }
    PropertyDefinitionType Type { get; }
    bool IsUnique { get; }
    bool IsSystem { get; }
    string SmartObjectName { get; }
  }

  public interface IAssociatedProperty
  {
    string MapTo { get; set; }

    string Name { get; set; }

    IAssociationDefinition AssociationDefinition { get; }
  }

  public interface IAssociationDefinition
  {
    string Name { get; }

    /// <summary>
    /// Consistency is judged against a data layer passed in, so the same association can be checked
    /// against different IDataService implementations.
    /// </summary>
    bool IsConsistent(IDataService dataLayer);

    string SmartObjectName { get; }

    string CompositeObject { get; }

    string CompositeAssociation { get; }

    AssociationType AssociationType { get; set; }

    string DisplayName { get; }

    /// <summary>
    /// Each associated property points back to its association through
    /// IAssociatedProperty.AssociationDefinition.
    /// </summary>
    IEnumerable<IAssociatedProperty> AssociatedProperties { get; }

    ISmartObjectDefinition SmartObjectDefinition { get; }
  }
  #endregion
}
