/*
 * Hosts a designer runtime service inside a server host, exposing process, category, wizard and
 * user-preference operations for the current session user. Init builds a local service container,
 * takes the host's marshalling and logger, and makes the first initialized instance a process-wide
 * singleton that loads the trusted-assembly configuration and caches loaded assemblies.
 * ExecuteMethod resolves a host, assembly id and class against that configuration and invokes the
 * method inside a cached AppDomain, turning deployment results into JSON. Most other methods pass
 * the session owner's FQN to IDataService or IProcessDataService. Category lookups open an
 * impersonated CategoryServer connection that the caller disposes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Categories.Client;
using SourceCode.Designer.ComponentModel;
using SourceCode.Designer.ComponentModel.Serialization;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.HostedServer.Config;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.WebDesigner.Process;

namespace SourceCode.Designer.Runtime
{
    /// <summary>
    /// Every instance reads trusted-assembly state through the static _singletonServer, so
    /// ExecuteMethod only works once some instance has finished Init.
    /// </summary>
    public class BeltaTiaHostedServer : IHostableServer, IServiceProvider
    {
        private SolutionHostedServer _solutionHostedServer;
        private ILogger _logger;
        private IServiceMarshalling _serviceMarshalling;
        /// <summary>
        /// Default message source for LogMessage when a caller passes no source.
        /// </summary>
        private static String _serverName = "BeltaTiaHostedServer";
        private bool _disposed;
        /// <summary>
        /// Created by Initialize during Init and disposed by Unload; GetService reads from it, so
        /// it is null until Init runs.
        /// </summary>
        private ServiceContainer _serviceContainerProvider;            // Hosted global service container
        private IDataService _dataService;
        private IProcessDataService _processDataService;
        private const string EventServiceTypeId = "0546CF0A-2701-41A2-98B6-4E842E85AC7A";

        #region Methods

        /// <summary>
        /// Needs Init to have set _serviceMarshalling; the favorites are keyed by the session
        /// owner's FQN.
        /// </summary>
        public IEnumerable<String> GetUserFavorites()
        {
            return _dataService.GetUserFavorites(_serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN);
        }

        public void SaveUserFavorites(String configuration)
        {
            if (String.IsNullOrEmpty(configuration))
                throw new ArgumentNullException("configuration");

            // Expects a JSON array whose elements each carry a string uniqueIdentifier; for
            // example [{"uniqueIdentifier":"12"}] yields (12, that element's JSON text). The
            // Select is deferred, so int.Parse errors on non-numeric ids surface only when
            // SaveUserFavorites enumerates the values.
            var values = from x in JsonConvert.DeserializeObject<List<dynamic>>(configuration) select new Tuple<int, string>(int.Parse(x.uniqueIdentifier.Value), x.ToString());
            _dataService.SaveUserFavorites(values, _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN);
        }

        public void RemoveUserFavorite(Int32 stepId)
        {
            // Zero and negative ids are rejected before any data call.
            if (stepId <= 0)
                throw new ArgumentOutOfRangeException("stepId");
            _dataService.RemoveUserFavorite(stepId, _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN);
        }

        /// <summary>
        /// Chains to the DataService constructor, which in turn adds a new ProcessDataService.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Argument basically un-enforceable & also expected")]
        public BeltaTiaHostedServer() : this(new DataService())
        {
        }

        public BeltaTiaHostedServer(IDataService dataService) : this(dataService, new ProcessDataService())
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body; LogDeploymentErrors uses these
        /// settings.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings = GlobalJsonSerializerSettings.GetJsonSerializerSettings();

        /// <summary>
        /// Only dataService is null-checked; processDataService is stored as given and is used by
        /// CopyProcessData.
        /// </summary>
        public BeltaTiaHostedServer(IDataService dataService, IProcessDataService processDataService)
        {
            if (dataService == null)
                throw new ArgumentNullException("dataService");
            _dataService = dataService;
            _processDataService = processDataService;
        }

        #endregion Methods

        #region IHostableServer Methods

        /// <summary>
        /// Builds a fresh container each call; Init calls it first, so the container exists even if
        /// the argument checks that follow throw.
        /// </summary>
        private void Initialize()
        {
            _serviceContainerProvider = new ServiceContainer();
            _serviceContainerProvider.AddService(typeof(ITypeProvider), new TypeProvider());
            _serviceContainerProvider.AddService(typeof(IStreamProvider), new StreamProvider());
            _serviceContainerProvider.AddService(typeof(IRuntimeContext), new RuntimeProvider());
            _serviceContainerProvider.AddService(typeof(ISerializer), new LocalFileSerializer());
        }

        /// <summary>
        /// Delegates to the container from Initialize, so calls made before Init have no container
        /// to resolve against.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (_disposed && _serviceContainerProvider == null)
                throw new ObjectDisposedException("_serviceContainerProvider");

            return _serviceContainerProvider.GetService(serviceType);
        }

        public void RegisterRSAKeyPair(String xmlKeyPair, int keySize)
        {
        }

        /// <summary>
        /// Order matters: container, argument checks, logger, marshalling, then LegacyInit for the
        /// shared configuration, and only then SolutionHostedServer, which is passed this instance
        /// as its service provider. Any failure is logged and rethrown to the host.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            try
            {
                Initialize();

                if (serviceMarshalling == null)
                    throw new ArgumentNullException("serviceMarshalling");

                if (serverMarshaling == null)
                    throw new ArgumentNullException("serverMarshaling");

                // The logger is resolved from the host only if none is set yet, so a second Init
                // keeps the first logger.
                if (_logger == null)
                    _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));

                _serviceMarshalling = serviceMarshalling;

                // Must run before any ExecuteMethod call, since that reads the trusted-assembly
                // section loaded here.
                LegacyInit();
                _solutionHostedServer = new SolutionHostedServer(this);
            }
            catch (Exception exception)
            {
                // If the failure came before the logger was resolved, LogMessage skips logging
                // because _logger is null.
                LogMessage(ErrorMessageType.Error, "Init WebDesigner Management Server", exception.Message.ToString());
                //Rethrow exception so authentication dialog catches it to keep ticket unclaimed
                throw;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "This is a Server Argument")]
        public void RegisterSession(String sessionCookie)
        {
            //No action necessary as the Session Manager will manager the DB Cookies
        }

        /// <summary>
        /// Returns information whether the method requires the user to be authenticated.
        /// </summary>
        public bool RequiresAuthenticaton()
        {
            return true;
        }

        /// <summary>
        /// Disposes the solution server before the container; neither field is cleared afterwards.
        /// Dispose(true) calls this.
        /// </summary>
        public void Unload()
        {
            //pass up your unload request should your service need reflection
            if (_solutionHostedServer != null)
                _solutionHostedServer.Dispose();

            //destory global service providers
            if (_serviceContainerProvider != null)
                _serviceContainerProvider.Dispose();
        }

        #endregion IHostableServer Methods

        #region IImplementation

        /// <summary>
        /// Routes through ExecuteMethod using the SmartForms host, the Config assembly id and the
        /// Wizards class; the only parameter is the host name, and the result is cast to string.
        /// </summary>
        public string GetEnvironmentWizardsConfig(string uiCulture)
        {
            const string host = FrameworkMethodInfoConstants.Hosts.SmartForms;
            var parameters = new object[] { host };
            return (string)ExecuteMethod(host, FrameworkMethodInfoConstants.Id.Config, FrameworkMethodInfoConstants.ClassId.Wizards, FrameworkMethodInfoConstants.Method.GetEnvironmentWizardsConfig, uiCulture, parameters);
        }

        /// <summary>
        /// Same route as GetEnvironmentWizardsConfig, but also passes the session owner's FQN and
        /// the given data ids.
        /// </summary>
        public string GetWizardStepInfo(string uiCulture, IEnumerable<Guid> dataIds)
        {
            var user = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            const string host = FrameworkMethodInfoConstants.Hosts.SmartForms;
            var parameters = new object[] { host, user, dataIds };
            return (string)ExecuteMethod(host, FrameworkMethodInfoConstants.Id.Config, FrameworkMethodInfoConstants.ClassId.Wizards, FrameworkMethodInfoConstants.Method.GetWizardStepInfo, uiCulture, parameters);
        }

        /// <summary>
        /// Only wizardGuids is checked; the guids are the only parameter passed on.
        /// </summary>
        public string GetWizardStepUrlInfo(string uiCulture, IEnumerable<Guid> wizardGuids)
        {
          if (wizardGuids == null)
            throw new ArgumentNullException("wizardGuids");
          const string host = FrameworkMethodInfoConstants.Hosts.SmartForms;
          var parameters = new object[] { wizardGuids};
          return (string)ExecuteMethod(host, FrameworkMethodInfoConstants.Id.Config, FrameworkMethodInfoConstants.ClassId.Wizards, FrameworkMethodInfoConstants.Method.GetWizardStepUrlInfo, uiCulture, parameters);
        }

        /// <summary>
        /// Uses the Process assembly id and the process data service class, passing the id and the
        /// session owner's FQN.
        /// </summary>
        public string GetUserProcessJson(string uiCulture, int processId)
        {
            if (processId <= 0)
                throw new ArgumentOutOfRangeException("processId");

            var user = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            const string host = FrameworkMethodInfoConstants.Hosts.SmartForms;

            var parameters = new object[] { processId, user };
            return (string)ExecuteMethod(host, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetUserProcessJson, uiCulture, parameters);
        }

        /// <summary>
        /// Forwarded to the SolutionHostedServer created in Init, like the next two methods.
        /// </summary>
        public object OpenSolution(string id)
        {
            return _solutionHostedServer.OpenSolution(id);
        }

        public object CreateSolution(string displayName)
        {
            return _solutionHostedServer.CreateSolution(displayName);
        }

        public void QueueInstructions(string id, IEnumerable<IInstruction> instructions)
        {
            _solutionHostedServer.QueueInstructions(id, instructions);
        }

        /// <summary>
        /// Builds a slash-separated path. A category whose parent id is 1 returns its display name
        /// only; otherwise Path "A\B" with display name "C" becomes "A\B\C" and then "A/B/C".
        /// </summary>
        private string CategoryPath(Category category)
        {
            if (category == null)
                throw new ArgumentNullException("category");

            if (String.IsNullOrEmpty(category.Metadata?.DisplayName))
                throw new ArgumentNullException("DisplayName");

            if (category.ParentCatId == 1)
                return string.Format("{0}", category.Metadata.DisplayName);

            if (String.IsNullOrEmpty(category.Path))
                throw new ArgumentNullException("Path");

            return string.Format("{0}\\{1}", category.Path, category.Metadata.DisplayName).Replace("\\", "/");
        }

        #endregion IImplementation

        #region Implementation

        /// <summary>
        /// Opens a new connection with the conformed connection string, then impersonates the
        /// session user by cookie and FQN. The caller owns the returned connection and disposes it
        /// with using.
        /// </summary>
        protected virtual T GetBaseApi<T>() where T : SourceCode.Hosting.Client.BaseAPI.BaseAPI, new()
        {
            //This basically used to connect and Open the connection to the server.

            var api = new T();
            api.CreateConnection();
            api.Connection.Open(ConformToPrincipalConnectionString());

            this._serviceMarshalling.GetSecurityManagerContext().ImpersonateSessionUserByName(this._serviceMarshalling.GetSessionManagerContext().CurrentSessionCookie, this._serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN, ImpersonationType.UserRequested, true);
            return api;
        }

        /// <summary>
        /// Starts from the "HostServer" connection string. Only the identity's runtime type name is
        /// tested, so ClaimsIdentity switches to integrated auth with blank credentials, while a
        /// subclass such as WindowsIdentity, whose type name lacks that text, keeps the configured
        /// credentials.
        /// </summary>
        private string ConformToPrincipalConnectionString()
        {
            var connStrBuilder = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
            var principal = System.Threading.Thread.CurrentPrincipal; //ClaimsPrincipal
            if (principal != null && principal.Identity != null && principal.Identity.GetType().ToString().ToLowerInvariant().Contains("claimsidentity"))
            {
                connStrBuilder.Integrated = true;
                connStrBuilder.UserID = string.Empty;
                connStrBuilder.Password = string.Empty;
            }

            return connStrBuilder.ConnectionString;
        }

        /// <summary>
        /// Returns -1 when no category is linked to the data id.
        /// </summary>
        public int GetCategoryIdByDataId(String dataId, CategoryServer.dataType dataType)
        {
            var category = GetCategoryDataByDataIdInternal(dataId, dataType);
            return category != null ? category.Id : -1;
        }

        /// <summary>
        /// The server signals no category with -1, and null is returned then. Otherwise the
        /// matching category is taken from category manager 1 with First, which throws
        /// InvalidOperationException if that id is not in the list. The using block disposes the
        /// connection on both paths.
        /// </summary>
        private Category GetCategoryDataByDataIdInternal(String dataId, CategoryServer.dataType dataType)
        {
            if (String.IsNullOrWhiteSpace(dataId))
                throw new ArgumentNullException("dataId");

            var catServer = GetBaseApi<CategoryServer>();
            using (catServer.Connection)
            {
                var id = catServer.GetCategoryDataById(dataId, dataType);
                if (id != -1)
                    return catServer.GetCategoryManager(1).Categories.Where(x => x.Id.Equals(id)).First();
            }
            return null;
        }

        #endregion Implementation

        #region IDisposable Members

        /// <summary>
        /// Unload runs only when disposing. _disposed is set after Unload, so if Unload throws, a
        /// later Dispose call tries again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Dispose managed resources.
                Unload();
                _disposed = true;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Plural of Proper usage of IDisposable")]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            //Thus this object will not be finalized. This prevents execution of two passes of cleanup.
        }



        #region Methods

        /// <summary>
        /// Validates the host, takes the first trusted assembly whose host and id match ignoring
        /// case, then the first class whose name matches classId. methodName is not checked against
        /// the configuration. Any miss is logged and thrown as TypeLoadException.
        /// </summary>
        public object ExecuteMethod(string host, string id, string classId, string methodName, String uiCulture, params object[] parameters)
        {
            BeltaTiaManagementClient.ValidateHost(host);

            TrustedAssemblyElement trustedAssemblyElement = null;
            // Reads the singleton's section, not this instance's field, so it depends on
            // LegacyInit having run on some instance.
            foreach (TrustedAssemblyElement customTrustedAssemblyElement in _singletonServer._trustedAssembliesSection.TrustedAssemblyCollection)
                if (customTrustedAssemblyElement.Host.Equals(host, StringComparison.OrdinalIgnoreCase) &&
                    customTrustedAssemblyElement.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    trustedAssemblyElement = customTrustedAssemblyElement;
                    break;
                }

            if (trustedAssemblyElement != null)
            {
                ClassElement classElement = null;
                foreach (ClassElement customClassElement in trustedAssemblyElement.ClassCollection)
                    if (customClassElement.Name.Equals(classId, StringComparison.OrdinalIgnoreCase))
                    {
                        classElement = customClassElement;
                        break;
                    }

                if (classElement != null)
                    return ExecuteTrustedAssemblyMethod(trustedAssemblyElement, classElement, methodName, uiCulture, parameters);
            }

            LogMessage(ErrorMessageType.Error, "ExecuteMethod", string.Format(CultureInfo.InvariantCulture, Resources.InvalidTrustedAssembly, host, id, classId, methodName));
            throw new TypeLoadException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidTrustedAssembly, host, id, classId, methodName));
        }

        #endregion Methods

        #region Implementation
        /// <summary>
        /// CompareExchange stores this only if no singleton exists yet. Only that instance creates
        /// the cache and loads configuration; later instances reuse its state.
        /// </summary>
        private void LegacyInit()
        {
            if (Interlocked.CompareExchange(ref _singletonServer, this, null) == null)
                InitializeSingletonServer();
        }

        private void InitializeSingletonServer()
        {
            _frameworkAssemblies = new System.Collections.Concurrent.ConcurrentDictionary<Tuple<string, string>, FrameworkAssembly>();
            LoadConfiguration();
        }

        /// <summary>
        /// The "sourcecode.designer.runtime" section is cast to ConfigSection; only its
        /// trusted-assemblies part is kept.
        /// </summary>
        private void LoadConfiguration()
        {
            var runtimeSection = (ConfigSection)System.Configuration.ConfigurationManager.GetSection("sourcecode.designer.runtime");
            _trustedAssembliesSection = runtimeSection.TrustedAssembliesSection;
        }

        /// <summary>
        /// Loads the configured assembly into an AppDomain cached per (Host, Id) and invokes the
        /// method there under the requested culture. IDeploymentResult values are replaced by their
        /// JSON string. Failures are logged with their parameters and rethrown.
        /// </summary>
        private object ExecuteTrustedAssemblyMethod(TrustedAssemblyElement trustedAssembly, ClassElement classElement, string methodName, string uiCulture, params object[] parameters)
        {
            if (trustedAssembly == null)
                throw new ArgumentNullException("trustedAssembly");

            if (classElement == null)
                throw new ArgumentNullException("classElement");

            if (methodName == null)
                throw new ArgumentNullException("methodName");

            try
            {
                var id = Tuple.Create(trustedAssembly.Host, trustedAssembly.Id);
                AppDomain createdDomain = null;
                // GetOrAdd may run the factory on several racing threads but stores only one
                // result. createdDomain stays null on a cache hit and records the domain this call
                // built otherwise.
                FrameworkAssembly frameworkAssembly = _singletonServer._frameworkAssemblies.GetOrAdd(id, k =>
                    {
                        createdDomain = AppDomain.CreateDomain(k.ToString(), null);
                        var assembly = createdDomain.Load(trustedAssembly.Assembly);
                        return new FrameworkAssembly(createdDomain, assembly);
                    });

                // If two threads each build a domain, say A and B, and the cache keeps A, the
                // thread holding B unloads B here.
                if (createdDomain != null && frameworkAssembly.Domain != createdDomain)
                    AppDomain.Unload(createdDomain);


                // CultureInfo throws for a null or unknown name. Both culture settings stay on
                // this thread after the call.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(uiCulture);
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(uiCulture);

                // Passes the host marshalling and the configured class namespace to the cached
                // assembly wrapper.
                var result = _singletonServer._frameworkAssemblies[id].InvokeMethod(_serviceMarshalling, classElement.Namespace, methodName, parameters);
                if (result != null && result is IDeploymentResult)
                {
                    result = LogDeploymentErrors(result as IDeploymentResult);
                }
                return result;
            }
            catch (Exception ex)
            {
                LogErrorMessage("ExecuteTrustedAssemblyMethod", string.Format(CultureInfo.InvariantCulture, Resources.ExecuteTrustedAssemblyMethodError, trustedAssembly.Assembly, classElement.Name, methodName), parameters, ex);

                throw ex;
            }
        }

        /// <summary>
        /// Logs each exception and each non-warning compiler error from compilation and deployment.
        /// It then clears ProcessObject so it is not serialized, and returns the result as JSON
        /// using the shared settings.
        /// </summary>
        private string LogDeploymentErrors(IDeploymentResult result)
        {
            if (result != null)
            {
                if (result.Exceptions != null)
                    foreach (Exception ex in result.Exceptions)
                        _logger.LogErrorMessage(ex.Source, ex.ToString());

                
                if (result.CompilationResults != null)
                    foreach (CompilerError error in result.CompileResultDetails.Errors.Cast<CompilerError>().Where(x => !x.IsWarning))
                        _logger.LogErrorMessage("CompilationResults", error.ToString());

                if (result.DeploymentResults != null)
                    foreach (CompilerError error in result.DeploymentResultDetails.Errors.Cast<CompilerError>().Where(x => !x.IsWarning))
                        _logger.LogErrorMessage("DeploymentResults", error.ToString());
            }
            if (result.ProcessObject != null)
                result.ProcessObject = null;
            return JsonConvert.SerializeObject(result, _jsonSerializerSettings); 

        }

        /// <summary>
        /// Sends the enum value as the message code, with the method name and message as the two
        /// message parameters.
        /// </summary>
        private void LogMessage(ErrorMessageType errorMessageType, string methodName, string message)
        {
            LogMessage(_serverName, (Int32)errorMessageType, new string[] { methodName, message });
        }

        /// <summary>
        /// Falls back to the server name as source; nothing is logged while no logger is set.
        /// </summary>
        private void LogMessage(string messageSource, long messageCode, string[] messageParameters)
        {
            if (String.IsNullOrEmpty(messageSource))
                messageSource = _serverName;

            if (_logger != null)
                _logger.LogMessage(messageSource, messageCode, messageParameters);
        }

        /// <summary>
        /// The message is the given text, then the exception text on the same line, then one line
        /// per parameter; for example 5 gives " [Parameter: '5', ParameterType: 'System.Int32' ] "
        /// and null gives " 'null' ".
        /// </summary>
        private void LogErrorMessage(string messageName, string messageString, object[] methodInputParameters, Exception ex)
        {
            StringBuilder message = new StringBuilder();
            message.Append(messageString);
            message.AppendLine(ex.ToString());
            if (methodInputParameters != null && methodInputParameters.Length > 0)
            {
                message.AppendLine(" MethodInputParametersAsString : ");
                foreach (object parameter in methodInputParameters)
                {
                    if (parameter != null)
                        message.AppendLine(" [Parameter: '" + parameter.ToString() + "', ParameterType: '" + parameter.GetType() + "' ] ");
                    else
                        message.AppendLine(" 'null' ");
                }
            }

            _logger.LogErrorMessage(_serverName, messageName, message.ToString());
        }

        /// <summary>
        /// Null properties are left out of the returned JSON.
        /// </summary>
        public string FindProcessesByName(string processName)
        {
            return JsonConvert.SerializeObject(_dataService.FindProcessesByName(processName), new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        public IProcessInfo GetProcessInfo(String jsonId)
        {
            if (string.IsNullOrEmpty(jsonId))
                throw new ArgumentNullException("jsonId");
            return _dataService.GetProcessInfo(jsonId);
        }

        public IProcessInfo GetProcessInfo(Int32 processId)
        {
            if (processId <= 0)
                throw new ArgumentOutOfRangeException("processId");
            return _dataService.GetProcessInfo(processId);
        }

        /// <summary>
        /// Performs no id check itself; the IProcessInfo overload throws when the lookup returns
        /// null.
        /// </summary>
        public object GetFileInfoModel(Int32 processId)
        {
            var processInfo = _dataService.GetProcessInfo(processId);
            return GetFileInfoModel(processInfo);
        }

        public IFileInfoModel GetFileInfoModel(String jsonId)
        {
            var processInfo = _dataService.GetProcessInfo(jsonId);
            return GetFileInfoModel(processInfo);
        }

        /// <summary>
        /// Finds the category linked to the process id as Process data. A missing link gives null,
        /// which the next overload rejects.
        /// </summary>
        internal IFileInfoModel GetFileInfoModel(IProcessInfo processInfo)
        {
            if (processInfo == null)
                throw new ArgumentNullException("processInfo");

            var category = GetCategoryDataByDataIdInternal(processInfo.Id.ToString(), CategoryServer.dataType.Process);
            return GetFileInfoModel(processInfo, category);
        }

        /// <summary>
        /// The dates are turned into strings using the current thread culture, which
        /// ExecuteTrustedAssemblyMethod may have changed.
        /// </summary>
        internal IFileInfoModel GetFileInfoModel(IProcessInfo processInfo, Category category)
        {
            if (category == null)
                throw new ArgumentNullException("category");

            return new FileInfoModel()
            {
                Title = processInfo.FullName,
                DesignerVersion = processInfo.DesignerVersion,
                ClientIdentifier = processInfo.ClientIdentifier.ToString(),
                CreatedDate = processInfo.DateCreated.ToString(),
                Owner = processInfo.Owner,
                CategoryId = category.Id.ToString(),
                CategoryName = category.Name,
                Path = CategoryPath(category),
                ModifiedOwner = processInfo.ModifiedBy,
                ModifiedDate = processInfo.DateModified.ToString()
            };
        }

        public IProcessInfo GetProcessJson(int processId)
        {
            if (processId <= 0)
                throw new ArgumentOutOfRangeException("processId");

            var user = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            return _dataService.GetProcessJson(processId, user);
        }

        /// <summary>
        /// An empty version is reported as ArgumentOutOfRangeException rather than
        /// ArgumentNullException.
        /// </summary>
        public IProcessHistoryInfo GetProcessDefinitionPerVersion(int processId, string processVersion)
        {
            if (processId <= 0)
                throw new ArgumentOutOfRangeException("processId");
            if (string.IsNullOrEmpty(processVersion))
                throw new ArgumentOutOfRangeException("processVersion");

            return _dataService.GetProcessDefinitionPerVersion(processId, processVersion);
        }

        /// <summary>
        /// Clones a process definition into a destination category and returns the new process id.
        /// If the source system name has no process yet, a temporary one is created through
        /// CheckProcessKprx and deleted after the copy. The clone gets a new GUID and title, is
        /// saved, linked to the category and unlocked.
        /// </summary>
        public int CopyProcessData(string sourceSystemName, string processName, int destinationCategoryId, string siteName)
        {
            if (String.IsNullOrEmpty(sourceSystemName))
                throw new ArgumentNullException("sourceSystemName");
            if (String.IsNullOrEmpty(processName))
                throw new ArgumentNullException("processName");
            if (destinationCategoryId <= 0)
                throw new ArgumentOutOfRangeException("destinationCategoryId");

            var api = GetBaseApi<BeltaTiaManagementClient>();
            using (api.Connection)
            {
                var user = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
                // A null result means no stored process exists under that system name.
                int? sourceProcessId = _processDataService.GetProcessId(sourceSystemName);
                bool deleteSource = false;

                if (sourceProcessId == null)
                {
                    Guid processGuid = Guid.NewGuid();
                    // The temporary source is created under a fresh GUID, and deleteSource marks
                    // it for removal below.
                    sourceProcessId = api.CheckProcessKprx(FrameworkMethodInfoConstants.Hosts.SmartForms, user, null, sourceSystemName, processGuid);
                    deleteSource = true;
                }

                IProcessInfo processInfoSource = _dataService.GetProcessInfo(sourceProcessId.GetValueOrDefault());
                IProcessInfo processJsonSource = _dataService.GetProcessJson(sourceProcessId.GetValueOrDefault(), user);

                if (processInfoSource.CheckedOutBy == null )
                {
                    //If the process is checked-in, we need to revert it back to a CheckIn state
                    _processDataService.UnlockProcess(sourceProcessId.GetValueOrDefault(), user);
                }

                string clonedGUID = Guid.NewGuid().ToString();
                string newName = String.Empty;
                // The name combines the category display name and the process name; siteName "S",
                // category "Sales" and process "Orders" give "S Sales\Orders", and with no site
                // "Sales\Orders".
                string categoryPath = GetCategoryDisplayNameById(destinationCategoryId);

                if (!String.IsNullOrWhiteSpace(siteName))
                    newName = string.Format("{0} {1}\\{2}", siteName, categoryPath, processName);
                else
                    newName = string.Format("{0}\\{1}", categoryPath, processName);

                // A new objectId and title keep the copy distinct from the source inside its JSON.
                JObject jsonSource = BeltaTiaManagementClient.ParseJSON(processJsonSource.Json);
                jsonSource["objectId"] = clonedGUID;
                jsonSource["title"] = processName;

                string json = jsonSource.ToString(Newtonsoft.Json.Formatting.None);
                // Saves the serialized JSON under the new GUID and name, keeping the source's
                // designer version and client identifier.
                int destProcessId = _processDataService.SaveProcessData(user, 0, clonedGUID, newName, json, 1, processInfoSource.DesignerVersion, 0, 0, String.Empty, true, processInfoSource.ClientIdentifier);
                _processDataService.LinkProcessToCategory(destinationCategoryId.ToString(), destProcessId.ToString(), newName);

                //delete the Source (Kprx) if it was never published, otherwise don't delete it since its linked to a smartobject.
                if(deleteSource)
                {
                    // The temporary source's own category is looked up so that DeleteProcessById
                    // can remove it from there.
                    var categoryIdBySourceProcess = api.GetCategoryIdByDataId(sourceProcessId.ToString(), CategoryServer.dataType.Process);
                    api.DeleteProcessById(FrameworkMethodInfoConstants.Hosts.SmartForms, sourceProcessId.GetValueOrDefault(), user, categoryIdBySourceProcess);
                }
                // The new process is unlocked before its id is returned.
                _processDataService.UnlockProcess(destProcessId, user);
                return destProcessId;
            }

        }

        /// <summary>
        /// Asks for a single category. A null first entry returns null, and an empty category list
        /// throws.
        /// </summary>
        protected virtual string GetCategoryDisplayNameById(int catId)
        {
            CategoryServer catServer = this.GetBaseApi<CategoryServer>();
            using (catServer.Connection)
                return catServer.GetCategoryExplorer(1, true, new List<int>(1) { catId }).Categories[0]?.Metadata.DisplayName;
        }

        public void SetAllUserOptionsTips()
        {
            var userName = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            _dataService.SetAllUserOptionsTips(userName);
        }

        public void SetUserOptionsTips(UserOptionsTipTypes tipType, bool value)
        {
            var userName = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            _dataService.SetUserOptionsTips(userName, tipType, value);
        }

        public UserPreferences GetUserOptions()
        {
            var userName = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            return new UserPreferences() { canvasSelectionInverted = _dataService.GetUserOptions(userName) };
        }

        public void SetUserOptions(bool canvasSectionInverted)
        {
            var userName = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            _dataService.SetUserOptions(userName, canvasSectionInverted);
        }

        /// <summary>
        /// When the data service reports that the script is needed, it is started on the thread
        /// pool and not awaited; the tips are returned at once, and exceptions from that task are
        /// not observed here.
        /// </summary>
        public IEnumerable<UserOptionsTip> GetUserOptionsTips()
        {
            var userName = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            bool runScript;
            var userOptionsTips = _dataService.GetUserOptionsTips(userName, out runScript);
            if (runScript)
                Task.Run(() => RunDayZeroScript(userName));
            return userOptionsTips;
        }

        private void RunDayZeroScript(string userName)
        {
            _dataService.RunDayZeroScript(userName);
        }

        #endregion Implementation


        /// <summary>
        /// Filled and read only on the singleton instance by InitializeSingletonServer and
        /// ExecuteTrustedAssemblyMethod.
        /// </summary>
        private ConcurrentDictionary<Tuple<string, string>, FrameworkAssembly> _frameworkAssemblies;
        /// <summary>
        /// Static and volatile: holds the first instance to complete the exchange in LegacyInit,
        /// shared by all instances.
        /// </summary>
        private static volatile BeltaTiaHostedServer _singletonServer;
        /// <summary>
        /// Set by LoadConfiguration on the singleton only; ExecuteMethod reads it through
        /// _singletonServer.
        /// </summary>
        private TrustedAssembliesSection _trustedAssembliesSection;
        #endregion
    }
}
