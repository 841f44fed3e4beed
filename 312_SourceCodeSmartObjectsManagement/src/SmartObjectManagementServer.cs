using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// Client of the SmartObject management server: each call goes over the connection to the
    /// server class named by SERVERQUALIFIEDNAME, which answers with XML.
    /// </summary>
    public class SmartObjectManagementServer : BaseAPI
    {
        private const string SERVERQUALIFIEDNAME = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";

        /// <summary>
        /// A registered service instance with its service objects, as
        /// SourceCode.SmartObjects.Authoring's ServiceInstance.Create reads it.
        /// </summary>
        public string GetServiceInstance(Guid serviceInstanceGuid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstance", serviceInstanceGuid);
        }

        /// <summary>
        /// A registered service instance read to the given level.
        /// </summary>
        public string GetServiceInstance(Guid serviceInstanceGuid, ServiceExplorerLevel level)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstance", serviceInstanceGuid, level.ToString());
        }

        /// <summary>
        /// A registered service instance with the extenders of its service objects (all of them
        /// for an empty name), as ServiceInstance.Create reads it for extending.
        /// </summary>
        public string GetServiceInstanceForExtend(Guid serviceInstanceGuid, string serviceObjectName)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstanceForExtend", serviceInstanceGuid, serviceObjectName);
        }

        /// <summary>
        /// Whether the service instance holds a service object of that name.
        /// </summary>
        public bool CheckServiceInstanceForServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
        {
            return (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "CheckServiceObject", serviceInstanceGuid, serviceObjectName);
        }

        /// <summary>
        /// Refreshes the given service objects (their XML) of a registered service instance.
        /// </summary>
        public bool RefreshServiceInstanceObject(Guid serviceInstanceGuid, string serviceObjects)
        {
            return (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "RefreshServiceInstanceObject", serviceInstanceGuid, serviceObjects);
        }

        /// <summary>
        /// The definition XML of a SmartObject that an association points at, as
        /// AssociationSmartObject.Create reads it.
        /// </summary>
        public string GetAssociationSmartObject(Guid guid)
        {
            return GetSmartObjectDefinition(guid);
        }

        /// <summary>
        /// All service objects of a registered service instance, as XML.
        /// </summary>
        public string GetServiceObjectCollection(Guid serviceInstanceGuid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstanceServiceObject", serviceInstanceGuid);
        }

        /// <summary>
        /// One service object of a registered service instance with its methods, as XML.
        /// </summary>
        public string GetServiceInstanceServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstanceServiceObject", serviceInstanceGuid, serviceObjectName);
        }

        /// <summary>
        /// The service folders of a registered service instance, as XML.
        /// </summary>
        public string GetServiceFolders(Guid serviceInstanceGuid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceFolders", serviceInstanceGuid);
        }

        /// <summary>
        /// The SmartObjects of the given system name, read from the server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(string smartObjectName)
        {
            return GetSmartObjects(new string[] { smartObjectName });
        }

        /// <summary>
        /// The SmartObjects of the given system names, read from the server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(string[] names)
        {
            return ReadExplorer((string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", new object[] { names }));
        }

        /// <summary>
        /// The SmartObjects of the given guids, read from the server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(Guid[] guids)
        {
            return ReadExplorer((string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", new object[] { guids }));
        }

        /// <summary>
        /// The SmartObjects whose system or display name matches the search value, read from the
        /// server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(SearchProperty searchProperty, SearchOperator searchOperator, string value)
        {
            return ReadExplorer((string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", searchProperty.ToString(), searchOperator.ToString(), value));
        }

        /// <summary>
        /// The definition XML of a SmartObject.
        /// </summary>
        public string GetSmartObjectDefinition(Guid guid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectDefinition", guid);
        }

        /// <summary>
        /// The definition XML of a SmartObject; the server throws for an inconsistent one when asked to.
        /// </summary>
        public string GetSmartObjectDefinition(bool throwInconsistentException, Guid guid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectDefinition", guid, throwInconsistentException);
        }

        /// <summary>
        /// The definitions XML of the given SmartObjects.
        /// </summary>
        public string GetSmartObjectDefinitions(Guid[] guids, bool ignoreSmartObjectErrors)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectDefinitions", guids, ignoreSmartObjectErrors);
        }

        /// <summary>
        /// The definitions XML of every SmartObject on the server.
        /// </summary>
        public string GetSmartObjectDefinitions(bool ignoreSmartObjectErrors)
        {
            List<Guid> guids = new List<Guid>();
            foreach (SmartObjectInfo info in GetSmartObjects().SmartObjects)
                guids.Add(info.Guid);
            return GetSmartObjectDefinitions(guids.ToArray(), ignoreSmartObjectErrors);
        }

        /// <summary>
        /// Deletes a SmartObject; with ignoreDependancyException the server deletes it even when others depend on it.
        /// </summary>
        public string DeleteSmartObject(Guid guid, bool ignoreDependancyException)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteSmartObject", guid, ignoreDependancyException);
        }

        /// <summary>
        /// The definition XML of a SmartObject by its system name.
        /// </summary>
        public string GetSmartObjectDefinition(string systemName)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectDefinition", systemName);
        }

        /// <summary>
        /// The SmartObjects generated from a service instance, read from the server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(Guid serviceInstanceGuid)
        {
            return ReadExplorer((string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", serviceInstanceGuid));
        }

        /// <summary>
        /// The service type with its instances, as the authoring library's ServiceExplorer reads it.
        /// </summary>
        public string GetServiceExplorer(Guid serviceTypeGuid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServices", new object[] { new Guid[] { serviceTypeGuid } });
        }

        /// <summary>
        /// The service type holding the given instance; the caller takes the instance from it.
        /// </summary>
        public string GetServiceExplorer(Guid serviceTypeGuid, Guid serviceInstanceGuid)
        {
            return GetServiceExplorer(serviceTypeGuid);
        }

        public Guid GetServiceInstanceGuid(Guid serviceTypeGuid, string serviceInstanceName)
        {
            return (Guid)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstanceGuid", serviceTypeGuid, serviceInstanceName);
        }

        public bool ServiceInstanceExists(string serviceInstanceName)
        {
            return (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "ServiceInstanceExists", serviceInstanceName);
        }

        public bool IsSystemNameUniqueSmartObject(string systemName)
        {
            return (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "IsSystemNameUniqueSmartObject", systemName);
        }

        /// <summary>
        /// Marks a SmartObject as a system SmartObject or clears the mark; false when the server holds no
        /// SmartObject of that guid.
        /// </summary>
        public bool UpdateSmartObjectIsSystem(Guid guid, bool isSystem)
        {
            return (bool)RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateSmartObjectIsSystem", guid, isSystem);
        }

        /// <summary>
        /// Publishes one SmartObject definition under the given deployment guid and category.
        /// </summary>
        public string PublishSmartObject(string smartObjectDefinitionXml, Guid guid, string categoryData)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "PublishSmartObject", smartObjectDefinitionXml, guid, categoryData);
        }

        /// <summary>
        /// A SmartObject as read from its definition XML: name, guid, version, meta data, and its
        /// properties and methods with their types.
        /// </summary>
        public SmartObjectInfo GetSmartObjectInfo(string smartObjectDefinitionXml)
        {
            XElement root = XElement.Parse(smartObjectDefinitionXml);
            XElement smartObject = root.Name.LocalName == "smartobject" ? root : root.Descendants("smartobject").First();
            SmartObjectInfo info = new SmartObjectInfo { Name = Read(smartObject, "name") };
            string guid = Read(smartObject, "guid"), version = Read(smartObject, "version");
            if (!String.IsNullOrEmpty(guid))
                info.Guid = new Guid(guid);
            if (!String.IsNullOrEmpty(version))
                info.Version = Int32.Parse(version);
            XElement display = smartObject.Elements("metadata").Elements("display").FirstOrDefault();
            info.Metadata.DisplayName = (string)display?.Element("displayname");
            info.Metadata.Description = (string)display?.Element("description");
            info.ServiceInstanceGuid = ReadServiceInstance(smartObject);
            // A SmartObject of a SmartObject graph carries the association that links it.
            XElement association = smartObject.Element("association");
            if (association != null)
                info.Association = new AssociationInfo { Name = (string)association.Element("name"), DisplayName = (string)association.Element("displayname") };
            foreach (XElement property in smartObject.Elements("properties").Elements("property"))
            {
                SmartPropertyInfo propertyInfo = new SmartPropertyInfo { Name = Read(property, "name"), Type = Read(property, "type"), SmartObjectInfo = info, IsUnique = String.Equals(Read(property, "unique"), "true", StringComparison.OrdinalIgnoreCase) };
                propertyInfo.Metadata.DisplayName = (string)property.Elements("metadata").Elements("display").Elements("displayname").FirstOrDefault() ?? propertyInfo.Name;
                info.Properties.Add(propertyInfo);
            }
            info.Types = ReadTypes(smartObject);
            XElement methods = smartObject.Element("methods");
            if (methods != null)
                info.Methods.GetMethods(methods.CreateNavigator());
            return info;
        }

        /// <summary>
        /// The SmartObject with the given guid, read from its definition; null when the server has none.
        /// </summary>
        public SmartObjectInfo GetSmartObjectInfo(Guid guid)
        {
            string definition = GetSmartObjectDefinition(guid);
            return String.IsNullOrEmpty(definition) ? null : GetSmartObjectInfo(definition);
        }

        private static string Read(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? (string)element.Element(name);
        }

        /// <summary>
        /// The types the server writes as &lt;types&gt;&lt;type name="system" /&gt;&lt;/types&gt;; names
        /// that are no SmartObjectInfoType are left out.
        /// </summary>
        private static SmartObjectInfoType[] ReadTypes(XElement smartObject)
        {
            var types = new List<SmartObjectInfoType>();
            foreach (XElement type in smartObject.Elements("types").Elements("type"))
            {
                SmartObjectInfoType infoType;
                if (Enum.TryParse((string)type.Attribute("name") ?? type.Value, true, out infoType))
                    types.Add(infoType);
            }
            return types.ToArray();
        }

        private static Guid ReadServiceInstance(XElement smartObject)
        {
            XElement key = smartObject.Elements("metadata").Elements("service").Elements("key").FirstOrDefault(k => (string)k.Attribute("name") == "serviceinstance");
            return key == null ? Guid.Empty : new Guid(key.Value);
        }

        private static SmartObjectExplorer ReadExplorer(string xml)
        {
            return ReadExplorer(xml, null, true, true, true);
        }

        /// <summary>
        /// The SmartObjects of the server's list; with types given, only those of one of them,
        /// without system objects unless asked, and with metadata and methods only if asked.
        /// </summary>
        private static SmartObjectExplorer ReadExplorer(string xml, SmartObjectInfoType[] types, bool includeSystem, bool includeMetadata, bool includeMethods)
        {
            SmartObjectExplorer explorer = new SmartObjectExplorer();
            if (!String.IsNullOrEmpty(xml))
            {
                foreach (XElement smartObject in XElement.Parse(xml).Elements("smartobject"))
                {
                    SmartObjectInfo info = new SmartObjectInfo { Name = (string)smartObject.Attribute("name") };
                    info.Types = ReadTypes(smartObject);
                    if ((!includeSystem && info.Types.Contains(SmartObjectInfoType.System)) || (types != null && types.Length > 0 && !info.Types.Intersect(types).Any()))
                        continue;
                    if (smartObject.Attribute("guid") != null)
                        info.Guid = new Guid((string)smartObject.Attribute("guid"));
                    if (includeMetadata)
                        info.Metadata.DisplayName = (string)smartObject.Elements("metadata").Elements("display").Elements("displayname").FirstOrDefault();
                    info.ServiceInstanceGuid = ReadServiceInstance(smartObject);
                    XElement methods = smartObject.Element("methods");
                    if (methods != null && includeMethods)
                        info.Methods.GetMethods(methods.CreateNavigator());
                    explorer.SmartObjects.Add(info);
                }
            }
            return explorer;
        }

        /// <summary>
        /// Generates SmartObjects from the named service objects of a service instance: new ones,
        /// existing ones again, or removes those whose service object is gone, as asked.
        /// </summary>
        public int GenerateSmartObjects(Guid serviceInstanceGuid, bool createNew, bool updateExisting, bool deleteRemoved, params string[] selectedServiceObjects)
        {
            return (int)RemoteSessionCall(SERVERQUALIFIEDNAME, "GenerateSmartObjects", serviceInstanceGuid, createNew, updateExisting, deleteRemoved, selectedServiceObjects);
        }

        /// <summary>
        /// The SmartObject generated from a service object of a service instance, or null.
        /// </summary>
        public SmartObjectInfo GetGeneratedSmartObject(Guid serviceInstanceGuid, string serviceObjectName)
        {
            string xml = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetGeneratedSmartObject", serviceInstanceGuid, serviceObjectName);
            return String.IsNullOrEmpty(xml) ? null : ReadExplorer(new XElement("smartobjects", XElement.Parse(xml)).ToString()).SmartObjects[0];
        }

        /// <summary>
        /// The checksum of the SmartObject definitions, which changes whenever one of them does.
        /// </summary>
        public int GetCheckSum()
        {
            return (int)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCheckSum");
        }

        /// <summary>
        /// When each SmartObject last changed, by guid.
        /// </summary>
        public IDictionary<Guid, DateTime> GetSmartObjectChanges()
        {
            return ReadSmartObjectChanges(null, null);
        }

        /// <summary>
        /// When each of the given SmartObjects last changed, by guid.
        /// </summary>
        public IDictionary<Guid, DateTime> GetSmartObjectChanges(IEnumerable<Guid> smartObjects)
        {
            return ReadSmartObjectChanges(null, smartObjects);
        }

        /// <summary>
        /// As above, and empty when the checksum is still the given one.
        /// </summary>
        public IDictionary<Guid, DateTime> GetSmartObjectChanges(int checkSum, IEnumerable<Guid> smartObjects)
        {
            return ReadSmartObjectChanges(checkSum, smartObjects);
        }

        /// <summary>
        /// The request holds the checksum and the guids, each after a flag that says whether it is
        /// given; the answer holds the count, then each guid with its time of change.
        /// </summary>
        private IDictionary<Guid, DateTime> ReadSmartObjectChanges(int? checkSum, IEnumerable<Guid> smartObjects)
        {
            ArchiveX request = new ArchiveX();
            request.AddBool(checkSum.HasValue);
            if (checkSum.HasValue)
                request.AddInt32(checkSum.Value);
            Guid[] guids = smartObjects?.ToArray();
            request.AddBool(guids != null);
            if (guids != null)
            {
                request.AddInt32(guids.Length);
                foreach (Guid guid in guids)
                    request.AddGuid(guid);
            }
            byte[] data = new byte[request.Position];
            Buffer.BlockCopy(request.Buffer, 0, data, 0, request.Position);

            ArchiveX response = new ArchiveX((byte[])RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectChanges", data));
            int count = response.GetInt32();
            Dictionary<Guid, DateTime> changes = new Dictionary<Guid, DateTime>(count);
            for (int i = 0; i < count; i++)
                changes[response.GetGuid()] = response.GetDateTime();
            return changes;
        }

        /// <summary>
        /// The published SmartObjects as the authoring library's CompareSmartObjectCollection reads
        /// them, to tell which imported objects are new.
        /// </summary>
        public string GetCompareSmartObjects()
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCompareSmartObjects");
        }

        /// <summary>
        /// The registered service types and, to the given level, their instances, as the authoring
        /// library's ServiceExplorer reads them.
        /// </summary>
        public string GetServiceExplorer(ServiceExplorerLevel level)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceExplorer", level.ToString());
        }

        /// <summary>
        /// The registered service types with their instances (the broker console's tree).
        /// </summary>
        public string GetServiceExplorer()
        {
            return GetServiceExplorer(ServiceExplorerLevel.Instances);
        }

        /// <summary>
        /// Publishes the SmartObject definitions of the publish document.
        /// </summary>
        public string PublishSmartObjects(string smartObjectDefinitionsPublish)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "PublishSmartObjects", smartObjectDefinitionsPublish);
        }

        /// <summary>
        /// All SmartObjects, read from the server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects()
        {
            return ReadExplorer((string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", String.Empty));
        }

        /// <summary>
        /// The SmartObjects of the types given in infoTypes (all when it names none), with their
        /// metadata when it holds IncludeMetadata, system objects and methods only if asked.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(SmartObjectInfoType[] infoTypes, bool includeSystem, bool includeMethods)
        {
            infoTypes = infoTypes ?? new SmartObjectInfoType[0];
            return ReadExplorer((string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", String.Empty),
                infoTypes.Where(t => t != SmartObjectInfoType.IncludeMetadata).ToArray(), includeSystem, infoTypes.Contains(SmartObjectInfoType.IncludeMetadata), includeMethods);
        }

        /// <summary>
        /// The design graph of the named SmartObjects, as the server writes it: the objects associated
        /// with them, to the given depth (0 for none, -1 for all).
        /// </summary>
        public string GetDesignSmartObjectGraph(string[] names, int level)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetDesignSmartObjectGraph", names, level);
        }

        /// <summary>
        /// The data graph of the named SmartObjects, as the server writes it: every object associated
        /// with them, to full depth.
        /// </summary>
        public string GetSmartObjectGraph(string[] names)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectGraph", new object[] { names });
        }

        /// <summary>
        /// The SmartObjects associated with the given one, read from its design graph without depth:
        /// its ascendants are those its edges lead to, the others those whose edges lead to it.
        /// </summary>
        public SmartObjectExplorer GetAssociationDependancies(string smartObjectName, AssociationDependencyType dependencyType)
        {
            XElement graph = XElement.Parse(GetDesignSmartObjectGraph(new string[] { smartObjectName }, 0));
            string from = dependencyType == AssociationDependencyType.Ascendant ? "vertex1" : "vertex2";
            string to = dependencyType == AssociationDependencyType.Ascendant ? "vertex2" : "vertex1";
            SmartObjectExplorer explorer = new SmartObjectExplorer();
            foreach (XElement edge in graph.Elements("edges").Elements("edge").Where(e => (string)e.Attribute(from) == smartObjectName && (string)e.Attribute(to) != smartObjectName))
            {
                XElement smartObject = graph.Elements("vertices").Elements("vertex").Where(v => (string)v.Attribute("key") == (string)edge.Attribute(to)).Elements("smartobject").FirstOrDefault();
                if (smartObject != null)
                    explorer.SmartObjects.Add(GetSmartObjectInfo(smartObject.ToString()));
            }
            return explorer;
        }
    }
}
