using System;
using System.ComponentModel;
using System.Web.Http;
using Newtonsoft.Json;
using Serilog;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Controllers
{
    /// <summary>
    /// Sharepoint Controller
    /// </summary>
    [AuthorizeK2]
    public class SharePointController : ApiController
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Gets or sets the SharePoint host data provider
        /// </summary>
        /// <value>
        /// The SharePoint host data provider.
        /// </value>
        public ISharePointProvider SharePointProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointController"/> class.
        /// </summary>
        /// <param name="sharePointProvider">The SharePoint provider.</param>
        /// <param name="logger">Logger</param>
        public SharePointController(ISharePointProvider sharePointProvider, ILogger logger)
        {
            SharePointProvider = sharePointProvider;
            _logger = logger;
        }

        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <returns>All Available Remote SharePoint Events.</returns>
        // GET api/SharePoint/getSharePointAvailableEvents
        [HttpGet]
        [Route("api/sharePoint/getSharePointAvailableEvents")]
        [ActionName("GetSharePointAvailableEvents")]
        [Description("Get all the SharePoint supported remote events receivers")]
        public string GetSharePointAvailableEvents(string host)
        {
            try
            {
                // Every action here logs the failure and rethrows, so callers still get the
                // original exception.
                return SharePointProvider.GetSharePointAvailableEvents(host);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error retrieving available SharePoint events. Method: GetSharePointAvailableEvents");
                throw;
            }

        }


        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="serviceInstance">Service Instance</param>
        /// <param name="listId">List Id.</param>
        /// <param name="relativeUrl">RelativeUrl.</param>
        /// <returns>Saved Sharepoint Setting.</returns>
        // GET api/SharePoint/saveSharePointSettings
        [HttpGet]
        [Route("api/sharePoint/saveSharePointSettings")]
        [ActionName("SaveSharePointSettings")]
        [Description("Save SharePoint settings")]
        public string SaveSharePointSettings(string host, string serviceInstance, Guid listId, string relativeUrl = "")
        {
            try
            {
                return SharePointProvider.SaveSharePointSettings(host, serviceInstance, listId, relativeUrl);
            }
            catch (Exception e)
            {
                // Values are JSON-serialized before being logged, so nulls and empty strings show
                // up distinctly in the message; host is not logged.
                _logger.Error(e, string.Format("Error saving SharePoint settings. Method: SaveSharePointSettings. ServiceInstance: {0}. List ID: {1}. Relative Url: {2}", JsonConvert.SerializeObject(serviceInstance), JsonConvert.SerializeObject(listId), JsonConvert.SerializeObject(relativeUrl)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="settingId">Setting Id.</param>
        /// <param name="workflowName">Workflow Name.</param>
        /// <returns>Events for Workflow Setting.</returns>
        // GET api/SharePoint/getEventsForWorkflowSetting
        [HttpGet]
        [Route("api/sharePoint/getEventsForWorkflowSetting")]
        [ActionName("GetEventsForWorkflowSetting")]
        [Description("Get events for workflow setting")]
        public string GetEventsForWorkflowSetting(string host, Guid settingId, string workflowName)
        {
            try
            {
                // Guid parameters bound from the query string make a malformed id fail binding
                // before this method runs.
                return SharePointProvider.GetEventsForWorkflowSetting(host, settingId, workflowName);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving events for workflow setting. Method: GetEventsForWorkflowSetting. Setting ID: {0}. Workflow Name: {1}", JsonConvert.SerializeObject(settingId), JsonConvert.SerializeObject(workflowName)));
                throw;
            }
        }

        /// <summary>
        /// Gets the SharePoint plugin details.
        /// </summary>
        /// <param name="host">SharePoint site</param>
        /// <param name="workflowName">Workflow Name.</param>
        /// <returns>Events and Setting for Workflow integration plugin</returns>
        [HttpGet]
        [Route("api/sharePoint/getSharePointPluginDetails")]
        [ActionName("GetSharePointPluginDetails")]
        [Description("Get events and settings for workflow integration plugin")]
        public string GetSharePointPluginDetails(string host, string workflowName)
        {
            try
            {
                return SharePointProvider.GetSharePointPluginDetails(host, workflowName);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving SharePoint plugin details. Method: GetSharePointPluginDetails. Workflow Name: {0}.", JsonConvert.SerializeObject(workflowName)));
                throw;
            }
        }

        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="settingId">Setting Id.</param>
        /// <returns>Settings Data Row with associated SharePoint Events.</returns>
        // GET api/SharePoint/getSharePointSettingEvents
        [HttpGet]
        [Route("api/sharePoint/getSharePointSettingEvents")]
        [ActionName("GetSharePointSettingEvents")]
        [Description("Get SharePoint settings events")]
        public string GetSharePointSettingEvents(string host, Guid settingId)
        {
            try
            {
                return SharePointProvider.GetSharePointSettingEvents(host, settingId);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving SharePoint setting events. Method: GetSharePointSettingEvents. Setting ID: {0}.", JsonConvert.SerializeObject(settingId)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="workflowName">Workflow Name.</param>
        /// <param name="listId">List Id.</param>
        /// <param name="siteUrl">Site Url.</param>
        /// <param name="settingsId">Setting Id.</param>
        /// <param name="smartObjectName">Smart object Name.</param>
        /// <param name="isDocumentLibrary">Is document Library.</param>
        /// <param name="eventReceivers">Event Receiver Types.</param>
        /// <returns>Succeed/Failed for saving setting workflow.</returns>
        [HttpGet]
        [Route("api/sharePoint/saveSharePointWorkflowSetting")]
        [ActionName("SaveSharePointWorkflowSetting")]
        [Description("Save the workflow setting")]
        public string SaveSharePointWorkflowSetting(string host, string workflowName, string listId, string siteUrl, string settingsId, string smartObjectName, bool isDocumentLibrary, string eventReceivers)
        {
            try
            {
                // listId and settingsId arrive as strings here, while other actions bind them as
                // Guid.
                return SharePointProvider.SaveSharePointWorkflowSetting(host, workflowName, listId, siteUrl, settingsId, smartObjectName, isDocumentLibrary, eventReceivers);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error saving SharePoint workflow setting. Method: SaveSharePointWorkflowSetting. Workflow Name: {0}. List Id: {1}. Site URL: {2}. Settings ID: {3}", JsonConvert.SerializeObject(workflowName), JsonConvert.SerializeObject(listId), JsonConvert.SerializeObject(siteUrl), JsonConvert.SerializeObject(settingsId)));
                throw;
            }
        }

        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="siteUrl">Site Url.</param>
        /// <param name="listId">List Id.</param>
        /// <param name="eventReceiverTypes">Event Receiver Types.</param>
        /// <returns>Register remote event receivers respose.</returns>
        // GET api/SharePoint/registerRemoteEventReceivers
        [HttpGet]
        [Route("api/sharePoint/registerRemoteEventReceivers")]
        [ActionName("RegisterRemoteEventReceivers")]
        [Description("Register remote event receivers")]
        public string RegisterRemoteEventReceivers(string host, string siteUrl, Guid listId, string eventReceiverTypes)
        {
            try
            {
                return SharePointProvider.RegisterRemoteEventReceivers(host, siteUrl, listId, eventReceiverTypes);
            }
            catch (Exception e)
            {
                // eventReceiverTypes is passed to the provider unparsed; its format is decided
                // there.
                _logger.Error(e, string.Format("Error registering remove event receivers. Method: RegisterRemoteEventReceivers. Site URL: {0}. List ID: {1}. Event Receiver Type: {2}", JsonConvert.SerializeObject(siteUrl), JsonConvert.SerializeObject(listId), JsonConvert.SerializeObject(eventReceiverTypes)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="workflowId">Workflow Id.</param>
        /// <param name="settingId">Setting Id.</param>
        /// <param name="eventReceivers">Event Receivers.</param>
        /// <param name="siteUrl">Site Url.</param>
        /// <param name="listId">List Id.</param>
        /// <returns>Successfully managed event receiver.</returns>
        // GET api/SharePoint/manageEventReceivers
        [HttpGet]
        [Route("api/sharePoint/manageEventReceivers")]
        [ActionName("ManageEventReceivers")]
        [Description("Manage remote event receivers")]
        public string ManageEventReceivers(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId)
        {
            try
            {
                return SharePointProvider.ManageEventReceivers(host, workflowId, settingId, eventReceivers, siteUrl, listId);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error occured managing event receivers. Method: ManageEventReceivers. Workflow ID: {0}. Event Receivers: {1}. Setting ID: {2}. Site URL: {3}. List ID: {4}", JsonConvert.SerializeObject(workflowId), JsonConvert.SerializeObject(eventReceivers), JsonConvert.SerializeObject(settingId), JsonConvert.SerializeObject(siteUrl), JsonConvert.SerializeObject(listId)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="workflowId">Workflow Id.</param>
        /// <param name="settingId">Setting Id.</param>
        /// <param name="eventReceivers">Event Receivers.</param>
        /// <param name="siteUrl">Site Url.</param>
        /// <param name="listId">List Id.</param>
        /// <param name="workflowName">Workflow Name.</param>
        /// <returns>Successfully removed event receiver.</returns>
        // GET api/SharePoint/removeWorkFlowEventReceiverForSpecificWorkflow
        [HttpGet]
        [Route("api/sharePoint/removeWorkFlowEventReceiverForSpecificWorkflow")]
        [ActionName("RemoveWorkFlowEventReceiverForSpecificWorkflow")]
        [Description("Remove workFlow event receiver for specific workflow")]
        public string RemoveWorkFlowEventReceiverForSpecificWorkflow(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId, string workflowName)
        {
            try
            {
                // Arguments go to the provider in the same order the action declares them.
                return SharePointProvider.RemoveWorkFlowEventReceiverForSpecificWorkflow(host, workflowId, settingId, eventReceivers, siteUrl, listId, workflowName);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error removing workflow event receivers. Method: RemoveWorkFlowEventReceiverForSpecificWorkflow. Workflow ID: {0}. Event Receivers: {1}. Setting ID: {2}. Site URL: {3}. List ID: {4}. Workflow Name: {5}", JsonConvert.SerializeObject(workflowId), JsonConvert.SerializeObject(eventReceivers), JsonConvert.SerializeObject(settingId), JsonConvert.SerializeObject(siteUrl), JsonConvert.SerializeObject(listId), JsonConvert.SerializeObject(workflowName)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="smartObjectSystemName">Smart Object System Name.</param>
        /// <returns>Secondary item references</returns>
        // GET api/SharePoint/getSecondaryItemReferenceXmlForRuntime
        [HttpGet]
        [Route("api/sharePoint/getSecondaryItemReferenceXmlForRuntime")]
        [ActionName("GetSecondaryItemReferenceXmlForRuntime")]
        [Description("Get secondary item References xml for runtime")]
        public string GetSecondaryItemReferenceXmlForRuntime(string host, string smartObjectSystemName)
        {
            try
            {
                return SharePointProvider.GetSecondaryItemReferenceXmlForRuntime(host, smartObjectSystemName);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving secondary item reference xml for runtime. Method: GetSecondaryItemReferenceXmlForRuntime. SmartObject Name : {0}", JsonConvert.SerializeObject(smartObjectSystemName)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the autoConfingureSharePointEvents API of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="workflowName">Workflow Name.</param>
        /// <param name="listId">List Id.</param>
        /// <param name="siteUrl">Site Url.</param>
        /// <param name="settingId">Setting Id.</param>
        /// <param name="smartObjectName">Smart Object Name.</param>
        /// <param name="isDocumentLibrary">Is Document Library.</param>
        /// <returns>Successfully auto configure.</returns>
        // GET api/SharePoint/autoConfingureSharePointEvents
        [HttpGet]
        [Route("api/sharePoint/autoConfingureSharePointEvents")]
        [ActionName("AutoConfingureSharePointEvents")]
        [Description("Method to auto configure SharePoint events.")]
        public string AutoConfingureSharePointEvents(string host, string workflowName, Guid listId, string siteUrl, Guid settingId, string smartObjectName, bool isDocumentLibrary)
        {
            try
            {
                // The route and method name keep the "Confingure" spelling; clients depend on it
                // exactly.
                return SharePointProvider.AutoConfingureSharePointEvents(host, workflowName, listId, siteUrl, settingId, smartObjectName, isDocumentLibrary);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error auto configuring SharePoint events. Method: AutoConfingureSharePointEvents. Workflow Name: {0}. List ID: {1}. Site URL: {2}. Setting ID: {3}. SmartObject Name : {4}", JsonConvert.SerializeObject(workflowName), JsonConvert.SerializeObject(listId), JsonConvert.SerializeObject(siteUrl), JsonConvert.SerializeObject(settingId), JsonConvert.SerializeObject(smartObjectName)));
                throw;
            }
        }


        /// <summary>
        /// This proxy service calls the getItemReferences API of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="smartObjectSystemName">Smart Object System Name</param>
        /// <param name="isDocLib">Is Document Library</param> 
        /// <returns>Item references for auto configure.</returns>
        // GET api/SharePoint/getItemReferences
        [HttpGet]
        [Route("api/sharePoint/getItemReferences")]
        [ActionName("GetItemReferences")]
        [Description("Get ItemReferences for auto configure")]
        public string GetItemReferences(string host, string smartObjectSystemName, bool isDocLib)
        {
            try
            {
                // host is forwarded but left out of the log message, as in the other actions.
                return SharePointProvider.GetItemReferences(host, smartObjectSystemName, isDocLib);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving item references. Method: GetItemReferences.  SmartObject Name : {0}", JsonConvert.SerializeObject(smartObjectSystemName)));
                throw;
            }
        }

        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="settingId">Setting Id.</param>
        /// <returns>ListSmartObject name with the id.</returns>
        // GET api/SharePoint/getListSmartObjectName
        [HttpGet]
        [Route("api/sharePoint/getListSmartObjectName")]
        [ActionName("GetListSmartObjectName")]
        [Description("Get the list SmartObject name with the settingId")]
        public string GetListSmartObjectName(string host, Guid settingId)
        {
            try
            {
                return SharePointProvider.GetListSmartObjectName(host, settingId);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving SmartObject name for SharePoint List. Method: GetListSmartObjectName. Setting ID: {0}", JsonConvert.SerializeObject(settingId)));
                throw;
            }
        }

        /// <summary>
        /// This proxy service calls the SharePoint provider of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="listId">List Id.</param>
        /// <returns>ListSmartObject name with the id.</returns>
        // GET api/SharePoint/getListSmartObjectNameByListId
        [HttpGet]
        [Route("api/sharePoint/getListSmartObjectNameByListId")]
        [ActionName("GetListSmartObjectNameByListId")]
        [Description("Get the list SmartObject name with the list id")]
        public string GetListSmartObjectNameByListId(string host, Guid listId)
        {
            try
            {
                return SharePointProvider.GetListSmartObjectNameByListId(host, listId);
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("Error retrieving SmartObject name for SharePoint List using list id. Method: GetListSmartObjectNameByListId. List ID: {0}", JsonConvert.SerializeObject(listId)));
                throw;
            }
        }
    }
}
