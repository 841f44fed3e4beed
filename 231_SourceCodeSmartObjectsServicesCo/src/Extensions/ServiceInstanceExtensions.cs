/*
 * Manages service folders on a service instance: it finds or creates the top-level folders for
 * connect objects and object types, builds object-type subfolders and makes folder names unique.
 * The get-or-create methods first look a folder up by display name. They add a new folder to the
 * instance only when none matches, so repeated calls return the same folder.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class ServiceInstanceExtensions
    {

        /// <summary>
        /// Objects whose name the folder already holds are skipped.
        /// </summary>
        public static void AddAllObjectsToFolder(this ServiceInstance serviceInstance, ServiceFolder serviceFolder)
        {
            foreach (ServiceObject serviceObject in serviceInstance.ServiceObjects)
            {
                if (!serviceFolder.Contains(serviceObject.Name))
                    serviceFolder.Add(serviceObject);
            }
        }

        public static ServiceFolder GetConnectObjectsFolder(this ServiceInstance serviceInstance)
        {
            var connectObjectsFolder = serviceInstance.ServiceFolders.GetServiceFolderOnDisplayName(Properties.Resources.ConnectObjects_Folder_DisplayName);
            if (connectObjectsFolder != null)
                return connectObjectsFolder;

            connectObjectsFolder = new ServiceFolder();
            connectObjectsFolder.Name = serviceInstance.GetUniqueServiceFolderName("ConnectObjects");
            connectObjectsFolder.MetaData.DisplayName = Properties.Resources.ConnectObjects_Folder_DisplayName;

            serviceInstance.ServiceFolders.Add(connectObjectsFolder);
            return connectObjectsFolder;
        }

        public static ServiceFolder GetObjectTypesFolder(this ServiceInstance serviceInstance)
        {
            var objectTypesFolder = serviceInstance.ServiceFolders.GetServiceFolderOnDisplayName(Properties.Resources.ObjectTypes_Folder_DisplayName);
            if (objectTypesFolder != null)
                return objectTypesFolder;

            objectTypesFolder = new ServiceFolder();
            objectTypesFolder.Name = serviceInstance.GetUniqueServiceFolderName("ObjectTypes");
            objectTypesFolder.MetaData.DisplayName = Properties.Resources.ObjectTypes_Folder_DisplayName;

            serviceInstance.ServiceFolders.Add(objectTypesFolder);
            return objectTypesFolder;
        }

        /// <summary>
        /// Searches only the given collection, without recursing into subfolders itself; the result
        /// is null when no display name matches exactly.
        /// </summary>
        public static ServiceFolder GetServiceFolderOnDisplayName(this ServiceFolders serviceFolders, string displayName)
        {
            return
                serviceFolders.OfType<ServiceFolder>().FirstOrDefault(i => i.MetaData.DisplayName == displayName);
        }

        /// <summary>
        /// Names are compared case-insensitively, and only against the instance's top-level
        /// folders. A clash appends 1, 2 and so on: if the formatted base and base1 are both taken,
        /// base2 is returned.
        /// </summary>
        public static string GetUniqueServiceFolderName(this ServiceInstance serviceInstance, string name)
        {
            name = FormatText.SystemName(name);

            int i = 1;
            string newName = name;
            while (serviceInstance.ServiceFolders.OfType<ServiceFolder>().Any(f => string.Compare(f.Name, newName, true) == 0))
            {
                newName = name + i;
                i++;
            }

            return newName;
        }

        /// <summary>
        /// An existing subfolder is found by system name in the parent. A new one gets a name made
        /// unique against the instance's top-level folders, and it is returned without being added
        /// to the parent or the instance.
        /// </summary>
        public static ServiceFolder GetObjectTypesSubFolder(this ServiceInstance serviceInstance, ServiceFolder parentFolder, string systemName, string displayName)
        {
            ServiceFolder subFolder = 
                parentFolder.ServiceFolders.Contains(systemName) ?
                parentFolder.ServiceFolders[systemName] : 
                null;

            if (subFolder != null)
                return subFolder;

            subFolder = new ServiceFolder();
            subFolder.Name = serviceInstance.GetUniqueServiceFolderName(systemName);
            subFolder.MetaData.DisplayName = displayName;

            return subFolder;
        }
    }
}
