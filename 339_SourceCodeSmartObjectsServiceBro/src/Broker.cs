using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// Runs SmartObject methods on their service brokers. Each execution block of a broker package
    /// names a service type assembly and class (from the service type registration); the broker
    /// loads that class, a ServiceAssemblyBase, hands it the service instance definition and the
    /// block's input values, executes it and gathers its results, messages and paging for the
    /// result reader. It also describes service instances, loads their configuration sections and
    /// extends them.
    /// </summary>
    public class Broker
    {
        private static readonly Dictionary<Guid, AppDomain> _domains = new Dictionary<Guid, AppDomain>();
        private static readonly global::ServiceBroker.Latch<Guid> _domainLatch = new global::ServiceBroker.Latch<Guid>();
        private static string _serviceBrokerPath;

        private readonly IServiceMarshalling _serviceMarshalling;
        private readonly IServerMarshaling _serverMarshaling;
        private readonly Dictionary<string, Credential> _credentials = new Dictionary<string, Credential>(StringComparer.OrdinalIgnoreCase);
        private BrokerPackageCollection _brokerPackages = new BrokerPackageCollection();
        private ISmartObjectLogger _smoLogger;

        static Broker()
        {
            // Service brokers find the SDK's own references beside the SDK.
            AppDomain.CurrentDomain.AssemblyResolve += ServiceAssemblyBase.AssemblyResolve;
        }

        public Broker(Store store, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            Store = store;
            _serviceMarshalling = serviceMarshalling;
            _serverMarshaling = serverMarshaling;
        }

        #region Properties

        public Store Store { get; }

        public string SessionCookie { get; set; }

        public Guid ThreadGuid { get; set; }

        /// <summary>
        /// The brokerpackage/result document of the last execution: successful, and the messages
        /// and exceptions of each service instance.
        /// </summary>
        public XmlDocument ReturnSmartObjectDoc { get; set; }

        /// <summary>
        /// Setting the packages loads their execution blocks and lists, in Credentials, one empty
        /// credential for each security provider whose service instances need the caller's own
        /// credentials; the caller fills them in before Execute.
        /// </summary>
        internal BrokerPackageCollection BrokerPackages
        {
            get { return _brokerPackages; }
            set
            {
                _brokerPackages = value ?? new BrokerPackageCollection();
                _credentials.Clear();
                foreach (BrokerPackage package in _brokerPackages)
                {
                    package.Init();
                    foreach (ExecutionBlock block in package.ExecutionBlocks)
                    {
                        if (block.GetAuthorisationRequired() && !string.IsNullOrEmpty(block.SecurityProvider) && !_credentials.ContainsKey(block.SecurityProvider))
                            _credentials.Add(block.SecurityProvider, new Credential { Provider = block.SecurityProvider, ServiceInstance = block.ServiceInstanceGuid });
                    }
                }
            }
        }

        public DacParameterCollection ParameterList { get; set; }

        public Dictionary<string, Credential> Credentials => _credentials;

        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public int StartRecord { get; set; }

        public int MaxRecords { get; set; }

        public bool IncludeTotalRecordCount { get; set; }

        public bool OmitRecordsAffected { get; set; }

        internal bool IsList { get; private set; }

        public ISmartObjectLogger SmoLogger => _smoLogger ?? (_smoLogger = new SmartObjectLogger(this));

        internal Guid EnvironmentGuid => _serviceMarshalling?.GetLoadBalancedServerManagerContext()?.Environment?.Guid ?? Guid.Empty;

        internal int CurrentServerId => _serviceMarshalling?.GetLoadBalancedServerManagerContext()?.CurrentServerId ?? 0;

        /// <summary>
        /// The owner of the registered session, else of the current one.
        /// </summary>
        internal string SessionUser => string.IsNullOrEmpty(SessionCookie)
            ? _serverMarshaling?.GetSessionManagerContext()?.CurrentSessionOwner?.FQN
            : _serverMarshaling?.GetSecurityManagerContext()?.GetSessionPrimaryCredentials(SessionCookie)?.FullyQualifiedName?.FQN;

        #endregion

        #region Execute

        /// <summary>
        /// Executes every package (loaded when BrokerPackages was set) and returns the reader over
        /// their results; the result document is left in ReturnSmartObjectDoc.
        /// </summary>
        public SmartObjectResultReader Execute(DacSettings dacSettings, bool isList, DataTable bulkInsertTable)
        {
            IsList = isList;
            var doc = CreateResultDocument();
            var batchScope = _brokerPackages.Count > 1 ? SmoLogger.SmartObjectBatchStart(_brokerPackages.Count) : null;
            SmartObjectResultReader reader = null;
            bool successful = true;
            foreach (BrokerPackage package in _brokerPackages)
            {
                var scope = SmoLogger.ExecuteSmartObjectStart(package.Guid, package.Name, package.Method.Name, package.Method.Type.ToString(), package.ExecuteSmartObject.IsCustomSmartObject);
                if (reader == null)
                {
                    reader = new SmartObjectResultReader(dacSettings, package, PageNumber, PageSize, StartRecord, MaxRecords, ParameterList, this)
                    {
                        LoggerScope = scope,
                        BatchLoggerScope = batchScope,
                        DirectExecutionParameters = _brokerPackages.DirectExecutionParameters
                    };
                }

                if (bulkInsertTable == null || CanBulkInsert(package))
                {
                    var result = ExecutePackage(package, bulkInsertTable, doc);
                    reader.SOResultCollection.Add(result);
                    successful &= result.Status;
                    continue;
                }

                // Services that take no input table run once a row, with the row's values as the
                // SmartObject properties.
                foreach (DataRow row in bulkInsertTable.Rows)
                {
                    var clone = package.CloneForInputTable();
                    foreach (DataColumn column in bulkInsertTable.Columns)
                    {
                        if (clone.Properties.Contains(column.ColumnName))
                            clone.Properties[column.ColumnName].Value = row[column] is DBNull ? null : row[column];
                    }
                    var result = ExecutePackage(clone, null, doc);
                    reader.SOResultCollection.Add(result);
                    successful &= result.Status;
                }
            }

            SetSuccessful(doc, successful);
            ReturnSmartObjectDoc = doc;
            if (reader != null)
            {
                reader.Status = successful;
                reader.Activate();
            }
            return reader;
        }

        private static bool CanBulkInsert(BrokerPackage package)
        {
            return package.ExecutionBlocks.All(block => LoadService(Guid.Empty, GetServiceFile(block), block.ServiceClassName).CanBulkInsert);
        }

        /// <summary>
        /// The block's assembly file; a copied block reads it, with its class, from the service type.
        /// </summary>
        private static string GetServiceFile(ExecutionBlock block)
        {
            if (string.IsNullOrEmpty(block.ServiceFilePath))
            {
                var assembly = block.ServiceTypeDefinition.SelectSingleNode("servicetype/config/assembly");
                block.ServiceFilePath = assembly.Attributes["path"].Value;
                block.ServiceClassName = assembly.Attributes["class"].Value;
            }
            return block.ServiceFilePath;
        }

        /// <summary>
        /// Runs the package's execution blocks in order. A failed block stops the rest when the
        /// method's transaction is Stop; Rollback runs the blocks in one transaction that the
        /// services enlist in, completed only when every block succeeded.
        /// </summary>
        internal SmartObjectResult ExecutePackage(BrokerPackage package, DataTable bulkInsertTable, XmlDocument resultDocument)
        {
            var result = new SmartObjectResult(package) { ResultName = package.ResultName, FilterXML = package.Method.Filter, Status = true };
            var transaction = package.Method.TransactionType;
            using (var scope = transaction == TransactionType.Rollback ? new TransactionScope() : null)
            {
                foreach (ExecutionBlock block in package.ExecutionBlocks)
                {
                    var serviceResult = ExecuteBlock(package, block, bulkInsertTable, resultDocument);
                    if (serviceResult == null)
                    {
                        result.Status = false;
                        if (transaction != TransactionType.Continue)
                            break;
                        continue;
                    }
                    result.SmartObjectServiceResults.Add(serviceResult);
                    result.ServiceHandledPaging = serviceResult.ServiceHandledPaging;
                    result.ServiceTotalRecords = serviceResult.ServiceTotalRecords;
                }

                if (result.Status)
                    scope?.Complete();
            }

            if (result.Status && !string.IsNullOrEmpty(package.Method.Joindetails))
                result.BuildServiceSQL(package.Method.Joindetails);
            return result;
        }

        /// <summary>
        /// Loads the block's service class, gives it the service object with the block's inputs and
        /// runs the method through SpecialExecute. Returns null, with the messages or the exception
        /// written to the result document, when the service did not succeed.
        /// </summary>
        private SmartObjectServiceResult ExecuteBlock(BrokerPackage package, ExecutionBlock block, DataTable bulkInsertTable, XmlDocument resultDocument)
        {
            var scope = SmoLogger.ExecuteServiceObjectStart(block.ServiceObjectName, block.ServiceInstanceType, block.ServiceObjectMethod, block.ServiceInstanceName, block.ServiceClassName);
            try
            {
                string definition = block.ServiceDefinitionAsString;
                var serviceObject = ReadServiceInstance(definition).ServiceObjects[0];
                var method = serviceObject.Methods[0];
                SetInputs(package, block, serviceObject, method);

                var service = LoadService(Guid.Empty, GetServiceFile(block), block.ServiceClassName);
                // A broker that is a hostable type reaches the host's services through the contexts
                // the runtime hands the broker.
                if (_serviceMarshalling != null && service is IHostableType hostable)
                    hostable.Init(_serviceMarshalling, _serverMarshaling);
                service.Init(definition);
                service.InitializeServicePackage();
                if (bulkInsertTable != null)
                    service.ServicePackage.SetBulkInputTable(bulkInsertTable);
                SetCredentials(service, block);
                Transaction.Current?.EnlistVolatile(service, EnlistmentOptions.None);

                byte[] buffer;
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                        serviceObject.WriteData(writer);
                    buffer = stream.ToArray();
                }

                byte[] output = service.SpecialExecute(0, buffer, IsList, PageNumber, PageSize, StartRecord, MaxRecords, IncludeTotalRecordCount, MapOrderBy(package, block));
                using (var reader = new BinaryReader(new MemoryStream(output)))
                {
                    bool successful = reader.ReadBoolean();
                    bool isSqlExecute = reader.ReadBoolean();
                    bool handledPaging = reader.ReadBoolean();
                    int totalRecordCount = reader.ReadInt32();
                    reader.ReadString(); // the service's log entries
                    string messages = reader.ReadString();
                    AddMessages(resultDocument, block, messages);

                    var resultTable = service.ServicePackage.ResultTable;
                    var serviceResult = new SmartObjectServiceResult(block.ExecutionBlockNo, serviceObject, method, resultTable?.Copy())
                    {
                        ServiceHandledPaging = handledPaging,
                        ServiceTotalRecords = totalRecordCount
                    };
                    if (isSqlExecute)
                        serviceResult.SetSqlExecute(service.SqlQueryExecute);
                    else if (IsList)
                        serviceResult.BuildSelectQuery();
                    service.CleanupAfterExecution(IsList);

                    SmoLogger.ExecuteServiceObjectStop(scope, serviceResult.ReturnProperties.Count, resultTable?.Rows.Count ?? 0);
                    return successful ? serviceResult : null;
                }
            }
            catch (Exception ex)
            {
                AddException(resultDocument, block.ServiceInstanceName, block.ServiceInstanceGuid, ex);
                SmoLogger.ExecuteServiceObjectStop(scope, 0, 0);
                return null;
            }
        }

        /// <summary>
        /// Each service property and method parameter of the block takes the value of its first
        /// mapping that has one: a SmartObject property or parameter of the package, or the
        /// mapping's own value.
        /// </summary>
        private static void SetInputs(BrokerPackage package, ExecutionBlock block, ServiceObject serviceObject, Method method)
        {
            foreach (ExecutionBlockProperty property in block.Properties)
            {
                object value = GetInputValue(package, property.Mappings);
                if (value != null && serviceObject.Properties.IndexOf(property.Name) != -1)
                    serviceObject.Properties[property.Name].Value = value;
            }

            foreach (ExecutionBlockParameter parameter in block.Parameters)
            {
                object value = GetInputValue(package, parameter.Mappings);
                if (value != null && method.MethodParameters.IndexOf(parameter.Name) != -1)
                    method.MethodParameters[parameter.Name].Value = value;
            }

            if (!string.IsNullOrEmpty(package.Method.Filter))
                method.Filter = package.GetServiceFilter();
        }

        private static object GetInputValue(BrokerPackage package, MappingCollection mappings)
        {
            foreach (Mapping mapping in mappings)
            {
                switch (mapping.Type)
                {
                    case MappingType.property:
                        if (mapping.Name != null && package.Properties.Contains(mapping.Name) && package.Properties[mapping.Name].Value != null)
                            return package.Properties[mapping.Name].Value;
                        break;
                    case MappingType.parameter:
                        if (mapping.Name != null && package.Method.Parameters.Contains(mapping.Name) && package.Method.Parameters[mapping.Name].Value != null)
                            return package.Method.Parameters[mapping.Name].Value;
                        break;
                    default:
                        if (mapping.Value != null)
                            return mapping.Value;
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// The SmartObject method's sort order, named by the service properties its properties map from.
        /// </summary>
        private static Dictionary<string, string> MapOrderBy(BrokerPackage package, ExecutionBlock block)
        {
            var orderBy = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in package.Method.OrderBy)
            {
                var property = block.Properties.FirstOrDefault(p => p.Mappings.Any(m => m.Type == MappingType.property && string.Equals(m.Name, pair.Key, StringComparison.OrdinalIgnoreCase)));
                if (property != null && !orderBy.ContainsKey(property.Name))
                    orderBy.Add(property.Name, pair.Value);
            }
            return orderBy;
        }

        /// <summary>
        /// A service instance that asks for the caller's credentials gets the ones filled in for its
        /// security provider.
        /// </summary>
        private void SetCredentials(ServiceAssemblyBase service, ExecutionBlock block)
        {
            Credential credential;
            if (string.IsNullOrEmpty(block.SecurityProvider) || !_credentials.TryGetValue(block.SecurityProvider, out credential))
                return;

            var authentication = service.Service.ServiceConfiguration?.ServiceAuthentication;
            if (authentication == null)
                return;
            authentication.UserName = credential.User;
            authentication.Password = credential.Password;
            authentication.Extra = credential.Extra;
        }

        /// <summary>
        /// Gives the name of a temp table that the SQL text does not use yet.
        /// </summary>
        internal string GetTempTableName(string sql)
        {
            string name;
            do
            {
                name = string.Format("#__TempTable_{0:N}", Guid.NewGuid());
            }
            while (sql != null && sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            return name;
        }

        #endregion

        #region Describe, configuration and extend

        /// <summary>
        /// Loads the service class in the application domain named by the Guid, which UnloadDomain
        /// unloads again, and returns its configuration section.
        /// </summary>
        public string LoadServiceInstanceConfig(Guid domain, string fileName, string className)
        {
            return Hosted(LoadService(domain, fileName, className)).GetConfigSection();
        }

        public void UnloadDomain(Guid domain)
        {
            AppDomain appDomain;
            lock (_domains)
            {
                if (!_domains.TryGetValue(domain, out appDomain))
                    return;
                _domains.Remove(domain);
            }
            AppDomain.Unload(appDomain);
        }

        /// <summary>
        /// Describes a service instance of the service class with the given configuration and
        /// returns its serviceinstance XML under the given identity.
        /// </summary>
        public string GetServiceInstanceSchemaDoc(string fileName, string className, string completedConfig, string xmlKeyPair, int keySize, Guid serviceInstanceGuid, string serviceInstanceName, string serviceInstanceDisplayName, string serviceInstanceDescription)
        {
            var service = Hosted(LoadService(Guid.Empty, fileName, className));
            service.InitializeServicePackage();
            // The instance is described under its own name; a service with no name yet only names itself.
            service.Service.Name = serviceInstanceName;
            // A service that publishes its schema through its service instance returns none.
            string schema = service.DescribeSchema(DecryptConfig(completedConfig, xmlKeyPair, keySize)) ?? service.ToXml();
            return SetIdentity(schema, serviceInstanceGuid, serviceInstanceName, serviceInstanceDisplayName, serviceInstanceDescription);
        }

        public bool RefreshServiceInstance(Guid serviceInstanceGuid)
        {
            return Refresh(serviceInstanceGuid, null, null, null, 0);
        }

        public bool RefreshServiceInstance(Guid serviceInstanceGuid, string serviceInstanceConfig, string xmlKeyPair, int keySize)
        {
            return Refresh(serviceInstanceGuid, serviceInstanceConfig, null, xmlKeyPair, keySize);
        }

        public bool RefreshServiceInstanceObjects(Guid serviceInstanceGuid, string serviceObjects, string xmlKeyPair, int keySize)
        {
            return Refresh(serviceInstanceGuid, null, serviceObjects, xmlKeyPair, keySize);
        }

        /// <summary>
        /// Describes the stored service instance again, with a new configuration or with the given
        /// service objects, and stores the new definition.
        /// </summary>
        private bool Refresh(Guid serviceInstanceGuid, string serviceInstanceConfig, string serviceObjects, string xmlKeyPair, int keySize)
        {
            var instance = Store.GetServiceInstanceConfig(serviceInstanceGuid);
            if (instance == null)
                throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSvcDefInStore, serviceInstanceGuid, null, null));
            var serviceType = Store.GetServiceType(instance.ServiceTypeGuid);
            if (serviceType == null)
                throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSvcTypeDefInStore, instance.Name));

            var stored = XElement.Parse(instance.ToXml());
            string config = serviceInstanceConfig ?? stored.Element("serviceconfig")?.ToString(SaveOptions.DisableFormatting);
            config = DecryptConfig(config, xmlKeyPair, keySize);

            var service = LoadService(Guid.Empty, serviceType.AssemblyLocation, serviceType.TypeFullName);
            service.InitializeServicePackage();
            service.Service.Name = instance.Name;
            string schema = (serviceObjects == null ? service.DescribeSchema(config) : service.DescribeSchema(serviceObjects, config)) ?? service.ToXml();
            var metadata = stored.Element("metadata")?.Element("display");
            schema = SetIdentity(schema, serviceInstanceGuid, instance.Name, (string)metadata?.Element("displayname"), (string)metadata?.Element("description"));
            Store.RefreshServiceInstance(serviceInstanceGuid, schema);
            return true;
        }

        /// <summary>
        /// Extends a service instance with the objectdata of the package (a serviceinstance with a
        /// serviceextend element) and returns the brokerpackage result XML.
        /// </summary>
        public string Extend(XmlDocument extendPackage)
        {
            var doc = CreateResultDocument();
            var root = extendPackage.DocumentElement;
            var serviceInstanceGuid = new Guid(root.GetAttribute("guid"));
            string serviceInstanceName = root.GetAttribute("name");
            bool successful = true;
            try
            {
                string typeXml = Store.GetServiceTypeForInstance(serviceInstanceGuid);
                if (string.IsNullOrEmpty(typeXml))
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSvcTypeDefInStore, serviceInstanceName));
                string instanceXml = Store.GetServiceInstanceForExecute(serviceInstanceGuid);
                if (string.IsNullOrEmpty(instanceXml))
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSvcDefInStore, serviceInstanceName, null, null));

                var assembly = XElement.Parse(typeXml).Element("config").Element("assembly");
                var service = LoadService(Guid.Empty, (string)assembly.Attribute("path"), (string)assembly.Attribute("class"));
                service.InitializeServicePackage();
                service.Extend(WithExtend(XElement.Parse(instanceXml), root));

                foreach (ServiceMessage message in service.ServicePackage.ServiceMessages)
                {
                    AddMessage(doc, serviceInstanceName, serviceInstanceGuid, message);
                    successful &= message.MessageSeverity != Services.ServiceSDK.Types.MessageSeverity.Error;
                }
            }
            catch (Exception ex)
            {
                AddException(doc, serviceInstanceName, serviceInstanceGuid, ex);
                successful = false;
            }
            SetSuccessful(doc, successful);
            return doc.OuterXml;
        }

        /// <summary>
        /// The instance definition with the package's serviceextend in place of its own, where the
        /// SDK reads it: after metadata, serviceobject and servicefolder.
        /// </summary>
        private static string WithExtend(XElement instance, XmlElement package)
        {
            instance.Element("serviceextend")?.Remove();
            var extend = XElement.Parse(package["serviceextend"].OuterXml);
            var before = instance.Elements().LastOrDefault(e => e.Name == "metadata" || e.Name == "serviceobject" || e.Name == "servicefolder");
            if (before != null)
                before.AddAfterSelf(extend);
            else
                instance.AddFirst(extend);
            return instance.ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Loading

        /// <summary>
        /// Creates the service class from its assembly: in the current application domain for an
        /// empty Guid, else in the domain kept under that Guid, created on first use.
        /// </summary>
        private static ServiceAssemblyBase LoadService(Guid domain, string fileName, string className)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new Exception(BrokerResource.ErrorServiceInstanceFilenameNotSpecified);

            string path = GetServiceAssemblyPath(fileName);
            object instance = domain == Guid.Empty
                ? Activator.CreateInstanceFrom(path, className).Unwrap()
                : GetDomain(domain).CreateInstanceFromAndUnwrap(path, className);

            var service = instance as ServiceAssemblyBase;
            if (service == null)
                throw new Exception(BrokerResource.ErrorServiceInterface);
            return service;
        }

        /// <summary>
        /// A broker that is a hostable type reaches the host's services through the contexts the
        /// runtime hands the broker, for its configuration section and description as for execution.
        /// </summary>
        private ServiceAssemblyBase Hosted(ServiceAssemblyBase service)
        {
            if (_serviceMarshalling != null && service is IHostableType hostable)
                hostable.Init(_serviceMarshalling, _serverMarshaling);
            return service;
        }

        private static AppDomain GetDomain(Guid domain)
        {
            using (_domainLatch.Acquire(domain))
            {
                AppDomain appDomain;
                lock (_domains)
                {
                    if (_domains.TryGetValue(domain, out appDomain))
                        return appDomain;
                }

                var current = AppDomain.CurrentDomain.SetupInformation;
                appDomain = AppDomain.CreateDomain(domain.ToString(), null, new AppDomainSetup { ApplicationBase = current.ApplicationBase, ConfigurationFile = current.ConfigurationFile });
                lock (_domains)
                    _domains.Add(domain, appDomain);
                return appDomain;
            }
        }

        /// <summary>
        /// A relative file name is found under the configured service broker path.
        /// </summary>
        private static string GetServiceAssemblyPath(string fileName)
        {
            if (_serviceBrokerPath == null)
            {
                string path = null;
                try
                {
                    path = Configuration.ConfigurationManager.SmartObjectsRuntimeConfiguration.ServiceBrokerPath;
                }
                catch
                {
                }
                _serviceBrokerPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            }
            return Path.GetFullPath(Path.Combine(_serviceBrokerPath, fileName));
        }

        /// <summary>
        /// Reads the configuration again on next use.
        /// </summary>
        public static void RefreshSection()
        {
            _serviceBrokerPath = null;
        }

        private static ServiceInstance ReadServiceInstance(string definition)
        {
            using (var reader = new StringReader(definition))
                return (ServiceInstance)SerializerCache.Instance.GetSerializer<ServiceInstance>().Deserialize(reader);
        }

        /// <summary>
        /// The configuration with its service authentication password decrypted by the server's
        /// key pair; unchanged without a key pair.
        /// </summary>
        private static string DecryptConfig(string config, string xmlKeyPair, int keySize)
        {
            if (string.IsNullOrEmpty(config) || string.IsNullOrEmpty(xmlKeyPair))
                return config;

            var doc = XDocument.Parse(config);
            var password = doc.Descendants("serviceauthentication").Elements("password").FirstOrDefault();
            if (password == null || string.IsNullOrEmpty(password.Value))
                return config;
            password.SetValue(Store.GetPasswordFromConfiguration(doc, xmlKeyPair, keySize));
            return doc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Puts the service instance's guid, name, display name and description on a described
        /// serviceinstance XML.
        /// </summary>
        private static string SetIdentity(string schema, Guid guid, string name, string displayName, string description)
        {
            var instance = XElement.Parse(schema);
            instance.SetAttributeValue("guid", guid);
            if (!string.IsNullOrEmpty(name))
                instance.SetAttributeValue("name", name);

            var metadata = instance.Element("metadata");
            if (metadata == null)
                instance.AddFirst(metadata = new XElement("metadata"));
            var display = metadata.Element("display");
            if (display == null)
                metadata.AddFirst(display = new XElement("display"));
            if (displayName != null)
                display.SetElementValue("displayname", displayName);
            if (description != null)
                display.SetElementValue("description", description);
            return instance.ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Result document

        private static XmlDocument CreateResultDocument()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<brokerpackage><result successful=\"true\"><serviceinstances/></result></brokerpackage>");
            return doc;
        }

        private static void SetSuccessful(XmlDocument doc, bool successful)
        {
            ((XmlElement)doc.SelectSingleNode("brokerpackage/result")).SetAttribute("successful", successful ? "true" : "false");
        }

        private static XmlElement GetServiceInstanceNode(XmlDocument doc, string name, Guid guid)
        {
            var instances = doc.SelectSingleNode("brokerpackage/result/serviceinstances");
            foreach (XmlElement node in instances.ChildNodes)
            {
                if (node.GetAttribute("guid") == guid.ToString())
                    return node;
            }
            var element = doc.CreateElement("serviceinstance");
            element.SetAttribute("name", name);
            element.SetAttribute("guid", guid.ToString());
            instances.AppendChild(element);
            return element;
        }

        private static void AddMessages(XmlDocument doc, ExecutionBlock block, string messagesXml)
        {
            if (string.IsNullOrEmpty(messagesXml))
                return;

            using (var reader = new StringReader(messagesXml))
            {
                var messages = (ServiceMessages)SerializerCache.Instance.GetSerializer<ServiceMessages>().Deserialize(reader);
                foreach (ServiceMessage message in messages)
                    AddMessage(doc, block.ServiceInstanceName, block.ServiceInstanceGuid, message);
            }
        }

        private static void AddMessage(XmlDocument doc, string name, Guid guid, ServiceMessage message)
        {
            var instance = GetServiceInstanceNode(doc, name, guid);
            var messages = instance["messages"] ?? (XmlElement)instance.AppendChild(doc.CreateElement("messages"));
            var element = doc.CreateElement("message");
            element.SetAttribute("severity", message.MessageSeverity.ToString());
            element.InnerText = message.Message ?? string.Empty;
            messages.AppendChild(element);
        }

        private static void AddException(XmlDocument doc, string name, Guid guid, Exception ex)
        {
            var instance = GetServiceInstanceNode(doc, name, guid);
            var messages = instance.AppendChild(doc.CreateElement("exception")).AppendChild(doc.CreateElement("messages"));
            messages.AppendChild(doc.CreateElement("message")).InnerText = ex.Message;
            if (ex.InnerException != null)
                messages.AppendChild(doc.CreateElement("innerexception")).InnerText = ex.InnerException.Message;
        }

        #endregion

        /// <summary>
        /// Drops the packages, credentials and result of the last execution.
        /// </summary>
        public void ClearAll()
        {
            _brokerPackages = new BrokerPackageCollection();
            _credentials.Clear();
            ParameterList = null;
            ReturnSmartObjectDoc = null;
        }

        public void Unload()
        {
            ClearAll();
            _smoLogger = null;
        }
    }
}
