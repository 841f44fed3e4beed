using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SmartObjects
{
  #region Interfaces

  /// <summary>
  /// Represents a smart object data service.
  /// </summary>
  public interface ISmartObjectDataService
  {
    /// <summary>
    /// Unlike the name lookups below, this returns one instance by Guid rather than a sequence.
    /// </summary>
    IServiceInstance FindServiceInstance(System.Guid guid);

    /// <summary>
    /// Finds the service instance.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <param name="serviceInstanceName">Name of the service instance.</param>
    IEnumerable<IServiceInstance> FindServiceInstances(string serviceName, string serviceInstanceName);


    /// <summary>
    /// Finds the service objects.
    /// </summary>
    /// <param name="serviceObjectName">Name of the service object.</param>
    /// <param name="serviceInstanceName">Name of the service instance.</param>
    IEnumerable<IServiceObject> FindServiceObjects(string serviceObjectName, string serviceInstanceName);

    /// <summary>
    /// Each result is two strings and a flag, so callers must keep the tuple positions in order.
    /// </summary>
    IEnumerable<System.Tuple<string, string, bool>> FindServiceInstanceSmartObjects(string smartObjectName, string serviceInstanceName);

    /// <summary>
    /// Finds the smart object methods.
    /// </summary>
    /// <param name="smartObjectName">Name of the smart object.</param>
    /// <param name="methodName">Name of the method.</param>
    /// <param name="methodReturnTypeName">Name of the method return type.</param>
    IEnumerable<ISmartMethodDefinition> FindSmartObjectMethods(string smartObjectName, string methodName, string methodReturnTypeName);

    /// <summary>
    /// Finds the smart object properties.
    /// </summary>
    /// <param name="smartObjectName">Name of the smart object.</param>
    /// <param name="propertyName">Name of the property.</param>
    IEnumerable<ISmartPropertyDefinition> FindSmartObjectProperties(string smartObjectName, string propertyName);

    /// <summary>
    /// Gets the name of the association smart object.
    /// </summary>
    /// <param name="associationName">Name of the association.</param>
    string GetAssociationSmartObjectName(string associationName);

    /// <summary>
    /// Gets all smart object data.
    /// </summary>
    /// <param name="smartObject">The smart object.</param>
    /// <param name="sessionCookie">The session cookie.</param>
    System.Data.DataTable GetAllData(ISmartObject smartObject, string sessionCookie);

    /// <summary>
    /// Gets the direct smart objects.
    /// </summary>
    string GetDirectSmartObjects();

    /// <summary>
    /// Gets the data row count.
    /// </summary>
    /// <param name="smartObjectName">Name of the smart object.</param>
    /// <param name="listMethod">The list method.</param>
    /// <param name="sessionCookie">The session cookie.</param>
    int GetDataRowCount(string smartObjectName, string listMethod, string sessionCookie);

    /// <summary>
    /// Gets the service instance with its configuration and extension.
    /// </summary>
    /// <param name="serviceInstanceName">Name of the service instance.</param>
    IServiceInstance GetServiceInstanceConfigAndExtend(string serviceInstanceName);

    /// <summary>
    /// Gets the service object.
    /// </summary>
    /// <param name="serviceObjectName">Name of the service object.</param>
    /// <param name="serviceInstanceName">Name of the service instance.</param>
    string GetServiceObject(string serviceObjectName, string serviceInstanceName);

    /// <summary>
    /// Gets the version of the service object.
    /// </summary>
    /// <param name="serviceObjectName">Name of the service object.</param>
    /// <param name="serviceInstanceGuid">The service instance unique identifier.</param>
    string GetServiceObjectVersion(string serviceObjectName, System.Guid serviceInstanceGuid);

    /// <summary>
    /// Deploys the service object.
    /// </summary>
    /// <param name="serviceInstanceGuid">The service instance unique identifier.</param>
    /// <param name="serviceObjectXml">The service object XML.</param>
    /// <param name="serviceObjectName">Name of the service object.</param>
    /// <param name="version">The version.</param>
    void DeployServiceObject(System.Guid serviceInstanceGuid, string serviceObjectXml, string serviceObjectName, string version);

    /// <summary>
    /// Looks up by type name only. IDataService also offers a Guid overload.
    /// </summary>
    IService GetServiceType(string serviceTypeName);
  }
  #endregion
}
