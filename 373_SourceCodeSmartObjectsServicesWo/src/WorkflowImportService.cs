namespace SourceCode.SmartObjects.Services.WorkflowImporter
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using ServiceObjects;
    using ServiceSDK;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using Clients;
    using Hosting.Server.Interfaces;
    using Interfaces;
    using Serilog;
    using Serilog.Events;
    using Resources;

/// <summary>
/// Service broker entry point: describes the service objects, registers settings and routes each
/// call to a ServiceObjectBase subclass.
/// </summary>
public class WorkflowImportService : ServiceAssemblyBase, IHostableType
    {
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        private ILogger _logger;
        private IDesignerManagementClient _designerManagementClient;
        private IServiceManagementClient _serviceManagementClient;

        /// <summary>
        /// Constructor of the service.
        /// </summary>
        public WorkflowImportService() { }

        /// <summary>
        /// Object responsible for sending service marshalling requests to the service host.
        /// </summary>
        public IServiceMarshalling ServiceMarshalling => _serviceMarshalling;

        /// <summary>
        /// Object responsible for sending server marshalling requests to the service host.
        /// </summary>
        public IServerMarshaling ServerMarshalling => _serverMarshalling;

        /// <summary>
        /// Sets up a logger for use within the service
        /// </summary>
        /// <returns>The Serilog instance configured with the service</returns>
        public ILogger Logger
        {
            get
            {
                // Built once on first use and cached; later changes to the log settings need a new
                // service instance to take effect.
                if (_logger == null)
                {
                    var logFilePath = Service.ServiceConfiguration[Constants.LOG_FILE_PATH]?.ToString();

                    // A rooted setting is a folder and gets conversion.log appended; a relative
                    // setting is a file path under the base directory. An empty string is
                    // relative, so it gives the base directory itself as the file path.
                    logFilePath = Path.IsPathRooted(logFilePath)
                        ? Path.Combine(logFilePath, Constants.LOG_FILE_NAME)
                        : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logFilePath ?? $"..\\..\\ServiceBroker\\Conversion\\Logs\\{Constants.LOG_FILE_NAME}");

                    var logFileDir = Path.GetDirectoryName(logFilePath);
                    // Serilog's file sink needs the folder to exist.
                    if (!string.IsNullOrEmpty(logFileDir) && !Directory.Exists(logFileDir))
                    {
                        Directory.CreateDirectory(logFileDir);
                    }

                    LogEventLevel eventLevel = LogEventLevel.Error;
                    if (Service.ServiceConfiguration[Constants.LOG_EVENT_LEVEL] != null)
                    {
                        // An unparseable level leaves eventLevel at Verbose (the TryParse
                        // default), not Error.
                        Enum.TryParse(
                            Service.ServiceConfiguration[Constants.LOG_EVENT_LEVEL].ToString(),
                            true,
                            out eventLevel
                        );
                    }

                    RollingInterval interval = RollingInterval.Day;
                    if (Service.ServiceConfiguration[Constants.LOG_INTERVAL] != null)
                    {
                        // As with the level, a bad interval leaves RollingInterval's default
                        // value, not Day.
                        Enum.TryParse(
                            Service.ServiceConfiguration[Constants.LOG_INTERVAL].ToString(),
                            true,
                            out interval
                        );
                    }

                    int retentionLimit = 21;
                    if (Service.ServiceConfiguration[Constants.LOG_RETAIN_LIMIT] != null)
                    {
                        // A non-numeric limit, such as the empty default, keeps 21: the file sink
                        // refuses 0.
                        if (!int.TryParse(
                            Service.ServiceConfiguration[Constants.LOG_RETAIN_LIMIT].ToString(),
                            out retentionLimit
                        ))
                            retentionLimit = 21;
                    }

                    // An empty stored template is not null, so it replaces the default.
                    var logTemplate = Service.ServiceConfiguration[Constants.LOG_TEMPLATE]?.ToString() ?? "[{Timestamp:HH:mm:ss} {Level}] {Message:lj}{NewLine}{Exception}";
                    // The sink accepts every level; MinimumLevel does the filtering. Each file is
                    // capped at 1 GiB (1024*1024*1024 bytes) and no roll on size is set.
                    _logger = new LoggerConfiguration()
                        .MinimumLevel
                        .Is(eventLevel)
                        .Enrich
                        .FromLogContext()
                        .WriteTo
                        .File(
                            logFilePath,
                            LogEventLevel.Verbose,
                            logTemplate,
                            null,
                            (long?)1024 * 1024 * 1024,
                            null,
                            false,
                            false,
                            null,
                            interval,
                            false,
                            retentionLimit
                        )
                        .CreateLogger();
                }

                return _logger;
            }
        }

        /// <summary>
        /// A client for interacting with Designer Management
        /// </summary>
        public IDesignerManagementClient DesignerManagementClient
        {
            get
            {
                if (_designerManagementClient == null)
                {
                    _designerManagementClient = new DesignerManagementClient(ServerMarshalling);
                }
                return _designerManagementClient;
            }
            set => _designerManagementClient = value;
        }

        /// <summary>
        /// A client for interacting with Service Management
        /// </summary>
        public IServiceManagementClient ServiceManagementClient
        {
            get
            {
                if (_serviceManagementClient == null)
                {
                    _serviceManagementClient = new ServiceManagementClient(ServerMarshalling);
                }
                return _serviceManagementClient;
            }
            set => _serviceManagementClient = value;
        }

        /// <summary>
        /// This method is used to dynamically create all objects that will be attached to the Service Instance.
        /// 
        /// For each method you want to surface on this service instance, you need to create a new ServiceObject instance and register the appropriate Service Methods.
        /// </summary>
        /// <returns>A service description/definition (similar to a WSDL in concept) that describes all information about this Service Instance.</returns>
        public override string DescribeSchema()
        {
            try
            {
                // We can use the getter to set the name so we don't reference it in multiple places within the service
                Service.Name = Resources.Service.ServiceName;
                // Set the display name and description attributes
                Service.MetaData.DisplayName = Resources.Service.ServiceDisplayName;
                Service.MetaData.Description = Resources.Service.ServiceDescription;


                // DescribeSchema can run again on refresh, so the folder is created only once.
                if (!Service.ServiceFolders.Contains(Constants.MANAGEMENT_FOLDER))
                {
                    Service.ServiceFolders.Create(new ServiceFolder(
                    Constants.MANAGEMENT_FOLDER,
                    new MetaData(
                        Constants.MANAGEMENT_FOLDER,
                        ""
                    )
                ));
                }
                // Every ServiceObjectBase subclass with a static DescribeServiceObject is
                // published; one without it is skipped.
                foreach (var descMethod in Assembly
                                            .GetExecutingAssembly()
                                            .GetTypes()
                                            .Where(p => p.IsSubclassOf(typeof(ServiceObjectBase)))
                                            .ToList()
                                            .Select(type => type.GetMethod("DescribeServiceObject"))
                                            .Where(descMethod => descMethod != null))
                {
                    // The static method is invoked with no arguments; any other signature makes
                    // Invoke throw and fails the whole schema.
                    Service.ServiceFolders[Constants.MANAGEMENT_FOLDER].Add(Service.ServiceObjects.Create((ServiceObject)descMethod.Invoke(null, null)));
                }
                // Any failure is reported in the package rather than thrown to the host.
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception e)
            {
                ServicePackage.ServiceMessages.Add(e.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }

            return base.DescribeSchema();
        }

        /// <summary>
        /// This function is called when a service method is executed and is used to wrap the actual functionality of a
        /// service method. An overriding action to wrap the actual functionality of a service method.
        /// </summary>
        public override void Execute()
        {
            // clear any previous results and messages (good practice)
            ServicePackage.ResultTable = null;

            try
            {
                // Only the first service object is handled per call.
                var currentObject = Service.ServiceObjects[0];

                // We're attempting to use reflection to create an instance of the type, with the specified name
                var typeKey = currentObject.MetaData.ServiceProperties["type"].ToString();

                // Create an instance of this type with the specified params
                object[] parameters =
                    {currentObject, Service.ServiceConfiguration, Logger, DesignerManagementClient, ServiceManagementClient, ServiceMarshalling, ServerMarshalling};
                // The type name stored in the "type" property must resolve through Type.GetType,
                // and the class needs a constructor taking these seven arguments in this order.
                ServiceObjectBase instance;
                try
                {
                    // A null type, missing constructor or constructor failure all surface as the
                    // same message.
                    instance = (ServiceObjectBase)(Activator.CreateInstance(Type.GetType(typeKey), parameters));
                }
                catch (Exception)
                {
                    throw new Exception("Unable to locate the specified type");
                }



                // Setting the Resulting Data Table
                ServicePackage.ResultTable = instance.Execute();
                // Errors from the object's own Execute are reported as package messages, not
                // rethrown.
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        /// <summary>
        /// An overridable action that allows the user to extend the built in functionality for an
        /// existing method. An overridable action that allows extension to service methods.
        /// </summary>
        public override void Extend()
        {
            try
            {
                // Thrown and caught at once so Extend always reports failure through the package.
                throw new NotImplementedException("Service Object \"Extend()\" is not implemented.");
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        /// <summary>
        /// Allows overriding of the Get Configuration Section used by the service to register itself with the Service host
        /// when the wizard is used to create a new service instance. Overrides the Get Configuration Section used by the service.
        /// </summary>
        /// <returns>A valid XML Configuration Section. A string representing the configuration XML.</returns>
        public override string GetConfigSection()
        {
            try
            {
                // All settings are optional with empty defaults; code reading them must handle
                // empty values.
                Service.ServiceConfiguration.Add(Constants.SCHEMAS_PATH, false, string.Empty);
                Service.ServiceConfiguration.Add(Constants.SPECS_PATH, false, string.Empty);
                Service.ServiceConfiguration.Add(Constants.LOG_EVENT_LEVEL, false, string.Empty);
                Service.ServiceConfiguration.Add(Constants.LOG_FILE_PATH, false, string.Empty);
                Service.ServiceConfiguration.Add(Constants.LOG_TEMPLATE, false, string.Empty);
                Service.ServiceConfiguration.Add(Constants.LOG_INTERVAL, false, string.Empty);
                Service.ServiceConfiguration.Add(Constants.LOG_RETAIN_LIMIT, false, string.Empty);

                // Static mode with impersonation set.
                Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
                Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode =
                    AuthenticationMode.Static;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
            }

            return base.GetConfigSection();
        }

        /// <summary>
        /// Initialization function that is called by service assembly when an instance of this service is loaded.
        /// Use this function to perform validation, initialization tasks, etc.
        /// </summary>
        /// <param name="serviceMarshalling">Object responsible for sending service marshalling requests to the service host.</param>
        /// <param name="serverMarshaling">Object responsible for sending server marshalling requests to the service host.</param>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // serverMarshaling is stored before serviceMarshalling is checked, so a null
            // serviceMarshalling still leaves the server object set.
            if (serverMarshaling == null)
            {
                throw new ArgumentNullException(nameof(serverMarshaling));
            }

            _serverMarshalling = serverMarshaling;

            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException(nameof(serviceMarshalling));
            }

            _serviceMarshalling = serviceMarshalling;
        }

        /// <summary>
        /// Unloads the service instance host object, used to load this service dll.
        /// </summary>
        public void Unload()
        {
            // Cached clients keep their own ServerMarshalling reference and are not cleared here.
            _serverMarshalling = null;
            _serviceMarshalling = null;
        }
    }
}
