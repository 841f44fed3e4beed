/*
 * Finds the service folder that holds a given service object, and prunes empty folders from nested
 * service folder trees.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class ServiceFolderExtensions
    {
        /// <summary>
        /// Depth-first: each folder is checked before its subfolders, and the first match is
        /// returned. Null means no folder in the tree holds the object.
        /// </summary>
        public static ServiceFolder GetServiceFolderRecursive(this ServiceFolders serviceFolders, ServiceObject serviceObject)
        {
            foreach (ServiceFolder serviceFolder in serviceFolders)
            {
                if (serviceFolder.Contains(serviceObject))
                    return serviceFolder;
                if (serviceFolder.ServiceFolders.Count > 0)
                {
                    var sFolder = serviceFolder.ServiceFolders.GetServiceFolderRecursive(serviceObject);
                    if (sFolder != null)
                        return sFolder;
                }
            }
            return null;
        }

        public static void RemoveEmptyFolders(this ServiceFolders serviceFolders)
        {
            if (serviceFolders == null)
                return;
            // Children are pruned first, so a folder left empty by that pruning is removed in the
            // same pass, and ToArray lets folders be removed during the loop. A folder is removed
            // only when it has no subfolders and no items of its own; a folder whose
            // ServiceFolders is null is kept.
            foreach (var serviceFolder in serviceFolders.ToArray())
            {
                if (serviceFolder.ServiceFolders != null && serviceFolder.ServiceFolders.Count > 0)
                    serviceFolder.ServiceFolders.RemoveEmptyFolders();

                if (serviceFolder.ServiceFolders != null && serviceFolder.ServiceFolders.Count == 0 && serviceFolder.Count == 0)
                    serviceFolders.Remove(serviceFolder);
            }
        }
    }
}
