namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects
{
    using System.Data;

    /// <summary>
    /// Contract for a service object type. It registers its objects on the service instance and
    /// runs the requested method, returning rows as a DataTable.
    /// </summary>
    internal interface ISalesforceServiceObject
    {
        /// <summary>
        /// Add Service Objects to a given service instance.
        /// </summary>
        void AddServiceObjects();

        /// <summary>
        /// Execute a given service object
        /// </summary>
        /// <returns>Returns result as a datatable</returns>
        DataTable Execute();
    }
}
