/*
 * Merges folder trees into a service instance definition XML document, keeps in-memory caches of
 * service types and service instances in step with stored procedures, and turns multi-result-set
 * readers into SmartObject graphs. The SmartObject readers take result sets in a fixed order:
 * objects, properties, methods, parameters, execution blocks, then mappings. Each child set is
 * attached to its parent through a dictionary keyed by the parent ID, so a set can only refer to
 * IDs read in an earlier set. Cache edits hold one lock per cache while they read from the
 * database. CloneAndCombine builds detached copies of types, their instances and their service
 * objects, and authorization checks go through the hosted authorization service set up by Init.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    using SourceCode.Authorization;
    using SourceCode.Authorization.Interfaces;
    using SourceCode.Data;
    using SourceCode.Data.DacClient;
    using SourceCode.Data.DacClient.Setup;
    using SourceCode.Data.Sql;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
    using SourceCode.SmartObjects.ServiceBrokerStore.Model;
    using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using SourceCode.Clients;
    using ServiceType = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType;
    using SourceCode.Clients.Management;
    using SourceCode.SmartObjects.Configuration;

    public partial class Store : IHostableType, ISmartObjectProvider
    {
        /// <summary>
        /// Merges one incoming folder element into the definition under folderxpath. If a folder of
        /// the same name exists there, its metadata is replaced, objects missing by name are added,
        /// and subfolders are merged recursively. If no folder has that name, a sibling that
        /// already holds every incoming object is renamed to the incoming name and the merge is
        /// retried. With no such sibling, the folder is appended as new.
        /// </summary>
        public static void AppendFolders(XDocument ServiceInstanceDefinition, XElement folder, string folderxpath)
        {
            var folderName = folder.GetAttribute("name").Value;
            // The escaped name is spliced directly after "@name=" with no quotes added, so
            // EscapeString must return a complete XPath literal.
            var escapedFolderName = XPathBuilder.EscapeString(folderName);
            // A lazy sequence: each Count() and ElementAt(i) call below walks it again from the
            // start.
            var folderObjects = folder.XPathSelectElement("objects")?.Nodes();

            if (ServiceInstanceDefinition.XPathSelectElement(folderxpath + "/folder[@name=" + escapedFolderName + "]") != null)
            {
                // Metadata is taken wholesale from the incoming folder, replacing whatever the
                // stored folder had.
                ServiceInstanceDefinition.XPathSelectElement(folderxpath + "/folder[@name=" + escapedFolderName + "]/metadata").ReplaceWith(folder.XPathSelectElement("metadata"));

                // Only objects whose name is not yet under the stored folder are added, so an
                // object present on both sides keeps its stored version.
                for (int i = 0; i < folderObjects.Count(); i++)
                {
                    var folderObjectName = XPathBuilder.EscapeString(folderObjects.ElementAt(i).GetAttribute("name").Value);
                    if (ServiceInstanceDefinition.XPathSelectElement(folderxpath + "/folder[@name=" + escapedFolderName + "]/objects/object[@name=" + folderObjectName + "]") == null)
                    {
                        var objectNode = folderObjects.ElementAt(i);
                        // The incoming object still has a parent, so LINQ to XML adds a copy and
                        // the incoming list stays intact for the index-based loop.
                        ServiceInstanceDefinition.XPathSelectElement(folderxpath + "/folder[@name=" + escapedFolderName + "]/objects").Add(objectNode);
                    }
                }
                if (folder.XPathSelectElement(@"folders/folder") != null)
                {
                    // The path is extended once, before the loop, so every subfolder resolves
                    // under this folder's "folders" child. Example: with folderxpath "/f" and
                    // folder name X, subfolders are merged against "/f/folder[@name=X]/folders",
                    // with X in its escaped form.
                    folderxpath = folderxpath + "/folder[@name=" + escapedFolderName + "]/folders";
                    foreach (var subfolder in folder.XPathSelectElements(@"folders/folder"))
                    {
                        AppendFolders(ServiceInstanceDefinition, subfolder, folderxpath);
                    }
                }
            }
            else
            {
                // Set when at least one existing sibling was renamed to the incoming folder's
                // name.
                bool changed = false;
                XElement myFolderList = ServiceInstanceDefinition.XPathSelectElement(folderxpath);
                if (myFolderList != null)
                {
                    foreach (var existingFolder in myFolderList.Elements())
                    {
                        // Starts true only when the incoming folder has at least one object. An
                        // incoming folder with no objects therefore never matches a sibling and is
                        // always appended.
                        var objectExists = folderObjects.Count() > 0;
                        for (int i = 0; i < folderObjects.Count(); i++)
                        {
                            var folderObjectName = XPathBuilder.EscapeString(folderObjects.ElementAt(i).GetAttribute("name").Value);
                            // One missing object rules out this sibling. The test only runs one
                            // way: extra objects in the sibling do not prevent a match.
                            if (existingFolder.XPathSelectElement("objects/object[@name=" + folderObjectName + "]") == null)
                            {
                                objectExists = false;
                                break;
                            }
                        }
                        if (objectExists)
                        {
                            // The rename lets the recursive call find the folder by name. Example:
                            // incoming "New" has objects A and B, and sibling "Old" has A, B and
                            // C, so "Old" becomes "New". Every matching sibling is renamed, but
                            // the retry merges into the first one XPathSelectElement returns.
                            existingFolder.SetAttributeValue("name", folderName);
                            changed = true;
                        }
                    }

                }
                if (changed)
                {
                    // After the rename a folder with the incoming name exists, so the retry takes
                    // the first branch and does not recurse here again.
                    AppendFolders(ServiceInstanceDefinition, folder, folderxpath);
                }
                else
                {
                    // No renamed match was found, so the incoming folder is added as a new child
                    // of the list element.
                    ServiceInstanceDefinition.XPathSelectElement(folderxpath).Add(folder);
                }
            }
        }

        public static void RefreshStoreCache()
        {
            // The caches are cleared and disposed before they are rebuilt, so nothing stale
            // survives the reload.
            Store.ClearCache(dispose: true);
            Store.InitializeCache();
        }

        public void Unload()
        {

        }

        /// <summary>
        /// GUIDs are de-duplicated before they become rows. The two name tables below keep
        /// duplicates.
        /// </summary>
        private static DataTable CreateSmartObjectGuidsTable(IEnumerable<Guid> smartObjectGuids)
        {
            return CreateTable(smartObjectGuids, "SmartObjectGuids", "Guid", distinctValues: true);
        }

        private static DataTable CreateSmartObjectSystemNamesTable(IEnumerable<string> smartObjectNames)
        {
            return CreateTable(smartObjectNames, "SmartObjectNames", "String");
        }

        private static DataTable CreateServiceObjectSystemNamesTable(IEnumerable<string> serviceObjectSystemNames)
        {
            return CreateTable(serviceObjectSystemNames, "ServiceObjectSystemNames", "String");
        }

        /// <summary>
        /// Builds a one-column table typed as T, with one row per value, to serve as a table-valued
        /// parameter. An empty sequence gives a table with the column and no rows, which
        /// GetServiceObjects uses as a template.
        /// </summary>
        private static DataTable CreateTable<T>(IEnumerable<T> values, string tableName, string columnName, bool distinctValues = false)
        {
            var table = new DataTable(tableName);
            table.Columns.Add(columnName, typeof(T));

            foreach (var value in distinctValues ? values.Distinct() : values)
            {
                table.Rows.Add(new object[] { value });
            }

            return table;
        }

        /// <summary>
        /// The reader is disposed on return. This is fine because the reader overload fills a
        /// dictionary completely before returning its values.
        /// </summary>
        private static IEnumerable<SmartObject> ReadSmartObjects(DacCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                return ReadSmartObjects(reader);
            }
        }

        private static SmartObject ReadSmartObject(DacCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                return ReadSmartObject(reader);
            }
        }

        /// <summary>
        /// Reads six result sets in a fixed order. Each object is stored by ID, each method by ID
        /// and each execution block by ID, so later sets can attach rows to their parent. A child
        /// row whose parent ID was not read earlier makes the dictionary indexer throw
        /// KeyNotFoundException. An empty first set returns an empty sequence without touching the
        /// later sets. A repeated smart object ID replaces the earlier object.
        /// </summary>
        public static IEnumerable<SmartObject> ReadSmartObjects(IDataReader reader)
        {
            var smartObjects = new Dictionary<int, SmartObject>();

            if (!reader.Read())
            {
                return Enumerable.Empty<SmartObject>();
            }

            do
            {
                // The named-column GetInt32 returns a nullable value. A null ID becomes 0, which
                // only links to a parent stored under ID 0.
                var id = reader.GetInt32(nameof(SmartObject.ID)) ?? 0;
                var smartObject = new SmartObject();

                smartObject.Parse(reader);
                smartObjects[id] = smartObject;
            }
            while (reader.Read());

            // The NextResult result is not checked, so each later set is simply read with whatever
            // rows Read yields.
            reader.NextResult();
            while (reader.Read())
            {
                var smartObjectId = reader.GetInt32(nameof(SmartObjectProperty.SmartObjectID)) ?? 0;
                var smartObject = smartObjects[smartObjectId];
                var property = new SmartObjectProperty();

                property.Parse(reader);
                smartObject.Properties.Add(property);
            }

            var methods = new Dictionary<int, SmartObjectMethod>();
            reader.NextResult();
            while (reader.Read())
            {
                var id = reader.GetInt32(nameof(SmartObjectMethod.ID)) ?? 0;
                var smartObjectId = reader.GetInt32(nameof(SmartObjectMethod.SmartObjectID)) ?? 0;
                var smartObject = smartObjects[smartObjectId];
                var method = new SmartObjectMethod();

                method.Parse(reader);
                smartObject.Methods.Add(method);
                methods[id] = method;
            }

            reader.NextResult();
            while (reader.Read())
            {
                var methodId = reader.GetInt32(nameof(SmartObjectMethodParameter.SmartObjectMethodID)) ?? 0;
                var method = methods[methodId];
                var parameter = new SmartObjectMethodParameter();

                parameter.Parse(reader);
                method.Parameters.Add(parameter);
            }

            var executionBlocks = new Dictionary<int, ExecutionBlock>();
            reader.NextResult();
            while (reader.Read())
            {
                // The block ID is read with a direct cast, unlike the other IDs, so a DBNull value
                // here throws InvalidCastException instead of becoming 0.
                var id = (int)reader[nameof(ExecutionBlock.ID)];
                var smartObjectMethodId = reader.GetInt32(nameof(ExecutionBlock.SmartObjectMethodID)) ?? 0;
                var smartObjectMethod = methods[smartObjectMethodId];
                var executionBlock = new ExecutionBlock();

                executionBlock.Parse(reader);
                smartObjectMethod.ExecutionBlocks.Add(executionBlock);
                executionBlocks[id] = executionBlock;
            }

            reader.NextResult();
            while (reader.Read())
            {
                var executionBlockId = reader.GetInt32(nameof(Mapping.SmartObjectMethodExecutionBlockID)) ?? 0;
                var executionBlock = executionBlocks[executionBlockId];
                var mapping = new Mapping();

                mapping.Parse(reader);
                executionBlock.Mappings.Add(mapping);
            }

            // Returns one object per distinct smart object ID, each carrying its properties,
            // methods, parameters, blocks and mappings.
            return smartObjects.Values;
        }

        /// <summary>
        /// Single-object form of the reader above. Only the first row of the first set is parsed,
        /// because NextResult skips any further rows. Every property and method is attached to that
        /// one object without checking its SmartObjectID. Returns null when the first set is empty.
        /// </summary>
        public static SmartObject ReadSmartObject(IDataReader reader)
        {
            if (!reader.Read())
            {
                return null;
            }

            var smartObject = new SmartObject();
            smartObject.Parse(reader);

            reader.NextResult();
            while (reader.Read())
            {
                var property = new SmartObjectProperty();
                property.Parse(reader);
                smartObject.Properties.Add(property);
            }

            var methods = new Dictionary<int, SmartObjectMethod>();
            reader.NextResult();
            while (reader.Read())
            {
                var id = reader.GetInt32(nameof(SmartObjectMethod.ID)) ?? 0;
                var method = new SmartObjectMethod();

                method.Parse(reader);
                smartObject.Methods.Add(method);
                methods[id] = method;
            }

            reader.NextResult();
            while (reader.Read())
            {
                var methodId = reader.GetInt32(nameof(SmartObjectMethodParameter.SmartObjectMethodID)) ?? 0;
                var method = methods[methodId];
                var parameter = new SmartObjectMethodParameter();

                parameter.Parse(reader);
                method.Parameters.Add(parameter);
            }

            var executionBlocks = new Dictionary<int, ExecutionBlock>();
            reader.NextResult();
            while (reader.Read())
            {
                var id = (int)reader[nameof(ExecutionBlock.ID)];
                var smartObjectMethodId = reader.GetInt32(nameof(ExecutionBlock.SmartObjectMethodID)) ?? 0;
                var smartObjectMethod = methods[smartObjectMethodId];
                var executionBlock = new ExecutionBlock();

                executionBlock.Parse(reader);
                smartObjectMethod.ExecutionBlocks.Add(executionBlock);
                executionBlocks[id] = executionBlock;
            }

            reader.NextResult();
            while (reader.Read())
            {
                var executionBlockId = reader.GetInt32(nameof(Mapping.SmartObjectMethodExecutionBlockID)) ?? 0;
                var executionBlock = executionBlocks[executionBlockId];
                var mapping = new Mapping();

                mapping.Parse(reader);
                executionBlock.Mappings.Add(mapping);
            }

            return smartObject;
        }

        /// <summary>
        /// Reads only two sets, the object row and its properties. When there is no row it returns
        /// a new empty SmartObject instead of null, unlike ReadSmartObject.
        /// </summary>
        private static SmartObject ReadAssociationSmartObjectInfo(DacCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                var smartObject = new SmartObject();
                if (!reader.Read())
                {
                    return smartObject;
                }

                smartObject.Parse(reader);

                reader.NextResult();
                while (reader.Read())
                {
                    var property = new SmartObjectProperty();
                    property.Parse(reader);
                    smartObject.Properties.Add(property);
                }

                return smartObject;
            }
        }

        /// <summary>
        /// Reads two sets: smart objects, then associations linked to them by SmartObjectID.
        /// Association IDs use a direct cast, so a DBNull value throws instead of becoming 0. The
        /// dictionary is complete before the reader is disposed, so the returned values stay valid.
        /// </summary>
        private static IEnumerable<SmartObject> ReadDependSmartObjects(DacCommand command)
        {
            var smartObjects = new Dictionary<int, SmartObject>();

            using (var reader = command.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return Enumerable.Empty<SmartObject>();
                }

                do
                {
                    var id = reader.GetInt32(nameof(SmartObject.ID)) ?? 0;
                    var smartObject = new SmartObject();

                    smartObject.Parse(reader);
                    smartObjects[id] = smartObject;
                }
                while (reader.Read());

                reader.NextResult();
                while (reader.Read())
                {
                    var smartObjectId = (int)reader[nameof(SmartObjectAssociation.SmartObjectID)];
                    var smartObject = smartObjects[smartObjectId];
                    var association = new SmartObjectAssociation();

                    association.Read(reader);
                    smartObject.AddAssociation(association);
                }
            }

            return smartObjects.Values;
        }

        /// <summary>
        /// Both marshalling objects are needed. If either is null, the method returns without
        /// assigning any field, so the security manager and authorization service keep their
        /// previous values.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null || serverMarshaling == null)
            {
                return;
            }
            _serviceMarshaling = serviceMarshalling;
            _serverMarshaling = serverMarshaling;

            _securityManager = serverMarshaling.GetSecurityManagerContext();
            _authorizationService = (IAuthorizationService)serviceMarshalling.GetHostedService(typeof(IAuthorizationService));
        }

        /// <summary>
        /// The database read happens inside the lock, so concurrent refreshes of service types run
        /// one at a time. The entry is keyed by the requested GUID and is removed when the database
        /// no longer returns the type.
        /// </summary>
        public void ReplaceServiceTypeToCache(Guid serviceTypeGuid)
        {
            lock (_lockServiceTypes)
            {
                IServiceType serviceType = GetServiceTypeFromDB(serviceTypeGuid);
                if(serviceType != null)
                {
                    ServiceTypeCache[serviceTypeGuid] = serviceType;
                }
                else
                {
                    if (ServiceTypeCache.ContainsKey(serviceTypeGuid))
                    {
                        ServiceTypeCache.Remove(serviceTypeGuid);
                    }
                }
            }
        }

        internal IServiceType GetServiceTypeFromDB(Guid serviceTypeGuid)
        {
            using (var command = DacSettings.CreateCommand("[SmartBroker].[GetServiceTypeByGuid]", CommandType.StoredProcedure))
            {
                command.Parameters.AddWithValue("@ServiceTypeGuid", serviceTypeGuid);
                // SequentialAccess requires ServiceType.Parse to read columns in increasing
                // ordinal order. Only the first row is used.
                using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    var serviceType = new ServiceType();
                    serviceType.Parse(reader);
                    return serviceType;
                }
            }

        }

        public void RemoveServiceTypeFromCache(Guid serviceTypeGuid)
        {
            lock (_lockServiceTypes)
            {
                if (ServiceTypeCache.ContainsKey(serviceTypeGuid))
                {
                    ServiceTypeCache.Remove(serviceTypeGuid);
                }
            }
        }

        /// <summary>
        /// A found instance is stored under the GUID it carries, not the argument. Removal on a
        /// miss uses the argument.
        /// </summary>
        public void ReplaceServiceInstanceToCache(Guid serviceInstanceGuid)
        {
            lock (_lockServiceInstances)
            {
                IServiceInstance serviceInstance = GetServiceInstanceFromDB(serviceInstanceGuid);
                if (serviceInstance != null)
                {
                    ServiceInstanceCache[serviceInstance.Guid] = serviceInstance;
                }
                else
                {
                    if (ServiceInstanceCache.ContainsKey(serviceInstanceGuid))
                    {
                        ServiceInstanceCache.Remove(serviceInstanceGuid);
                    }
                }
            }
        }

        internal IServiceInstance GetServiceInstanceFromDB(Guid serviceInstanceGuid)
        {
            using (var command = DacSettings.CreateCommand("[SmartBroker].[GetServiceInstance]", CommandType.StoredProcedure))
            {
                command.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);
                using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    return ReadServiceInstance(reader);
                }
            }
        }

        /// <summary>
        /// Loads service objects for many instances in one call, passing the GUIDs as a
        /// table-valued parameter of type [SmartBroker].[GuidTableType]. Unlike
        /// CreateSmartObjectGuidsTable, duplicate GUIDs are not removed.
        /// </summary>
        private ServiceObject[] GetServiceObjects(IEnumerable<Guid> serviceInstanceGuids)
        {
            using (var command = DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectsByServiceInstanceGuids]", CommandType.StoredProcedure))
            {
                var guidTable = CreateTable(Enumerable.Empty<Guid>(), "ServiceInstanceGuids", "Guid");
                foreach (var t in serviceInstanceGuids)
                {
                    var dr = guidTable.NewRow();
                    dr["Guid"] = t;
                    guidTable.Rows.Add(dr);
                }
                command.Parameters.AddWithValue("ServiceInstanceGuids", DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", guidTable));

                using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    // ToArray forces the whole result to be read before the reader and command are
                    // disposed.
                    return ReadServiceObjects(reader).ToArray();
                }
            }
        }

        /// <summary>
        /// Clones each type with a fresh empty instance list and keys the clone by its GUID. Each
        /// instance is cloned onto its type's clone only when that type is among the inputs; other
        /// instances are dropped. Service objects are attached to cloned instances by
        /// ServiceInstanceGuid; objects without a matching instance are dropped. The cache is only
        /// read here. Elements of serviceTypes and serviceInstances must be the concrete
        /// ServiceType and ServiceInstance classes, or the foreach casts throw
        /// InvalidCastException.
        /// </summary>
        private IReadOnlyCollection<ServiceType> CloneAndCombine(IEnumerable<IServiceType> serviceTypes, ServiceTypeCloneOption serviceTypeCloneOption, IEnumerable<IServiceInstance> serviceInstances, ServiceInstanceCloneOption serviceInstanceCloneOption, IEnumerable<ServiceObject> serviceObjects = null)
        {
            var serviceTypeLookup = new Dictionary<Guid, ServiceType>();
            foreach (ServiceType serviceType in serviceTypes)
            {
                var cloned = serviceType.Clone(serviceTypeCloneOption);
                cloned.ServiceInstances = new List<ServiceInstance>();
                serviceTypeLookup[serviceType.Guid] = cloned;
            }

            var serviceInstanceLookup = new Dictionary<Guid, ServiceInstance>();
            foreach (ServiceInstance serviceInstance in serviceInstances)
            {
                if (serviceTypeLookup.TryGetValue(serviceInstance.ServiceTypeGuid, out var clonedServiceType))
                {
                    // The cached type, not the clone, is handed to Clone. If the type is not
                    // cached, null is passed.
                    ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out var serviceType);
                    var cloned = serviceInstance.Clone(serviceInstanceCloneOption, serviceType);
                    ((ICollection<ServiceInstance>)clonedServiceType.ServiceInstances).Add(cloned);
                    serviceInstanceLookup[cloned.Guid] = cloned;
                }
            }

            foreach (var serviceObject in (serviceObjects ?? Enumerable.Empty<ServiceObject>()))
            {
                if (serviceInstanceLookup.TryGetValue(serviceObject.ServiceInstanceGuid, out var serviceInstance))
                {
                    // If ServiceObjects is not already a List, it is replaced by a new empty list,
                    // so any entries of another collection type are not carried over.
                    serviceInstance.ServiceObjects = serviceInstance.ServiceObjects as List<ServiceObject> ?? new List<ServiceObject>();
                    (serviceInstance.ServiceObjects as List<ServiceObject>).Add(serviceObject);
                }
            }

            return serviceTypeLookup.Values.ToList();
        }

        /// <summary>
        /// Single-instance variant. The type is found by scanning the cache values instead of by
        /// key, and without taking the type lock. Every supplied service object is attached without
        /// checking its ServiceInstanceGuid.
        /// </summary>
        private IServiceInstance CloneAndCombine(ServiceInstance serviceInstance, ServiceInstanceCloneOption serviceInstanceCloneOption, IEnumerable<ServiceObject> serviceObjects)
        {

            var serviceType = ServiceTypeCache.Values.FirstOrDefault(i => i.Guid == serviceInstance.ServiceTypeGuid);
            var cloned = serviceInstance.Clone(serviceInstanceCloneOption, serviceType);

            foreach (var serviceObject in (serviceObjects ?? Enumerable.Empty<ServiceObject>()))
            {
                cloned.ServiceObjects = cloned.ServiceObjects as List<ServiceObject> ?? new List<ServiceObject>();
                (cloned.ServiceObjects as List<ServiceObject>).Add(serviceObject);
            }

            return cloned;
        }

        public void RemoveServiceInstanceFromCache(Guid serviceInstanceGuid)
        {
            lock (_lockServiceInstances)
            {
                if (ServiceInstanceCache.ContainsKey(serviceInstanceGuid))
                {
                    ServiceInstanceCache.Remove(serviceInstanceGuid);
                }
            }
        }

        private void RemoveServiceInstanceFromCacheByServiceType(Guid serviceTypeGuid)
        {
            lock (_lockServiceInstances)
            {
                // ToArray takes a snapshot of the matching GUIDs first, because removing entries
                // while enumerating the dictionary's Values would throw InvalidOperationException.
                foreach (var serviceInstanceGuid in ServiceInstanceCache.Values.Where(i => i.ServiceTypeGuid == serviceTypeGuid).Select(i => i.Guid).ToArray())
                {
                    ServiceInstanceCache.Remove(serviceInstanceGuid);
                }
            }
        }

        /// <summary>
        /// Commit is reached only when the action returns normally. If the action throws, the
        /// exception leaves the lambda before Commit.
        /// </summary>
        private void ExecuteInTransaction(Action action)
        {
            using (var dac = _dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.Required, t =>
                {
                    action();

                    t.Commit();
                });
            }
        }

        /// <summary>
        /// Registers an object that inherits from and propagates to its parent, owned by the
        /// security administrators role and registered on behalf of the current identity. The "as"
        /// cast leaves Owner null if that role reference is of another type.
        /// </summary>
        private void RegisterAuthorizationObject(Guid objectId, string name, Guid classId, Guid parentObjectId)
        {
            var obj = new AuthorizationObject(objectId)
            {
                Name = name,
                Class = AuthorizationClass.CreateEntity(classId),
                ParentObject = AuthorizationObject.CreateEntity(parentObjectId),
                Inherit = true,
                Propagate = true,
                Owner = this.SecurityAdministratorsRoleIdentityReference as Authorization.IdentityReference
            };

            this._authorizationService.RegisterObject(obj, this.IdentityReference.ID);
        }

        /// <summary>
        /// Returns true when the current identity holds the rights. Otherwise it throws by default,
        /// or returns false when throwException is false. The exception includes the object name
        /// only when that name is not blank, and type labels the object kind, "ServiceInstance" by
        /// default.
        /// </summary>
        internal bool CheckObjectAuthorization(Guid objectGuid, string objectName, GeneralRights generalRights, string type = "ServiceInstance", bool throwException = true)
        {
            if (!this._authorizationService.IsAuthorizedForObject(this.IdentityReference.ID, objectGuid, (long)generalRights))
            {
                if (throwException)
                {
                    if (string.IsNullOrWhiteSpace(objectName))
                        throw new UnauthorizedActionException(this.IdentityReference.ID, this.IdentityReference.FullyQualifiedName.FQN, generalRights, type);
                    else
                        throw new UnauthorizedActionException(this.IdentityReference.ID, this.IdentityReference.FullyQualifiedName.FQN, generalRights, objectName, type);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the GUIDs whose rights share any bit with the requested mask, not necessarily all
        /// of them. Example: mask 0b011 against rights 0b001 gives 1, which is non-zero, so the
        /// object is kept. An empty input returns without calling the service, and a null or empty
        /// rights result gives an empty list.
        /// </summary>
        internal IEnumerable<Guid> FilterObjectsAuthorization(Guid? classId, Guid? parentObjectId, IEnumerable<Guid> objectIds, GeneralRights generalRights)
        {
            if (objectIds.Count() <= 0)
                return new List<Guid>();

            var objectsGeneralRights = this._authorizationService.GetObjectsRights(this.IdentityReference.ID, classId, parentObjectId, objectIds);
            if (objectsGeneralRights == null || objectsGeneralRights.Count() <= 0)
                return new List<Guid>();

            // The result is a lazy query over the returned rights, evaluated each time it is
            // enumerated.
            return objectsGeneralRights.Where(x => (x.Value & (long)generalRights) != 0).Select(l => l.Key);
        }
    }
}
