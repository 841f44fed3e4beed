/*
 * Handles SharePoint web-provisioned remote events by activating the new web's site collection
 * through WorkflowIntegrationManager. ProcessOneWayEvent keeps only WebProvisioned events.
 * ProvisionWeb then reads the host server connection string from appSettings into an instance
 * field, checks it, and passes the web's full URL to ActivateSiteCollection. A missing setting
 * logs a warning and returns, and an activation failure is logged and swallowed, so the caller
 * never sees an exception from this path. ProcessEvent does no work.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using SourceCode.SharePoint15.Event.WebService.Properties;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.WorkflowIntegration;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// Remote Event Receiver Provisioning Service
    /// Handles web provisioning events and site collection activation
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ProvisioningEventService : IProvisioningEventService
    {
        /// <summary>
        /// Written by CollectConnectionSettings and then read by ConnectionSettingsExist and
        /// ProvisionWeb, so those calls must run in that order. The field starts as null and is
        /// shared by every call on the same session instance, and several calls may run at once.
        /// </summary>
        private string _hostServerConnectionString;
        /// <summary>
        /// These fixed assembly and class names are passed as the source context of every log entry
        /// written by LogMessage.
        /// </summary>
        private const string _executingAssembly = "SourceCode.SharePoint15.Event.WebService";
        private const string _executingClass = "SourceCode.SharePoint15.Event.WebService.ProvisioningEventService";
        /// <summary>
        /// Processes provisioning events
        /// </summary>
        /// <param name="properties">Remote event properties</param>
        /// <returns>SPRemoteEventResult</returns>
        public SPRemoteEventResult ProcessEvent(RemoteEventProperties properties)
        {
            // Returns a new default result without looking at properties, so two-way events get no
            // processing from this service.
            return new SPRemoteEventResult();
        }
        
        /// <summary>
        /// Processes one-way provisioning events
        /// </summary>
        /// <param name="properties">Remote event properties</param>
        /// <exception cref="ArgumentNullException">Thrown when properties is null</exception>
        public void ProcessOneWayEvent(RemoteEventProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }
            // Every event type other than WebProvisioned is ignored without any logging.
            var eventType = properties.EventType;
            /// Handle web provisioned events specifically
            if (eventType == RemoteEventType.WebProvisioned)
            {
                ProvisionWeb(properties.WebEventProperties);
            }
        }
        
        /// <summary>
        /// Provisions a web/site collection
        /// </summary>
        /// <param name="webEventProperties">Web event properties</param>
        private void ProvisionWeb(RemoteWebEventProperties webEventProperties)
        {
            /// Get connection string from config
            CollectConnectionSettings();
            /// Validate connection settings exist
            if (!ConnectionSettingsExist())
            {
                // Missing configuration ends provisioning quietly, because ConnectionSettingsExist
                // has already logged the warning.
                return;
            }
            /// Activate the SharePoint site collection in CALRELIO
            using (Logger logger = new Logger())
            {
                // The logger and the manager are both disposed when their blocks exit, whether or
                // not activation succeeds.
                using (var workflowIntegrationManager = new WorkflowIntegrationManager(_hostServerConnectionString))
                {
                    try
                    {
                        workflowIntegrationManager.ActivateSiteCollection(webEventProperties.FullUrl);
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with an empty message plus the exception and is
                        // not rethrown, so the one-way call still returns normally.
                        LogMessage(logger, string.Empty, ex, LogType.Error, MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
        }
        
        /// <summary>
        /// Collects host server connection string from configuration
        /// </summary>
        private void CollectConnectionSettings()
        {
            // The value is copied only when the key is present; an absent key leaves the field as
            // it was, which is null on a new instance.
            if (ConfigurationManager.AppSettings["HostServerConnectionString"] != null)
            {
                _hostServerConnectionString = ConfigurationManager.AppSettings["HostServerConnectionString"];
            }
        }
        
        /// <summary>
        /// Validates that required connection settings exist
        /// </summary>
        /// <returns>True if settings are valid, false otherwise</returns>
        private bool ConnectionSettingsExist()
        {
            // Null and empty both count as missing, but a whitespace-only string passes this
            // check.
            if (string.IsNullOrEmpty(_hostServerConnectionString))
            {
                string methodName = MethodBase.GetCurrentMethod().Name;
                using (Logger logger = new Logger())
                {
                    LogMessage(logger, Resources.Warning_ConnectionSettingsExist_NotValid, null, LogType.Warning, methodName);
                }
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Logs a message with specified log level
        /// </summary>
        /// <param name="logger">Logger instance</param>
        /// <param name="message">Message to log</param>
        /// <param name="exception">Exception if any</param>
        /// <param name="logtype">Log type/level</param>
        /// <param name="methodName">Method name for context</param>
        private void LogMessage(Logger logger, string message, Exception exception, LogType logtype, string methodName)
        {
            // Information passes the same message into three arguments, Warning passes only the
            // message, and Error also passes the exception. Any other LogType value writes
            // nothing.
            switch (logtype)
            {
                case LogType.Information:
                    logger.LogInformation(LogSourceTypes.K2SharePointWorkflowIntegration, _executingAssembly, _executingClass, methodName, message, message, message);
                    break;
                case LogType.Warning:
                    logger.LogWarning(LogSourceTypes.K2SharePointWorkflowIntegration, _executingAssembly, _executingClass, methodName, message);
                    break;
                case LogType.Error:
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, _executingAssembly, _executingClass, methodName, exception, message);
                    break;
            }
        }
    }
}
