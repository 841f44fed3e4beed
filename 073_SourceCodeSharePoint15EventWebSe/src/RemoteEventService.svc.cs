/*
 * Receives SharePoint remote event notifications and turns qualifying item events into a queued
 * message that starts a workflow process. ProcessOneWayEvent hands web-provisioned events to
 * ProvisioningEventService and sends every other event to StartProcess, while ProcessOneWayEvent14
 * does the same for item events that carry an extra payload and drops field events. StartProcess
 * logs the event and filters it with IsValidItemAddedEvent, then loads settings from appSettings
 * into instance fields. It skips SharePoint Online sites when the Webhooks feature is active,
 * resolves the list's SmartObject name and the user, builds the context data and queues it on the
 * event bus. Errors are logged, not thrown.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using SourceCode.EventBus.ClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint15.Event.WebService.Properties;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Collections.Generic;
using RecorderResources = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// Remote Event Receiver Service for SharePoint
    /// Handles SharePoint event notifications and triggers CALRELIO process instances
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RemoteEventService : IRemoteEventService
    {
        /// <summary>
        /// Parsed from the RegisterCustomEventAtRuntime app setting. Text that does not parse sets
        /// it to false, and an absent key leaves its current value, which starts as false.
        /// </summary>
        private bool _registerCustomEventAtRuntime;
        /// <summary>
        /// These fixed names are passed as the source context of every log entry.
        /// </summary>
        private const string ExecutingAssembly = "SourceCode.SharePoint15.Event.WebService";
        private const string ExecutingClass = "SourceCode.SharePoint15.Event.WebService.RemoteEventService";
        /// <summary>
        /// Processes SharePoint events
        /// </summary>
        /// <param name="properties">Remote event properties from SharePoint</param>
        /// <returns>SPRemoteEventResult</returns>
        public SPRemoteEventResult ProcessEvent(RemoteEventProperties properties)
        {
            // Returns a new default result without inspecting properties, so two-way events are
            // acknowledged with no processing.
            return new SPRemoteEventResult();
        }
        
        /// <summary>
        /// Processes one-way SharePoint events
        /// </summary>
        /// <param name="properties">Remote event properties from SharePoint</param>
        public void ProcessOneWayEvent(RemoteEventProperties properties)
        {
            // WebProvisioned events go to a new ProvisioningEventService, which reads its own
            // configuration. Every other type, including field events, goes to StartProcess with
            // empty extra data.
            var eventType = properties.EventType;
            /// Route to provisioning service if needed
            if(eventType == RemoteEventType.WebProvisioned)
            {
                ProvisioningEventService service = new ProvisioningEventService();
                service.ProcessOneWayEvent(properties);
            }
            else
            {
                this.StartProcess(properties);
            }
        }
        
        /// <summary>
        /// Processes SharePoint 14 one-way events
        /// </summary>
        /// <param name="properties">Remote event properties from SharePoint</param>
        /// <param name="extraData">Extra data payload</param>
        public void ProcessOneWayEvent14(RemoteEventProperties properties, string extraData)
        {
            ///This method is only for SharePoint 14
            switch(properties.EventType)
            {
                // Item and file events, and any type not listed, start a process with the extra
                // data. The three Field cases below only break, so schema changes never start a
                // process.
                case RemoteEventType.ItemAdded:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemUpdated:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemDeleted:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemCheckedIn:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemCheckedOut:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemUncheckedOut:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemAttachmentAdded:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemAttachmentDeleted:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemFileMoved:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.ItemFileConverted:
                    this.StartProcess(properties, extraData);
                    break;
                case RemoteEventType.FieldAdded:
                    break;
                case RemoteEventType.FieldUpdated:
                    break;
                case RemoteEventType.FieldDeleted:
                    break;
                default:
                    this.StartProcess(properties, extraData);
                    break;
            }
        }
        
        /// <summary>
        /// Collects connection settings from configuration
        /// </summary>
        private void CollectConnectionSettings()
        {
            // Each key overwrites its field only when present in appSettings. An absent key keeps
            // the previous value, so the three strings stay empty until configured and
            // ConnectionSettingsExist then rejects them.
            if (ConfigurationManager.AppSettings["HostServerConnectionString"] != null)
            {
                _hostServerConnectionString = ConfigurationManager.AppSettings["HostServerConnectionString"];
            }

            if (ConfigurationManager.AppSettings["WorkflowServerConnectionString"] != null)
            {
                _workflowServerConnectionString = ConfigurationManager.AppSettings["WorkflowServerConnectionString"];
            }

            if (ConfigurationManager.AppSettings["HostName"] != null)
            {
                _hostName = ConfigurationManager.AppSettings["HostName"];
            }

            if (ConfigurationManager.AppSettings["RegisterCustomEventAtRuntime"] != null)
            {
                // bool.TryParse ignores case and surrounding whitespace, so "True" or " false "
                // parse, while "yes" or "1" fail and leave the flag false.
                if (!bool.TryParse(ConfigurationManager.AppSettings["RegisterCustomEventAtRuntime"], out _registerCustomEventAtRuntime))
                {
                    _registerCustomEventAtRuntime = false;
                }
            }
        }
        
        /// <summary>
        /// Registers CALRELIO custom SharePoint events if not already registered
        /// </summary>
        private void RegisterCustomEvents()
        {
            // The name is captured before the try block so the catch can log it.
            string methodName = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Each of the three event names is looked up before it is registered, so repeated
                // calls register nothing new. An exception at any step stops the remaining
                // registrations and is logged rather than thrown.
                EventManagement eventManagement = new EventManagement(_hostServerConnectionString);
                string newCustomEvent = RecorderResources.ProcessStarterEventName;

                if (!eventManagement.CustomEventExists(newCustomEvent))
                {
                    eventManagement.RegisterEvent(newCustomEvent);
                }
                newCustomEvent = RecorderResources.ProcessStarterInitializerEventName;
                if (!eventManagement.CustomEventExists(newCustomEvent))
                {
                    eventManagement.RegisterEvent(newCustomEvent);
                }
                /// Register webhook custom event
                newCustomEvent = RecorderResources.ProcessStarterWebhookEventName;
                if (!eventManagement.CustomEventExists(newCustomEvent))
                {
                    eventManagement.RegisterEvent(newCustomEvent);
                }
            }
            catch (Exception ex)
            {
                using (Logger logger = new Logger())
                {
                    LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                }
            }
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
            // Information writes the message into three arguments, Warning writes only the
            // message, and Error adds the exception. Any other LogType value writes nothing.
            switch (logtype)
            {
                case LogType.Information:
                    logger.LogInformation(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, message, message, message);
                    break;
                case LogType.Warning:
                    logger.LogWarning(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, message);
                    break;
                case LogType.Error:
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, exception, message);
                    break;
            }
        }
        
        /// <summary>
        /// Starts the process based on SharePoint event
        /// </summary>
        /// <param name="properties">Remote event properties</param>
        private void StartProcess(RemoteEventProperties properties)
        {
            // Forwards an empty string as the extra data.
            StartProcess(properties, string.Empty);
        }

        /// <summary>
        /// Starts the process based on SharePoint event with extra data
        /// </summary>
        /// <param name="properties">Remote event properties</param>
        /// <param name="extraData">Additional data from the event</param>
        private void StartProcess(RemoteEventProperties properties, string extraData)
        {
            // The name is captured once and reused by every log entry after the receipt entry.
            string methodName = MethodBase.GetCurrentMethod().Name;

            using (Logger logger = new Logger())
            {
                /// Log event receipt
                StringBuilder logMessage = new StringBuilder();
                // One GUID ties together the receipt log entry, the success log entry, the
                // EventLogLinkId process field and the context's EventLogLinkId, so a queued
                // message can be traced to its log lines.
                Guid eventLogLinkId = Guid.NewGuid();

                logMessage.AppendLine($"Id : {eventLogLinkId}");
                logMessage.AppendLine(string.Format(Resources.RemoteEventReceiverInvoked, properties.EventType));
                this.AppendListInfoToString(logMessage, properties);
                // Every call is logged before any filtering, with the method name written
                // literally rather than taken from methodName.
                LogMessage(logger, logMessage.ToString(), null, LogType.Information, "StartProcess");
                /// Validate event type
                if (IsValidItemAddedEvent(properties))
                {
                    // Settings are re-read on each qualifying event, so configuration changes
                    // apply to later events on the same instance.
                    this.CollectConnectionSettings();
                    if (this.ConnectionSettingsExist())
                    {
                        // Both flags start false, so a failed lookup or a URL that does not parse
                        // keeps the Remote Event Receiver path running.
                        bool webhooksFeatureActive = false;
                        bool isSharePointOnline = false;
                        try
                        {
                            Dictionary<string, string> param = new Dictionary<string, string>();
                            param.Add("FeatureName", "Webhooks");
                            // Runs GetFeatureStatus with FeatureName=Webhooks and reads the scalar
                            // result. Only text that parses as true marks the feature active:
                            // "True" counts, while "1", empty text or a parse failure leave it
                            // false.
                            var featureDetails = this.ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetFeatureStatus", param);
                            webhooksFeatureActive = bool.TryParse(featureDetails.Properties["k2_Int_Result"].Value, out bool result) && result;
                            // A missing or relative WebUrl leaves isSharePointOnline false. The
                            // host suffix check ignores case, so tenant.sharepoint.com and
                            // Tenant.SharePoint.US match, while intranet.local does not.
                            if (Uri.TryCreate(properties?.ItemEventProperties?.WebUrl ?? string.Empty, UriKind.Absolute, out Uri webUri))
                            {
                                string host = webUri.Host;
                                isSharePointOnline = host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase)
                                    || host.EndsWith(".sharepoint.us", StringComparison.OrdinalIgnoreCase)
                                    || host.EndsWith(".sharepoint-df.com", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        catch(Exception ex)
                        {
                            LogMessage(logger, "Unable to determine Webhooks feature status via SmartObject. Continuing with Remote Event Receiver execution.", ex, LogType.Error, methodName);
                        }
                        // The event is dropped only when both flags are true. As the log message
                        // states, this avoids starting a second process for the same change; sites
                        // with other hosts always continue.
                        if (webhooksFeatureActive && isSharePointOnline)
                        {
                            LogMessage(logger, "Webhooks feature is enabled. Skipping Remote Event Receiver execution to prevent duplicate process instances.", null, LogType.Information, methodName);
                            return;
                        }
                        
                        /// We only need to register this once
                        if (this._registerCustomEventAtRuntime)
                        {
                            // While the setting is true, this runs on every qualifying event, and
                            // RegisterCustomEvents skips names that already exist.
                            this.RegisterCustomEvents();
                        }

                        try
                        {
                            // Starts as the raw SharePoint login and is replaced below by the name
                            // the manager resolves.
                            string userLoginName = properties.ItemEventProperties.UserLoginName;
                            string smartObjectName = string.Empty;
                            /// Get List SmartObject name
                            using (WorkflowIntegrationManager workflowIntegrationManager = new WorkflowIntegrationManager(_hostServerConnectionString))
                            {                              
                                // The lookup is keyed on the web URL and list id. An empty result
                                // means no SmartObject is linked to the list, so the event is
                                // logged as information and dropped.
                                smartObjectName = workflowIntegrationManager.GetListSiteSmartObjectName(properties.ItemEventProperties.WebUrl, properties.ItemEventProperties.ListId);
                                if (string.IsNullOrWhiteSpace(smartObjectName))
                                {
                                    LogMessage(logger, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.SmartObjectName_null, properties.ItemEventProperties.ListTitle, properties.ItemEventProperties.WebUrl), null, LogType.Information, methodName);
                                    return;
                                }

                                // If resolution returns null or empty, an error carrying the event
                                // GUID is logged but processing continues, and that empty value
                                // becomes UserLogin.
                                userLoginName = workflowIntegrationManager.GetK2FQN(properties.ItemEventProperties.UserLoginName);
                                if (String.IsNullOrEmpty(userLoginName))
                                {
                                    var exception = new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.Userlogin_null, eventLogLinkId, properties.ItemEventProperties.UserLoginName));
                                    LogMessage(logger, string.Empty, exception, LogType.Error, methodName);
                                }
                            }

                            /// Get SharePoint data
                            ConditionalStartRuleManager conditionalStartRuleManager = new ConditionalStartRuleManager();
                            SharePointPropertyData sharePointPropertyData = conditionalStartRuleManager.CollectSharePointPropertyData(properties);
                            // Parses the enum member's name back into the enum to get its
                            // underlying integer, which gives the same number as a direct cast.
                            int eventType = (int)Enum.Parse(typeof(RemoteEventType), properties.EventType.ToString());

                            SharePointContextData spContextData = new SharePointContextData(properties.ItemEventProperties.WebUrl, properties.ItemEventProperties.ListId, eventType, sharePointPropertyData);
                            spContextData.ListTitle = properties.ItemEventProperties.ListTitle;
                            spContextData.ListItemId = properties.ItemEventProperties.ListItemId;
                            /// Process fields
                            ProcessField eventTypeField = new ProcessField(ProcessFieldType.Display, "EventType", properties.EventType.ToString());
                            spContextData.Fields.Add(eventTypeField);
                            ProcessField eventLogLinkIdField = new ProcessField(ProcessFieldType.Display, "EventLogLinkId", eventLogLinkId.ToString());
                            spContextData.Fields.Add(eventLogLinkIdField);
                            spContextData.UserLogin = userLoginName;
                            /// Process reference items
                            /// This must be in as the WorkflowManagementServer relies on this node to exist in the queue
                            ItemReferenceItem itemReferenceItem = new ItemReferenceItem();
                            // The item ID is formatted with the invariant culture, so the text
                            // does not depend on the server's regional settings.
                            itemReferenceItem.Properties.Add(new ItemReferenceItemProperty("ID", properties.ItemEventProperties.ListItemId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            itemReferenceItem.Properties.Add(new ItemReferenceItemProperty("com_k2_sharepoint_siteurl", properties.ItemEventProperties.WebUrl));
                            itemReferenceItem.Properties.Add(new ItemReferenceItemProperty("com_k2_sharepoint_listid", properties.ItemEventProperties.ListId));

                            // The reference names the list's SmartObject and lists the item's ID,
                            // site URL and list id. Its string form goes into the Hidden
                            // ItemReferences field.
                            ItemReference itemReference = new ItemReference(smartObjectName, "SmartObjectItem");
                            itemReference.Items.Add(itemReferenceItem);
                            ProcessField itemReferencesField =  new ProcessField(ProcessFieldType.Hidden, "ItemReferences", itemReference.ToString());
                            spContextData.Fields.Add(itemReferencesField);
                            spContextData.EventLogLinkId = eventLogLinkId;

                            /// Prepare objects to be inserted into the queue
                            ProcessManagerContextData queueData = new ProcessManagerContextData(_hostName, _hostServerConnectionString, _workflowServerConnectionString, spContextData);

                            Client client = new Client();
                            // The using statement owns the connection created here, so the
                            // connection is disposed even when Open or QueueMessage throws.
                            using (client.Connection = client.CreateConnection())
                            {
                                client.Connection.Open(_hostServerConnectionString);
                                // QueueMessage receives the serialized context, two fixed
                                // identifiers and the name of the Initial
                                // SharePointEventBusEventData value.
                                client.QueueMessage(queueData.ToString(), "50E452BE-5A75-4394-BB6D-E802274BEBEF", "0AFE15D2-D5D3-49DD-9CCC-780476DC6891", EventManagement.SharePointEventBusEventData.Initial.ToString());
                            }

                            // The builder is cleared and reused for the success entry, which
                            // repeats the same GUID so the two entries can be matched.
                            logMessage.Clear();
                            logMessage.AppendLine($"Id : {eventLogLinkId}");
                            logMessage.AppendLine(string.Format(Resources.Info_StartProcess_EventRaised, properties.EventType));
                            this.AppendListInfoToString(logMessage, properties);
                            LogMessage(logger, logMessage.ToString(), null, LogType.Information, methodName);
                        }
                        catch (Exception ex)
                        {
                            // Any failure from the SmartObject name lookup through to queueing is
                            // logged with an empty message and swallowed.
                            LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Executes a SmartObject method and returns the scalar result
        /// </summary>
        /// <param name="smartobjectName">Name of the SmartObject</param>
        /// <param name="methodName">Method name to execute</param>
        /// <param name="inputProperties">Input properties for the method</param>
        /// <returns>SmartObject result</returns>
        private SmartObject ExecuteSMOwithReturn(string smartobjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            // Opens a new connection per call using the host server connection string. It sets
            // each input on the named method, including one whose key the method lacks, which
            // throws, and runs the method as a scalar call. Every failure is rethrown wrapped with
            // the SmartObject and method names.
            var connection = new SmartObjectClientServer();
            try
            {
                connection.CreateConnection();
                connection.Connection.Open(_hostServerConnectionString);
                SmartObject so = connection.GetSmartObject(smartobjectName);
                so.MethodToExecute = methodName;
                if (inputProperties != null)
                {
                    foreach (KeyValuePair<string, string> kvp in inputProperties)
                    {
                        so.Methods[methodName].InputProperties[kvp.Key].Value = kvp.Value;
                    }
                }

                return connection.ExecuteScalar(so);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing SmartObject {smartobjectName} Method {methodName}", ex);
            }
            finally
            {
                // Close is attempted only when a connection object was set, for example not when
                // CreateConnection threw before assigning one.
                if (connection.Connection != null)
                {
                    connection.Connection.Close();
                }
            }
        }
        
        /// <summary>
        /// Appends SharePoint list information to log string
        /// </summary>
        /// <param name="stringBuilder">StringBuilder to append to</param>
        /// <param name="properties">Remote event properties</param>
        private void AppendListInfoToString(StringBuilder stringBuilder, RemoteEventProperties properties )
        {
            // Writes three lines, one per resource template, filled in turn with the list title,
            // list id and list item id.
            stringBuilder.AppendLine(string.Format(Resources.ListDisplayName, properties.ItemEventProperties.ListTitle));
            stringBuilder.AppendLine(string.Format(Resources.ListId, properties.ItemEventProperties.ListId));
            stringBuilder.AppendLine(string.Format(Resources.ListItemId, properties.ItemEventProperties.ListItemId));
        }
        
        /// <summary>
        /// Validates that required connection settings exist
        /// </summary>
        /// <returns>True if settings are valid, false otherwise</returns>
        private bool ConnectionSettingsExist()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            // The host connection, workflow connection and host name must all be non-null and
            // non-empty, though a whitespace-only value passes. On failure a warning is logged and
            // StartProcess stops before any lookup.
            if (!string.IsNullOrEmpty(_hostServerConnectionString) && _hostServerConnectionString != string.Empty
                && !string.IsNullOrEmpty(_hostName) && _hostName != string.Empty
                && !string.IsNullOrEmpty(_workflowServerConnectionString) && _workflowServerConnectionString != string.Empty)
            {
                return true;
            }
            using (Logger logger = new Logger())
            {
                LogMessage(logger, Resources.Warning_ConnectionSettingsExist_NotValid, null, LogType.Warning, methodName);
            }
            return false;
        }
        
        /// <summary>
        /// Validates if the event is a valid item added event based on metadata
        /// </summary>
        /// <param name="properties">Remote event properties</param>
        /// <returns>True if valid item added event, false otherwise</returns>
        private bool IsValidItemAddedEvent(RemoteEventProperties properties)
        {
            // Calendar-style ItemAdded events, whose after-properties hold fAllDayEvent,
            // fRecurrence and EventType, pass only when EventType is "0" or "1", so "1" passes and
            // "4" is rejected. Any other event with after-properties is rejected only when it
            // describes a folder: ContentType, FileSystemObjectType and ContentTypeId are present
            // and FileSystemObjectType is exactly "Folder". An event with no after-properties
            // always passes.
            if (properties.EventType.ToString().Equals("ItemAdded", StringComparison.InvariantCultureIgnoreCase)
                && properties.ItemEventProperties.AfterProperties.Count > 0
                && properties.ItemEventProperties.AfterProperties.ContainsKey("fAllDayEvent")
                && properties.ItemEventProperties.AfterProperties.ContainsKey("fRecurrence")
                && properties.ItemEventProperties.AfterProperties.ContainsKey("EventType"))
            {
                var eventType = properties.ItemEventProperties.AfterProperties["EventType"].ToString();
                return (eventType.Equals("0") || eventType.Equals("1")); /// 0:Single 1:Recurring
            }
            else if(properties.ItemEventProperties.AfterProperties.Count > 0)
            {
                return !(properties.ItemEventProperties.AfterProperties.ContainsKey("ContentType")
                         && properties.ItemEventProperties.AfterProperties.ContainsKey("FileSystemObjectType")
                         && properties.ItemEventProperties.AfterProperties.ContainsKey("ContentTypeId")
                         && properties.ItemEventProperties.AfterProperties["FileSystemObjectType"].ToString().Equals("Folder"));
            }

            return true;
        }

        /// <summary>
        /// These fields start empty so that ConnectionSettingsExist treats them as missing until
        /// CollectConnectionSettings finds their keys. They are shared by all calls on the session
        /// instance.
        /// </summary>
        private string _hostServerConnectionString = string.Empty;
        private string _workflowServerConnectionString = string.Empty;
        private string _hostName = string.Empty;
    }
}
