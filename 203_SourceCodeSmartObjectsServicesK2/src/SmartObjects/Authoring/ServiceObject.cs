/*
 * Lists the service objects of a service instance together with the full path of the folder that
 * holds each one. When the instance has any folders, objects are gathered from every folder in the
 * flattened tree. Otherwise the instance's root-level ServiceObjects are used with an empty folder
 * path. Both branches build a dictionary keyed by the service object, and each pair is then
 * converted lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{
    public class ServiceObject
    {
        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string FolderFullPath { get; set; }

        public string Name { get; set; }

        public static ServiceObject Convert(SourceCode.SmartObjects.Authoring.ServiceObject value, string folderFullPath)
        {
            return new ServiceObject
            {
                Name = value.Name,
                DisplayName = value.DisplayName,
                Description = value.Metadata.Description,
                FolderFullPath = folderFullPath
            };
        }

        public static IEnumerable<ServiceObject> GetEnumerator(SourceCode.SmartObjects.Authoring.ServiceInstance serviceInstance)
        {
            // A null instance yields an empty sequence rather than throwing.
            if (serviceInstance == null)
            {
                yield break;
            }

            Dictionary<SourceCode.SmartObjects.Authoring.ServiceObject, string> serviceObjectsWithFolderFullPath;

            // Preserve legacy behavior: first try service objects within folders in the instance folder hierarchy
            // ..., then if no folders exist, enumerate the service objects at the root level
            if (serviceInstance.Folders.Count > 0)
            {
                // When folders are present, root-level objects outside any folder are not listed.
                // ToDictionary throws ArgumentException if two entries have service object keys
                // that compare equal.
                serviceObjectsWithFolderFullPath = serviceInstance.Folders.ToArray().GetAllFolders()
                    .SelectMany(
                        sf => sf.ServiceObjects,
                        (sf, sfo) => new
                        {
                            ServiceObject = sfo,
                            FolderFullPath = sf.GetFullPath(),
                        })
                    .ToDictionary(
                        i => i.ServiceObject,
                        i => i.FolderFullPath);
            }
            else
            {
                serviceObjectsWithFolderFullPath = serviceInstance.ServiceObjects.OfType<SourceCode.SmartObjects.Authoring.ServiceObject>()
                    .Select(so => new
                        {
                            ServiceObject = so,
                            FolderFullPath = string.Empty,
                        })
                    .ToDictionary(
                        i => i.ServiceObject,
                        i => i.FolderFullPath);
            }

            // Dictionary enumeration order is unspecified, so results are not promised in folder
            // order.
            foreach (var pair in serviceObjectsWithFolderFullPath)
            {
                yield return Convert(pair.Key, pair.Value);
            }
        }
    }
}
