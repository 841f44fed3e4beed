/*
 * Exposes a remotable repository object that clients reach over a gtcp URL to read and change the
 * server's stored configuration: component templates and their files, application servers with
 * their instances, components, modules and methods, destinations, foreign coordinators, function
 * filters and developer settings. Most public methods open a ServiceObjectModelCoordinatorLayer,
 * take the integrator from it, bind storage entities through _internalConn and setRelation before
 * reading or calling Update, and close the layer in finally. Public callback fields carry restart,
 * user-confirmation and consistency-feedback hooks across calls. GetComponentRepository flattens
 * the store into Information objects, whose ids and IsService flags later steer ChangeAccess and
 * ChangeDestination.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core.Remoting.Channels;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Core.Metadata;

namespace SourceCode.ServiceObjectModel.Server.Repository
{
	/// <summary>
	/// Receives the storage Id of a template or component row that was just created, so the host
	/// can restart it; UploadTemplateToIntegrator and UploadCodebase invoke it through the
	/// OnRestartComponent field.
	/// </summary>
	public delegate void OnRestartComponent(int ComponentId);
	/// <summary>
	/// Known as the Component repository. This is the means by which a component can be updated into the system.
	/// </summary>
	public class ServiceObjectModelComponentRepository : MarshalByRefObject
	{
        /// <summary>
        /// Set only by the bool constructor; when true, InitializeLifetimeService returns a null
        /// lease, which .NET remoting treats as an unlimited lifetime, so the hosted instance is
        /// not disconnected after idle time.
        /// </summary>
        private bool _isServerInstance = false;

        /// <summary>
        /// Restart hook that stays null unless the host assigns it; every invocation in this class
        /// checks for null first, so no restart is requested without a handler.
        /// </summary>
        public OnRestartComponent OnRestartComponent;
        /// <summary>
        /// Copied into each ServiceObjectModelConsistency created by CheckConsistency, and also
        /// sent the closing ~ProcessFinished~ marker once the check returns.
        /// </summary>
        public Core.ConsistencyCheck.IConsistencyRecognizer OnGiveFeedbackRecognizer;
        /// <summary>
        /// Asked by UploadTemplateToIntegrator before a stored template with the same version but a
        /// different modified date is overwritten; when it is null the overwrite never happens,
        /// because the confirmation flag stays false.
        /// </summary>
        public IConfirmationRecognizer OnConfirmationByUser;
		/// <summary>
		/// Every Coordinator instance is a service. This SA Identifier allows remoting to create a
		/// connection to this service.
		/// </summary>
		public const String INETCRIDENTIFIER = "ServiceObjectModelComponentRepository";

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the server-side instance alive for the life of the AppDomain;
            // instances made with the default constructor keep the standard lease from the base
            // class.
            if(_isServerInstance)
                return null;
            else
                return base.InitializeLifetimeService();
        }
        /// <summary>
        /// Creates an SLCoordinator instance that talks to a remote CALRELIO server host.
        /// </summary>
        /// <param name="host">Remote host name.</param>
        /// <param name="port">Remote host port.</param>
        /// <returns></returns>
        public static ServiceObjectModelComponentRepository GetCoordinatorInstance(string Hostname, long Port, ServiceObjectModelNetworkCredential NetworkCredentials)
		{
			// Builds a client proxy. An empty or null host becomes the IPv4 loopback address, and
			// localhost is rewritten too, so the connection always targets the IPv4 loopback
			// instead of whatever localhost resolves to.
			if(Hostname == null || Hostname == "") //no hostname there ...
				Hostname = "127.0.0.1";
			
			if(Hostname != null && Hostname.ToLower() == "localhost") //for ipv6 enabled systems.
				Hostname = "127.0.0.1";

			if(Port == 0)
			{
				ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
				try
				{
					Coordinator.Open();
					Port = Coordinator.GetServiceObjectModelServer(false).FrameworkConfig.TcpPort;
				}
				finally
				{
					// The coordinator layer is closed even when Open or the port lookup throws, so
					// the exception reaches the caller without leaving the layer open.
					Coordinator.Close();
				}
			}

			ServiceObjectModelComponentRepository returnVal = null;
	            
			// A port that is still 0 after the lookup cannot form a usable URL, so that case
			// throws below instead of returning a proxy.
			if(Port != 0)
			{
				try
				{
                    // The security session must be registered for this host and port before the
                    // proxy is created. Each call passes a fresh GUID string as the session
                    // identifier, and the given credentials are first converted by
                    // GetSystemNetworkCredentials.
                    iNetRemotingServices.RegisterSSPISecuritySession(Hostname, Port, ServiceObjectModelNetworkCredential.GetSystemNetworkCredentials(NetworkCredentials), Guid.NewGuid().ToString());
					// Activator.GetObject only builds a transparent proxy for the well-known URI
					// INETCRIDENTIFIER; an unreachable server usually shows up on the first remote
					// call, such as IsAlive, rather than here.
					returnVal = (ServiceObjectModelComponentRepository)Activator.GetObject(typeof(ServiceObjectModelComponentRepository), string.Format("gtcp://{0}:{1}/{2}", Hostname, Port, INETCRIDENTIFIER));
				} 
				catch (Exception) 
				{
					// Any failure during registration or proxy creation is reported with the host
					// and port in the message, in place of the original exception type and text.
					throw new Exception(string.Format("Could not connect to the Remote Host Api on [{0}:{1}].\n\nCheck the CALRELIO connect Server in the Microsoft Service Management Environment.", Hostname, Port));
				}
			}
			else//(Port == 0)
			{
				throw new Exception(string.Format("The port for the Remote Host [{0}] could not be set to 0.", Hostname));
			}

			return returnVal;
		}
		
		/// <summary>
		/// Determines whether the component repository service behind this object is alive.
		/// </summary>
		/// <returns>bool</returns>
		public bool IsAlive()
		{
			// Over a remoting proxy, reaching this body is itself the test: if the server cannot
			// be reached, the remote call throws at the caller instead of returning true.
			return true;
		}

		/// <summary>
		/// Tests a destination connection.
		/// </summary>
		public String TestDestinationConnection(DestinationDetails Destination)
		{
			// Returns the string 1 on success, so callers must compare against that value. A false
			// result from TestConnection yields Unspecified Error, and any exception yields its
			// message text.
			String returnVal = "1";
            try
            {
                // The temporary connection carries the destination id in tmpDestinationId.
                // GetDestinationSettings in this class uses a nonzero tmpDestinationId directly
                // and skips the instance, module and access lookups, so a destination can be
                // tested before anything is assigned to it.
                Server.Repository.Information.RemotingConnection Remote = new SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection();
                Remote.isLocalRunning = true;
                Remote.tmpDestinationId = Destination.DestinationId;
                Runtime.Generics.ServiceObjectModelFunctionApi FunctionApi = new SourceCode.ServiceObjectModel.Server.Runtime.Generics.ServiceObjectModelFunctionApi();
                // Credentials travel as one string of the form USER=name PASSWD=value, separated
                // by a space; destinations marked WithoutUserCredentials get an empty string
                // instead.
                FunctionApi.SetConnection(Remote, Destination.WithoutUserCredentials ? string.Empty : "USER=" + Destination.Username + " PASSWD=" + Destination.Password);
                if (!FunctionApi.TestConnection())
                {
                    returnVal = "Unspecified Error";
                }
            }
            catch (Exception ex)
            {
                returnVal = ex.Message;
            }

			return returnVal;
		}

		/// <summary>
		/// Authenticates the specified credentials. This method should not be called except during logon to prevent
		/// musle administrator accounts with exceptional passwords.
		/// </summary>
		/// <param name="Username"></param>
		/// <param name="Password"></param>
		/// <returns>bool</returns>
		public bool Authenticate(String Username, String Password)
		{
			// Passes the pair straight to Framework.CheckAdminCredentials and returns its result
			// unchanged.
			return Framework.CheckAdminCredentials(Username, Password, true);
		}

		/// <summary>
		/// Restarts the service.
		/// </summary>
		public void RestartService()
		{
            // Hands the restart to ServiceObjectModelServiceController with a null argument; the
            // call runs in the server process that hosts this object.
            ServiceObjectModelServiceController.Restart(null);
        }

		/// <summary>
		/// Leaves _isServerInstance false, so instances made this way get the default remoting
		/// lease.
		/// </summary>
		public ServiceObjectModelComponentRepository()
		{
		}

        /// <summary>
        /// The hosting server passes true here to mark its own instance and keep it from expiring.
        /// </summary>
        public ServiceObjectModelComponentRepository(bool isServerInstance)
        {
            _isServerInstance = isServerInstance;
        }

        /// <summary>
        /// Opens a ClusterLayer just long enough to read the cluster name. The return inside try
        /// still runs the finally, so the layer is closed on success and on failure.
        /// GetComponentRepository calls this only when the machine is listed as a cluster server.
        /// </summary>
        private String ClusterName()
        {
            ClusterLayer Cluster = new ClusterLayer();
            try
            {
                Cluster.Open();
                // Need to get the cluster name, for compatibility with VS.
                return Cluster.GetClusterName();
            }
            finally
            {
                Cluster.Close();
            }
        }

        /// <summary>
        /// Returns true when the check passes and false otherwise, with the result XML in
        /// ConsistencyCheck; the out value starts empty, so a passing check reports an empty
        /// string. The feedback handler receives ~ProcessFinished~ after the check completes either
        /// way, but not if CheckConsistency throws.
        /// </summary>
        public bool CheckConsistency(ApplicationBaseService BaseInfo, DestinationDetails DestinationDetails, out String ConsistencyCheck)
        {
			ConsistencyCheck = String.Empty;
            // A new checker is built per call for the given destination, so no state carries over
            // between checks.
            SourceCode.ServiceObjectModel.Core.ConsistencyCheck.ServiceObjectModelConsistency consistency = new Core.ConsistencyCheck.ServiceObjectModelConsistency(DestinationDetails);
            consistency.OnGiveFeedbackRecognizer = OnGiveFeedbackRecognizer;
            if (!consistency.CheckConsistency(BaseInfo))
            {
                ConsistencyCheck = consistency.ConsistencyResultXml.ToString();
            }
			if(OnGiveFeedbackRecognizer != null)
				OnGiveFeedbackRecognizer.GiveFeedback( "~ProcessFinished~" );
            return (ConsistencyCheck == String.Empty);
        }

        /// <summary>
        /// Sets the access flag of one method. An Id of -1 means the method has no row of its own
        /// yet, so a row is created under the module found by ParentServiceId, and the new ids are
        /// written back into Method. Otherwise the existing row is loaded by Id and updated.
        /// Nothing happens when iNetIntegrator is null.
        /// </summary>
        private void SetMethodAccess(ServiceObjectModelIntegrator iNetIntegrator, ref Information.ApplicationMethod Method, bool AccessEnabled)
        {
            if (iNetIntegrator != null)
            {
                if (Method.Id == -1)
                {
                    ApplicationInstanceModule parentModule = new ApplicationInstanceModule();
                    parentModule._internalConn = iNetIntegrator._internalConn;
                    parentModule.setRelation(Method.ParentServiceId);
                    // The first argument is an empty string, and the creator is the current
                    // Windows user of the server process, not a user name supplied by the caller.
                    ApplicationInstanceMethod newMethod = parentModule.ApplicationInstanceMethods.CreateNewApplicationInstanceMethod(String.Empty, Win32Api.GetCurrentUser());
                    newMethod.MethodName = Method.MethodName;
                    // The new row copies the module's destination, so creating a row only to
                    // change access leaves the routing of the method as it was.
                    newMethod.DestinationId = parentModule.DestinationId;
                    newMethod.AccessEnabled = AccessEnabled;
                    parentModule.ApplicationInstanceMethods.AddApplicationInstanceMethod(ref newMethod);
                    // Writing the stored ids back means a second call with the same object takes
                    // the update branch instead of creating another method row.
                    Method.ParentServiceId = parentModule.Id;
                    Method.Id = newMethod.Id;
                }
                else
                {
                    ApplicationInstanceMethod instanceMethod = new ApplicationInstanceMethod();
                    instanceMethod._internalConn = iNetIntegrator._internalConn;
                    instanceMethod.setRelation(Method.Id);
                    instanceMethod.AccessEnabled = AccessEnabled;
                    instanceMethod.Update();
                    // Keeps the caller's object in step with the row just updated.
                    Method.AccessEnabled = AccessEnabled;
                }
            }
        }

        /// <summary>
        /// Sets the destination of one method. As in SetMethodAccess, an Id of -1 creates a method
        /// row under the parent module, here with the requested destination. For an existing row, a
        /// destination of -1 deletes the row instead; with no method row, GetDestinationSettings
        /// falls back to the module's destination and access flag, so -1 resets the method to its
        /// service's settings.
        /// </summary>
        private void SetMethodDestination(ServiceObjectModelIntegrator iNetIntegrator, ref Information.ApplicationMethod Method, int newDestinationId)
        {
            if (iNetIntegrator != null)
            {
                if (Method.Id == -1)
                {
                    ApplicationInstanceModule parentModule = new ApplicationInstanceModule();
                    parentModule._internalConn = iNetIntegrator._internalConn;
                    parentModule.setRelation(Method.ParentServiceId);
                    ApplicationInstanceMethod newMethod = parentModule.ApplicationInstanceMethods.CreateNewApplicationInstanceMethod(String.Empty, Win32Api.GetCurrentUser());
                    newMethod.MethodName = Method.MethodName;
                    // Unlike SetMethodAccess, the new row takes the requested destination instead
                    // of the module's.
                    newMethod.DestinationId = newDestinationId;
                    parentModule.ApplicationInstanceMethods.AddApplicationInstanceMethod(ref newMethod);
                    Method.ParentServiceId = parentModule.Id;
                    Method.Id = newMethod.Id;
                    Method.DestinationId = newDestinationId;
                }
                else
                {
                    ApplicationInstanceMethod instanceMethod = new ApplicationInstanceMethod();
                    instanceMethod._internalConn = iNetIntegrator._internalConn;
                    instanceMethod.setRelation(Method.Id);
                    if (newDestinationId == -1)
                    {
                        ApplicationInstanceModule parentModule = new ApplicationInstanceModule();
                        parentModule._internalConn = iNetIntegrator._internalConn;
                        parentModule.setRelation(Method.ParentServiceId);
                        // The delete goes through the parent module's method collection, so the
                        // module is loaded by ParentServiceId first.
                        parentModule.ApplicationInstanceMethods.DeleteApplicationInstanceMethod(instanceMethod);
                    }
                    else
                    {
                        instanceMethod.DestinationId = newDestinationId;
                        instanceMethod.Update();
                    }
                    Method.DestinationId = newDestinationId;
                }
            }
        }

        /// <summary>
        /// Changes the destination of a component, service or method.
        /// </summary>
        public void ChangeDestination(ApplicationBaseService BaseInfo, int newDestinationId)
        {
            // Changes the destination of whatever node BaseInfo stands for, choosing by type and
            // IsService. A method goes through SetMethodDestination; a component has its own row
            // and every module and method row below it rewritten; a service has its module row and
            // every method row rewritten. Cascading means earlier per-service or per-method
            // destinations under the node are replaced. Nothing is written when the integrator is
            // null.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    // IsService is false for both components and methods as GetComponentRepository
                    // builds them, so the type tests below choose between the two.
                    if (!BaseInfo.IsService)
                    {
                        if (BaseInfo is Information.ApplicationMethod)
                        {
                            Information.ApplicationMethod Method = BaseInfo as Information.ApplicationMethod;
                            SetMethodDestination(iNetIntegrator, ref Method, newDestinationId);
                            BaseInfo = Method;
                        }
                        if (BaseInfo is Information.ApplicationComponent)
                        {
                            ApplicationInstanceComponent InstanceComponent = new ApplicationInstanceComponent();
                            InstanceComponent._internalConn = iNetIntegrator._internalConn;
                            InstanceComponent.setRelation(BaseInfo.Id);
                            // The component row is updated before its modules and their methods,
                            // and each row is saved by its own Update call.
                            InstanceComponent.DestinationId = newDestinationId;
                            InstanceComponent.Update();
                            // Modules are only walked when the collection exists; a component
                            // without modules has only its own row updated.
                            if (InstanceComponent.ApplicationInstanceModules != null)
                            {
                                foreach (ApplicationInstanceModule InstanceModule in InstanceComponent.ApplicationInstanceModules)
                                {
                                    InstanceModule.DestinationId = newDestinationId;
                                    InstanceModule.Update();
                                    foreach (ApplicationInstanceMethod InstanceMethod in InstanceModule.ApplicationInstanceMethods)
                                    {
                                        InstanceMethod.DestinationId = newDestinationId;
                                        InstanceMethod.Update();
                                    }
                                }
                            }
                        }
                    }
                    if (BaseInfo.IsService)
                    {
                        ApplicationInstanceModule InstanceModule = new ApplicationInstanceModule();
                        InstanceModule._internalConn = iNetIntegrator._internalConn;
                        InstanceModule.setRelation(BaseInfo.Id);
                        InstanceModule.DestinationId = newDestinationId;
                        InstanceModule.Update();
                        // Every method row under the service takes the new destination, replacing
                        // method-level overrides made through SetMethodDestination.
                        foreach (ApplicationInstanceMethod InstanceMethod in InstanceModule.ApplicationInstanceMethods)
                        {
                            InstanceMethod.DestinationId = newDestinationId;
                            InstanceMethod.Update();
                        }
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Changes the access of all components of an application server.
        /// </summary>
        public void ChangeAccess(Information.ApplicationServer Server, bool AccessEnabled)
        {
            // Applies the access flag to every component of every instance on the server, with one
            // ChangeAccess call per component, and each call opens and closes its own coordinator
            // layer. A null server does nothing.
            if (Server != null)
            {
                foreach (Information.ApplicationInstance Instance in Server.Instances)
                {
                    if (Instance.Components != null)
                    {
                        foreach (ApplicationComponent Component in Instance.Components)
                        {
                            ChangeAccess(Component, AccessEnabled);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the access of all components of an application instance.
        /// </summary>
        public void ChangeAccess(Information.ApplicationInstance Instance, bool AccessEnabled)
        {
            // Works like the server overload but for the components of one instance; a null
            // instance or a null component list does nothing.
            if (Instance != null && Instance.Components != null)
            {
                foreach (ApplicationComponent Component in Instance.Components)
                {
                    ChangeAccess(Component, AccessEnabled);
                }
            }
        }

        /// <summary>
        /// Changes the access of a component, service or method.
        /// </summary>
        public void ChangeAccess(ApplicationBaseService BaseInfo, bool AccessEnabled)
        {
            // Sets access for one node. A method is handled by SetMethodAccess; a component
            // changes only the flag of each module row below it; a service changes only its own
            // module row. Method rows keep their own flags. GetDestinationSettings checks the
            // module flag before the method flag, so disabling a component or service blocks all
            // its methods, while enabling it does not re-enable methods that were disabled one by
            // one.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    if (!BaseInfo.IsService)
                    {
                        if (BaseInfo is Information.ApplicationMethod)
                        {
                            Information.ApplicationMethod Method = BaseInfo as Information.ApplicationMethod;
                            SetMethodAccess(iNetIntegrator, ref Method, AccessEnabled);
                            BaseInfo = Method;
                        }
                        if (BaseInfo is Information.ApplicationComponent)
                        {
                            ApplicationInstanceComponent InstanceComponent = new ApplicationInstanceComponent();
                            InstanceComponent._internalConn = iNetIntegrator._internalConn;
                            InstanceComponent.setRelation(BaseInfo.Id);
                            if (InstanceComponent.ApplicationInstanceModules != null)
                            {
                                foreach (ApplicationInstanceModule InstanceModule in InstanceComponent.ApplicationInstanceModules)
                                {
                                    // Rows that already hold the requested value are not updated,
                                    // so repeating the same call writes nothing.
                                    if (InstanceModule.AccessEnabled != AccessEnabled)
                                    {
                                        InstanceModule.AccessEnabled = AccessEnabled;
                                        InstanceModule.Update();
                                    }
                                }
                            }
                        }
                    }
                    if (BaseInfo.IsService)
                    {
                        ApplicationInstanceModule InstanceModule = new ApplicationInstanceModule();
                        InstanceModule._internalConn = iNetIntegrator._internalConn;
                        InstanceModule.setRelation(BaseInfo.Id);
                        // Follows the same rule as for modules under a component: a row that
                        // already has the requested flag is not written.
                        if (InstanceModule.AccessEnabled != AccessEnabled)
                        {
                            InstanceModule.AccessEnabled = AccessEnabled;
                            InstanceModule.Update();
                        }
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Changes the description of a component or service.
        /// </summary>
        public void ChangeDescription(ApplicationBaseService BaseInfo, String Description)
        {
            // Writes the description to the component row when IsService is false and to the
            // module row when it is true, each loaded by BaseInfo.Id.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (!BaseInfo.IsService)
                {
                    ApplicationInstanceComponent InstanceComponent = new ApplicationInstanceComponent();
                    InstanceComponent._internalConn = iNetIntegrator._internalConn;
                    InstanceComponent.setRelation(BaseInfo.Id);
                    InstanceComponent.Description = Description;
                    InstanceComponent.Update();
                }
                if (BaseInfo.IsService)
                {
                    ApplicationInstanceModule InstanceModule = new ApplicationInstanceModule();
                    InstanceModule._internalConn = iNetIntegrator._internalConn;
                    InstanceModule.setRelation(BaseInfo.Id);
                    InstanceModule.Description = Description;
                    InstanceModule.Update();
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Deletes a component template unless it is locked.
        /// </summary>
        public void DeleteComponentTemplate(Information.ComponentTemplate Template)
        {
            // Looks the template up by its Guid, and an unknown Guid does nothing. A locked
            // template throws, and a delete that fails with a SqlException is reported as the
            // template still being referenced by application components.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                Server.DataStorage.ComponentTemplate tmpTemplate = iNetIntegrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates.FindComponentByGuid(Template.Guid);
                if (tmpTemplate != null)
                {
                    // LockIndicator is a bit set: 3 has the 2 bit and counts as locked, while 1
                    // and 0 do not. Other bits do not affect deletion.
                    if ((tmpTemplate.LockIndicator & 2) != 2) //2 = Component is locked in Developer mode
                    {
                        try
                        {
                            iNetIntegrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates.DeleteComponentTemplate(tmpTemplate);
                        }
                        catch (SqlException)
                        {
                            // Any SqlException from the delete is turned into this message, and
                            // the database error itself is not passed on.
                            throw new Exception(string.Format("There are relations to this Component [{0}]. Please delete the Application Components first.", Template.Metadata.GeneratorInformation.Name));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("The Service Object [{0}] is locked. Please unlock first.", Template.Metadata.GeneratorInformation.Name));
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Retrieves the Application Server Metadata for the specified Service in the indicated Instance.
        /// </summary>
        /// <param name="InstanceComponentId"></param>
        /// <returns></returns>
        public Runtime.Classes.ProxyParameterList GetDestinationSettings(String ServiceName, String MethodName, SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection RemotingConnection)
        {
            // Builds the parameter list a proxy needs to call a destination. A nonzero
            // tmpDestinationId is used as is, without access checks. Otherwise the instance
            // component is loaded, the module named ServiceName supplies the destination, and a
            // method row named MethodName, if one exists, overrides it. A disabled module or
            // method throws. If the module is not found, or the chosen id is 0, an empty list is
            // returned.
            Runtime.Classes.ProxyParameterList returnVal = new Runtime.Classes.ProxyParameterList();

            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                Int32 destinationId = RemotingConnection.tmpDestinationId; //destination in temporary memory. (Server load-balancing is temporary)
                if (destinationId == 0) //0 = none
                {
                    // Without a temporary destination the instance component id is required; a
                    // zero id throws instead of returning an empty list.
                    if (RemotingConnection.ApplicationInstanceComponentID != 0)
                    {
                        SourceCode.ServiceObjectModel.Server.DataStorage.ApplicationInstanceComponent instance = new SourceCode.ServiceObjectModel.Server.DataStorage.ApplicationInstanceComponent();
                        instance._internalConn = iNetIntegrator._internalConn;
                        instance.setRelation(RemotingConnection.ApplicationInstanceComponentID);
                        ApplicationInstanceModule instanceService = instance.ApplicationInstanceModules[ServiceName];
                        if (instanceService != null)
                        {
                            if (!instanceService.AccessEnabled)
                            {
                                throw new Exception("Access for [" + ServiceName + "] is not allowed!");
                            }
                            // The module's destination is the default for all its methods. For
                            // example, a module on destination 4 with a method row on destination
                            // 7 yields 7 for that method and 4 for every other method of the
                            // module.
                            destinationId = instanceService.DestinationId;
                            // A null MethodName asks for settings at service level only, so method
                            // rows are not consulted.
                            if (MethodName != null)
                            {
                                ApplicationInstanceMethod instanceMethod = instanceService.ApplicationInstanceMethods[MethodName];
                                if (instanceMethod != null)
                                {
                                    if (!instanceMethod.AccessEnabled)
                                    {
                                        throw new Exception("Access for [" + ServiceName + "] on Method [" + MethodName + "] is not allowed!");
                                    }
                                    // A method row's destination replaces the module's even when
                                    // it is 0, in which case no settings are added below.
                                    destinationId = instanceMethod.DestinationId;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("The Application Instance Component Id could not be established for Module [" + ServiceName + "].");
                    }
                }
 
                // A destination id of 0 means none was resolved, and the list is returned empty.
                if (destinationId != 0)
                { 					
					SourceCode.ServiceObjectModel.Server.DataStorage.Destination destination = new ServiceObjectModel.Server.DataStorage.Destination();
					destination._internalConn = iNetIntegrator._internalConn;
					destination.setRelation(destinationId);
					// The first two entries are always CONNECTORPATH, from the destination class's
					// selected connector, and DESTINATIONNAME, made of the class name, a dash and
					// the destination name, so class Sales and destination Prod give Sales - Prod.
					returnVal.Add( new Runtime.Classes.DestinationProxyparam("CONNECTORPATH", "string", destination.SelectedDestinationClass.SelectedConnector.Path) );
					returnVal.Add( new Runtime.Classes.DestinationProxyparam("DESTINATIONNAME", "string", string.Format("{0} - {1}", destination.SelectedDestinationClass.Name, destination.Name)) );
                    // The stored settings follow in collection order, each with its metadata key
                    // name, key type and value.
                    foreach (Server.DataStorage.DestinationSetting setting in destination.DestinationSettings)
                    {
						returnVal.Add( new Runtime.Classes.DestinationProxyparam(setting.KeyNameCloneOfMetadata, setting.KeyTypeCloneOfMetaData, setting.KeyValue) );
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }

            return returnVal;
        }

        /// <summary>
        /// Adds a new coordinator.
        /// </summary>
		/// <param name="ForeignCoordinator"></param>
		/// <param name="Username"></param>
		/// <returns>bool</returns>
        public bool AddForeignCoordinator(ForeignCoordinator ForeignCoordinator, String Username)
        {
            // Adds a coordinator keyed by host name. An existing entry with the same host name is
            // left alone and false is returned. Otherwise the row is created with the given name
            // and port, and the result is true when the stored Id is nonzero.
            bool returnVal = false;

            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators[ForeignCoordinator.Hostname] == null)
                {
                    ForeigniNetCoordinator tmpNewCoordinator = iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators.CreateNewiNetCoordinator(String.Empty, Username);
                    tmpNewCoordinator.Name = ForeignCoordinator.Hostname;
                    tmpNewCoordinator.Port = ForeignCoordinator.Port;
                    iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators.AddiNetCoordinator(ref tmpNewCoordinator);
                    returnVal = (tmpNewCoordinator.Id != 0); //If the Id is zero the adding failed due to a DUPLICATE ENTRY
                }
            }
            finally
            {
                Coordinator.Close();
            }

            return returnVal;
        }
		
		/// <summary>
		/// Updates the coordinator found by host name. Because the lookup key and the new Name are
		/// the same host name, only the Port actually changes; an unknown host name returns false
		/// without writing.
		/// </summary>
		public bool UpdateForeignCoordinator(SourceCode.ServiceObjectModel.Server.Repository.Information.ForeignCoordinator ForeignCoordinator, String Username)
		{
			bool returnVal = false;
			
			ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
			try
			{
				Coordinator.Open();
				ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
				if (iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators[ForeignCoordinator.Hostname] != null)
				{
					SourceCode.ServiceObjectModel.Server.DataStorage.ForeigniNetCoordinator tmpNewCoordinator = iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators[ForeignCoordinator.Hostname];
					tmpNewCoordinator.Name = ForeignCoordinator.Hostname;
					tmpNewCoordinator.Port = ForeignCoordinator.Port;
					iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators.UpdateiNetCoordinator(ref tmpNewCoordinator);
					returnVal = (tmpNewCoordinator.Id != 0); //If the Id is zero the adding failed due to a DUPLICATE ENTRY
				}
			}
			finally
			{
				Coordinator.Close();
			}
			
			return returnVal;
		}		

        /// <summary>
        /// Removes an existing coordinator.
        /// </summary>
		/// <param name="ForeignCoordinator"></param>
        public void RemoveForeignCoordinator(SourceCode.ServiceObjectModel.Server.Repository.Information.ForeignCoordinator ForeignCoordinator)
        {
            // Deletes the coordinator stored under the host name; an unknown host name is ignored.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                ForeigniNetCoordinator tmpCoordinator = iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators[ForeignCoordinator.Hostname];
                if (tmpCoordinator != null)
                    iNetIntegrator.FrameworkConfig.ForeigniNetCoordinators.DeleteiNetCoordinator(tmpCoordinator);
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Set the LockIndicator of a given Component by its GUID
        /// </summary>
        /// <param name="BusinessEntityGuid"></param>
        /// <param name="LockIndicator"></param>
		/// <returns>bool</returns>
        public bool SetLockIndicator(String BusinessEntityGuid, int LockIndicator)
        {
            // Overwrites the whole LockIndicator value instead of setting one bit, so passing 0
            // clears the developer lock bit 2 along with any other bits. Returns true once the
            // value is saved through SetLockIndicator, and false when the integrator is null or no
            // template has that Guid.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    SourceCode.ServiceObjectModel.Server.DataStorage.ComponentTemplate template = iNetIntegrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates.FindComponentByGuid(BusinessEntityGuid);
                    if (template != null)
                    {
                        template.LockIndicator = LockIndicator;
                        template.SetLockIndicator();
                        return true;
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }

            return false;
        }

        /// <summary>
        /// Triggered by the Browser upload.
        /// </summary>
        public bool UploadTemplate(ComponentTemplateCollection compColl, String Filename, ComponentInformation Template, String Username, out String Result)
        {
            // Upload path used by the browser. The caller may pass its own template collection,
            // which is then searched and extended instead of the integrator's. Returns true when a
            // new template row was created, which also means a write of its files was attempted
            // and OnRestartComponent fired; Result carries a message when the upload was refused
            // or cancelled.
            Result = String.Empty;
            bool bStartCodebase = false; //Client restarts Component after UploadCodebase
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();

            try
            {
                Coordinator.Open();
                String HostName = Win32Api.GetHostIpAndName().HostName;
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    UploadTemplateToIntegrator(compColl, Filename, Template, Username, ref Result, ref bStartCodebase, iNetIntegrator);
                }
            }
            finally
            {
                Coordinator.Close();
            }
            return bStartCodebase;
        }

        /// <summary>
        /// Triggered by the Designer.
        /// </summary>
        public bool UploadTemplate(String Filename, ComponentInformation Template, String Username, out String Result)
        {
            // Upload path used by the Designer. Passing null makes UploadTemplateToIntegrator use
            // the integrator's own template collection. The return value and Result mean the same
            // as in the browser overload.
            Result = String.Empty;
            bool bStartCodebase = false; //Designer restarts Component when this method returns. So no need to UploadCodebase or start the action.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();

            try
            {
                Coordinator.Open();
                String HostName = Win32Api.GetHostIpAndName().HostName;
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    UploadTemplateToIntegrator(null, Filename, Template, Username, ref Result, ref bStartCodebase, iNetIntegrator);
                }
            }
            finally
            {
                Coordinator.Close();
            }
            return bStartCodebase;
        }

        /// <summary>
        /// Stores a template and decides whether it is new, looking it up by
        /// GeneratorInformation.Guid. No match creates a row. A locked match sets Result and stores
        /// nothing. An unlocked match with the same version is overwritten only when its modified
        /// date differs and the user confirms. An unlocked match with a different version is stored
        /// as a new template with a new Guid, linked back through ParentGuid. Only the creating
        /// branches set bStartCodebase, which triggers the file write and restart at the end.
        /// </summary>
        private void UploadTemplateToIntegrator(ComponentTemplateCollection compColl, String Filename, ComponentInformation Template, String Username, ref String Result, ref bool bStartCodebase, SourceCode.ServiceObjectModel.Server.DataStorage.ServiceObjectModelIntegrator iNetIntegrator)
        {
            // A template without a version identity gets a fresh one before it is serialised, so
            // the stored XML always carries a VersionGuid.
            if (Template.VersionGuid == Guid.Empty)
                Template.VersionGuid = Guid.NewGuid();
            // A null collection means the integrator's own repository; the browser path passes a
            // collection of its own.
            if(compColl == null)
                compColl = iNetIntegrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates;

            //Checking is also done by the Designer!
            Server.DataStorage.ComponentTemplate tmpTemplate = compColl.FindComponentByGuid(Template.GeneratorInformation.Guid.ToString());
            if (tmpTemplate == null)
            {
                tmpTemplate = compColl.CreateNewComponentTemplate(String.Empty, Username);
                tmpTemplate.GUID = Template.GeneratorInformation.Guid.ToString();
                tmpTemplate.Filename = Filename;
                // Metadata is stored as the UTF-8 bytes of the template's XML, and it is read back
                // the same way through SetXml.
                tmpTemplate.Metadata = UTF8Encoding.UTF8.GetBytes(Template.GetXml());
                compColl.AddComponentTemplate(ref tmpTemplate);
                bStartCodebase = ( true );
            }
            else
            {
                if ((tmpTemplate.LockIndicator & 2) != 2) //2 = Component is locked in Developer mode
                {
                    ComponentInformation Current = ComponentInformation.SetXml(UTF8Encoding.UTF8.GetString(tmpTemplate.Metadata));
                    // Both version strings must parse as System.Version, which needs two to four
                    // numeric parts; a value such as 1 makes the constructor throw and aborts the
                    // upload.
                    Version version1 = new Version(Current.ComponentDocumentation.Version);
                    Version version2 = new Version(Template.ComponentDocumentation.Version);
                    // Version equality compares the parts numerically, so 1.0 equals 1.0, while
                    // 1.0 and 1.0.0 differ because the build part is undefined in one and 0 in the
                    // other.
                    if (version1 == version2)
                    {
                        // The same version with the same modified date means the upload matches
                        // what is stored, so nothing is written and Result stays empty.
                        if (Current.ComponentDocumentation.ModifiedDate != Template.ComponentDocumentation.ModifiedDate)
                        {
                            bool bConfirmed = false;
                            if (OnConfirmationByUser != null)
                            {
                                bConfirmed = OnConfirmationByUser.Confirm(String.Format("Do you want to replace the existing Service Object modified at {0} with Version modified at {1}?", Current.ComponentDocumentation.ModifiedDate, Template.ComponentDocumentation.ModifiedDate));
                                if (!bConfirmed)
                                    Result = "Update Process cancelled by User.";
                            }
                            // Overwriting in place keeps the template's row and Guid, so
                            // bStartCodebase stays false and no restart or file write follows.
                            if (bConfirmed)
                            {
                                tmpTemplate.Metadata = UTF8Encoding.UTF8.GetBytes(Template.GetXml());
                                tmpTemplate.Filename = Filename;
                                tmpTemplate.Update(); //Auto Inserted by the Coordinator
                            }
                        }
                    }
                    else
                    {
                        // Any version difference, higher or lower, forks the template. For
                        // example, a stored 1.0 and an uploaded 1.1 leave the 1.0 row untouched,
                        // set the upload's ParentGuid to the stored Guid and give the upload a new
                        // Guid for its own row. The Template object is changed in place, and
                        // RegisterAppInstance relies on this when it looks the template up again
                        // after uploading.
                        Guid oldIdentity = new Guid(tmpTemplate.GUID );

                        Template.ParentGuid = oldIdentity;
                        Template.GeneratorInformation.Guid = Guid.NewGuid();
                        tmpTemplate = compColl.CreateNewComponentTemplate(String.Empty, Username);
                        tmpTemplate.GUID = Template.GeneratorInformation.Guid.ToString();
                        tmpTemplate.Filename = Filename;
                        tmpTemplate.Metadata = UTF8Encoding.UTF8.GetBytes(Template.GetXml());
                        compColl.AddComponentTemplate(ref tmpTemplate);
                        bStartCodebase = (true);
                    }
                }
                else
                {
                    // A locked template is never replaced or forked; only this message reports it.
                    Result = "The Service Object is locked. Please unlock first.";
                }
            }
            //Needs to allow the Node Designer to figure out if Restart is NEEDED!
            if (bStartCodebase && tmpTemplate != null && tmpTemplate.Id > 0)
            {
                // Any exception while creating the folder or writing the file is discarded, so the
                // restart callback below still runs.
                try
                {
                    // Files go under the component repository in a folder named by ParentGuid and
                    // a subfolder named by the template's own Guid, so each version of a template
                    // gets its own folder beside its predecessors.
                    Filename = Path.Combine(Registry.ComponentRepository(), Template.ParentGuid.ToString()); //<-- old id
                    Filename = Path.Combine(Filename, Template.GeneratorInformation.Guid.ToString());
                    Directory.CreateDirectory(Filename);
                    String templateFolder = Filename;
                    Filename = Path.Combine(Filename, tmpTemplate.Filename);
                    // The file name comes from the caller, so the resolved path must stay inside
                    // the template folder; a name such as ..\x.dll resolves outside it and is not
                    // written. A file that already exists is left as it is.
                    if (IsInsideFolder(templateFolder, Filename) && !File.Exists(Filename))
                    {
                        ComponentInformation.SetMetadata(Filename, tmpTemplate.Metadata);
                    }
                }
                catch { }
                //the assemblies are then loaded by the flusher
                if (this.OnRestartComponent != null)
                    OnRestartComponent(tmpTemplate.Id);
            }
        }

        /// <summary>
		/// Temporary method to upload the Codebase after the Template.
		/// </summary>
		/// <param name="baseComponent"></param>
        private void UploadCodebase(Information.Component baseComponent, String Username, bool bSetDestinations, Byte[] Metadata)
        {
            // Stores a component binary and its modules by Guid. A new component gets a row and
            // triggers OnRestartComponent; an existing one has its binary and name updated without
            // a restart. Metadata, when given, is stored against the component Id. Modules are
            // matched by name: new ones are created, taking their destination only when
            // bSetDestinations is true and the module names a nonzero destination, while existing
            // ones only get new binaries. The result is then written to the local component
            // repository folder.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            Server.DataStorage.Component tmpComponent = null;

            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    bool bModified = true;
                    ComponentCollection compColl = iNetIntegrator.FrameworkConfig.ComponentRepository.Components;
                    tmpComponent = compColl.FindComponentByGuid(baseComponent.Guid);
                    if (tmpComponent == null)
                    {
                        tmpComponent = compColl.CreateNewComponent(string.Empty, Username);
                        tmpComponent.BinaryData = baseComponent.Binary;
                        tmpComponent.GUID = baseComponent.Guid;
                        tmpComponent.Name = baseComponent.Name;
                        compColl.AddComponent(ref tmpComponent);
                        bModified = true;
                    }
                    else
                    {
                        tmpComponent.BinaryData = baseComponent.Binary;
                        tmpComponent.Name = baseComponent.Name;
                        tmpComponent.Update();
                        // Updates do not request a restart; the check below fires only for newly
                        // created components.
                        bModified = false;
                    }
                    if (Metadata != null)
                    {
                        MetadataInfo metaInfos = new MetadataInfo();
                        metaInfos._internalConn = iNetIntegrator._internalConn;
                        metaInfos.Set(tmpComponent.Id, Metadata);
                    }
                    //Check Module
                    foreach (Information.Module moduleAuto in baseComponent.Modules)
                    {
                        Server.DataStorage.Module tmpModule = tmpComponent.Modules[moduleAuto.Name];
                        if (tmpModule == null)
                        {
                            tmpModule = tmpComponent.Modules.CreateNewModule(string.Empty, Username);
                            tmpModule.BinaryData = moduleAuto.Binary;
                            if (bSetDestinations && moduleAuto.DestinationId != 0)
                            {
                                tmpModule.DestinationId = moduleAuto.DestinationId;
                            }
                            tmpModule.Name = moduleAuto.Name;
                            tmpComponent.Modules.AddModule(ref tmpModule);
                        }
                        else
                        {
                            tmpModule.BinaryData = moduleAuto.Binary;

                            tmpModule.Update();
                        }
                    }

                    // The files are written only after all module rows are saved, so what lands on
                    // disk matches the stored rows.
                    saveToLocalCR(tmpComponent);

					if (bModified && tmpComponent != null && tmpComponent.Id > 0 && this.OnRestartComponent != null) //not when updated while restart
					{
						OnRestartComponent( tmpComponent.Id );
					}
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Retrieve the current version of the product and database.
        /// Retrieve the current version of the server database/
        /// </summary>
        /// <param name="ProductVersion"></param>
        /// <param name="DatabaseVersion"></param>
        public void GetCurrentVersion(out System.Version ProductVersion, out System.Version DatabaseVersion, out System.Version InstalledDatabaseVersion)
        {
            // Fills the three out values from Framework: the product version, the database version
            // it expects and the database version actually installed.
            ProductVersion = Framework.GetCurrentVersion();
            DatabaseVersion = Framework.GetDatabaseVersion();
            InstalledDatabaseVersion = Framework.GetInstalledDatabaseVersion();
        }

        /// <summary>
        /// Registers an application instance and its components. The application server and the
        /// instance are found by name or created. Each listed template is then uploaded through the
        /// browser overload, its instance component is found by template Id or created on the given
        /// or default destination, and each reflected module without a row gets one with access
        /// enabled. Existing rows are not changed, so repeating the call adds only what is not
        /// there yet.
        /// </summary>
        public void RegisterAppInstance(ComponentTemplateCollection compColl, String AppServerName, ref Information.ApplicationInstance InstanceInfos, String Username, DestinationDetails DestinationDetails)
        {
            // InstanceInfos.Id starts at 0 so the check after the finally can tell whether an
            // instance id was ever established.
            InstanceInfos.Id = 0;
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    if (compColl == null)
                        compColl = iNetIntegrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates;
                    Server.DataStorage.ApplicationServer AppServer = iNetIntegrator.FrameworkConfig.ApplicationServers[AppServerName];
                    if (AppServer == null)
                    {
                        AppServer = iNetIntegrator.FrameworkConfig.ApplicationServers.CreateNewApplicationServer(String.Empty, Username);
                        AppServer.Name = AppServerName;
                        iNetIntegrator.FrameworkConfig.ApplicationServers.AddApplicationServer(ref AppServer);
                    }
                    if (AppServer != null)
                    {
                        Server.DataStorage.ApplicationInstance Instance = AppServer.ApplicationInstances[InstanceInfos.Name];
                        if (Instance == null)
                        {
                            Instance = AppServer.ApplicationInstances.CreateNewApplicationInstance(String.Empty, Username);
                            Instance.Name = InstanceInfos.Name;
                            AppServer.ApplicationInstances.AddApplicationInstance(ref Instance);
                        }
                        InstanceInfos.Id = Instance.Id;
                        if(Instance != null)
                        {
                            foreach (Information.ComponentTemplate Template in InstanceInfos.Components)
                            {
                                String Result;
                                // The upload opens its own coordinator layer while this one is
                                // still open, and its Result is not examined; a locked or
                                // cancelled upload still leaves the existing template for the
                                // lookup below.
                                UploadTemplate(compColl, Template.Filename, Template.Metadata, Username, out Result);
                                ApplicationInstanceComponent InstanceComponent;
                                Server.DataStorage.ComponentTemplate InstanceTemplate;
                                // The lookup uses the Guid as it stands after the upload, which
                                // differs from the one sent when a new version was forked, because
                                // the upload changes Template.Metadata in place.
                                InstanceTemplate = compColl.FindComponentByGuid(Template.Metadata.GeneratorInformation.Guid.ToString());
                                InstanceComponent = Instance.InstanceComponents.FindByCodebaseComponentId(InstanceTemplate.Id);
                                if (InstanceComponent == null)
                                {
                                    InstanceComponent = Instance.InstanceComponents.CreateNewApplicationInstanceComponent(String.Empty, Username);
                                    InstanceComponent.CodebaseId = InstanceTemplate.Id;
                                    // New instance components go to the caller's destination, or
                                    // to the configured default destination when
                                    // DestinationDetails is null.
                                    InstanceComponent.DestinationId = DestinationDetails == null ? iNetIntegrator.FrameworkConfig.DefaultDestination : DestinationDetails.DestinationId;
                                    Instance.InstanceComponents.AddApplicationInstanceComponent(ref InstanceComponent);
                                }
                                // SqlId on the caller's template is set to the instance component
                                // id, not the template id.
                                Template.SqlId = InstanceComponent.Id;
                                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule Module in Template.Metadata.ReflectedModules)
                                {
                                    ApplicationInstanceModule InstanceModule = InstanceComponent.ApplicationInstanceModules[Module.GeneratorInformation.Name];
                                    if (InstanceModule == null)
                                    {
                                        InstanceModule = InstanceComponent.ApplicationInstanceModules.CreateNewApplicationInstanceModule(String.Empty, Username);
                                        // Module rows are created enabled, and no method rows are
                                        // created here, so every method starts on its module's
                                        // destination and access flag.
                                        InstanceModule.AccessEnabled = true;
                                        InstanceModule.ModuleName = Module.GeneratorInformation.Name;
                                        InstanceComponent.ApplicationInstanceModules.AddApplicationInstanceModule(ref InstanceModule);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
            // Thrown after the coordinator is closed, when the integrator was null or no instance
            // id was obtained.
            if (InstanceInfos.Id == 0)
            {
                throw new Exception("The Application Instance ID could not be established. Please try again.");
            }
        }
        
        /// <summary>
        /// Passes a null collection, so templates are uploaded into the integrator's own
        /// repository.
        /// </summary>
        public void RegisterAppInstance(String AppServerName, ref Information.ApplicationInstance InstanceInfos, String Username, DestinationDetails DestinationDetails)
        {
            RegisterAppInstance(null, AppServerName, ref InstanceInfos, Username, DestinationDetails);
        }

        /// <summary>
        /// Removes an instance's components and, when nothing is left, the instance and possibly
        /// its server. Only entries of type Information.Component in InstanceInfos.Components are
        /// matched, by Guid. Unknown server or instance names do nothing.
        /// </summary>
        public void UnregisterAppInstance(String AppServerName, Information.ApplicationInstance InstanceInfos, String Username)
        {
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    Server.DataStorage.ApplicationServer AppServer = iNetIntegrator.FrameworkConfig.ApplicationServers[AppServerName];
                    if (AppServer != null)
                    {
                        Server.DataStorage.ApplicationInstance Instance = AppServer.ApplicationInstances[InstanceInfos.Name];
                        if (Instance != null)
                        {
                            bool bTemplatesFound = false;
                            if (InstanceInfos != null && InstanceInfos.Components != null)
                            {
                                foreach (Object o in InstanceInfos.Components)
                                {
                                    if (o is Information.Component)
                                    {
                                        SourceCode.ServiceObjectModel.Server.Repository.Information.Component Template = o as SourceCode.ServiceObjectModel.Server.Repository.Information.Component;
                                        bTemplatesFound = true;
                                        ApplicationInstanceComponent InstanceComponent = Instance.InstanceComponents[Template.Guid];
                                        if (InstanceComponent != null)
                                        {
                                            Instance.InstanceComponents.DeleteApplicationInstanceComponent(InstanceComponent);
                                        }
                                    }
                                }
                            }
                            // If no Component entries were listed, or the instance has no
                            // components afterwards, the instance is deleted, and the server too
                            // once it has no instances. For example, an instance with three
                            // components and a request listing two keeps one component and the
                            // instance; listing all three removes the instance.
                            if (!bTemplatesFound || Instance.InstanceComponents.Count == 0)
                            {
                                AppServer.ApplicationInstances.DeleteApplicationInstance(Instance);
                                if (AppServer.ApplicationInstances.Count == 0)
                                    iNetIntegrator.FrameworkConfig.ApplicationServers.DeleteApplicationServer(AppServer);
                            }
                        }
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Removes a function filter.
        /// </summary>
		/// <param name="FunctionFilter"></param>
        public void RemoveFunctionFilter(FunctionFilter FunctionFilter)
        {
            // Deletes the filter stored under FunctionFilter.Id; an unknown id or a null
            // integrator does nothing.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    Server.DataStorage.RfcFilter tmpFilter = iNetIntegrator.FrameworkConfig.Functionfilter[FunctionFilter.Id];
                    if (tmpFilter != null)
                    {
                        iNetIntegrator.FrameworkConfig.Functionfilter.DeleteRfcFilter(tmpFilter);
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
        }

        /// <summary>
        /// Saves a function filter.
        /// </summary>
		/// <param name="functionFilter"></param>
        public int SaveFunctionFilter(FunctionFilter functionFilter, String Username)
        {
            // Creates or updates a filter keyed by its Id and returns the stored Id; 0 is returned
            // only when the integrator is null. Filtertype is set only when the row is created, so
            // an update leaves it unchanged.
            ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
            try
            {
                Coordinator.Open();
                ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
                if (iNetIntegrator != null)
                {
                    RfcFilter tmpFilter = iNetIntegrator.FrameworkConfig.Functionfilter[functionFilter.Id];
                    if (tmpFilter == null)
                    {
                        tmpFilter = iNetIntegrator.FrameworkConfig.Functionfilter.CreateNewRfcFilter(functionFilter.Filtertype, String.Empty, Username);
                        tmpFilter.Filtername = functionFilter.Filtername;
                        tmpFilter.Functionname = functionFilter.Functionname;
                        tmpFilter.Groupname = functionFilter.Groupname;
                        tmpFilter.Workspace = functionFilter.Workspace;
                        tmpFilter.Variant = functionFilter.Variant;
                        iNetIntegrator.FrameworkConfig.Functionfilter.AddRfcFilter(ref tmpFilter);
                        return tmpFilter.Id;
                    }
                    else
                    {
                        tmpFilter.Filtername = functionFilter.Filtername;
                        tmpFilter.Functionname = functionFilter.Functionname;
                        tmpFilter.Groupname = functionFilter.Groupname;
                        tmpFilter.Workspace = functionFilter.Workspace;
                        tmpFilter.Variant = functionFilter.Variant;
                        tmpFilter.Update();
                        return tmpFilter.Id;
                    }
                }
            }
            finally
            {
                Coordinator.Close();
            }
            return 0;
        }

		/// <summary>
		/// Saves the developer configuration
		/// </summary>
		/// <param name="DevInfo"></param>
		/// <param name="Username"></param>
		/// <returns>bool</returns>
		public bool SaveDeveloperConfiguration(Information.DeveloperInfo DevInfo, String Username)
		{
			// Creates the developer configuration when there is none or its Id is 0, and otherwise
			// updates it; DevInfo.Customnamespace is stored as DefaultNamespace. The result is
			// read back from FrameworkConfig.DeveloperConfig, so true means a stored configuration
			// with a positive Id exists after the call; a null integrator returns false.
			ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
			try
			{
				Coordinator.Open();
				ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(false);
				if (iNetIntegrator != null)
				{
					ServiceObjectModel.Server.DataStorage.DeveloperConfiguration tmpConfig = iNetIntegrator.FrameworkConfig.DeveloperConfig;
					if (tmpConfig == null || tmpConfig.Id == 0)
					{
						tmpConfig = iNetIntegrator.FrameworkConfig.CreateNewDeveloperConfiguration(string.Empty, Username);
						tmpConfig.BeautifyNames = DevInfo.BeautifyNames;
						tmpConfig.DefaultNamespace = DevInfo.Customnamespace;
						tmpConfig.DefaultProjectType = DevInfo.DefaultProjectType;
						iNetIntegrator.FrameworkConfig.AddDeveloperConfiguration();
					}
					else
					{
						tmpConfig.BeautifyNames = DevInfo.BeautifyNames;
						tmpConfig.DefaultNamespace = DevInfo.Customnamespace;
						tmpConfig.DefaultProjectType = DevInfo.DefaultProjectType;
						tmpConfig.Update();
					}
					return (iNetIntegrator.FrameworkConfig.DeveloperConfig.Id > 0);
				}
			}
			finally
			{
				Coordinator.Close();
			}
			return false;
		}
		
		/// <summary>
		/// The load types.
		/// </summary>
		public static RepositoryLoadTypes LoadAllTypes = RepositoryLoadTypes.WITH_BINARIES | RepositoryLoadTypes.COMPONENTS | RepositoryLoadTypes.APPLICATION_SERVER | RepositoryLoadTypes.CONNECTORS;
		
		/// <summary>
		/// Retrieves the current Service definition for component action/service and destinations.
		/// inherits: Variables.
		/// </summary>
		public ServiceObjectModelServerInformation GetComponentRepository(bool isLocalServer, String Hostname, RepositoryLoadTypes LoadTypes)
		{
			// Builds a detached snapshot of the repository for a client. The integrator is chosen
			// by isLocalServer, the host name is the caller's value or the integrator's own, and
			// each section is filled only when its RepositoryLoadTypes flag is present, which lets
			// callers keep the result small. Returns null when no integrator is available. The
			// static LoadAllTypes field names the binaries, components, application server and
			// connectors flags.
			ServiceObjectModelCoordinatorLayer Coordinator = new ServiceObjectModelCoordinatorLayer();
			try
			{
				Coordinator.Open();
				ServiceObjectModelIntegrator IntegratorServer = Coordinator.GetServiceObjectModelServer(isLocalServer);
				if (IntegratorServer != null)
				{
					ServiceObjectModelServerInformation returnServer = new ServiceObjectModelServerInformation();
					returnServer.ComputerName = Win32Api.GetHostIpAndName().HostName; //(Will also be returned by the ASP.NET service installed on the same machine.)
					// A null Hostname falls back to the integrator's HostName, while ComputerName
					// always comes from the machine running this code.
					returnServer.Name = (Hostname == null) ? IntegratorServer.HostName : Hostname; //Hostname will also be returned by the ASP.NET service installed on the same machine.
					returnServer.Port = IntegratorServer.FrameworkConfig.TcpPort;
					returnServer.DefaultDestination = IntegratorServer.FrameworkConfig.DefaultDestination;
					returnServer.DefaultLanguage = IntegratorServer.FrameworkConfig.DefaultLanguage;
					returnServer.ProtocollingEnabled = IntegratorServer.FrameworkConfig.ProtocollingEnabled;
					returnServer.IsClustered = false;
					// Added cluster name to request as an extra VS compatibility
					// kludge.
					if (Coordinator.GetClusterServiceObjectModelServers()[returnServer.ComputerName] != null)
					{
						// A machine is reported as clustered when the coordinator's cluster server
						// list has an entry for its computer name; only then is a separate
						// ClusterLayer opened to read the cluster name.
						returnServer.IsClustered = true;
						returnServer.ClusterName = ClusterName();
					}

					#region Get Developer Specific Infos
					// Developer settings and all function filters are copied only when this flag
					// is requested.
					if (ContainsLoadType(LoadTypes, RepositoryLoadTypes.DEVELOPER_SEAT_INFO))
					{
						returnServer.DeveloperInfo = new DeveloperInfo();
						returnServer.DeveloperInfo.DefaultProjectType = IntegratorServer.FrameworkConfig.DeveloperConfig.DefaultProjectType;
						returnServer.DeveloperInfo.BeautifyNames = IntegratorServer.FrameworkConfig.DeveloperConfig.BeautifyNames;
						returnServer.DeveloperInfo.Customnamespace = IntegratorServer.FrameworkConfig.DeveloperConfig.DefaultNamespace;
						foreach (RfcFilter Filter in IntegratorServer.FrameworkConfig.Functionfilter)
						{
							SourceCode.ServiceObjectModel.Server.Repository.Information.FunctionFilter tmpFilter = new SourceCode.ServiceObjectModel.Server.Repository.Information.FunctionFilter();
							tmpFilter.Id = Filter.Id;
							tmpFilter.Filtertype = Filter.Filtertype;
							tmpFilter.Filtername = Filter.Filtername;
							tmpFilter.Functionname = Filter.Functionname;
							tmpFilter.Groupname = Filter.Groupname;
							tmpFilter.Workspace = Filter.Workspace;
							tmpFilter.Variant = Filter.Variant;
							returnServer.FunctionFilterCollection.Add(tmpFilter);
						}
					}
					#endregion
					
					#region Get Callable Tempaltes
					if (ContainsLoadType(LoadTypes, RepositoryLoadTypes.COMPONENTS))
					{
						foreach (Server.DataStorage.ComponentTemplate Template in IntegratorServer.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates)
						{

							SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate ReturnTemplate = new SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate();
							ReturnTemplate.SqlId = Template.Id;
							ReturnTemplate.Description = Template.Description;
							ReturnTemplate.Filename = Template.Filename;
							ReturnTemplate.Guid = Template.GUID;
							ReturnTemplate.LockIndicator = Template.LockIndicator;
							// Template metadata is parsed from its UTF-8 XML only when
							// WITH_BINARIES is requested; otherwise Metadata is null and clients
							// must rely on the other fields.
							ReturnTemplate.Metadata = (ContainsLoadType(LoadTypes, RepositoryLoadTypes.WITH_BINARIES) ? ComponentInformation.SetXml(UTF8Encoding.UTF8.GetString(Template.Metadata)) : null);
							ReturnTemplate.ProxyModified = Template.ProxyModified; //Xml version of Metadata not present if Binaries false.
							returnServer.ComponentTemplates.Add(ReturnTemplate);
						}
					}
					#endregion
						
					#region Get Application Server
					if (ContainsLoadType(LoadTypes, RepositoryLoadTypes.APPLICATION_SERVER))
					{
						foreach (Server.DataStorage.ApplicationServer AppServer in IntegratorServer.FrameworkConfig.ApplicationServers)
						{
							SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationServer ReturnAppServer = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationServer();
							ReturnAppServer.Name = AppServer.Name;
							foreach (Server.DataStorage.ApplicationInstance AppInstance in AppServer.ApplicationInstances)
							{
								SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance ReturnAppInstance = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance();
								ReturnAppInstance.Name = AppInstance.Name;
								ReturnAppInstance.Id = AppInstance.Id;
                                ReturnAppInstance.AccessEnabled = AppInstance.AccessEnabled;
								ReturnAppServer.Instances.Add(ReturnAppInstance);
								foreach (ApplicationInstanceComponent InstanceComponent in AppInstance.InstanceComponents)
								{
									SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationComponent ReturnInstanceComponent = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationComponent();
									ReturnInstanceComponent.Id = InstanceComponent.Id;
									// These flags steer later edits: components are sent with
									// IsService false and services with IsService true, and
									// ChangeAccess, ChangeDestination and ChangeDescription
									// dispatch on them.
									ReturnInstanceComponent.IsService = false;
                                    // Component access is always reported as true, because access
                                    // is stored on module and method rows, and those are what
                                    // GetDestinationSettings checks.
                                    ReturnInstanceComponent.AccessEnabled = true;
									ReturnInstanceComponent.DestinationId = InstanceComponent.DestinationId;
									ReturnInstanceComponent.Description = InstanceComponent.Description;
									ReturnInstanceComponent.CodebaseId = InstanceComponent.CodebaseId;
									// Filename and, with WITH_APPLICATION_BINARIES, the metadata
									// come from the template the instance component is based on,
									// read through getCodebaseComponentInfo.
									ReturnInstanceComponent.Filename = InstanceComponent.getCodebaseComponentInfo().Filename;
									ReturnInstanceComponent.Metadata = (ContainsLoadType(LoadTypes, RepositoryLoadTypes.WITH_APPLICATION_BINARIES) ? SourceCode.ServiceObjectModel.Core.Metadata.ComponentInformation.SetXml(UTF8Encoding.UTF8.GetString(InstanceComponent.getCodebaseComponentInfo().Metadata)) : null);
									ReturnAppInstance.Components.Add(ReturnInstanceComponent);
									foreach (ApplicationInstanceModule InstanceModule in InstanceComponent.ApplicationInstanceModules)
									{
										SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationService ReturnInstanceModule = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationService();
										ReturnInstanceModule.Id = InstanceModule.Id;
										ReturnInstanceModule.IsService = true;
										ReturnInstanceModule.AccessEnabled = InstanceModule.AccessEnabled;
										ReturnInstanceModule.DestinationId = InstanceModule.DestinationId;
										ReturnInstanceModule.Description = InstanceModule.Description;
										ReturnInstanceModule.ModuleName = InstanceModule.ModuleName;
										ReturnInstanceComponent.Services.Add(ReturnInstanceModule);
										foreach (ApplicationInstanceMethod InstanceMethod in InstanceModule.ApplicationInstanceMethods)
										{
											SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationMethod ReturnInstanceMethod = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationMethod();
											ReturnInstanceMethod.Id = InstanceMethod.Id;
											ReturnInstanceMethod.IsService = false;
											// ParentServiceId is what SetMethodAccess and
											// SetMethodDestination use to find the module when a
											// method has no row of its own.
											ReturnInstanceMethod.ParentServiceId = ReturnInstanceModule.Id;
											ReturnInstanceMethod.AccessEnabled = InstanceMethod.AccessEnabled;
											ReturnInstanceMethod.DestinationId = InstanceMethod.DestinationId;
											ReturnInstanceMethod.Description = InstanceMethod.Description;
											ReturnInstanceMethod.MethodName = InstanceMethod.MethodName;
											ReturnInstanceModule.Methods.Add(ReturnInstanceMethod);							
										}							
									}
								}							
							}
							returnServer.ApplicationServers.Add(ReturnAppServer);
						}
					}
					#endregion
					#region Get Connectors
					if (ContainsLoadType(LoadTypes, RepositoryLoadTypes.CONNECTORS))
					{

						// Connectors are also searched on the local integrator. If one points to
						// an existing file whose name, compared case-insensitively, is
						// sourcecode.serviceobjectmodel.erp.connect.dll, that path replaces the
						// proxy path of every connector returned below. If several match, the last
						// one found wins.
						ServiceObjectModelIntegrator iNetIntegrator = Coordinator.GetServiceObjectModelServer(true); //Local Connectors!
						String ErpProxyPath = "";
						foreach (Server.DataStorage.Connector Connector in iNetIntegrator.FrameworkConfig.Connectors)
						{
							if (Path.GetFileName(Connector.Path).ToLower() == "sourcecode.serviceobjectmodel.erp.connect.dll")
								if (File.Exists(Connector.Path))
									ErpProxyPath = Connector.Path;
						}
						// The returned connectors, destination classes and destinations come from
						// the selected integrator, which may differ from the local one used for
						// the path search.
						foreach (SourceCode.ServiceObjectModel.Server.DataStorage.Connector Connector in IntegratorServer.FrameworkConfig.Connectors)
						{
							SourceCode.ServiceObjectModel.Server.Repository.Information.Connector ReturnConnector = new SourceCode.ServiceObjectModel.Server.Repository.Information.Connector();
							ReturnConnector.Name = Connector.Name;
							//Proxy Version is used to compare AND serialise datetime of assembly
							// Do not cast to string! Keep the native type. (string == BadHack)
							ReturnConnector.Proxypath = (string.IsNullOrEmpty(ErpProxyPath)) ? Connector.Path : ErpProxyPath; //otherwise the Erp Connector will be used if installed. (For InternalRequest)
							foreach (DestinationClass DestinationClass in Connector.DestinationClasses)
							{
								SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass ReturnDestinationClass = new SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass();
								ReturnDestinationClass.Name = DestinationClass.Name;
								ReturnConnector.DestinationClasses.Add(ReturnDestinationClass);
								foreach (Server.DataStorage.Destination Destination in DestinationClass.Destinations)
								{
									SourceCode.ServiceObjectModel.Server.Repository.Information.Destination ReturnDestination = new SourceCode.ServiceObjectModel.Server.Repository.Information.Destination();
									ReturnDestination.Name = Destination.Name;
									ReturnDestination.ShareWithOthers = Destination.ShareWithOthers;
									ReturnDestination.SqlId = Destination.Id;
									foreach (Server.DataStorage.DestinationSetting Setting in Destination.DestinationSettings)
									{
										SourceCode.ServiceObjectModel.Server.Repository.Information.DestinationSetting ReturnDestinationSetting = new SourceCode.ServiceObjectModel.Server.Repository.Information.DestinationSetting();
										// Only the key name and value of each setting are sent;
										// unlike GetDestinationSettings, the key type is left out.
										ReturnDestinationSetting.Identifier = Setting.KeyNameCloneOfMetadata;
										ReturnDestinationSetting.Value = Setting.KeyValue;
										ReturnDestination.Settings.Add(ReturnDestinationSetting);
									}				
									ReturnDestinationClass.Destinations.Add(ReturnDestination);
								}							
							}
							returnServer.Connectors.Add(ReturnConnector);
						}
					}
					#endregion
					#region Get Foreign Coordinators
					if (ContainsLoadType(LoadTypes, RepositoryLoadTypes.FOREIGN_COORDINATORS))
					{
						// Foreign coordinators are returned as host name and port, the same two
						// values that AddForeignCoordinator and UpdateForeignCoordinator accept.
						foreach (ForeigniNetCoordinator Coordinator2 in IntegratorServer.FrameworkConfig.ForeigniNetCoordinators)
						{
							SourceCode.ServiceObjectModel.Server.Repository.Information.ForeignCoordinator returnCoordinator = new SourceCode.ServiceObjectModel.Server.Repository.Information.ForeignCoordinator();
							returnCoordinator.Hostname = Coordinator2.Name;							
							returnCoordinator.Port = Coordinator2.Port;
							returnServer.ForeignCoordinators.Add(returnCoordinator);
						}
					}
					#endregion

                    return returnServer;
				}
			}
			finally 
			{
                Coordinator.Close();
			}

			return null;
		}

		/// <summary>
		/// True only when every bit of checkagainst is present in combined; for example, COMPONENTS
		/// combined with CONNECTORS matches either single flag but not a flag that was not combined
		/// in.
		/// </summary>
		private bool ContainsLoadType(RepositoryLoadTypes combined, RepositoryLoadTypes checkagainst)
		{
			return ((combined & checkagainst) == checkagainst);
		}

        /// <summary>
        /// Resolves both paths to full form and checks for a prefix match, ignoring case. A
        /// trailing separator is added to the base so that a base of C:\repo does not accept
        /// C:\repository\a.dll.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        #region free NON home made method!
        private void createDir(string filedir)
        {
            // The argument is a file path, so only its directory part is created, including any
            // parent folders that do not exist yet.
            filedir = Path.GetDirectoryName(filedir);
            if (!Directory.Exists(filedir)) { Directory.CreateDirectory(filedir); }
            //if you wanna create dll's with subdirs....
        }
        private void saveFile(string filepath, byte[] binary)
        {
            //make sure that dir exsists
            createDir(filepath);
            // FileMode.Create truncates an existing file, so a repeated save replaces the old
            // contents instead of appending.
            FileStream fs = new FileStream(filepath, FileMode.Create);
            try
            {
                fs.Write(binary, 0, binary.Length);
            }
            finally
            {
                // Closing in finally releases the file handle even when Write throws.
                fs.Close();
            }
        }

        private void deleteAllFiles(string filedir)
        {
        }

        /// <summary>
        /// Writes a stored component and its modules as DLL files into a folder named by the
        /// component GUID under the component repository. Components with an Id of 0 are skipped,
        /// as is a GUID that would resolve outside the repository. Each file is named from the
        /// component or module Name plus .dll and is skipped if that name resolves outside the
        /// folder; existing files with the same names are overwritten.
        /// </summary>
        private void saveToLocalCR(Server.DataStorage.Component c)
        {
            if (c != null && c.Id != 0)
            {
                string compRepPath = Path.Combine(Registry.ComponentRepository(), c.GUID);
                if (!IsInsideFolder(Registry.ComponentRepository(), compRepPath))
                    return;

                deleteAllFiles(compRepPath);

                //save component
                string temp = Path.Combine(compRepPath, c.Name + ".dll");
                if (IsInsideFolder(compRepPath, temp))
                    saveFile(temp, c.BinaryData);

                //extract modules
                foreach (Server.DataStorage.Module mod in c.Modules)
                {
                    temp = Path.Combine(compRepPath, mod.Name + ".dll");
                    if (IsInsideFolder(compRepPath, temp))
                        saveFile(temp, mod.BinaryData);
                }
            }
        }
        #endregion
	}
}
