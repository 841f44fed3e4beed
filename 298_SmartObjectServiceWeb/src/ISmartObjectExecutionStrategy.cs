using Microsoft.AspNet.OData;
using Microsoft.OData.Edm;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web
{
	/// <summary>
	/// Used for specifying a SmartObject Type excution strategy (e.g. HTTP, SQL, etc.).
	/// </summary>
	public interface ISmartObjectExecutionStrategy
	{
		/// <summary>
		/// SmartObject method List execution operation
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject);

		/// <summary>
		/// SmartObject method List execution operation
		/// </summary>
		/// <param name="_smartObject">SmartObject</param>
		/// <param name="entityType">SmartObject entity type</param>
		/// <param name="providedMethodName">provided methodName optional</param>
		QueryResult<SmartObjectFacade> ExecuteList(SmartObject _smartObject, IEdmEntityType entityType, string providedMethodName = null);

		/// <summary>
		/// SmartObject method Read execution operation
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <param name="key">Key Value</param>
		/// <param name="entityType">SmartObject entity type</param>
		/// <param name="providedMethodName">provided methodName optional</param>
		SmartObjectFacade ExecuteRead(SmartObject smartObject, object key, IEdmEntityType entityType, string providedMethodName = null);

		/// <summary>
		/// SmartObject method Create operation
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <param name="methodName">SmartObject methodName</param>
		/// <param name="entityObject">Entity object members</param>
		SmartObjectFacade ExecuteCreate(SmartObject smartObject, string methodName, IEdmEntityObject entityObject);

		/// <summary>
		/// SmartObject method Save execution operation
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <param name="methodName">SmartObject methodName</param>
		/// <param name="entityObject">Entity object members</param>
		SmartObjectFacade ExecuteSave(SmartObject smartObject, string methodName, IEdmEntityObject entityObject);

		/// <summary>
		/// SmartObject method Delete execution operation
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <param name="methodName">SmartObject methodName</param>
		/// <param name="entityObject">Entity object members</param>
		void ExecuteDelete(SmartObject smartObject, string methodName, IEdmEntityObject entityObject);

		/// <summary>
		/// SmartObject method List execution operation - returns associated child objects from the parent key reference
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <param name="keyName">Key Name</param>
		/// <param name="keyValue">Key Value</param>
		QueryResult<SmartObjectFacade> ExecuteAssociationList(SmartObject smartObject, string keyName, object keyValue);

		/// <summary>
		/// SmartObject method List execution - returns a particular child item given its key
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <param name="keyName">Key Name</param>
		/// <param name="keyValue">Key Value</param>
		/// <param name="associatedSmartObjectName">Associated Smart Object Name</param>
		/// <param name="associatedSelectorKeyName">Associated Smart Object selector Key Name</param>
		/// <param name="associatedFilterKeyName">Associated Smart Object filter Key Name</param>
		SmartObjectFacade ExecuteAssociationRead(SmartObject smartObject, string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName);

		/// <summary>
		/// Query for SmartObject MethodList
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		SmartObjectMethodList GetMethodList(SmartObject smartObject);
	}
}
