/*
 * Extension helpers that prepare a service instance for the OData endpoint. Each folder getter
 * returns the folder with a given localized display name, creating it under a unique internal name
 * the first time, so repeated calls share one folder. Other helpers add a decimal max value to
 * every service object that lacks one, add one system service object per non-nullable mapped type,
 * register the describe-authentication setting and build the JSON serializer formatter from the
 * instance's compress setting.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class ServiceInstanceExtensions
    {
        /// <summary>
        /// Gives every service object the decimal max value, but only where one is not already
        /// present.
        /// </summary>
        internal static void AddDecimalMaxValue(this ServiceInstance serviceInstance, int precision, int scale)
        {
            // Checking for the property first lets this run again on the same instance without
            // replacing values that are already set, whether by an earlier call or by other code.
            foreach (var serviceObject in serviceInstance.ServiceObjects)
            {
                if (!serviceObject.MetaData.ServiceProperties.Contains(ODataConstants.DecimalMaxValue))
                {
                    serviceObject.MetaData.AddDecimalMaxValue(precision, scale);
                }
            }
        }

        /// <summary>
        /// A single SerializationServiceObject, built around the given formatter, adds every system
        /// object, and each one lands in the folder GetSystemTypesFolder returns.
        /// </summary>
        internal static void AddSystemServiceObjects(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            var serviceObjectHelper = new SerializationServiceObject(endpointFormatter);

            foreach (var typeMapping in StaticProperties.TypeMappings)
            {
                // Nullable mappings are skipped, so each underlying type gets a single system
                // object.
                if (!typeMapping.Key.IsNullable())
                {
                    serviceObjectHelper.AddServiceObject(serviceInstance, typeMapping.Key, serviceInstance.GetSystemTypesFolder());
                }
            }
        }

        /// <summary>
        /// Reuses an existing folder with the localized display name; otherwise creates one under a
        /// unique internal name.
        /// </summary>
        /// <summary>
        /// Whether the metadata request is sent with the service's credentials and headers; on
        /// unless the setting says otherwise.
        /// </summary>
        internal static void AddAuthForDescribeConfigurationSettings(this ServiceInstance serviceInstance)
        {
            // Adds the setting as not required, with the default string "True", which is the text
            // true.ToString() yields.
            serviceInstance.ServiceConfiguration.Add(Common.Properties.Resources.AddAuthForDescribe, false, true.ToString());
        }

        internal static ServiceFolder GetEntitiesFolder(this ServiceInstance serviceInstance)
        {
            // The lookup is by display name, not internal name, so a folder found here may carry
            // any internal name.
            var serviceFolder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.Entities_Folder_DisplayName);
            if (serviceFolder != null)
            {
                return serviceFolder;
            }

            serviceFolder = new ServiceFolder();
            // The internal name comes from GetUniqueServiceFolderName with the EntitiesFolder
            // constant as its base. The display name is the same localized text the lookup above
            // uses, which is what lets the next call find this folder.
            serviceFolder.Name = serviceInstance.GetUniqueServiceFolderName(ODataConstants.EntitiesFolder);
            serviceFolder.MetaData.DisplayName = Resources.Entities_Folder_DisplayName;
            serviceInstance.ServiceFolders.Create(serviceFolder);
            return serviceFolder;
        }

        /// <summary>
        /// Same find-or-create rule as the entities folder, keyed on the enum types display name
        /// and using the EnumTypesFolder constant as the base of the internal name.
        /// </summary>
        internal static ServiceFolder GetEnumTypesFolder(this ServiceInstance serviceInstance)
        {
            var serviceFolder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.EnumTypes_Folder_DisplayName);
            if (serviceFolder != null)
            {
                return serviceFolder;
            }

            serviceFolder = new ServiceFolder();
            serviceFolder.Name = serviceInstance.GetUniqueServiceFolderName(ODataConstants.EnumTypesFolder);
            serviceFolder.MetaData.DisplayName = Resources.EnumTypes_Folder_DisplayName;
            serviceInstance.ServiceFolders.Create(serviceFolder);
            return serviceFolder;
        }

        /// <summary>
        /// The compress setting is read from the instance on every call; the other arguments go to
        /// the formatter unchanged.
        /// </summary>
        internal static ODataJsonSerializerEndpointFormatter GetOdataJsonSerializerEndpointFormatter(this ServiceInstance serviceInstance, Assembly assembly, IODataConnector odataConnector, List<LogMessage> messagesToLog, string brokerName)
        {
            var compressSettingValue = serviceInstance.GetCompressSettingValue();
            return new ODataJsonSerializerEndpointFormatter(compressSettingValue, assembly, odataConnector, messagesToLog, brokerName);
        }

        /// <summary>
        /// Follows the same find-or-create rule as the entities folder.
        /// </summary>
        internal static ServiceFolder GetServiceOperationsFolder(this ServiceInstance serviceInstance)
        {
            var serviceFolder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.ServiceOperations_Folder_DisplayName);
            if (serviceFolder != null)
            {
                return serviceFolder;
            }

            serviceFolder = new ServiceFolder();
            serviceFolder.Name = serviceInstance.GetUniqueServiceFolderName(ODataConstants.ServiceOperationsFolder);
            serviceFolder.MetaData.DisplayName = Resources.ServiceOperations_Folder_DisplayName;
            serviceInstance.ServiceFolders.Create(serviceFolder);
            return serviceFolder;
        }
    }
}
