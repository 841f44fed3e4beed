using System.Collections.Generic;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Extension to the <see cref="ServiceAssemblyBase"/> class
    /// </summary>
    public static class ServiceAssemblyBaseExtensions
    {
        /// <summary>
        /// Gets the Service object from the current service instance
        /// </summary>
        /// <param name="serviceAssemblyBase"></param>
        /// <returns></returns>
        public static ServiceObject GetServiceObject(this ServiceAssemblyBase serviceAssemblyBase)
        {
            // This assumes the service holds at least one service object and reads only the first.
            // An empty collection throws instead of returning null.
            return serviceAssemblyBase.Service.ServiceObjects[0];
        }

        /// <summary>
        /// Gets the Service properties from the current service instance
        /// </summary>
        /// <param name="serviceAssemblyBase"></param>
        /// <returns></returns>
        public static Service GetServiceProperties(this ServiceAssemblyBase serviceAssemblyBase)
        {
            // This returns the service properties of the first service object, so any settings
            // held on later service objects are never seen here.
            return serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties;
        }

        /// <summary>
        /// Gets the Service Object Type
        /// </summary>
        public static string GetServiceObjectType(this ServiceAssemblyBase serviceAssemblyBase)
        {
            // This expects a "Type" entry in the first service object's service properties. A
            // missing key or a null value fails here rather than yielding an empty string.
            return serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["Type"].ToString();
        }

        /// <summary>
        /// Gets the Service Object input properties from the current service instance
        /// </summary>
        /// <param name="serviceAssemblyBase"></param>
        /// <returns></returns>
        public static IList<Property> GetExecutingMethodInputProperties(this ServiceAssemblyBase serviceAssemblyBase)
        {
            var serviceObject = serviceAssemblyBase.Service.ServiceObjects[0];
            // The executing method is taken to be the first method of the first service object.
            // The three helpers below depend on that, and on the method's property names resolving
            // in the same object's property collection.
            var method = serviceAssemblyBase.Service.ServiceObjects[0].Methods[0];

            // Input properties come back in the order the method lists them, not in the object's
            // property order.
            return serviceObject.Properties.GetMethodProperties(method, PropertyType.Input);
        }

        /// <summary>
        /// Gets the Service Object return properties from the current service instance
        /// </summary>
        /// <param name="serviceAssemblyBase"></param>
        /// <returns></returns>
        public static IList<Property> GetExecutingMethodReturnProperties(this ServiceAssemblyBase serviceAssemblyBase)
        {
            var serviceObject = serviceAssemblyBase.Service.ServiceObjects[0];
            var method = serviceAssemblyBase.Service.ServiceObjects[0].Methods[0];

            // Return properties come back in the method's declared order.
            return serviceObject.Properties.GetMethodProperties(method, PropertyType.Return);
        }

        /// <summary>
        /// Gets the Service Object required properties from the current service instance
        /// </summary>
        /// <param name="serviceAssemblyBase"></param>
        /// <returns></returns>
        public static IList<Property> GetExecutingMethodRequiredProperties(this ServiceAssemblyBase serviceAssemblyBase)
        {
            var serviceObject = serviceAssemblyBase.Service.ServiceObjects[0];
            var method = serviceAssemblyBase.Service.ServiceObjects[0].Methods[0];

            // These are the properties listed in the method's validation as required. They can
            // differ from the input list.
            return serviceObject.Properties.GetMethodProperties(method, PropertyType.Required);
        }
    }
}
