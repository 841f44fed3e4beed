using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    /// <summary>
    /// General extension methods for the Service Object type.
    /// </summary>
    public static class ServiceInstanceExtensions
    {
        /// <summary>
        /// This will return the first <see cref="ServiceObject"/>
        /// which is the one used by the method execution.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <returns>The first <see cref="ServiceObject"/>.</returns>
        public static ServiceObject GetExecuteServiceObject(this ServiceInstance serviceInstance)
        {
            // Relies on the execution context placing the executing object at index 0; an empty
            // collection throws.
            return serviceInstance.ServiceObjects[0];
        }
        public static void SetResults(this ServiceInstance serviceInstance, System.Data.DataTable dataTable)
        {
            // The table is placed on the parent service package, which is where the results are
            // read from.
            serviceInstance.Parent.ServicePackage.ResultTable = dataTable;
        }
    }
}
