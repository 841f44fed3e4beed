/*
 * The partial Store class answers read queries about service types, service instances and service
 * objects. Types and instances come from the in-memory ServiceTypeCache and ServiceInstanceCache,
 * while service objects come from stored procedures. The service-returning methods pick matching
 * types and instances, in some cases narrow instances to those the caller holds Execute rights on
 * through FilterObjectsAuthorization, and load the kept instances' objects with GetServiceObjects.
 * They then pass everything to CloneAndCombine, whose clone option flags choose which details are
 * copied. Versioned object lookups share _executeServiceObjectCollection, keyed
 * "instanceGuid|UPPERCASENAME|version" and filled after a database read.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    #region Imports

    #region BCL

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SourceCode.Caching;
    using SourceCode.Data.DacClient;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using global::ServiceBrokerStore.Properties;
    using SourceCode.Authorization.Common;
    using SourceCode.Data;
    using SourceCode.Data.HelperToolkit;
    using SourceCode.Data.SQLClient;
    using SourceCode.Exceptions;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.HostClientAPI;
    using SourceCode.SmartObjects.ServiceBrokerStore.Model;    
    using ServiceType = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType;
    using SourceCode.Hosting;
    using SourceCode.Authorization.Interfaces;
    using SourceCode.Framework.Cryptography;
    using SourceCode.SmartObjects.Interfaces;
    using SourceCode.Configuration.Cryptography.Managed;
    using SourceCode.Configuration.Cryptography.Interfaces;

    #endregion

    #endregion
    public partial class Store : IHostableType, ISmartObjectProvider        
    {
        /// <summary>
        /// Returns a clone, made with every clone option, of each cached ServiceType whose Guid is
        /// in the given set. Unknown guids are skipped, so the result can be shorter than the input
        /// or empty. Cache entries that are not the concrete ServiceType are dropped by OfType. A
        /// null argument throws.
        /// </summary>
        public IReadOnlyCollection<IServiceType> GetServiceTypes(IEnumerable<Guid>  serviceTypeGuids)
        {
            if (serviceTypeGuids == null)
            {
                throw new ArgumentNullException("serviceTypeGuids");
            }

            // Contains runs once per cached type, so a lazily built sequence passed in is
            // re-enumerated for each type.
            return ServiceTypeCache.Values
              .OfType<ServiceType>()
              .Where(i => serviceTypeGuids.Contains(i.Guid))
              .Select(i => i.Clone(ServiceTypeCloneOption.All))
              .ToArray();
        }

        /// <summary>
        /// Matches on type guid plus an instance name compared case-insensitively with the
        /// invariant culture, and takes the first hit. Guid.Empty is returned when nothing matches.
        /// No authorization filter is applied here.
        /// </summary>
        public Guid GetServiceInstanceGuid(Guid serviceTypeGuid, string serviceInstanceName)
        {
            return ServiceInstanceCache
              .Values
              .FirstOrDefault(i => i.ServiceTypeGuid == serviceTypeGuid && i.Name.Equals(serviceInstanceName, StringComparison.InvariantCultureIgnoreCase)
              )
              ?.Guid ?? default(Guid);
        }

        /// <summary>
        /// Get the list of GUIDs for all the service instances associated to the service type
        /// </summary>
        /// <param name="ServiceTypeGUID">Unique identifier of the service type associated to the service instance to retrieve</param>
        /// <returns>Returns a list of Guids representing the guid of all the service instance associated to the service type.</returns>
        public System.Collections.Generic.List<System.Guid> GetServiceInstanceGuids(Guid ServiceTypeGUID)
        {
            List<Guid> guidList;
            // Gathers the guids of every cached instance of the type before authorization narrows
            // them.
            guidList = ServiceInstanceCache
            .Values
              .Where(i => i.ServiceTypeGuid == ServiceTypeGUID)
              .Select(i => i.Guid).ToList();
            // Result keeps only instances the caller holds Execute rights on, so it can be shorter
            // than the cached list for the type, or empty.
            return FilterObjectsAuthorization(AUTHORIZATION_SERVICEINSTANCE_CLASS, null, guidList, GeneralRights.Execute).ToList();
        }

        /// <summary>
        /// Builds the result for one type and one instance, including that instance's service
        /// objects. The type guid must match exactly one cached type and the instance guid exactly
        /// one cached instance, otherwise it throws.
        /// </summary>
        public IReadOnlyCollection<IServiceType> GetServiceInstanceForServiceType(Guid serviceTypeGuid, Guid serviceInstanceGuid)
        {
            // prepare the param that describe what information that will be outputed .
            ServiceTypeCloneOption typeCloningOption = ServiceTypeCloneOption.Config;
            // Instances copy type guid, type, config, password flag, folders, extend data,
            // metadata and the web service metadata stream. Types copy only their Config.
            ServiceInstanceCloneOption instanceCloningOption = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.HasPassword | ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend | ServiceInstanceCloneOption.ServiceMetadata | ServiceInstanceCloneOption.WebServiceMetadataStream;

            ServiceType[] serviceTypes;
            IServiceInstance[] serviceInstances;
            ServiceObject[] serviceObjects;
            IReadOnlyCollection<IServiceType> result;

            serviceTypes = ServiceTypeCache.Values
                .OfType<ServiceType>()
                .Where(i => i.Guid == serviceTypeGuid)
                .ToArray();

            // Both a missing type and a duplicate match end here, and both throw
            // ArgumentNullException carrying the name "serviceTypes".
            if (serviceTypes.Length != 1)
            {
                throw new ArgumentNullException("serviceTypes");
            }

            serviceInstances = ServiceInstanceCache
                .Values
                .Where(i => i.Guid == serviceInstanceGuid).ToArray();

            // The message comes from the resource string formatted with the requested instance
            // guid.
            if (serviceInstances.Length != 1)
            {
                throw new Exception(string.Format(Resources.ErrorServiceInstanceGUIDDoesNotExist, serviceInstanceGuid));
            }

            // get the smartobjects list in the service instance.
            serviceObjects = GetServiceInstanceServiceObjects(serviceInstanceGuid);

            // CloneAndCombine receives the single type, the single instance and the object array
            // loaded just above.
            result = CloneAndCombine(
               serviceTypes
               , typeCloningOption
               , serviceInstances
               , instanceCloningOption
               , serviceObjects
               );                
            return result;
        }

        /// <summary>
        /// Returns the type with each of its instances the caller may execute, plus those
        /// instances' service objects. It uses the same clone options as
        /// GetServiceInstanceForServiceType, and the type guid must match exactly one cached type.
        /// </summary>
        public IReadOnlyCollection<IServiceType> GetServiceInstancesForServiceType(Guid serviceTypeGuid)
        {
            // prepare the param that describe what information that will be outputed .
            const ServiceTypeCloneOption typeCloningOption = ServiceTypeCloneOption.Config;

            const ServiceInstanceCloneOption instanceCloningOption = ServiceInstanceCloneOption.ServiceTypeGuid
                                    | ServiceInstanceCloneOption.ServiceType
                                    | ServiceInstanceCloneOption.Config
                                    | ServiceInstanceCloneOption.HasPassword
                                    | ServiceInstanceCloneOption.Folders
                                    | ServiceInstanceCloneOption.ServiceExtend | ServiceInstanceCloneOption.ServiceMetadata
                                    | ServiceInstanceCloneOption.WebServiceMetadataStream;

            List<ServiceType> serviceTypes;
            ServiceObject[] serviceObjects;
            IReadOnlyCollection<IServiceType> result;

            serviceTypes = ServiceTypeCache
            .Values
            .OfType<ServiceType>()
            .Where(i => i.Guid == serviceTypeGuid)
            .ToList();

            if (serviceTypes.Count != 1)
            {
                throw new ArgumentNullException("serviceTypes");
            }

            var serviceInstancesPreAuth = ServiceInstanceCache
                .Values
                .Where(i => i.ServiceTypeGuid == serviceTypeGuid)
                .Select(i => i.Guid).ToList();

            // Only instances the caller holds Execute rights on are returned; the service type
            // itself is returned even when none pass.
            var authInstanceIds = FilterObjectsAuthorization(AUTHORIZATION_SERVICEINSTANCE_CLASS, null, serviceInstancesPreAuth, GeneralRights.Execute);

            // The instances are looked up again in the cache by the authorized guids, so only
            // objects that passed the filter reach the clone step.
            IServiceInstance[] serviceInstances = ServiceInstanceCache
                .Values
                .Where(i => authInstanceIds.Contains(i.Guid)).ToArray();

            // When no instance passes, the database lookup is skipped and CloneAndCombine receives
            // null instead of an object array.
            if (!serviceInstances.Any())
            {
                result = CloneAndCombine(
                    serviceTypes
                    , typeCloningOption
                    , serviceInstances
                    , instanceCloningOption
                    , null
                  );
                return result;
            }

            // A single batched GetServiceObjects call covers all kept instances.
            serviceObjects = GetServiceObjects(serviceInstances.Select(i => i.Guid).ToArray());

            result = CloneAndCombine(
                    serviceTypes
                    , typeCloningOption
                    , serviceInstances
                    , instanceCloningOption
                    , serviceObjects
                  );
            return result;
        }

        /// <summary>
        /// Wraps the batched GetServiceObjects for a single instance guid and copies the result
        /// into an array.
        /// </summary>
        public ServiceObject[] GetServiceInstanceServiceObjects(Guid serviceInstanceGuid)
        {
            var result = GetServiceObjects(new[] { serviceInstanceGuid })
              .ToArray();
            return result;
        }

        /// <summary>
        /// Reads one object by instance guid and name through a stored procedure on every call,
        /// without the execute cache. With SequentialAccess, ReadServiceObject has to read the
        /// columns in their returned order.
        /// </summary>
        public ServiceObject GetServiceInstanceServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectByServiceInstanceGuid]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);
                cmd.Parameters.AddWithValue("@ServiceObjectName", serviceObjectName);
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    return this.ReadServiceObject(reader);
                }
            }
        }

        /// <summary>
        /// Version-specific lookup through the shared cache. For objectName "Customer" and version
        /// "3" the key is "guid|CUSTOMER|3", so "customer" and "Customer" share one entry, while
        /// the version is compared exactly as given. A null objectName throws at ToUpperInvariant.
        /// </summary>
        public ServiceObject GetServiceObject(Guid serviceInstanceGuid, string objectName, string version)
        {
            string cacheKey = $"{serviceInstanceGuid}|{objectName.ToUpperInvariant()}|{version}";
            if (!_executeServiceObjectCollection.TryGetValue(cacheKey, out var serviceObject))
            {
                using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectByVersion]", CommandType.StoredProcedure))
                {
                    cmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);
                    cmd.Parameters.AddWithValue("@ServiceObjectName", objectName);
                    cmd.Parameters.AddWithValue("@Version", version);
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        serviceObject = ReadServiceObject(reader);
                    }
                }

                // Null results are not stored, so an object that does not exist is queried again
                // on every call.
                if (serviceObject != null)
                {
                    _executeServiceObjectCollection.SetValue(cacheKey, serviceObject);
                }
            }

            return serviceObject;
        }

        /// <summary>
        /// Finds the first cached instance whose name matches case-insensitively across all service
        /// types and returns null when there is none. Otherwise it delegates to the uncached read
        /// by instance guid.
        /// </summary>
        public ServiceObject GetServiceObject(string serviceInstanceName, string serviceObjectName)
        {            
            var serviceInstance = ServiceInstanceCache.Values.FirstOrDefault(i => i.Name.Equals(serviceInstanceName, StringComparison.InvariantCultureIgnoreCase));
            if (serviceInstance == null)
            {
                return null;
            }
            ServiceObject serviceObject = GetServiceInstanceServiceObject(serviceInstance.Guid, serviceObjectName);
            return serviceObject;
        }

        /// <summary>
        /// Returns the stored version as a string, or an empty string when the procedure yields
        /// null.
        /// </summary>
        public string GetServiceObjectVersion(Guid serviceInstanceGuid, string serviceObjectName)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectVersion]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);
                cmd.Parameters.AddWithValue("@ServiceObjectName", serviceObjectName);
                string version = cmd.ExecuteScalar<string>() ?? string.Empty;
                return version;
            }
        }

        /// <summary>
        /// Batch form of the versioned lookup for all execution blocks of the given methods. Cache
        /// hits are used directly, and every miss goes into one table sent in a single
        /// stored-procedure call.
        /// </summary>
        public ServiceObject[] GetServiceObjectForExecuteCollection(params SmartObjectMethod[] smartObjectMethodCollection)
        {
            if (smartObjectMethodCollection == null)
            {
                throw new ArgumentNullException("smartObjectMethodCollection");
            }
            // Distinct on the anonymous type compares all three values, so a block repeated across
            // methods is looked up once. Names that differ only in case stay separate here but map
            // to one cache key.
            var executionBlocks = smartObjectMethodCollection
                .SelectMany(method => method.ExecutionBlocks, (method, executionBlock) => new { ServiceInstanceGuid = executionBlock.ServiceInstanceGuid, ServiceObjectName = executionBlock.ServiceObjectName, ServiceObjectVersion = executionBlock.ServiceObjectVersion })
                .Distinct()
                .ToList();

            List<ServiceObject> serviceObjects = new List<ServiceObject>();
            // The table is only built on the first cache miss, so IsValueCreated later shows
            // whether the database has to be called. For example, three blocks with two cached
            // give a table of one row and one call, while three cached blocks give no call.
            Lazy<DataTable> table = new Lazy<DataTable>(() => new DataTable()
            {
                Columns =
                {
                    { "ServiceInstanceGUID", typeof(Guid) },
                    { "ServiceObjectName", typeof(string) },
                    { "Version", typeof(string) }
                }
            });

            foreach (var executionBlock in executionBlocks)
            {
                // Same key format as GetServiceObject, so both methods read and fill the same
                // cache entries.
                string cacheKey = $"{executionBlock.ServiceInstanceGuid}|{executionBlock.ServiceObjectName.ToUpperInvariant()}|{executionBlock.ServiceObjectVersion}";
                ServiceObject cacheServiceObj;
                if (!_executeServiceObjectCollection.TryGetValue(cacheKey, out cacheServiceObj))
                {
                    var row = (table.Value ?? new DataTable()).NewRow();
                    row["ServiceInstanceGUID"] = executionBlock.ServiceInstanceGuid;
                    row["ServiceObjectName"] = executionBlock.ServiceObjectName;
                    row["Version"] = executionBlock.ServiceObjectVersion;
                    table.Value?.Rows.Add(row);
                }
                else
                {
                    serviceObjects.Add(cacheServiceObj);
                }
            }

            if (table.IsValueCreated)
            {
                IEnumerable<ServiceObject> readServiceObjects;
                using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectsByServiceObjectTable]", CommandType.StoredProcedure))
                {
                    // The table is sent as a table-valued parameter of the named SQL table type,
                    // with columns instance guid, name and version in that order.
                    cmd.Parameters.AddWithValue("ServiceObjects", DbArrayValue.FromTable("[SmartBroker].[ServiceObjectTableType]", table.Value));
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        readServiceObjects = ReadServiceObjects(reader);
                    }
                }

                // Each returned object is cached under a key built from its own fields and
                // appended after the cache hits. The result therefore does not keep the input
                // order, and requested objects the procedure does not return are simply absent.
                foreach (var serviceObject in readServiceObjects)
                {
                    string cacheKey = $"{serviceObject.ServiceInstanceGuid}|{serviceObject.Name.ToUpperInvariant()}|{serviceObject.Version}";
                    _executeServiceObjectCollection.SetValue(cacheKey, serviceObject);
                    serviceObjects.Add(serviceObject);
                }
            }
            return serviceObjects.ToArray();
        }

        /// <summary>
        /// Returns every service the caller may see. Types copy nothing extra (None), and instances
        /// copy the same details as the other queries except Config.
        /// </summary>
        public IReadOnlyCollection<IServiceType> GetServices()
        {
            ServiceTypeCloneOption typeCloningOption = ServiceTypeCloneOption.None;

            ServiceInstanceCloneOption instanceCloningOption = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType
                    | ServiceInstanceCloneOption.HasPassword
                    | ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend
                    | ServiceInstanceCloneOption.ServiceMetadata | ServiceInstanceCloneOption.WebServiceMetadataStream;

            IReadOnlyCollection<IServiceType> result;

            var serviceTypesPreAuth = ServiceTypeCache
               .Values.OfType<ServiceType>()
               .Select(x => x.Guid).ToList();

            // Narrows the type guids to those with Execute rights. The class and second arguments
            // are passed as null here.
            var serviceTypesAuthFilter = FilterObjectsAuthorization(null, null, serviceTypesPreAuth, GeneralRights.Execute);
           
            var serviceInstancesPreAuth = ServiceInstanceCache
            .Values.Select(x => x.Guid).ToList();
            var serviceInstancesAuthFilter = FilterObjectsAuthorization(null, null, serviceInstancesPreAuth, GeneralRights.Execute);

            //only grant service types required for service instances that match auth filter, anything else
            //will require administrator permissions
            var serviceTypesWithServiceInstances = ServiceInstanceCache.Values
                .Where(i => !serviceTypesAuthFilter.Contains(i.ServiceTypeGuid) && serviceInstancesAuthFilter.Contains(i.Guid))
                .Select(x => x.ServiceTypeGuid)
                .Distinct()
                .ToArray();

            // Merges the directly authorized types with the types added for authorized instances,
            // without duplicates.
            var serviceTypeFilterGuids = serviceTypesAuthFilter.Concat(serviceTypesWithServiceInstances).Distinct();

            ServiceType[] serviceTypes = ServiceTypeCache
                .Values
                .OfType<ServiceType>()
                .Where(i => serviceTypeFilterGuids.Contains(i.Guid))
                .ToArray();

            IServiceInstance[] serviceInstances = ServiceInstanceCache
                .Values
                .Where(i => serviceInstancesAuthFilter.Contains(i.Guid)).ToArray();

            // Objects are loaded for the authorized instances only, in one batched call.
            ServiceObject[] serviceObjects = GetServiceObjects(serviceInstances.Select(i => i.Guid).ToArray());
           

            result = CloneAndCombine(
                serviceTypes,
                typeCloningOption,
                serviceInstances,
                instanceCloningOption,
                serviceObjects
                );
            return result;
        }

        /// <summary>
        /// Returns the requested instances with their types and service objects, using the full
        /// clone options. A null or empty guid array throws ArgumentOutOfRangeException, and guids
        /// missing from the cache are skipped.
        /// </summary>
        public IReadOnlyCollection<IServiceType> GetServices(Guid[] serviceInstanceGuids)
        {
            if (serviceInstanceGuids == null || !serviceInstanceGuids.Any())
            {
                throw new ArgumentOutOfRangeException("serviceInstanceGuids");
            }

            // prepare the param that describe what information that will be outputed .
            ServiceTypeCloneOption typeCloningOption = ServiceTypeCloneOption.Config;
            ServiceInstanceCloneOption instanceCloningOption = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.HasPassword | ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend | ServiceInstanceCloneOption.ServiceMetadata | ServiceInstanceCloneOption.WebServiceMetadataStream;

            IReadOnlyCollection<IServiceType> result;

            IServiceInstance[] serviceInstances = ServiceInstanceCache
                .Values
                .Where(i => serviceInstanceGuids.Contains(i.Guid)).ToArray();

            // Types are taken from the matched instances, so a type is returned only if at least
            // one requested instance belongs to it.
            Guid[] serviceTypeGuids = serviceInstances.Select(i => i.ServiceTypeGuid).Distinct().ToArray();
            ServiceType[] serviceTypes = ServiceTypeCache
                .Values
                .OfType<ServiceType>()
                .Where(i => serviceTypeGuids.Contains(i.Guid))
                .ToArray();

            // When nothing matched, the database call is skipped and null is passed in place of
            // the object array.
            if (!serviceTypes.Any() || !serviceInstances.Any())
            {
                result = CloneAndCombine(
                    serviceTypes
                    , typeCloningOption
                    , serviceInstances
                    , instanceCloningOption
                    , null
                  );
                return result;
            }

            ServiceObject[] serviceObjects = GetServiceObjects(serviceInstances.Select(i => i.Guid).ToArray());

            result = CloneAndCombine(
                serviceTypes
                , typeCloningOption
                , serviceInstances
                , instanceCloningOption
                , serviceObjects
              );
            return result;
        }
    }
}
