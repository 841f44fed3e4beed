namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    #region NameSpaces

    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Services.Management;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;
    using ServiceInstance = SourceCode.SmartObjects.Authoring.ServiceInstance;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion
   
    /// <summary>
    /// SharePoint service class, used for SharePoint service configuration
    /// </summary>
    public class SharePointService : IDisposable
    {
        #region Private Fields
        private SmoMgntServers _smoMngtServers;
        private ServiceInstanceCollection _serviceInstances;
        #endregion
        #region Public Properties
        /// <summary>
        /// SharePoint Service identifier 
        /// </summary>
        public static Guid SharePointServiceTypeId => new Guid("88B2A503-EA7C-479C-804E-AC2EC96D75BC");

        /// <summary>
        /// SharePoint Global Integration Service identifier
        /// </summary>
        public static Guid IntegrationServiceTypeId => new Guid("665AF1F6-C6A8-468D-A7FE-FE3B46066A30");

        /// <summary>
        /// SharePoint Azure Active Directory Service identifier
        /// </summary>
        public static Guid AADServiceTypeId => new Guid("B2529BFA-C248-4DDC-9125-06CBBFE97428");


        /// <summary>
        /// Service Id
        /// </summary>
        public Guid Id { get; internal set; }

        /// <summary>
        /// Service Name
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Service Display Name
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// SharePoint Service Configuration object. 
        /// </summary>
        public SharePointServiceConfig ServiceConfig { get; set; }

        /// <summary>
        /// gets the service instances configured for this service
        /// </summary>
        public ServiceInstanceCollection ServiceInstances
        {
            get
            {
                // The list is fetched once for this service type and reused; ClearCache clears the
                // server-side cache but not this field.
                return _serviceInstances ?? (_serviceInstances = _smoMngtServers.GetServiceInstances(this.Id));
            }
        }

        #endregion
        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="serviceTypeId"></param>
        /// <param name="hostServerConnString"></param>
        public SharePointService(Guid serviceTypeId, string hostServerConnString):
            this(serviceTypeId, new SmoMgntServers(hostServerConnString))
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="serviceTypeId"></param>
        /// <param name="hostServerConnString"></param>
        public SharePointService(Guid serviceTypeId, string hostServerConnString, Guid serviceInstanceGuid, Guid serviceTypeGuid, string serviceInstanceXml, string serviceTypeXml)
            : this(serviceTypeId, new SmoMgntServers(hostServerConnString, serviceInstanceGuid, serviceTypeGuid, serviceInstanceXml, serviceTypeXml))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceTypeId"></param>
        /// <param name="smoMgntServers"></param>
        internal SharePointService(Guid serviceTypeId, SmoMgntServers smoMgntServers)
        {
            Id = serviceTypeId;
            // A fresh config starts with Integrated authentication until LoadDefaultConfig or
            // LoadServiceInstance fills it in.
            ServiceConfig = new SharePointServiceConfig();
            _smoMngtServers = smoMgntServers;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Clears the cache. 
        /// </summary>
        public void ClearCache()
        {
            _smoMngtServers.ClearCache();
        }

        /// <summary>
        /// Checks the Service Instance existence by name  
        /// </summary>
        /// <param name="serviceInstanceName"></param>
        /// <returns>Returns true if Service Instance with the specified name exists, and false if it does not. </returns>
        public bool Exists(string serviceInstanceName)
        {
            return _smoMngtServers.ServiceInstanceExists(serviceInstanceName);
        }


        /// <summary>
        /// Loads the default service specific (SharePoint service) configuration.
        /// </summary>
        public void LoadDefaultConfig()
        {
            var serviceTypeInfo = _smoMngtServers.GetServiceTypeConfigInfo(this.Id);

            // ToDictionary throws if two settings share a name.
            ServiceConfig.ConfigSettings = serviceTypeInfo.ConfigSettings.ToDictionary(s => s.Name, s => s.Value);
        }


        /// <summary>
        /// Loads all the available service instances defined for this service and coverts them into SharePointServiceInstance object
        /// </summary>
        /// <returns>returns a list of SharePointServiceInstance objects configured for this service</returns>
        public IEnumerable<SharePointServiceInstance> GetServiceInstances()
        {
            // ServiceInstances is cached after the first call, so instances added later do not
            // show until a new SharePointService is created.
            return ServiceInstances?.Cast<ServiceInstance>().Select(svcInstance => LoadServiceInstance(svcInstance)).ToList();
        }
        
        public IEnumerable<ServiceInstanceInfo> GetServiceInstancesCompact()
        {
            return _smoMngtServers.GetServiceInstancesCompact(this.Id);
        }

        /// <summary>
        /// Gets a unique identifier for a specific instance of this service.
        /// </summary>
        /// <param name="serviceInstanceName">Service instance name</param>
        /// <returns>The service instance GUID</returns>
        public Guid GetServiceInstanceGuid(string serviceInstanceName)
        {
            return _smoMngtServers.SmoManagementServer.GetServiceInstanceGuid(this.Id, serviceInstanceName);
        }

        /// <summary>
        /// converts the Generic SMO Service Instance into a Typed SharePointServiceInstance 
        /// </summary>
        /// <param name="svcInstance"></param>
        /// <returns></returns>
        internal SharePointServiceInstance LoadServiceInstance(ServiceInstance svcInstance)
        {
            //Get the service instance specific data object. Service Instance is a wrapper and do not contain much service instance specific config
            var svcInstanceObject = new SharePointServiceInstance(svcInstance, _smoMngtServers);

            //Get the service instace configuration XML
            var svcInstanceConfig = _smoMngtServers.GetExistingServiceInstanceConfigInfo(svcInstance.Guid);

            //Service Instance basic properties
            svcInstanceObject.Name = svcInstance.Name;
            svcInstanceObject.DisplayName = svcInstance.DisplayName;
            svcInstanceObject.Description = svcInstance.Metadata.Description;

            //Get the service settings defined in this service instance. It will include all the settings defined in the base service. 
            svcInstanceObject.Service.ServiceConfig.ConfigSettings = svcInstanceConfig.ConfigSettings.ToDictionary(s => s.Name, s => s.Value);

            // Enum and bool values are stored as their ToString forms so UpdateServiceAuthSettings
            // can parse them back with Enum.Parse and bool.Parse.
            svcInstanceObject.Service.ServiceConfig.AuthSettings["AuthenticationMode"] = svcInstanceConfig.ServiceAuthentication.AuthenticationMode.ToString();
            // This writes the key "UserName", while SharePointServiceConfig seeds "Username" and
            // UpdateServiceAuthSettings reads "Username"; the dictionary is case-sensitive, so
            // both keys end up present side by side.
            svcInstanceObject.Service.ServiceConfig.AuthSettings["UserName"] = svcInstanceConfig.ServiceAuthentication.UserName;
            svcInstanceObject.Service.ServiceConfig.AuthSettings["Password"] = svcInstanceConfig.ServiceAuthentication.Password;
            svcInstanceObject.Service.ServiceConfig.AuthSettings["EnforceImpersonation"] = svcInstanceConfig.ServiceAuthentication.EnforceImpersonation.ToString();
            svcInstanceObject.Service.ServiceConfig.AuthSettings["OAuthResourceId"] = svcInstanceConfig.ServiceAuthentication.OAuthResourceId;
            svcInstanceObject.Service.ServiceConfig.AuthSettings["OAuthResourceAudience"] = svcInstanceConfig.ServiceAuthentication.OAuthResourceAudience;
            svcInstanceObject.Service.ServiceConfig.AuthSettings["RetainPassword"] = svcInstanceConfig.ServiceAuthentication.RetainPassword.ToString();

            //Term Store has been configured for this SharePoint Service instance
            if (svcInstanceConfig.ConfigSettings.Contains(Resources.label_TermStoreId))
            {
                var termStoreId = svcInstanceConfig.ConfigSettings[Resources.label_TermStoreId].Value;
                // An empty term store id becomes the empty-Guid string, so readers always get a
                // parseable Guid when the setting exists.
                svcInstanceObject.Service.ServiceConfig.ConfigSettings[Resources.label_TermStoreId] = string.IsNullOrEmpty(termStoreId) ? Guid.Empty.ToString() : termStoreId;
            }
            
            //Return the invidual service instance wrapper that now has all the required configuration
            return svcInstanceObject;
        }

        /// <summary>
        /// Loads an existing Service Instance configuration and tranforms it into Strongly Typed SharePointService object
        /// </summary>
        /// <param name="serviceInstanceId">Service Instance Guid</param>
        /// <returns>if found returns the strongly type object else returns null</returns>
        public SharePointServiceInstance LoadServiceInstance(Guid serviceInstanceId)
        {
            // The lookup is scoped by this service type Id as well as the instance Guid.
            var svcInstance = _smoMngtServers.GetServiceInstance(this.Id, serviceInstanceId);
    
            return LoadServiceInstance(svcInstance);
        }

        /// <summary>
        /// Loads an existing SharePoint Service Instance through its name and transforms it to a strongly typed SharePoint Service Instance object
        /// </summary>
        /// <param name="serviceInstanceName">Service Instance name</param>
        /// <returns>Returns the Service Instance object, if found else it returns null</returns>
        public SharePointServiceInstance LoadServiceInstance(string serviceInstanceName)
        {
            // The name match is an exact ordinal comparison. Every instance is scanned lazily
            // until the first match, and null is returned when none matches.
            return ServiceInstances.Cast<ServiceInstance>().Where(servInstance => servInstance.Name.Equals(serviceInstanceName)).Select(servInstance => LoadServiceInstance(servInstance)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the existing service instance by name. 
        /// </summary>
        /// <param name="serviceInstanceName">Name of the service instance.</param>
        /// <returns></returns>
        public ServiceInstance GetServiceInstance(string serviceInstanceName)
        {
            // The Guid is resolved by name first and then loaded within this service type.
            var instanceGuid = GetServiceInstanceGuid(serviceInstanceName);

            return _smoMngtServers.GetServiceInstance(Id, instanceGuid);
        }

        public string GetServiceInstanceXml(Guid serviceTypeGuid, string serviceInstanceName)
        {
            return _smoMngtServers.GetServiceInstanceXml(serviceTypeGuid, serviceInstanceName);
        }

        /// <summary>
        /// creates a new service instance based upon the config provided
        /// </summary>
        /// <param name="configSettings">Service instance configuration settings</param>
        /// <returns>created service instance guid</returns>
        public Guid CreateServiceInstance(Dictionary<string, string> configSettings, Dictionary<string, string> authSettings)
        {
            return CreateServiceInstance(null, null, null, configSettings, authSettings);
        }

        public Guid CreateServiceInstance(string systemName, string displayName, string description, Dictionary<string, string> configSettings, ServiceAuthentication serviceAuth)
        {
            var authSettings = new Dictionary<string, string>();
            authSettings.Add("AuthenticationMode", serviceAuth.AuthenticationMode.ToString());
            authSettings.Add("Username", serviceAuth.UserName);
            authSettings.Add("Password", serviceAuth.Password);
            authSettings.Add("EnforceImpersonation", serviceAuth.EnforceImpersonation.ToString());
            authSettings.Add("OAuthResourceId", serviceAuth.OAuthResourceId);
            authSettings.Add("OAuthResourceAudience", serviceAuth.OAuthResourceAudience);
            // The overload taking a ServiceAuthentication copies OAuthResourceAudience from the
            // source object. That object carries no retain flag, and a new instance has no stored
            // password to retain, so RetainPassword is false.
            authSettings.Add("RetainPassword", "false");
            return CreateServiceInstance(systemName, displayName, description, configSettings, authSettings);
        }

        /// <summary>
        /// creates a new service instance based upon the config provided
        /// </summary>
        /// <param name="systemName">Service instance name</param>
        /// <param name="configSettings">Service instance configuration settings</param>
        /// <returns>created service instance guid</returns>
        public Guid CreateServiceInstance(string systemName, string displayName, string description, Dictionary<string, string> configSettings, Dictionary<string, string> authSettings)
        {
            var serviceConfig = _smoMngtServers.GetServiceTypeConfigInfo(this.Id);
            // The type's default config is fetched, the caller's values are overlaid, and the
            // result is serialised as the new instance's config XML.
            UpdateServiceSettings(configSettings, authSettings, serviceConfig);
            var serviceInstance = ServiceInstance.Create(serviceConfig.WriteXml());

            // Registration without a name is used only when name, display name and description are
            // all empty; any one of them selects the named overload.
            if (string.IsNullOrEmpty(systemName) && string.IsNullOrEmpty(displayName) && string.IsNullOrEmpty(description))
                _smoMngtServers.RegisterServiceInstance(this.Id, serviceInstance.Guid, serviceConfig.WriteXml());
            else
                _smoMngtServers.RegisterServiceInstance(this.Id, serviceInstance.Guid, systemName, displayName, description, serviceConfig.WriteXml());
            return serviceInstance.Guid;
        }

        public void UpdateServiceInstance(Guid instanceGuid, string systemName, string displayName, string description, Dictionary<string, string> configSettings, Dictionary<string, string> authSettings)
        {
            // The service type defaults are looked up with this.Id and supply only the Version
            // value copied below.
            var serviceConfigDefault = _smoMngtServers.GetServiceTypeConfigInfo(this.Id);
            var serviceConfig = _smoMngtServers.GetExistingServiceInstanceConfigInfo(instanceGuid);
            UpdateServiceSettings(configSettings, authSettings, serviceConfig);
            //Ensure the smart object is aware of the version
            if (serviceConfig.ConfigSettings[SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.label_Version] != null && serviceConfigDefault.ConfigSettings[SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.label_Version] != null)
            {
                // The stored instance takes the type's current Version value, replacing any value
                // the caller passed in configSettings.
                serviceConfig.ConfigSettings[SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.label_Version].Value = serviceConfigDefault.ConfigSettings[SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.label_Version].Value;
            }
            _smoMngtServers.UpdateServiceInstance(this.Id, instanceGuid, systemName, displayName, description, serviceConfig.WriteXml());
        }

        public void UpdateServiceInstanceAuthentication(Guid instanceGuid, Dictionary<string, string> authSettings)
        {
            var serviceConfig = _smoMngtServers.GetExistingServiceInstanceConfigInfo(instanceGuid);
            // Only the authentication part of the existing config is changed and written back;
            // other settings keep their stored values.
            UpdateServiceAuthSettings(authSettings, serviceConfig);
            _smoMngtServers.UpdateServiceInstanceAuthentication(instanceGuid, serviceConfig.ServiceAuthentication);
        }

        public ServiceAuthenticationInfo LoadServiceInstanceAuthentication(Guid instanceGuid)
        {
            var serviceConfig = _smoMngtServers.GetExistingServiceInstanceConfigInfo(instanceGuid);
            return serviceConfig.ServiceAuthentication;
        }

        /// <summary>
        /// Deletes the service instances by their guids.
        /// </summary>
        /// <param name="smoSvcIds">Guids of the servcie instances</param>
        internal void DeleteServiceInstances(Guid[] smoSvcIds)
        {
            foreach (var smoSvcId in smoSvcIds)
            {
                // The second argument is false for every deletion; one failure stops the loop, and
                // the remaining ids are not deleted.
                _smoMngtServers.DeleteServiceInstance(smoSvcId, false);
            }
        }
        #endregion
        #region Private Methods
        private void UpdateServiceSettings(Dictionary<string, string> configSettings, Dictionary<string, string> authSettings, ServiceConfigInfo serviceConfig)
        {
            foreach (var configSetting in configSettings)
            {
                // Each key must already exist in the service type's settings; the indexer only
                // assigns Value and adds no new settings.
                serviceConfig.ConfigSettings[configSetting.Key].Value = configSetting.Value;
            }

            UpdateServiceAuthSettings(authSettings, serviceConfig);
        }

        private void UpdateServiceAuthSettings(Dictionary<string, string> authSettings, ServiceConfigInfo serviceConfig)
        {
            // An empty authSettings leaves the stored authentication untouched, so callers can
            // update config settings alone.
            if (authSettings.Count > 0)
            {
                // Enum.Parse throws if "AuthenticationMode" is absent or not a defined member
                // name; any non-empty authSettings must carry this key.
                var mode = (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), authSettings["AuthenticationMode"]);
                if (mode == AuthenticationMode.UsernameAndPassword)
                {
                    // In UsernameAndPassword mode the keys "Username", "Password" and
                    // "RetainPassword" must all be present, and RetainPassword must parse as a
                    // bool, or this throws.
                    serviceConfig.ServiceAuthentication.UserName = authSettings["Username"];
                    serviceConfig.ServiceAuthentication.Password = authSettings["Password"];
                    serviceConfig.ServiceAuthentication.RetainPassword = bool.Parse(authSettings["RetainPassword"]);
                }

                // OAuthTrustedApp requires "OAuthResourceId" and "OAuthResourceAudience";
                // EnforceImpersonation is optional and falls back to false when missing or
                // unparseable.
                if (mode == AuthenticationMode.OAuthTrustedApp)
                {
                    bool enforceImpersonation = false;
                    if (authSettings.ContainsKey("EnforceImpersonation"))
                        bool.TryParse(authSettings["EnforceImpersonation"], out enforceImpersonation);

                    // Trusted-app OAuth always turns impersonation on; EnforceImpersonation only
                    // decides whether it is enforced.
                    serviceConfig.ServiceAuthentication.Impersonate = true;
                    serviceConfig.ServiceAuthentication.EnforceImpersonation = enforceImpersonation;
                    serviceConfig.ServiceAuthentication.OAuthResourceId = authSettings["OAuthResourceId"];
		            serviceConfig.ServiceAuthentication.OAuthResourceAudience = authSettings["OAuthResourceAudience"];
                    serviceConfig.ServiceAuthentication.UseOAuth = true;
                }
                else
                {
                    // Every mode other than OAuthTrustedApp clears UseOAuth, and only Integrated
                    // impersonates. Username and password stay as they were unless the mode is
                    // UsernameAndPassword.
                    serviceConfig.ServiceAuthentication.Impersonate = mode == AuthenticationMode.Integrated;
                    serviceConfig.ServiceAuthentication.UseOAuth = false;
                }
            }
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Disposes an instance of the <see cref="SharePointService"/> class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Only the management-server wrapper is released here, whether it was built by a
            // public constructor or passed to the internal one.
            _smoMngtServers?.Dispose();
        }
        #endregion
    }
}
