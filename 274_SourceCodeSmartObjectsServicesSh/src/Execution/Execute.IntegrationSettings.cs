/*
 * Reads SharePoint integration settings, build history and list form URLs and turns them into
 * DataTables, drawing on a stored procedure, SharePoint REST calls and management SmartObject
 * reads. The two settings readers call the same procedure with the same optional filters. One
 * keeps only the first result row and adds a fixed Office365 column; the other keeps every row and
 * adds SubscriptionId. Each database method gets its own connection from GetOpenConnection and
 * disposes it in a finally block. The SharePoint-facing methods build a SiteUrlManager from the
 * site URL and use its instance URL to get an auth token or to name a management SmartObject.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Categories.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.REST;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Constructors and SharePoint integration specific methods

        /// <summary>
        /// Get SharePoint integration setting based on different parameters
        /// </summary>
        private DataTable GetSharePointIntegrationSettingWithoutId(System.String siteURL = null,
            System.Guid? listId = null,
            System.String listDisplayName = null,
            System.Boolean? createStartForm = null,
            System.String startFormURL = null,
            System.Boolean? createEditForm = null,
            System.String editFormURL = null,
            System.Boolean? createDisplayForm = null,
            System.String displayFormURL = null,
            System.Boolean? createSmartObjects = null,
            System.Boolean? createForms = null,
            System.Boolean? createWorkflows = null,
            System.Boolean? formSubmitted = null,
            System.Guid? formForSubmit = null,
            System.Boolean? eventOccured = null,
            System.Boolean? manual = null,
            System.String smartObjectName = null,
            System.Int32? categoryId = null,
            System.Boolean? office365 = null,
            System.Boolean? documentLibrary = null,
            System.Int32? formResetVersion = null,
            String defaultFormName = null)
        {
            // Returns a table with the full settings schema and at most one row, built from the
            // first row the procedure returns. The command, reader and table are declared outside
            // the try so the finally block can reach them.
            SqlConnection currentConnection = null; //local SQL connection hold
            SqlCommand currentCommand = null; //local SQL Command hold
            SqlDataReader resultDataReader = null; //local SQL reader hold
            DataTable resultTable = new DataTable("resultTable"); //local result
            DataRow sharePointIntegrationSettingRow = null;

            try
            {
                // The connection is owned by this call. The finally block disposes it on every
                // path, including when one of the parses below throws.
                currentConnection = this.GetOpenConnection();

                using (currentCommand = new SqlCommand("[Integration].[ProcessListSharePointSetting]", currentConnection))
                {
                    currentCommand.CommandType = CommandType.StoredProcedure;
                    currentCommand.Parameters.Clear();
                    // @Id is always sent as null, so it never narrows the lookup. A null argument,
                    // including an empty nullable, boxes to a null parameter value. SqlClient
                    // sends that as the procedure's default rather than as SQL NULL, so an omitted
                    // filter falls back to the procedure's own default.
                    currentCommand.Parameters.AddWithValue("@Id", null);
                    currentCommand.Parameters.AddWithValue("@SiteURL", siteURL);
                    currentCommand.Parameters.AddWithValue("@ListId", listId);
                    currentCommand.Parameters.AddWithValue("@ListDisplayName", listDisplayName);
                    currentCommand.Parameters.AddWithValue("@CreateStartForm", createStartForm);
                    currentCommand.Parameters.AddWithValue("@StartFormURL", startFormURL);
                    currentCommand.Parameters.AddWithValue("@CreateEditForm", createEditForm);
                    currentCommand.Parameters.AddWithValue("@EditFormURL", editFormURL);
                    currentCommand.Parameters.AddWithValue("@CreateDisplayForm", createDisplayForm);
                    currentCommand.Parameters.AddWithValue("@DisplayFormURL", displayFormURL);
                    currentCommand.Parameters.AddWithValue("@CreateSmartObjects", createSmartObjects);
                    currentCommand.Parameters.AddWithValue("@CreateForms", createForms);
                    currentCommand.Parameters.AddWithValue("@CreateWorkflows", createWorkflows);
                    currentCommand.Parameters.AddWithValue("@FormSubmitted", formSubmitted);
                    currentCommand.Parameters.AddWithValue("@FormForSubmit", formForSubmit);
                    currentCommand.Parameters.AddWithValue("@EventOccured", eventOccured);
                    currentCommand.Parameters.AddWithValue("@Manual", manual);
                    currentCommand.Parameters.AddWithValue("@SmartObjectName", smartObjectName);
                    currentCommand.Parameters.AddWithValue("@CategoryId", categoryId);
                    // The office365 argument has no matching parameter, so only the filters listed
                    // here reach the procedure.
                    currentCommand.Parameters.AddWithValue("@DocumentLibrary", documentLibrary);
                    currentCommand.Parameters.AddWithValue("@FormResetVersion", formResetVersion);
                    currentCommand.Parameters.AddWithValue("@DefaultFormName", defaultFormName);

                    // The reader is consumed inside the using block, before the command is
                    // disposed and before the finally block closes the connection.
                    resultDataReader = currentCommand.ExecuteReader();

                    // The invariant locale keeps the table's sorting and string comparison
                    // independent of the server's culture.
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("Id", typeof(Guid));
                    resultTable.Columns.Add("SiteURL", typeof(String));
                    resultTable.Columns.Add("ListId", typeof(Guid));
                    resultTable.Columns.Add("ListDisplayName", typeof(String));
                    resultTable.Columns.Add("CreateStartForm", typeof(bool));
                    resultTable.Columns.Add("StartFormURL", typeof(String));
                    resultTable.Columns.Add("CreateEditForm", typeof(bool));
                    resultTable.Columns.Add("EditFormURL", typeof(String));
                    resultTable.Columns.Add("CreateDisplayForm", typeof(bool));
                    resultTable.Columns.Add("DisplayFormURL", typeof(String));
                    resultTable.Columns.Add("CreateSmartObjects", typeof(bool));
                    resultTable.Columns.Add("CreateForms", typeof(bool));
                    resultTable.Columns.Add("CreateWorkflows", typeof(bool));
                    resultTable.Columns.Add("FormSubmitted", typeof(bool));
                    resultTable.Columns.Add("FormForSubmit", typeof(Guid));
                    resultTable.Columns.Add("EventOccured", typeof(bool));
                    resultTable.Columns.Add("Manual", typeof(bool));
                    resultTable.Columns.Add("SmartObjectName", typeof(string));
                    resultTable.Columns.Add("CategoryId", typeof(int));
                    resultTable.Columns.Add("Office365", typeof(bool));
                    resultTable.Columns.Add("DocumentLibrary", typeof(bool));
                    resultTable.Columns.Add("FormResetVersion", typeof(int));
                    resultTable.Columns.Add("DefaultFormName", typeof(string));

                    resultTable.AcceptChanges();

                    // Only the first row is read. If the procedure returns no rows, the caller
                    // gets an empty table that still has all 23 columns.
                    if (resultDataReader.Read())
                    {
                        // A new row starts with every column set to DBNull. The Id is converted
                        // unconditionally, so a NULL Id gives an empty string and new Guid throws
                        // a FormatException.
                        sharePointIntegrationSettingRow = resultTable.NewRow();

                        //Important to keep a static ID column
                        sharePointIntegrationSettingRow["Id"] = new Guid(resultDataReader["Id"].ToString());

                        // DBNull.ToString() returns an empty string. This test therefore skips
                        // both SQL NULL and empty text and leaves the column as DBNull. The same
                        // pattern guards every optional column below.
                        if (!string.IsNullOrEmpty(resultDataReader["SiteURL"].ToString()))
                        {
                            sharePointIntegrationSettingRow["SiteURL"] = resultDataReader["SiteURL"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["ListId"].ToString()))
                        {
                            sharePointIntegrationSettingRow["ListId"] = new Guid(resultDataReader["ListId"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["ListDisplayName"].ToString()))
                        {
                            sharePointIntegrationSettingRow["ListDisplayName"] = resultDataReader["ListDisplayName"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateStartForm"].ToString()))
                        {
                            // A bit column comes back as a Boolean whose ToString is "True" or
                            // "False", and bool.Parse turns that back into a bool. For example, a
                            // stored 1 reads as True, becomes "True" and then true.
                            sharePointIntegrationSettingRow["CreateStartForm"] = bool.Parse(resultDataReader["CreateStartForm"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["StartFormURL"].ToString()))
                        {
                            sharePointIntegrationSettingRow["StartFormURL"] = resultDataReader["StartFormURL"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateEditForm"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateEditForm"] = bool.Parse(resultDataReader["CreateEditForm"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["EditFormURL"].ToString()))
                        {
                            sharePointIntegrationSettingRow["EditFormURL"] = resultDataReader["EditFormURL"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateDisplayForm"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateDisplayForm"] = bool.Parse(resultDataReader["CreateDisplayForm"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["DisplayFormURL"].ToString()))
                        {
                            sharePointIntegrationSettingRow["DisplayFormURL"] = resultDataReader["DisplayFormURL"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateSmartObjects"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateSmartObjects"] = bool.Parse(resultDataReader["CreateSmartObjects"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateForms"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateForms"] = bool.Parse(resultDataReader["CreateForms"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateWorkflows"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateWorkflows"] = bool.Parse(resultDataReader["CreateWorkflows"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["FormSubmitted"].ToString()))
                        {
                            sharePointIntegrationSettingRow["FormSubmitted"] = bool.Parse(resultDataReader["FormSubmitted"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["FormForSubmit"].ToString()))
                        {
                            sharePointIntegrationSettingRow["FormForSubmit"] = new Guid(resultDataReader["FormForSubmit"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["EventOccured"].ToString()))
                        {
                            sharePointIntegrationSettingRow["EventOccured"] = bool.Parse(resultDataReader["EventOccured"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["Manual"].ToString()))
                        {
                            sharePointIntegrationSettingRow["Manual"] = bool.Parse(resultDataReader["Manual"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["SmartObjectName"].ToString()))
                        {
                            sharePointIntegrationSettingRow["SmartObjectName"] = resultDataReader["SmartObjectName"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CategoryId"].ToString()))
                        {
                            // CategoryId is stored as the raw reader value, and the DataRow
                            // converts it to the column's int type.
                            sharePointIntegrationSettingRow["CategoryId"] = resultDataReader["CategoryId"];
                        }

                        // Office365 is set to false for every row, whatever the office365 argument
                        // is; the reader's result is never consulted for it.
                        sharePointIntegrationSettingRow["Office365"] = false;

                        if (!string.IsNullOrEmpty(resultDataReader["DocumentLibrary"].ToString()))
                        {
                            sharePointIntegrationSettingRow["DocumentLibrary"] = bool.Parse(resultDataReader["DocumentLibrary"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["FormResetVersion"].ToString()))
                        {
                            // FormResetVersion is parsed from its text form. A stored 3 becomes
                            // "3" and then the int 3.
                            sharePointIntegrationSettingRow["FormResetVersion"] = Int32.Parse(resultDataReader["FormResetVersion"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["DefaultFormName"].ToString()))
                        {
                            sharePointIntegrationSettingRow["DefaultFormName"] = resultDataReader["DefaultFormName"].ToString();
                        }

                        resultTable.Rows.Add(sharePointIntegrationSettingRow);
                    }
                }

                // The return value is taken before the finally block runs, so nulling resultTable
                // there does not affect what the caller receives.
                return resultTable;
            }
            finally
            {
                if (currentConnection != null)
                {
                    currentConnection.Dispose();
                }
                // Clearing these locals only resets this method's own variables. Only the
                // connection is actually disposed.
                currentCommand = null;
                resultDataReader = null;
                resultTable = null;
                sharePointIntegrationSettingRow = null;
            }
        }

        /// <summary>
        /// Get SharePoint integration setting based on different parameters
        /// </summary>
        private DataTable GetSharePointIntegrationSettings(System.String siteURL = null,
            System.Guid? listId = null,
            System.String listDisplayName = null,
            System.Boolean? createStartForm = null,
            System.String startFormURL = null,
            System.Boolean? createEditForm = null,
            System.String editFormURL = null,
            System.Boolean? createDisplayForm = null,
            System.String displayFormURL = null,
            System.Boolean? createSmartObjects = null,
            System.Boolean? createForms = null,
            System.Boolean? createWorkflows = null,
            System.Boolean? formSubmitted = null,
            System.Guid? formForSubmit = null,
            System.Boolean? eventOccured = null,
            System.Boolean? manual = null,
            System.String smartObjectName = null,
            System.Int32? categoryId = null,
            System.Boolean? office365 = null,
            System.Boolean? documentLibrary = null,
            System.Int32? formResetVersion = null,
            String defaultFormName = null)
        {
            // Calls the same procedure with the same filters as the single-row variant, but copies
            // every result row. Its schema has no Office365 column and adds SubscriptionId.
            DataTable resultTable; //local result
            SqlConnection currentConnection = null; //local SQL connection hold

            try
            {
                SqlCommand currentCommand = null; //local SQL Command hold
                SqlDataReader resultDataReader = null; //local SQL reader hold
                // The connection is opened inside the try, so a failure to open leaves
                // currentConnection null and the finally block skips disposal.
                currentConnection = this.GetOpenConnection();

                using (currentCommand = new SqlCommand("[Integration].[ProcessListSharePointSetting]", currentConnection))
                {
                    currentCommand.CommandType = CommandType.StoredProcedure;
                    currentCommand.Parameters.Clear();

                    // As in the single-row variant, @Id is null and null-valued filters fall back
                    // to the procedure's defaults; office365 is not sent.
                    currentCommand.Parameters.AddWithValue("@Id", null);
                    currentCommand.Parameters.AddWithValue("@SiteURL", siteURL);
                    currentCommand.Parameters.AddWithValue("@ListId", listId);
                    currentCommand.Parameters.AddWithValue("@ListDisplayName", listDisplayName);
                    currentCommand.Parameters.AddWithValue("@CreateStartForm", createStartForm);
                    currentCommand.Parameters.AddWithValue("@StartFormURL", startFormURL);
                    currentCommand.Parameters.AddWithValue("@CreateEditForm", createEditForm);
                    currentCommand.Parameters.AddWithValue("@EditFormURL", editFormURL);
                    currentCommand.Parameters.AddWithValue("@CreateDisplayForm", createDisplayForm);
                    currentCommand.Parameters.AddWithValue("@DisplayFormURL", displayFormURL);
                    currentCommand.Parameters.AddWithValue("@CreateSmartObjects", createSmartObjects);
                    currentCommand.Parameters.AddWithValue("@CreateForms", createForms);
                    currentCommand.Parameters.AddWithValue("@CreateWorkflows", createWorkflows);
                    currentCommand.Parameters.AddWithValue("@FormSubmitted", formSubmitted);
                    currentCommand.Parameters.AddWithValue("@FormForSubmit", formForSubmit);
                    currentCommand.Parameters.AddWithValue("@EventOccured", eventOccured);
                    currentCommand.Parameters.AddWithValue("@Manual", manual);
                    currentCommand.Parameters.AddWithValue("@SmartObjectName", smartObjectName);
                    currentCommand.Parameters.AddWithValue("@CategoryId", categoryId);
                    currentCommand.Parameters.AddWithValue("@DocumentLibrary", documentLibrary);
                    currentCommand.Parameters.AddWithValue("@FormResetVersion", formResetVersion);
                    currentCommand.Parameters.AddWithValue("@DefaultFormName", defaultFormName);

                    resultDataReader = currentCommand.ExecuteReader();

                    // The table is created only after ExecuteReader succeeds, so a procedure error
                    // throws before any schema exists.
                    resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("Id", typeof(Guid));
                    resultTable.Columns.Add("SiteURL", typeof(String));
                    resultTable.Columns.Add("ListId", typeof(Guid));
                    resultTable.Columns.Add("ListDisplayName", typeof(String));
                    resultTable.Columns.Add("CreateStartForm", typeof(bool));
                    resultTable.Columns.Add("StartFormURL", typeof(String));
                    resultTable.Columns.Add("CreateEditForm", typeof(bool));
                    resultTable.Columns.Add("EditFormURL", typeof(String));
                    resultTable.Columns.Add("CreateDisplayForm", typeof(bool));
                    resultTable.Columns.Add("DisplayFormURL", typeof(String));
                    resultTable.Columns.Add("CreateSmartObjects", typeof(bool));
                    resultTable.Columns.Add("CreateForms", typeof(bool));
                    resultTable.Columns.Add("CreateWorkflows", typeof(bool));
                    resultTable.Columns.Add("FormSubmitted", typeof(bool));
                    resultTable.Columns.Add("FormForSubmit", typeof(Guid));
                    resultTable.Columns.Add("EventOccured", typeof(bool));
                    resultTable.Columns.Add("Manual", typeof(bool));
                    resultTable.Columns.Add("SmartObjectName", typeof(string));
                    resultTable.Columns.Add("CategoryId", typeof(int));
                    resultTable.Columns.Add("DocumentLibrary", typeof(bool));
                    resultTable.Columns.Add("FormResetVersion", typeof(int));
                    resultTable.Columns.Add("DefaultFormName", typeof(string));
                    // SubscriptionId is the last column, and it is absent from the single-row
                    // variant's table.
                    resultTable.Columns.Add("SubscriptionId", typeof(Guid));
                    resultTable.AcceptChanges();

                    // Every row is copied, so the row count matches the number of settings the
                    // procedure returned for these filters.
                    while (resultDataReader.Read())
                    {
                        var sharePointIntegrationSettingRow = resultTable.NewRow();

                        //Important to keep a static ID column
                        sharePointIntegrationSettingRow["Id"] = new Guid(resultDataReader["Id"].ToString());
                        // SiteURL is copied without a null test, so a SQL NULL becomes an empty
                        // string rather than DBNull. The same holds for StartFormURL, EditFormURL
                        // and DisplayFormURL below.
                        sharePointIntegrationSettingRow["SiteURL"] = resultDataReader["SiteURL"].ToString();

                        if (!string.IsNullOrEmpty(resultDataReader["ListId"].ToString()))
                        {
                            sharePointIntegrationSettingRow["ListId"] = new Guid(resultDataReader["ListId"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["ListDisplayName"].ToString()))
                        {
                            sharePointIntegrationSettingRow["ListDisplayName"] = resultDataReader["ListDisplayName"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateStartForm"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateStartForm"] = bool.Parse(resultDataReader["CreateStartForm"].ToString());
                        }
                        // Copied unconditionally, so an empty string rather than DBNull stands for
                        // a missing URL.
                        sharePointIntegrationSettingRow["StartFormURL"] = resultDataReader["StartFormURL"].ToString();

                        if (!string.IsNullOrEmpty(resultDataReader["CreateEditForm"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateEditForm"] = bool.Parse(resultDataReader["CreateEditForm"].ToString());
                        }
                        // Copied unconditionally, like StartFormURL.
                        sharePointIntegrationSettingRow["EditFormURL"] = resultDataReader["EditFormURL"].ToString();

                        if (!string.IsNullOrEmpty(resultDataReader["CreateDisplayForm"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateDisplayForm"] = bool.Parse(resultDataReader["CreateDisplayForm"].ToString());
                        }
                        // Copied unconditionally, like the other two form URLs.
                        sharePointIntegrationSettingRow["DisplayFormURL"] = resultDataReader["DisplayFormURL"].ToString();

                        if (!string.IsNullOrEmpty(resultDataReader["CreateSmartObjects"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateSmartObjects"] = bool.Parse(resultDataReader["CreateSmartObjects"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateForms"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateForms"] = bool.Parse(resultDataReader["CreateForms"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CreateWorkflows"].ToString()))
                        {
                            sharePointIntegrationSettingRow["CreateWorkflows"] = bool.Parse(resultDataReader["CreateWorkflows"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["FormSubmitted"].ToString()))
                        {
                            sharePointIntegrationSettingRow["FormSubmitted"] = bool.Parse(resultDataReader["FormSubmitted"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["FormForSubmit"].ToString()))
                        {
                            sharePointIntegrationSettingRow["FormForSubmit"] = new Guid(resultDataReader["FormForSubmit"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["EventOccured"].ToString()))
                        {
                            sharePointIntegrationSettingRow["EventOccured"] = bool.Parse(resultDataReader["EventOccured"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["Manual"].ToString()))
                        {
                            sharePointIntegrationSettingRow["Manual"] = bool.Parse(resultDataReader["Manual"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["SmartObjectName"].ToString()))
                        {
                            sharePointIntegrationSettingRow["SmartObjectName"] = resultDataReader["SmartObjectName"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["CategoryId"].ToString()))
                        {
                            // CategoryId is stored as the raw reader object, and the int column
                            // converts it.
                            sharePointIntegrationSettingRow["CategoryId"] = resultDataReader["CategoryId"];
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["DocumentLibrary"].ToString()))
                        {
                            sharePointIntegrationSettingRow["DocumentLibrary"] = bool.Parse(resultDataReader["DocumentLibrary"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["FormResetVersion"].ToString()))
                        {
                            sharePointIntegrationSettingRow["FormResetVersion"] = Int32.Parse(resultDataReader["FormResetVersion"].ToString());
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["DefaultFormName"].ToString()))
                        {
                            sharePointIntegrationSettingRow["DefaultFormName"] = resultDataReader["DefaultFormName"].ToString();
                        }

                        if (!string.IsNullOrEmpty(resultDataReader["SubscriptionId"].ToString()))
                        {
                            // SubscriptionId is assigned as its string form into the Guid-typed
                            // column. When it is NULL, the column stays DBNull.
                            sharePointIntegrationSettingRow["SubscriptionId"] = resultDataReader["SubscriptionId"].ToString();
                        }

                        resultTable.Rows.Add(sharePointIntegrationSettingRow);
                    }
                }

                // The return value is fixed before the finally block clears resultTable, so the
                // caller still gets the filled table.
                return resultTable;
            }
            finally
            {
                resultTable = null;
                if (currentConnection != null)
                {
                    currentConnection.Dispose();
                }
            }
        }

        #endregion Constructors and SharePoint integration specific methods

        /// <summary>
        /// Get Build and update history
        /// </summary>
        public DataTable GetBuildAndUpdateHistory(ServiceInstance Service)
        {
            // The service instance is not used; the call is passed to the parameterless overload.
            return GetBuildAndUpdateHistory();
        }

        /// <summary>
        /// Get Build and update history
        /// </summary>
        public DataTable GetBuildAndUpdateHistory()
        {
            // The connection is declared outside the try so the finally block can dispose it even
            // when ExecuteReader throws.
            SqlConnection currentConnection = null;

            try
            {
                SqlDataReader resultDataReader = null;

                currentConnection = this.GetOpenConnection();

                using (SqlCommand currentCommand = new SqlCommand("[Integration].[GetBuildAndUpdateHistory]", currentConnection))
                {
                    currentCommand.CommandType = CommandType.StoredProcedure;
                    currentCommand.Parameters.Clear();

                    // The procedure takes no parameters, so the Clear call above leaves the
                    // command with none.
                    resultDataReader = currentCommand.ExecuteReader();

                    DataTable resultTable = new DataTable("resultTable");
                    resultTable.Locale = CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("ProductVersion", typeof(String));
                    resultTable.Columns.Add("BuildNumber", typeof(String));
                    resultTable.Columns.Add("UpdateVersion", typeof(String));
                    resultTable.AcceptChanges();

                    // One output row is added per result row. ToString turns SQL NULLs into empty
                    // strings, so none of the three columns is ever DBNull.
                    while (resultDataReader.Read())
                    {
                        var buildHistoryRow =
                            resultTable.NewRow();

                        buildHistoryRow["ProductVersion"] = resultDataReader["ProductVersion"].ToString();
                        buildHistoryRow["BuildNumber"] = resultDataReader["BuildNumber"].ToString();
                        buildHistoryRow["UpdateVersion"] = resultDataReader["UpdateVersion"].ToString();
                        resultTable.Rows.Add(buildHistoryRow);
                    }

                    // The table is returned from inside the using block, which disposes the
                    // command first. The finally block then disposes the connection.
                    return resultTable;
                }

            }
            finally
            {
                if (currentConnection != null)
                {
                    currentConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes ListId, SiteURL and ContentTypeID from the first service object only and passes
        /// their text forms to the string overload.
        /// </summary>
        public DataTable CheckIsListFormsUrlLegacy(ServiceInstance Service)
        {
            var ret = CheckIsListFormsUrlLegacy(Service.ServiceObjects[0].Properties["ListId"].Value.ToString(),
                Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString(),
                Service.ServiceObjects[0].Properties["ContentTypeID"].Value.ToString());
            return ret;
        }

        /// <summary>
        /// Returns a one-row table. IsListFormsURLLegacy is true when none of the content type's
        /// three form client-side component settings holds a k2url value.
        /// </summary>
        public DataTable CheckIsListFormsUrlLegacy(string listId, string siteURL, string contentTypeId)
        {
            // SiteUrlManager derives the instance site URL, which is used below to get the auth
            // token.
            var siteUrlManager = new SiteUrlManager(siteURL);
            // The $select asks SharePoint for only the three form properties. The list id and
            // content type id are inserted into the URL exactly as given.
            string endpointUrl = $"{siteURL}/_api/Web/lists/getbyid('{listId}')/ContentTypes('{contentTypeId}')?$select=NewFormClientSideComponentProperties,EditFormClientSideComponentProperties,DisplayFormClientSideComponentProperties";
            var webRequest = new WebRequestProvider(120000);
            // The token is requested for the instance site URL, not for the full siteURL used in
            // the endpoint.
            var oauthToken = _dataService.GetAuthToken(siteUrlManager.InstanceSiteUrl);
            var httpWebRequest = webRequest.CreateRequest(endpointUrl, HTTPMethodType.GET.ToString(), oauthToken, null);
            // The parsed response is passed to GetK2Url, which expects the properties under a
            // top-level "d" object.
            JObject jsonResponse = webRequest.GetResponse(httpWebRequest);
            System.Data.DataTable resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add("IsListFormsURLLegacy", typeof(bool));
            DataRow resultRow = resultTable.NewRow();

            // The flag is true only when all three forms lack a k2url. For example, if only the
            // new form has a k2url and the edit and display forms are empty, the result is false.
            if (string.IsNullOrWhiteSpace(GetK2Url(jsonResponse, "NewFormClientSideComponentProperties")) &&
                string.IsNullOrWhiteSpace(GetK2Url(jsonResponse, "EditFormClientSideComponentProperties")) &&
                string.IsNullOrWhiteSpace(GetK2Url(jsonResponse, "DisplayFormClientSideComponentProperties")))
            {
                resultRow["IsListFormsURLLegacy"] = true;
            }
            else
            {
                resultRow["IsListFormsURLLegacy"] = false;
            }

            resultTable.Rows.Add(resultRow);
            return resultTable;
        }

        /// <summary>
        /// Each of the content type's form properties is a string that itself contains JSON. This
        /// method reads that string and returns the "k2url" value inside it.
        /// </summary>
        private string GetK2Url(JObject jsonObject, string propertyName)
        {
            // The null-conditional operator returns null when the property is absent from "d". A
            // JSON null value also yields a null string, so both cases end in the empty-string
            // return.
            string clientSidePropertyJson = jsonObject["d"][propertyName]?.Value<string>();
            if(!string.IsNullOrEmpty(clientSidePropertyJson))
            {
                // The inner JSON text is parsed separately. For a property string of
                // {"k2url":"x"}, the result is "x".
                var clientSideProperty = JsonConvert.DeserializeObject<JObject>(clientSidePropertyJson)["k2url"].Value<string>();
                return clientSideProperty;
            }
            // Any missing or empty property becomes an empty string, which the caller's whitespace
            // test treats as having no k2url.
            return string.Empty;
        }

        /// <summary>
        /// Returns one row holding the list's new, edit and display form URLs, whether the content
        /// type is the list's default, and a flag for the client-side form setting. A non-empty
        /// isSpfxUpdate overrides the feature check for that flag.
        /// </summary>
        private DataTable GetSharePointListFormsUrl(string siteUrl, Guid listId, string contentTypeId, string contentTypeName, string isSpfxUpdate = null)
        {
            SiteUrlManager siteUrlManager = null;
            SmartPropertyCollection smartObject = null;
            DataTable resultTable = new DataTable("resultTable");
            DataRow sharePointListFormsUrlRow = null;
            // The configuration manager is obtained before the try, so a failure here throws
            // before the table is built.
            IConfigurationManager configMgr = _serverMarshalling.GetConfigurationManagerContext();
            bool isOffice365 = false;
            try
            {
                siteUrlManager = new SiteUrlManager(siteUrl);
                resultTable.Locale = CultureInfo.InvariantCulture;
                // These three columns have no type argument and so default to string.
                resultTable.Columns.Add("K2_Int_NewFormUrl");
                resultTable.Columns.Add("K2_Int_EditFormUrl");
                resultTable.Columns.Add("K2_Int_DisplayFormUrl");
                resultTable.Columns.Add("ListIsDefaultContentType", typeof(string));
                resultTable.Columns.Add("K2_Int_FormSettingsIsSpfx", typeof(bool));
                sharePointListFormsUrlRow = resultTable.NewRow();
                // The management SmartObject's name is derived from the instance site URL. The
                // sub-site relative URL, list id and content type id and name identify the list
                // and content type inside that site.
                smartObject = this.ExecuteSmartObjectReadMethod(
                    ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.GetListFormsUrl),
                    "GetListFormsUrl",
                    new Dictionary<string, string>() {
                        { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl },
                        { "ListId", listId.ToString() },
                        { "ListContentTypeId", contentTypeId },
                        { "ListContentTypeName", contentTypeName }
                    },
                    false);

                // With no override, the flag is true only when the SPOnlineModernForms feature is
                // on and IsOffice365 reports true for the site. IsOffice365 is not called when the
                // feature is off.
                if(string.IsNullOrEmpty(isSpfxUpdate))
                {
                    if (configMgr.GetFeatureStatus("SPOnlineModernForms"))
                    {
                        if (IsOffice365(siteUrl))
                        {
                            isOffice365 = true;
                        }
                    }
                }
                else
                {
                    // Boolean.Parse accepts "true" or "false" in any letter case. Other text
                    // throws a FormatException. For example, "False" gives false even when the
                    // feature is on.
                    isOffice365 = Boolean.Parse(isSpfxUpdate);
                }


                // The SmartObject read above runs before the flag logic, so a failed read throws
                // before any of these copies happen.
                sharePointListFormsUrlRow["K2_Int_NewFormUrl"] = smartObject["K2_Int_NewFormUrl"].Value;
                sharePointListFormsUrlRow["K2_Int_EditFormUrl"] = smartObject["K2_Int_EditFormUrl"].Value;
                sharePointListFormsUrlRow["K2_Int_DisplayFormUrl"] = smartObject["K2_Int_DisplayFormUrl"].Value;
                sharePointListFormsUrlRow["ListIsDefaultContentType"] = smartObject["ListIsDefaultContentType"].Value;
                sharePointListFormsUrlRow["K2_Int_FormSettingsIsSpfx"] = isOffice365;

                resultTable.Rows.Add(sharePointListFormsUrlRow);

                return resultTable;
            }
            finally
            {
                // Nulling these locals does not change the table already returned to the caller.
                siteUrlManager = null;
                smartObject = null;
                resultTable = null;
                sharePointListFormsUrlRow = null;
            }
        }

        /// <summary>
        /// Looks up the list's title and its parent web's title, then passes the list title and
        /// "parent web title + space + list title" to the string overload. A list "Tasks" in a web
        /// "Team" gives "Tasks" and "Team Tasks".
        /// </summary>
        private string GenerateWorkflowName(Guid listId, string siteUrl)
        {
            var siteUrlManager = new SiteUrlManager(siteUrl);

            // The properties are requested as a semicolon-separated selection. The returned
            // SpecifiedReturnProperties text is JSON, and it is parsed with the same two property
            // paths so the dictionary keys match the indexers below.
            var parsedPropertyCollection = ParseSharePointListPropertCollection(ExecuteSmartObjectReadMethod(
                ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Lists),
                "GetListWithSpecifiedProperties",
                new Dictionary<string, string>() {
                    { "SpecifiedPropertiesByIdOrTitle","Id" },
                    { "SpecifiedPropertiesByIdOrTitleValue", listId.ToString() },
                    { "SpecifiedProperties", "Title;ParentWeb/Title"},
                    { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl }
                },
                true)["SpecifiedReturnProperties"].Value, new string[] { "Title", "ParentWeb/Title" });

            // The space is always inserted between the two titles, even when one of them is empty.
            return GenerateWorkflowName(parsedPropertyCollection["Title"], parsedPropertyCollection["ParentWeb/Title"] + " " + parsedPropertyCollection["Title"]);
        }


        /// <summary>
        /// Parses JSON text and maps each requested property path to its string value found under
        /// the top-level "d" object. The result is keyed by the path exactly as requested. A
        /// repeated path makes Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static Dictionary<string, string> ParseSharePointListPropertCollection(string jObjectString, string[] propertyCollection)
        {
            var json = JObject.Parse(jObjectString);
            var returnValue = new Dictionary<string, string>();
            foreach (string propertyName in propertyCollection)
            {
                // A slash means a nested property, and only the first two segments are used.
                // "ParentWeb/Title" reads d.ParentWeb.Title and is stored under the key
                // "ParentWeb/Title".
                if (propertyName.Contains('/'))
                {
                    var propertySplit = propertyName.Split('/');
                    returnValue.Add(propertyName, json["d"][propertySplit[0]][propertySplit[1]].Value<string>());
                }
                else
                {
                    // A plain name such as "Title" reads d.Title directly.
                    returnValue.Add(propertyName, json["d"][propertyName].Value<string>());
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the same pair of names as the list-id overload, but takes the titles from an
        /// already-loaded list and its parent web.
        /// </summary>
        private string GenerateWorkflowName(SourceCode.SmartObjects.Services.SharePoint15.Common.Models.K2List list)
        {
            return GenerateWorkflowName(list.GetProperty<string>("Title"), list.ParentWeb.GetProperty<string>("Title") + " " + list.GetProperty<string>("Title"));
        }

    }
}
