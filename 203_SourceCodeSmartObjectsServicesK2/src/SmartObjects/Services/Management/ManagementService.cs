/*
 * Manages service types and service instances on the K2 host: registering, updating, deleting and
 * refreshing them, reading their configuration and authentication, and producing unique instance
 * names. Most public methods take a ServiceManagementServer from the base class, make one or two
 * calls on it, and dispose its Connection through a using block. RegisterServiceInstance reaches
 * the server through a K2Connection wrapper instead. Configuration is loaded through
 * GetServiceConfigInfo, merged with the caller's authentication and setting keys, and sent back as
 * XML. A sentinel string replaces stored passwords on read, and when that string comes back on
 * update, the stored password is kept. EnsureServiceTypeWizards pushes the configured state of
 * each feature service type into designer wizard steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Configuration;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.Forms;
using ServiceExplorer = SourceCode.SmartObjects.Authoring.ServiceExplorer;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management
{
    public class ManagementService : K2ManagementServer<ServiceManagementServer>
    {
        #region "Fields"

        /// <summary>
        /// Sentinel returned in place of a real password by GetExistingServiceAuthenticationInfo.
        /// UpdateServiceInstance compares against the same value to decide whether to retain the
        /// stored password, so both uses must stay in step.
        /// </summary>
        private const string PasswordSubstitute = "e5e3170f-b235-479b-b363-ee5c02d0a8d1";

        #endregion

        #region "Constructors"

        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        { 
        }

        #endregion

        #region "Methods"

        #region "Public"

        /// <summary>
        /// Passes IgnoreDependency straight to the server. The using block disposes the server's
        /// connection whether the call returns or throws.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool DeleteServiceInstance(Guid ServiceInstanceGuid, bool IgnoreDependency)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteServiceInstance(ServiceInstanceGuid, IgnoreDependency);
            }
        }

        [ExcludedInstallType(InstallType.Appit), AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool DeleteServiceType(Guid ServiceTypeGuid, bool IgnoreDependency)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteServiceType(ServiceTypeGuid, IgnoreDependency);
            }
        }

        /// <summary>
        /// Runs the wizard update over every service type whose integration config flags it as a
        /// feature.
        /// </summary>
        public bool EnsureServiceTypeWizards()
        {
            var featureServiceTypes = GetFeatureServiceTypes();
            return EnsureServiceTypeWizards(featureServiceTypes);
        }

        /// <summary>
        /// Narrows the feature types to the one with the given Guid. A Guid that is not a feature
        /// type gives an empty list, so no wizard step is updated.
        /// </summary>
        public bool EnsureServiceTypeWizards(Guid ServiceTypeGuid)
        {
            var featureServiceTypes = GetFeatureServiceTypes().Where(x => x.Guid == ServiceTypeGuid).ToList();
            return EnsureServiceTypeWizards(featureServiceTypes);
        }


        /// <summary>
        /// Probes IsServiceInstanceNameUnique with a system-name form that adds an underscore and a
        /// counter, and returns the matching display form, which uses a space instead. Example: for
        /// "Sales", with "Sales" and "Sales_1" taken, it checks Sales, Sales_1 and Sales_2, then
        /// returns "Sales 2". If "Sales" is free, it returns "Sales" unchanged.
        /// </summary>
        public string GenerateUniqueDefaultServiceInstanceName(string DefaultInstanceName)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            int attempt = 1;
            string systemName = DefaultInstanceName;
            string displayName = DefaultInstanceName;
            using (server.Connection)
            {
                while (!server.IsServiceInstanceNameUnique(systemName))
                {
                    // Each suffix is built from the original DefaultInstanceName, not from the
                    // last attempt, so suffixes never pile up.
                    systemName = string.Format("{0}_{1}", DefaultInstanceName, attempt);
                    displayName = string.Format("{0} {1}", DefaultInstanceName, attempt);
                    attempt++;
                }
            }

            return displayName;
        }
        
        /// <summary>
        /// Loads the instance's stored configuration and returns only its authentication part.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public ServiceAuthenticationInfo GetExistingServiceAuthenticationInfo(Guid ServiceInstanceGuid)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                var UnConfiguredServiceInstance = ServiceInstanceInfo.Create(server.GetServiceInstance(ServiceInstanceGuid)); ;
                // When a password is stored, it is overwritten with PasswordSubstitute before
                // returning, so the real value is not handed out. Sending the substitute back to
                // UpdateServiceInstance keeps the stored password.
                if (UnConfiguredServiceInstance.ServiceConfig.ServiceAuthentication.HasPassword)
                {
                    UnConfiguredServiceInstance.ServiceConfig.ServiceAuthentication.Password = PasswordSubstitute; 
                }
                return UnConfiguredServiceInstance.ServiceConfig.ServiceAuthentication;
            }
        }

        /// <summary>
        /// ToArray runs inside the using block, so any deferred enumeration finishes before the
        /// connection is disposed.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public SettingKeyInfo[] GetExistingServiceConfigurationSettingKeys(Guid ServiceInstanceGuid)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                return SettingKeyInfo.GetEnumerable(ServiceConfigInfo.Create(server.GetExistingServiceInstanceConfiguration(ServiceInstanceGuid))).ToArray();
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public RegisterableService[] GetRegisterableServices()
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Sorts by Class and materializes with ToArray while the connection is still open.
                return RegisterableService.GetEnumerable(server.GetRegisterableServices()).OrderBy(i => i.Class).ToArray();
            }
        }

        /// <summary>
        /// Prefers the first default authentication declared on the service type. It falls back to
        /// the authentication in the type's service config only when the type, its ConfigInfo, its
        /// Defaults or its authentication list is missing or empty.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public ServiceAuthenticationInfo GetServiceAuthenticationInfo(Guid ServiceTypeGuid)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Loaded before the defaults check, so a type whose assemblies fail to load throws
                // from GetServiceConfigInfo even when a default authentication exists.
                ServiceConfigInfo ServiceConfig = GetServiceConfigInfo(server,ServiceTypeGuid);

                // Matches on the full service type list. An unknown ServiceTypeGuid gives null,
                // which leads to the fallback.
                var Servicetype = ServiceTypeInfoList.Create(server.GetServiceTypes()).Where(x => x.Guid.Equals(ServiceTypeGuid)).FirstOrDefault();

                if (Servicetype != null &&
                    Servicetype.ConfigInfo != null &&
                    Servicetype.ConfigInfo.Defaults != null &&
                    Servicetype.ConfigInfo.Defaults.ServiceAuthentications != null &&
                    Servicetype.ConfigInfo.Defaults.ServiceAuthentications.Count() > 0)
                {
                    return Servicetype.ConfigInfo.Defaults.ServiceAuthentications.ToArray()[0];
                }

                return ServiceConfig.ServiceAuthentication;
            }
        }

        /// <summary>
        /// Starts from the setting keys of the type's config. When the type declares default
        /// settings, each key's Value is overwritten with the default of the same name.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public SettingKeyInfo[] GetServiceConfigurationSettingKeys(Guid ServiceTypeGuid)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                SettingKeyInfo[] settingKeys = SettingKeyInfo.GetEnumerable(GetServiceConfigInfo(server, ServiceTypeGuid)).ToArray();
                var Servicetype = ServiceTypeInfoList.Create(server.GetServiceTypes()).Where(x => x.Guid.Equals(ServiceTypeGuid)).FirstOrDefault();

                if (Servicetype != null &&
                    Servicetype.ConfigInfo != null &&
                    Servicetype.ConfigInfo.Defaults != null && 
                    Servicetype.ConfigInfo.Defaults.ServiceConfig != null)
                {
                    // Names are compared with Equals, so the match is case-sensitive, and keys
                    // with no default keep their config value. Example: for keys Url and Timeout
                    // with a default only for Url, only Url's value changes.
                    foreach ( var DefaultSetting in settingKeys)
                    { 
                        //have a look if there is a default setting for this one
                        var Setting = Servicetype.ConfigInfo.Defaults.ServiceConfig.ConfigSettings.Where(x => x.Name.Equals(DefaultSetting.Name)).FirstOrDefault();
                        if ( Setting != null  )
                        {
                            //has default setting so set the value
                            DefaultSetting.Value = Setting.Value; 
                        }
                    }
                }
                
                return settingKeys;
            }
        }

        public bool IsServiceInstanceNameUnique(string ServiceInstanceName)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.IsServiceInstanceNameUnique(ServiceInstanceName);
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool RefreshServiceInstance(Guid ServiceInstanceGuid)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Any failure is rethrown as a plain Exception carrying only the text from
                // GetExceptionMessage, so callers see that message rather than the original
                // exception type.
                try
                {
                    return server.RefreshServiceInstance(ServiceInstanceGuid);
                }
                catch (Exception e)
                {
                    throw new Exception(e.GetExceptionMessage());
                }
            }
        }

        /// <summary>
        /// Builds the instance config from the type's config plus the caller's authentication and
        /// settings, fills in a missing description and system name, and makes the system name
        /// unique. It then registers the instance with the config serialized as XML.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool RegisterServiceInstance(Guid ServiceTypeGuid, Guid ServiceInstanceGuid, string DisplayName, ServiceAuthenticationInfo ServiceAuthenticationInfo, SettingKeyInfo[] SettingKeys, string SystemName = null, string Description = null, bool AuthenticateWithServiceAccount = false)
        {
            // The K2Connection wrapper is disposed by using, and the server is reached through
            // server.Server.
            using (var server = new K2Connection<ServiceManagementServer>(BrokerBase))
            {
                ServiceConfigInfo ServiceConfig = GetServiceConfigInfo(server.Server, ServiceTypeGuid);
                ServiceConfig.Set(ServiceAuthenticationInfo, SettingKeys);

                // An empty or null Description becomes string.Empty before it is sent.
                if (string.IsNullOrEmpty(Description))
                {
                    Description = string.Empty;
                }

                // Without a SystemName, one is derived from DisplayName through
                // SmartObjectDefinition.GetNameFromDisplay.
                if (string.IsNullOrEmpty(SystemName))
                {
                    SystemName = SmartObjectDefinition.GetNameFromDisplay(DisplayName);
                }

                // The counter is appended with no separator, unlike
                // GenerateUniqueDefaultServiceInstanceName. Example: with "Crm" and "Crm1" taken,
                // the name becomes "Crm2".
                int attempt = 1;
                string SourceSystemName = SystemName;
                while (!server.Server.IsServiceInstanceNameUnique(SystemName))
                {
                    SystemName = SourceSystemName + attempt;
                    attempt++;
                }

                try
                {
                    // The final, possibly suffixed SystemName is what gets registered, so it can
                    // differ from what the caller passed.
                    return server.Server.RegisterServiceInstance(ServiceTypeGuid, ServiceInstanceGuid, SystemName, DisplayName, Description, ServiceConfig.WriteXml());
                }
                catch (Exception e)
                {
                    throw new Exception(e.GetExceptionMessage());
                }
            }
        }


        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool RegisterServiceType(Guid ServiceTypeGuid, string SystemName, string DisplayName, string Description, string Path, string Class)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                // IsNullOrWhiteSpace means a Path of only spaces is also looked up by Class. As an
                // out argument, Path is always reassigned by TryGetValue, found or not.
                if (string.IsNullOrWhiteSpace(Path))
                {
                    server.GetRegisterableServices().TryGetValue(Class, out Path);
                }

                return server.RegisterServiceType(ServiceTypeGuid, SystemName, DisplayName, Description, Path, Class);
            }
        }

        /// <summary>
        /// Rebuilds the config from the type's config plus the caller's values and marks the
        /// password for retention if the sentinel came back. It then picks either the settings-only
        /// update or the full update call.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool UpdateServiceInstance(Guid ServiceTypeGuid, Guid ServiceInstanceGuid, string SystemName, string DisplayName, ServiceAuthenticationInfo ServiceAuthenticationInfo, SettingKeyInfo[] SettingKeys, string Description = null, bool AuthenticateWithServiceAccount = false)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                if (string.IsNullOrEmpty(Description))
                {
                    Description = string.Empty;
                }

                ServiceConfigInfo ServiceConfig = GetServiceConfigInfo(server, ServiceTypeGuid);
                ServiceConfig.Set(ServiceAuthenticationInfo, SettingKeys);

                // Checked after Set, so it sees the password from the caller's
                // ServiceAuthenticationInfo. This pairs with the substitution in
                // GetExistingServiceAuthenticationInfo.
                if(ServiceConfig.ServiceAuthentication.Password == PasswordSubstitute)
                { 
                    //we are not updating the password, so set that for affirmative purpose
                    ServiceConfig.ServiceAuthentication.RetainPassword = true;
                }

                try
                {
                    // Both resource strings are comma-separated Guid lists. Spaces are stripped
                    // before splitting, so "a, b" yields "a" and "b".
                    var UnConfigurableServices = Properties.Resources.UnConfigurableServiceInstances.Replace(" ", "").Split(',');
                    var UnConfigurableServicesTypes = Properties.Resources.UnConfigurableServiceTypes.Replace(" ", "").Split(',');
                    
                    // Guids are compared as ToString text ignoring case, so list entries must use
                    // the default hyphenated Guid format. A match on either the type or the
                    // instance routes to UpdateServiceInstanceSettings; anything else goes to
                    // UpdateServiceInstance.
                    if (UnConfigurableServicesTypes.Contains(ServiceTypeGuid.ToString(), StringComparer.InvariantCultureIgnoreCase)  || UnConfigurableServices.Contains(ServiceInstanceGuid.ToString(), StringComparer.InvariantCultureIgnoreCase))
                    {
                        return server.UpdateServiceInstanceSettings(ServiceTypeGuid, ServiceInstanceGuid, SystemName, DisplayName, Description, ServiceConfig.WriteXml());
                    }
                    else
                    {
                         return server.UpdateServiceInstance(ServiceTypeGuid, ServiceInstanceGuid, SystemName, DisplayName, Description, ServiceConfig.WriteXml());
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.GetExceptionMessage());
                }
            }
        }


        /// <summary>
        /// Applies the same Path fallback as RegisterServiceType, then updates the type.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public bool UpdateServiceType(Guid ServiceTypeGuid, string SystemName, string DisplayName, string Description, string Path, string Class)
        {
            ServiceManagementServer server = GetBaseAPIServer();
            using (server.Connection)
            {
                if (string.IsNullOrWhiteSpace(Path))
                {
                    server.GetRegisterableServices().TryGetValue(Class, out Path);
                }

                return server.UpdateServiceType(ServiceTypeGuid, SystemName, DisplayName, Description, Path, Class);
            }
        }
        #endregion

        #region "Private"

        /// <summary>
        /// For each feature type, decides whether any instance of it exists in the service
        /// explorer. That state is pushed both to the wizard category restriction and to wizard
        /// step activation on the designer host. Always returns true; failures surface as
        /// exceptions.
        /// </summary>
        private bool EnsureServiceTypeWizards(List<ServiceTypeInfo> FeatureServiceTypes)
        {
            SmartObjectManagementServer managementServer = GetBaseAPIServer<SmartObjectManagementServer>();
            // Taken before the using block. GetServiceTypeInfoList opens and disposes its own
            // server connection.
            var serviceTypeInfoList = GetServiceTypeInfoList();
            using (managementServer.Connection)
            {
                // The explorer is read once at service-type level and reused for every feature
                // type below.
                var serviceExplorer = ServiceExplorer.Create(managementServer.GetServiceExplorer(ServiceExplorerLevel.ServiceType));

                var methods = new Methods()
                {
                    HostServerConnection = ConfigurationManager.HostServer
                };


                var authoredService = SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.Service.GetEnumerable(serviceExplorer, serviceTypeInfoList);

                foreach (var featureServiceType in FeatureServiceTypes)
                {
                    // True when at least one instance in the explorer has this type's Guid.
                    var isServiceTypeConfigured =
                        SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management.ServiceInstance.GetEnumerable(serviceExplorer)
                            .Count(x => x.ServiceTypeGuid == featureServiceType.Guid) >= 1;

                    // Display name of the authored service for this type. Feature types whose name
                    // is empty skip both updates below.
                    var categoryDisplayName = authoredService
                        .FirstOrDefault(x => x.Guid == featureServiceType.Guid).DisplayName;

                    if (!string.IsNullOrEmpty(categoryDisplayName))
                    {
                        // calls back to update wizard steps for the feature
                        methods.SaveWizardCategoryRestriction(!isServiceTypeConfigured, categoryDisplayName);

                        // A new designer client is created, connected to
                        // ConfigurationManager.HostServer and disposed for each feature type that
                        // has a display name.
                        var remoteDesignerClient = new BeltaTiaManagementClient();
                        remoteDesignerClient.CreateConnection();
                        remoteDesignerClient.Connection.Open(ConfigurationManager.HostServer);
                        using (remoteDesignerClient.Connection)
                        {
                            // Sends the category id and the configured flag itself, whereas the
                            // restriction call above takes the negated flag.
                            remoteDesignerClient.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Config, FrameworkMethodInfoConstants.ClassId.Wizards, FrameworkMethodInfoConstants.Method.UpdateStepActivationStatusPerCategory, "", new object[] { GetCategoryHtml5CategoryIdFromDisplayName(categoryDisplayName), isServiceTypeConfigured });
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a display name to one of two fixed category ids, comparing through ToUpperInvariant
        /// so case does not matter. Any other name gives 0. Example: a mixed-case spelling of the
        /// second label upper-cases to match it and returns 6000.
        /// </summary>
        private int GetCategoryHtml5CategoryIdFromDisplayName(string displayName)
        {

            switch (displayName.ToUpperInvariant())
            {
                case "DOCUSIGN": return 5000;
                case "AZURE ACTIVE DIRECTORY": return 6000;
            }

            return 0;
        }

        /// <summary>
        /// Filters on ConfigInfo.ServiceIntegration.IsFeature, so every listed type needs
        /// ConfigInfo and ServiceIntegration set for the filter to run.
        /// </summary>
        private List<ServiceTypeInfo> GetFeatureServiceTypes()
        {
                return this.GetServiceTypeInfoList().Where(x => x.ConfigInfo.ServiceIntegration.IsFeature).ToList();
        }

        /// <summary>
        /// Loads the config for the type Guid. When the server call fails with a
        /// ReflectionTypeLoadException as the inner exception, the distinct loader messages are
        /// joined one per line into an InvalidOperationException, so the type-load causes reach the
        /// caller.
        /// </summary>
        private ServiceConfigInfo GetServiceConfigInfo(ServiceManagementServer server, Guid ServiceTypeGuid)
        {
            try
            {
                return ServiceConfigInfo.Create(server.GetServiceInstanceConfig(ServiceTypeGuid));
            }
            catch (Exception e) when (e.InnerException is System.Reflection.ReflectionTypeLoadException)
            {  
                var ex = e.InnerException as System.Reflection.ReflectionTypeLoadException;
                // With no loader exceptions there is nothing better to report, so throw; rethrows
                // the original exception with its stack.
                if (ex == null || ex.LoaderExceptions == null || ex.LoaderExceptions.Length == 0) throw;
                var sb = new System.Text.StringBuilder();
                // Distinct drops repeated messages; for example, three loader failures with the
                // same text give one line.
                foreach (var msg in ex.LoaderExceptions.EmptyIfNull().Select(i => i.Message).Distinct())
                {
                    if (sb.Length > 0) sb.AppendLine();
                    sb.Append(msg);
                }     
                throw new InvalidOperationException(sb.ToString());
            }
        }

        /// <summary>
        /// Fetches all service types on its own server and disposes that connection before
        /// returning the wrapped list.
        /// </summary>
        private ServiceTypeInfoList GetServiceTypeInfoList()
        {
            ServiceManagementServer managementServer = GetBaseAPIServer();
            using (managementServer.Connection)
            {
                return ServiceTypeInfoList.Create(managementServer.GetServiceTypes());
            }
        }

        #endregion

        #endregion
    } //Class Management Service
}
