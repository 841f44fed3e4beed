/*
 * Hosts the service assembly inside the SmartObject server. GetConfigSection declares four
 * configuration keys; DescribeSchema checks them, logs in once and builds the service objects;
 * Execute hands one request to the ServiceObjectBase subclass it names. Init stores the
 * marshalling objects that the server client and each executed object receive, so it has to run
 * before them. The remote client and the management server client are created on first use and
 * cached in fields, and setters let other instances be supplied. Configuration values reach the
 * remote client through a fresh ServiceContext built by GetServiceContext.
 */
namespace SourceCode.SmartObjects.Services.AssureSign
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Reflection;

    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.SmartObjects.Services.AssureSign.Clients;
    using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
    using SourceCode.SmartObjects.Services.AssureSign.Properties;
    using SourceCode.SmartObjects.Services.AssureSign.ServiceObjects;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    /// <summary>
    /// The AssureSign SmartObject service
    /// </summary>
    public class AssureSignService : ServiceAssemblyBase, IHostableType
    {
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        private ILogger _logger;
        private IAssureSignClient _assureSignClient;
        private IServiceManagementServerClient _serviceManagementServerClient;

        public IServiceMarshalling ServiceMarshalling
        {
            get { return _serviceMarshalling; }
        }

        public IServerMarshaling ServerMarshalling
        {
            get { return _serverMarshalling; }
        }

        public IAssureSignClient AssureSignClient
        {
            get
            {
                // Built once, from the configuration as it stands at first access; later
                // configuration changes do not reach this cached client unless the setter replaces
                // it.
                if (_assureSignClient == null)
                {
                    _assureSignClient = new AssureSignClient(GetServiceContext());
                }
                return _assureSignClient;
            }

            set { _assureSignClient = value; }
        }

        public IServiceManagementServerClient ServiceManagementServerClient
        {
            get
            {
                // Depends on ServerMarshalling, so reading this before Init hands a null
                // marshalling object to the client.
                if (_serviceManagementServerClient == null)
                {
                    _serviceManagementServerClient = new ServiceManagementServerClient(ServerMarshalling);
                }
                return _serviceManagementServerClient;
            }

            set { _serviceManagementServerClient = value; }
        }

        /// <summary>
        /// Gets the configuration Section
        /// </summary>
        /// <returns>string</returns>
        public override string GetConfigSection()
        {
            try
            {
                // The environment defaults to the first key enumerated from
                // Constants.ENVIRONMENTS; DescribeSchema later rejects any value whose host is not
                // one of its keys.
                Service.ServiceConfiguration.Add("Cytemex AssureSign Environment", true, Constants.ENVIRONMENTS.ElementAt(0).Key, false);
                Service.ServiceConfiguration.Add("API Username", true, string.Empty, false);
                Service.ServiceConfiguration.Add("API Key", true, string.Empty, true);
                Service.ServiceConfiguration.Add("Context Username", true, string.Empty, false);

                Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
                Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode = AuthenticationMode.Static;
            }
            catch (Exception ex)
            {
                // Errors are recorded on the package instead of propagating, and the base section
                // is still returned.
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
            }

            return base.GetConfigSection();
        }

        /// <summary>
        /// Creates the Service Objects  
        /// </summary>
        public override string DescribeSchema()
        {
            try
            {
                // Only an unnamed service gets the default name and resource display text, so a
                // name already set by the host is kept.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    Service.Name = "AssureSignService";

                    Service.MetaData.DisplayName = Resources.DefaultServiceDisplayName;
                    Service.MetaData.Description = Resources.DefaultServiceDescription;
                }
                
                // Trimming keeps stray spaces out of the login; a missing value makes Trim throw,
                // and the outer catch turns that into an error message.
                Service.ServiceConfiguration["API Key"] = ((string)Service.ServiceConfiguration["API Key"]).Trim();
                Service.ServiceConfiguration["API Username"] = ((string)Service.ServiceConfiguration["API Username"]).Trim();
                Service.ServiceConfiguration["Context Username"] = ((string)Service.ServiceConfiguration["Context Username"]).Trim();

                var match = System.Text.RegularExpressions.Regex.Matches(((string)Service.ServiceConfiguration["Cytemex AssureSign Environment"]).Trim().ToLowerInvariant(), @"^(?:[^:\n]+://)?([^:#/\n]*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (match.Count == 1)
                {
                    var domain = match[0].Groups[1].Value;
                    // Only a known environment host is accepted, and it is written back in bare
                    // form, so GetServiceContext passes the host alone rather than the full URL.
                    if (Constants.ENVIRONMENTS.ContainsKey(domain))
                    {
                        Service.ServiceConfiguration["Cytemex AssureSign Environment"] = domain;
                    } else
                    {
                        ThrowHelper.ThrowGenericException(Errors.InvalidAccountUrlException);
                    }
                }
                else
                {
                    ThrowHelper.ThrowGenericException(Errors.InvalidAccountUrlException);
                }


                // To ensure service configs are correct, we login at least once
                AssureSignClient.Login();

                // The Contains check lets describe run again on an existing schema without
                // creating the folder twice.
                if (!Service.ServiceFolders.Contains("Management"))
                {
                    Service.ServiceFolders.Create(new ServiceFolder("Management", new MetaData("Management", "")));
                }

                // Each type in this assembly that derives from ServiceObjectBase and has a public
                // method named DescribeServiceObject contributes one service object. Invoke with a
                // null target and no arguments works only for a parameterless static method; any
                // other shape throws and fails the whole describe.
                foreach (var descriptionMethod in System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                                                    .Where(p => p.IsSubclassOf(typeof(ServiceObjectBase)))
                                                    .ToList()
                                                    .Select(type => type.GetMethod("DescribeServiceObject"))
                                                    .Where(descMethod => descMethod != null))
                {
                    Service.ServiceFolders["Management"].Add(Service.ServiceObjects.Create((ServiceObject)descriptionMethod.Invoke(null, null)));
                }


                // For an existing instance, template objects are read back from the server's
                // stored instance XML, so describing again keeps them instead of dropping them.
                if (ServiceInstanceGuid != Guid.Empty)
                {
                    var serviceInstanceXml = this.ServiceManagementServerClient.GetServiceInstance(this.ServiceInstanceGuid);
                    if (!string.IsNullOrEmpty(serviceInstanceXml))
                    {
                        var doc = new System.Xml.XmlDocument();
                        doc.LoadXml(serviceInstanceXml);

                        // Picks objects whose service metadata carries a TemplateID key, which
                        // separates template objects from the management ones added above.
                        const string xpath = @"serviceinstance/serviceobject/objects/object[metadata/service/key[@name='TemplateID']]";

                        var objectsNodes = doc.SelectNodes(xpath);

                        // The folder is created only when a template node exists, which is also
                        // the only case in which the loop below indexes it.
                        if (objectsNodes.Count > 0 && !Service.ServiceFolders.Contains("Templates"))
                        {
                            Service.ServiceFolders.Create(new ServiceFolder("Templates", new MetaData("Templates", "")));
                        }

                        foreach (System.Xml.XmlNode objectNode in objectsNodes)
                        {
                            Service.ServiceFolders["Templates"].Add(Service.ServiceObjects.Create(ServiceObjectGenerator.ServiceObjectFromXml(objectNode))); 
                        }
                    }
                }


                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }

            return base.DescribeSchema();
        }

        /// <summary>
        /// Executes the specified service object method
        /// </summary>
        public override void Execute()
        {
            // Cleared first, so a failure below cannot leave an earlier call's result table in the
            // package.
            ServicePackage.ResultTable = null;

            try
            {
                var serviceContext = GetServiceContext();

                // Only the first service object of the request is executed; its typeName property
                // names the class that implements it.
                var soBase = Service.ServiceObjects[0];

                var typeName = soBase.MetaData.ServiceProperties["typeName"].ToString();
                var args = new object[] { soBase, serviceContext, ServiceMarshalling, ServerMarshalling };
                ServiceObjectBase soObject;
                try
                {
                    // Type.GetType returns null for an unknown name, and CreateInstance then
                    // throws; that and any constructor failure become one generic message. The
                    // constructor must accept the service object, the context and both marshalling
                    // objects, in that order.
                    soObject = (ServiceObjectBase)Activator.CreateInstance(Type.GetType(typeName), args);
                }
                catch (Exception)
                {
                    throw new Exception("Unable to locate the specified type");
                }

                ServicePackage.ResultTable = soObject.Execute();

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        public override void Extend()
        {
            throw new NotImplementedException("Service Object \"Extend()\" is not implemented.");
        }

        /// <summary>
        /// Initializes the service Assembly
        /// </summary>
        /// <param name="serviceMarshalling">IServiceMarshalling</param>
        /// <param name="serverMarshaling">IServerMarshaling</param>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            // Execute and the ServiceManagementServerClient getter read these fields, so Init must
            // come before them.
            _serverMarshalling = serverMarshaling;
            _serviceMarshalling = serviceMarshalling;
            _logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));
        }

        public void Unload()
        {
        }

        private IServiceContext GetServiceContext()
        {
            // A new context on every call, built from the trimmed and normalized configuration;
            // AccountID and the session token start unset.
            return new ServiceContext((string)Service.ServiceConfiguration["API Key"], (string)Service.ServiceConfiguration["API Username"], (string)Service.ServiceConfiguration["Context Username"], (string)Service.ServiceConfiguration["Cytemex AssureSign Environment"]);
        }
    }
}
