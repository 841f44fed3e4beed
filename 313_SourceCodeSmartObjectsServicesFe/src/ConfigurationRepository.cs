/*
 * Resolves configuration values for feature services from two sources. Keys for the integrator
 * base URL, account id, domain extension and Dynamics descriptor location are read through the
 * injected ISecurityManager. Service-type GUID keys are read from the application's appSettings.
 * GetElementConfiguration builds on GetConfigurationValue: it looks up a GUID's setting and splits
 * it into an element id and an OAuth proxy name. A static name-to-GUID table is shared by every
 * instance, and code outside this assembly obtains an instance through
 * ConfigurationRepositoryFactory.Create because the constructor is internal.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Interfaces;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Models;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
namespace SourceCode.SmartObjects.Services.FeatureSettings.Repository
{
    public class ConfigurationRepository : IConfigurationRepository
    {
        #region Fields
        private readonly ISecurityManager _securityManager;

        /// <summary>
        /// Keys are lowercase service names. The GUID values come from the same constants that
        /// GetConfigurationValue accepts, so each mapped GUID can be passed to
        /// GetElementConfiguration.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Guid> _serviceTypeMappings = new Dictionary<string, Guid>
        {
            { "box", new Guid(Constants.BoxServiceTypeGuid) },
            { "dropbox", new Guid(Constants.DropboxServiceTypeGuid) },
            { "googledrive", new Guid(Constants.GoogleDriveServiceTypeGuid) },
            { "onedrivev2", new Guid(Constants.OneDriveServiceTypeGuid) },
            { "dynamicscrmadfs", new Guid(Constants.DynamicsServiceTypeGuid) }
        };

        public IReadOnlyDictionary<string, Guid> ServiceTypeMappings => _serviceTypeMappings;
        #endregion Fields

        /// <summary>
        /// A null security manager does not throw here; host-server keys then resolve to null
        /// through the null-conditional call.
        /// </summary>
        internal ConfigurationRepository(ISecurityManager serviceMarshalling)
        {
            _securityManager = serviceMarshalling;
        }

        public string GetConfigurationValue(string configurationKey)
        {
            if (string.IsNullOrWhiteSpace(configurationKey))
            {
                throw new ArgumentNullException(nameof(configurationKey));
            }

            string value = null;
            // Matching uses the uppercased key. Guid.ToString() yields lowercase hex, which
            // matches the uppercase GUID constants only after this ToUpper. Any key outside the
            // listed cases falls through and returns null.
            switch (configurationKey.ToUpper())
            {
                case Constants.IntegratorBaseUrl:
                case Constants.AccountId:
                case Constants.IntegratorDomainExtension:
                case Constants.Dynamics365ForSalesDescriptorLocation:
                    value = _securityManager?.GetHostServerConfigurationValue(configurationKey)?.Trim();
                    break;
                case Constants.BoxServiceTypeGuid:
                case Constants.DropboxServiceTypeGuid:
                case Constants.GoogleDriveServiceTypeGuid:
                case Constants.OneDriveServiceTypeGuid:
                case Constants.DynamicsServiceTypeGuid:
                    value = ConfigurationManager.AppSettings[configurationKey]?.Trim();
                    break;
            }
            return value;
        }

        public Models.ElementInformation GetElementConfiguration(Guid serviceTypeGuid)
        {
            if (Guid.Empty == serviceTypeGuid)
            {
                throw new ArgumentNullException(nameof(serviceTypeGuid));
            }

            var elementSetting = GetConfigurationValue(serviceTypeGuid.ToString());
            // The setting must have the form 'elementId|proxyName'. A missing setting, or one
            // without the separator, is reported as not found.
            if (elementSetting == null || elementSetting.IndexOf(Constants.ElementConfigSplitCharacter) < 0)
            {
                throw new Exception(string.Format(Resources.ElementConfigNotFound, serviceTypeGuid));
            }

            var elements = elementSetting.Split(Constants.ElementConfigSplitCharacter);
            // Exactly two parts are accepted: 'abc|proxy' gives ElementId 'abc' and OAuthProxyName
            // 'proxy', while 'a|b|c' splits into three parts and throws. An empty part, as in
            // 'abc|', still passes this check.
            if (elements.Length != 2)
            {
                throw new Exception(string.Format(Resources.ElementConfigNotFound, serviceTypeGuid));
            }

            return new Models.ElementInformation()
            {
                ElementId = elements[0],
                OAuthProxyName = elements[1],
                ServiceTypeGuid = serviceTypeGuid
            };
        }
    }

    public static class ConfigurationRepositoryFactory
    {
        public static ConfigurationRepository Create(ISecurityManager securityManage)
        {
            return new ConfigurationRepository(securityManage);
        }
    }
}
