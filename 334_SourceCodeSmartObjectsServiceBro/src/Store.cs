/*
 * Keeps the SmartObject broker's store, reading from and writing to a database only through stored
 * procedures and caching lookups in static fields shared by every Store instance. A static
 * constructor builds the sliding caches once, and ClearCache empties or disposes them. The service
 * type and service instance dictionaries load lazily on first read under their own locks. Each
 * Store carries per-instance database settings, session and authorization state. Its methods run
 * association, service instance, service object, service type and SmartObject queries and deletes,
 * and the deletes keep the shared caches and authorization registrations in step with the
 * database.
 */
using SourceCode.Caching;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Text.RegularExpressions;
using System.Text;
using SourceCode.SmartObjects.Configuration;

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    // Aliases
    using IAuthorizationService = SourceCode.Authorization.Interfaces.IAuthorizationService;
    using IIdentityReference = SourceCode.Authorization.Interfaces.IIdentityReference;
    using GeneralRights = SourceCode.Authorization.Interfaces.GeneralRights;

    public partial class Store : IHostableType, ISmartObjectProvider
    {
        /// <summary>
        /// Fallback sliding duration for every cache, used when the runtime configuration can't be
        /// read.
        /// </summary>
        private const int CacheDurationSeconds = 120;
        /// <summary>
        /// These caches are static, so entries written through one Store instance are seen by every
        /// other instance in the process.
        /// </summary>
        private static Cache<string, Model.SmartObject> _smartObjectForExecuteCollection;
        private static Cache<string, Model.ServiceObject> _executeServiceObjectCollection;
        private static Cache<Guid, string> _smartObjectResolvedSystemName;
        private static Cache<string, Guid> _smartObjectResolvedGuid;
        /// <summary>
        /// Keyed by SmartObject Guid; DeleteAssociations evicts both ends of an association so
        /// neither side serves a stale list.
        /// </summary>
        private static Cache<Guid, IReadOnlyCollection<Model.SmartObjectAssociation>> _smartObjectAssociationCollection;
        /// <summary>
        /// Built lazily by ServiceTypeCache and stays null until a load completes; InitializeCache
        /// and ClearCache never touch it.
        /// </summary>
        private static IDictionary<Guid, IServiceType> _serviceTypeDictionary;
        /// <summary>
        /// Built lazily by ServiceInstanceCache, with the same null-until-loaded rule as the type
        /// dictionary.
        /// </summary>
        private static IDictionary<Guid, IServiceInstance> _serviceInstanceDictionary;
        private static Cache<Guid, Guid> _serviceInstanceGuidResolvedServiceTypeGuid;
        /// <summary>
        /// Each lock guards one piece of shared state: the clear/dispose pass, the type dictionary
        /// load, and the instance dictionary load.
        /// </summary>
        private static object _lockClearCache = new object();
        private static object _lockServiceTypes = new object();
        private static object _lockServiceInstances = new object();
        private ISecurityManager _securityManager;
        private IServerMarshaling _serverMarshaling;
        private IServiceMarshalling _serviceMarshaling;
        private IAuthorizationService _authorizationService;
        private DacSettings _dacSettings;
        private string _sessionCookie;
        private IIdentityReference _identityReference;
        private IIdentityReference _securityAdministratorsRoleIdentityReference;
        /// <summary>
        /// Public and mutable, so a change affects only DacSettings created afterwards, and only
        /// when the configured CommandTimeout can't be read.
        /// </summary>
        public static int _defaultCommandTimeout = 30;
        public const string ALL = "All Service Objects";
        public static readonly Guid AUTHORIZATION_SMARTOBJECT_CLASS = Guid.Parse("3EDB0C3C-07E2-45A8-B254-C62ADA5FF90F");
        public static readonly Guid AUTHORIZATION_SERVICEINSTANCE_CLASS = Guid.Parse("80F9DCDD-C073-4282-AD3D-E3ABC4AFEA40");
        public static readonly Guid AUTHORIZATION_SERVICETYPE_CLASS = Guid.Parse("0DCB88A5-B061-4C05-9522-A0F01A851129");
        public static readonly string AUTHORIZATION_SECURITY_ADMINISTRATORS_FQN = "Security Administrators";
        private int PublishServiceObjectBufferSize { get; } = 100;

        #region Cache setting
        /// <summary>
        /// Runs once per process before the first use of Store, so the caches exist before any
        /// instance method reaches them.
        /// </summary>
        static Store()
        {
            InitializeCache();
        }

        /// <summary>
        /// Reads the duration from configuration and, whatever the outcome, rebuilds all six
        /// sliding caches with that one duration.
        /// </summary>
        internal static void InitializeCache()
        {
            int cacheDuration = CacheDurationSeconds;
            // Any exception from the configuration read is swallowed and the 120-second default
            // stays in force, so a missing configuration never stops the type from loading.
            try
            {
                cacheDuration = ConfigurationManager.SmartObjectsRuntimeConfiguration.StoreCacheDurationSeconds;
            }
            catch
            {
            }

            _smartObjectForExecuteCollection = InitializeSlideCache<string, Model.SmartObject>(nameof(_smartObjectForExecuteCollection), cacheDuration);
            _executeServiceObjectCollection = InitializeSlideCache<string, Model.ServiceObject>(nameof(_executeServiceObjectCollection), cacheDuration);
            _smartObjectResolvedSystemName = InitializeSlideCache<Guid, string>(nameof(_smartObjectResolvedSystemName), cacheDuration);
            _smartObjectResolvedGuid = InitializeSlideCache<string, Guid>(nameof(_smartObjectResolvedGuid), cacheDuration);
            _smartObjectAssociationCollection = InitializeSlideCache<Guid, IReadOnlyCollection<Model.SmartObjectAssociation>>(nameof(_smartObjectAssociationCollection), cacheDuration);
            _serviceInstanceGuidResolvedServiceTypeGuid = InitializeSlideCache<Guid, Guid>(nameof(_serviceInstanceGuidResolvedServiceTypeGuid), cacheDuration);
        }

        /// <summary>
        /// The cache name argument is not passed on; each cache gets only a sliding duration of the
        /// given number of seconds.
        /// </summary>
        private static Cache<TKey, TValue> InitializeSlideCache<TKey, TValue>(string cacheName, int cacheDurationSeconds)
        {
            return new Cache<TKey, TValue>(new CacheSettings()
            {
                SlidingDuration = TimeSpan.FromSeconds(cacheDurationSeconds)
            }, null, null);
        }

        internal static void ClearCache()
        {
            ClearCache(false);
        }

        /// <summary>
        /// Clearing comes before disposing so each cache is emptied first; the null checks cover a
        /// call made before the caches were built.
        /// </summary>
        internal static void ClearCache(bool dispose)
        {
            lock (_lockClearCache)
            {
                _smartObjectForExecuteCollection?.Clear();
                _executeServiceObjectCollection?.Clear();
                _smartObjectResolvedSystemName?.Clear();
                _smartObjectResolvedGuid?.Clear();
                _smartObjectAssociationCollection?.Clear();
                _serviceInstanceGuidResolvedServiceTypeGuid?.Clear();

                // After disposal the fields still point at the disposed caches; only another
                // InitializeCache call gives them fresh instances.
                if (dispose)
                {
                    _smartObjectForExecuteCollection?.Dispose();
                    _executeServiceObjectCollection?.Dispose();
                    _smartObjectResolvedSystemName?.Dispose();
                    _smartObjectResolvedGuid?.Dispose();
                    _smartObjectAssociationCollection?.Dispose();
                    _serviceInstanceGuidResolvedServiceTypeGuid?.Dispose();
                }
            }
        }
        #endregion Cache setting

        #region Constructor
        #region Store
        /// <summary>
        /// The only constructor that stores settings; both other overloads chain here, so a null
        /// DacSettings always fails fast before Init runs.
        /// </summary>
        public Store(DacSettings dacSettings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (dacSettings == null)
                throw new ArgumentNullException(nameof(dacSettings));

            _dacSettings = dacSettings;
            Init(serviceMarshalling, serverMarshaling);
        }

        public Store(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
            : this(CreateDacSettings(), serviceMarshalling, serverMarshaling)
        {
        }

        /// <summary>
        /// Leaves both marshaling services null, so SessionCookie and SessionUser can only come
        /// from an explicitly set cookie.
        /// </summary>
        public Store()
            : this(CreateDacSettings(), null, null)
        {
        }

        /// <summary>
        /// Settings run commands as the thread's user. The timeout comes from configuration when
        /// readable, otherwise from _defaultCommandTimeout; for example, a failed read with the
        /// default untouched gives 30.
        /// </summary>
        private static DacSettings CreateDacSettings()
        {
            DacSettings settings = new DacSettings("SmartBrokerDB");
            settings.UseThreadUserForConnection = true;

            int? commandTimeout;
            try
            {
                commandTimeout = ConfigurationManager.SmartObjectsRuntimeConfiguration.CommandTimeout;
            }
            catch
            {
                commandTimeout = null;
            }


            // A readable but null CommandTimeout falls back to the default in the same way as a
            // failed read.
            if (commandTimeout != null)
            {
                settings.CommandTimeout = commandTimeout.Value;
            }
            else
            {
                settings.CommandTimeout = _defaultCommandTimeout;
            }
            return settings;
        }

        public DacSettings DacSettings => _dacSettings;

        /// <summary>
        /// An explicitly set cookie wins; when it is null or empty, the current server session's
        /// cookie is used, or null when no marshaling service or session context is available.
        /// </summary>
        internal string SessionCookie
        {
            get
            {
                if (string.IsNullOrEmpty(_sessionCookie))
                    return _serverMarshaling?.GetSessionManagerContext()?.CurrentSessionCookie;
                
                return _sessionCookie;
            }
            set
            {
                _sessionCookie = value;
            }
        }

        /// <summary>
        /// Tests the backing field rather than the property, so without an explicit cookie the
        /// session owner comes straight from the server context; with one, the user is resolved
        /// from that cookie's primary credentials.
        /// </summary>
        internal string SessionUser
        {
            get
            {
                if (string.IsNullOrEmpty(_sessionCookie))
                    return _serverMarshaling?.GetSessionManagerContext()?.CurrentSessionOwner?.FQN;
                
                return _securityManager?.GetSessionPrimaryCredentials(SessionCookie)?.FullyQualifiedName?.FQN;
            }
        }

        /// <summary>
        /// Resolved once per Store instance from SessionUser and then reused, so a later change to
        /// SessionCookie does not change the identity already cached.
        /// </summary>
        public IIdentityReference IdentityReference
        {
            get
            {
                if (_identityReference == null)
                {
                    if (_authorizationService == null)
                        throw new NullReferenceException(nameof(_authorizationService));

                    _identityReference = _authorizationService.GetIdentity(SessionUser, Hosting.Server.Interfaces.IdentityType.User);
                }

                return _identityReference;
            }
        }

        /// <summary>
        /// Looks up the role by its fixed name on first read and caches it per instance, like
        /// IdentityReference.
        /// </summary>
        public IIdentityReference SecurityAdministratorsRoleIdentityReference
        {
            get
            {
                if (_securityAdministratorsRoleIdentityReference == null)
                {
                    if (_authorizationService == null)
                        throw new NullReferenceException(nameof(_authorizationService));

                    _securityAdministratorsRoleIdentityReference = _authorizationService.GetIdentity(AUTHORIZATION_SECURITY_ADMINISTRATORS_FQN, Hosting.Server.Interfaces.IdentityType.Role);
                }

                return _securityAdministratorsRoleIdentityReference;
            }
        }


        #endregion Constructor

        /// <summary>
        /// The first caller loads every service type while holding the lock; later callers get the
        /// same shared dictionary, which is returned and read outside the lock.
        /// </summary>
        private IDictionary<Guid, IServiceType> ServiceTypeCache
        {
            get
            {
                lock (_lockServiceTypes)
                {
                    if (_serviceTypeDictionary == null)
                    {
                        // The field is assigned only after the reader completes. If the query
                        // throws, the field stays null and the next caller retries the load.
                        var serviceTypeDictionary = new Dictionary<Guid, IServiceType>();

                        // Uses the DacSettings of whichever instance triggers the first load; the
                        // result then serves every instance.
                        using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceTypes]", CommandType.StoredProcedure))
                        {
                            using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                            {
                                while (reader.Read())
                                {
                                    Model.ServiceType serviceType = new Model.ServiceType();
                                    serviceType.Parse(reader);
                                    // Assigning by indexer means that if two rows share a Guid,
                                    // the later row silently replaces the earlier one instead of
                                    // throwing.
                                    serviceTypeDictionary[serviceType.Guid] = serviceType;
                                }
                            }
                        }

                        _serviceTypeDictionary = serviceTypeDictionary;
                    }
                }

                return _serviceTypeDictionary;
            }
        }

        /// <summary>
        /// Loads all service instances once under its own lock, so type and instance loads never
        /// block each other.
        /// </summary>
        private IDictionary<Guid, IServiceInstance> ServiceInstanceCache
        {
            get
            {
                lock (_lockServiceInstances)
                {
                    if (_serviceInstanceDictionary == null)
                    {
                        // Same rule as the type cache: the field is set only after loading, so
                        // a failed load leaves it null and the next caller retries.
                        var serviceInstanceDictionary = new Dictionary<Guid, IServiceInstance>();

                        using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceInstances]", CommandType.StoredProcedure))
                        {
                            using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                            {
                                while (reader.Read())
                                {
                                    // Rows are parsed through ParseServiceInstance and keyed by
                                    // Guid; a repeated Guid keeps the last row.
                                    Model.ServiceInstance instance = (ParseServiceInstance(reader) as Model.ServiceInstance);
                                    serviceInstanceDictionary[instance.Guid] = instance;
                                }
                            }
                        }

                        _serviceInstanceDictionary = serviceInstanceDictionary;
                    }
                }

                return _serviceInstanceDictionary;
            }
        }

        #endregion Constructor

        #region Store methods
        #region Association

        /// <summary>
        /// Looks up the given associations in the store and returns their current details.
        /// </summary>
        /// <param name="associations">The associations to be checked</param>
        /// <returns>Associations as returned by the store</returns>
        public IEnumerable<Model.SmartObjectAssociation> CheckProtectedStatusOnAssociations(IEnumerable<Model.SmartObjectAssociation> associations)
        {
            // A null or empty input returns an empty list without touching the database.
            List<Model.SmartObjectAssociation> checkedAssociations = new List<Model.SmartObjectAssociation>();
            if ((associations == null) || associations.Any() == false)
                return checkedAssociations;

            // The rows are sent as one table-valued parameter, so the whole set is checked in a
            // single stored-procedure call.
            using (DataTable associationDataTable = new DataTable("SmartObjectAssociationTable"))
            {
                associationDataTable.Columns.Add("AssociationName", typeof(string));
                associationDataTable.Columns.Add("SmartObjectGuid", typeof(Guid));
                associationDataTable.Columns.Add("RefSmartObjectGuid", typeof(Guid));

                foreach (Model.SmartObjectAssociation association in associations)
                {
                    DataRow row = associationDataTable.NewRow();
                    row["AssociationName"] = association.AssociationName;
                    row["SmartObjectGuid"] = association.SmartObjectGuid;
                    row["RefSmartObjectGuid"] = association.RefSmartObjectGuid;
                    associationDataTable.Rows.Add(row);
                }

                using (SourceCode.Data.DacClient.DacCommand cmd =
                    DacSettings.CreateCommand("[SmartBroker].[GetProtectedAssociations]", System.Data.CommandType.StoredProcedure))
                {
                    cmd.Parameters.Add(new SourceCode.Data.DacClient.DacParameter("SmartObjectAssociations",
                        SourceCode.Data.DbArrayValue.FromTable("[SmartBroker].[SmartObjectAssociationTableType]", associationDataTable)));

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Ordinals are looked up once before the loop, so each row is read by
                        // index instead of by column name.
                        int colAssociationName = reader.GetOrdinal("AssociationName");
                        int colDisplayName = reader.GetOrdinal("DisplayName");
                        int colSmartObjectName = reader.GetOrdinal("SmartObjectName");
                        int colSmartObjectGuid = reader.GetOrdinal("SmartObjectGUID");
                        int colRefSmartObjectName = reader.GetOrdinal("RefSmartObjectName");
                        int colRefSmartObjectGuid = reader.GetOrdinal("RefSmartObjectGUID");
                        reader.GetOrdinal("Protected");

                        while (reader.Read())
                        {
                            checkedAssociations.Add(new Model.SmartObjectAssociation()
                            {
                                AssociationName = reader.GetString(colAssociationName),
                                DisplayName = reader.GetString(colDisplayName),
                                SmartObjectName = reader.GetString(colSmartObjectName),
                                SmartObjectGuid = reader.GetGuid(colSmartObjectGuid),
                                RefSmartObjectName = reader.GetString(colRefSmartObjectName),
                                RefSmartObjectGuid = reader.GetGuid(colRefSmartObjectGuid),
                            });
                        }
                        // Returning from inside the using blocks still disposes the reader,
                        // command and table before the caller gets the list.
                        return checkedAssociations;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the protected state on a list of associations
        /// </summary>
        /// <param name="associationProtectedStates"></param>
        public void SetProtectedStateOnAssociations(IDictionary<long, SmartObjectAssociationProtectedState> associationProtectedStates)
        {
            // Null or empty input is a no-op, with no command sent.
            if ((associationProtectedStates == null) || associationProtectedStates.Any() == false)
                return;

            using (DataTable associationProtectedStateDataTable = new DataTable("AssociationProtecedState"))
            {
                // The dictionary key is the association id and the value is the protected state,
                // cast to a byte to match the table type's column.
                associationProtectedStateDataTable.Columns.Add("AssociationId", typeof(long));
                associationProtectedStateDataTable.Columns.Add("Protected", typeof(byte));

                foreach (var associationProtectedState in associationProtectedStates)
                {
                    DataRow row = associationProtectedStateDataTable.NewRow();
                    row["AssociationId"] = associationProtectedState.Key;
                    row["Protected"] = (byte)associationProtectedState.Value;
                    associationProtectedStateDataTable.Rows.Add(row);
                }
                
                using (SourceCode.Data.DacClient.DacCommand cmd =
                    DacSettings.CreateCommand("[SmartBroker].[SetProtectedStateOnAssociations]", System.Data.CommandType.StoredProcedure))
                {
                    cmd.Parameters.Add(new SourceCode.Data.DacClient.DacParameter("AssociationProtectedStates",
                        SourceCode.Data.DbArrayValue.FromTable("[SmartBroker].[AssociationProtectedStateTableType]", associationProtectedStateDataTable)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// An empty SmartObject Guid throws ArgumentException. Any other call returns true, because
        /// failures can only surface as exceptions.
        /// </summary>
        public bool AddAssociations(Guid smartObjectGuid, IEnumerable<Model.SmartObjectAssociation> associations)
        {
            if (smartObjectGuid == Guid.Empty)
                throw new ArgumentException("SmartObjectGuid cannot be empty.", nameof(smartObjectGuid));

            // avoid duplicate reversed mappings
            var associationsToAdd = associations;
            // Existing associations of this SmartObject are read first so already-stored links are
            // filtered out.
            var existingAssociations = GetAssociationsInternal(smartObjectGuid, null, null);
            if (existingAssociations != null && existingAssociations.Any())
            {
                // A new association is skipped when an existing one has the same name and either
                // the same direction or the reverse. Example: with existing "Orders" X→Y, a new
                // "Orders" Y→X is dropped, while "Orders" X→Z is kept. When nothing exists,
                // nothing is filtered, so duplicates within the input are all published.
                associationsToAdd = associations.Where(association => !existingAssociations.Any((Model.SmartObjectAssociation a)
                    => a.AssociationName == association.AssociationName
                    && (
                            (a.SmartObjectGuid == association.SmartObjectGuid && a.RefSmartObjectGuid == association.RefSmartObjectGuid) // existing is same mapping
                            || (a.SmartObjectGuid == association.RefSmartObjectGuid && a.RefSmartObjectGuid == association.SmartObjectGuid) // existing is reversed mapping from new
                        )
                    )
                );
            }

            // Each association is published before its properties because PublishAssociations
            // returns the id that every property row is attached to.
            foreach (Model.SmartObjectAssociation association in associationsToAdd)
            {
                long associationId = PublishAssociations(association);

                foreach (Model.SmartObjectAssociationProperty associationProperty in association.Properties)
                {
                    PublishAssociationProperties(associationId, associationProperty);
                }
            }

            return true;
        }

        /// <summary>
        /// Rewrites the document in place: the root element's guid attribute picks the SmartObject,
        /// and its associations element is replaced with one built from the stored associations.
        /// </summary>
        public void AppendAssociations(XDocument SmartObjectDoc)
        {
            var smartObjRootElement = SmartObjectDoc.XPathSelectElement("//smartobjectroot");

            var associationAttribute = smartObjRootElement.GetAttribute("guid");

            var soGuid = Guid.Parse(associationAttribute.Value);

            XDocument assocationWrapperDoc = null;

            XElement assocationsElement = SmartObjectDoc.XPathSelectElement("//smartobjectroot/associations");

            // When the lookup returns null or ConstructAssociationXML returns null, the document
            // is left unchanged.
            var associations = GetAssociations(soGuid);
            {
                if (associations != null)
                {
                    assocationWrapperDoc = ConstructAssociationXML(soGuid, associations, assocationsElement);
                    if (assocationWrapperDoc != null)
                        SmartObjectDoc.XPathSelectElement("//smartobjectroot/associations").ReplaceWith(assocationWrapperDoc.XPathSelectElement("associations"));
                }
            }
        }
        #endregion Association

        #region Service Instance

        /// <summary>
        /// True when the stored procedure's scalar count is greater than zero.
        /// </summary>
        public bool CheckServicesInstanceForObject(Guid ServiceInstanceGuid, string ObjectName)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[CheckServicesInstanceForObject]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGuid", ServiceInstanceGuid);
                cmd.Parameters.AddWithValue("@ObjectName", ObjectName);
                return cmd.ExecuteScalar<int>() > 0;
            }
        }

        /// <summary>
        /// Answers from the shared instance cache, not the database, loading it on first use. The
        /// name match ignores case, so "HR" matches "hr".
        /// </summary>
        public bool CheckServiceInstanceExists(string serviceInstanceName)
        {
            return ServiceInstanceCache.Values.Any(i => i.Name.Equals(serviceInstanceName, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion ServiceInstance

        #region SmartObject

        /// <summary>
        /// Both overloads call the same stored procedure; one identifies the SmartObject by Guid
        /// and the other by system name.
        /// </summary>
        public bool CheckSmartObjectExists(Guid soGuid)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[CheckSmartObjectExists]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@SmartObjectGUID", soGuid);
                return cmd.ExecuteScalar<bool>();
            }
        }
        public bool CheckSmartObjectExists(string systemName)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[CheckSmartObjectExists]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@SystemName", systemName);
                return cmd.ExecuteScalar<bool>();
            }
        }

        #endregion SmartObject

        #region ServiceObject

        /// <summary>
        /// Retrieve a dictionary containing service object names indexed by corresponding SmartObject GUIDs
        /// </summary>
        /// <param name="serviceInstanceGuid">ServiceInstanceGuid to be looked up.</param>
        /// <param name="serviceObjectSystemNames">Array containing unique ServiceObject System Names arranged in no particular order (e.g. new[] { "serviceobject1", "serviceobject2" })</param>
        /// <returns>Dictionary containing service object names indexed by corresponding SmartObject GUIDs</returns>
        public Dictionary<Guid, string> GetSmartObjectGuidsByServiceObjectNames(Guid serviceInstanceGuid, string[] serviceObjectSystemNames)
        {
            // Column 0 is read as the SmartObject Guid and column 1 as the service object name;
            // Dictionary.Add throws if the procedure returns the same Guid twice.
            Dictionary<Guid, string> soGuidSONameDictionary = new Dictionary<Guid, string>();

            using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectGuidsByServiceObjectNames]", CommandType.StoredProcedure))
            {
                dacCmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);

                // The names are passed as one string table-valued parameter, so all of them are
                // resolved in a single call.
                using (DataTable serviceObjectSystemNamesTable = CreateServiceObjectSystemNamesTable(serviceObjectSystemNames))
                {
                    dacCmd.Parameters.AddWithValue("@ServiceObjectSystemNames", DbArrayValue.FromTable("[SmartBroker].[StringTableType]", serviceObjectSystemNamesTable));

                    using (IDataReader dataReader = dacCmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            soGuidSONameDictionary.Add((Guid)dataReader[0], (string)dataReader[1]);
                        }
                    }
                }

                return soGuidSONameDictionary;
            }
        }
        #endregion

        #region General

        /// <summary>
        /// Writes the value from GetPasswordFromConfiguration into the document's
        /// serviceauthentication password node. When that node is absent, the document stays as it
        /// was.
        /// </summary>
        public static void DecryptPassword(XDocument xmlDocServiceInstance, string XMLKeyPair, int KeySize)
        {
            string sPassword = GetPasswordFromConfiguration(xmlDocServiceInstance, XMLKeyPair, KeySize);

            XElement serviceConfigNode = xmlDocServiceInstance.XPathSelectElement("//serviceconfig/serviceauthentication/password");
            {
                if (serviceConfigNode != null)
                    serviceConfigNode.Value = sPassword;
            }
        }
        #endregion General

        /// <summary>
        /// Each association is deleted by its own command, and processing stops at the first
        /// exception. The method returns true when every delete succeeded.
        /// </summary>
        public bool DeleteAssociations(IEnumerable<Model.SmartObjectAssociation> associations)
        {
            foreach (Model.SmartObjectAssociation association in associations)
            {
                // Both endpoints' cached association lists are evicted before the delete, so the
                // next lookup for either SmartObject reloads from the database.
                _smartObjectAssociationCollection.Remove(association.SmartObjectGuid);
                _smartObjectAssociationCollection.Remove(association.RefSmartObjectGuid);

                using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[DeleteAssociation]", CommandType.StoredProcedure))
                {
                    dacCmd.Parameters.AddWithValue("@AssociationName", association.AssociationName);
                    dacCmd.Parameters.AddWithValue("@SmartObjectGUID", association.SmartObjectGuid);
                    dacCmd.Parameters.AddWithValue("@RefSmartObjectGUID", association.RefSmartObjectGuid);
                    dacCmd.ExecuteNonQuery();
                }
            }

            return true;
        }

        /// <summary>
        /// An unknown instance returns quietly. The order is: authorize, delete its service
        /// objects, delete the instance row, evict it from the cache, then deregister it from
        /// authorization.
        /// </summary>
        public void DeleteServiceInstance(Guid ServiceInstanceGUID)
        {
            var instance = GetServiceInstanceCompact(ServiceInstanceGUID);
            if (instance == null)
                return;

            // The object name shown for authorization falls back to the Guid text when the
            // instance has no name.
            CheckObjectAuthorization(ServiceInstanceGUID, instance?.Name ?? ServiceInstanceGUID.ToString(), GeneralRights.Delete, "ServiceInstance", true);

            // The service objects go first, before the instance row they belong to is removed.
            DeleteServiceObjects(ServiceInstanceGUID);

            using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[DeleteServiceInstance]", CommandType.StoredProcedure))
            {
                dacCmd.Parameters.AddWithValue("@ServiceInstanceGuid", ServiceInstanceGUID);
                dacCmd.ExecuteNonQuery();
            }

            RemoveServiceInstanceFromCache(ServiceInstanceGUID);
            // Deregistration uses the calling user's identity, so IdentityReference must resolve;
            // that needs the authorization service.
            _authorizationService.DeregisterObject(ServiceInstanceGUID, IdentityReference.ID);
        }

        /// <summary>
        /// Deletes every version, through the ALL sentinel.
        /// </summary>
        public void DeleteServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
        {
            DeleteServiceObject(serviceInstanceGuid, serviceObjectName, ALL);
        }

        public void DeleteServiceObject(Guid serviceInstanceGuid, string serviceObjectName, string version)
        {
            var instance = GetServiceInstanceCompact(serviceInstanceGuid);
            if (instance == null) return;

            // Deleting a service object needs only the Update right on its instance, not Delete.
            // Removing one object counts as changing the instance.
            CheckObjectAuthorization(serviceInstanceGuid, instance?.Name, GeneralRights.Update, "ServiceInstance", true);

            bool versionAll = version == ALL;
            using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[DeleteServiceObject]", CommandType.StoredProcedure))
            {
                dacCmd.Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                dacCmd.Parameters.AddWithValue("@SystemName", serviceObjectName);
                if (!versionAll)
                {
                    dacCmd.Parameters.AddWithValue("@Version", version);
                }
                dacCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Like DeleteServiceInstance, a missing service type returns quietly and the Delete right
        /// is checked before anything is removed.
        /// </summary>
        public void DeleteServiceType(Guid serviceTypeGuid)
        {
            var instance = GetServiceType(serviceTypeGuid);
            if (instance == null)
                return;

            CheckObjectAuthorization(serviceTypeGuid, instance?.Name ?? serviceTypeGuid.ToString(), GeneralRights.Delete, "ServiceType", true);

            using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[DeleteServiceType]", CommandType.StoredProcedure))
            {
                dacCmd.Parameters.AddWithValue("@ServiceTypeGUID", serviceTypeGuid);
                dacCmd.ExecuteNonQuery();
            }

            // The type's instances are evicted together with the type, so the shared instance
            // cache holds no entries pointing at a deleted type.
            RemoveServiceTypeFromCache(serviceTypeGuid);
            RemoveServiceInstanceFromCacheByServiceType(serviceTypeGuid);
            _authorizationService.DeregisterObject(serviceTypeGuid, IdentityReference.ID);
        }

        public void DeleteSmartObject(Guid SmartObjectGUID, long Version)
        {
            using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[DeleteSmartObject]", CommandType.StoredProcedure))
            {
                dacCmd.Parameters.AddWithValue("@SmartObjectGUID", SmartObjectGUID);
                if (Version != -1)
                    dacCmd.Parameters.AddWithValue("@Version", Version);

                dacCmd.ExecuteNonQuery();

                // Association cleanup, through the Guid overload, runs only after the SmartObject
                // delete has succeeded.
                DeleteAssociations(SmartObjectGUID);
            }
        }

        /// <summary>
        /// Both names are turned from wildcard patterns into case-insensitive SQL LIKE patterns
        /// before they are sent.
        /// </summary>
        public IEnumerable<IServiceInstance> FindServiceObjects(string serviceObjectName, string serviceInstanceName)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[FindServiceObjects]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceObjectName", Wildcard.WildcardToSqlLike(serviceObjectName, WildcardOptions.IgnoreCase));
                cmd.Parameters.AddWithValue("@ServiceInstanceName", Wildcard.WildcardToSqlLike(serviceInstanceName, WildcardOptions.IgnoreCase));

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // Rows are grouped by instance name (column 0), and each row adds one service
                    // object with display name from column 1 and system name from column 2. The
                    // grouping uses the default case-sensitive string comparer.
                    Dictionary<string, Model.ServiceInstance> instances = new Dictionary<string, Model.ServiceInstance>();
                    while (reader.Read())
                    {
                        string siName = reader.GetString(0);
                        Model.ServiceInstance instance;
                        if (!instances.TryGetValue(siName, out instance))
                        {
                            instance = new Model.ServiceInstance()
                            {
                                Name = siName
                            };
                            instances[siName] = instance;
                        }

                        // A new instance starts with no list here, so one is created on its first
                        // row and reused for that instance's later rows.
                        List<Model.ServiceObject> soList = (instance.ServiceObjects as List<Model.ServiceObject>);
                        if (soList == null)
                        {
                            soList = new List<Model.ServiceObject>();
                            instance.ServiceObjects = soList;
                        }

                        Model.ServiceObject so = new Model.ServiceObject()
                        {
                            Metadata = new Model.Metadata { DisplayName = reader.GetString(1) },
                            Name = reader.GetString(2)
                        };
                        soList.Add(so);
                    }

                    // Each returned instance holds only its name and the matching service objects,
                    // not a Guid or other fields from the store.
                    return instances.Values;
                }
            }
        }
        #endregion Store methods
    }
}
