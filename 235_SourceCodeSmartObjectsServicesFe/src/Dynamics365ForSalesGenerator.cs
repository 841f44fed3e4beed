/*
 * Copies the predefined Dynamics 365 for Sales SmartObject definitions embedded in this assembly
 * onto a chosen service instance. GetResourceSmartObjects loads the .sodx resources.
 * ImportSmartObjects retargets them with new GUIDs, a deployment category, server-unique names and
 * a service instance mapping. PublishSmartObjects then sends the result to the management server.
 * The caller opens the server connection before import and publish.
 */
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.FeatureSettings.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    /// <summary>
    /// This class generates CRM SmartObjects.
    /// </summary>
    internal class Dynamics365ForSalesGenerator : IDynamics365ForSalesGenerator
    {
        private SmartObjectManagementServer _smoManagementServer;

        public Dynamics365ForSalesGenerator(SmartObjectManagementServer server)
        {
            _smoManagementServer = server;
        }

        /// <summary>
        /// This method gets the DLL's Embedded Resource SmartObjects.
        /// </summary>
        /// <returns> SmartObjectDefinitionsPublish </returns>
        public SmartObjectDefinitionsPublish GetResourceSmartObjects()
        {
            var assembly = Assembly.GetExecutingAssembly();
            SmartObjectDefinitionsPublish definitions = new SmartObjectDefinitionsPublish();

            // Load resource SOs from embedded resources
            string[] arrResources = assembly.GetManifestResourceNames();
            foreach (string resourceName in arrResources)
            {
                // We include only the predefined SOs, skipping those custom SOs generated from D365ConnectionString
                if (resourceName.IndexOf(@".Dynamics Artifacts.", StringComparison.OrdinalIgnoreCase) <= 0 &&
                    resourceName.IndexOf(@".sodx", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        definitions.SmartObjects.Add(SmartObjectDefinition.Create(stream));
                    }
                }
            }

            return definitions;
        }

        /// <summary>
        /// This method imports SmartObjects to the target SmartObject Server.
        /// </summary>
        /// <param name="smartObjectDefinitions">SmartObject definitions from resources</param>
        /// <param name="targetServiceInstanceGuid">Service Instance GUID of target Dynamics 365 for Sales</param>
        /// <returns></returns>
        public ImportSmartObjectCollection ImportSmartObjects(SmartObjectDefinitionsPublish smartObjectDefinitions, Guid targetServiceInstanceGuid)
        {
            if (smartObjectDefinitions == null || smartObjectDefinitions.SmartObjects.Count == 0)
            {
                throw new InvalidOperationException(ExceptionMessage.SmartObjectDefinitionsNotFoundException);
            }
                       
            CompareSmartObjectCollection compareSmartObjectCollection = CompareSmartObjectCollection.Create(_smoManagementServer.GetCompareSmartObjects());
            ServiceExplorer serviceExplorer = ServiceExplorer.Create(this._smoManagementServer.GetServiceExplorer(ServiceExplorerLevel.Instances));
            var importSmartObjects = new ImportSmartObjectCollection(smartObjectDefinitions, compareSmartObjectCollection, serviceExplorer);

            // The destination is looked up first by the Dynamics 365 for Sales service type GUID
            // and then by instance GUID; a missing type or instance leaves null and raises the
            // not-found exception.
            var destinationServiceInstance = serviceExplorer.Services[Constants.Dynamics365ForSalesServiceTypeGuid]?.ServiceInstances[targetServiceInstanceGuid];
            if (destinationServiceInstance == null)
            {
                throw new InvalidOperationException(string.Format(ExceptionMessage.ServiceInstanceNotFoundException, targetServiceInstanceGuid.ToString()));
            }

            foreach (ImportSmartObject importSmartObject in importSmartObjects)
            {
                // Every import gets a new GUID, so the resource definitions' own GUIDs are not
                // reused.
                importSmartObject.Guid = Guid.NewGuid();
                importSmartObject.DeploymentCategory = string.Format(Constants.Dynamics365ForSalesSmartObjectCategory, destinationServiceInstance.DisplayName);

                // The new name is the destination instance's system name plus the last
                // underscore-separated part of the resource name: instance "CRM-East" with
                // "D365_Account" gives "CRM-East_Account", which the regex turns into
                // "CRM_East_Account".
                var newName = destinationServiceInstance.Name + '_' + importSmartObject.Name.Split('_').LastOrDefault();
                importSmartObject.Name = Constants.RegexNonAlphaNumericUnderscore.Replace(newName, "_"); // Remove non alphanumeric and _, just in case the instance name/service instance name was not alphanumeric.

                // The suffix is bumped until the server reports the name unique, so
                // "CRM_East_Account" becomes "CRM_East_Account_1", then "CRM_East_Account_2".
                while (!importSmartObject.IsSystemNameUnique)
                {
                    importSmartObject.Name = GetUniqueSmartObjectName(importSmartObject.Name);
                }
            }

            // Only the first service instance referenced by the imports is remapped, and it is
            // mapped to the destination instance.
            importSmartObjects.UpdateServiceInstances(new Dictionary<ServiceInstance, ServiceInstance> { { importSmartObjects.GetServiceInstances().FirstOrDefault(), destinationServiceInstance } });

            return importSmartObjects;
        }

        /// <summary>
        /// When the last underscore-separated part parses as an int, TrimEnd removes the trailing
        /// characters of "_" plus that number and the number is incremented; otherwise TryParse
        /// leaves zero. So "X_Account" gives "X_Account_1" and "X_Account_1" gives "X_Account_2".
        /// </summary>
        public string GetUniqueSmartObjectName(string currentName)
        {
            var databaseDisplayNumberAsString = currentName.Split('_').LastOrDefault();
            var toReturn = currentName;

            int databaseDisplayNumber = 0;
            if (
                //Ensures we are only modifying the names of the SmartObjects we have already generated previously
                int.TryParse(databaseDisplayNumberAsString, out databaseDisplayNumber))
            {
                toReturn = toReturn.TrimEnd(("_" + databaseDisplayNumberAsString).ToCharArray());

            }
            return toReturn + "_" + (databaseDisplayNumber += 1);
        }

        /// <summary>
        /// This method publishes imported SmartObject definitions.
        /// </summary>
        /// <param name="importSmartObjects">ImportSmartObjectCollection</param>
        public void PublishSmartObjects(ImportSmartObjectCollection importSmartObjects)
        {
            // Count() enumerates the collection; a null or empty collection is rejected before
            // anything is sent to the server.
            if (importSmartObjects == null || importSmartObjects.Count() == 0)
            {
                throw new InvalidOperationException(ExceptionMessage.SmartObjectImportsNotFoundException);
            }

            _smoManagementServer.PublishSmartObjects(importSmartObjects.ToPublishXml());
        }
    }
}
