/*
 * Builds the client application's start-up configuration from JSON files under the application
 * base directory, web.config app settings, the thread culture and a SmartObject feature flag. It
 * also returns the whitelist of workflow process definition plugins. Files are read only through
 * the injected file wrapper. The SmartObject server is queried only by EventPlatformEnabled, which
 * RetrieveConfiguration calls last.
 */
using Newtonsoft.Json;
using SourceCode.BeltaTia.Interfaces;
using SourceCode.BeltaTia.Model;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.Interfaces.Models;
using SourceCode.WebDesigner.Interfaces.Providers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        private IFileWrapper _fileWrapper;
        private ISmartObjectServerClient _smartObjectServerClient;

        /// <summary>
        /// Relative to the application base directory.
        /// </summary>
        private const string _workflowProcessDefinitionPluginsJsonLocation = "configs/workflowProcessDefinitionPlugins.json";

        public ConfigurationProvider(IFileWrapper fileWrapper, ISmartObjectServerClient smartObjectServerClient)
        {
            _fileWrapper = fileWrapper;
            _smartObjectServerClient = smartObjectServerClient;
        }

        /// <summary>
        /// core.json and the environment file are read without an existence check. libs.json and
        /// services\legacy.json fall back to empty lists when they are absent.
        /// </summary>
        public IClientAppConfiguration RetrieveConfiguration()
        {
            var result = new ClientAppConfiguration();
            String rootPath = AppDomain.CurrentDomain.BaseDirectory;

            // Follows the culture of the current thread; for example, an Arabic or Hebrew culture
            // gives true.
            result.rightToLeft = Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft;
            result.coreAppUrls = JsonConvert.DeserializeObject<List<String>>(_fileWrapper.ReadAllText(Path.Combine(rootPath, "core.json")));

            if (_fileWrapper.Exists(Path.Combine(rootPath, "libs.json")))
            {
                result.libUrls = JsonConvert.DeserializeObject<List<String>>(_fileWrapper.ReadAllText(Path.Combine(rootPath, "libs.json")));
            }
            else
            {
                result.libUrls = new List<String>();
            }

            if (_fileWrapper.Exists(Path.Combine(rootPath, "services\\legacy.json")))
            {
                result.serviceUrls = JsonConvert.DeserializeObject<List<String>>(_fileWrapper.ReadAllText(Path.Combine(rootPath, "services\\legacy.json")));
            }
            else
            {
                result.serviceUrls = new List<String>();
            }

            // Kept as raw JSON text rather than parsed, so the client receives the file's content
            // as-is.
            result.environmentConfig = _fileWrapper.ReadAllText(Path.Combine(rootPath, "configs\\environments\\environment.config.json"));

            result.beltaTiaDebugging = false;
            result.assemblyFileVersion = Utilities.AssemblyFileVersion;
            result.appVersion = Utilities.AppVersion;
            result.helpLink = Utilities.HelpLink;
            // Missing settings default to XSRF protection on, with the token and cookie names
            // shown. A present Enabled value that is not a boolean string makes Convert.ToBoolean
            // throw FormatException.
            result.antiXsrfEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["AntiXSRF.Enabled"] ?? "true");
            result.xsrfTokenName = ConfigurationManager.AppSettings["AntiXSRF.TokenName"] ?? "XSRFToken";
            result.xsrfCookieName = ConfigurationManager.AppSettings["AntiXSRF.CookieName"] ?? "XSRFCookie";
            result.eventPlatformEnabled = this.EventPlatformEnabled();

            return result;
        }

        /// <summary>
        /// Reads the "EventPlatform" feature's IsActive flag from the configuration SmartObject
        /// named by the fixed GUID. It returns false when the SmartObject cannot be loaded or
        /// executed.
        /// </summary>
        protected bool EventPlatformEnabled()
        {
            const string configurationSmartobjectGuid = "4f18f7cb-e8ce-4c75-a37c-c531f45833b0";

            var result = false;

            try
            {
                var configurationSmartObject = this._smartObjectServerClient.GetSmartObject(Guid.Parse(configurationSmartobjectGuid));
                configurationSmartObject.Methods["Read"].InputProperties["FeatureName"].Value = "EventPlatform";
                configurationSmartObject.MethodToExecute = "Read";

                // TryParse writes false into result when parsing fails, so an unparsable IsActive
                // value yields false.
                bool.TryParse(_smartObjectServerClient.ExecuteScalar(configurationSmartObject).Properties["IsActive"].Value, out result);
            }
            catch (Exception ex)
            {
                //Just in case this is an 4.6.x legacy/wizard environment.
            }

            return result;
        }

        /// <summary>
        /// Returns the whitelist JSON minified to one line by parsing it and reserialising with
        /// Formatting.None. Invalid JSON throws from the parser, and a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public string GetProcessDefinitionPlugins()
        {
            string processDefinitionPluginsConfig;
            String rootPath = AppDomain.CurrentDomain.BaseDirectory;

            if (_fileWrapper.Exists($@"{rootPath}/{_workflowProcessDefinitionPluginsJsonLocation}"))
            {
                processDefinitionPluginsConfig = _fileWrapper.ReadAllText($@"{rootPath}{_workflowProcessDefinitionPluginsJsonLocation}");
                var jsonObject = JsonConvert.DeserializeObject(processDefinitionPluginsConfig);
                processDefinitionPluginsConfig = JsonConvert.SerializeObject(jsonObject, Formatting.None);
            }
            else
            {
                throw new FileNotFoundException("White list file for workflow process definition plugins does not exist or is inaccessible");
            }

            return processDefinitionPluginsConfig;
        }
    }
}
