using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Authorization.Interfaces;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using SourceCode.Text.RegularExpressions;
using ServiceType = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType;

namespace SourceCode.SmartObjects.ServiceBrokerStore {
  public partial class Store : IHostableType, ISmartObjectProvider {
    #region ISmartObjectProvider implementation

    /// <summary>
    /// Gets all service types and instances in the database
    /// </summary>
    public IReadOnlyCollection<IServiceType> GetServicesCompact() {
      var serviceTypeCloneOption = ServiceTypeCloneOption.Config;
      var serviceInstanceCloneOption = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config;

      // Get the service types that we can see.
      var serviceTypeIds = ServiceTypeCache
        .Values
        .OfType<Model.ServiceType>()
        .Select(x => x.Guid)
        .ToList();
      // A null class is passed here, unlike GetServiceTypes, which checks against the service type
      // authorization class.
      var authFilterServiceTypeIds = FilterObjectsAuthorization(null, null, serviceTypeIds, GeneralRights.Read);

      // Get the service instances that we can see.
      var serviceInstanceIds = ServiceInstanceCache
        .Values
        .Select(x => x.Guid)
        .ToList();
      var authFilterServiceInstancesIds = FilterObjectsAuthorization(null, null, serviceInstanceIds, GeneralRights.Read);

      // Get the service types that we can't see for which we can see an instance.
      var filterServiceType = ServiceInstanceCache
        .Values
        .Where(i => !authFilterServiceTypeIds.Contains(i.ServiceTypeGuid) && authFilterServiceInstancesIds.Contains(i.Guid))
        .Select(x => x.ServiceTypeGuid)
        .Distinct()
        .ToArray();

      // A service type becomes visible either through its own read right or because the caller
      // can see one of its instances, so a user with rights on an instance only still gets its
      // parent type. This is a lazy sequence and is re-enumerated for each cache entry tested
      // below.
      var filterServiceTypeIds = authFilterServiceTypeIds.Concat(filterServiceType).Distinct();

      // Get the service types that we are interested in.
      var serviceTypes = ServiceTypeCache
        .Values
        .OfType<Model.ServiceType>()
        .Where(i => filterServiceTypeIds.Contains(i.Guid))
        .ToArray();

      // Get all service instances with the proper filtered service types.
      var serviceInstances = ServiceInstanceCache
        .Values
        .Where(i => authFilterServiceInstancesIds.Contains(i.Guid))
        .ToArray();

      // Clone and return the results.
      return CloneAndCombine(serviceTypes, serviceTypeCloneOption, serviceInstances, serviceInstanceCloneOption, null);
    }

    /// <summary>
    /// Gets all service types and instances with objects in the database
    /// </summary>
    public IReadOnlyCollection<IServiceType> GetServicesCompactForObjects() {
      var serviceTypeCloneOption = ServiceTypeCloneOption.Config;
      var serviceInstanceCloneOption = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config
          | ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend;

      // Get the service objects
      IEnumerable<ServiceObject> serviceObjects;
      using (var dac = this.DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectsCompact]", CommandType.StoredProcedure))
      using (var r = dac.ExecuteReader(CommandBehavior.SequentialAccess)) {
        // The reader is opened with sequential access, so ReadServiceObjects must consume columns
        // in their stored order.
        serviceObjects = this.ReadServiceObjects(r);
      }

      // Get the service types that we can see.
      var serviceTypeIds = ServiceTypeCache
        .Values
        .OfType<Model.ServiceType>()
        .Select(x => x.Guid)
        .ToList();
      var authFilterServiceTypeIds = FilterObjectsAuthorization(null, null, serviceTypeIds, GeneralRights.Read);

      // Get the service instances that we can see.
      var serviceInstanceIds = ServiceInstanceCache
        .Values
        .Select(x => x.Guid)
        .ToList();
      // Instances are checked against the service instance authorization class here, while
      // GetServicesCompact passes a null class for the same check.
      var filterServiceInstancesIds = FilterObjectsAuthorization(AUTHORIZATION_SERVICEINSTANCE_CLASS, null, serviceInstanceIds, GeneralRights.Read);

      // Get the service types that we can't see for which we can see an instance.
      var filterServiceType = ServiceInstanceCache
        .Values
        .Where(i => !authFilterServiceTypeIds.Contains(i.ServiceTypeGuid) && filterServiceInstancesIds.Contains(i.Guid))
        .Select(x => x.ServiceTypeGuid)
        .Distinct()
        .ToArray();

      // Same union as in GetServicesCompact: types seen directly plus the parents of visible
      // instances, so every returned instance has its type in the result.
      var filterServiceTypeIds = authFilterServiceTypeIds.Concat(filterServiceType).Distinct();

      // Get the service types that we are interested in.
      var serviceTypes = ServiceTypeCache
        .Values
        .OfType<Model.ServiceType>()
        .Where(i => filterServiceTypeIds.Contains(i.Guid))
        .ToList();

      // Get all service instances with the proper filtered service types.      
      var serviceInstances = ServiceInstanceCache
        .Values
        .Where(i => filterServiceInstancesIds.Contains(i.Guid))
        .ToArray();

      // Get all service objects with the proper filtered service instances.
      var serviceObjt = serviceObjects
        .Where(i => filterServiceInstancesIds.Contains(i.ServiceInstanceGuid))
        .ToArray();

      // Clone and return the results.
      return CloneAndCombine(serviceTypes, serviceTypeCloneOption, serviceInstances, serviceInstanceCloneOption, serviceObjt);
    }

    /// <summary>
    /// Gets a service instance by its GUID with service objects
    /// </summary>
    public IServiceInstance GetServiceInstanceWithObjects(Guid serviceInstanceGuid) => this.GetServiceInstanceObjects(serviceInstanceGuid);

    /// <summary>
    /// Gets a service instance by its GUID with service objects
    /// </summary>
    public IServiceInstance GetServiceInstanceObjects(Guid serviceInstanceGuid) {
      IServiceInstance result;
      // Unlike the compact lookups below, an unknown GUID throws here instead of returning null.
      if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out result))
        throw new Exception(String.Format(global::ServiceBrokerStore.Properties.Resources.ErrorServiceInstanceGUIDDoesNotExist, serviceInstanceGuid));

      // Define the option you would like on the service instance
      var serviceInstanceCloneOption = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config
        | ServiceInstanceCloneOption.HasPassword | ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend
        | ServiceInstanceCloneOption.ServiceMetadata | ServiceInstanceCloneOption.WebServiceMetadataStream;

      // Get the service objects
      var serviceObjects = this.GetServiceObjects(new[] { serviceInstanceGuid });

      // Clone and return the results.
      return CloneAndCombine(result as ServiceInstance, serviceInstanceCloneOption, serviceObjects);
    }


    /// <summary>
    /// Gets a service instance by its GUID without the object definitions.
    /// </summary>
    public IServiceInstance GetServicesInstanceCompact(Guid ServiceInstanceGuid) {
      IServiceInstance result;
      if (!ServiceInstanceCache.TryGetValue(ServiceInstanceGuid, out result))
        return null;

      // CloneOption.None returns the bare instance with no type, config or objects.
      return (result as ServiceInstance).Clone(ServiceInstanceCloneOption.None, null);
    }

    /// <summary>
    /// Gets the extender for a specific Service Instance and Service Object. Returns all information except the MetaData for the extender.
    /// </summary>
    public IServiceInstance GetServicesInstanceExtender(Guid ServiceInstanceGuid, string ServiceObject) {
      IServiceInstance result;
      if (!ServiceInstanceCache.TryGetValue(ServiceInstanceGuid, out result))
        return null;

      IServiceType serviceType;
      // The result is not checked; when the type is missing from the cache, serviceType stays null
      // and is passed to Clone as such.
      ServiceTypeCache.TryGetValue(result.ServiceTypeGuid, out serviceType);

      var cloneOptions = ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.ServiceExtend;
      var serviceInstance = (result as ServiceInstance).Clone(cloneOptions, serviceType);
      // When no matching service object is found, the clone keeps whatever ServiceObjects Clone
      // produced for these options.
      var requiredSO = GetServiceInstanceServiceObject(ServiceInstanceGuid, ServiceObject);
      if (requiredSO != null) {
        serviceInstance.ServiceObjects = new[] { requiredSO };
      }

      return serviceInstance;
    }

    /// <summary>
    /// Gets all service instances without the object definitions given a service type guid.
    /// </summary>
    public IEnumerable<IServiceInstance> GetServicesInstancesCompact(Guid serviceTypeGuid) {
      IServiceType serviceType;
      // The lookup result is ignored; an unknown type GUID gives a null serviceType and, since no
      // instance then matches, usually an empty array.
      ServiceTypeCache.TryGetValue(serviceTypeGuid, out serviceType);

      var serviceInstanceIds = ServiceInstanceCache
        .Values
        .Where(l => l.ServiceTypeGuid == serviceTypeGuid)
        .Select(x => x.Guid)
        .ToList();
      // Only instances of this type are sent for authorization; the full cache is then filtered by
      // that smaller set.
      var filterServiceInstancesIds = FilterObjectsAuthorization(AUTHORIZATION_SERVICEINSTANCE_CLASS, null, serviceInstanceIds, GeneralRights.Read);

      return ServiceInstanceCache
        .Values
        .OfType<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>()
        .Where(i => filterServiceInstancesIds.Contains(i.Guid))
        .Select(i => i.Clone(ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.HasPassword | ServiceInstanceCloneOption.ServiceExtend, serviceType))
        .ToArray();
    }

    /// <summary>
    /// Same as the overload above but across every type; clones get a null service type.
    /// </summary>
    public IEnumerable<IServiceInstance> GetServicesInstancesCompact() {
      // Get the service instances that we can see.
      var serviceInstanceIds = ServiceInstanceCache
        .Values
        .Select(x => x.Guid)
        .ToList();
      var filterServiceInstancesIds = FilterObjectsAuthorization(AUTHORIZATION_SERVICEINSTANCE_CLASS, null, serviceInstanceIds, GeneralRights.Read);

      return ServiceInstanceCache
        .Values
        .OfType<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>()
        .Where(i => filterServiceInstancesIds.Contains(i.Guid))
        .Select(i => i.Clone(ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.HasPassword | ServiceInstanceCloneOption.ServiceExtend, null))
        .ToArray();
    }

    /// <summary>
    /// Gets a service type by GUID
    /// </summary>
    public IServiceType GetServiceType(Guid serviceTypeGuid) {
      IServiceType result;
      if (!ServiceTypeCache.TryGetValue(serviceTypeGuid, out result))
        return null;

      // No authorization check is made on lookup by GUID or by name; callers get a full clone of
      // any cached type.
      return (result as ServiceType).Clone(ServiceTypeCloneOption.All);
    }

    /// <summary>
    /// Gets a service type by name
    /// </summary>
    public IServiceType GetServiceType(string name) {
      ValidationExtensions.ThrowIfNullOrWhiteSpace(name, nameof(name));

      return ServiceTypeCache
        .Values
        .OfType<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType>()
        .FirstOrDefault(i => name.Equals(i.Name, StringComparison.InvariantCultureIgnoreCase))
        ?.Clone(ServiceTypeCloneOption.All);
    }

    /// <summary>
    /// Gets all service types
    /// </summary>
    public IReadOnlyCollection<IServiceType> GetServiceTypes() {
      // Get the service types that we can see.
      var serviceTypeIds = ServiceTypeCache
        .Values
        .OfType<Model.ServiceType>()
        .Select(x => x.Guid)
        .ToList();
      var autheFilterServiceTypeIds = FilterObjectsAuthorization(AUTHORIZATION_SERVICETYPE_CLASS, null, serviceTypeIds, GeneralRights.Read);

      // Get the service instances that we can see.
      var serviceInstanceIds = ServiceInstanceCache
        .Values
        .Select(x => x.Guid)
        .ToList();
      var filterServiceInstancesIds = FilterObjectsAuthorization(AUTHORIZATION_SERVICEINSTANCE_CLASS, null, serviceInstanceIds, GeneralRights.Read);

      // Get the service types that we can't see for which we can see an instance.      
      var filterServiceType = ServiceInstanceCache
        .Values
        .Where(i => !autheFilterServiceTypeIds.Contains(i.ServiceTypeGuid) && filterServiceInstancesIds.Contains(i.Guid))
        .Select(x => x.ServiceTypeGuid)
        .Distinct()
        .ToArray();

      // Types the caller cannot see directly are still returned when one of their instances is
      // visible, so the caller can reach that instance through its type.
      var filterServiceTypeIds = autheFilterServiceTypeIds.Concat(filterServiceType).Distinct();

      // Get the service types that we are interested in.
      return ServiceTypeCache
        .Values
        .OfType<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType>()
        .Where(i => filterServiceTypeIds.Contains(i.Guid))
        .Select(i => i.Clone(ServiceTypeCloneOption.All))
        .ToArray();
    }

    /// <summary>
    /// Gets the smart object meta data
    /// </summary>
    public string GetSmartObject(Guid SOid) {
      return this.GetSmartObjectDefinition(SOid, true);
    }

    /// <summary>
    /// Gets the smart object meta data
    /// </summary>
    public string GetSmartObject(string name) {
      return this.GetSmartObjectDefinition(name, true);
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObject(Guid SOid, long Version) {
      return this.GetSmartObjectDefinition(SOid, Version, true);
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObject(string name, long Version) {
      return this.GetSmartObjectDefinition(name, Version, true);
    }

    public string GetSmartObjectDefinition(Guid SOid, bool throwInconsistentException) {
      XDocument doc = null;
      try {
        string so;
        using (var dac = DacSettings.CreateCommand("[SmartBroker].[GetSmartObject]", CommandType.StoredProcedure)) {
          dac.Parameters.AddWithValue("@SmartObjectGUID", SOid);
          so = ReadSmartObject(dac)?.ToXml();
        }

        // A null or empty XML string means no matching definition, and the method returns null
        // instead of throwing.
        if (!String.IsNullOrEmpty(so)) {
          doc = XmlHelper.CreateXDocument(so);
          // When throwInconsistentException is true, AddFluff may throw for an inconsistent
          // definition; the public GetSmartObject overloads always pass true.
          doc = AddFluff(doc, throwInconsistentException);
          return doc.OuterXml();
        }
      }
      finally {
        // Clearing doc in finally does not affect the returned string, which is produced before
        // this runs.
        doc = null;
      }

      return null;
    }

    public string GetSmartObjectDefinition(string name, bool throwInconsistentException) {
      XDocument doc = null;
      try {
        string so;
        using (var dac = DacSettings.CreateCommand("[SmartBroker].[GetSmartObject]", CommandType.StoredProcedure)) {
          dac.Parameters.AddWithValue("@SystemName", name);
          so = ReadSmartObject(dac)?.ToXml();
        }

        if (!String.IsNullOrEmpty(so)) {
          doc = XmlHelper.CreateXDocument(so);
          doc = AddFluff(doc, throwInconsistentException);
          return doc.OuterXml();
        }
      }
      finally {
        doc = null;
      }

      return null;
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObjectDefinition(Guid SOid, long Version, bool throwInconsistentException) {
      XDocument doc = null;
      try {
        string so;
        using (var dac = DacSettings.CreateCommand("[SmartBroker].[GetSmartObject]", CommandType.StoredProcedure)) {
          dac.Parameters.AddWithValue("@SmartObjectGUID", SOid);
          // A Version of -1 or lower omits the parameter, letting the procedure pick the version;
          // 0 and above request that exact version.
          if (Version > -1) {
            dac.Parameters.AddWithValue("@Version", Version);
          }
          so = ReadSmartObject(dac)?.ToXml();
        }

        if (!String.IsNullOrEmpty(so)) {
          doc = XmlHelper.CreateXDocument(so);
          doc = AddFluff(doc, throwInconsistentException);
          return doc.OuterXml();
        }
      }
      finally {
        doc = null;
      }

      return null;
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObjectDefinition(string name, long Version, bool throwInconsistentException) {
      XDocument doc = null;
      try {
        string so;
        using (var dac = DacSettings.CreateCommand("[SmartBroker].[GetSmartObject]", CommandType.StoredProcedure)) {
          dac.Parameters.AddWithValue("@SystemName", name);
          // Same version rule as the GUID overload: for example, Version = 3 sends @Version 3,
          // while Version = -1 sends no version.
          if (Version > -1) {
            dac.Parameters.AddWithValue("@Version", Version);
          }
          so = ReadSmartObject(dac)?.ToXml();
        }

        if (!String.IsNullOrEmpty(so)) {
          doc = XmlHelper.CreateXDocument(so);
          doc = AddFluff(doc, throwInconsistentException);
          return doc.OuterXml();
        }
      }
      finally {
        doc = null;
      }

      return null;
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObjectDefinitions(bool ignoreSmartObjectErrors) {
      return GetSmartObjectDefinitions(@"[SmartBroker].[GetSmartObjectDefinitions]", null, ignoreSmartObjectErrors, true);
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObjectDefinitions(Guid[] smartObjectGuids, bool ignoreSmartObjectErrors) {
      // A null or empty array returns an empty root element without calling the database.
      if (smartObjectGuids == null || smartObjectGuids.Length == 0) {
        return @"<smartobjectdefinitions/>";
      }

      // The GUIDs go to the procedure as one table-valued parameter of the GuidTableType type, not
      // as one call per GUID.
      using (var smartObjectGuidsTable = CreateSmartObjectGuidsTable(smartObjectGuids))
      using (var parameters = new DacParameterCollection()) {
        parameters.AddWithValue(@"@SmartObjectGuids", DbArrayValue.FromTable(@"[SmartBroker].[GuidTableType]", smartObjectGuidsTable));
        return GetSmartObjectDefinitions(@"[SmartBroker].[GetSmartObjectDefinitions]", parameters, ignoreSmartObjectErrors, true);
      }
    }

    /// <summary>
    /// Gets the smartobject meta data
    /// </summary>
    public string GetSmartObjectDefinitions(SearchProperty searchProperty, Wildcard searchValue, bool ignoreSmartObjectErrors) {
      // searchProperty is an enum and needs no null check; only the wildcard can be null.
      if (searchValue == null) {
        throw new ArgumentNullException(nameof(searchValue));
      }

      using (var parameters = new DacParameterCollection()) {
        parameters.AddWithValue(@"@SearchProperty", searchProperty.ToString());
        // The wildcard pattern and options are converted to a SQL LIKE expression before being
        // sent, so the procedure receives LIKE syntax, not the original wildcard.
        parameters.AddWithValue(@"@SearchValue", Wildcard.WildcardToSqlLike(searchValue.Pattern, searchValue.Options));
        return GetSmartObjectDefinitions(@"[SmartBroker].[GetSmartObjectDefinitionsSearch]", parameters, ignoreSmartObjectErrors, true);
      }
    }

    #endregion
  }
}
