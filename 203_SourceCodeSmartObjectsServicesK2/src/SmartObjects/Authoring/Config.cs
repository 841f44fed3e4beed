/*
 * Maps the management API's service configuration types onto flat public classes. DefaultsInfo
 * copies the default service authentications and converts the service config, ServiceConfigInfo
 * turns config settings into SettingKeyInfo entries, and ServiceIntegrationInfo copies the config
 * form and feature flag. Each type exposes an internal static Convert, and ConfigInfo.Convert in
 * Service.cs calls them to build one level of the tree.
 */
using System.Linq;
using SVC = SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{
    public class DefaultsInfo
    {
        public SourceCode.SmartObjects.Services.Management.ServiceAuthenticationInfo[] ServiceAuthentications { get; set; }

        public ServiceConfigInfo ServiceConfig { get; set; }

        internal static DefaultsInfo Convert(SourceCode.SmartObjects.Services.Management.DefaultsInfo value)
        {
            var result = new DefaultsInfo()
            {
                ServiceConfig = ServiceConfigInfo.Convert(value.ServiceConfig),
                ServiceAuthentications = value.ServiceAuthentications.ToArray()
            };
            return result;
        }
    }


    public class ServiceConfigInfo
    {
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management.SettingKeyInfo[] SettingKeyInfos { get; set; }

        /// <summary>
        /// Null input yields null, so a service without config settings gets a null ServiceConfig
        /// in DefaultsInfo rather than an empty object.
        /// </summary>
        internal static ServiceConfigInfo Convert(SourceCode.SmartObjects.Services.Management.ServiceConfigInfo value)
        {
            if (value == null)
            {
                return null;
            }

            // The settings are gathered into an array at conversion time, so later enumeration of
            // the result does not go back to the source collection.
            return new ServiceConfigInfo()
            {
                SettingKeyInfos = SVC.SettingKeyInfo.GetEnumerable(value.ConfigSettings).ToArray(),
            };
        }
    }

    public class ServiceIntegrationInfo
    {
        public string ConfigForm { get; set; }

        public bool IsFeature { get; set; }

        internal static ServiceIntegrationInfo Convert(SourceCode.SmartObjects.Services.Management.ServiceIntegrationInfo value)
        {
            var result = new ServiceIntegrationInfo()
            {
                ConfigForm = value.ConfigForm,
                IsFeature = value.IsFeature,
            };
            return result;
        }
    }

}
