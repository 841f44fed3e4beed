/*
 * Lets SharePoint workflow-integration callers read and write workflow registrations, list
 * settings, per-workflow event subscriptions, list metadata, group membership and access checks by
 * running named methods on server-side SmartObjects. Most public methods follow one pattern:
 * validate arguments, fetch a SmartObject definition by system name from the lazily created
 * SmartObjectClientServer, set MethodToExecute and input properties, run ExecuteScalar,
 * ExecuteList or ExecuteListDataTable, then map returned property strings to Guids, booleans,
 * integers or Objects types. A SmartObjectException goes to Common.HandleSmartObjectException, and
 * any other exception is logged through Logger and rethrown. Some methods build on others:
 * GetWorkflowDataWithEvents combines GetWorkflowData with several lookups, and
 * ManageEventReceivers runs ManageRemoteEventCleanup before PopulateWorkflowEvents. One client
 * connection is shared by every call on an instance and released by Dispose.
 */
using SourceCode.SharePoint15.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SmartObjectClient = SourceCode.SmartObjects.Client;

namespace SourceCode.SharePoint15.WorkflowIntegration
{
    // SourceCode.Common is also a namespace (the SmartObject graph classes): Common here is the utilities class.
    using Common = SourceCode.SharePoint15.Utilities.Common;

    /// <summary>
    /// WorkflowIntegrationManager contains methods to deal with interacting with the K2 SharePoint
    /// WF Integration package
    /// </summary>
    public class WorkflowIntegrationManager : IDisposable
    {
        /// <summary>
        /// Assembly name passed to every LogError call in the catch blocks below, so a logged
        /// failure can be traced back to this type together with the per-method name each catch
        /// sets.
        /// </summary>
        private const string ExecutingAssembly = "SourceCode.SharePoint15.WorkflowIntegration";

        /// <summary>
        /// Full class name logged with each error alongside the assembly name; it is a hand-written
        /// string, so renaming or moving the class does not change what the logs show.
        /// </summary>
        private const string ExecutingClass = "SourceCode.SharePoint15.WorkflowIntegration.WorkflowIntegrationManager";

        /// <summary>
        /// Connection string from which the SmartObject client is lazily built. The one-argument
        /// constructor guarantees it is non-empty, but the two-argument constructor stores whatever
        /// it is given, including null or empty.
        /// </summary>
        private readonly string _hostServerConnectionString = string.Empty;

        /// <summary>
        /// Set only by the two-argument constructor. SetTaskFormData needs it to be non-null before
        /// it will look up a form, so instances made with the connection string alone never fill
        /// task form details.
        /// </summary>
        private readonly Hosting.Client.BaseAPI.BaseAPIConnection _hostServerConnection;

        /// <summary>
        /// Cached client; it stays null until SmartObjectClientServer is first read, and
        /// Dispose(bool) releases it only if it was created.
        /// </summary>
        private SmartObjectClient.SmartObjectClientServer _smartObjectClientServer;

        /// <summary>
        /// Lazy accessor used by every server call in this class. The client is created on first
        /// access and reused afterwards; if GetSmartObjectClient returns null, the next access
        /// tries again, and methods that test this property for null skip their server work and
        /// return their default value.
        /// </summary>
        private SmartObjectClient.SmartObjectClientServer SmartObjectClientServer
        {
            get
            {
                if (_smartObjectClientServer != null)
                    return _smartObjectClientServer;

                // The client is built from the connection string alone; the BaseAPIConnection
                // given to the two-argument constructor plays no part here and is only used for
                // form lookups.
                _smartObjectClientServer = Connection.ConnectionClass.GetSmartObjectClient(
                    _hostServerConnectionString);

                return _smartObjectClientServer;
            }
        }

        #region Constants

        //WAD.xml System Names
        private const string SharePointIntegrationWorkflowSmartObjectId = "SharePoint_Integration_Workflow";

        /// <summary>
        /// System name of the SmartObject holding one row per event number per workflow, keyed by
        /// SettingId and WorkflowId; it is read and written by the event-management methods further
        /// down.
        /// </summary>
        private const string SharePointIntegrationWorkflowEventSmartObjectId = "SharePointIntegrationWorkflowEvent_SharePoint_Integration";

        /// <summary>
        /// System name of the SmartObject listing every event the integration knows about;
        /// GetAvailableRemoteEvents reads all of its rows and may filter them by the WebhookEvent
        /// flag.
        /// </summary>
        private const string SharePointIntegrationEventsSmartObjectId = "SharePointIntegrationEvent_SharePoint_Integration";

        /// <summary>
        /// System name of the SmartObject linking a setting to its event ids, read only by
        /// GetSettingsEvents through the SharePoint_Integration_Setting_Id and
        /// SharePoint_Integration_Event_Id properties.
        /// </summary>
        private const string SharePointIntegrationSettingsEventsSmartObjectId = "SharePoint_Integration_Settings_Events";

        /// <summary>
        /// Holds the same string as SharePointIntegrationSettingSharePointIntegration below; the
        /// setting lookups in this class go through that other constant.
        /// </summary>
        private const string SharePointIntegrationSettingsSmartObjectId = "SharePointIntegrationSetting_SharePoint_Integration";

        /// <summary>
        /// System name of the helper SmartObject shared by many calls, each choosing a different
        /// MethodToExecute, such as GetSharePointListName, RemoveSharepointEvents,
        /// RegisterSharePointEvents, CheckAccess or ListGeneralSettings.
        /// </summary>
        private const string SharePointIntegrationWorkflowHelperMethodsSmartObjectId = "SharePoint_Integration_Workflow_Helper_Methods";

        //Not strictly a system name, but i hate the name "SharePointIntegrationSetting_SharePoint_Integration"
        private const string SharePointIntegrationSettingSharePointIntegration = "SharePointIntegrationSetting_SharePoint_Integration";

        //"SmartObject"
        private const string SmartObjectServiceFunctions = "SmartObject_Service_Functions";

        #endregion Constants

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowIntegrationManager"/> class.
        /// </summary>
        /// <param name="hostServerConnectionString">Connection string to the K2 server</param>
        /// <exception cref="System.ArgumentNullException">connectionString is null</exception>
        public WorkflowIntegrationManager(string hostServerConnectionString)
        {
            // Both null and empty are rejected here, so the lazy client built from an instance
            // created this way always has a non-empty connection string.
            if (!string.IsNullOrEmpty(hostServerConnectionString))
            {
                _hostServerConnectionString = hostServerConnectionString;
            }
            else
            {
                throw new ArgumentNullException("hostServerConnectionString");
            }
        }

        /// <summary>
        /// Only the BaseAPIConnection is checked; the connection string is stored as given and is
        /// still what the SmartObject client is built from, so both arguments need to point at the
        /// same server.
        /// </summary>
        public WorkflowIntegrationManager(Hosting.Client.BaseAPI.BaseAPIConnection hostServerConnection, string hostServerConnectionString)
        {
            if (hostServerConnection != null)
            {
                _hostServerConnection = hostServerConnection;
                _hostServerConnectionString = hostServerConnectionString;
            }
            else
            {
                throw new ArgumentNullException("hostServerConnectionString");
            }
        }

        /// <summary>
        /// Gets the name of the workflows and conditions.
        /// </summary>
        /// <param name="sharePointSiteUrl">The share point site URL.</param>
        /// <param name="sharePointListId">The share point list id.</param>
        /// <param name="eventReceiverType">Type of the event receiver.</param>
        /// <returns></returns>
        public Dictionary<string, string> GetWorkflowNamesAndConditions(string sharePointSiteUrl,
            Guid sharePointListId, int eventReceiverType)
        {
            // The list id is checked before the URL, so a call missing both reports
            // sharePointListId. Guid.Empty counts as missing even though a Guid itself can never
            // be null.
            if (sharePointListId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("sharePointListId");
            }
            if (string.IsNullOrWhiteSpace(sharePointSiteUrl))
            {
                throw new ArgumentNullException("sharePointSiteUrl");
            }

            // Returned empty rather than null when the client cannot be created or the query finds
            // no rows, so callers can enumerate it without a null check.
            var workflowNamesAndConditions = new Dictionary<string, string>();

            if (SmartObjectClientServer != null)
            {
                try
                {
                    // GetWorkflowFullNames on the workflow SmartObject returns the workflows
                    // registered for the given site, list and event receiver type, one row per
                    // workflow.
                    var smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);
                    smartObject.MethodToExecute = "GetWorkflowFullNames";

                    smartObject.Properties["SiteURL"].Value = sharePointSiteUrl;
                    smartObject.Properties["ListId"].Value = sharePointListId.ToString();
                    // The event type is formatted with the invariant culture so the server
                    // receives the same digits whatever the calling thread's culture is.
                    smartObject.Properties["Event"].Value = eventReceiverType.ToString(CultureInfo.InvariantCulture);

                    var smartObjectList = SmartObjectClientServer.ExecuteList(smartObject);

                    if (smartObjectList.SmartObjectsList.Count > 0)
                    {
                        foreach (var s in smartObjectList.SmartObjectsList)
                        {
                            // The indexer is used instead of Add, so if two rows share a
                            // WorkflowName the later row's rule wins rather than throwing; for
                            // example rows (A, r1) then (A, r2) leave A mapped to r2.
                            workflowNamesAndConditions[s.Properties["WorkflowName"].Value]
                                = s.Properties["ConditionalStartRule"].Value;
                        }
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    // If HandleSmartObjectException returns without throwing, control falls
                    // through and the method returns whatever the dictionary holds at that point.
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Workflow Names";
                    // The Logger is disposed as the rethrow leaves the using block, and throw;
                    // rather than throw ex keeps the original stack trace; every catch-all block
                    // in this class follows this shape with its own method name.
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return workflowNamesAndConditions;
        }

        /// <summary>
        /// Gets the name of the workflows.
        /// </summary>
        /// <param name="sharePointSiteUrl">The share point site URL.</param>
        /// <param name="sharePointListId">The share point list id.</param>
        /// <param name="eventReceiverType">Type of the event receiver.</param>
        /// <returns></returns>
        public List<string> GetWorkflowNames(string sharePointSiteUrl, Guid sharePointListId, int eventReceiverType)
        {
            // Runs the same query as GetWorkflowNamesAndConditions but without any argument
            // checks, and keeps duplicates: two rows named A give a list containing A twice.
            var workflowNames = new List<string>();
            if (SmartObjectClientServer != null)
            {
                try
                {
                    var smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);
                    smartObject.MethodToExecute = "GetWorkflowFullNames";

                    smartObject.Properties["SiteURL"].Value = sharePointSiteUrl;
                    smartObject.Properties["ListId"].Value = sharePointListId.ToString();
                    smartObject.Properties["Event"].Value = eventReceiverType.ToString(CultureInfo.InvariantCulture);

                    var smartObjectList = SmartObjectClientServer.ExecuteList(smartObject);

                    if (smartObjectList.SmartObjectsList.Count > 0)
                    {
                        // Names are added in the order the server returns the rows; the
                        // ConditionalStartRule column is ignored here.
                        foreach (var s in smartObjectList.SmartObjectsList)
                            workflowNames.Add(s.Properties["WorkflowName"].Value);
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    // A handled SmartObjectException that does not rethrow leaves the list as
                    // filled so far, and it is returned below.
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Workflow Names";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return workflowNames;
        }

        /// <summary>
        /// Convenience overload that forwards every argument and sends a null folio, so the stored
        /// Folio property is left unset.
        /// </summary>
        public Guid SaveSharePointWorkflowStatus(string workflowName, Guid settingId,
                                                    Objects.WorkflowStatus workflowStatus,
                                                    Objects.WorkflowStartType workflowStartType,
                                                    string siteURL, Guid listId,
                                                    string smartObjectName, bool isDocumentLibrary, string editFormURL)
        {
            // Passes null explicitly for the folio so both overloads run the same validation and
            // save path.
            return SaveSharePointWorkflowStatus(workflowName, settingId, workflowStatus, workflowStartType,
                                                 siteURL, listId, smartObjectName, isDocumentLibrary,
                                                 editFormURL, null);
        }

        /// <summary>
        /// Saves the state of the K2 WF Integration Framework for SharePoint.
        /// </summary>
        /// <param name="workflowName">Name of the workflow.</param>
        /// <param name="settingId">The setting id.</param>
        /// <param name="workflowStatus">The workflow status.</param>
        /// <param name="workflowStartType">The workflow start type.</param>
        /// <param name="siteURL">The site URL.</param>
        /// <param name="listId">The list id.</param>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="isDocumentLibrary">if set to <c>true</c> [is document library].</param>
        /// <param name="editFormURL">The edit form URL.</param>
        /// <param name="folio">The folio.</param>
        /// <returns></returns>
        public Guid SaveSharePointWorkflowStatus(string workflowName, Guid settingId,
                                                    Objects.WorkflowStatus workflowStatus,
                                                    Objects.WorkflowStartType workflowStartType,
                                                    string siteURL, Guid listId,
                                                    string smartObjectName, bool isDocumentLibrary, string editFormURL, string folio)
        {
            // Guid.Empty is returned when the client is unavailable or a SmartObjectException is
            // handled without rethrow, so callers can test for it.
            Guid result = Guid.Empty;
            if (SmartObjectClientServer != null)
            {
                try
                {
                    // The argument checks sit inside the try, so an invalid argument is first
                    // logged by the catch-all block and then rethrown, unlike methods that
                    // validate before the try.
                    if (string.IsNullOrEmpty(workflowName))
                    {
                        throw new ArgumentNullException("workflowName");
                    }
                    if (settingId.Equals(Guid.Empty))
                    {
                        throw new ArgumentNullException("settingId");
                    }
                    // WorkflowStatus.None is rejected, so callers must pass a concrete status
                    // value.
                    if (workflowStatus.Equals(Objects.WorkflowStatus.None))
                    {
                        throw new ArgumentOutOfRangeException("workflowStatus");
                    }
                    if (workflowStartType.Equals(Objects.WorkflowStatus.None))
                    {
                        throw new ArgumentOutOfRangeException("workflowStartType");
                    }
                    if (string.IsNullOrEmpty(siteURL))
                    {
                        throw new ArgumentOutOfRangeException("siteURL");
                    }
                    if (Guid.Empty.Equals(listId))
                    {
                        throw new ArgumentOutOfRangeException("listId");
                    }
                    if (string.IsNullOrEmpty(smartObjectName))
                    {
                        throw new ArgumentOutOfRangeException("smartObjectName");
                    }

                    SmartObjectClient.SmartObject smartObject
                       = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);

                    // SaveStatus on the workflow SmartObject stores the registration and returns a
                    // single object whose Id identifies the saved row.
                    smartObject.MethodToExecute = "SaveStatus";

                    smartObject.Properties["SettingId"].Value = settingId.ToString();
                    smartObject.Properties["WorkflowName"].Value = workflowName;
                    // Both enum values go to the server as their underlying integers in invariant
                    // culture, which GetWorkflowData later reads back with int.Parse into Status
                    // and StartType.
                    smartObject.Properties["Status"].Value = ((int)workflowStatus).ToString(CultureInfo.InvariantCulture);
                    smartObject.Properties["StartType"].Value = ((int)workflowStartType).ToString(CultureInfo.InvariantCulture);
                    smartObject.Properties["SiteURL"].Value = siteURL.ToString();
                    smartObject.Properties["ListId"].Value = listId.ToString();
                    smartObject.Properties["SmartObjectName"].Value = smartObjectName.ToString();
                    // bool.ToString gives "True" or "False", the forms bool.Parse accepts when
                    // GetWorkflowData reads DocumentLibrary back.
                    smartObject.Properties["DocumentLibrary"].Value = isDocumentLibrary.ToString();
                    // EditFormURL and Folio are not validated and may be null or empty.
                    smartObject.Properties["EditFormURL"].Value = editFormURL;
                    smartObject.Properties["Folio"].Value = folio;
                    SmartObjectClient.SmartObject newSmartObject
                       = SmartObjectClientServer.ExecuteScalar(smartObject);

                    // The Id comes back as a string; new Guid throws if it is not a valid Guid
                    // string, and that exception is logged and rethrown by the catch-all block.
                    result = new Guid(newSmartObject.Properties["Id"].Value);
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Save SharePoint Workflow Status";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the events for workflow setting.
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        /// <returns></returns>
        public List<Objects.EventData> GetEventsForWorkflowSetting(Guid settingId, string workflowName)
        {
            // Two-step lookup: the workflow row matched by SettingId and WorkflowName supplies a
            // workflow Id, then the event SmartObject is listed by SettingId and that Id.
            if (SmartObjectClientServer != null)
            {
                // Allocated inside the client check, so the method returns null rather than an
                // empty list when no client exists or a handled SmartObjectException falls
                // through.
                List<Objects.EventData> eventData = new List<Objects.EventData>();
                try
                {
                    var smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);
                    smartObject.MethodToExecute = "GetList";
                    smartObject.Properties["SettingId"].Value = settingId.ToString();
                    smartObject.Properties["WorkflowName"].Value = workflowName;

                    var smartObjectList = SmartObjectClientServer.ExecuteList(smartObject);

                    if (smartObjectList != null && smartObjectList.SmartObjectsList.Count > 0)
                    {
                        // Only the first matching workflow row is used; any further rows with the
                        // same setting and name are ignored.
                        var smartProperty = smartObjectList.SmartObjectsList[0].Properties["Id"];

                        // An absent or empty Id leaves the list empty instead of querying events
                        // with no workflow filter.
                        if (smartProperty != null && !string.IsNullOrEmpty(smartProperty.Value))
                        {
                            SmartObjectClient.SmartObject sharePointWorkflowEventSmartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowEventSmartObjectId);
                            sharePointWorkflowEventSmartObject.MethodToExecute = "GetList";
                            sharePointWorkflowEventSmartObject.Properties["SettingId"].Value = settingId.ToString();
                            // Filtering by both SettingId and WorkflowId limits the result to this
                            // workflow's events under this setting.
                            sharePointWorkflowEventSmartObject.Properties["WorkflowId"].Value = smartProperty.Value;

                            SmartObjectClient.SmartObjectList workflowEventSmartObjectList = SmartObjectClientServer.ExecuteList(sharePointWorkflowEventSmartObject);

                            if (workflowEventSmartObjectList != null)
                            {
                                foreach (var smo in workflowEventSmartObjectList.SmartObjectsList)
                                {
                                    // Only the event number is kept, with blank name and
                                    // description; GetWorkflowDataWithEvents matches these entries
                                    // by Id alone. int.Parse throws on a non-numeric Event value,
                                    // which is logged and rethrown.
                                    eventData.Add(new Objects.EventData(int.Parse((smo as SmartObjectClient.SmartObject).Properties["Event"].Value), string.Empty, string.Empty));
                                }
                            }
                        }
                    }

                    return eventData;
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Workflow Data";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the state of the K2 WF Integration Framework for SharePoint.
        /// </summary>
        /// <param name="workflowName">Name of the workflow.</param>
        /// <returns></returns>
        public Objects.WorkflowData GetWorkflowData(string workflowName)
        {
            // LoadWithWorkflowName fetches one workflow record by name; the result is null when no
            // client exists, the server returns no object, or the returned Id is empty.
            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);

                    // Lookup is by name only, so the name must identify a single registration for
                    // the loaded record to be the intended one.
                    smartObject.MethodToExecute = "LoadWithWorkflowName";

                    smartObject.Properties["WorkflowName"].Value = workflowName;

                    SmartObjectClient.SmartObject newSmartObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    if (newSmartObject != null)
                    {
                        Objects.WorkflowData result = null;

                        SmartObjectClient.SmartProperty prop = newSmartObject.Properties["Id"];
                        // The Id check is the only guard; an empty Id means no matching record and
                        // gives null.
                        if (prop != null && !string.IsNullOrEmpty(prop.Value))
                        {
                            result = new Objects.WorkflowData();
                            result.Id = new Guid(prop.Value);
                            // Every remaining field is parsed without checks, so a record with an
                            // Id but, for example, an empty SettingId or a Status of "abc" throws
                            // and is logged and rethrown rather than returned partly filled.
                            result.SettingId = new Guid(newSmartObject.Properties["SettingId"].Value);
                            result.WorkflowName = newSmartObject.Properties["WorkflowName"].Value;
                            result.Status = int.Parse(newSmartObject.Properties["Status"].Value);
                            result.StartType = int.Parse(newSmartObject.Properties["StartType"].Value);
                            result.SiteURL = newSmartObject.Properties["SiteURL"].Value;
                            result.ListId = new Guid(newSmartObject.Properties["ListId"].Value);
                            result.SmartObjectName = newSmartObject.Properties["SmartObjectName"].Value;
                            // Office365 and DocumentLibrary must be "True" or "False" in any
                            // letter case for bool.Parse to succeed.
                            result.Office365 = bool.Parse(newSmartObject.Properties["Office365"].Value);
                            result.DocumentLibrary = bool.Parse(newSmartObject.Properties["DocumentLibrary"].Value);
                            // TaskFormId and TaskFormName keep their default values here, and
                            // GetWorkflowDataWithEvents copies them across as they are.
                            var editFormURL = newSmartObject.Properties["EditFormURL"].Value;
                            result.EditFormURL = editFormURL;
                        }

                        return result;
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Workflow Data";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the state of the K2 WF Integration Framework for SharePoint.
        /// </summary>
        /// <param name="workflowName">Name of the workflow.</param>
        public void RemoveSharePointWorkflow(string workflowName)
        {
            // Checked before the client check, so an empty name throws even when no client can be
            // created; this method throws ArgumentOutOfRangeException for it rather than
            // ArgumentNullException.
            if (String.IsNullOrEmpty(workflowName))
            {
                throw new ArgumentOutOfRangeException("workflowName");
            }

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject
                       = SmartObjectClientServer.GetSmartObject(
                            SharePointIntegrationWorkflowSmartObjectId);

                    // Delete is keyed by WorkflowName alone here, whereas
                    // RemoveWorkFlowEventReceiverForSpecificWorkflow also sends Id, site, list and
                    // DeleteRemoteEvents.
                    smartObject.MethodToExecute = "Delete";

                    smartObject.Properties["WorkflowName"].Value = workflowName;

                    SmartObjectClientServer.ExecuteScalar(smartObject);

                    smartObject.ClearPropertyValues();
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Remove SharePoint Workflow";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the specified workflow has a SharePoint Integration.
        /// </summary>
        /// <param name="workflowName">Name of the workflow.</param>
        public bool CheckIfSharePointIntegrationExists(string workflowName)
        {
            // Runs the same lookup as GetWorkflowData but only tests for a non-empty Id without
            // parsing the other fields, so a record GetWorkflowData would fail to parse still
            // counts as existing here.
            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);

                    smartObject.MethodToExecute = "LoadWithWorkflowName";

                    smartObject.Properties["WorkflowName"].Value = workflowName;

                    SmartObjectClient.SmartObject newSmartObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    if (newSmartObject != null)
                    {
                        SmartObjectClient.SmartProperty property = newSmartObject.Properties["Id"];

                        if (property != null && !String.IsNullOrEmpty(property.Value))
                            return true;
                        else
                            return false;
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Check If SharePoint Integration Exists";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            // false also covers no client, a null result object and a SmartObjectException handled
            // without rethrow.
            return false;
        }

        /// <summary>
        /// Gets the data for K2 WF Integration Framework for SharePoint.
        /// </summary>
        /// <param name="workflowName">Name of the workflow.</param>
        public Objects.WorkfowDataExtended GetWorkflowDataWithEvents(string workflowName)
        {
            // Returns null when GetWorkflowData does, and also for any StartType other than 2, 3
            // or 4; for example a workflow stored with StartType 1 exists but still yields null
            // here.
            Objects.WorkflowData workflowData = GetWorkflowData(workflowName);

            if (workflowData != null)
            {
                if (workflowData.StartType == 3
                    || workflowData.StartType == 4
                    || workflowData.StartType == 2)
                {
                    // Field-by-field copy of the base record into the extended type; a field added
                    // to WorkflowData is lost here unless it is also copied.
                    Objects.WorkfowDataExtended workflowDataExtended = new Objects.WorkfowDataExtended();
                    workflowDataExtended.DocumentLibrary = workflowData.DocumentLibrary;
                    workflowDataExtended.EditFormURL = workflowData.EditFormURL;
                    workflowDataExtended.Id = workflowData.Id;
                    workflowDataExtended.ListId = workflowData.ListId;
                    workflowDataExtended.Office365 = workflowData.Office365;
                    workflowDataExtended.SettingId = workflowData.SettingId;
                    workflowDataExtended.SiteURL = workflowData.SiteURL;
                    workflowDataExtended.SmartObjectName = workflowData.SmartObjectName;
                    workflowDataExtended.StartType = workflowData.StartType;
                    workflowDataExtended.Status = workflowData.Status;
                    workflowDataExtended.TaskFormId = workflowData.TaskFormId;
                    workflowDataExtended.TaskFormName = workflowData.TaskFormName;
                    workflowDataExtended.WorkflowName = workflowData.WorkflowName;

                    // Stored events are fetched for all three accepted start types; this call can
                    // return null, which the check further down allows for.
                    var eventData = GetEventsForWorkflowSetting(workflowData.SettingId, workflowName);

                    // StartType 3 and 4 get a synthetic event with Id 1111 and a name and
                    // description from resources, added before the stored events so it comes first
                    // in the list.
                    if (workflowData.StartType == 3
                        || workflowData.StartType == 4)
                    {
                        // The null check works whether or not a new WorkfowDataExtended starts out
                        // with an EventData list.
                        if (workflowDataExtended.EventData == null)
                        {
                            workflowDataExtended.EventData = new List<Objects.EventData>();
                        }
                        workflowDataExtended.EventData.Add(
                            new Objects.EventData(1111,
                                   Properties.Resources.WFIntegrationManager_ManualEvents,
                                   Properties.Resources.WFIntegrationManager_ManualEventsDescription));
                    }

                    if (eventData != null && eventData.Count > 0)
                    {
                        if (workflowDataExtended.EventData == null)
                            workflowDataExtended.EventData = new List<Objects.EventData>();

                        for (int i = 0; i < eventData.Count; i++)
                        {
                            // Stored events whose Id is already present are skipped, so a stored
                            // 1111 does not duplicate the synthetic entry and repeated Ids appear
                            // once; for StartType 3 with stored [1, 2, 1] the result is [1111, 1,
                            // 2].
                            if (!workflowDataExtended.EventData.Any(x => x.Id == eventData[i].Id))
                            {
                                workflowDataExtended.EventData.Add(eventData[i]);
                            }
                        }
                    }

                    // Each of the following three lookups is a separate server call;
                    // GetGeneralSetting, GetServiceInstanceBySmartObjectName and GetListName throw
                    // ArgumentNullException for an empty SiteURL, SmartObjectName or ListId, and
                    // nothing in this method catches it.
                    workflowDataExtended.RelativeUrl = GetGeneralSetting(workflowDataExtended.SiteURL,
                            "SiteRelativeUrl");

                    //Provide the service instance name associated with the SmartObject name 
                    workflowDataExtended.ServiceInstance = GetServiceInstanceBySmartObjectName(workflowDataExtended.SmartObjectName);

                    // ListName is String.Empty when the helper finds no name for the list.
                    workflowDataExtended.ListName = GetListName(workflowDataExtended.SiteURL, workflowDataExtended.ListId);
                    return workflowDataExtended;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the folio of a running process instance from the list item id found in the item
        /// reference XML and the workflow name passed as ProcessFullName.
        /// </summary>
        public string GetFolioForWorkflowInstance(string workflowName, string itemReferences)
        {
            var folio = string.Empty;

            XmlDocument itemReferencesXml = new XmlDocument();
            // Parsed outside any try, so malformed XML throws XmlException to the caller without
            // being logged.
            itemReferencesXml.LoadXml(itemReferences);
            // The first element named property with a name attribute of ID anywhere in the
            // document supplies the item id; when none exists the node is null and reading
            // InnerText below throws inside the try, where it is logged and rethrown.
            var idNode = itemReferencesXml.SelectSingleNode("//property[@name='ID']");

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject
                       = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);

                    // GetProcessInstanceInformation is matched on the list item id text and the
                    // process full name, and only the Folio output is read.
                    smartObject.MethodToExecute = "GetProcessInstanceInformation";
                    smartObject.Properties["ListItemId"].Value = idNode.InnerText;
                    smartObject.Properties["ProcessFullName"].Value = workflowName;

                    SmartObjectClient.SmartObject newSmartObject
                       = SmartObjectClientServer.ExecuteScalar(smartObject);

                    // Folio is taken as returned and may be empty if the instance has none.
                    folio = newSmartObject.Properties["Folio"].Value;
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Process Instance Information";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            // String.Empty when no client exists or a handled SmartObjectException falls through.
            return folio;
        }

        /// <summary>
        /// Gets the state of the K2 WF Integration Framework for SharePoint.
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        public Objects.SettingsData GetSettingsData(Guid settingId)
        {
            // LoadWithId on the setting SmartObject; an empty SiteURL, ListId, SmartObjectName,
            // Office365, FormSubmitted, EventOccured or DocumentLibrary makes the method return
            // null, while an empty Manual defaults to false.
            Objects.SettingsData result = null;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationSettingSharePointIntegration);

                    smartObject.MethodToExecute = "LoadWithId";

                    smartObject.Properties["Id"].Value = settingId.ToString();

                    SmartObjectClient.SmartObject newSmartObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    if (newSmartObject != null)
                    {
                        // Created before the field checks, but each early return below discards it
                        // and returns null instead.
                        result = new Objects.SettingsData();

                        var siteURL = newSmartObject.Properties["SiteURL"].Value;
                        if (string.IsNullOrEmpty(siteURL))
                        {
                            return null;
                        }
                        result.SiteURL = siteURL;

                        var listId = newSmartObject.Properties["ListId"].Value;
                        if (string.IsNullOrEmpty(listId))
                        {
                            return null;
                        }
                        // new Guid and bool.Parse throw on non-empty malformed values; those
                        // exceptions are logged and rethrown, not turned into a null result.
                        result.ListId = new Guid(listId);

                        string smoName = newSmartObject.Properties["SmartObjectName"].Value;
                        if (string.IsNullOrEmpty(smoName))
                        {
                            return null;
                        }
                        result.SmartObjectName = smoName;

                        string office365 = newSmartObject.Properties["Office365"].Value;
                        if (string.IsNullOrEmpty(office365))
                        {
                            return null;
                        }
                        result.Office365 = bool.Parse(office365);

                        // Manual is the only optional flag: empty becomes "false", so older rows
                        // without the value still load.
                        string manual = newSmartObject.Properties["Manual"].Value;
                        if (string.IsNullOrEmpty(manual))
                        {
                            manual = "false";
                        }
                        result.Manual = bool.Parse(manual);

                        string formSubmitted = newSmartObject.Properties["FormSubmitted"].Value;
                        if (string.IsNullOrEmpty(formSubmitted))
                        {
                            return null;
                        }
                        result.FormSubmitted = bool.Parse(formSubmitted);

                        string eventOccured = newSmartObject.Properties["EventOccured"].Value;
                        if (string.IsNullOrEmpty(eventOccured))
                        {
                            return null;
                        }
                        result.EventOccured = bool.Parse(eventOccured);

                        string documentLibrary = newSmartObject.Properties["DocumentLibrary"].Value;
                        if (string.IsNullOrEmpty(documentLibrary))
                        {
                            return null;
                        }
                        result.DocumentLibrary = bool.Parse(documentLibrary);

                        // EditFormURL may be empty or null and is stored as given; the task form
                        // fields are not filled here.
                        var editFormURL = newSmartObject.Properties["EditFormURL"].Value;
                        result.EditFormURL = editFormURL;
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Setting Data";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            // null when no client exists or the server returns no object; otherwise a fully
            // populated SettingsData.
            return result;
        }

        /// <summary>
        /// Gets the name of the list.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">The list id.</param>
        /// <returns></returns>
        private string GetListName(string siteUrl, Guid listId)
        {
            // Both arguments are validated before the try, so these exceptions reach
            // GetWorkflowDataWithEvents without being logged.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (listId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("listId");
            }

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    // GetSharePointListName on the helper SmartObject resolves a list id within
                    // the given site to its display name.
                    smartObject.MethodToExecute = "GetSharePointListName";

                    smartObject.Properties["SiteURL"].Value = siteUrl;
                    smartObject.Properties["ListId"].Value = listId.ToString();

                    SmartObjectClient.SmartObject resultObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    // String.Empty is returned below when ListName is absent or empty, so callers
                    // get an empty name instead of null.
                    if (resultObject.Properties["ListName"] != null
                        && !string.IsNullOrEmpty(resultObject.Properties["ListName"].Value))
                    {
                        return resultObject.Properties["ListName"].Value;
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Register Remote Event Receivers";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the service instance associated with the SmartObject.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <returns></returns>
        private string GetServiceInstanceBySmartObjectName(string smartObjectName)
        {
            // Validated before the try, so an empty name throws to the caller without being
            // logged.
            if (string.IsNullOrEmpty(smartObjectName))
            {
                throw new ArgumentNullException("smartObjectName");
            }

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SmartObjectServiceFunctions);

                    smartObject.MethodToExecute = "GetServiceInstanceForSmartObject";

                    smartObject.Properties["SmartObjectName"].Value = smartObjectName;

                    // Only the first row's ServiceInstanceName is used; String.Empty is returned
                    // when there are no rows or the value is empty.
                    SmartObjectClient.SmartObjectList data = SmartObjectClientServer.ExecuteList(smartObject);

                    if (data != null && data.SmartObjectsList.Count > 0)
                    {
                        SmartObjectClient.SmartProperty prop = data.SmartObjectsList[0].Properties["ServiceInstanceName"];

                        if (prop != null && !string.IsNullOrEmpty(prop.Value))
                        {
                            return prop.Value;
                        }
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Service Instance By SmartObject Name";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Typed entry point for SettingsData that forwards to the shared SetTaskFormData logic.
        /// </summary>
        private void SetTaskFormDataForSettingData(Objects.SettingsData settingsData, string editFormURL)
        {
            SetTaskFormData(settingsData, editFormURL);
        }

        /// <summary>
        /// Typed entry point for WorkflowData that forwards to the shared SetTaskFormData logic.
        /// </summary>
        private void SetTaskFormDataForWorkflowData(Objects.WorkflowData workflowData, string editFormURL)
        {
            SetTaskFormData(workflowData, editFormURL);
        }

        private void SetTaskFormData(object data, string editFormURL)
        {
            // Does nothing unless an edit form URL is given and the two-argument constructor
            // supplied a host connection.
            if (!string.IsNullOrEmpty(editFormURL) && _hostServerConnection != null)
            {
                string indexOfString = "/";
                // The form name is the text after the last '/', with '+' turned back into spaces;
                // ".../Forms/My+Task+Form" gives "My Task Form". With no '/' LastIndexOf returns
                // -1, so the whole URL is used.
                int indexOf = editFormURL.LastIndexOf(indexOfString);
                string formName = editFormURL.Substring(indexOf + 1);
                formName = formName.Replace("+", " ");

                // A new FormsManager is created for each call and disposed at the end; it is given
                // the shared host connection rather than opening one of its own.
                using (Forms.Management.FormsManager manager = new Forms.Management.FormsManager())
                {
                    manager.Connection = _hostServerConnection;

                    Forms.Management.FormInfo form = manager.GetForm(formName);

                    // A null form leaves the data object unchanged.
                    if (form != null)
                    {
                        // Only WorkflowData and SettingsData receive the form Guid and name; an
                        // object of any other type is ignored.
                        if (data is Objects.WorkflowData)
                        {
                            (data as Objects.WorkflowData).TaskFormId = form.Guid;
                            (data as Objects.WorkflowData).TaskFormName = form.Name;
                        }
                        else if (data is Objects.SettingsData)
                        {
                            (data as Objects.SettingsData).TaskFormId = form.Guid;
                            (data as Objects.SettingsData).TaskFormName = form.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clean up the remote events
        /// </summary>
        /// <param name="workflowEventSmartObject">The workflow event SmartObject.</param>
        /// <param name="workflowId">The workflow id.</param>
        /// <param name="settingId">The setting id.</param>
        /// <param name="eventReceivers">The event receivers.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">The list id.</param>
        private void ManageRemoteEventCleanup(SmartObjectClient.SmartObject workflowEventSmartObject, Guid workflowId,
                                              Guid settingId,
                                              List<int> eventReceivers, string siteUrl, Guid listId)
        {
            // Lists every event row for the setting across all its workflows, since WorkflowId is
            // only compared below; the passed-in definition is reused, so any property values
            // already on it also go into this query.
            workflowEventSmartObject.MethodToExecute = "GetList";
            workflowEventSmartObject.Properties["SettingId"].Value = settingId.ToString();

            // Event numbers still used by other workflows under the same setting; they are
            // subtracted below so receivers shared with another workflow stay registered.
            var eventsThatCanBeRemoved = new List<int>();
            // Event numbers this workflow has stored but that are missing from the new
            // eventReceivers list.
            var eventsToRemoveFirstPass = new List<int>();

            var smartObjectList = SmartObjectClientServer.ExecuteList(workflowEventSmartObject);

            if (smartObjectList != null && smartObjectList.SmartObjectsList.Count > 0)
            {
                foreach (var o in smartObjectList.SmartObjectsList)
                {
                    SmartObjectClient.SmartObject so = o as SmartObjectClient.SmartObject;

                    // Parsed for every row before the workflow check, so one non-numeric Event
                    // throws; this method has no catch, so the caller's catch blocks handle it.
                    int existingEventType = int.Parse(so.Properties["Event"].Value);

                    // Compared as text ignoring case, so an upper-case Guid string from the server
                    // still matches the lower-case output of Guid.ToString.
                    if (so.Properties["WorkflowId"].Value.ToString().Equals(workflowId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (!eventReceivers.Contains(existingEventType))
                        {
                            eventsToRemoveFirstPass.Add(existingEventType);
                        }
                    }
                    else
                    {
                        eventsThatCanBeRemoved.Add(existingEventType);
                    }
                }
            }

            // Example: this workflow stored 1, 2 and 3 and now wants only 1, while another
            // workflow uses 3; the first pass gives [2, 3], the shared set is [3], the
            // intersection is [3], and the remove list is [2].
            IEnumerable<int> events = eventsToRemoveFirstPass.Intersect(eventsThatCanBeRemoved.Distinct());

            // Except also yields each event number once, so duplicate stored rows do not repeat an
            // event type in the removal request.
            IEnumerable<int> removeList = eventsToRemoveFirstPass.Except(events);

            // No server call is made when nothing needs removing, for example when the event set
            // is unchanged.
            if (removeList.Any())
            {
                SmartObjectClient.SmartObject smartObject
                    = SmartObjectClientServer.GetSmartObject(
                         SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                smartObject.MethodToExecute = "RemoveSharepointEvents";
                smartObject.Properties["SiteURL"].Value = siteUrl;
                smartObject.Properties["ListId"].Value = listId.ToString();

                string deleteEventsList = string.Empty;

                // Builds a semicolon-terminated list, so [2, 5] becomes "2;5;"; removeList is a
                // deferred query, so the Intersect and Except are evaluated again here.
                removeList.ToList().ForEach(x => deleteEventsList += x + ";");

                smartObject.Properties["RemoteReceiverTypes"].Value = deleteEventsList;

                // RemoveAllWebhookEvents is "True" only when the caller now wants no events at all
                // for this workflow.
                smartObject.Properties["RemoveAllWebhookEvents"].Value = eventReceivers.Count < 1 ? true.ToString() : false.ToString();

                SmartObjectClientServer.ExecuteScalar(smartObject);
            }
        }

        /// <summary>
        /// Manages the event receivers for the workflow
        /// </summary>
        /// <param name="workflowId">The workflow id.</param>
        /// <param name="settingId">The setting id.</param>
        /// <param name="eventReceivers">The event receivers.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">The list id.</param>
        /// <exception cref="System.ArgumentNullException">eventReceivers</exception>
        public void ManageEventReceivers(Guid workflowId, Guid settingId,
                                               List<int> eventReceivers, string siteUrl,
                                               Guid listId, Dictionary<int, XElement> eventReceiverConditionalStartRules)
        {
            // All arguments are checked before the client check, so bad input throws even with no
            // client; an empty eventReceivers list is allowed and removes every event used by this
            // workflow alone.
            if (eventReceivers == null)
            {
                throw new ArgumentNullException("eventReceivers");
            }

            if (eventReceiverConditionalStartRules == null)
            {
                throw new ArgumentNullException("eventReceiverConditionalStartRules");
            }

            if (workflowId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("workflowId");
            }

            if (settingId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("settingId");
            }

            if (listId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("listId");
            }

            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject workflowEventSmartObject
                      = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowEventSmartObjectId);

                    // Cleanup must run first: it compares the workflow's stored event rows with
                    // the new list, and PopulateWorkflowEvents deletes and recreates those rows,
                    // after which there would be nothing left to compare.
                    ManageRemoteEventCleanup(workflowEventSmartObject, workflowId, settingId, eventReceivers, siteUrl, listId);

                    // siteUrl is forwarded so PopulateWorkflowEvents can check whether the site
                    // uses webhooks before creating the rows.
                    PopulateWorkflowEvents(workflowId, settingId, eventReceivers, eventReceiverConditionalStartRules, siteUrl);
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "ManageEventReceivers";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Overload without conditional start rules; every created event row gets a null
        /// ConditionalStartRule.
        /// </summary>
        public void ManageEventReceivers(Guid workflowId, Guid settingId,
                                               List<int> eventReceivers, string siteUrl,
                                               Guid listId)
        {
            ManageEventReceivers(workflowId, settingId, eventReceivers, siteUrl, listId, new Dictionary<int, XElement>());
        }

        /// <summary>
        /// Populates the workflow events.
        /// </summary>
        /// <param name="workflowId">The workflow id.</param>
        /// <param name="settingId">The setting id.</param>
        /// <param name="eventReceivers">The event receivers.</param>
        /// <exception cref="System.ArgumentNullException">eventReceivers</exception>
        public void PopulateWorkflowEvents(Guid workflowId, Guid settingId,
                                             List<int> eventReceivers, Dictionary<int, XElement> eventReceiverConditionalStartRules, string siteUrl = "")
        {
            // siteUrl is not validated here; its default "" is sent to the webhook check only when
            // eventReceivers is non-empty.
            if (eventReceivers == null)
            {
                throw new ArgumentNullException("eventReceivers");
            }

            if (eventReceiverConditionalStartRules == null)
            {
                throw new ArgumentNullException("eventReceiverConditionalStartRules");
            }

            if (workflowId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("workflowId");
            }

            if (settingId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("settingId");
            }

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject sharePointWorkflowEventSmartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowEventSmartObjectId);


                    //Delete existing event receivers for specified workflow id.
                    sharePointWorkflowEventSmartObject.MethodToExecute = "Delete";
                    // Every event row of this workflow is deleted first, so the list passed in
                    // replaces the stored set rather than being merged; an empty list leaves the
                    // workflow with no event rows.
                    sharePointWorkflowEventSmartObject.Properties["WorkflowId"].Value = workflowId.ToString();

                    SmartObjectClientServer.ExecuteScalar(sharePointWorkflowEventSmartObject);

                    // Clears the Delete inputs before the same definition is reused for the Create
                    // calls.
                    sharePointWorkflowEventSmartObject.ClearPropertyValues();

                    //Need to check if this is an O365 site which supports Remote Event Receivers.
                    bool isOffice365 = false;
                    bool serverFeatureIsActive = false;

                    // The webhook check is one server call per invocation, made only when there is
                    // something to create; with an empty list both flags stay false.
                    if (eventReceivers.Count > 0)
                    {
                        SmartObjectClient.SmartObject isOffice365SearchSmartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                        isOffice365SearchSmartObject.MethodToExecute = "CheckIfWorkflowIsOfficeSiteURL";
                        isOffice365SearchSmartObject.Properties["SiteURL"].Value = siteUrl;
                        isOffice365SearchSmartObject.Properties["WebhookFeatureName"].Value = "Webhooks";
                        SmartObjectClient.SmartObject resultSet = SmartObjectClientServer.ExecuteScalar(isOffice365SearchSmartObject);
                        // bool.Parse needs both result values to be "True" or "False"; any other
                        // value throws before any Create runs, and the exception is logged and
                        // rethrown after the earlier Delete has already taken effect.
                        serverFeatureIsActive = bool.Parse(resultSet.Properties["hostServerFeatureIsActive"].Value);
                        isOffice365 = bool.Parse(resultSet.Properties["isOffice365"].Value);
                    }

                    //Populate event receivers for specified workflow id
                    sharePointWorkflowEventSmartObject.MethodToExecute = "Create";
                    foreach (int eventReceiver in eventReceivers)
                    {
                        sharePointWorkflowEventSmartObject.Properties["WorkflowId"].Value = workflowId.ToString();
                        sharePointWorkflowEventSmartObject.Properties["SettingId"].Value = settingId.ToString();
                        // The event number is sent in invariant culture, matching how it is parsed
                        // back with int.Parse elsewhere in this class.
                        sharePointWorkflowEventSmartObject.Properties["Event"].Value = eventReceiver.ToString(CultureInfo.InvariantCulture);
                        //Need to blank the conditional start rule if one has been not been set in the K2 for SharePoint designer menuing option.
                        sharePointWorkflowEventSmartObject.Properties["ConditionalStartRule"].Value = null;

                        // Rules are keyed by event number, and XElement.ToString serializes the
                        // rule element as indented XML text; an event with no entry keeps the null
                        // set just above.
                        if (eventReceiverConditionalStartRules.Count() > 0 && eventReceiverConditionalStartRules.ContainsKey(eventReceiver))
                        {
                            sharePointWorkflowEventSmartObject.Properties["ConditionalStartRule"].Value = eventReceiverConditionalStartRules[eventReceiver].ToString();
                        }

                        // The non-short-circuit & gives the same result here as &&: the row is
                        // flagged as a webhook event only when the site reports both isOffice365
                        // and an active webhook feature.
                        sharePointWorkflowEventSmartObject.Properties["IsWebhookEvent"].Value = (serverFeatureIsActive & isOffice365).ToString();

                        // One Create call per entry, so an event number listed twice in
                        // eventReceivers is sent twice.
                        SmartObjectClientServer.ExecuteScalar(sharePointWorkflowEventSmartObject);

                        // Cleared after each create so no value from one event carries into the
                        // next iteration.
                        sharePointWorkflowEventSmartObject.ClearPropertyValues();
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "ManageEventReceivers";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Overload with no conditional rules and an empty site URL, which is only used if
        /// eventReceivers is non-empty.
        /// </summary>
        public void PopulateWorkflowEvents(Guid workflowId, Guid settingId,
                                            List<int> eventReceivers)
        {
            PopulateWorkflowEvents(workflowId, settingId, eventReceivers, new Dictionary<int, XElement>(), "");
        }

        public void RemoveWorkFlowEventReceiverForSpecificWorkflow(Guid workflowId, Guid settingId,
                                           List<int> eventReceivers, string siteUrl, Guid listId, string workflowName)
        {
            // Validation and event cleanup run first, while the workflow's event rows still exist
            // to compare against; the workflow record itself is deleted after that.
            RemoveWorkFlowEventReceiver(workflowId, settingId, eventReceivers, siteUrl, listId);

            if (SmartObjectClientServer != null)
            {
                // This delete is outside any try/catch, so a failure here reaches the caller
                // without going through the logging or HandleSmartObjectException path.
                SmartObjectClient.SmartObject smartObject =
                    SmartObjectClientServer.GetSmartObject(
                        SharePointIntegrationWorkflowSmartObjectId);

                smartObject.MethodToExecute = "Delete";
                smartObject.Properties["Id"].Value = workflowId.ToString();
                smartObject.Properties["WorkflowName"].Value = workflowName;
                smartObject.Properties["SiteURL"].Value = siteUrl.ToString();
                smartObject.Properties["ListId"].Value = listId.ToString();
                // DeleteRemoteEvents is sent as the string "True", and the row is identified by
                // Id, WorkflowName, site and list together.
                smartObject.Properties["DeleteRemoteEvents"].Value = "True";

                SmartObjectClientServer.ExecuteScalar(smartObject);
            }
        }

        /// <summary>Removes the work flow event receiver.</summary>
        public void RemoveWorkFlowEventReceiver(Guid workflowId, Guid settingId,
                                               List<int> eventReceivers, string siteUrl, Guid listId)
        {
            // eventReceivers is the set to keep, not the set to remove: ManageRemoteEventCleanup
            // unregisters stored events absent from it, so an empty list removes every event this
            // workflow alone uses.
            if (workflowId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("workflowId");
            }

            if (settingId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("settingId");
            }

            if (String.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (listId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("listId");
            }

            // Here the client check sits inside the try; the catch behaviour is the same as in the
            // methods that test the client first.
            try
            {
                if (SmartObjectClientServer != null)
                {
                    SmartObjectClient.SmartObject workflowEventSmartObject
                      = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowEventSmartObjectId);

                    ManageRemoteEventCleanup(workflowEventSmartObject, workflowId, settingId, eventReceivers, siteUrl, listId);
                }
            }
            catch (SmartObjectClient.SmartObjectException smartObjectException)
            {
                Common.HandleSmartObjectException(smartObjectException);
            }
            catch (Exception ex)
            {
                string methodName = "RemoveEventReceiversForWorkflow";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                    throw;
                }
            }
        }
        /// <summary>
        /// Saves the share point setting.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="listId">The list id.</param>
        /// <param name="subSiteRelativeUrl">The sub site relative URL.</param>
        /// <returns></returns>
        public Objects.SettingResult SaveSharePointSetting(string serviceInstance,
            Guid listId, string subSiteRelativeUrl)
        {
            // Returned non-null even when no client exists or a handled SmartObjectException falls
            // through, holding whatever fields were filled before that point.
            Objects.SettingResult result = new Objects.SettingResult();

            if (SmartObjectClientServer != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(serviceInstance))
                    {
                        throw new ArgumentNullException("serviceInstance");
                    }
                    if (listId.Equals(Guid.Empty))
                    {
                        throw new ArgumentNullException("listId");
                    }

                    //Retrieve the site URL using the management site
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(serviceInstance + "_Management_Site");
                    // The management site SmartObject name is built from the service instance, so
                    // instance "Sp1" gives "Sp1_Management_Site"; GetSite takes the sub-site
                    // relative URL and its Url output becomes SharePointSiteUrl.
                    smartObject.MethodToExecute = "GetSite";
                    smartObject.Properties["K2_Int_SubSiteRelativeUrl"].Value = subSiteRelativeUrl;
                    SmartObjectClient.SmartObject siteData = SmartObjectClientServer.ExecuteScalar(smartObject);

                    // Every later step in this method is keyed by this resolved URL, so it must be
                    // read before the list and setting calls.
                    result.SharePointSiteUrl = siteData.Properties["Url"].Value;

                    //Retrieve and store the list smartobject that we can store that against the settingid for retrieval later
                    SmartObjectClient.SmartObject sharepointListSmartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                    // Runs before the setting lookup so the list SmartObject exists for this site
                    // and list when the setting row is read and when its name is fetched at the
                    // end.
                    sharepointListSmartObject.MethodToExecute = "ManageSharePointListSmartObject";
                    sharepointListSmartObject.Properties["K2_Int_SiteUrl"].Value = result.SharePointSiteUrl;
                    sharepointListSmartObject.Properties["K2_Int_ListId"].Value = listId.ToString();
                    SmartObjectClientServer.ExecuteScalar(sharepointListSmartObject);

                    //Retrieve settingid and implicitly return the list smartobject which has been created for that particular setting
                    SmartObjectClient.SmartObject settingSmartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationSettingSharePointIntegration);
                    // GetList on the setting SmartObject filtered by the resolved site URL and
                    // list id.
                    settingSmartObject.MethodToExecute = "GetList";
                    settingSmartObject.Properties["SiteURL"].Value = result.SharePointSiteUrl;
                    settingSmartObject.Properties["ListId"].Value = listId.ToString();

                    //This will create the setting smo if it it doesn't exist.
                    SmartObjectClient.SmartObjectList smartObjectList = SmartObjectClientServer.ExecuteList(settingSmartObject);
                    // Requires at least one row: an empty list makes the [0] index throw, and
                    // Guid.Parse throws on an empty or malformed Id; both are logged and rethrown.
                    result.SettingId = Guid.Parse(smartObjectList.SmartObjectsList[0].Properties["Id"].Value);

                    //Retrieve updated list list smartobject
                    result.ListSmartObject = GetListSmartObjectNameByListId(listId);
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Save SharePoint Setting";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the list of available remote events (not the same as available site events).
        /// </summary>
        public Objects.EventsData GetAvailableRemoteEvents()
        {
            // Guid.Empty skips the webhook check below, so every known event is returned
            // unfiltered.
            return GetAvailableRemoteEvents(Guid.Empty);
        }

        public Objects.EventsData GetAvailableRemoteEvents(Guid sharePointListId)
        {
            // null, not empty, when no client exists or the events SmartObject returns no rows.
            Objects.EventsData result = null;

            bool serverFeatureIsActive = false;
            bool isOffice365 = false;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    if (sharePointListId != Guid.Empty)
                    {
                        SmartObjectClient.SmartObject isOffice365SearchSmartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                        // CheckIfWorkflowIsOffice is keyed by list id, whereas
                        // PopulateWorkflowEvents uses CheckIfWorkflowIsOfficeSiteURL keyed by site
                        // URL.
                        isOffice365SearchSmartObject.MethodToExecute = "CheckIfWorkflowIsOffice";
                        isOffice365SearchSmartObject.Properties["ListId"].Value = sharePointListId.ToString();
                        SmartObjectClient.SmartObject resultSet = SmartObjectClientServer.ExecuteScalar(isOffice365SearchSmartObject);
                        // Convert.ToBoolean turns a null value into false rather than throwing, so
                        // a missing flag simply means no filtering.
                        isOffice365 = Convert.ToBoolean(resultSet.Properties["isOffice365"].Value);
                        serverFeatureIsActive = Convert.ToBoolean(resultSet.Properties["hostServerFeatureIsActive"].Value);
                    }

                    SmartObjectClient.SmartObject smartObject =
                          SmartObjectClientServer.GetSmartObject(SharePointIntegrationEventsSmartObjectId);

                    smartObject.MethodToExecute = "GetList";

                    SmartObjectClient.SmartObjectList smartObjectList = SmartObjectClientServer.ExecuteList(smartObject);

                    if (smartObjectList.SmartObjectsList.Count > 0)
                    {
                        result = new Objects.EventsData();

                        // Only when both flags are true are events filtered to those whose
                        // WebhookEvent is exactly "True"; the comparison is case-sensitive, so
                        // "true" would be dropped.
                        if (isOffice365 && serverFeatureIsActive)
                        {
                            foreach (SmartObjectClient.SmartObject smo in smartObjectList.SmartObjectsList)
                            {
                                if (smo.Properties["WebhookEvent"].Value == "True")
                                {
                                    Objects.EventData eventData = new Objects.EventData(int.Parse(smo.Properties["Id"].Value),
                                        smo.Properties["Name"].Value,
                                        smo.Properties["Description"].Value);
                                    result.EventDataCollection.Add(eventData);
                                }
                            }
                        }
                        else
                        {
                            foreach (SmartObjectClient.SmartObject smo in smartObjectList.SmartObjectsList)
                            {
                                // Every row is kept in this branch; Id must be numeric or
                                // int.Parse throws and the error is logged and rethrown.
                                Objects.EventData eventData = new Objects.EventData(int.Parse(smo.Properties["Id"].Value),
                                        smo.Properties["Name"].Value,
                                        smo.Properties["Description"].Value);
                                result.EventDataCollection.Add(eventData);
                            }
                        }
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Available Remote Events";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the list of events for the settings.
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        public Objects.EventsData GetSettingsEvents(Guid settingId)
        {
            // Always non-null, and empty when there is no client or no rows; settingId is not
            // validated here.
            Objects.EventsData result = new Objects.EventsData();

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationSettingsEventsSmartObjectId);

                    smartObject.MethodToExecute = "GetList";

                    smartObject.Properties["SharePoint_Integration_Setting_Id"].Value = settingId.ToString();

                    SmartObjectClient.SmartObjectList smartObjectList = SmartObjectClientServer.ExecuteList(smartObject);

                    if (smartObjectList.SmartObjectsList.Count > 0)
                    {
                        foreach (SmartObjectClient.SmartObject smo in smartObjectList.SmartObjectsList)
                        {
                            // Only the event id is read; name and description are left blank.
                            Objects.EventData eventData
                               = new Objects.EventData(int.Parse(smo.Properties["SharePoint_Integration_Event_Id"].Value),
                                                        string.Empty, string.Empty);
                            result.EventDataCollection.Add(eventData);
                        }
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Settings Events";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the workflow events.
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">settingId is empty</exception>
        public Objects.WorkflowEventsData GetWorkflowEvents(Guid settingId, Guid workflowId)
        {
            if (settingId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("settingId");
            }

            Objects.WorkflowEventsData result = new Objects.WorkflowEventsData();

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject sharepointWorkflowEventSmartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowEventSmartObjectId);

                    sharepointWorkflowEventSmartObject.MethodToExecute = "GetList";

                    sharepointWorkflowEventSmartObject.Properties["SettingID"].Value = settingId.ToString();

                    // With Guid.Empty, WorkflowID is left unset, so the list is filtered by
                    // setting only and can include events of several workflows.
                    if (workflowId != Guid.Empty)
                    {
                        sharepointWorkflowEventSmartObject.Properties["WorkflowID"].Value = workflowId.ToString();
                    }

                    SmartObjectClient.SmartObjectList workflowEventSmartObjectList =
                        SmartObjectClientServer.ExecuteList(sharepointWorkflowEventSmartObject);

                    if (workflowEventSmartObjectList.SmartObjectsList.Count > 0)
                    {
                        foreach (SmartObjectClient.SmartObject smo in workflowEventSmartObjectList.SmartObjectsList)
                        {
                            // ConditionalStartRule is passed on as the raw stored string;
                            // WorkflowID must parse as a Guid or the constructor call throws.
                            Objects.WorkflowEventData workflowEventData
                               = new Objects.WorkflowEventData(int.Parse(smo.Properties["Event"].Value),
                                                   new Guid(smo.Properties["WorkflowID"].Value), smo.Properties["ConditionalStartRule"].Value);
                            result.WorkflowEventDataCollection.Add(workflowEventData);
                        }
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get Workflow Events";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the SmartObject name for a list.
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        public string GetListSmartObjectName(Guid settingId)
        {
            string result = string.Empty;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationSettingSharePointIntegration);

                    // Same LoadWithId lookup as GetSettingsData, but only SmartObjectName is read
                    // and none of the other fields are checked.
                    smartObject.MethodToExecute = "LoadWithId";

                    smartObject.Properties["Id"].Value = settingId.ToString();

                    SmartObjectClient.SmartObject newSmartObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    result = newSmartObject.Properties["SmartObjectName"].Value;
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get List SmartObject Name";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        public string GetListSmartObjectNameByListId(Guid listId)
        {
            string result = string.Empty;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationSettingSharePointIntegration);

                    // LoadWithoutId selects the setting by ListId alone; SaveSharePointSetting
                    // calls this after its setting lookup so the returned name reflects that save.
                    smartObject.MethodToExecute = "LoadWithoutId";

                    smartObject.Properties["ListId"].Value = listId.ToString();

                    SmartObjectClient.SmartObject newSmartObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    result = newSmartObject.Properties["SmartObjectName"].Value;
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get List SmartObject Name By List Id";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        public SmartObjectClient.SmartObject GetSmartObject(string smartObjectName)
        {
            SmartObjectClient.SmartObject result = null;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    // Returns the definition as fetched from the shared client, with no
                    // MethodToExecute set; null when no client exists.
                    result = SmartObjectClientServer.GetSmartObject(smartObjectName);

                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get SmartObject";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        public SmartObjectClient.SmartProperty GetSmartObjectProperty(string smartObjectName, string property)
        {
            SmartObjectClient.SmartProperty result = null;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    // A KeyNotFoundException from the property lookup returns null without
                    // logging; that catch must stay ahead of catch (Exception), as the compiler
                    // rejects a specific catch placed after a general one.
                    result = SmartObjectClientServer.GetSmartObject(smartObjectName).Properties[property];

                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    return null;
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get SmartObject Property";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }
            return result;
        }

        public string GetListSiteSmartObjectName(string siteURL, Guid ListId)
        {
            string result = string.Empty;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);

                    // LoadSiteListSmartObjectName on the workflow SmartObject is keyed by list id
                    // and site URL, and only its SmartObjectName output is read.
                    smartObject.MethodToExecute = "LoadSiteListSmartObjectName";

                    smartObject.Properties["ListId"].Value = ListId.ToString();
                    smartObject.Properties["SiteURL"].Value = siteURL;

                    SmartObjectClient.SmartObject newSmartObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    result = newSmartObject.Properties["SmartObjectName"].Value;
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get List Site SmartObject Name";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        public void RegisterRemoteEventReceivers(string siteURL, Guid listId,
                                                    string eventReceiverTypes,
                                                    string remoteEventReceiverURL)
        {
            // All four inputs are required and checked before the client check, so missing input
            // throws even when no client exists.
            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (Guid.Empty.Equals(listId))
            {
                throw new ArgumentNullException("listId");
            }

            if (string.IsNullOrEmpty(eventReceiverTypes))
            {
                throw new ArgumentNullException("eventReceiverTypes");
            }

            if (string.IsNullOrEmpty(remoteEventReceiverURL))
            {
                throw new ArgumentNullException("remoteEventReceiverURL");
            }

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    smartObject.MethodToExecute = "RegisterSharePointEvents";

                    smartObject.Properties["SiteURL"].Value = siteURL;
                    smartObject.Properties["ListId"].Value = listId.ToString();
                    // eventReceiverTypes is passed through unparsed to the same
                    // RemoteReceiverTypes property that ManageRemoteEventCleanup fills with a
                    // semicolon-terminated list such as "2;5;".
                    smartObject.Properties["RemoteReceiverTypes"].Value = eventReceiverTypes;
                    smartObject.Properties["RemoteEventReceiverURL"].Value = remoteEventReceiverURL;

                    SmartObjectClientServer.ExecuteScalar(smartObject);
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Register Remote Event Receivers";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }
        }

        public Dictionary<string, string> GetVelvaDexettings(string sharePointSiteUrl)
        {
            // null rather than an empty dictionary when no client exists or a SmartObjectException
            // is handled without rethrow.
            Dictionary<string, string> result = null;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    smartObject.MethodToExecute = "GetVelvaDexettings";
                    smartObject.Properties["k2_Int_K2_App_Site_URL"].Value = sharePointSiteUrl;

                    SmartObjectClient.SmartObject resultObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    result = new Dictionary<string, string>();

                    // Exactly three fixed keys are copied from the result, so Add cannot hit a
                    // duplicate key; the values are stored as returned.
                    result.Add("k2_Int_Solution_Designers", resultObject.Properties["k2_Int_Solution_Designers"].Value);
                    result.Add("k2_Int_Solution_Participants", resultObject.Properties["k2_Int_Solution_Participants"].Value);
                    result.Add("k2_Int_K2_Administrators", resultObject.Properties["k2_Int_K2_Administrators"].Value);

                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get K2 Application Settings";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        public bool IsUserInAnyOneGroup(string sharePointSiteUrl, string userLoginName, string semiColonDelimitedGroupIds)
        {
            // semiColonDelimitedGroupIds is sent as one string, for example "3;7;12", and the
            // server decides whether the user belongs to any of them.
            bool result = false;
            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    smartObject.MethodToExecute = "IsUserInAnyOneGroup";
                    // ToString on each argument throws on a null input inside the try, so that
                    // case is logged and rethrown.
                    smartObject.Properties["SiteURL"].Value = sharePointSiteUrl.ToString();
                    smartObject.Properties["UserLoginName"].Value = userLoginName.ToString();
                    smartObject.Properties["GroupIds"].Value = semiColonDelimitedGroupIds.ToString();

                    SmartObjectClient.SmartObject resultObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    // InGroup must be "True" or "False"; any other value makes bool.Parse throw.
                    result = bool.Parse(resultObject.Properties["InGroup"].Value.ToString());

                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Is User In Any One Group";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The participants of a site, with no app site URL given (as the web designer's forms framework asks).
        /// </summary>
        public List<string> GetSolutionParticipants(string sharePointSiteUrl)
        {
            // Forwards with a null app site URL, which is set as the k2_Int_K2_App_Site_URL value.
            return GetSolutionParticipants(sharePointSiteUrl, null);
        }

        public List<string> GetSolutionParticipants(string sharePointSiteUrl, string spAppUrl)
        {
            SmartObjectClient.SmartObject smartObject = null;
            List<string> result = new List<string>();
            DataTable resultObject = null;
            // Here the client check is inside the try, and a SmartObjectException is rethrown
            // after handling, so callers get either a complete list or an exception.
            try
            {
                if (SmartObjectClientServer != null)
                {
                    smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    smartObject.MethodToExecute = "GetSolutionParticipants";
                    smartObject.Properties["SiteURL"].Value = sharePointSiteUrl.ToString();
                    smartObject.Properties["k2_Int_K2_App_Site_URL"].Value = spAppUrl;

                    // Rows come back as a DataTable; each row's Title becomes one entry in row
                    // order, so rows titled Designers and Members give those two strings.
                    resultObject = SmartObjectClientServer.ExecuteListDataTable(smartObject);

                    if (resultObject.Rows.Count > 0)
                    {
                        foreach (DataRow row in resultObject.Rows)
                        {
                            result.Add(row["Title"].ToString());
                        }
                    }
                }

                return result;
            }
            catch (SmartObjectClient.SmartObjectException smartObjectException)
            {
                Common.HandleSmartObjectException(smartObjectException);
                throw;
            }
            catch (Exception ex)
            {
                string methodName = "Get Solution Participants";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                    throw;
                }
            }
            finally
            {
                smartObject = null;
                resultObject = null;
            }
        }

        /// <summary>
        /// Whether the user may use the site, with no app site URL given (as the web designer's forms framework asks).
        /// </summary>
        public bool CheckAccess(string sharePointSiteUrl, string userLoginName)
        {
            // Forwards with a null app site URL, which is set as the k2_Int_K2_App_Site_URL value.
            return CheckAccess(sharePointSiteUrl, userLoginName, null);
        }

        public bool CheckAccess(string sharePointSiteUrl, string userLoginName, string spAppUrl)
        {
            SmartObjectClient.SmartObject smartObject = null;
            bool result = false;

            try
            {
                if (SmartObjectClientServer != null)
                {
                    smartObject = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    smartObject.MethodToExecute = "CheckAccess";
                    // The site URL goes into SpSiteUrl here, not SiteURL as in the other helper
                    // calls.
                    smartObject.Properties["SpSiteUrl"].Value = sharePointSiteUrl.ToString();
                    smartObject.Properties["UserLoginName"].Value = userLoginName.ToString();
                    smartObject.Properties["k2_Int_K2_App_Site_URL"].Value = spAppUrl;

                    SmartObjectClient.SmartObject resultObject = SmartObjectClientServer.ExecuteScalar(smartObject);

                    // TryParse turns any non-boolean HasAccess value into false instead of
                    // throwing; a null value still throws when ToString is called on it.
                    if (!bool.TryParse(resultObject.Properties["HasAccess"].Value.ToString(), out result))
                    {
                        return false;
                    }
                }

                return result;
            }
            catch (SmartObjectClient.SmartObjectException smartObjectException)
            {
                Common.HandleSmartObjectException(smartObjectException);
                throw;
            }
            catch (Exception ex)
            {
                string methodName = "Check Access";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                    throw;
                }
            }
            finally
            {
                smartObject = null;
            }
        }

        public string GetK2FQN(string userLoginName)
        {
            string result = string.Empty;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject("SharePointUserFunctionsService_SharePointUsers");

                    // This lookup uses a different SmartObject, named inline rather than through a
                    // constant.
                    smartObject.MethodToExecute =
                        "GetK2UserFromClaimsLoginName";

                    // The login name is set as a method parameter through Methods[...].Parameters
                    // rather than as a property, unlike the other calls in this class.
                    smartObject.Methods["GetK2UserFromClaimsLoginName"]
                        .Parameters["LoginName"].Value = userLoginName.ToString();

                    SmartObjectClient.SmartObject resultObject =
                        SmartObjectClientServer.ExecuteScalar(smartObject);

                    // The fully qualified name is read from the K2Fqn property; String.Empty stays
                    // the result when no client exists.
                    result = resultObject.Properties["K2Fqn"].Value.ToString();
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Get K2 FQN";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>Gets the list fields by specified sharepoint list id.</summary>
        public Objects.SharePointFields GetListFields(string rootWebUrl, string subSiteRelativeUrl, Guid listId, string contentTypeId)
        {
            if (string.IsNullOrEmpty(rootWebUrl))
            {
                throw new ArgumentNullException("rootWebUrl");
            }

            if (string.IsNullOrEmpty(subSiteRelativeUrl))
            {
                throw new ArgumentNullException("subSiteRelativeUrl");
            }

            if (Guid.Empty.Equals(listId))
            {
                throw new ArgumentNullException("listItemId");
            }

            if (String.IsNullOrWhiteSpace(contentTypeId))
            {
                throw new ArgumentNullException("contentTypeId");
            }

            Objects.SharePointFields result = new Objects.SharePointFields();

            // There is no client null check here, so if no client can be created the null
            // reference throws inside the try and is logged and rethrown.
            try
            {
                // The management list SmartObject's system name is derived by
                // ServiceInstanceArtifactNaming from the root web URL and the suffix
                // Management_List.
                string smartObjectSystemName =
                                SourceCode.SharePoint15.Utilities.ServiceInstanceArtifactNaming.
                                GenerateSmartObjectSystemName(rootWebUrl, "Management_List");

                SmartObjectClient.SmartObject smartObject =
                    SmartObjectClientServer.GetSmartObject(smartObjectSystemName);

                // GetListFieldsById is filtered by sub-site, list id and content type, and each
                // returned row describes one field.
                smartObject.MethodToExecute = "GetListFieldsById";
                smartObject.Properties["K2_Int_SubSiteRelativeUrl"].Value = subSiteRelativeUrl;
                smartObject.Properties["Id"].Value = listId.ToString();
                smartObject.Properties["ContentTypeId"].Value = contentTypeId;

                SmartObjectClient.SmartObjectList smartObjects = SmartObjectClientServer.ExecuteList(smartObject);

                if (smartObjects.SmartObjectsList.Count > 0)
                {
                    foreach (SmartObjectClient.SmartObject so in smartObjects.SmartObjectsList)
                    {
                        AddField(so, result);
                    }
                }
            }
            catch (SmartObjectClient.SmartObjectException smartObjectException)
            {
                Common.HandleSmartObjectException(smartObjectException);
            }
            catch (Exception ex)
            {
                string methodName = "GetListFields";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                    throw;
                }
            }

            return result;
        }

        private void AddField(SmartObjectClient.SmartObject smartObject, Objects.SharePointFields spFields)
        {
            // Title fills both FieldTitle and Title; ReadOnly must be "True" or "False" for
            // bool.Parse, and a null SourceId becomes an empty string.
            Objects.SharePointFieldData data = new Objects.SharePointFieldData
            {
                FieldTitle = smartObject.Properties["Title"].Value,
                Title = smartObject.Properties["Title"].Value,
                FieldTypeAsString = smartObject.Properties["FieldTypeAsString"].Value,
                FieldInternalName = smartObject.Properties["FieldInternalName"].Value,
                FieldSmartObjectPropertyType = smartObject.Properties["FieldSmoType"].Value,
                IsReadOnly = bool.Parse(smartObject.Properties["ReadOnly"].Value.ToString()),
                SourceId = smartObject.Properties["SourceId"].Value ?? string.Empty
            };

            spFields.SharePointFieldsCollection.Add(data);
        }

        /// <summary>Gets the list item field values by specified list GUID and item ID.</summary>
        public Dictionary<string, object> GetListItemFieldValuesById(string rootWebUrl, string subSiteRelativeUrl, Guid listId, int listItemId)
        {
            if (string.IsNullOrEmpty(rootWebUrl))
            {
                throw new ArgumentNullException("rootWebUrl");
            }

            if (string.IsNullOrEmpty(subSiteRelativeUrl))
            {
                throw new ArgumentNullException("subSiteRelativeUrl");
            }

            if (Guid.Empty.Equals(listId))
            {
                throw new ArgumentNullException("listItemId");
            }

            // Only 0 is rejected as the item id; negative ids pass the check and reach the server.
            if (0 == listItemId)
            {
                throw new ArgumentNullException("listItemId");
            }

            Dictionary<string, object> result = new Dictionary<string, object>();

            try
            {
                string smartObjectSystemName =
                                SourceCode.SharePoint15.Utilities.ServiceInstanceArtifactNaming.
                                GenerateSmartObjectSystemName(rootWebUrl, "Management_List");

                SmartObjectClient.SmartObject smartObject =
                    SmartObjectClientServer.GetSmartObject(smartObjectSystemName);

                smartObject.MethodToExecute = "GetListItemFieldValuesById";
                smartObject.Properties["K2_Int_SubSiteRelativeUrl"].Value = subSiteRelativeUrl;
                smartObject.Properties["Id"].Value = listId.ToString();
                smartObject.Properties["ListItemId"].Value = listItemId.ToString();

                SmartObjectClient.SmartObjectList smartObjects = SmartObjectClientServer.ExecuteList(smartObject);

                if (smartObjects.SmartObjectsList.Count > 0)
                {
                    foreach (SmartObjectClient.SmartObject so in smartObjects.SmartObjectsList)
                    {
                        // Name becomes the dictionary key, and Add throws on a repeated name; that
                        // exception is logged and rethrown.
                        string key = so.Properties["Name"].Value;
                        string value = string.Empty;
                        // Blank or whitespace values are stored as string.Empty, so " " becomes
                        // ""; every value is a string even though the dictionary is typed object.
                        if (!string.IsNullOrWhiteSpace(so.Properties["Value"].Value))
                        {
                            value = so.Properties["Value"].Value;
                        }

                        result.Add(key, value);
                    }
                }
            }
            catch (SmartObjectClient.SmartObjectException smartObjectException)
            {
                Common.HandleSmartObjectException(smartObjectException);
            }
            catch (Exception ex)
            {
                string methodName = "GetListItemFieldValuesById";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                    throw;
                }
            }

            return result;
        }

        public string GetGeneralSetting(string siteUrl, string type)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }

            string result = string.Empty;

            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject smartObject =
                        SmartObjectClientServer.GetSmartObject(
                             SharePointIntegrationWorkflowHelperMethodsSmartObjectId);

                    // ListGeneralSettings is filtered by site and setting type;
                    // GetWorkflowDataWithEvents asks for the type "SiteRelativeUrl".
                    smartObject.MethodToExecute = "ListGeneralSettings";
                    smartObject.Properties["SiteURL"].Value = siteUrl;
                    smartObject.Properties["Type"].Value = type;

                    SmartObjectClient.SmartObjectList smartObjectList = SmartObjectClientServer.ExecuteList(smartObject);

                    if (smartObjectList.SmartObjectsList.Count > 0)
                    {
                        // Only the first row's Value is returned; String.Empty is returned below
                        // when no row matches.
                        return smartObjectList.SmartObjectsList[0].Properties["Value"].Value;
                    }
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "GetGeneralSetting";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }

            return result;
        }

        public void ActivateSiteCollection(string siteUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }
            if (SmartObjectClientServer != null)
            {
                try
                {
                    SmartObjectClient.SmartObject activateSiteCollectionSmartObject =
                                        SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                    // ActivateSiteCollection on the helper SmartObject; only SiteURL varies
                    // between calls.
                    activateSiteCollectionSmartObject.MethodToExecute = "ActivateSiteCollection";
                    activateSiteCollectionSmartObject.Properties["SiteURL"].Value = siteUrl;
                    // The two fixed strings set here are sent unchanged on every call.
                    activateSiteCollectionSmartObject.Properties["ManagementSmOsOnly"].Value = "false";
                    activateSiteCollectionSmartObject.Properties["k2_Int_K2_App_Site_URL"].Value = "RemoteEventReciever";
                    SmartObjectClientServer.ExecuteScalar(activateSiteCollectionSmartObject);
                }
                catch (SmartObjectClient.SmartObjectException smartObjectException)
                {
                    Common.HandleSmartObjectException(smartObjectException);
                }
                catch (Exception ex)
                {
                    string methodName = "Activate Site Collection";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, ex, string.Empty);
                        throw;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Dispose(true) releases the cached client; SuppressFinalize follows the standard
            // dispose pattern so derived types with finalizers skip them.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Does nothing if the client was never created. The field is not reset to null, so a
            // second Dispose passes the same client to ConnectionClass.Dispose again; the
            // BaseAPIConnection from the constructor is not disposed here.
            if (disposing && _smartObjectClientServer != null)
                Connection.ConnectionClass.Dispose(_smartObjectClientServer);
        }
    }
}
