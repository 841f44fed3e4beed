/*
 * Searches a folder tree depth first for the folder that holds a given service object.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class ServiceFoldersExtensions
    {
        /// <summary>
        /// Each folder is checked before its subfolders, and the first match in enumeration order
        /// wins; the result is null when no folder at any depth holds the object.
        /// </summary>
        public static ServiceFolder GetServiceFolder(this ServiceFolders serviceFolders, ServiceObject serviceObject)
        {
            foreach (ServiceFolder serviceFolder in serviceFolders)
            {
                if (serviceFolder.Contains(serviceObject))
                    return serviceFolder;

                if (serviceFolder.ServiceFolders.Count > 0)
                {
                    ServiceFolder foundFolder = GetServiceFolder(serviceFolder.ServiceFolders, serviceObject);
                    if (foundFolder != null)
                        return foundFolder;
                }
            }
            return null;
        }
    }
}
