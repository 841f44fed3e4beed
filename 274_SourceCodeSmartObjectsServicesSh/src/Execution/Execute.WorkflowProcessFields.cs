/*
 * Implements the SmartObject service methods that link SharePoint lists to workflow processes:
 * deleting a list's workflow binding, listing the workflows bound to a site and list, saving a
 * binding's status, starting a workflow for a list item, and reading process fields and folios.
 * Most query methods follow one pattern: open a connection with GetOpenConnection, run an
 * Integration stored procedure with values from the first service object's properties, copy the
 * reader into an invariant-culture DataTable, and dispose the connection in finally. Starting a
 * workflow reads staged field values through LoadProcessFieldValues, deletes them as it adds them
 * to the start key, and then runs ProcessStarter as the process identity. ResolveFolio,
 * GetSmartObjectValue and GetFieldDataTable support the folio and field readers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using SourceCode.EventBus.SharePoint15.ProcessStarter;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.Workflow.Client;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// SmartObject service method implementation
    /// </summary>
    public partial class Execute
    {
        #region External Methods

        /// <summary>
        /// Executes the workflow delete.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="workflowName">Name of the workflow.</param>
        /// <param name="deleteRemoteEvents">if set to <c>true</c> [delete remote events].</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">The list ID.</param>
        /// <param name="updateSchedule">Update the Schedule Binding Info on the Process Schedule table.</param>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public void ExecuteWorkflowDeleteInternal(
            Guid id
            , string workflowName
            , bool deleteRemoteEvents = false
            , string siteUrl = ""
            , string listId = ""
            , bool updateSchedule = false)
        {
            // At least one identifier is needed to find the workflow record; a non-empty Id alone
            // is enough, and so is a non-blank name alone.
            if (id.Equals(Guid.Empty) && String.IsNullOrWhiteSpace(workflowName))
                throw new ArgumentException(String.Format(String.Format(CultureInfo.InvariantCulture, "{0} {1}, {2}", Resources.ParametersRequireAtLeastOneValue, "WorkflowName", "Id")));

            // This check applies only when remote events are to be removed, and it passes if
            // either siteUrl or listId is supplied.
            if (deleteRemoteEvents && String.IsNullOrWhiteSpace(siteUrl) && String.IsNullOrWhiteSpace(listId))
                throw new ArgumentException(String.Format(String.Format(CultureInfo.InvariantCulture, "{0} {1}, {2}", Resources.ParametersRequireAtLeastOneValue, "siteUrl", "listId")));

            // The caller's principal is saved here because the schedule update below replaces
            // Thread.CurrentPrincipal; it is put back after the try/catch, so it is restored on
            // both the success and the logged-failure paths.
            IPrincipal currentPrincipal = Thread.CurrentPrincipal;
            try
            {
                bool isWebHooksEnabled = false;
                bool isOffice365SiteUrl = false;
                Guid subscriptionId = Guid.Empty;
                Guid sharepointListGuid = Guid.Empty;
                string currentSiteUrl = string.Empty;

                // A listId that is null, empty or not a GUID fails TryParse, so the list GUID is
                // then looked up from the workflow's Id or name.
                if (!Guid.TryParse(listId, out sharepointListGuid))
                {
                    sharepointListGuid = _dataService.GetSharepointWorkflowListId(id, workflowName);
                }

                // Only the list GUID is passed as a filter, so the settings rows returned belong
                // to that list; the first row supplies the stored SiteURL and SubscriptionId used
                // below.
                DataTable spWorkflow = GetSharePointIntegrationSettings(
                    null,
                    sharepointListGuid,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);

                // An explicit siteUrl is used whenever one is given. A null or empty siteUrl is
                // replaced by the first settings row's non-empty SiteURL; for example, siteUrl ""
                // with a stored URL in row 0 takes the stored URL, while "" with no rows stays "".
                currentSiteUrl = string.IsNullOrEmpty(siteUrl) && spWorkflow.Rows.Count > 0 && spWorkflow.Rows[0]["SiteURL"] != null && !string.IsNullOrEmpty(spWorkflow.Rows[0]["SiteURL"].ToString()) ? spWorkflow.Rows[0]["SiteURL"].ToString() : siteUrl;

                // With no settings row, or a SubscriptionId that is not a GUID, subscriptionId is
                // set to Guid.Empty, which later means there is no list subscription to delete.
                if (spWorkflow.Rows.Count == 0 || !Guid.TryParse(spWorkflow.Rows[0]["SubscriptionId"].ToString(), out subscriptionId))
                {
                    subscriptionId = Guid.Empty;
                }

                // The WebHooks feature flag, read from the server's configuration manager context,
                // decides together with the Office 365 check whether subscription cleanup runs.
                isWebHooksEnabled = (_serverMarshalling?.GetConfigurationManagerContext()?.GetFeatureStatus("WebHooks")).Value;
                isOffice365SiteUrl = IsOffice365(currentSiteUrl);

                // Remote event cleanup runs before the workflow record is deleted, using the
                // resolved site URL and list GUID.
                ManageWorkflowDeleteCleanupInternal(deleteRemoteEvents, currentSiteUrl, sharepointListGuid.ToString(), workflowName, isWebHooksEnabled);

                // The workflow binding record itself is deleted by Id or name; Guid.Empty and a
                // null name are passed through as given.
                _dataService.ProcessDeleteSharePointWorkflow(id, workflowName);

                // Impersonating IntPtr.Zero reverts the thread to the process's own Windows
                // identity for the subscription and schedule calls; disposing the context at the
                // end of the block restores the previous impersonation.
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    if (isWebHooksEnabled && isOffice365SiteUrl)
                    {
                        // The list subscription is removed through the hosted event processor
                        // service only when a subscription GUID was found in the settings.
                        if (subscriptionId != Guid.Empty)
                            ((IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor")).DeleteListSubscription(sharepointListGuid); //Remove existing subscription.

                        // The schedule update is requested by ExecuteWorkflowDelete; it sets
                        // Thread.CurrentPrincipal to the process identity first, so the data
                        // service runs under that principal. It receives subscriptionId even when
                        // that is Guid.Empty.
                        if (updateSchedule)
                        {
                            Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                            _dataService.UpdateProcessScheduleInfo(subscriptionId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the steps above is logged and swallowed, so callers get no
                // error when the lookup, cleanup or delete fails.
                string methodName = "Execute Workflow Delete Internal";
                LogException(ex, methodName, "");
            }

            // Restores the principal captured before the try block, undoing the change made for
            // the schedule update.
            if (currentPrincipal != null)
            {
                Thread.CurrentPrincipal = currentPrincipal;
                currentPrincipal = null;
            }
        }

        /// <summary>
        /// Executes the workflow delete.
        /// </summary>
        /// <param name="Service">The Service.</param>
        /// <exception cref="System.ArgumentNullException">Service</exception>
        /// <exception cref="System.ArgumentException">WorkflowName or Id</exception>
        public void ExecuteWorkflowDelete(ServiceInstance Service)
        {
            // Only the first service object is read. WorkflowName and Id are indexed directly, so
            // both properties must exist on it; ListId and SiteURL are optional and checked with
            // Contains.
            if (Service == null)
                throw new ArgumentNullException(nameof(Service));

            Guid id = Guid.Empty;
            // Property values are turned into strings only when not null; a missing value leaves
            // the local null.
            string workflowName = Service.ServiceObjects[0].Properties["WorkflowName"].Value != null ? Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString() : null;
            string sId = Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value.ToString() : null;
            string listId = Service.ServiceObjects[0].Properties.Contains("ListId") && Service.ServiceObjects[0].Properties["ListId"].Value != null ? Service.ServiceObjects[0].Properties["ListId"].Value.ToString() : null;
            string siteUrl = Service.ServiceObjects[0].Properties.Contains("SiteURL") && Service.ServiceObjects[0].Properties["SiteURL"].Value != null ? Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString() : null;

            // A parseable Id wins over the name: with both supplied, the name is not passed and
            // the delete looks up the workflow by Id alone.
            if (sId != null && Guid.TryParse(sId, out id))
            {
                // Deletes from this entry point never remove remote events, but they do ask for
                // the process schedule update when the subscription branch runs.
                ExecuteWorkflowDeleteInternal(id, null, deleteRemoteEvents: false, siteUrl: siteUrl, listId: listId, updateSchedule: true);
            }
            else if (!String.IsNullOrWhiteSpace(workflowName))
            {
                // Falls back to the workflow name when Id is absent or not a GUID; if neither is
                // usable the ArgumentException below is thrown before any work is done.
                ExecuteWorkflowDeleteInternal(Guid.Empty, workflowName, deleteRemoteEvents: false, siteUrl: siteUrl, listId: listId, updateSchedule: true);
            }
            else throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "{0} {1}, {2}", Resources.ParametersRequireAtLeastOneValue, "WorkflowName", "Id"));
        }

        /// <summary>
        /// Returns the names and conditional start rules of the workflows configured for a site,
        /// list and event. Each reader value is copied with ToString, so a database null becomes an
        /// empty string. The connection is disposed in finally, whether the read completes or
        /// throws.
        /// </summary>
        internal DataTable ExecuteGetWorkflowFullNames(ServiceInstance Service)
        {
            SqlConnection connection = null;
            try
            {
                SqlCommand command = null;
                SqlDataReader reader = null;
                connection = this.GetOpenConnection();
                // Parameters are cleared before adding so the command holds only the three filters
                // taken from the first service object.
                using (command = new SqlCommand("[Integration].[ProcessGetSharePointWorkflowNames]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SiteURL", Service.ServiceObjects[0].Properties["SiteURL"].Value);
                    command.Parameters.AddWithValue("@ListId", Service.ServiceObjects[0].Properties["ListId"].Value);
                    command.Parameters.AddWithValue("@Event", Service.ServiceObjects[0].Properties["Event"].Value);
                    reader = command.ExecuteReader();

                    DataTable returnedTable = new DataTable("resultTable");
                    returnedTable.Locale = CultureInfo.InvariantCulture;
                    returnedTable.Columns.Add("WorkflowName", typeof(string));
                    returnedTable.Columns.Add("ConditionalStartRule", typeof(string));
                    // AcceptChanges on the empty table commits the schema before rows are added;
                    // the rows added later stay in the Added state.
                    returnedTable.AcceptChanges();

                    // One output row per reader row, in the order the stored procedure returns
                    // them.
                    while (reader.Read())
                    {
                        DataRow returnedRow = returnedTable.NewRow();
                        returnedRow["WorkflowName"] = reader["WorkflowName"].ToString();
                        returnedRow["ConditionalStartRule"] = reader["ConditionalStartRule"].ToString();
                        returnedTable.Rows.Add(returnedRow);
                    }
                    return returnedTable;
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Executes the start workflow.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns>The returned workflow Instance ID</returns>
        /// <exception cref="System.ArgumentNullException">service</exception>
        internal DataTable ExecuteStartWorkflow(ServiceInstance service)
        {
            // The custom event registration runs first, before any property is read, so it happens
            // even if a later step throws.
            RegisterEventBusProcessStarterCustomEvent(service);

            // SiteURL, WorkflowName, ListId and ListItemId are required: their values are
            // dereferenced directly, ListId must be GUID text and ListItemId must parse as an int.
            string siteUrl = service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            string processFullName = service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString();
            string folio = string.Empty;
            // Folio is optional and stays empty when no value is supplied.
            if (service.ServiceObjects[0].Properties["Folio"].Value != null)
                folio = service.ServiceObjects[0].Properties["Folio"].Value.ToString();

            // Load list specific settings
            Guid listId = new Guid(service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            int listItemId = int.Parse(service.ServiceObjects[0].Properties["ListItemId"].Value.ToString());

            // Get the impersonation user name
            string hostname = string.Empty;
            // The impersonation user name becomes the start key's UserLogin further down; without
            // a value it stays empty.
            if (service.ServiceObjects[0].Properties["ImpersonationUserName"].Value != null)
            {
                hostname = service.ServiceObjects[0].Properties["ImpersonationUserName"].Value.ToString();
            }

            // Get the SO name
            string soId = LoadSiteListSmartObjectName(siteUrl, listId).Rows[0][0].ToString();

            // The SmartObject name comes from the first column of the first row returned for this
            // site and list, so an empty result makes Rows[0] throw before the workflow is
            // started.
            string processInstanceIndentifier = string.Empty;
            Dictionary<int, DataTable> processFields = null;
            // Add data/xml field values
            if (service.ServiceObjects[0].Properties["ProcessInstanceIdentifier"].Value != null)
            {
                processInstanceIndentifier = service.ServiceObjects[0].Properties["ProcessInstanceIdentifier"].Value.ToString();
                processFields = LoadProcessFieldValues(new Guid(processInstanceIndentifier));
            }

            // Load process
            SharePointContextData key = new SharePointContextData(siteUrl, listId);
            // The start key carries the site, list and user login and collects the process fields
            // that are serialized into it later.
            key.UserLogin = hostname;
            // only one reference and this is the caller of this workflow.
            ItemReferenceItem referenceItem = new ItemReferenceItem();
            // The single reference item points at the triggering list item by its numeric ID.
            referenceItem.Properties.Add(new ItemReferenceItemProperty("ID", listItemId));

            ItemReference overrideSmartobjectReference = new ItemReference(soId, "SmartObjectItem");
            overrideSmartobjectReference.Items.Add(referenceItem);

            // The reference to the list item's SmartObject is stored as the XML field
            // ItemReferences, the first field in the key.
            ProcessField soItemField = new ProcessField(ProcessFieldType.XMLField, "ItemReferences", overrideSmartobjectReference.ToString());
            key.Fields.Add(soItemField);

            // Each staged entry is a one-row table keyed by its Id, as built by
            // LoadProcessFieldValues.
            if (processFields != null)
            {
                foreach (KeyValuePair<int, DataTable> kvP in processFields)
                {
                    // FieldType must be a ProcessFieldType member name, for example the DataField
                    // or XMLField text written by GetDataFields and GetXmlFields, or Enum.Parse
                    // throws.
                    ProcessField processField = new ProcessField((ProcessFieldType)Enum.Parse(typeof(ProcessFieldType), kvP.Value.Rows[0]["FieldType"].ToString()), kvP.Value.Rows[0]["FieldName"].ToString(), kvP.Value.Rows[0]["FieldValue"].ToString());
                    key.Fields.Add(processField);
                    // The staged record is deleted as soon as its value is in the key, before the
                    // process is started, so it is consumed even if the start fails.
                    DeleteProcessFieldInformation(kvP.Key);
                }
            }

            // The caller's principal is saved because the start replaces Thread.CurrentPrincipal
            // with the process identity.
            IPrincipal currentThreadIPrincipal = Thread.CurrentPrincipal;
            // The process is started under the service process's own Windows identity; the
            // impersonation is undone when the block ends, while the principal is restored
            // separately below.
            using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                // The key is serialized to a string, and the start uses this instance's host name
                // and the workflow and host server connection strings.
                SourceCode.EventBus.SharePoint15.ProcessStarter.ProcessStarter.Execute(this._hostName, this._workflowServerConnectionString, _hostServerConnectionString, key.ToString(), processFullName, folio);
            }

            if (currentThreadIPrincipal != null)
            {
                Thread.CurrentPrincipal = currentThreadIPrincipal;
                currentThreadIPrincipal = null;
            }

            // The start result is not reported back; callers always receive an empty table.
            return new DataTable();
        }

        /// <summary>
        /// Executes the workflow per site and list.
        /// </summary>
        /// <param name="Service">The Service.</param>
        /// <returns>DataTable of workflows</returns>
        internal DataTable ExecuteGetWorkflowsPerSiteAndList(ServiceInstance Service)
        {
            // Lists each workflow bound to the given site and list, with its full name, short name
            // and setting GUID.
            SqlConnection connection = null;
            try
            {
                SqlCommand command = null;
                SqlDataReader reader = null;

                // Get a Connection
                connection = GetOpenConnection();

                // Initialize the Command
                using (command = new SqlCommand("[Integration].[ProcessListSharePointWorkflowPerList]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    // Both filters are passed as-is from the first service object; a null Value is
                    // sent as a null parameter value.
                    command.Parameters.AddWithValue("@SiteURL", Service.ServiceObjects[0].Properties["SiteURL"].Value);
                    command.Parameters.AddWithValue("@ListId", Service.ServiceObjects[0].Properties["ListId"].Value);

                    // Execute the Command
                    reader = command.ExecuteReader();

                    // Create a Return Table
                    DataTable returnedTable = new DataTable("resultTable");
                    returnedTable.Locale = CultureInfo.InvariantCulture;
                    returnedTable.Columns.Add("SiteURL", typeof(string));
                    returnedTable.Columns.Add("ListId", typeof(Guid));
                    returnedTable.Columns.Add("WorkflowFullName", typeof(string));
                    returnedTable.Columns.Add("WorkflowName", typeof(string));
                    returnedTable.Columns.Add("SettingId", typeof(Guid));//Extension Object Guid
                    returnedTable.AcceptChanges();

                    // ListId and SettingId must come back as GUID text, because the Guid
                    // constructor throws on anything else.
                    while (reader.Read())
                    {
                        // Load the Return Table
                        DataRow returnedRow = returnedTable.NewRow();
                        returnedRow["SiteURL"] = reader["SiteURL"].ToString();
                        returnedRow["ListId"] = new Guid(reader["ListId"].ToString());
                        returnedRow["WorkflowFullName"] = reader["WorkflowName"].ToString();
                        // The short name is the text after the first backslash of the full name:
                        // "Folder\Process" gives "Process", and "A\B\C" gives "B". A stored name
                        // must contain a backslash, otherwise Split returns one element and index
                        // 1 throws.
                        returnedRow["WorkflowName"] = reader["WorkflowName"].ToString().Split('\\')[1];
                        returnedRow["SettingId"] = new Guid(reader["SettingId"].ToString());

                        returnedTable.Rows.Add(returnedRow);
                    }

                    // Return the Table
                    return returnedTable;
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns one row whose single column holds every matching workflow full name joined by
        /// semicolons. It runs the general workflow list procedure filtered only by site and list.
        /// </summary>
        internal DataTable GetDelimitedWorkflowsFullnamePerSiteAndList(ServiceInstance Service)
        {
            SqlConnection connection = null;
            DataTable returnedTable;
            DataRow returnedRow = null;
            string delimitedWorkflowsFullname = string.Empty;
            try
            {
                SqlCommand command = null;
                SqlDataReader reader = null;

                // Get a Connection
                connection = this.GetOpenConnection();

                // Initialize the Command
                using (command = new SqlCommand("[Integration].[ProcessListSharePointWorkflow]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Every filter other than SiteURL and ListId is added with a null value, so
                    // those parameters are not sent with values and the procedure's own defaults
                    // apply.
                    command.Parameters.Clear();

                    // Add in the Mapped Properties
                    command.Parameters.AddWithValue("@Id", null);
                    command.Parameters.AddWithValue("@SettingId", null);
                    command.Parameters.AddWithValue("@WorkflowName", null);
                    command.Parameters.AddWithValue("@Status", null);
                    command.Parameters.AddWithValue("@StartType", null);
                    command.Parameters.AddWithValue("@SiteURL", Service.ServiceObjects[0].Properties["SiteURL"].Value);
                    command.Parameters.AddWithValue("@ListId", Service.ServiceObjects[0].Properties["ListId"].Value);
                    command.Parameters.AddWithValue("@SmartObjectName", null);
                    command.Parameters.AddWithValue("@DocumentLibrary", null);
                    command.Parameters.AddWithValue("@EditFormURL", null);

                    // Execute the Command
                    reader = command.ExecuteReader();

                    // Create a Return Table
                    returnedTable = new DataTable("resultTable");
                    returnedTable.Locale = CultureInfo.InvariantCulture;
                    returnedTable.Columns.Add("K2_Int_DelimitedWorkflowsFullname", typeof(string));
                    returnedTable.AcceptChanges();

                    // Names are concatenated with a trailing separator: rows "A\X" and "B\Y" build
                    // "A\X;B\Y;".
                    while (reader.Read())
                    {
                        delimitedWorkflowsFullname += reader["WorkflowName"].ToString() + ";";
                    }
                    // Load the Return Table

                    returnedRow = returnedTable.NewRow();
                    // TrimEnd drops the final semicolon, giving "A\X;B\Y". With no rows the column
                    // holds an empty string and the table still has one row.
                    returnedRow["K2_Int_DelimitedWorkflowsFullname"] = delimitedWorkflowsFullname.TrimEnd(new Char[] { ';' });

                    returnedTable.Rows.Add(returnedRow);

                    // Return the Table
                    return returnedTable;
                }
            }
            finally
            {
                // Clearing the local in finally does not affect the table already handed back by
                // the return statement.
                returnedTable = null;
                if (connection != null)
                {
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Executes the wokflow save status.
        /// </summary>
        /// <param name="Service">The Service.</param>
        /// <returns>DataTable with the Setting_Guid</returns>
        internal DataTable ExecuteWokflowSaveStatus(ServiceInstance Service)
        {
            SqlConnection connection = null;
            try
            {
                SqlCommand command = null;
                SqlDataReader reader = null;

                // Get a Connection
                connection = this.GetOpenConnection();

                // Initialize the Command
                using (command = new SqlCommand("[Integration].[ProcessSaveSharePointWorkflowStatus]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();

                    // Add in the Mapped Properties
                    command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value);
                    command.Parameters.AddWithValue("@WorkflowName", Service.ServiceObjects[0].Properties["WorkflowName"].Value);
                    command.Parameters.AddWithValue("@Status", Service.ServiceObjects[0].Properties["Status"].Value);
                    command.Parameters.AddWithValue("@StartType", Service.ServiceObjects[0].Properties["StartType"].Value);
                    command.Parameters.AddWithValue("@SiteURL", Service.ServiceObjects[0].Properties["SiteURL"].Value);
                    command.Parameters.AddWithValue("@ListId", Service.ServiceObjects[0].Properties["ListId"].Value);
                    command.Parameters.AddWithValue("@SmartObjectName", Service.ServiceObjects[0].Properties["SmartObjectName"].Value);
                    command.Parameters.AddWithValue("@DocumentLibrary", Service.ServiceObjects[0].Properties["DocumentLibrary"].Value);
                    // A null EditFormURL is stored as an empty string instead.
                    command.Parameters.AddWithValue("@EditFormURL", Service.ServiceObjects[0].Properties["EditFormURL"].Value != null ? Service.ServiceObjects[0].Properties["EditFormURL"].Value : string.Empty);
                    // This checks whether the Folio property object is present; a present property
                    // with a null value still passes its null value.
                    if (Service.ServiceObjects[0].Properties["Folio"] != null)
                    {
                        command.Parameters.AddWithValue("@Folio", Service.ServiceObjects[0].Properties["Folio"].Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Folio", null);
                    }

                    // Execute the Command
                    reader = command.ExecuteReader();

                    // Create a Return Table
                    DataTable returnedTable = new DataTable("resultTable");
                    returnedTable.Locale = CultureInfo.InvariantCulture;
                    returnedTable.Columns.Add("Id", typeof(Guid));
                    returnedTable.AcceptChanges();

                    // Only the first result row is read; if the procedure returns no row, the
                    // table is returned with the Id column and no rows.
                    if (reader.Read())
                    {
                        // Load the Return Table
                        DataRow returnedRow = returnedTable.NewRow();
                        returnedRow["Id"] = new Guid(reader["Id"].ToString());

                        returnedTable.Rows.Add(returnedRow);
                    }
                    // Return the Table
                    return returnedTable;
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets all the Process Field information w/ the ProcessInstance Guid supplied.
        /// </summary>
        /// <param name="Service">The Service.</param>
        /// <returns>The ProcessFieldInformation</returns>
        internal DataTable GetProcessFieldInformation(ServiceInstance Service)
        {
            // ProcessFullName and ProcessInstanceIdentifier are required; the identifier must be
            // GUID text.
            string processName = Service.ServiceObjects[0].Properties["ProcessFullName"].Value.ToString();
            Guid processInstanceId = new Guid(Service.ServiceObjects[0].Properties["ProcessInstanceIdentifier"].Value.ToString());

            // A missing DefaultVersion leaves version at 0, which selects the unversioned
            // CreateProcessInstance overload below.
            int version = 0;
            if (Service.ServiceObjects[0].Properties["DefaultVersion"].Value != null)
            {
                version = int.Parse(Service.ServiceObjects[0].Properties["DefaultVersion"].Value.ToString());
            }

            // fieldType picks which fields to return; it is matched ignoring case, and a missing
            // value means both kinds.
            string fieldType = string.Empty;
            if (Service.ServiceObjects[0].Properties["fieldType"].Value != null)
            {
                fieldType = Service.ServiceObjects[0].Properties["fieldType"].Value.ToString();
            }
            ProcessInstance processInstance = null;

            try
            {
                // The workflow connection is disposed by the using block whether the field read
                // succeeds or throws.
                using (SourceCode.Workflow.Client.Connection workflowConnection = new SourceCode.Workflow.Client.Connection())
                {
                    workflowConnection.Open(this._hostName, _workflowServerConnectionString);
                    // A positive version asks for that specific version of the process; 0 or less
                    // uses the overload that takes only the name.
                    processInstance = version > 0 ? workflowConnection.CreateProcessInstance(processName, version) : workflowConnection.CreateProcessInstance(processName);
                    DataTable returnedTable;
                    // "datafields" returns only data fields, "xmlfields" only XML fields, and any
                    // other value, including empty, returns both.
                    if (fieldType.Equals("datafields", StringComparison.OrdinalIgnoreCase))
                    {
                        returnedTable = this.GetDataFields(processInstance, processInstanceId);
                    }
                    else if (fieldType.Equals("xmlfields", StringComparison.OrdinalIgnoreCase))
                    {
                        returnedTable = GetXmlFields(processInstance, processInstanceId);
                    }
                    else
                    {
                        // Both readers build their tables from GetFieldDataTable, so Merge appends
                        // the XML field rows under the same columns after the data field rows.
                        returnedTable = this.GetDataFields(processInstance, processInstanceId);
                        returnedTable.Merge(this.GetXmlFields(processInstance, processInstanceId));
                    }

                    return returnedTable;
                }
            }
            finally
            {
                processInstance = null;
            }
        }

        /// <summary>
        /// Gets the process instance information.
        /// </summary>
        /// <param name="Service">The Service.</param>
        /// <returns>The Process Instance Information</returns>
        internal DataTable GetProcessInstanceInformation(ServiceInstance Service)
        {
            // ListItemId is read as the SmartObject ID passed to ResolveFolio; both properties
            // must have values.
            string processFullname = Service.ServiceObjects[0].Properties["ProcessFullName"].Value.ToString();
            string soId = Service.ServiceObjects[0].Properties["ListItemId"].Value.ToString();


            DataTable returnVal = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns = { { "Guid", typeof(Guid) }, { "Folio", typeof(string) } }
            };

            // The folio template is the stored folio of the workflow with this full name, or empty
            // if none is found.
            string folioXml = this.GetFolioField(processFullname);

            // ResolveFolio turns the template into text, filling in dynamic SmartObject values for
            // this item ID.
            string folio = ResolveFolio(folioXml, soId);

            DataRow newRow = returnVal.NewRow();
            // A fresh GUID is generated on every call, so it does not identify an existing process
            // instance.
            newRow["Guid"] = Guid.NewGuid();
            newRow["Folio"] = folio;

            returnVal.Rows.Add(newRow);

            return returnVal;
        }

        /// <summary>
        /// Gets the process data field information.
        /// </summary>
        /// <param name="instance">The process instance.</param>
        /// <param name="id">The instance identifier.</param>
        /// <returns>The Process Instance Datafield Information</returns>
        internal DataTable GetDataFields(ProcessInstance instance, Guid id)
        {
            //Return DataTable:
            //ProcessInstanceIdentifier, FieldName, FieldType, FieldValue, ValueType
            DataRow dataFieldsRow = null;
            // Returns one row per non-system data field, each stamped with the supplied id instead
            // of an identifier from the workflow server.
            DataTable returnDataFieldsValues = this.GetFieldDataTable();
            foreach (DataField field in instance.DataFields)
            {
                // Fields whose MetaData is exactly "System" are left out; any other MetaData,
                // including null, is included.
                if (field.MetaData != "System")
                {
                    dataFieldsRow = returnDataFieldsValues.NewRow();
                    dataFieldsRow["FieldName"] = field.Name;
                    dataFieldsRow["ProcessInstanceIdentifier"] = id;
                    dataFieldsRow["FieldType"] = ProcessFieldType.DataField.ToString();
                    dataFieldsRow["FieldValue"] = field.Value;
                    // Every occurrence of "Type" is removed from the value type's name, so a
                    // hypothetical StringType would read "String".
                    dataFieldsRow["ValueType"] = field.ValueType.ToString().Replace("Type", "");
                    returnDataFieldsValues.Rows.Add(dataFieldsRow);
                }
            }

            return returnDataFieldsValues;
        }

        /// <summary>
        /// Gets the process xml field information.
        /// </summary>
        /// <param name="instance">The process instance</param>
        /// <param name="id">The instance identifier.</param>
        /// <returns>The Process Instance XMLfield Information</returns>
        internal DataTable GetXmlFields(ProcessInstance instance, Guid id)
        {
            // Return DataTable Columns:
            // ProcessInstanceIdentifier, FieldName, FieldType, FieldValue, ValueType
            DataRow xmlFieldsRow = null;
            // Same row shape as GetDataFields, with FieldType set to XMLField; ValueType is never
            // set, so it stays DBNull.
            DataTable returnXmlFieldsValues = this.GetFieldDataTable();

            foreach (XmlField field in instance.XmlFields)
            {
                // Hidden XML fields are skipped.
                if (!field.Hidden)
                {
                    xmlFieldsRow = returnXmlFieldsValues.NewRow();
                    xmlFieldsRow["FieldName"] = field.Name;
                    xmlFieldsRow["ProcessInstanceIdentifier"] = id;
                    xmlFieldsRow["FieldType"] = ProcessFieldType.XMLField.ToString();
                    xmlFieldsRow["FieldValue"] = field.Value;
                    returnXmlFieldsValues.Rows.Add(xmlFieldsRow);
                }
            }

            return returnXmlFieldsValues;
        }

        /// <summary>
        /// Returns the Folio field for the given Process.
        /// </summary>
        /// <param name="processFullname">The process full name.</param>
        /// <returns>The Folio Field of the Given Process</returns>
        internal string GetFolioField(string processFullname)
        {
            // Returns the Folio column of the workflow rows matching the given full name, or an
            // empty string when none match.
            SqlConnection connection = null;
            string returnValue = string.Empty;

            try
            {
                SqlCommand command = null;
                SqlDataReader reader = null;

                // Get a Connection
                connection = this.GetOpenConnection();

                // Initialize the Command
                using (command = new SqlCommand("[Integration].[ProcessListSharePointWorkflow]", connection))
                {
                    // Only @WorkflowName is supplied, so every other parameter of the procedure
                    // must have a default.
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();

                    // Add in the Mapped Properties
                    command.Parameters.AddWithValue("@WorkflowName", processFullname);

                    // Execute the Command
                    reader = command.ExecuteReader();

                    // Each row overwrites the previous value, so with several matching rows the
                    // last one's folio is returned.
                    while (reader.Read())
                    {
                        returnValue = reader["Folio"].ToString();
                    }
                }

                return returnValue;
            }
            finally
            {
                // Clearing the local in finally does not change the string already chosen for
                // return.
                returnValue = null;

                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Resolves the folio for the given process.
        /// To be used by GetProcessInstanceInformation.
        /// </summary>
        /// <param name="folioXml">The process instance ID folio XML.</param>
        /// <param name="smartobjectID">The smartobject identifier.</param>
        /// <returns>The resolved folio</returns>
        private string ResolveFolio(string folioXml, string smartobjectID)
        {
            // An empty or null template yields an empty string.
            string returnValue = string.Empty;

            if (!String.IsNullOrEmpty(folioXml))
            {
                // Retrieve folio
                XmlNode node = null;
                try
                {
                    // The template is parsed as XML and its root must be an Expression element; a
                    // parse failure is caught and treated as no node.
                    node = folioXml.CreateXmlDocument(false).SelectSingleNode("Expression");
                }
                catch { node = null; }

                // Text that is not an Expression document is returned unchanged, so a plain folio
                // string passes straight through.
                if (node != null)
                {
                    // Children are handled in document order and their results appended, so a Text
                    // node "Order " followed by a dynamic field yields "Order " plus that field's
                    // value.
                    foreach (XmlNode innerNode in node.ChildNodes)
                    {
                        if (innerNode.Name == "ExpressionField")
                        {
                            // The field's Template text is split on '|'; it needs at least nine
                            // segments, because segments 3, 7 and 8 are read, and its first
                            // segment is split on '~' and needs at least three parts.
                            string[] strbuild = innerNode.SelectSingleNode("Template").InnerText.Split('|');
                            string xmlPropertyName = strbuild[3];
                            string nodeMethodName = strbuild[7];
                            string nodeMethodType = strbuild[8];
                            string so = strbuild[0].Split('~')[2];

                            // Only fields whose second '~' part is "SmartObjectItemDynamic"
                            // contribute a value; other field kinds add nothing.
                            if (strbuild[0].Split('~')[1] == "SmartObjectItemDynamic")
                            {
                                // The looked-up value is read for the item ID given to
                                // ResolveFolio, with the other arguments in the positions shown.
                                returnValue += GetSmartObjectValue(nodeMethodType, xmlPropertyName, nodeMethodName, smartobjectID, so, true);
                            }
                        }

                        // Literal Text children are copied into the folio as they are.
                        if (innerNode.Name == "Text")
                        {
                            returnValue += innerNode.InnerText;
                        }
                    }
                }
                else
                {
                    returnValue = folioXml;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the SmartObject value.
        /// </summary>
        /// <param name="smartobjectName">Name of the smartobject.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="smartobjectID">The smartobject identifier.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="ignoreMissingDocument">if set to <c>true</c> [ignore missing document].</param>
        /// <returns>The SmartObject Value</returns>
        private string GetSmartObjectValueInternal(string smartobjectName, string methodName, string methodType, string smartobjectID, string propertyName, bool ignoreMissingDocument)
        {
            string returnValue = string.Empty;

            // Only a methodType of exactly "read" (case-sensitive) does any lookup; any other type
            // returns an empty string.
            if (methodType == "read")
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                // The read method is called with a single Id input set to the given identifier.
                properties.Add("Id", smartobjectID);
                SmartPropertyCollection result = null;

                // A failed read is logged and not rethrown, leaving result null so the method
                // returns an empty string.
                try
                {
                    result = this.ExecuteSmartObjectReadMethod(smartobjectName, methodName, properties, false);
                }
                catch (Exception ex)
                {
                    string methodNameInternal = "Get SmartObject Value";
                    using (Logger logger = new Logger())
                    {
                        logger.LogError(LogSourceTypes.Server, AssemblyName, ClassName, methodNameInternal, ex, string.Empty);
                    }
                }

                // A property name that is not in the result gives a readable marker made of
                // Resources.Invalid_Property and the bracketed property name instead of an
                // exception.
                try
                {
                    if (result != null)
                    {
                        returnValue += result[propertyName].Value;
                    }
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    returnValue += string.Format("{0}: [{1}]", Resources.Invalid_Property, propertyName);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the smart object value.
        /// </summary>
        /// <param name="smartobjectName">Name of the smartobject.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="smartobjectID">The smartobject identifier.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The SmartObject Value</returns>
        public string GetSmartObjectValue(string smartobjectName, string methodName, string methodType, string smartobjectID, string propertyName)
        {
            // Calls the shared implementation with ignoreMissingDocument set to false.
            return GetSmartObjectValueInternal(smartobjectName, methodName, methodType, smartobjectID, propertyName, false);
        }

        /// <summary>
        /// Gets the smart object value.
        /// </summary>
        /// <param name="smartobjectName">Name of the smartobject.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="smartobjectID">The smartobject identifier.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="ignoreMissingDocument">if set to <c>true</c> [ignore missing document].</param>
        /// <returns>The SmartObject Value</returns>
        public string GetSmartObjectValue(string smartobjectName, string methodName, string methodType, string smartobjectID, string propertyName, bool ignoreMissingDocument)
        {
            return GetSmartObjectValueInternal(smartobjectName, methodName, methodType, smartobjectID, propertyName, ignoreMissingDocument);
        }

        /// <summary>
        /// Gets the Field datatable.
        /// </summary>
        /// <returns>The Field datatable</returns>
        internal DataTable GetFieldDataTable()
        {
            // Shared schema for the data field and XML field readers; using the same column names
            // and types lets GetProcessFieldInformation merge their tables.
            return new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns =
                            {
                                { "ProcessInstanceIdentifier", typeof(Guid) },
                                { "FieldName", typeof(string) },
                                { "FieldType", typeof(string) },
                                { "FieldValue", typeof(string) },
                                { "ValueType", typeof(string) }
                            }
            };
        }

        /// <summary>
        /// Loads the process field values.
        /// </summary>
        /// <param name="processInstanceIndentifier">The process instance indentifier.</param>
        /// <returns>The process field values</returns>
        internal Dictionary<int, DataTable> LoadProcessFieldValues(Guid processInstanceIndentifier)
        {
            // Reads the staged process field values for a process instance from the
            // K2_Process_Field_Management SmartObject, keyed by each record's Id.
            Dictionary<int, DataTable> returnVal = new Dictionary<int, DataTable>();
            SmartObjectClientServer smoServer = new SmartObjectClientServer();
            smoServer.CreateConnection();
            smoServer.Connection.Open(_hostServerConnectionString);

            // The connection impersonates the current session's user when it uses pass-through
            // authentication, using the session cookie from the server marshalling context.
            smoServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

            // The using block disposes the connection after the list call, whether it succeeds or
            // throws.
            using (smoServer.Connection)
            {
                SmartObject processFieldsSmartObject = smoServer.GetSmartObject("K2_Process_Field_Management");
                processFieldsSmartObject.MethodToExecute = "GetList";
                processFieldsSmartObject.Properties["ProcessInstanceIdentifier"].Value = processInstanceIndentifier.ToString();
                // GetList is filtered by the instance GUID as text, so only fields staged for that
                // instance are returned.
                SmartObjectList retrievedFields = smoServer.ExecuteList(processFieldsSmartObject);

                if (retrievedFields.SmartObjectsList.Count > 0)
                {
                    DataTable returnTable = null;
                    DataRow returnRow = null;
                    foreach (SmartObject spfield in retrievedFields.SmartObjectsList)
                    {
                        // Each record gets its own one-row table; its Id column is left unset, and
                        // the record's Id is used as the dictionary key instead.
                        returnTable = new DataTable("processFieldTable");
                        returnTable.Locale = CultureInfo.InvariantCulture;
                        returnTable.Columns.Add("Id", typeof(Int32));
                        returnTable.Columns.Add("FieldName", typeof(string));
                        returnTable.Columns.Add("FieldValue", typeof(string));
                        returnTable.Columns.Add("FieldType", typeof(string));
                        returnRow = returnTable.NewRow();
                        // FieldName, FieldValue and FieldType must all have values, because each
                        // is turned into a string directly.
                        returnRow["FieldName"] = spfield.Properties["FieldName"].Value.ToString();
                        returnRow["FieldValue"] = spfield.Properties["FieldValue"].Value.ToString();
                        returnRow["FieldType"] = spfield.Properties["FieldType"].Value.ToString();

                        returnTable.Rows.Add(returnRow);
                        // Id must parse as an int; a duplicate Id makes Dictionary.Add throw, and
                        // no records give an empty dictionary.
                        int id = int.Parse(spfield.Properties["Id"].Value.ToString());
                        returnVal.Add(id, returnTable);
                    }
                }
            }

            return returnVal;
        }

        #endregion
    }

}
