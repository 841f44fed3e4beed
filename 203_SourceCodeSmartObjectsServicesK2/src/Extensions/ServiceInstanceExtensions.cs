using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using MetaData = SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class ServiceInstanceExtensions
    {
        /// <summary>
        /// Add default configuration to the specified service instance.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        public static void AddDefaultConfiguration(this ServiceInstance serviceInstance)
        {
            // Common defaults are applied first so that the values set below override them.
            SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.ServiceInstanceExtensions.AddDefaultConfigurationSettings(serviceInstance);

            serviceInstance.ServiceConfiguration[SourceCode.SmartObjects.Services.Endpoints.Common.Properties.Resources.Names_AppendPropertyTypes] = "True";
            serviceInstance.ServiceConfiguration[SourceCode.SmartObjects.Services.Endpoints.Common.Properties.Resources.Names_UseMethodFullName] = "True";
            serviceInstance.ServiceConfiguration[SourceCode.SmartObjects.Services.Endpoints.Common.Properties.Resources.DebuggingEnabled] = "False";
            serviceInstance.ServiceConfiguration[SourceCode.SmartObjects.Services.Endpoints.Common.Properties.Resources.SerializationCompress] = "False";
            serviceInstance.ServiceConfiguration[SourceCode.SmartObjects.Services.Endpoints.Common.Properties.Resources.SerializationIncludeAllAssemblyTypes] = "False";
        }

        /// <summary>
        /// Adds the extra Array methods to the service objects whose first method is a Read method.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        public static void AddRemoveArrayMethod(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            foreach (var serviceObject in serviceInstance.ServiceObjects)
            {
                // Only the first method decides whether array methods are added for the object.
                var method = serviceObject.Methods[0];
                var endpointMethodType = serviceObject.Methods[0].GetEndpointMethodType();

                switch (endpointMethodType)
                {
                    case Endpoints.Common.EndpointMethodType.Read:
                        {
                            var serializationServiceObject = new SerializationServiceObject(endpointFormatter) { ServiceObject = serviceObject };
                            serializationServiceObject.AddExtraArrayMethods();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Adds as ServiceObject to the appropriate namespace / service folder.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="fullNamespace">The full namespace.</param>
        public static void AddToNamespaceServiceFolder(this ServiceInstance serviceInstance, ServiceObject serviceObject, string fullNamespace)
        {
            // make name unique.
            serviceObject.Name = serviceInstance.GetUniqueServiceObjectName(string.Format("{0}_{1}", fullNamespace.Replace("SourceCode.", string.Empty).Replace("SmartObjects.Services.K2Management.", string.Empty).Replace('.', '_'), serviceObject.Name));
            // The name above strips the same prefixes and joins parts with underscores. Example:
            // namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Worklist with
            // object Item gives Workflow_Worklist_Item, made unique against existing names.
            var serviceFolder = null as ServiceFolder;
            var serviceFolders = serviceInstance.ServiceFolders;
            // Each remaining namespace part becomes one folder level, so Workflow.Worklist yields
            // Worklist nested inside Workflow.
            var systemTypeNamespaceParts = fullNamespace.Replace("SourceCode.", string.Empty).Replace("SmartObjects.Services.K2Management.", string.Empty).Split('.');
            
            foreach (var systemTypeNamespacePart in systemTypeNamespaceParts)
            {
                // Existing folders are reused by name and missing ones are created, so repeated
                // calls share one hierarchy.
                if (!serviceFolders.Contains(systemTypeNamespacePart))
                {
                    serviceFolder = new ServiceFolder { Name = systemTypeNamespacePart, MetaData = new MetaData(systemTypeNamespacePart, string.Empty) };
                    serviceFolders.Add(serviceFolder);
                }
                else
                {
                    serviceFolder = serviceFolders[systemTypeNamespacePart];
                }

                serviceFolders = serviceFolder.ServiceFolders;
            }

            // The object is placed only in the deepest folder.
            serviceFolder.Add(serviceObject);
        }

        /// <summary>
        /// Checks to see if the Folder contains a ServiceObject that is also contained in the ServiceObjects.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="serviceObjects">The service objects.</param>
        /// <returns>
        ///   <c>true</c> if [contains service object] [the specified folder]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsServiceObject(this Authoring.ServiceInstance serviceInstance, Authoring.Folder folder, List<Authoring.ServiceObject> serviceObjects)
        {
            // Names are compared case-insensitively, and the search stops at the first match.
            foreach (var serviceObject in folder.ServiceObjects)
            {
                if (serviceObjects.Where(x => x.Name.Equals(serviceObject.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                {
                    return true;
                }
            }

            // Subfolders are searched recursively, depth first.
            foreach (Authoring.Folder serviceLinkProvider in folder.Folders)
            {
                if (serviceInstance.ContainsServiceObject(serviceLinkProvider, serviceObjects))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the generated smart object.
        /// </summary>
        /// <param name="smartObjectExplorer">The smart object explorer.</param>
        /// <param name="serviceInstanceGuid">The service instance GUID.</param>
        /// <param name="serviceObjectName">Name of the service object.</param>
        public static SourceCode.SmartObjects.Management.SmartObjectInfo GetGeneratedSmartObject(this SourceCode.SmartObjects.Management.SmartObjectExplorer smartObjectExplorer, Guid serviceInstanceGuid, string serviceObjectName)
        {
            // Matches both the instance GUID and the exact, case-sensitive object name. Returns
            // null when there is no match.
            return smartObjectExplorer.SmartObjectList.FirstOrDefault(i => i.ServiceInstanceGuid == serviceInstanceGuid && i.ServiceObjectName == serviceObjectName);
        }

        /// <summary>
        /// Removes built-in simple method types (e.g.: System.String, System.Int32) from Service Instance.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        public static void RemoveSimpleTypeSerializationObjects(this ServiceInstance serviceInstance)
        {
            // Each entry of the system types folder is a service object name. Those objects are
            // removed from the instance, and then the folder itself is removed.
            var systemTypesFolder = serviceInstance.GetSystemTypesFolder();
            for (var index = 0; index < systemTypesFolder.Count; index++)
            {
                var serviceObjectName = systemTypesFolder[index];
                var serviceObject = serviceInstance.ServiceObjects[serviceObjectName];
                serviceInstance.ServiceObjects.Remove(serviceObject);
            }

            serviceInstance.ServiceFolders.Remove(systemTypesFolder);
        }
    }
}
