/*
 * Wraps one service instance on a SmartObject host server and generates, links and publishes
 * SmartObject definitions from its service objects. Every server call goes through one
 * SmoMgntServers, which is also handed to the SharePointService this object owns. The id-based
 * constructors load nothing up front, so ServiceInstance and ServiceAuthentication fetch and cache
 * their data on first use; the ServiceInstance-based constructors copy names, description and
 * config settings at once. Each create/update path builds definitions with the three-argument
 * GetSmartObjectDefinition before publishing them. The serializable classes at the end are XML
 * data carriers describing service objects, smart objects, their methods and their associations.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Management;
    using SourceCode.SmartObjects.Services.Management;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using AssociationType = SourceCode.SmartObjects.Authoring.AssociationType;
    using ServiceInstance = SourceCode.SmartObjects.Authoring.ServiceInstance;
    using ServiceObject = SourceCode.SmartObjects.Authoring.ServiceObject;
    public class SharePointServiceInstance : IDisposable
    {
        /// <summary>
        /// Shared with Service and used for every server call; it is set only by the constructors.
        /// </summary>
        private SmoMgntServers _smoMngtServers;
        /// <summary>
        /// Backing cache for ServiceInstance, filled on first read and reset to null by ClearCache.
        /// </summary>
        private ServiceInstance _svcInstance;
        /// <summary>
        /// Backing cache for ServiceAuthentication, filled on first read and reset to null by
        /// ClearCache.
        /// </summary>
        private ServiceAuthentication _serviceAuthentication;
        public SharePointService Service { get; internal set; }

        public Guid Id { get; internal set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Needs Service.Id and Id, which every constructor sets. The ServiceInstance-based
        /// constructor does not store the object it receives, so the first read still fetches the
        /// instance from the server.
        /// </summary>
        public ServiceInstance ServiceInstance => _svcInstance ?? (_svcInstance = _smoMngtServers.GetServiceInstance(Service.Id, Id));

        public ServiceAuthentication ServiceAuthentication
        {
            get
            {
                if (_serviceAuthentication != null)
                    return _serviceAuthentication;
                // Authentication is read from the stored configuration of this instance's Id, not
                // from the cached ServiceInstance.
                ServiceAuthenticationInfo serviceAuthenticationInfo =
                    _smoMngtServers.GetExistingServiceInstanceConfigInfo(Id).ServiceAuthentication;
                _serviceAuthentication = new ServiceAuthentication();
                // The management enum is converted to the SDK enum by member name through ToString
                // and Enum.Parse, so both enums must share names; a name missing from the SDK enum
                // makes Enum.Parse throw ArgumentException.
                _serviceAuthentication.AuthenticationMode =
                    (ServiceSDK.Types.AuthenticationMode) Enum.Parse(typeof (ServiceSDK.Types.AuthenticationMode),
                        serviceAuthenticationInfo.AuthenticationMode.ToString());
                _serviceAuthentication.UserName = serviceAuthenticationInfo.UserName;
                _serviceAuthentication.Password = serviceAuthenticationInfo.Password;
                _serviceAuthentication.OAuthResourceId = serviceAuthenticationInfo.OAuthResourceId;

                return _serviceAuthentication;
            }
        }

        /// <summary>
        /// Creates a SmoMgntServers of its own from the connection string; only Service and Id are
        /// set, so Name, DisplayName and Description stay null.
        /// </summary>
        public SharePointServiceInstance(Guid serviceInstanceId, Guid serviceTypeId, string hostServerConnString)
            : this(serviceInstanceId, serviceTypeId, new SmoMgntServers(hostServerConnString))
        {
        }

        /// <summary>
        /// Lets a caller share an existing SmoMgntServers; the SharePointService created here uses
        /// the same one.
        /// </summary>
        internal SharePointServiceInstance(Guid serviceInstanceId, Guid serviceTypeId, SmoMgntServers smoMgntServers)
        {
            _smoMngtServers = smoMgntServers;
            Service = new SharePointService(serviceTypeId, smoMgntServers);
            Id = serviceInstanceId;
        }

        public SharePointServiceInstance(ServiceInstance serviceInstance, string hostServerConnString)
            : this(serviceInstance, new SmoMgntServers(hostServerConnString))
        {
        }

        /// <summary>
        /// Copies descriptive data eagerly. ToDictionary throws ArgumentException if two config
        /// settings share a name.
        /// </summary>
        internal SharePointServiceInstance(ServiceInstance serviceInstance, SmoMgntServers smoMgntServers)
        {
            _smoMngtServers = smoMgntServers;
            Service = new SharePointService(serviceInstance.Service.Guid, smoMgntServers);
            ServiceConfigInfo serviceConfigInfo = _smoMngtServers.GetExistingServiceInstanceConfigInfo(serviceInstance.Guid);
            Service.Name = serviceInstance.Service.Name;
            Service.DisplayName = serviceInstance.Service.DisplayName;
            Id = serviceInstance.Guid;
            DisplayName = serviceInstance.DisplayName;
            Description = serviceInstance.Metadata.Description;
            Service.ServiceConfig.ConfigSettings = serviceConfigInfo.ConfigSettings.ToDictionary(s => s.Name, 
                s => s.Value);
        }

        /// <summary>
        /// Clears the server-side cache first, then both local caches, so the next read of
        /// ServiceInstance or ServiceAuthentication goes back to the server.
        /// </summary>
        public void ClearCache()
        {
            _smoMngtServers.ClearCache();
            _svcInstance = null;
            _serviceAuthentication = null;
        }

        public List<ServiceObject> GetServiceObjectsByServiceElementValue(
            string serviceElementKey, string serviceElementValue)
        {
            
            // The first Where drops objects that lack the key, so the indexer in the second Where
            // only sees objects that have it. Values compare case-insensitively: key "Type" with
            // value "list" matches an element value of "List".
            return ServiceInstance.ServiceObjects.Cast<ServiceObject>().Where(serviceObject => serviceObject.Metadata.ServiceElements.ContainsName(serviceElementKey))
                .Where(serviceObject => serviceObject.Metadata.ServiceElements[serviceElementKey].Value.Equals(serviceElementValue, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public SmartObjectInfo[] GetSmartObjects()
        {
            var smoList = new List<SmartObjectInfo>();
            foreach (var smo in _smoMngtServers.GetSmartObjects(Id))
            {
                // Listing also prunes: a smart object whose definition cannot be read is deleted
                // from the server, while errors from the server call are thrown. Only those that
                // load are returned, so calling this changes server state.
                if (GetSmartObjectDefinition(smo.Guid) == null)
                {
                    _smoMngtServers.DeleteSmartObject(smo.Guid, true);
                }
                else
                {
                    smoList.Add(smo);
                }
            }
            return smoList.ToArray();
        }

        internal SmartObjectDefinition GetSmartObjectDefinition(string smoName)
        {
            return _smoMngtServers.GetSmartObjectDefinition(smoName);
        }

        internal SmartObjectDefinition GetSmartObjectDefinition(Guid smoGuid)
        {
            return _smoMngtServers.GetSmartObjectDefinition(smoGuid);
        }

        /// <summary>
        /// Deletes in array order with the same flag used when pruning in GetSmartObjects; if one
        /// delete throws, the ones before it stay deleted.
        /// </summary>
        internal void DeleteSmartObjects(Guid[] smartObjectIds)
        {
            foreach (var smoGuid in smartObjectIds)
            {
                _smoMngtServers.DeleteSmartObject(smoGuid, true);
            }
        }

        /// <summary>
        /// Returns at once when the instance has no service objects. When folders exist, only
        /// objects inside folders are processed, each under categoryName plus a backslash and the
        /// folder display name, so "SharePoint" and folder "Lists" give "SharePoint\Lists". Objects
        /// are visited from the last index down, and only the one whose Name equals parentSmOName
        /// (case-sensitive) gets associations.
        /// </summary>
        public void CreateOrUpdateSmartObjectForAllServiceObjects(string categoryName, string parentSmOName)
        {
            if (ServiceInstance.ServiceObjects.Count <= 0)
                return;
            if (ServiceInstance.Folders.Count > 0)
            {
                foreach (Folder folder in ServiceInstance.Folders)
                {
                    var newCatName = categoryName + "\\" + folder.DisplayName;
                    for (var i = folder.ServiceObjects.Count - 1; i >= 0; i--)
                    {
                        ServiceObject srcObj = folder.ServiceObjects[i];
                        CreateOrUpdateSmartObject(srcObj, newCatName, srcObj.Name.Equals(parentSmOName));
                    }
                }
            }
            else
            {
                for (var i = ServiceInstance.ServiceObjects.Count - 1; i >= 0; i--)
                {
                    ServiceObject srcObj = ServiceInstance.ServiceObjects[i];
                    CreateOrUpdateSmartObject(srcObj, categoryName, srcObj.Name.Equals(parentSmOName));
                }
            }
        }

        /// <summary>
        /// Types compare case-insensitively through ToLower, and objects with a null type are
        /// skipped. The returned string is the smart object name, not a Guid; as the loop runs
        /// backwards it is the name from the matching object with the lowest index, or empty when
        /// nothing matches.
        /// </summary>
        public string CreateOrUpdateSmartObjectForServiceObjectType(string serviceObjectType, string categoryName)
        {
            var smoguid = string.Empty;
            if (ServiceInstance.ServiceObjects.Count > 0)
            {
                for (var i = ServiceInstance.ServiceObjects.Count - 1; i >= 0; i--)
                {
                    ServiceObject srcObj = ServiceInstance.ServiceObjects[i];
                    if (srcObj.ServiceObjectType!=null && srcObj.ServiceObjectType.ToLower().Equals(serviceObjectType.ToLower()))
                    {
                        smoguid= CreateOrUpdateSmartObject(srcObj, categoryName, false);
                    }
                }
            }
            return smoguid;
        }

        /// <summary>
        /// Uses the first service object whose name matches exactly (case-sensitive) and builds no
        /// associations; returns an empty string when no name matches.
        /// </summary>
        public string CreateOrUpdateSmartObject(string serviceObjName, string smartObjectName, string categoryName)
        {
            foreach (ServiceObject srcObj in ServiceInstance.ServiceObjects)
            {
                if (srcObj.Name.Equals(serviceObjName))
                    return CreateOrUpdateSmartObject(srcObj, smartObjectName, categoryName, false);
            }
            return string.Empty;
        }

        internal string CreateOrUpdateSmartObject(ServiceObject serviceObject, string categoryName, bool setAssociations)
        {
            // The service object's own name becomes the smart object name.
            return CreateOrUpdateSmartObject(serviceObject, serviceObject.Name, categoryName, setAssociations);
        }
        
        /// <summary>
        /// Builds the definition, marks a read default method, optionally adds associations,
        /// publishes, and returns smartObjectName rather than a Guid.
        /// </summary>
        internal string CreateOrUpdateSmartObject(ServiceObject serviceObject, string smartObjectName, string categoryName, bool setAssociations)
        {
            using (SmartObjectDefinition smo = GetSmartObjectDefinition(categoryName, smartObjectName, serviceObject))
            {
                // When both GetDocumentById and GetListItem exist, AddDefaultMethod is called for
                // each, in that order.
                if (smo.Methods.Contains("GetDocumentById"))
                    smo.Default.AddDefaultMethod(DefaultMethodType.Read, smo.Methods["GetDocumentById"]);
                if (smo.Methods.Contains("GetListItem"))
                    smo.Default.AddDefaultMethod(DefaultMethodType.Read, smo.Methods["GetListItem"]);

                if (setAssociations)
                {
                    // Every other service object that carries both the lookupparentfield and
                    // associationpropname elements is linked to this one.
                    foreach (ServiceObject svcObj in ServiceInstance.ServiceObjects)
                    {
                        if (!serviceObject.Equals(svcObj) &&
                            svcObj.Metadata.ServiceElements.ContainsName("lookupparentfield") &&
                            svcObj.Metadata.ServiceElements.ContainsName("associationpropname"))
                        {
                            // The related definition is only built to provide the association
                            // target; it is not published here.
                            var oneDef = GetSmartObjectDefinition(categoryName, svcObj.Name, svcObj);
                            SmartPropertyDefinition oneProp = smo.Properties[svcObj.Metadata.ServiceElements["lookupparentfield"].Value];
                            SmartPropertyDefinition manyProp = oneDef.Properties[svcObj.Metadata.ServiceElements["associationpropname"].Value];
                            // The property on this definition is named by the related object's
                            // lookupparentfield value, and the one on the related definition by
                            // its associationpropname value. The association is named parent name,
                            // underscore, child name, e.g. "Orders" and "OrderLines" give
                            // "Orders_OrderLines".
                            smo.AddAssociation(oneDef, manyProp, oneProp, AssociationType.OneToMany, serviceObject.Name + "_" + svcObj.Name);
                        }
                    }
                }
                // Publishes under categoryName with the Guid that GetSmartObjectDefinition settled
                // on.
                _smoMngtServers.PublishSmartObject(smo.ToXml(), smo.Guid, categoryName);
            }
            return smartObjectName;
        }

        

        /// <summary>
        /// Builds the definition for the object with the matching name and the one for its
        /// ParentName, then links parent to child once both are found, whichever comes first in the
        /// loop. The association uses property names ParentId.ToString() and Id.ToString(). smo1 is
        /// reset after being added, so each parent match adds one association.
        /// </summary>
        internal void CreateOrUpdateSmartObject(SharePointServiceObject serviceObject)
        {
            var parentNew = new SmartObjectDefinitionsPublish();
            SmartObjectDefinition smo = null;
            SmartObjectDefinition smo1 = null;
            foreach (ServiceObject svcObj in ServiceInstance.ServiceObjects)
            {
                string catPath = serviceObject.Category;
                if (serviceObject.Name.Equals(svcObj.Name))
                {
                    smo = GetSmartObjectDefinition(catPath, serviceObject.Name, svcObj);
                    parentNew.SmartObjects.Add(smo);
                }
                if (serviceObject.ParentName.Equals(svcObj.Name))
                {
                    smo1 = GetSmartObjectDefinition(catPath, serviceObject.ParentName, svcObj);
                }
                if ((smo != null) && (smo1 != null))
                {
                    AddOneToManyAssociation(smo1, smo, serviceObject.ParentId.ToString(), serviceObject.Id.ToString(),
                        AssociationType.OneToMany, serviceObject.ParentName + "_" + serviceObject.Name);
                    parentNew.SmartObjects.Add(smo1);
                    smo1 = null;
                }
                // Runs inside the loop, so the growing batch in parentNew is published once per
                // service object in the instance, not once at the end.
                _smoMngtServers.PublishSmartObjects(parentNew.ToPublishXml());
            }
        }
        /// <summary>
        /// Processes items in array order; each item makes its own publish calls.
        /// </summary>
        internal void CreateOrUpdateSmartObjects(SharePointServiceObject[] items)
        {
            foreach (SharePointServiceObject item in items)
            {
                CreateOrUpdateSmartObject(item);
            }
        }

        /// <summary>
        /// A null or empty name falls back to the service object's name. When exactly one smart
        /// object on the server has that name, its Guid is reused and registered as the deployment
        /// Guid; with none or several, the Guid from Create is kept. The category is always added
        /// for deployment.
        /// </summary>
        internal SmartObjectDefinition GetSmartObjectDefinition(string category, string name, ServiceObject svcObj)
        {
            string smoName = string.IsNullOrEmpty(name) ? svcObj.Name : name;
            var smo = SmartObjectDefinition.Create(svcObj);
            smo.Name = smoName;
            smo.Metadata.DisplayName = svcObj.DisplayName;
            smo.Mode = SmartObjectDefinitionMode.Create;
            var smoExpl = _smoMngtServers.GetSmartObjects(smoName);
            if (smoExpl.SmartObjects.Count.Equals(1))
            {
                smo.Guid = smoExpl.SmartObjects[0].Guid;
                smo.AddDeploymentGuid(smo.Guid);
            }
            smo.AddDeploymentCategory(category);
            return smo;
        }

        /// <summary>
        /// Properties are looked up by the given names. The association is added to oneDef, with
        /// manyProp passed before oneProp as the call expects.
        /// </summary>
        private void AddOneToManyAssociation(SmartObjectDefinition oneDef, SmartObjectDefinition manyDef, 
            string oneIdentifier, string manyIdentifier, AssociationType associationType, string associationName)
        {

            SmartPropertyDefinition oneProp = oneDef.Properties[oneIdentifier];
            SmartPropertyDefinition manyProp = manyDef.Properties[manyIdentifier];
            oneDef.AddAssociation(manyDef, manyProp, oneProp, associationType, associationName);
        }

        /// <summary>
        /// Asks the server to refresh this instance; the cached ServiceInstance and authentication
        /// are left alone, so ClearCache is needed to reload them.
        /// </summary>
        public void Refresh()
        {
            _smoMngtServers.RefreshServiceInstance(Id);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only Service is disposed; the SmoMgntServers and the cached objects are left as they
        /// are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            Service?.Dispose();
        }
    }

    /// <summary>
    /// XML-serializable description of one service object; Category holds the category path, and
    /// ParentName and ParentId drive the parent-child association built in
    /// CreateOrUpdateSmartObject.
    /// </summary>
    [Serializable]
    public class SharePointServiceObject
    {
        [XmlElement(ElementName = "Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "Relationships")]
        public string Relationships { get; set; }

        [XmlElement(ElementName = "ImageUrl")]
        public string ImageUrl { get; set; }

        [XmlElement(ElementName = "ServiceObjectType")]
        public string ServiceObjectType { get; set; }

        [XmlElement(ElementName = "Category")]
        public string Category { get; set; }

        [XmlElement(ElementName = "ParentId")]
        public Guid ParentId { get; set; }

        [XmlElement(ElementName = "ParentName")]
        public string ParentName { get; set; }

        [XmlElement(ElementName = "ParentDisplayName")]
        public string ParentDisplayName { get; set; }

        public SharePointServiceObject()
        {
        }

        /// <summary>
        /// Relationships is empty when that element is absent. ImageUrl falls back to a default
        /// path when the indexer yields null, and Type is read from its element directly. Parent
        /// fields start as Guid.Empty and empty strings.
        /// </summary>
        public SharePointServiceObject(ServiceObject svcObj, string categoryPath)
        {
            Id = svcObj.Guid;
            Name = svcObj.Name;
            DisplayName = svcObj.Metadata.DisplayName;
            Description = svcObj.Metadata.Description;
            Relationships = !svcObj.Metadata.ServiceElements.ContainsName("Relationships")
                ? ""
                : svcObj.Metadata.ServiceElements["Relationships"].Value;
            ImageUrl = svcObj.Metadata.ServiceElements["ImageUrl"] == null
                ? "/_layouts/images/itdl.png"
                : svcObj.Metadata.ServiceElements["ImageUrl"].Value;
            ServiceObjectType = svcObj.Metadata.ServiceElements["Type"].Value;
            Category = categoryPath;

            ParentId = Guid.Empty;
            ParentName = string.Empty;
            ParentDisplayName = string.Empty;
        }
    }

    /// <summary>
    /// XML-serializable summary of a published smart object, its members and associations,
    /// optionally tied to the service object it came from.
    /// </summary>
    [Serializable]
    public class SharePointSmartObject
    {
        [XmlElement(ElementName = "Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "Properties")]
        public Dictionary<string, string> Properties { get; set; }

        [XmlElement(ElementName = "Methods")]
        public List<SharePointSmartMethod> Methods { get; set; }

        [XmlElement(ElementName = "Associations")]
        public List<SharePointAssociation> Associations { get; set; }
 
        [XmlElement(ElementName = "ImageUrl")]
        public string ImageUrl { get; set; }

        [XmlElement(ElementName = "ServiceObjectId")]
        public Guid ServiceObjectId { get; set; }

        [XmlElement(ElementName = "ServiceObjectName")]
        public string ServiceObjectName { get; set; }

        [XmlElement(ElementName = "ServiceObjectType")]
        public string ServiceObjectType { get; set; }

        public SharePointSmartObject()
        {
        }

        /// <summary>
        /// Properties are keyed by display name, so Dictionary.Add throws ArgumentException if two
        /// properties share one. Each method entry has an empty Service, the service object's
        /// display name (or null) as Object, and the method type text as both Method and Type. With
        /// a null svcObj the ImageUrl and ServiceObject fields keep their defaults.
        /// </summary>
        public SharePointSmartObject(SmartObjectInfo smoInfo, AssociationDefinitionCollection associations, SharePointServiceObject svcObj)
        {
            Id = smoInfo.Guid;
            Name = smoInfo.Name;
            DisplayName = smoInfo.Metadata.DisplayName;
            Description = smoInfo.Metadata.Description;
            Version = smoInfo.Version.ToString();
            Properties = new Dictionary<string, string>(smoInfo.Properties.Count);
            Methods = new List<SharePointSmartMethod>(smoInfo.Methods.Count);
            Associations = new List<SharePointAssociation>(associations.Count);
            foreach(SmartPropertyInfo prop in smoInfo.Properties)
            {
                Properties.Add(prop.Metadata.DisplayName, prop.Type.ToString());
            }
            foreach(SmartMethodInfo mtd in smoInfo.Methods)
            {
                Methods.Add(new SharePointSmartMethod(mtd.Name, "", svcObj?.DisplayName, mtd.Type.ToString(), mtd.Type.ToString()));
            }
            foreach (AssociationDefinition associate in associations)
            {
                Associations.Add(new SharePointAssociation(associate.Name, associate.SmartObjectName, associate.AssociationType.ToString()));
            }
            if (svcObj != null)
            {
                ImageUrl = svcObj.ImageUrl;
                ServiceObjectId = svcObj.Id;
                ServiceObjectName = svcObj.Name;
                ServiceObjectType = svcObj.ServiceObjectType;
            }
        }
    }

    /// <summary>
    /// Flat, XML-serializable record of one smart object method, filled in by the
    /// SharePointSmartObject constructor.
    /// </summary>
    [Serializable]
    public class SharePointSmartMethod
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Service")]
        public string Service { get; set; }

        [XmlElement(ElementName = "Object")]
        public string Object { get; set; }

        [XmlElement(ElementName = "Method")]
        public string Method { get; set; }

        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }

        public SharePointSmartMethod(string name, string service, string obj, string method, string type)
        {
            Name = name;
            Service = service;
            Object = obj;
            Method = method;
            Type = type;
        }
    }

    /// <summary>
    /// XML-serializable record of one association: its name, the related smart object's name and
    /// the association type as text.
    /// </summary>
    [Serializable]
    public class SharePointAssociation
    {

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "RelatedTo")]
        public string RelatedTo { get; set; }

        [XmlElement(ElementName = "AssociationType")]
        public string AssociationType { get; set; }

        public SharePointAssociation(string name, string relatedTo, string associationType)
        {
            Name = name;
            RelatedTo = relatedTo;
            AssociationType = associationType;
        }
    }
}
