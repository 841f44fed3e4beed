using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Hosting.Client.BaseAPI;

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
            foreach (XElement property in smartObject.Elements("properties").Elements("property"))
            {
                SmartPropertyInfo propertyInfo = new SmartPropertyInfo { Name = Read(property, "name"), Type = Read(property, "type") };
                propertyInfo.Metadata.DisplayName = (string)property.Elements("metadata").Elements("display").Elements("displayname").FirstOrDefault() ?? propertyInfo.Name;
                info.Properties.Add(propertyInfo);
            }
            XElement methods = smartObject.Element("methods");
            if (methods != null)
                info.Methods.GetMethods(methods.CreateNavigator());
            return info;
        }

        private static string Read(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? (string)element.Element(name);
        }

        private static SmartObjectExplorer ReadExplorer(string xml)
        {
            SmartObjectExplorer explorer = new SmartObjectExplorer();
            if (!String.IsNullOrEmpty(xml))
            {
                foreach (XElement smartObject in XElement.Parse(xml).Elements("smartobject"))
                {
                    SmartObjectInfo info = new SmartObjectInfo { Name = (string)smartObject.Attribute("name") };
                    if (smartObject.Attribute("guid") != null)
                        info.Guid = new Guid((string)smartObject.Attribute("guid"));
                    info.Metadata.DisplayName = (string)smartObject.Elements("metadata").Elements("display").Elements("displayname").FirstOrDefault();
                    explorer.SmartObjects.Add(info);
                }
            }
            return explorer;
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
        /// Publishes the SmartObject definitions of the publish document.
        /// </summary>
        public string PublishSmartObjects(string smartObjectDefinitionsPublish)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "PublishSmartObjects", smartObjectDefinitionsPublish);
        }
    }
}
