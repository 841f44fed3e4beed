/*
 * Serves client configuration over Web API by passing each request to one of two injected
 * providers: the configuration provider for app configuration and workflow definition plugins, and
 * the environment settings provider for working hours. The two configuration reads catch every
 * exception and answer with a 500 whose body is a fixed message, so callers never see the
 * provider's error text. The class itself carries no AuthorizeK2 attribute; only the working-hours
 * action has it, and that action rejects an empty host before reaching its provider.
 */
using SourceCode.WebDesigner.Interfaces.Models;
using System;
using System.Web.Http;
using SourceCode.WebDesigner.Interfaces.Providers;
using System.ComponentModel;
using SourceCode.BeltaTia.Pipeline.Http;
using System.Net.Http;
using System.Net;

namespace SourceCode.BeltaTia.Controllers
{
    /// <summary> Configuration Controller</summary>
    public class ConfigurationController : ApiController
    {
        /// <summary>
        /// Both providers are set once by the constructor and only read afterwards; no action
        /// checks them for null.
        /// </summary>
        private IConfigurationProvider _configurationProvider;
        private IEnvironmentSettingsProvider _environmentSettingsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationController"/> class.
        /// </summary>
        /// <param name="configurationProvider">The configuration service.</param>
        /// <param name="environmentSettingsProvider">The environment settings provider.</param>
        public ConfigurationController(IConfigurationProvider configurationProvider, IEnvironmentSettingsProvider environmentSettingsProvider)
        {
            // Arguments are stored as given, without null checks.
            _configurationProvider = configurationProvider;
            _environmentSettingsProvider = environmentSettingsProvider;
        }

        /// <summary>
        /// Retrieves client app configuration
        /// </summary>             
        /// <returns>Client Configuration</returns> 
        // GET api/configuration/retrieveconfiguration
        [HttpGet]
        [Route("api/configuration/retrieveconfiguration")]
        [ActionName("RetrieveConfiguration")]
        [Description("Retrieves client app configuration")]
        public IClientAppConfiguration RetrieveConfiguration()
        {
            try
            {
                // Any provider failure is turned into a 500 with a generic message body.
                return _configurationProvider.RetrieveConfiguration();
            }
            catch (Exception)
            {
                var resp = new HttpResponseMessage
                {
                    Content = new StringContent("An error occurred while retrieving the configuration."),
                    StatusCode = HttpStatusCode.InternalServerError
                };
                // Throwing HttpResponseException makes Web API send this message as the response,
                // instead of serializing an IClientAppConfiguration result.
                throw new HttpResponseException(resp);
            }
        }

        /// <summary>
        /// Retrieves the Availability zones for the targeted environment.
        /// </summary> 
        /// <param name="host">Targeted Environment.</param>
        /// <returns>Availability zone json</returns> 
        // GET api/configuration/workinghours
        [AuthorizeK2]
        [HttpGet]
        [Route("api/configuration/workinghours")]
        [ActionName("WorkingHours")]
        [Description("Retrieves the Availability zones for the targeted environment")]
        public string GetWorkingHours(string host)
        {
            // Null and empty strings are both rejected here, so the provider never receives
            // either; a whitespace-only host such as " " still gets through.
            if (string.IsNullOrEmpty(host))
            {
                throw new System.ArgumentNullException("host");
            }

            return _environmentSettingsProvider.GetWorkingHours(host);
        }

        /// <summary>
        /// Retrieves getprocessdefinition plugins configuration
        /// </summary> 
        /// <returns>getProcessDefinitionPlugins Configuration</returns> 
        // GET api/configuration/getprocessdefinitionplugins
        [System.Web.Http.HttpGet]
        [Route("api/configuration/getprocessdefinitionplugins")]
        [ActionName("GetProcessDefinitionPlugins")]
        [Description("Retrieves workflow definition plugins configuration")]
        public string GetProcessDefinitionPlugins()
        {
            try
            {
                return _configurationProvider.GetProcessDefinitionPlugins();
            }
            catch (Exception)
            {
                // Same pattern as RetrieveConfiguration, with a message naming the plugins
                // configuration; the caught exception is neither logged nor returned.
                var resp = new HttpResponseMessage
                {
                    Content = new StringContent("An error occurred while retrieving the workflow definition plugins configuration."),
                    StatusCode = HttpStatusCode.InternalServerError
                };
                throw new HttpResponseException(resp);
            }
        }
    }
}
