/*
 * Backs the SharePoint integration service's SmartObject methods for workflow events, form submit
 * type lookups, list webhook details and general settings. Most methods read inputs from the first
 * service object's properties, turn them into typed arguments and call a stored procedure in the
 * Integration schema. That call runs on a connection from GetOpenConnection, which a finally block
 * disposes whether the call succeeds or throws. Read methods copy reader rows into a new
 * invariant-locale DataTable with a fixed column set: Load-style methods keep at most the first
 * row, list-style ones keep every row. Webhook updates go through a Dac built from
 * _sqlConnectionString, and process field deletion and list name lookup go through SmartObjects
 * instead of SQL.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IdentityModel.Tokens;
    using System.Linq;
    using SourceCode.Data;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
    using SourceCode.SmartObjects.Services.SharePoint.Helper;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Types;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions;
    using Services.SharePoint.Integration.Extensions.BaseAPIConnection;

    #region Execute

    /// <summary>
    /// The Execute Class for the SharePoint Service.
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// This method deletes a CALRELIO process field with the given id in the CALRELIO database.
        /// </summary>
        /// <param name="id"> The id of the CALRELIO field to delete.</param>
        internal void DeleteProcessFieldInformation(int id)
        {
            // A new client connection is opened against _hostServerConnectionString. The
            // impersonation call needs the open connection and the current session cookie, so
            // these steps must run in this order before any SmartObject is fetched.
            var client = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
            client.CreateConnection();
            client.Connection.Open(_hostServerConnectionString);
            client.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
            // The using block disposes the connection once the delete has run, including when
            // ExecuteScalar throws.
            using (client.Connection)
            {
                // The process field management SmartObject's Delete method is keyed by Id. The id
                // goes in as its invariant-free decimal string, so 42 becomes "42".
                var so = client.GetSmartObject("K2_Process_Field_Management");
                so.MethodToExecute = "Delete";
                so.Properties["Id"].Value = id.ToString();
                // ExecuteScalar runs the Delete method, and its return value is ignored.
                client.ExecuteScalar(so);
            }
        }

        #region Register ProcessStarter EventBus Events
        /// <summary>
        /// Registers the three process starter custom event names from the event bus resources.
        /// Each name is registered only if CustomEventExists reports it missing, so repeated calls
        /// add nothing new.
        /// </summary>
        internal void RegisterEventBusProcessStarterCustomEvent(ServiceInstance Service)
        {

            EventManagement eventManagement = new EventManagement(_hostServerConnectionString);
            //register Event with custom event name
            var eventFullName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterEventName;
            // Checking before registering keeps the method idempotent across service refreshes or
            // repeated setup runs.
            if (!eventManagement.CustomEventExists(eventFullName))
            {
                eventManagement.RegisterEvent(eventFullName);
            }
            eventFullName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterInitializerEventName;
            if (!eventManagement.CustomEventExists(eventFullName))
            {
                eventManagement.RegisterEvent(eventFullName);
            }
            eventFullName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterWebhookEventName;
            if (!eventManagement.CustomEventExists(eventFullName))
            {
                eventManagement.RegisterEvent(eventFullName);
            }
        }
        #endregion Register ProcessStarter EventBus Events

        #region SharePoint Event


        /// <summary>
        /// Builds three optional filters and passes them to ExecuteWorkflowEventGetListInternal. A
        /// null property value stays null, so that filter is passed as absent.
        /// </summary>
        internal DataTable ExecuteWorkflowEventGetList(ServiceInstance Service)
        {
            Guid? _SettingId = null;
            if (Service.ServiceObjects[0].Properties["SettingId"].Value != null)
            {
                // new Guid throws FormatException when the value's string form is not a GUID, so a
                // malformed SettingId fails before any query runs.
                _SettingId = new Guid((Service.ServiceObjects[0].Properties["SettingId"].Value).ToString());
            }

            Guid? _WorkflowId = null;
            if (Service.ServiceObjects[0].Properties["WorkflowId"].Value != null)
            {
                _WorkflowId = new Guid((Service.ServiceObjects[0].Properties["WorkflowId"].Value).ToString());
            }

            int? _Event = null;
            if (Service.ServiceObjects[0].Properties["Event"].Value != null)
            {
                // Int32.Parse uses the current culture and throws on non-integer text. For
                // example, "3" becomes 3, while "3.0" throws.
                _Event = Int32.Parse((Service.ServiceObjects[0].Properties["Event"].Value).ToString());
            }

            return ExecuteWorkflowEventGetListInternal(_SettingId, _WorkflowId, _Event);
        }

        /// <summary>
        /// Loads one workflow event by SettingId and WorkflowId. It returns a table with zero rows
        /// or one row.
        /// </summary>
        internal DataTable ExecuteWorkflowEventLoad(ServiceInstance Service)
        {
            SqlConnection open_Conn = null;

            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                // The using block disposes the command, and the finally block below disposes the
                // connection, so the returned table is the only thing that outlives the call.
                using (SQL_Command = new SqlCommand("[Integration].[ProcessListSharePointWorkflowEvent]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    // Property values are passed as they are; the server converts them to the
                    // procedure's parameter types.
                    SQL_Command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value);
                    SQL_Command.Parameters.AddWithValue("@WorkflowId", Service.ServiceObjects[0].Properties["WorkflowId"].Value);

                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("SettingId", typeof(Guid));
                    RETVALUE.Columns.Add("WorkflowId", typeof(Guid));
                    RETVALUE.Columns.Add("Event", typeof(String));
                    RETVALUE.Columns.Add("ConditionalStartRule", typeof(String));
                    RETVALUE.AcceptChanges();

                    // Only the first reader row is kept, even if the procedure returns several. No
                    // rows yields an empty table that still has all four columns.
                    if (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        // Each GUID column is read through ToString and parsed. A database NULL
                        // converts to an empty string, which new Guid cannot parse.
                        returnRow["SettingId"] = (Guid)new Guid(SQL_Reader["SettingId"].ToString());
                        returnRow["WorkflowId"] = (Guid)new Guid(SQL_Reader["WorkflowId"].ToString());
                        returnRow["Event"] = (String)SQL_Reader["Event"].ToString();
                        returnRow["ConditionalStartRule"] = (String)SQL_Reader["ConditionalStartRule"].ToString();
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                // The connection is disposed here so it is released even when the query or row
                // mapping throws.
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves a workflow event. SettingId, WorkflowId and Event are always sent, while
        /// ConditionalStartRule and IsWebhookEvent may be missing.
        /// </summary>
        internal void ExecuteWokflowEventCreate(ServiceInstance Service)
        {
            SqlConnection open_Conn = null;

            try
            {
                SqlCommand SQL_Command = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[ProcessSaveSharePointWorkflowEvent]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@SettingId", Service.ServiceObjects[0].Properties["SettingId"].Value);
                    SQL_Command.Parameters.AddWithValue("@WorkflowId", Service.ServiceObjects[0].Properties["WorkflowId"].Value);
                    SQL_Command.Parameters.AddWithValue("@Event", Service.ServiceObjects[0].Properties["Event"].Value);
                    // The check covers both a property missing from the service object and a
                    // property with no value. Either case falls through to DBNull.
                    if (Service.ServiceObjects[0].Properties["ConditionalStartRule"] != null && Service.ServiceObjects[0].Properties["ConditionalStartRule"].Value != null)
                    {
                        SQL_Command.Parameters.AddWithValue("@ConditionalStartRule", Service.ServiceObjects[0].Properties["ConditionalStartRule"].Value);
                    }
                    else
                    {
                        // DBNull.Value is used because a parameter whose Value is plain null is
                        // not sent to the server at all, whereas DBNull sends an explicit SQL
                        // NULL.
                        SQL_Command.Parameters.AddWithValue("@ConditionalStartRule", System.DBNull.Value);
                    }
                    if (Service.ServiceObjects[0].Properties["IsWebhookEvent"] != null && Service.ServiceObjects[0].Properties["IsWebhookEvent"].Value != null)
                    {
                        SQL_Command.Parameters.AddWithValue("@IsWebhookEvent", Service.ServiceObjects[0].Properties["IsWebhookEvent"].Value);
                    }
                    else
                    {
                        SQL_Command.Parameters.AddWithValue("@IsWebhookEvent", System.DBNull.Value);
                    }
                    // ExecuteNonQuery runs the save. No result is read back, so callers learn of
                    // failure only through an exception.
                    SQL_Command.ExecuteNonQuery();
                    return;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the workflow event rows for one workflow id. Blank input is rejected before any
        /// connection is opened.
        /// </summary>
        public void ExecuteWorkflowEventDeleteInternal(string workflowId)
        {
            if (string.IsNullOrWhiteSpace(workflowId))
            {
                // The message is the resource text followed by a space and the parameter name.
                throw (new System.ArgumentException(string.Format(CultureInfo.InstalledUICulture, "{0} {1}", Resources.ParametersRequireAtLeastOneValue, "workflowId")));
            }

            SqlConnection open_Conn = null;

            try
            {
                SqlCommand SQL_Command = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[ProcessDeleteSharePointWorkflowEvent]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    // The id is sent as a string, so any GUID conversion happens on the server
                    // side.
                    SQL_Command.Parameters.AddWithValue("@WorkflowId", workflowId);

                    SQL_Command.ExecuteNonQuery();
                    return;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        public void ExecuteWorkflowEventDelete(ServiceInstance Service)
        {
            if (Service == null)
            {
                throw new ArgumentNullException("Service");
            }
            // A null WorkflowId value is mapped to null rather than dereferenced. That way it
            // reaches the blank check and raises ArgumentException instead of
            // NullReferenceException.
            ExecuteWorkflowEventDeleteInternal((Service.ServiceObjects[0].Properties["WorkflowId"].Value != null) ? (Service.ServiceObjects[0].Properties["WorkflowId"].Value).ToString() : null);
        }
        #endregion SharePoint Event

        #region Event Type LookUp


        /// <summary>
        /// Lists form submit types filtered by optional Id, Name and Description. Every returned
        /// row is copied into the result table.
        /// </summary>
        internal DataTable ExecuteFormSubmitTypesGetList(ServiceInstance Service)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[ProcessListSharePointFormSubmitType]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    // Each conditional yields the property value in both branches, so a null value
                    // is passed as null and the parameter is left unsent.
                    SQL_Command.Parameters.AddWithValue("@Id", Service.ServiceObjects[0].Properties["Id"].Value != null ? Service.ServiceObjects[0].Properties["Id"].Value : null);
                    SQL_Command.Parameters.AddWithValue("@Name", Service.ServiceObjects[0].Properties["Name"].Value != null ? Service.ServiceObjects[0].Properties["Name"].Value : null);
                    SQL_Command.Parameters.AddWithValue("@Description", Service.ServiceObjects[0].Properties["Description"].Value != null ? Service.ServiceObjects[0].Properties["Description"].Value : null);

                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("Id", typeof(Int32));
                    RETVALUE.Columns.Add("Name", typeof(String));
                    RETVALUE.Columns.Add("Description", typeof(String));
                    RETVALUE.AcceptChanges();

                    // Unlike the Load variant, this loop keeps every row.
                    while (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        // Id goes through ToString and Int32.Parse. A numeric column value such as
                        // 5 round-trips to 5, and a NULL Id would throw.
                        returnRow["Id"] = (int)Int32.Parse(SQL_Reader["Id"].ToString());
                        returnRow["Name"] = (String)SQL_Reader["Name"].ToString();
                        returnRow["Description"] = (String)SQL_Reader["Description"].ToString();
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }


        internal DataTable ExecuteFormSubmitTypesLoad(ServiceInstance Service)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[ProcessListSharePointFormSubmitType]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@Id", (Service.ServiceObjects[0].Properties["Id"].Value) != null ? Service.ServiceObjects[0].Properties["Id"].Value : null);
                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("Id", typeof(Int32));
                    RETVALUE.Columns.Add("Name", typeof(String));
                    RETVALUE.Columns.Add("Description", typeof(String));
                    RETVALUE.AcceptChanges();

                    if (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        returnRow["Id"] = (int)Int32.Parse(SQL_Reader["Id"].ToString());
                        returnRow["Name"] = (String)SQL_Reader["Name"].ToString();
                        returnRow["Description"] = (String)SQL_Reader["Description"].ToString();
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        #endregion Event Type LookUp

        /// <summary>
        /// Looks up a SharePoint list's title and type through the list service management
        /// SmartObject, and returns one row holding the list name and a document-library flag.
        /// </summary>
        internal DataTable GetSPListName(ServiceInstance Service)
        {
            DataTable dtFinalDataTable = null;
            try
            {
                // SiteUrlManager splits SiteURL into the instance site URL and the
                // subsite-relative URL. A missing SiteURL value throws NullReferenceException at
                // the ToString call.
                SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());

                //get property values from interface
                string _ListId = (Service.ServiceObjects[0].Properties["ListId"].Value).ToString();
                //create result datatable
                dtFinalDataTable = new DataTable("resultTable")
                {
                    Locale = CultureInfo.InvariantCulture,
                    Columns = {
                        { "ListName", typeof(string)
                    },
                {"DocumentLibrary", typeof(string) }
                }
                };

               // The management SmartObject's system name is generated from the instance URL. Its
               // GetListById read method is then called with the subsite-relative URL and the list
               // id.
               SourceCode.SmartObjects.Client.SmartPropertyCollection smoGetListGetListByIdPropCol = this.ExecuteSmartObjectReadMethod(
                ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SharePointListService),
                "GetListById",
                new Dictionary<string, string> { { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl }, { "Id", _ListId } },
                false
                );

                //Adding the values in the datatable
                DataRow drReturn = dtFinalDataTable.NewRow();
                // The Title property of the read result becomes the list name.
                drReturn["ListName"] = smoGetListGetListByIdPropCol["Title"].Value;
                // DocumentLibrary holds the result of a case-insensitive comparison of BaseType
                // with "DocumentLibrary". That Boolean is stored in a string-typed column.
                drReturn["DocumentLibrary"] = smoGetListGetListByIdPropCol["BaseType"].Value.Equals("DocumentLibrary", StringComparison.InvariantCultureIgnoreCase);
                dtFinalDataTable.Rows.Add(drReturn);

                return dtFinalDataTable;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Parses the ListID property with Guid.Parse, which throws on a null or non-GUID value,
        /// and clears that list's webhook details.
        /// </summary>
        internal void UpdateWebhookDetailsToNull(ServiceInstance Service)
        {
            UpdateWebhookDetailsToNull((Guid.Parse((Service.ServiceObjects[0].Properties["ListID"].Value).ToString())));
        }
        /// <summary>
        /// Clears the stored webhook details for a list through UpdateListWebhookDetailsToNull,
        /// using its own Dac rather than GetOpenConnection.
        /// </summary>
        public void UpdateWebhookDetailsToNull(Guid listId)
        {
            var connMetaData = new DacSettings
            {
                ConnectionString = _sqlConnectionString
            };
            // Impersonate(IntPtr.Zero) makes the block run under the process identity instead of
            // any impersonated caller. Disposing the context restores the previous identity.
            using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var localdac = new Dac(connMetaData))
                {
                    // The procedure parameters are given as alternating name and value entries,
                    // wrapped in an outer array for ExecuteNonQuery.
                    object wobParam = new object[] { "ListId", listId };
                    localdac.ExecuteNonQuery("[Integration].[UpdateListWebhookDetailsToNull]", new object[] { wobParam });
                }
            }
        }
        /// <summary>
        /// Every property except ClientStateValue must have a value. ListID and SubscriptionId go
        /// through Guid.Parse, and ExpirationDateTime goes through DateTime.Parse in the current
        /// culture; each throws on a null or unparsable value.
        /// </summary>
        internal void UpdateWebhookDetails(ServiceInstance Service)
        {
           UpdateWebhookDetails((Guid.Parse((Service.ServiceObjects[0].Properties["ListID"].Value).ToString())),(Guid.Parse((Service.ServiceObjects[0].Properties["SubscriptionId"].Value).ToString())),
                DateTime.Parse((Service.ServiceObjects[0].Properties["ExpirationDateTime"].Value).ToString()),(Service.ServiceObjects[0].Properties["ChangeToken"].Value).ToString(), (Service.ServiceObjects[0].Properties["ClientStateValue"].Value)?.ToString() );
        }
        /// <summary>
        /// Stores a list's webhook subscription id, expiration, change token and client state.
        /// Optional arguments left null are passed as null values.
        /// </summary>
        public void UpdateWebhookDetails(Guid listId, Guid subscriptionId, DateTime? expirationDateTime = null, string changeToken = null, string clientState = null)
        {
            var connMetaData = new DacSettings
            {
                ConnectionString = _sqlConnectionString
            };
            using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var localdac = new Dac(connMetaData))
                {
                    // DateTime.MinValue is year 1, which lies below SQL Server datetime's lower
                    // bound of 1753. It is replaced with SqlDateTime.MinValue so the value stays
                    // in range.
                    if (expirationDateTime == DateTime.MinValue)
                    {
                        expirationDateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    }
                    // The expiration is formatted invariantly as "yyyy-MM-ddTHH:mm:ss", which
                    // drops fractional seconds and any time zone information. The subscription id
                    // is sent as its string form, while listId stays a Guid.
                    object wobParam = new object[] {
                        "ListId",listId,
                        "SubscriptionId",subscriptionId.ToString(),
                        "ExpirationDateTime", expirationDateTime.HasValue ? expirationDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : null,
                        "ChangeToken",changeToken == null ? null : changeToken,
                        "ClientState",clientState == null ? null : clientState
                    };
                    localdac.ExecuteNonQuery("[Integration].[UpdateListWebhookDetails]", new object[] { wobParam });
                }
            }
        }
        /// <summary>
        /// Requires a SettingId value, since ToString on a null value throws, and forwards it as a
        /// string.
        /// </summary>
        internal DataTable GetSharePointWorkflowEventByID(ServiceInstance Service)
        {
            return GetSharePointWorkflowEventByID((Service.ServiceObjects[0].Properties["SettingId"].Value).ToString());
        }




        private DataTable GetSharePointWorkflowEventByID(string settingId)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[ProcessListSharePointWorkflowEvent]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@SettingID", settingId);

                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("SettingID", typeof(Guid));
                    RETVALUE.Columns.Add("Event", typeof(String));
                    RETVALUE.AcceptChanges();

                    while (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        // SettingID is parsed from its string form, so a NULL column would fail
                        // the parse.
                        returnRow["SettingID"] = (Guid)new Guid(SQL_Reader["SettingID"].ToString());
                        returnRow["Event"] = (string)SQL_Reader["Event"].ToString();
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }


        /// <summary>
        /// Ignores the service inputs and returns the setting ids that the procedure reports for
        /// legacy workflow events.
        /// </summary>
        internal DataTable GetLegacySharePointWorkflowEventSettingsIDs(ServiceInstance Service)
        {
            return GetLegacySharePointWorkflowEventSettingsIDs();
        }

        /// <summary>
        /// Calls a parameterless procedure and returns a single-column table with one Guid per
        /// reader row.
        /// </summary>
        private DataTable GetLegacySharePointWorkflowEventSettingsIDs()
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[GetSettingsIDsForLegacySharePointWorkflowEvent]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("SettingID", typeof(Guid));
                    RETVALUE.AcceptChanges();

                    while (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        returnRow["SettingID"] = (Guid)new Guid(SQL_Reader["SettingID"].ToString());
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }


        /// <summary>
        /// Forwards to the parameterless overload, so no service input affects the result.
        /// </summary>
        internal DataTable GetProcessSharePointSettingsCollection(ServiceInstance Service)
        {
            return GetProcessSharePointSettingsCollection();
        }

        /// <summary>
        /// Returns every list setting from GetSharePointListsExtended as a typed table, one row per
        /// reader row.
        /// </summary>
        private DataTable GetProcessSharePointSettingsCollection()
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[GetSharePointListsExtended]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("SPListID", typeof(Guid));
                    RETVALUE.Columns.Add("ListDisplayName", typeof(String));
                    RETVALUE.Columns.Add("ID", typeof(Guid));
                    RETVALUE.Columns.Add("SiteURL", typeof(String));
                    RETVALUE.Columns.Add("StartFormURL", typeof(String));
                    RETVALUE.Columns.Add("EditFormURL", typeof(String));
                    RETVALUE.Columns.Add("DisplayFormURL", typeof(String));
                    RETVALUE.Columns.Add("CategoryId", typeof(int));
                    RETVALUE.Columns.Add("DocumentLibrary", typeof(bool));
                    RETVALUE.AcceptChanges();

                    while (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        // The reader column ListID is exposed under the name SPListID. Callers
                        // must use the result table's name, not the reader's.
                        returnRow["SPListID"] = (Guid)new Guid(SQL_Reader["ListID"].ToString());
                        returnRow["ListDisplayName"] = (String)SQL_Reader["ListDisplayName"].ToString();
                        returnRow["ID"] = (Guid)new Guid(SQL_Reader["ID"].ToString());
                        returnRow["SiteURL"] = (String)SQL_Reader["SiteURL"].ToString();
                        returnRow["StartFormURL"] = (String)SQL_Reader["StartFormURL"].ToString();
                        returnRow["EditFormURL"] = (String)SQL_Reader["EditFormURL"].ToString();
                        returnRow["DisplayFormURL"] = (String)SQL_Reader["DisplayFormURL"].ToString();
                        // CategoryID and DocumentLibrary are copied as raw reader values rather
                        // than parsed. A database NULL becomes DBNull in the row, and a type
                        // mismatch with the int or bool column throws here.
                        returnRow["CategoryId"] = SQL_Reader["CategoryID"];
                        returnRow["DocumentLibrary"] = SQL_Reader["DocumentLibrary"];
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads ListSettingId and IsWebhook as strings; either missing value throws
        /// NullReferenceException. Both are passed on unchanged.
        /// </summary>
        internal void UpdateProcessSharePointWorkflowEvent(ServiceInstance Service)
        {
            UpdateProcessSharePointWorkflowEvent((Service.ServiceObjects[0].Properties["ListSettingId"].Value).ToString(), (Service.ServiceObjects[0].Properties["IsWebhook"].Value).ToString());
        }

        /// <summary>
        /// Sets the webhook flag on a workflow event setting. Both arguments are sent as strings,
        /// so the server converts them to its parameter types.
        /// </summary>
        private void UpdateProcessSharePointWorkflowEvent(string settingId, String value)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[UpdateProcessSharePointWorkflowEventIsWebhook]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@SettingID", settingId);
                    SQL_Command.Parameters.AddWithValue("@IsWebhook", value);
                    // ExecuteReader runs the update, and no rows are read from it. The procedure
                    // has finished its work once the call returns.
                    SQL_Command.ExecuteReader();
                    return;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes SiteURL and SettingValue as strings; each must be set, or ToString throws.
        /// </summary>
        internal void UpdateGenralSettingsAppSiteUrl(ServiceInstance Service)
        {
            UpdateGenralSettingsAppSiteUrl((Service.ServiceObjects[0].Properties["SiteURL"].Value).ToString(), (Service.ServiceObjects[0].Properties["SettingValue"].Value).ToString());
        }

        /// <summary>
        /// Updates a general setting keyed by site URL through
        /// UpdateProcessSharePointGeneralSetting. The work happens in the procedure's side effects,
        /// and nothing is returned.
        /// </summary>
        private void UpdateGenralSettingsAppSiteUrl(string siteUrl, String value)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[UpdateProcessSharePointGeneralSetting]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@SiteURL", siteUrl);
                    SQL_Command.Parameters.AddWithValue("@Value", value);
                    SQL_Command.ExecuteReader();
                    return;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// The Value property supplies the site URL key, and SiteUrlValue supplies the new value.
        /// Both are required.
        /// </summary>
        internal void UpdateGenralSettingsAppCatSiteUrl(ServiceInstance Service)
        {
            UpdateGenralSettingsAppCatSiteUrl((Service.ServiceObjects[0].Properties["Value"].Value).ToString(), (Service.ServiceObjects[0].Properties["SiteUrlValue"].Value).ToString());
        }

        private void UpdateGenralSettingsAppCatSiteUrl(string siteUrl, String siteUrlValue)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[UpdateProcessSharePointGeneralSettingAppCat]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@SiteURL", siteUrl);
                    SQL_Command.Parameters.AddWithValue("@SiteURLValue", siteUrlValue);
                    SQL_Command.ExecuteReader();
                    return;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// SiteURL is the key, and RealmReplaceValue becomes the stored value. Both must be set.
        /// </summary>
        internal void UpdateGenralSettingsSiteAppConnection(ServiceInstance Service)
        {
            UpdateGenralSettingsSiteAppConnection((Service.ServiceObjects[0].Properties["SiteURL"].Value).ToString(), (Service.ServiceObjects[0].Properties["RealmReplaceValue"].Value).ToString());
        }

        private void UpdateGenralSettingsSiteAppConnection(string siteUrl, String realmRV)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[UpdateProcessSharePointGeneralSettingAppCon]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();

                    SQL_Command.Parameters.AddWithValue("@SiteURL", siteUrl);
                    SQL_Command.Parameters.AddWithValue("@Value", realmRV);
                    SQL_Command.ExecuteReader();
                    return;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// The Value property carries the site URL key, which mirrors
        /// UpdateGenralSettingsAppCatSiteUrl.
        /// </summary>
        internal DataTable GetAppCatSiteURLValue(ServiceInstance Service)
        {
            return GetAppCatSiteURLValue((Service.ServiceObjects[0].Properties["Value"].Value).ToString());
        }

        /// <summary>
        /// Returns every SiteUrl the app-catalog lookup procedure yields for the key, one row each.
        /// An empty table means no match.
        /// </summary>
        private DataTable GetAppCatSiteURLValue(string siteUrl)
        {
            SqlConnection open_Conn = null;
            try
            {
                SqlCommand SQL_Command = null;
                SqlDataReader SQL_Reader = null;

                open_Conn = GetOpenConnection();

                using (SQL_Command = new SqlCommand("[Integration].[GetProcessSharePointGeneralSettingAppCatURL]", open_Conn))
                {
                    SQL_Command.CommandType = CommandType.StoredProcedure;
                    SQL_Command.Parameters.Clear();
                    SQL_Command.Parameters.AddWithValue("@SiteURL", siteUrl);
                    SQL_Reader = SQL_Command.ExecuteReader();

                    DataTable RETVALUE = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
                    RETVALUE.Columns.Add("SiteUrl", typeof(String));
                    RETVALUE.AcceptChanges();

                    while (SQL_Reader.Read())
                    {
                        DataRow returnRow = RETVALUE.NewRow();
                        // ToString turns a NULL SiteUrl into an empty string instead of throwing,
                        // unlike the GUID columns elsewhere.
                        returnRow["SiteUrl"] = (String)SQL_Reader["SiteUrl"].ToString();
                        RETVALUE.Rows.Add(returnRow);
                    }

                    return RETVALUE;
                }
            }
            finally
            {
                if (open_Conn != null)
                {
                    open_Conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Both SiteURL and ListId must be set, since ToString on a null value throws
        /// NullReferenceException. They are passed as strings to the two-argument overload.
        /// </summary>
        internal DataTable GetSharePointListDetails(ServiceInstance Service)
        {
            return GetSharePointListDetails(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString(), Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
        }
    }

    #endregion Execute
}
