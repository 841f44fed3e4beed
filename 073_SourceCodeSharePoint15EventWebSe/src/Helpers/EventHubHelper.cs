/*
 * Turns a list change into a queued event-bus message that starts a workflow process. The
 * constructor reads host, workflow and host-name settings once, and StartProcess proceeds only
 * when ConnectionSettingsExist finds all three non-empty. GetSharePointListSubscription reads the
 * stored subscription row for a list id by executing a SmartObject method. StartProcess optionally
 * registers two custom events, then resolves the list's SmartObject name. It builds SharePoint
 * context data carrying a log-link id and an item reference, wraps that in ProcessData and queues
 * its XML on the event bus. StartProcess and RegisterCustomEvents log failures instead of
 * throwing; GetSharePointListSubscription lets them propagate to its caller.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

using SourceCode.EventBus.ClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.Event.WebService.Models;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SmartObjects.Client;

namespace SourceCode.SharePoint15.Event.WebService.Helpers
{
	public class EventHubHelper : IEventHubHelper
	{
		/// <summary>
		/// Read from the RegisterCustomEventAtRuntime app setting; it stays false when the key is
		/// absent.
		/// </summary>
		private bool _registerCustomEventAtRuntime = false;
		private const string ExecutingAssembly = "SourceCode.SharePoint15.SPWebhooksReceiver";
		private const string ExecutingClass = "SourceCode.SharePoint15.SPWebhooksReceiver.EventHubHelper";
		private string _hostServerConnectionString = string.Empty;
		private string _workflowServerConnectionString = string.Empty;
		private string _hostName = string.Empty;

		public EventHubHelper()
		{
			CollectConnectionSettings();
		}

		private void CollectConnectionSettings()
		{
			// A missing key leaves the empty string, which ConnectionSettingsExist treats as not
			// configured.
			if (ConfigurationManager.AppSettings["HostServerConnectionString"] != null) _hostServerConnectionString = ConfigurationManager.AppSettings["HostServerConnectionString"];
			if (ConfigurationManager.AppSettings["WorkflowServerConnectionString"] != null) _workflowServerConnectionString = ConfigurationManager.AppSettings["WorkflowServerConnectionString"];
			if (ConfigurationManager.AppSettings["HostName"] != null) _hostName = ConfigurationManager.AppSettings["HostName"];
			// Boolean.TryParse is case-insensitive, so "True" and "false" parse. Any other text,
			// such as "yes", leaves the out value false, and the branch sets false again.
			if (ConfigurationManager.AppSettings["RegisterCustomEventAtRuntime"] != null && !Boolean.TryParse(ConfigurationManager.AppSettings["RegisterCustomEventAtRuntime"], out _registerCustomEventAtRuntime))
			{
				_registerCustomEventAtRuntime = false;
			}
		}

		/// <summary>
		/// Each name is checked before it is registered, so repeated calls do not register it
		/// twice. Any failure is logged with an empty message and swallowed, so StartProcess
		/// carries on.
		/// </summary>
		private void RegisterCustomEvents()
		{
			string routineName = MethodBase.GetCurrentMethod().Name;
			try
			{
				EventManagement objSPBusEventManager = new EventManagement(_hostServerConnectionString);
				string sEventName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterEventName;
				if (!objSPBusEventManager.CustomEventExists(sEventName))
				{
					objSPBusEventManager.RegisterEvent(sEventName);
				}
				sEventName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterInitializerEventName;
				if (!objSPBusEventManager.CustomEventExists(sEventName))
				{
					objSPBusEventManager.RegisterEvent(sEventName);
				}
			}
			catch (Exception ex)
			{
				using (Logger logger = new Logger())
				{
					LogMessage(logger, string.Empty, ex, LogType.Error, routineName);
				}
			}
		}

		public void StartProcess(Guid listId, string siteUrl, string listDisplayName)
		{
			string routineName = MethodBase.GetCurrentMethod().Name;
			using (Logger logger = new Logger())
			{
				StringBuilder logText = new StringBuilder();

				// A fresh id is made for each call. It appears in both log entries and is passed
				// into the process as EventLogLinkId, which ties those entries together.
				Guid eventLogLinkId = Guid.NewGuid();

				logText.AppendLine(string.Format("Id : {0}", eventLogLinkId));
				logText.AppendLine(string.Format(Properties.Resources.RemoteEventReceiverInvoked, EventManagement.SharePointEventBusEventData.ItemAdded.ToString()));
				logText.AppendLine(string.Format(Properties.Resources.ListId, listId.ToString()));
				// This entry is written before the settings check, so the call is recorded even
				// when nothing is queued.
				LogMessage(logger, logText.ToString(), null, LogType.Information, "StartProcess");

				// When settings are missing, ConnectionSettingsExist logs a warning and the method
				// ends without queuing anything.
				if (this.ConnectionSettingsExist())
				{
					if (_registerCustomEventAtRuntime)
					{
						// Runs on every call while enabled, before the main try block, and handles
						// its own errors.
						RegisterCustomEvents();
					}
					try
					{
						// Get SharePoint list SmartObject name
						string listSoName = string.Empty;
						using (WorkflowIntegrationManager wfManager = new WorkflowIntegrationManager(_hostServerConnectionString))
						{
							listSoName = wfManager.GetListSiteSmartObjectName(siteUrl, listId);
							// When the list has no SmartObject name, an information entry is
							// logged and the method returns; the using disposes the manager first.
							if (String.IsNullOrWhiteSpace(listSoName))
							{
								LogMessage(logger, String.Format(CultureInfo.InvariantCulture, Properties.Resources.SmartObjectName_null, listId, siteUrl), null, LogType.Information, routineName);
								return;
							}
						}

						ConditionalStartRuleManager condWfIntegrationManager = new ConditionalStartRuleManager();
						var sharePointContextData = new SharePointContextData(siteUrl, listId);
						sharePointContextData.UserLogin = string.Empty;
						// The notification identifies only the list, so the item id, event id and
						// user are set to zero and empty.
						sharePointContextData.ListItemId = 0;
						sharePointContextData.RemoteEventId = 0;
						sharePointContextData.ListId = listId;
						sharePointContextData.ListTitle = listDisplayName;
						sharePointContextData.EventLogLinkId = eventLogLinkId;

						// Pass the log guid to the process. This will then be used throughout the process to link all the log events.
						ProcessField eventLogLinkIdField = new ProcessField(ProcessFieldType.FIELD, "EventLogLinkId", eventLogLinkId.ToString());
						sharePointContextData.Fields.Add(eventLogLinkIdField);

						// structure link to list item
						ItemReferenceItem itemRefItem = new ItemReferenceItem();
						// The reference points at the list itself: both ID and the list-id
						// property hold the list GUID, next to the site URL. The reference type is
						// the list's SmartObject name.
						itemRefItem.Properties.Add(new ItemReferenceItemProperty("ID", listId.ToString()));
						itemRefItem.Properties.Add(new ItemReferenceItemProperty("com_k2_sharepoint_siteurl", siteUrl));
						itemRefItem.Properties.Add(new ItemReferenceItemProperty("com_k2_sharepoint_listid", listId));
						ItemReference itemRef = new ItemReference(listSoName, "SmartObjectItem");
						itemRef.Items.Add(itemRefItem);

						// add fields to process
						ProcessField itemReferencesField = new ProcessField(ProcessFieldType.DATA, "ItemReferences", itemRef.ToString());
						sharePointContextData.Fields.Add(itemReferencesField);
						var processManagerContextData = new ProcessManagerContextData(_hostName,
							_hostServerConnectionString,
							_workflowServerConnectionString,
							sharePointContextData);

						// Create the Data object and populate it with Process Data from the context
						Data eventHubData = new Data();
						// The queued payload is this ProcessData: the three connection values plus
						// the context data serialised to a string.
						ProcessData pd = new ProcessData();
						pd.HostName = _hostName;
						pd.HostServerConnectionString = _hostServerConnectionString;
						pd.WorkflowServerConnectionString = _workflowServerConnectionString;
						pd.SharePointContextDataString = sharePointContextData.ToString();
						eventHubData.ProcessData = pd;

						// Fire the event
						var objClient = new Client();
						// The connection must be opened before QueueMessage, and the using
						// disposes it afterwards. The ItemAdded event name is passed as the last
						// argument, matching the log entries.
						using (objClient.Connection = objClient.CreateConnection())
						{
							objClient.Connection.Open(_hostServerConnectionString);
							// The payload is eventHubData's XML; the two fixed identifier strings
							// are passed as they stand.
							objClient.QueueMessage(eventHubData.ToXML(), "4307A169-5522-4EE1-B443-EB9B1DCB7623", "E7B98967-EDDF-474B-9D5E-E1D45C9A2886", EventManagement.SharePointEventBusEventData.ItemAdded.ToString());
						}

						// The builder is reused for the success entry, which is written only after
						// QueueMessage returns without throwing.
						logText.Clear();
						logText.AppendLine(string.Format("Id : {0}", eventLogLinkId));
						logText.AppendLine(string.Format(Properties.Resources.Info_StartProcess_EventRaised, EventManagement.SharePointEventBusEventData.ItemAdded.ToString()));
						logText.AppendLine(string.Format(Properties.Resources.ListId, listId.ToString()));
						LogMessage(logger, logText.ToString(), null, LogType.Information, routineName);
					}
					catch (Exception ex)
					{
						// Any failure in the lookup, the building or the queuing is logged as an
						// error and not rethrown, so the webhook task ends quietly.
						LogMessage(logger, string.Empty, ex, LogType.Error, routineName);
					}
				}
			}
		}

		/// <summary>
		/// Opens a SmartObject connection and loads the named SmartObject. It sets the list id as
		/// the Id input of the method that shares this routine's name, then executes it as a
		/// scalar. The four returned properties are copied as strings into a new ListSubscription.
		/// Connection or execution failures are not caught here.
		/// </summary>
		public ListSubscription GetSharePointListSubscription(Guid listId)
		{
			ListSubscription listSubscription = null;
			string methodName = "GetSharePointListSubscription";
			SmartObjectClientServer SOclient = new SmartObjectClientServer();
			using (BaseAPIConnection con = SOclient.CreateConnection())
			{
				con.Open(_hostServerConnectionString);

				SmartObject listSO = SOclient.GetSmartObject("SharePointIntegrationSetting_SharePoint_Integration");
				listSO.Methods[methodName].InputProperties["Id"].Value = listId.ToString();
				listSO.MethodToExecute = methodName;

				SmartObject retSO = SOclient.ExecuteScalar(listSO);

				listSubscription = new ListSubscription();
				listSubscription.ListId = listId.ToString();
				listSubscription.SiteURL = retSO.Properties["SiteURL"].Value.ToString();
				listSubscription.ListDisplayName = retSO.Properties["ListDisplayName"].Value.ToString();
				listSubscription.ChangeToken = retSO.Properties["ChangeToken"].Value.ToString();
				listSubscription.SubscriptionId = retSO.Properties["SubscriptionId"].Value.ToString();
			}

			return listSubscription;
		}

		/// <summary>
		/// Handles three log levels; the exception argument is used only for Error.
		/// </summary>
		private void LogMessage(Logger logger, string message, Exception exception, LogType logtype, string methodName)
		{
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

		private bool ConnectionSettingsExist()
		{
			string routineName = MethodBase.GetCurrentMethod().Name;
			// Only the empty string counts as missing, so a value of whitespace alone passes this
			// check.
			if (_hostServerConnectionString != string.Empty && _hostName != string.Empty && _workflowServerConnectionString != string.Empty)
			{
				return true;
			}
			else
			{
				using (Logger logger = new Logger())
				{
					LogMessage(logger, Properties.Resources.Warning_ConnectionSettingsExist_NotValid, null, LogType.Warning, routineName);
				}
				return false;
			}
		}
	}
}
