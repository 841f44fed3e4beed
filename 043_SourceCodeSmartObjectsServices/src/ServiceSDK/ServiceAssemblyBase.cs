/*
 * Base class for a service assembly. It loads a service instance from XML, runs the first service
 * object's method, and reports the outcome through a shared ServicePackage. Init, InitConfig and
 * InitXml set up state first. SpecialExecute then optionally fills one service object from binary
 * data and copies paging and sort settings onto the package. Next it calls Execute, and
 * PostExecution packs status flags and serialized messages into a byte buffer. DescribeSchema,
 * ToXml and GetConfigSection turn the instance back into XML. Because Execute and SpecialExecute
 * dereference ServicePackage, InitializeServicePackage or the setter must run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Transactions;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK
{
    /// <summary>
    /// Abstract class to be used when creating a ServiceAssembly
    /// </summary>
    public abstract class ServiceAssemblyBase : MarshalByRefObject, IServiceAssembly, IServiceTransaction
    {
        #region Attributes
        
        /// <summary>
        /// The local Service Instance
        /// </summary>
        private ServiceInstance _service;
        
        /// <summary>
        /// The local ServicePackage
        /// </summary>
        private ServicePackage _servicepackage;
        
        /// <summary>
        /// Holds the status of the current execution
        /// </summary>
        private ExecutionInfo _execInfo;
        
        /// <summary>
        /// Index of the Service Object that represents the service method that is currently executing
        /// </summary>
        private int _soIndex;
        
        /// <summary>
        /// Indicates whether the service assembly is being executed via a SQL statement
        /// </summary>
        private bool _isSqlExecute;
        
        /// <summary>
        /// SQL statement for the currently executing list execution method
        /// </summary>
        private SqlExecute _sqlQueryExecute;
        
        /// <summary>
        /// Determined whether there is a bulk insert table on this service assembly
        /// </summary>
        private bool _canBulkInsert;
        
        /// <summary>
        /// Service Instance XML
        /// </summary>
        public string ServiceInstanceXml { get; private set; }
        
        /// <summary>
        /// Service Type XML
        /// </summary>
        public string ServiceTypeXml { get; private set; }
        
        /// <summary>
        /// Service Instance Identifier
        /// </summary>
        public Guid ServiceInstanceGuid { get; private set; }
        
        /// <summary>
        /// A Service Instance Type Identifier
        /// </summary>
        public Guid ServiceTypeGuid { get; private set; }
        
        /// <summary>
        /// Indicates whether the service assembly is being executed via a SQL statement
        /// </summary>
        public bool IsSqlExecute { 
  get { return _isSqlExecute; } 
  set { _isSqlExecute = value; } 
 }
        
        /// <summary>
        /// Determined whether there is a bulk insert table on this service assembly
        /// </summary>
        public bool CanBulkInsert { 
  get { return _canBulkInsert; } 
  set { _canBulkInsert = value; } 
 }
        
        /// <summary>
        /// SQL statement for the currently executing list execution method
        /// </summary>
        public SqlExecute SqlQueryExecute { 
  get { return _sqlQueryExecute; } 
  set { _sqlQueryExecute = value; } 
 }
        
        /// <summary>
        /// The Service Instance
        /// </summary>
        public ServiceInstance Service { 
  // Sets Parent to this on the first read while it is still unset, so an instance assigned through
  // the setter or a constructor gets linked back to its owning assembly.
  get 
  { 
   if (_service != null && _service.Parent == null) 
   { 
    _service.Parent = this; 
   } 
    
   return _service; 
  } 
  set { _service = value; } 
 }
        
        /// <summary>
        /// The Service Package
        /// </summary>
        public ServicePackage ServicePackage { get { return _servicepackage; } set { _servicepackage = value; } }
        
        /// <summary>
        /// Keeps track of the Execution Information
        /// </summary>
        protected ExecutionInfo ExecutionInfo { get { return _execInfo; } set { _execInfo = value; } }
        
        /// <summary>
        /// Indicates that the assembly supports paging.
        /// </summary>
        public bool HandledPaging { get; set; }
        
        /// <summary>
        /// Turns DataTable filtering off
        /// </summary>
        protected internal bool? DisableDataTableFiltering { get; set; }
        
        /// <summary>
        /// Sets the number of records that would be returned if all records where retrieved with no paging
        /// </summary>
        public int TotalRecordCount { get; set; }
        #endregion
        
        #region List of Construcotors
        
        /// <summary>
        /// Delegates to the instance constructor with a fresh ServiceInstance, so Service is
        /// non-null after every constructor.
        /// </summary>
        protected ServiceAssemblyBase() : 
                this(new ServiceInstance())
        {
        }
                
        /// <summary>
        /// Keeps track of the messages to log
        /// </summary>
        public List<LogMessage> MessagesToLog { get; } = new List<LogMessage>();
                
        protected ServiceAssemblyBase(ServiceInstance serviceinstance)
        {
            // A null argument falls back to an empty instance, and the assignment goes through the
            // property so the Parent link is applied on the next read.
            Service = serviceinstance ?? new ServiceInstance();
        }
        
        protected ServiceAssemblyBase(System.Reflection.Assembly assembly) : 
                this(assembly, false)
        {
        }
        
        /// <summary>
        /// The flag is passed unchanged to the ServiceInstance constructor; a null assembly yields
        /// an empty instance instead.
        /// </summary>
        protected ServiceAssemblyBase(System.Reflection.Assembly assembly, bool inhert)
        {
            Service = assembly != null ? new ServiceInstance(assembly, inhert) : new ServiceInstance();
        }
        #endregion
        
        #region Initialize
        /// <summary>
        /// Needs Service to be non-null already, because its runtime type selects the serializer;
        /// every constructor guarantees this.
        /// </summary>
        public void Init(string xmlParam)
        {
            ServiceInstanceXml = xmlParam;
            
            ServiceInstance cachedServiceInstance = null;
            // The cache is keyed by the full XML text, so two calls with identical XML deserialize
            // only once and share the cached object.
            if( !ServiceInstance.Cache.TryGetValue(xmlParam, out cachedServiceInstance) )
            {
                using(var reader = xmlParam.CreateXmlReader(false))
                {
                    // Deserializes with the serializer for Service's actual type, so a derived
                    // ServiceInstance type round-trips as that type.
                    cachedServiceInstance = (ServiceInstance)SerializerCache.Instance.GetSerializer(Service.GetType().TypeHandle).Deserialize(reader);
                }
                // Only the shared cached object is stored here; the copy assigned below keeps
                // later changes from leaking between executions.
                ServiceInstance.Cache.TrySetValue(xmlParam, cachedServiceInstance);
            }
            
            // always assign a copy of the service instance
            Service = cachedServiceInstance.DeepClone(this);
        }
        
        /// <summary>
        /// Replaces only the configuration on the current Service; the 'as' cast leaves it null if
        /// the XML deserializes to another type.
        /// </summary>
        public void InitConfig(string configXml)
        {
            using (var reader = configXml.CreateXmlReader(false))
            {
                var serializer = SerializerCache.Instance.GetSerializer<ServiceConfiguration>();
                Service.ServiceConfiguration = serializer.Deserialize(reader) as ServiceConfiguration;
            }
        }
        
        /// <summary>
        /// Only records the identifiers and raw XML; nothing is parsed here.
        /// </summary>
        public void InitXml(System.Guid serviceInstanceGuid, System.Guid serviceTypeGuid, string serviceInstanceXml, string serviceTypeXml)
        {
            ServiceInstanceGuid = serviceInstanceGuid;
            ServiceTypeGuid = serviceTypeGuid;
            ServiceInstanceXml = serviceInstanceXml;
            ServiceTypeXml = serviceTypeXml;
        }
        #endregion

        /// <summary>
        /// Reads binary data into the service object at the given index, and remembers that index
        /// only after the read returns.
        /// </summary>
        private void PopulateSO(int soIndex, byte[] serviceObjectAx)
        {
            using (var ms = new MemoryStream(serviceObjectAx))
            {
                using (var br = new BinaryReader(ms))
                {
                    Service.ServiceObjects[soIndex].ReadData(br);
                }
            }
            _soIndex = soIndex;
        }
        
        /// <summary>
        /// Copies the paging values onto ServicePackage unchanged; it is only called when the
        /// caller asks for paging.
        /// </summary>
        private void SetupPaging(int pageNumber, int pageSize, int startRecord, int maxRecords,bool includeTotalRecordCount)
        {
            ServicePackage.PageNumber = pageNumber;
            ServicePackage.PageSize = pageSize;
            ServicePackage.StartRecord = startRecord;
            ServicePackage.MaxRecords = maxRecords;
            ServicePackage.IncludeTotalRecordCount = includeTotalRecordCount;
        }

        /// <summary>
        /// Builds the result buffer in a fixed order: IsSuccessful, IsSqlExecute, HandledPaging,
        /// TotalRecordCount, the log XML, then the service messages XML, and a reader must follow
        /// the same order. Each string is length-prefixed by BinaryWriter, and an empty string
        /// stands for "none".
        /// </summary>
        private byte[] PostExecution()
        {
            using (var ms = new MemoryStream())
            {
                // Any bulk input table is cleared before the result is written, so input rows are
                // not kept on the package after execution.
                if (ServicePackage.HasBulkInputTable)
                {
                    ServicePackage.ClearInputTable();
                }

                using (var bw = new BinaryWriter(ms))
                {
                    bw.Write(ServicePackage.IsSuccessful);
                    bw.Write(IsSqlExecute);
                    bw.Write(HandledPaging);
                    bw.Write(TotalRecordCount);

                    var strLogEntries = string.Empty;
                    // With no log messages, an empty string is still written, which keeps the
                    // field layout the same.
                    if (MessagesToLog != null && MessagesToLog.Any())
                    {
                        using (var sw = new StringWriter())
                        {
                            var serializer = SerializerCache.Instance.GetSerializer<LogMessage[]>();
                            serializer.Serialize(sw, MessagesToLog.ToArray());
                            strLogEntries = sw.ToString();
                        }
                    }
                    bw.Write(strLogEntries);

                    // Service message
                    var strMessages = string.Empty;
                    if (ServicePackage.ServiceMessages.Any())
                    {
                        using (var sw = new StringWriter())
                        {
                            var serializer = SerializerCache.Instance.GetSerializer<ServiceMessages>();
                            serializer.Serialize(sw, ServicePackage.ServiceMessages);
                            strMessages = sw.ToString();
                        }
                    }
                    bw.Write(strMessages);
                }

                // GetBuffer returns the stream's internal array, whose length can exceed the bytes
                // written, so readers depend on the field order rather than the array length.
                return ms.GetBuffer();
            }
        }

        /// <summary>
        /// Extends the service instance
        /// </summary>
        public abstract void Extend();

        /// <summary>
        /// Loads the instance from XML before the derived class extends it.
        /// </summary>
        public virtual void Extend(string xmlParam)
        {
            Init(xmlParam);
            Extend();
        }


        /// <summary>
        /// Only acts when the metadata carries an "objtype" property. The type is looked up in the
        /// derived class's assembly and built with its public parameterless constructor, and
        /// property values are copied onto it. A null return tells Execute to invoke the service
        /// object without a target.
        /// </summary>
        protected virtual object ToObject(ServiceObject serviceobj)
        {
            if (serviceobj.MetaData.ServiceProperties.Contains("objtype"))
            {
                object obj = GetType().Assembly.GetType((string)serviceobj.MetaData.ServiceProperties["objtype"]).GetConstructor(System.Type.EmptyTypes).Invoke(null);
                serviceobj.Properties.SetObjectProperties(obj);

                // The configuration is injected only if the type has a property with this name,
                // matched case-insensitively, whose type is exactly ServiceConfiguration.
                System.Reflection.PropertyInfo serviceConfigProperty = obj.GetType().GetProperty(ServiceLookupResource.ServiceConfiguration, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty);
                if (serviceConfigProperty != null && serviceConfigProperty.PropertyType == typeof(ServiceConfiguration)) 
                {
                    serviceConfigProperty.SetValue(obj, Service.ServiceConfiguration, null);
                }

                // The same rule applies to the service object: it is injected only into a property
                // declared exactly as ServiceObject.
                System.Reflection.PropertyInfo serviceObjProperty = obj.GetType().GetProperty(ServiceLookupResource.ServiceObject, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty);
                if (serviceObjProperty != null && serviceObjProperty.PropertyType == typeof(ServiceObject))
                {
                    serviceObjProperty.SetValue(obj, serviceobj, null);
                }
                return obj;
            }
            return null;
        }
        
        public virtual void Execute(string xmlParam)
        {
            Init(xmlParam);
            Execute();
        }
        
        /// <summary>
        /// A buffer comes back only when a service object buffer was supplied. With a null input
        /// buffer, Execute runs on the service objects already present and the method returns null.
        /// Without doPaging, whatever paging values the package already holds stay in place.
        /// </summary>
        internal byte[] SpecialExecute(int indexOfSO, byte[] serviceObjectBufferIn, bool doPaging, int pageNumber, int pageSize, int startRecord, int maxRecords, bool includeTotalRecordCount, Dictionary<string,string> orderBy)
        {
            bool soPopulated = false;
            if (serviceObjectBufferIn != null)
            {
                PopulateSO(indexOfSO, serviceObjectBufferIn);
                soPopulated = true;
            }
            if (doPaging)
            {
                SetupPaging(pageNumber, pageSize, startRecord, maxRecords, includeTotalRecordCount);
            }

            // Fill orderBy dictionary into servicePackage object
            ServicePackage.OrderBy = (orderBy != null) ? orderBy: new Dictionary<string,string>();

            Execute();

            if (soPopulated)
            {
                return PostExecution();
            }
            return null;
        }
                        
        /// <summary>
        /// Creates a new ExecutionInfo on every call and invokes only the first service object, if
        /// there is one. An exception does not escape; it is handed to ExecutionInfo, which skips
        /// Stop. The success flag is then copied to ServicePackage, and a failure adds an error
        /// message with the exception and stack trace.
        /// </summary>
        public virtual void Execute()
        {
            ExecutionInfo = new ExecutionInfo();
            try
            {
                ExecutionInfo.Start();
                using (var e = Service.ServiceObjects.GetEnumerator())
                {
                    if (e.MoveNext())
                    {
                        object obj = ToObject(e.Current);
                        if (obj != null) 
                        {
                            e.Current.Invoke(obj);
                        }
                        else 
                        {
                            e.Current.Invoke();
                        }
                    }
                }
                ExecutionInfo.Stop();
            }
            catch (Exception ex)
            {
                ExecutionInfo.HandelException(ex);
            }

            ServicePackage.IsSuccessful = ExecutionInfo.IsSuccessfull;
            if (!ServicePackage.IsSuccessful) 
            {
                ServicePackage.ServiceMessages.Add(ExecutionInfo.Exception, MessageSeverity.Error, ExecutionInfo.ExceptionStackTrace);
            }
        }
        
        /// <summary>
        /// Loads the configuration first so that Initialize can use it when building the schema.
        /// </summary>
        public virtual string DescribeSchema(string configXml)
        {
            InitConfig(configXml);
            return DescribeSchema();
        }
                
        /// <summary>
        /// Service.Initialize runs before serialization, so the returned XML reflects the
        /// initialized objects.
        /// </summary>
        public virtual string DescribeSchema()
        {
            Service.Initialize();
            return ToXml();
        }
        
        /// <summary>
        /// Swaps in the deserialized service objects for the existing collection, then describes
        /// the schema from them.
        /// </summary>
        public virtual string DescribeSchema(string serviceObjects, string configXml)
        {
            InitConfig(configXml);

            using (var strReader = new StringReader(serviceObjects))
            {
                var serializer = SerializerCache.Instance.GetSerializer<ServiceObjects>();
                Service.ServiceObjects = (ServiceObjects)serializer.Deserialize(strReader);
            }
            return DescribeSchema();
        }
        
        /// <summary>
        /// Serializes the whole instance into an XDocument and returns only the element matched by
        /// the resource XPath, unformatted. If nothing matches, the result is null.
        /// </summary>
        public string ToXml()
        {
            var xdoc = new XDocument();
            using (var writer = xdoc.CreateWriter())
            {
                var serializer = SerializerCache.Instance.GetSerializer<ServiceInstance>();
                serializer.Serialize(writer, Service);
            }
            
            var element = xdoc.XPathSelectElement(ServiceLookupResource.ServiceInstance);
            return element?.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Works the same way as ToXml but serializes only the configuration; a missing element
        /// yields null.
        /// </summary>
        public virtual string GetConfigSection()
        {
            var xdoc = new XDocument();
            using (var writer = xdoc.CreateWriter())
            {
                var serializer = SerializerCache.Instance.GetSerializer<ServiceConfiguration>();
                serializer.Serialize(writer, Service.ServiceConfiguration);
            }

            var element = xdoc.XPathSelectElement(ServiceLookupResource.ServiceConfig);
            return element?.ToString(SaveOptions.DisableFormatting);
        }
        
        #region IServiceTransaction
        /// <summary>
        /// The transaction callbacks do nothing by default. Prepare is the exception: it votes
        /// prepared straight away, so the enlistment never blocks a commit unless a derived class
        /// overrides it.
        /// </summary>
        public virtual void Commit(Enlistment enlistment)
        {
        }

        public virtual void InDoubt(Enlistment enlistment)
        {
        }

        public virtual void Prepare(PreparingEnlistment preparingEnlistment)
        {
            preparingEnlistment.Prepared();
        }

        public virtual void Rollback(Enlistment enlistment)
        {
        }
        #endregion IServiceTransaction

        /// <summary>
        /// The result table is cleared only for list executions, while the service objects are
        /// cleared whenever they exist. This lets a later call start from an empty collection.
        /// </summary>
        public void CleanupAfterExecution(bool isList)
        {
            if (ServicePackage != null && ServicePackage.ResultTable != null && isList)
            {
                ServicePackage.ResultTable.Clear();
            }

            if (Service != null && Service.ServiceObjects != null)
            {
                Service.ServiceObjects.Clear();
            }
        }

        /// <summary>
        /// Initializes a new ServicePackage
        /// </summary>
        public void InitializeServicePackage()
        {
            // Replaces any previous package, which drops its paging, sort order, messages and
            // results.
            _servicepackage = new ServicePackage();
        }

        public static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var servicetype = typeof(ServiceAssemblyBase);
            String assemblyname = args.Name.Split(',').FirstOrDefault();

            foreach (var referencedAssembly in servicetype.Assembly.GetReferencedAssemblies())
            {
                if (referencedAssembly.Name != assemblyname)
                {
                    continue;
                }

                // Location is the DLL's file path, so its Parent is the folder that contains the
                // SDK assembly.
                DirectoryInfo directory = new DirectoryInfo(servicetype.Assembly.Location);

                var path = System.IO.Path.Combine(directory.Parent.FullName, referencedAssembly.Name + ".dll");
                if (File.Exists(path))
                {
                    return Assembly.LoadFrom(path);
                }
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == assemblyname)
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Initialize the service point manager
        /// </summary>
        /// <param name="checkCertificateRevocationList">Revocation List flag</param>
        /// <param name="expect100Continue">100 continue flag</param>
        /// <param name="maxServicePointIdleTime">maximum service point's idle time</param>
        /// <param name="maxServicePoints">maximum service point</param>
        /// <param name="securityProtocol">SSL protocol</param>
        /// <param name="useNagleAlgorithm">Nagle algorithm flag</param>
        public void InitializeServicePointManager(bool checkCertificateRevocationList, bool expect100Continue, int maxServicePointIdleTime, int maxServicePoints,
                                                    SecurityProtocolType securityProtocol, bool useNagleAlgorithm)
        {
            // These are static ServicePointManager settings, so they apply to every outgoing
            // connection in the application domain, not just this assembly.
            ServicePointManager.CheckCertificateRevocationList = checkCertificateRevocationList;
            ServicePointManager.Expect100Continue = expect100Continue;
            ServicePointManager.MaxServicePointIdleTime = maxServicePointIdleTime;
            ServicePointManager.MaxServicePoints = maxServicePoints;
            ServicePointManager.SecurityProtocol = securityProtocol;
            ServicePointManager.UseNagleAlgorithm = useNagleAlgorithm;
        }
    }
}
