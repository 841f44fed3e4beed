/*
 * Runs the server as a Windows service and provides its installer. OnStart first loads the
 * integrator through a coordinator layer and, if an argument was given, saves it as the TCP port.
 * It then sets and checks the license and creates RemoteHostService. That constructor registers
 * the TCP channel on the configured port and publishes the security session and component
 * repository. StartRemoteServices then generates and publishes each component's remoting objects.
 * Client proxies are regenerated and registered next, and the standalone web administration server
 * starts last if it is enabled. Because the port is saved before RemoteHostService reads it, a new
 * port takes effect on the same start.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Security;
using System.ServiceProcess;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using SourceCode.ServiceObjectModel.Core.Remoting.Security;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Server.StubClasses;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Remoting.Intercepts;
using SourceCode.ServiceObjectModel.Core.Reporting;
using SourceCode.ServiceObjectModel.Core.Remoting.Channels.GenuineTcp;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Service
{
    public class ServiceObjectModelServerService : ServiceBase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Kept for the service's lifetime so the host built in OnStart stays referenced.
        /// </summary>
        private RemoteHostService remotehosts;

        public ServiceObjectModelServerService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        // The main entry point for the process
        [STAThread]
        static void Main()
        {
            ServiceBase[] ServicesToRun;
        
            ServicesToRun = new ServiceBase[] { new ServiceObjectModelServerService() };

            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Information.ServiceName is also the name the installer registers, so the runtime service
        /// and the installed service match.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = Information.ServiceName;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        protected override void OnStart(string[] args)
        {
            ServiceObjectModelIntegrator integrator;
            ServiceObjectModelCoordinatorLayer layer = new ServiceObjectModelCoordinatorLayer();
            ComponentTemplateCollection compColl;

            try
            {
                layer.Open();
                integrator = layer.GetServiceObjectModelServer(true);

                // A null integrator means no server configuration is stored, and the start is
                // aborted.
                if (integrator == null)
                {
                    throw new Exception("CALRELIO connect for SAP is not configured on this server. Please start the CALRELIO connect Administration.");
                }

                // Check if Args is Specified
                if (args != null)
                {
                    // Only the first argument is used, as a port number. For example, "5555" sets
                    // TcpPort to 5555 and saves it. A value that cannot be converted is logged,
                    // and the stored port is kept.
                    if (args.Length != 0)
                    {
                        try
                        {
                            // Modify TcpIp Port
                            string tcpipPort = args[0];
                            integrator.FrameworkConfig.TcpPort = Convert.ToInt32(tcpipPort);
                            integrator.FrameworkConfig.Update();
                        }
                        catch (Exception ex)
                        {
                            // Log that the Port could not be modified
                            SourceCode.ServiceObjectModel.Core.Reporting.EventLog.WriteEvent("OnStart - SaveTcpPort Exception: " + ex.Message);
                        }
                    }
                }
            }
            finally
            {
                layer.Close();
            }

            // Set Server Key
            ServerLicense.SetServerKey();

            // Check if key is valid.
            try
            {
                // isValid throws rather than returning false, so any license problem reaches this
                // catch. The catch logs the detailed message and aborts the start before any
                // remoting is set up.
                if (!ServerLicense.isValid())
                {
                    throw new Exception("A valid CALRELIO connect Licence for this server could not be found. Please use the CALRELIO connect Administration Tool - Settings, to add a valid License key.");
                }
            }
            catch (Exception ex)
            {
                SourceCode.ServiceObjectModel.Core.Reporting.EventLog.WriteErrorEvent(ex.Message + " Please use the CALRELIO connect Administration Tool to add a valid License key.");
                throw new Exception("A valid CALRELIO connect Licence for this server could not be found.");
            }

            // Constructor failures are only logged, so the start continues even if channel
            // registration failed.
            remotehosts = new RemoteHostService();
            // Now start the remote services.
            remotehosts.StartRemoteServices();

            // Full repository information is loaded here, while the template collection comes from
            // the integrator read earlier.
            SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation serverInfo = new ServiceObjectModelComponentRepository().GetComponentRepository(true, null, RepositoryLoadTypes.Default);
            compColl = integrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates;
            ConnectClientRegistration connectinterfaces = new ConnectClientRegistration(serverInfo, "K2Application");
            connectinterfaces.GenerateConnectInterfaces(compColl);

            // here start the standalone web administration server.
            if (Registry.IsWebAdministrationEnabled())
            {
                // The web server starts only when enabled, but OnStop stops it unconditionally.
                WebServer.ServiceObjectModelStandaloneWebServer.Start();
            }
        }
        /// <summary>
        /// Only the web server is stopped here; the remoting channel and published objects are not
        /// touched.
        /// </summary>
        protected override void OnStop()
        {
            WebServer.ServiceObjectModelStandaloneWebServer.Stop();
        }
    }

    /// <summary>
    /// RunInstaller(true) lets the .NET installer tools find this class when installing the
    /// assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ServiceObjectModelServerServiceInstaller : Installer
    {
        private ServiceInstaller HostInstaller;
        private ServiceProcessInstaller HostProcessInstaller;

        public override void Install(IDictionary stateSaver)
        {
            try
            {
                // The base install runs first so the service's registry key exists before the
                // description is written.
                base.Install(stateSaver);

                // Add Registry Key for Service
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;

                Microsoft.Win32.RegistryKey SYSrk = RK.OpenSubKey("System");
                Microsoft.Win32.RegistryKey CCSrk = SYSrk.OpenSubKey("CurrentControlSet");
                Microsoft.Win32.RegistryKey SRVrk = CCSrk.OpenSubKey("Services");
                // The path HKLM\System\CurrentControlSet\Services\<service name> is walked one
                // subkey at a time, and only the last key is opened writable.
                Microsoft.Win32.RegistryKey HOSTrk = SRVrk.OpenSubKey(HostInstaller.ServiceName, true);

                // Add Description
                HOSTrk.SetValue("Description", Information.ServiceDescription);
            }
            catch(Exception)
            {
                // Do not fail the install if it cannot set the description.
            }
        }
        /// <summary>
        /// Opens the same service key, and failures are swallowed. Running base.Uninstall in
        /// finally makes sure the service is always removed.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // Cleanup
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;

                Microsoft.Win32.RegistryKey SYSrk = RK.OpenSubKey("System");
                Microsoft.Win32.RegistryKey CCSrk = SYSrk.OpenSubKey("CurrentControlSet");
                Microsoft.Win32.RegistryKey SRVrk = CCSrk.OpenSubKey("Services");
                Microsoft.Win32.RegistryKey HOSTrk = SRVrk.OpenSubKey(HostInstaller.ServiceName, true);
            }
            catch (Exception)
            {
            }
            finally
            {
                base.Uninstall(savedState);
            }
        }

        public ServiceObjectModelServerServiceInstaller()
        {
            // here we're going to initialize the host installer
            HostInstaller = new ServiceInstaller();

            // Manual start means the service does not start with the machine.
            HostInstaller.StartType = ServiceStartMode.Manual;

            HostInstaller.ServiceName = Information.ServiceName;
            HostInstaller.DisplayName = Information.ServiceName;
            
            Installers.Add(HostInstaller);
            
            // here we're going to initialize the process installer, which will
            // automatically installed and uninstall us
            HostProcessInstaller = new ServiceProcessInstaller();

            // here we run under a very powerful account
            HostProcessInstaller.Account = ServiceAccount.LocalSystem;
            
            Installers.Add(HostProcessInstaller);
        }
    }

    /// <summary>
    /// Hosts the remoting side of the server. The constructor registers the TCP channel and
    /// publishes the security session and component repository under fixed URIs.
    /// StartRemoteServices generates, loads and publishes each component's assembly.
    /// OnRestartComponent is the repository's callback for restarting a single component.
    /// </summary>
    public class RemoteHostService
    {
        private ServiceObjectModelSecuritySession secSession;
        private ServiceObjectModelComponentRepository crApi;

        private int _port;

        private GenuineTcpChannel channel;
        public int Port { get { return _port; } set { _port = value; } }

        // This is the constructor.
        //
        public RemoteHostService()
        {
            try
            {
                // Lease expiry is checked every 5 seconds instead of the default 10, so expired
                // remoted objects are released sooner.
                System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseManagerPollTime = TimeSpan.FromSeconds(5);

                Assembly assembly = Assembly.GetAssembly(typeof(System.Runtime.Remoting.RemotingConfiguration));
                
                Type remotingConfigHandlerType = assembly.GetType("System.Runtime.Remoting.RemotingConfigHandler");
                Type remotingModeEnum = assembly.GetType("System.Runtime.Remoting.CustomErrorsModes");
                
                // Reflection sets the internal remoting error mode to Off, so remote callers
                // receive full exception details. If the private field or enum cannot be found, a
                // null reference throws, and the outer catch skips channel setup.
                FieldInfo field = remotingConfigHandlerType.GetField("_errorMode", BindingFlags.NonPublic | BindingFlags.Static);
                FieldInfo FieldValue = remotingModeEnum.GetField("Off");

                field.SetValue(null, FieldValue.GetValue(null));

                // retrieve integrator from db.
                ServiceObjectModelCoordinatorLayer layer = new ServiceObjectModelCoordinatorLayer();

                try
                {
                    layer.Open();
                    ServiceObjectModelIntegrator integrator = layer.GetServiceObjectModelServer(true);

                    //
                    // Now for the remoting.
                    //
                    RemotingConfiguration.ApplicationName = Information.ServiceName;

                    BinaryServerFormatterSinkProvider binaryServerProvider = new BinaryServerFormatterSinkProvider();
                    BinaryClientFormatterSinkProvider binaryClientSinkProvider = new BinaryClientFormatterSinkProvider();
                    binaryServerProvider.TypeFilterLevel = TypeFilterLevel.Full;
                    // The port comes from the stored configuration, which OnStart may have just
                    // changed.
                    Port = (int)integrator.FrameworkConfig.TcpPort;

                    IDictionary properties = new Hashtable();
                    properties["port"] = Port;
                    properties["typeFilterLevel"] = TypeFilterLevel.Full;

                    channel = new GenuineTcpChannel(
                        properties, binaryClientSinkProvider, binaryServerProvider);

                    // Registering the channel makes every object marshaled below reachable over
                    // this port.
                    ChannelServices.RegisterChannel(channel);

                }
                finally
                {
                    layer.Close();
                }

                // Setup Security Environment
                secSession = new ServiceObjectModelSecuritySession();
                // Clients connect to these objects using the fixed URI strings.
                RemotingServices.Marshal(secSession, "ServiceObjectModelSecuritySession");

                // Setup Services
                crApi = new ServiceObjectModelComponentRepository(true);
                // The repository invokes this delegate with a component's SQL id when that
                // component must be restarted.
                crApi.OnRestartComponent = new OnRestartComponent(this.OnRestartComponent);

                RemotingServices.Marshal(crApi, "ServiceObjectModelComponentRepository");
                
                EventLog.WriteEvent("CALRELIO connect Server Core Functions loaded successfully.");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the constructor may return with the channel or the
                // published objects missing.
                EventLog.WriteEvent("Error on starting CALRELIO connect Server with exception\n" + ex.Message);
            }
        }

        /// <summary>
        /// Loads one template by its SQL id through a fresh integrator and starts it. All errors
        /// are logged, never thrown.
        /// </summary>
        private void OnRestartComponent(int SqlComponentId)
        {
            try
            {
                // Retrieve Integrator from Database
                ServiceObjectModelCoordinatorLayer layer = new ServiceObjectModelCoordinatorLayer();

                try
                {
                    layer.Open();
                    ServiceObjectModelIntegrator integrator = layer.GetServiceObjectModelServer(true);

                    ComponentTemplate compTemplate = new ComponentTemplate();
                    // The template uses the integrator's connection, which stays open until
                    // layer.Close in the finally block.
                    compTemplate._internalConn = integrator._internalConn;

                    compTemplate.setRelation(SqlComponentId);

                    // We can now start this particular component.
                    this.StartRemoteService(compTemplate);
                }
                finally
                {
                    layer.Close();
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEvent("OnRestartComponent failed with exception\n" + ex.Message);
            }
        }

        /// <summary>
        /// Loads a generated assembly and publishes an instance of each type whose direct base
        /// class is ServiceItem. Deeper subclasses are not matched.
        /// </summary>
        private void LoadAllModuleItemsFromAssembly(string Filename, string Guid)
        {
            try
            {
                // Load the assembly
                Assembly assembly = Assembly.LoadFrom(Filename);
                
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.BaseType == typeof(SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.ServiceItem))
                    {
                        string uri = "<unknown module on component Guid (" + Guid + ")>";

                        try
                        {
                            // Every "Remote" in the full type name becomes "I", prefixed by the
                            // component GUID. For example, GUID "abc" with type "Ns.RemoteOrders"
                            // gives the URI "abcNs.IOrders".
                            uri = Guid + type.ToString().Replace("Remote", "I");
                            // Each instance is built through a constructor taking a single bool
                            // argument, passed true. A failure is logged per type, so the
                            // remaining types are still published.
                            RemotingServices.Marshal((MarshalByRefObject)assembly.CreateInstance(type.ToString(), 
								true, BindingFlags.Default, null, new object[] { true }, null, null), uri);
                        }
                        catch (Exception exModule)
                        {
                            EventLog.WriteEvent("LoadModuleItem() for Remote Object [" + uri + "] failed with Exception: " + exModule.Message);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // If loading the assembly or reading its types fails, nothing from that file is
                // published.
                EventLog.WriteEvent(Ex.Message + ":" + Ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Takes a file path, makes sure the file's folder exists, and adds that folder to the
        /// current domain's private probing path so assemblies placed there can be resolved.
        /// </summary>
        void createDir(string filedir)
        {
            filedir = Path.GetDirectoryName(filedir);

            if (Directory.Exists(filedir) == false)
                Directory.CreateDirectory(filedir);

            AppDomain.CurrentDomain.AppendPrivatePath(filedir);
        }

        void AppendPrivatePath(AppDomain secDom, string filedir)
        {
            createDir(filedir);
            // createDir prepares the parent folder of filedir, and the same parent folder is added
            // to the given domain's probing path.
            secDom.AppendPrivatePath(Path.GetDirectoryName(filedir));
        }

        private void StartRemoteService(ComponentTemplate CompTemplate)
        {
            try
            {
                // The template metadata bytes are decoded as UTF-8 XML into component information.
                ComponentInformation information = ComponentInformation.SetXml(
                    System.Text.Encoding.UTF8.GetString(CompTemplate.Metadata));
                
                string mcachefile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                mcachefile = Path.Combine(mcachefile, information.ParentGuid.ToString());
                mcachefile = Path.Combine(mcachefile, information.GeneratorInformation.Guid.ToString());
                string tempp = mcachefile;
                // The cache path is <base>\Temp\<ParentGuid>\<GeneratorGuid>\<name>.dll, and tempp
                // keeps the folder part of that path.
                mcachefile = Path.Combine(mcachefile, Path.GetFileNameWithoutExtension(CompTemplate.Filename) + ".dll");
                createDir(mcachefile);

				if (File.Exists(mcachefile) == false)
				{
					EventLog.WriteEvent("Component ID " + ((iNetBase)CompTemplate).Id + " does not exist. Creating remoting");

					Generator gen = new Generator(ProjectType.CSharp);

                    gen.GenerateService(true, information, mcachefile, false);
				}
				else if (CompTemplate.RemotingModified == 1) // check if it was modified
				{
					EventLog.WriteEvent("Component ID " + ((iNetBase)CompTemplate).Id + " was modified. Regenerating remoting");

                    // The previous DLL is moved to <folder>\<ParentGuid>.dll after deleting any
                    // earlier copy there. Failures are ignored, so regeneration still runs.
                    string newcache = Path.Combine(tempp, information.ParentGuid.ToString() + ".dll");

                    try
                    {
                        File.Delete(newcache);

                        System.IO.File.Move(mcachefile, newcache);
                    }
                    catch { }

					Generator gen = new Generator(ProjectType.CSharp);

                    gen.GenerateService(true, information, mcachefile, false);
				}

				// lastly load the module items.
				this.LoadAllModuleItemsFromAssembly(mcachefile, CompTemplate.GUID);
            }
            catch (Exception Ex)
            {
                EventLog.WriteEvent("Start remoting service failed with Exception\n" + Ex.Message);
            }
        }

        /// <summary>
        /// Starts every registered component at service start, then clears each RemotingModified
        /// flag for this host.
        /// </summary>
        public void StartRemoteServices()
        {
            try
            {
                // Retrieve Integrator from Database
                ServiceObjectModelCoordinatorLayer layer = new ServiceObjectModelCoordinatorLayer();

                try
                {
                    layer.Open();
                    ServiceObjectModelIntegrator integrator = layer.GetServiceObjectModelServer(true);

                    // We need to start all registered components (load-on-startup)
                    new Generator(ProjectType.CSharp);

                    foreach (ComponentTemplate CompTemplate in integrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates)
                    {
                        // We can now start this particular component.
                        this.StartRemoteService(CompTemplate);

                        // reset flags
                        if (CompTemplate.RemotingModified == 1)
                        {
                            EventLog.WriteEvent("Resetting RemotingFlag for Component ID " + ((iNetBase)CompTemplate).Id);

                            CompTemplate.ResetRemotingFlag(integrator.FrameworkConfig.HostId);
                        }
                    }
                }
                finally
                {
                    layer.Close();
                }
            }
            catch (Exception Ex)
            {
                // Failures are only logged, so OnStart carries on to client registration.
                EventLog.WriteEvent("Start Remote Services failed with Exception\n" + Ex.Message);
            }
        }
    }
}
