/*
 * Runs the SharePoint integration service methods for events, links between settings and events,
 * and workflow settings. Every method reads its inputs from the properties of the first service
 * object. Most of them open their own connection through GetOpenConnection, call one stored
 * procedure in the Integration schema, and copy the reader's rows into a DataTable whose columns
 * are fixed in code. The others pass their inputs to helpers or to _dataService, which live
 * elsewhere in the class. ExecuteReset reads a setting's site URL and list id before it clears
 * that setting, so the values are still at hand for the form URL reset that follows. Workflow
 * receiver removal asks the designer database whether the process exists, and the answer decides
 * between detaching the receiver and deleting the workflow setting.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint;
using SourceCode.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SPListClient = Microsoft.SharePoint.Client.List;
using SP = Microsoft.SharePoint.Client;
using SourceCode.SharePoint15;
using SourceCode.SharePoint.WebServices;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Framework;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using SourceCode.SharePoint.WorkflowIntegrationManagement.WebServices;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Framework.Interfaces;
using SourceCode.Workflow.Definition;
using SourceCode.Framework.BuildingBlocks.Configuration.Encryption;
using SourceCode.Framework.BuildingBlocks.Repositories;
using SourceCode.Security.OAuth.Common;
using SourceCode.SharePoint.RemoteEventRecorder;
using SourceCode.SharePoint.RemoteEventRecorder.Common.Logging;
using SourceCode.Framework.BuildingBlocks;
using SourceCode.WebDesigner.Management;
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// Execute Service.
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Execute ServiceInstance
        /// </summary>
        /// <param name="Service">The service to execute.</param>
        internal void ExecuteReset(ServiceInstance Service)
        {
            // Both values start out empty. If the lookup returns no row they stay empty, and the
            // form URL reset at the end of the method is skipped.
            string url = string.Empty;
            Guid listId = new Guid();
            // The setting is read on its own connection, which is disposed before the clear
            // procedure runs on a second connection.
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointSetting]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    // Both branches of the conditional give the same value, so the Id property
                    // value goes to the procedure unchanged, null included.
                    command.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value : null);
                    SqlDataReader reader = command.ExecuteReader();
                    // Every returned row overwrites url. A row whose ListId is empty keeps the
                    // list id from an earlier row, so with several rows the last non-empty ListId
                    // wins.
                    while (reader.Read())
                    {
                        url = reader["SiteURL"].ToString();
                        if (!string.IsNullOrEmpty(reader["ListId"].ToString())) {
                            // The Guid constructor throws FormatException if the stored ListId is
                            // not GUID text. The first connection is still open at that point and
                            // is disposed by the using block.
                            listId = new Guid(reader["ListId"].ToString());

                        }
                    }
                }
            }
            // The clear runs only after the read above has finished. The SiteURL and ListId
            // captured earlier are the only copy this method keeps.
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessClearSharePointSettings]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value : null);
                    command.ExecuteNonQuery();
                }
            }
             // The reset needs a non-empty URL and a non-empty list id. For example, a row with a
             // SiteURL but an empty ListId clears the setting and leaves the forms untouched.
             if (!string.IsNullOrEmpty(url) && !listId.Equals(Guid.Empty))
              {
                ResetSharePointListFormsUrl(url,listId);
              }
        }


        /// <summary>
        /// Returns the list subscription for the setting Id. A missing or whitespace Id queries
        /// with Guid.Empty.
        /// </summary>
        internal DataTable ExecuteGetListSubscription(ServiceInstance Service)
        {
            string id = Service.ServiceObjects[0].Properties["Id"].Value?.ToString();
            Guid guid = new Guid();
            if (!string.IsNullOrWhiteSpace(id))
            {
                // A malformed Id throws FormatException here, before the try block, so
                // FormatAndLogException does not handle it and the exception reaches the caller.
                guid = new Guid(id);
            }

            try
            {
                // Errors raised by the data service do not propagate. FormatAndLogException turns
                // them into the DataTable that is returned, with this header and an empty detail
                // string.
                return _dataService.GetListSubscription(guid);
            }
            catch (Exception ex)
            {
                string logHeader = "Get List Subscription";
                return FormatAndLogException(ex, logHeader, "");
            }
        }

        /// <summary>
        /// Stores a new change token for a list setting. Both Id and ChangeToken must be non-null,
        /// or an ArgumentNullException is thrown before anything is written.
        /// </summary>
        internal void ExecuteUpdateChangeToken(ServiceInstance Service)
        {
            if (Service.ServiceObjects[0].Properties["Id"].Value == null)
            {
                throw new ArgumentNullException("List Id cannot be null");
            }

            if (Service.ServiceObjects[0].Properties["ChangeToken"].Value == null)
            {
                throw new ArgumentNullException("Change Token cannot be null");
            }

            string id = Service.ServiceObjects[0].Properties["Id"].Value.ToString();
            string changetoken = Service.ServiceObjects[0].Properties["ChangeToken"].Value.ToString();

            try
            {
                // Values that pass the null checks but are empty or whitespace are skipped here
                // without an error, and nothing is updated.
                if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(changetoken))
                {
                    _dataService.UpdateChangeToken(id, changetoken);
                }
            }
            catch (Exception ex)
            {
                string logHeader = "Update Change Token";
                // Update failures are only logged. The caller gets no exception and cannot tell a
                // failed update from a successful one.
                LogException(ex, logHeader, "");
            }

        }

        internal void ExecuteResetSiteURLs(ServiceInstance Service)
        {
            // The SiteURL value is cast directly to string, so a non-string value throws
            // InvalidCastException, while a null is passed on as null.
            ResetSiteURLs((string)Service.ServiceObjects[0].Properties["SiteURL"].Value);
        }

        internal DataTable ExecuteDeleteSiteSettings(ServiceInstance Service)
        {
            // SiteURL must be set, because ToString is called on it directly. The other two
            // arguments are fixed to null and false for this service call.
            return DeleteSiteSettings(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString(), null, false);
        }

        /// <summary>
        /// Lists events that match the optional Id, Name and Description filters. Unlike
        /// ExecuteEventLoad, it returns every row and includes the WebhookEvent flag.
        /// </summary>
        internal DataTable ExecuteEventGetList(ServiceInstance Service)
        {
            DataTable resultTable = null;
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointEvents]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value : null);
                    command.Parameters.AddWithValue("@Name", Service.ServiceObjects[0].Properties["Name"].Value != null ? Service.ServiceObjects[0].Properties["Name"].Value : null);
                    command.Parameters.AddWithValue("@Description", Service.ServiceObjects[0].Properties["Description"].Value != null ? Service.ServiceObjects[0].Properties["Description"].Value : null);
                    SqlDataReader reader = command.ExecuteReader();
                    resultTable = new System.Data.DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("Id", typeof(Int32));
                    resultTable.Columns.Add("Name", typeof(string));
                    resultTable.Columns.Add("Description", typeof(string));
                    resultTable.Columns.Add("WebhookEvent", typeof(bool));
                    // AcceptChanges here only commits the empty schema, so the rows added below
                    // are all in the Added state.
                    resultTable.AcceptChanges();
                    // Output the result
                    while (reader.Read())
                    {
                        DataRow row = resultTable.NewRow();
                        // The Id goes through its text form and Int32.Parse under the current
                        // culture. A null Id from the database would become an empty string and
                        // throw.
                        row["Id"] = Int32.Parse(reader["Id"].ToString());
                        row["Name"] = reader["Name"].ToString();
                        row["Description"] = reader["Description"].ToString();
                        // The text is stored in a bool column, so the column converts values such
                        // as "True" or "False". Text that is not a Boolean makes the assignment
                        // throw.
                        row["WebhookEvent"] = reader["WebhookEvent"].ToString();
                        resultTable.Rows.Add(row);
                    }
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Loads one event by Id from the same procedure the list method uses. Only the first row
        /// is read, so extra rows are ignored and no match returns an empty table.
        /// </summary>
        internal DataTable ExecuteEventLoad(ServiceInstance Service)
        {
            DataTable resultTable = null;
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointEvents]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value : null);
                    SqlDataReader reader = command.ExecuteReader();
                    resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("Id", typeof(Int32));
                    resultTable.Columns.Add("Name", typeof(string));
                    resultTable.Columns.Add("Description", typeof(string));
                    resultTable.AcceptChanges();
                    // Output the result
                    if (reader.Read())
                    {
                        DataRow row = resultTable.NewRow();
                        row["Id"] = Int32.Parse(reader["Id"].ToString());
                        row["Name"] = reader["Name"].ToString();
                        row["Description"] = reader["Description"].ToString();
                        resultTable.Rows.Add(row);
                    }
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Lists links between a setting and an event, filtered by the optional SettingId and
        /// EventId. Each row keeps its SettingId and its EventId, or no EventId when the database
        /// has none.
        /// </summary>
        internal DataTable ExecuteSettingEventGetList(ServiceInstance Service)
        {
            DataTable resultTable = null;
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointSettingEvent]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value != null ? Service.ServiceObjects[0].Properties["SettingId"].Value : null);
                    command.Parameters.AddWithValue("@EventId", Service.ServiceObjects[0].Properties["EventId"].Value != null ? Service.ServiceObjects[0].Properties["EventId"].Value : null);
                    SqlDataReader reader = command.ExecuteReader();
                    resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("SettingId", typeof(Guid));
                    resultTable.Columns.Add("EventId", typeof(Int32));
                    resultTable.AcceptChanges();
                    // Output the result
                    while (reader.Read())
                    {
                        DataRow row = resultTable.NewRow();
                        // SettingId is filled from the reader's Id column, while
                        // ExecuteSettingEventLoad reads a column named SettingId from the same
                        // procedure.
                        row["SettingId"] = new Guid(reader["Id"].ToString());
                        // An empty EventId leaves the cell as DBNull instead of parsing, so a link
                        // row without an event still appears in the result.
                        if (!string.IsNullOrEmpty(reader["EventId"].ToString()))
                        {
                            // EventId is parsed with the invariant culture, unlike the event
                            // methods above, which parse under the current culture.
                            row["EventId"] = int.Parse(reader["EventId"].ToString(), CultureInfo.InvariantCulture);
                        }
                        resultTable.Rows.Add(row);
                    }
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Loads a single link between a setting and an event. The two property values are passed
        /// straight through, without the null conditional the list method uses, and only the first
        /// row is read.
        /// </summary>
        internal DataTable ExecuteSettingEventLoad(ServiceInstance Service)
        {
            DataTable resultTable = null;
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointSettingEvent]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value);
                    command.Parameters.AddWithValue("@EventId", Service.ServiceObjects[0].Properties["EventId"].Value);
                    SqlDataReader reader = command.ExecuteReader();
                    resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("SettingId", typeof(Guid));
                    resultTable.Columns.Add("EventId", typeof(Int32));
                    resultTable.AcceptChanges();
                    // Output the result
                    if (reader.Read())
                    {
                        DataRow row = resultTable.NewRow();
                        // A SettingId column that is absent or not a GUID throws here, because
                        // this cell has no empty check.
                        row["SettingId"] = new Guid(reader["SettingId"].ToString());
                        if (!string.IsNullOrEmpty(reader["EventId"].ToString()))
                        {
                            row["EventId"] = int.Parse(reader["EventId"].ToString(), CultureInfo.InvariantCulture);
                        }
                        resultTable.Rows.Add(row);
                    }
                }
            }
            return resultTable;
        }


        /// <summary>
        /// Saves a link between a setting and an event through the save procedure. The method
        /// returns nothing, so any result from the procedure is discarded.
        /// </summary>
        internal void ExecuteSettingEventCreate(ServiceInstance Service)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessSaveSharePointSettingEvent]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value != null ? Service.ServiceObjects[0].Properties["SettingId"].Value : null);
                    command.Parameters.AddWithValue("@EventId", Service.ServiceObjects[0].Properties["EventId"].Value != null ? Service.ServiceObjects[0].Properties["EventId"].Value : null);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the one link between a setting and an event that the SettingId and EventId pair
        /// identifies.
        /// </summary>
        internal void ExecuteSettingEventDelete(ServiceInstance Service)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessDeleteSharePointSettingEvent]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value != null ? Service.ServiceObjects[0].Properties["SettingId"].Value : null);
                    command.Parameters.AddWithValue("@EventId", Service.ServiceObjects[0].Properties["EventId"].Value != null ? Service.ServiceObjects[0].Properties["EventId"].Value : null);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every event link of a setting with one procedure call, keyed only by SettingId.
        /// </summary>
        internal void ExecuteSettingEventDeleteAll(ServiceInstance Service)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessDeleteSharePointSettingEvents]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value != null ? Service.ServiceObjects[0].Properties["SettingId"].Value : null);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Collects optional workflow filters and passes them to
        /// GetSharePointIntegrationWorkflowSetting. Each filter stays null when its property is
        /// missing or empty, so it does not narrow the query.
        /// </summary>
        internal DataTable ExecuteWorkflowGetList(ServiceInstance Service)
        {
            Guid? id = null;
            Guid? settingId = null;
            string workflowName = null;
            string siteURL = null;
            string status = null;
            string startType = null;
            bool? documentLibrary = null;
            Guid? listId = null;

            if (Service.ServiceObjects[0].Properties["Id"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Id"].Value.ToString()))
            {
                id = new Guid(Service.ServiceObjects[0].Properties["Id"].Value.ToString());
            }

            if (Service.ServiceObjects[0].Properties["SettingId"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["SettingId"].Value.ToString()))
            {
                settingId = new Guid(Service.ServiceObjects[0].Properties["SettingId"].Value.ToString());
            }

            if (Service.ServiceObjects[0].Properties["WorkflowName"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString()))
            {
                workflowName = Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString();
            }

            if (Service.ServiceObjects[0].Properties["SiteURL"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString()))
            {
                siteURL = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            }

            if (Service.ServiceObjects[0].Properties["Status"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["Status"].Value.ToString()))
            {
                status = Service.ServiceObjects[0].Properties["Status"].Value.ToString();
            }

            if (Service.ServiceObjects[0].Properties["StartType"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["StartType"].Value.ToString()))
            {
                startType = Service.ServiceObjects[0].Properties["StartType"].Value.ToString();
            }

            if (Service.ServiceObjects[0].Properties["DocumentLibrary"].Value != null && !string.IsNullOrEmpty(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString()))
            {
                // bool.Parse accepts only text such as "true" or "False", in any case and with
                // surrounding whitespace. Any other non-empty text throws FormatException.
                documentLibrary = bool.Parse(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString());
            }

            // ListId is only checked for null, not for empty text. An empty string therefore
            // reaches Guid.Parse and throws, while the other filters treat empty as absent.
            if (Service.ServiceObjects[0].Properties["ListId"].Value != null)
            {
                listId = Guid.Parse(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            }

            // SmartObjectName and EditFormURL are passed as null when missing. The filters above
            // are passed in the order the helper's parameters expect.
            return GetSharePointIntegrationWorkflowSetting(id, settingId, workflowName, siteURL, status, startType, listId, Service.ServiceObjects[0].Properties["SmartObjectName"].Value != null ? Service.ServiceObjects[0].Properties["SmartObjectName"].Value.ToString() : null, documentLibrary, Service.ServiceObjects[0].Properties["EditFormURL"].Value != null ? Service.ServiceObjects[0].Properties["EditFormURL"].Value.ToString() : null);
        }

        /// <summary>
        /// Loads one workflow setting by Id into an eleven-column table. Only the first row is
        /// read, and no match returns an empty table.
        /// </summary>
        internal DataTable ExecuteWorkflowLoad(ServiceInstance Service)
        {
            DataTable resultTable = null;
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointWorkflow]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value);
                    SqlDataReader reader = command.ExecuteReader();
                    resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("Id", typeof(Guid));
                    resultTable.Columns.Add("SettingId", typeof(Guid));
                    resultTable.Columns.Add("WorkflowName", typeof(string));
                    resultTable.Columns.Add("Status", typeof(int));
                    resultTable.Columns.Add("StartType", typeof(int));
                    resultTable.Columns.Add("SiteURL", typeof(string));
                    resultTable.Columns.Add("ListId", typeof(Guid));
                    resultTable.Columns.Add("SmartObjectName", typeof(string));
                    resultTable.Columns.Add("Office365", typeof(bool));
                    resultTable.Columns.Add("DocumentLibrary", typeof(bool));
                    resultTable.Columns.Add("EditFormURL", typeof(string));
                    resultTable.AcceptChanges();
                    // Output the result
                    if (reader.Read())
                    {
                        DataRow row = resultTable.NewRow();
                        row["Id"] = new Guid(reader["Id"].ToString());
                        row["SettingId"] = new Guid(reader["SettingId"].ToString());
                        row["WorkflowName"] = reader["WorkflowName"].ToString();
                        // Status and StartType are read as text and converted by their int
                        // columns, so non-numeric text makes the assignment throw.
                        row["Status"] = reader["Status"].ToString();
                        row["StartType"] = reader["StartType"].ToString();
                        row["SiteURL"] = reader["SiteURL"].ToString();
                        // ListId text goes into a Guid column, which parses it on assignment.
                        // Empty text from a DBNull ListId throws there.
                        row["ListId"] = reader["ListId"].ToString();
                        row["SmartObjectName"] = reader["SmartObjectName"].ToString();
                        // DocumentLibrary must come back as Boolean text. A DBNull becomes an
                        // empty string, which bool.Parse rejects with FormatException.
                        row["DocumentLibrary"] = bool.Parse(reader["DocumentLibrary"].ToString());
                        row["EditFormURL"] = reader["EditFormURL"].ToString();
                        // Office365 is not read from the reader. It is set to false on every
                        // loaded row.
                        row["Office365"] = false;
                        resultTable.Rows.Add(row);
                    }
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Public entry point that loads a workflow setting by its name. A null Service throws, and
        /// a missing WorkflowName becomes null, which the internal method rejects.
        /// </summary>
        public DataTable ExecuteWorkflowLoadWithWorkflowName(ServiceInstance Service)
        {
            if (Service == null)
            {
                throw new ArgumentNullException(nameof(Service));
            }
            string workflowName = Service.ServiceObjects[0].Properties["WorkflowName"].Value != null ? Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString() : null;

            return ExecuteWorkflowLoadWithWorkflowNameInternal(workflowName);
        }

        public DataTable ExecuteWorkflowLoadWithWorkflowNameInternal(string workflowName)
        {
            if (string.IsNullOrWhiteSpace(workflowName))
            {
                // A null, empty or whitespace name is rejected before any connection opens. The
                // message is built with the installed UI culture.
                throw new ArgumentException(string.Format(CultureInfo.InstalledUICulture, "{0} {1}", Properties.Resources.ParametersRequireAtLeastOneValue, nameof(workflowName)));
            }

            DataTable resultTable = null;
            using (SqlConnection connection = GetOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Integration].[ProcessListSharePointWorkflow]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@WorkflowName", workflowName);
                    SqlDataReader reader = command.ExecuteReader();

                    resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("Id", typeof(Guid));
                    resultTable.Columns.Add("SettingId", typeof(Guid));
                    resultTable.Columns.Add("WorkflowName", typeof(string));
                    resultTable.Columns.Add("Status", typeof(int));
                    resultTable.Columns.Add("StartType", typeof(int));
                    resultTable.Columns.Add("SiteURL", typeof(string));
                    resultTable.Columns.Add("ListId", typeof(Guid));
                    resultTable.Columns.Add("SmartObjectName", typeof(string));
                    resultTable.Columns.Add("Office365", typeof(bool));
                    resultTable.Columns.Add("DocumentLibrary", typeof(bool));
                    resultTable.Columns.Add("EditFormURL", typeof(string));
                    resultTable.AcceptChanges();
                    // Output the result
                    if (reader.Read())
                    {
                        DataRow row = resultTable.NewRow();
                        row["Id"] = new Guid(reader["Id"].ToString());
                        row["SettingId"] = new Guid(reader["SettingId"].ToString());
                        row["WorkflowName"] = reader["WorkflowName"].ToString();
                        row["Status"] = reader["Status"].ToString();
                        row["StartType"] = reader["StartType"].ToString();
                        row["SiteURL"] = reader["SiteURL"].ToString();
                        row["ListId"] = reader["ListId"].ToString();
                        row["SmartObjectName"] = reader["SmartObjectName"].ToString();
                        row["DocumentLibrary"] = bool.Parse(reader["DocumentLibrary"].ToString());
                        row["EditFormURL"] = reader["EditFormURL"].ToString();
                        row["Office365"] = false;

                        resultTable.Rows.Add(row);
                    }
                }
            }
            return resultTable;
        }

        internal DataTable ExecuteWorkflowLoadSiteListSmartObjectName(ServiceInstance Service)
        {
           // SiteURL and ListId are both required. A null value throws from ToString, and ListId
           // text that is not a GUID throws from the Guid constructor.
           return LoadSiteListSmartObjectName(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString(), new Guid((string)Service.ServiceObjects[0].Properties["ListId"].Value.ToString()));
        }

        /// <summary>
        /// Removes the remote event receiver of a workflow, or deletes the workflow setting when its process no longer exists.
        /// </summary>
        /// <param name="Service">The service.</param>
        /// <exception cref="System.ArgumentNullException">Service</exception>
        /// <exception cref="System.ArgumentException">The Parameters require at least one value </exception>
        public void ExecuteRemoveRemoteEventReceiverPerWorkflow(ServiceInstance Service)
        {
            if (Service == null)
            {
                throw new ArgumentNullException(nameof(Service));
            }

            // A missing WorkflowName becomes an empty string, so it fails the check below the same
            // way an empty value does.
            string WorkflowName = Service.ServiceObjects[0].Properties["WorkflowName"].Value != null ? Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString() : string.Empty;
             
            if (string.IsNullOrEmpty(WorkflowName))
            {
                throw new ArgumentException(string.Format(CultureInfo.InstalledUICulture, "{0} {1}", Properties.Resources.ParametersRequireAtLeastOneValue, "workflowName"));
            }

            // The manager is built from the host server connection string and disposed when the
            // block ends, after the removal or the deletion.
            using (SourceCode.SharePoint15.WorkflowIntegration.WorkflowIntegrationManager workflowIntegrationManager = new SourceCode.SharePoint15.WorkflowIntegration.WorkflowIntegrationManager(_hostServerConnectionString))
            {
                var integrationWorkflowSetting = workflowIntegrationManager.GetWorkflowData(WorkflowName);

                // If the manager finds no setting for the name, the method returns without
                // changing anything.
                if (integrationWorkflowSetting != null)
                {
                    // The designer database decides the branch. While the process still exists,
                    // only the event receiver is detached and the setting is kept.
                    if (CheckIfProcessDefinitionExists(WorkflowName))
                    {

                        // The receiver is removed using the stored setting's ids, site URL and
                        // list id, with an empty event id list. The status is then set back to
                        // saved.
                        workflowIntegrationManager.RemoveWorkFlowEventReceiver(integrationWorkflowSetting.Id, integrationWorkflowSetting.SettingId, new List<int>(), integrationWorkflowSetting.SiteURL, integrationWorkflowSetting.ListId);
                        this.UpdateSharePointWorkFlowStatusToSaved(WorkflowName);
                    }
                    else
                    {
                        // When the process no longer exists, the whole workflow setting is deleted
                        // by name, with Guid.Empty as its id and the stored site URL and list id.
                        this.ExecuteWorkflowDeleteInternal(Guid.Empty, WorkflowName, true, integrationWorkflowSetting.SiteURL, integrationWorkflowSetting.ListId.ToString(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the designer database knows a process with this name. It returns true as
        /// soon as the procedure yields any row and false when it yields none.
        /// </summary>
        private bool CheckIfProcessDefinitionExists(string workflowName)
        {
            using (SqlConnection connection = GetDesignerOpenConnection())
            {
                using (SqlCommand command = new SqlCommand("[Designer].[ProcessCheckIfProcessExists]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@ProcessName", workflowName);
                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the arguments for UpdateSharePointIntegrationWorkflowSetting from the service
        /// properties. Only Id is optional, and it stays null when missing or whitespace.
        /// </summary>
        internal DataTable ExecuteWokflowCreate(ServiceInstance Service)
        {
            Guid? id = null;
            Guid settingId = Guid.Empty;
            string workflowName = null;
            string siteURL = null;
            string status = null;
            string startType = null;
            bool? documentLibrary = null;
            Guid? listId = null;


            // The null-conditional chain lets a missing Id property value count as absent instead
            // of throwing.
            if (!string.IsNullOrWhiteSpace(Service.ServiceObjects[0]?.Properties["Id"]?.Value?.ToString()))
            {
                id = new Guid(Service.ServiceObjects[0].Properties["Id"].Value.ToString());
            }

            // SettingId, ListId, WorkflowName, SiteURL, Status, StartType and DocumentLibrary are
            // required. A null value throws from ToString, and malformed GUID or Boolean text
            // throws FormatException.
            settingId = new Guid(Service.ServiceObjects[0].Properties["SettingId"].Value.ToString());
            listId = Guid.Parse(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());

            workflowName = Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString();
            siteURL = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            status = Service.ServiceObjects[0].Properties["Status"].Value.ToString();
            startType = Service.ServiceObjects[0].Properties["StartType"].Value.ToString();
            // DocumentLibrary has to be Boolean text, for example "True", or bool.Parse throws.
            documentLibrary = bool.Parse(Service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString());


            // A missing SmartObjectName is passed as null, while a missing EditFormURL or Folio is
            // passed as an empty string.
            return UpdateSharePointIntegrationWorkflowSetting(settingId, workflowName, id, siteURL, status, startType, listId, Service.ServiceObjects[0].Properties["SmartObjectName"].Value != null ? Service.ServiceObjects[0].Properties["SmartObjectName"].Value.ToString() : null, documentLibrary, Service.ServiceObjects[0].Properties["EditFormURL"].Value != null ? Service.ServiceObjects[0].Properties["EditFormURL"].Value.ToString() : string.Empty, Service.ServiceObjects[0].Properties["Folio"].Value != null ? Service.ServiceObjects[0].Properties["Folio"].Value.ToString() : string.Empty);
        }
    }
}
