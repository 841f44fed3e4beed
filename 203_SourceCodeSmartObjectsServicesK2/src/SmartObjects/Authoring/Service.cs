/*
 * Builds the public service, config and folder/object views for service types and service
 * instances. Service.Convert joins an authoring service to its ServiceTypeInfo by Guid. It can
 * take a display name override from the featureSettings JSON in the integration config data, and
 * it converts the type's ConfigInfo through the Config.cs converters. ServiceFolderObject lists
 * the folders and service objects of a service instance, filtering objects against existing
 * generated SmartObjects according to the requested generation method. GetObjectsFromString splits
 * a semicolon list into folder paths or object names.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using LINQ = System.Linq;
using SVC = SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management;
using SmartObjectGenerationMethod = SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management.SmartObjectGenerationMethod;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{
    public class Service
    {
        public ConfigInfo ConfigInfo { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public System.Guid Guid { get; set; }
        public string Name { get; set; }
        public int NumberOfInstances { get; set; }

        internal static Service Convert(SourceCode.SmartObjects.Authoring.Service value, ServiceTypeInfoList serviceTypeInfoList)
        {
            string DisplayName = value.DisplayName;
            // The lookup is by Guid. When no type info matches, DisplayName keeps the authoring
            // value and ConfigInfo remains null.
            ServiceTypeInfo sti = serviceTypeInfoList.Where(x => x.Guid == value.Guid).FirstOrDefault();
            if (sti != null)
            {
                if (!string.IsNullOrEmpty(sti.ConfigInfo.ServiceIntegration.ConfigData))
                {
                    // Any failure while parsing the config data or its featureSettings section
                    // leaves the authoring display name in place instead of failing the whole
                    // conversion.
                    try
                    {
                        JObject config = JsonConvert.DeserializeObject<JObject>(sti.ConfigInfo.ServiceIntegration.ConfigData);
                        JToken theme;
                        // featureSettings must exist and must not render as blank text. Its JSON
                        // is turned back into text with ToString and deserialized into
                        // FeatureSettings, and only a non-empty DisplayName replaces the default.
                        if (config.TryGetValue("featureSettings", out theme) && !string.IsNullOrWhiteSpace(theme.ToString()))
                        {
                            var featureSettings = JsonConvert.DeserializeObject<FeatureSettings>(theme.ToString());
                            if (!string.IsNullOrEmpty(featureSettings.DisplayName))
                            {
                                DisplayName = featureSettings.DisplayName;
                            }
                        }
                    }
                    catch
                    {
                        // swallow the exception
                    }
                }
            }
            

            // NumberOfInstances is the count of instances in the authoring service at conversion
            // time.
            var result = new Service()
            {
                Name = value.Name,
                Guid = value.Guid,
                DisplayName = DisplayName,
                Description = value.Metadata.Description,
                NumberOfInstances = value.ServiceInstances.Count,
            };

            var st = serviceTypeInfoList.Where(x => x.Guid.Equals(value.Guid)).FirstOrDefault();
            
            if (st != null)
            {
                result.ConfigInfo = ConfigInfo.Convert(st.ConfigInfo);
            }

            return result;
        }

        /// <summary>
        /// Converts lazily. A null sequence yields no items through EmptyIfNull, and each service
        /// repeats the Guid lookup against the same type list.
        /// </summary>
        internal static IEnumerable<Service> GetEnumerable(IEnumerable<SourceCode.SmartObjects.Authoring.Service> values, ServiceTypeInfoList typeinfo)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, typeinfo);
            }
        }

        internal static IEnumerable<Service> GetEnumerable(ServiceExplorer serviceExplorer, ServiceTypeInfoList typeinfo)
        {
            // OfType filters the explorer's Services collection to authoring Service items, so
            // entries of any other type are skipped.
            return Service.GetEnumerable(serviceExplorer.Services.OfType<SourceCode.SmartObjects.Authoring.Service>().Select(st => st), typeinfo);
        }
    }

    /// <summary>
    /// Pairs the integration info and defaults of a service type; Convert hands each half to its
    /// own converter.
    /// </summary>
    public class ConfigInfo
    {
        public DefaultsInfo DefaultsInfo { get; set; }

        public ServiceIntegrationInfo ServiceIntegration { get; set; }

        internal static ConfigInfo Convert(SourceCode.SmartObjects.Services.Management.ConfigInfo value)
        {
            var result = new ConfigInfo()
            {
                ServiceIntegration = ServiceIntegrationInfo.Convert(value.ServiceIntegration),
                DefaultsInfo = DefaultsInfo.Convert(value.Defaults),
            };
            return result;
        }
    }

    /// <summary>
    /// One entry in a browse list, either a folder or a service object, told apart by Type. Id
    /// holds the folder full path or the object name.
    /// </summary>
    public class ServiceFolderObject
    {

        /// <summary>
        /// These Type values distinguish folder entries from service object entries in the list.
        /// </summary>
        private const string _folderType = "Folder";
        private const string _serviceObjectType = "ServiceObject";

        public string DisplayName { get; set; }

        public bool HasChildren { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string ParentFolderFullPath { get; set; }

        public string Type { get; set; }

        internal static ServiceFolderObject Convert(SourceCode.SmartObjects.Authoring.Folder value)
        {
            // A folder has children when it holds subfolders or any service objects, which lets a
            // client decide whether the entry can be expanded.
            return new ServiceFolderObject()
            {
                Name = value.Name,
                Id = value.GetFullPath(),
                ParentFolderFullPath = value.ParentFolder.GetFullPath(),
                DisplayName = value.DisplayName,
                HasChildren = (value.Folders.Count > 0) || value.ServiceObjects.Any(),
                Type = _folderType,
            };
        }

        /// <summary>
        /// The Id of a service object is its name, not a path, so objects with the same name in
        /// different folders share an Id.
        /// </summary>
        internal static ServiceFolderObject Convert(SourceCode.SmartObjects.Authoring.ServiceObject value, SourceCode.SmartObjects.Authoring.Folder parentFolder)
        {
            return new ServiceFolderObject()
            {
                Name = value.Name,
                Id = value.Name,
                DisplayName = value.DisplayName,
                Type = _serviceObjectType,
                ParentFolderFullPath = parentFolder.GetFullPath(),
            };
        }

        /// <summary>
        /// Returns a filtered list of service folder objects for a specific generation method
        /// </summary>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="smartObjects">SmartObject Details from the service instance</param>
        /// <param name="fullPath">Full Path to list the objects</param>
        /// <param name="GenerationMethod">SmartObject Generation Method</param>
        internal static IEnumerable<ServiceFolderObject> GetEnumerator(SourceCode.SmartObjects.Authoring.ServiceInstance serviceInstance, SourceCode.SmartObjects.Management.SmartObjectExplorer smartObjects, string fullPath, SmartObjectGenerationMethod GenerationMethod)
        {
            // This list holds the service objects kept for Create (no generated SmartObject yet)
            // or Update (one already generated). It stays empty for All and Delete.
            var filteredServiceObjects = new List<SourceCode.SmartObjects.Authoring.ServiceObject>();

            if (GenerationMethod == SmartObjectGenerationMethod.Create)
            {
                foreach (SourceCode.SmartObjects.Authoring.ServiceObject serviceObject in serviceInstance.ServiceObjects)
                {
                    var soConfig = smartObjects.GetGeneratedSmartObject(serviceInstance.Guid, serviceObject.Name);
                    if (soConfig == null)
                    {
                        filteredServiceObjects.Add(serviceObject);
                    }
                }
            }

            if (GenerationMethod == SmartObjectGenerationMethod.Update)
            {
                foreach (SourceCode.SmartObjects.Authoring.ServiceObject serviceObject in serviceInstance.ServiceObjects)
                {
                    var soConfig = smartObjects.GetGeneratedSmartObject(serviceInstance.Guid, serviceObject.Name);
                    if (soConfig != null)
                    {
                        filteredServiceObjects.Add(serviceObject);
                    }
                }
            }
            // Delete lists SmartObjects from the explorer whose service object name no longer
            // exists in the instance. These entries carry no ParentFolderFullPath.
            if (GenerationMethod == SmartObjectGenerationMethod.Delete)
            {
                var so = smartObjects;
                foreach (SourceCode.SmartObjects.Management.SmartObjectInfo smartObject in so.SmartObjectList)
                {
                    if (!serviceInstance.ServiceObjects.ContainsName(smartObject.ServiceObjectName))
                    {
                        yield return new ServiceFolderObject()
                        {
                            DisplayName = smartObject.Metadata.DisplayName,
                            Id = smartObject.ServiceObjectName,
                            Name = smartObject.ServiceObjectName,
                            Type = _serviceObjectType,
                        };
                    }
                }
            }

            // Both passes below work on the flattened tree. A null fullPath disables the path
            // filter, so folders of every depth and all of their objects are returned, not just
            // one level.
            var allServiceInstanceFolders = serviceInstance.Folders.ToArray().GetAllFolders();
            // get root folders
            var rootFolders = allServiceInstanceFolders.Where(f => fullPath == null || f.ParentFolder.GetFullPath() == fullPath);
            foreach (var childFolder in rootFolders)
            {
                // All returns every matching folder. Other methods keep a folder only when
                // ContainsServiceObject reports one of the filtered service objects for it.
                if (GenerationMethod == SmartObjectGenerationMethod.All)
                {
                    yield return Convert(childFolder);
                    continue;
                }
                // check for serviceobjects
                if (serviceInstance.ContainsServiceObject(childFolder, filteredServiceObjects))
                {
                    yield return Convert(childFolder);
                }
            }

            var folders = allServiceInstanceFolders.Where(f => fullPath == null || f.GetFullPath() == fullPath);
            // get service objects
            foreach (var parentFolder in folders)
            {
                foreach (var serviceObject in parentFolder.ServiceObjects)
                {
                    if (GenerationMethod == SmartObjectGenerationMethod.All)
                    {
                        yield return Convert(serviceObject, parentFolder);
                        continue;
                    }

                    // Names are matched ignoring case, so an object is shown if any filtered
                    // object shares its name.
                    if (filteredServiceObjects.Where(x => x.Name.Equals(serviceObject.Name, System.StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                    {
                        yield return Convert(serviceObject, parentFolder);
                    }
                }
            }

            //Give the user the root service objects
            if (string.IsNullOrEmpty(fullPath) || fullPath.Equals("\\"))
            {
                // Root-level objects are read from filteredServiceObjects, so this pass yields
                // nothing for All or Delete, and Convert is given a null parent folder.
                foreach (var svcObj in filteredServiceObjects)
                {
                    // Only service objects that no folder holds, matched by name, are returned here.
                    if (!allServiceInstanceFolders.Any(x => x.ServiceObjects.Any(y => y.Name.Equals(svcObj.Name, System.StringComparison.InvariantCultureIgnoreCase))))
                    {
                        yield return Convert(svcObj, null);
                    }
                }
            }
        }

        /// <summary>
        /// Splits a semicolon list, treating entries that start with a backslash as folders and all
        /// others as objects. For example, "\A;x;\A" gives ["\A"] for folders and ["x"] for
        /// objects. Duplicates are dropped and order is kept, blank input gives an empty list, and
        /// the empty segment in "a;;b" is kept as an empty object name.
        /// </summary>
        internal static IEnumerable<string> GetObjectsFromString(string serviceFolderObjectString, bool isFolder)
        {

            List<string> result = new List<string>();

            if (string.IsNullOrWhiteSpace(serviceFolderObjectString))
            {
                return result;
            }

            var objects = serviceFolderObjectString.Split(';');
            foreach (var obj in objects)
            {
                if (!result.Contains(obj))
                {
                    if (obj.StartsWith("\\"))
                    {
                        if (isFolder)
                        {
                            result.Add(obj);
                        }
                    }
                    else
                    {
                        if (!isFolder)
                        {
                            result.Add(obj);
                        }
                    }
                }
            }

            return result;
        }
    }
}
