using Microsoft.Data.Edm;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web
{
  /// <summary>
  /// Carries out list, read and association queries for a SmartObject that is mapped to an OData
  /// entity type.
  /// </summary>
  public interface ISmartObjectExecutionStrategy
  {
    /// <summary>
    /// List all the (accessible) smartobjects
    /// </summary>
    /// <param name="smartObject"></param>
    /// <returns></returns>
    QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject);
    /// <summary>
    /// Get a list of results from a smartobject
    /// </summary>
    /// <param name="_smartObject"></param>
    /// <param name="entityType"></param>
    /// <returns></returns>
    QueryResult<SmartObjectFacade> ExecuteList(SmartObject _smartObject, IEdmEntityType entityType);

    /// <summary>
    /// Read a known instance of a smartobject
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="key"></param>
    /// <param name="entityType"></param>
    /// <returns></returns>
    SmartObjectFacade ExecuteRead(SmartObject smartObject, object key, IEdmEntityType entityType);
    /// <summary>
    /// List all the associations related to a key (standard ODATA relationship)
    /// </summary>
    /// <param name="smartObject">Primary SmartObject</param>
    /// <param name="keyValue">Primary key value / GUID</param>
    /// <returns></returns>
    QueryResult<SmartObjectFacade> ExecuteAssociationList(SmartObject smartObject, string keyName, object keyValue);
    /// <summary>
    /// Return a single instace of an associated smartobject based on the ODATA relationship.
    /// </summary>
    /// <param name="smartObject">Primary SmartObject</param>
    /// <param name="keyValue">Primary key value / GUID</param>
    /// <returns></returns>
    SmartObjectFacade ExecuteAssociationRead(SmartObject smartObject, string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName);
  }
}
