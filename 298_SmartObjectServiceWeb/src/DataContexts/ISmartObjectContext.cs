using Microsoft.AspNet.OData;
using Microsoft.OData.Edm;
using SmartObjectService.Web.Models;
using System.Collections.Generic;

namespace SmartObjectService.Web.DataContexts
{
    /// <summary>
    /// The interface that is Implemented by all SmartObject metadata contexts
    /// </summary>
    public interface ISmartObjectContext : System.IDisposable
    {
        /// <summary>
        /// Gets the record count.
        /// </summary>
        /// <value>The record count.</value>
        int RecordCount { get; }

        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <value>The total count.</value>
        int TotalCount { get; }

        /// <summary>
        /// Gets the records to skip.
        /// </summary>
        /// <value>The records to skip.</value>
        int RecordsToSkip { get; }

        /// <summary>
        /// Executes the list.
        /// </summary>
        /// <param name="methodName">Optional. The SmartObject Method Name.</param>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        IEnumerable<SmartObjectFacade> ExecuteList(string methodName = null);

        /// <summary>
        /// Executes the read.
        /// </summary>
        /// <param name="keyValue">The key value.</param>
        /// <param name="methodName">Optional. The SmartObject Method Name.</param>
        /// <returns>SmartObjectFacade.</returns>
        SmartObjectFacade ExecuteRead(object keyValue, string methodName = null);

        /// <summary>
        /// Executes the association list.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="keyValue">The key value.</param>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        IEnumerable<SmartObjectFacade> ExecuteAssociationList(string keyName, object keyValue);

        /// <summary>
        /// Executes the association read.
        /// </summary>
        /// <param name="filterKeyName">Name of the filter key.</param>
        /// <param name="filterKeyValue">The filter key value.</param>
        /// <param name="associatedSmartObjectName">Name of the associated smart object.</param>
        /// <param name="associatedSelectorKeyName">Name of the associated selector key.</param>
        /// <param name="associatedFilterKeyName">Name of the associated filter key.</param>
        /// <returns>SmartObjectFacade.</returns>
        SmartObjectFacade ExecuteAssociationRead(string filterKeyName, object filterKeyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName);

        /// <summary>
        /// Executes the create.
        /// </summary>
        /// <param name="methodName">Name of the SmartObject method.</param>
        /// <param name="entityObject">The EntityObject.</param>
        /// <returns>SmartObjectFacade.</returns>
        SmartObjectFacade ExecuteCreate(string methodName, IEdmEntityObject entityObject);

        /// <summary>
        /// Executes the save.
        /// </summary>
        /// <param name="methodName">Name of the SmartObject method.</param>
        /// <param name="entityObject">The EntityObject.</param>
        /// <returns>SmartObjectFacade.</returns>
        SmartObjectFacade ExecuteSave(string methodName, IEdmEntityObject entityObject);

        /// <summary>
        /// Executes the delete.
        /// </summary>
        /// <param name="methodName">Name of the SmartObject method.</param>
        /// <param name="entityObject">The EntityObject.</param>
        void ExecuteDelete(string methodName, IEdmEntityObject entityObject);

        /// <summary>
        /// Gets the SmartObject method list.
        /// </summary>
        /// <returns>SmartObjectMethodList.</returns>
        SmartObjectMethodList GetMethodList();
    }
}
