/*
 * Service instance helpers. They return the first service object as the one to execute, find or
 * create the folder for a Salesforce object, and make display names unique among existing service
 * objects. They also store result tables on the parent package and order each object's
 * associations by display name.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class ServiceInstanceExtensions
    {
        #region Internal Methods

        internal static ServiceObject GetExecuteServiceObject(this ServiceInstance serviceInstance)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }
            // Index 0 is taken without a count check, so the instance must hold at least one
            // service object.
            return serviceInstance.ServiceObjects[0];
        }

        internal static ServiceFolder GetFolder(this ServiceInstance serviceInstance, SObject sObject)
        {
            ServiceFolder serviceFolder = null;
            // Folders are keyed by the object's API name, so repeated calls for one object reuse
            // the same folder. A new folder takes the object's display name.
            if (serviceInstance.ServiceFolders.Contains(sObject.Name))
            {
                serviceFolder = serviceInstance.ServiceFolders[sObject.Name];
            }
            else
            {
                serviceFolder = new ServiceFolder(sObject.Name, new MetaData(sObject.GetDisplayName(), string.Empty));
                serviceInstance.ServiceFolders.Create(serviceFolder);
            }

            if (serviceFolder == null)
            {
                throw new ArgumentException(nameof(serviceFolder));
            }

            return serviceFolder;
        }

        internal static string GetUniqueServiceObjectDisplayName(this ServiceInstance serviceInstance, string displayName)
        {
            var index = 1;
            var newDisplayName = displayName;
            // The query is deferred and its lambda captures newDisplayName, so each Any() re-runs
            // it against the latest candidate. With "Account" and "Account 1" taken, the loop
            // tries "Account 1", then "Account 2", and returns "Account 2". Both display names and
            // derived system names are compared, ignoring case.
            var results = serviceInstance.ServiceObjects.OfType<ServiceObject>().Where(p => p.MetaData.DisplayName.Equals(newDisplayName, StringComparison.OrdinalIgnoreCase) || p.Name.Equals(FormatText.SystemName(newDisplayName), StringComparison.OrdinalIgnoreCase));
            while (results.Any())
            {
                newDisplayName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", displayName, index);
                index++;
            }

            return newDisplayName;
        }

        internal static void SetResults(this ServiceInstance serviceInstance, DataTable dataTable)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }
            serviceInstance.Parent.ServicePackage.ResultTable = dataTable;
        }

        internal static void SortAssociations(this ServiceInstance serviceInstance)
        {
            foreach (ServiceObject serviceObject in serviceInstance.ServiceObjects)
            {
                // ToArray takes a sorted copy before Clear. A deferred OrderBy would read the
                // emptied collection and re-add nothing.
                var associations = serviceObject.Associations.OrderBy(i => i.AssociationMetaData.DisplayName).ToArray();
                serviceObject.Associations.Clear();
                foreach (var association in associations)
                {
                    serviceObject.Associations.Add(association);
                }
            }
        }
    }
}
#endregion
