/*
 * Runs stored procedures and SQL against the HostServer database, and drives a SharePoint list
 * webhook helper SmartObject to subscribe, renew, unsubscribe and read list changes, turning each
 * change into a queued event bus message. Every database call opens a fresh Dac through CreateDac,
 * which prefers supplied DacSettings over the data access provider. SmartObject and event bus
 * calls open with the host server connection string, which only CollectConnectionSettings fills,
 * so it must run on the instance before those methods are used. For change processing,
 * ExecuteProcessListChanges reads each changed item, resolves the submitter's email to an FQN,
 * calls StartProcess to build and queue the event, then saves that item's change token. Failure
 * handling differs by method: some rethrow, others log through LogMessage and return false or a
 * partly built result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Services.Enums;
using SourceCode.Hosting.Server.Services.Helpers;
using SourceCode.Hosting.Common.EntityExtentions;
using SourceCode.Hosting.Server.Services.Interfaces;
using SourceCode.Hosting.Server.Services.Models;
using SourceCode.Hosting.Server.Services.Properties;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SmartObjects.Client;
using Newtonsoft.Json;
using System.Configuration;

namespace SourceCode.Hosting.Server.Services
{
    /// <summary>
    /// This class acts as the data tier for anything to be executed against the EventProcessor database.
    /// It's possible to supply a custom dac provider and write unit tests against this class.
    /// </summary>
    internal class EventProcessorDataService : IK2DataService, IEventProcessorDataService
    {
        #region Constructors

        /// <summary>
        /// Initialize an instance of the <see cref="EventProcessorDataService"/>
        /// with the default dac provider.
        /// </summary>
        /// <param name="serviceProvider">The <see cref="IServiceProvider"/> instance.</param>
        internal EventProcessorDataService(IServiceProvider serviceProvider)
            : this(SqlDataAccessProvider.Default, serviceProvider)
        {
        }

        /// <summary>
        /// Initialize an instance of the <see cref="EventProcessorDataService"/>
        /// with the specified <see cref="DacSettings"/>.
        /// </summary>
        /// <param name="dacSettings">The dac settings used to create the <see cref="Data.Dac"/> instance.</param>
        internal EventProcessorDataService(DacSettings dacSettings)
        {
            // Only this constructor sets _dacSettings, and it leaves _provider unset, so CreateDac
            // builds every Dac from these settings.
            this._dacSettings = dacSettings;
        }

        /// <summary>
        /// Initialize an instance of the <see cref="EventProcessorDataService"/>
        /// with the specified <see cref="IDataAccessProvider"/>.
        /// </summary>
        /// <param name="dacProvider">The dac provider to use for creating con necessary <see cref="Data.Dac"/> instances</param>
        /// <param name="serviceProvider">The <see cref="IServiceProvider"/> instance.</param>
        internal EventProcessorDataService(IDataAccessProvider dacProvider, IServiceProvider serviceProvider)
        {
            // The default constructor routes here with SqlDataAccessProvider.Default, so every
            // constructor that takes a service provider rejects a null one before any field is
            // assigned.
            if (dacProvider == null)
            {
                throw new ArgumentNullException("dacProvider");
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            // _dacSettings stays null on this path, so CreateDac builds each Dac from this
            // provider with the HostServerDB connection name.
            _provider = dacProvider;
        }

        #endregion Constructors

        #region Private Fields

        /// <summary>
        /// Used by CreateDac only when no DacSettings were supplied.
        /// </summary>
        private IDataAccessProvider _provider;
        /// <summary>
        /// When set, CreateDac uses it ahead of _provider.
        /// </summary>
        private DacSettings _dacSettings; 
        /// <summary>
        /// Set from the application settings in CollectConnectionSettings; when true, StartProcess
        /// calls RegisterCustomEvents before it queues each message. It stays false when the
        /// setting is absent.
        /// </summary>
        private bool _registerCustomEventAtRuntime = false;

        #endregion Private Fields

        #region Constants

        /// <summary>
        /// Assembly and class identifiers passed with every log entry written by LogMessage.
        /// </summary>
        private const string ExecutingAssembly = "SourceCode.HostServer.EventProcessor";
        private const string ExecutingClass = "SourceCode.HostServer.EventProcessor";
        /// <summary>
        /// Connection name handed to the Dac when CreateDac builds it from the provider.
        /// </summary>
        private const string HostServerDB = "HostServerDB";

        /// <summary>
        /// Variable names looked up through IConfigurationManager.GetVariable in
        /// CollectConnectionSettings; the brackets are part of each key.
        /// </summary>
        private const string HostServerDBConnectionStringToken = "[HOSTSERVERCONNECTIONSTRING]";
        private const string HostServerConnectionStringToken = "[K2HOSTCONNECTIONSTRING]";
        private const string WorkflowServerConnectionStringToken = "[K2WFCONNECTIONSTRING]";
        private const string HostNameToken = "[LBHOSTSERVERNAME]";

        /// <summary>
        /// Filled only by CollectConnectionSettings and String.Empty until then;
        /// ConnectionSettingsExist treats an empty value as missing. _hostServerConnectionString
        /// also opens every SmartObject and event bus connection, so the subscription and change
        /// methods depend on CollectConnectionSettings having run on this instance.
        /// </summary>
        private string _hostServerDBConnectionString = String.Empty;
        private string _hostServerConnectionString = String.Empty;
        private string _workflowServerConnectionString = String.Empty;
        private string _hostName = String.Empty;

        #endregion

        #region AssemblyRegistration
        /// <summary>
        /// This method will create an assembly registration item in the HostServerDB database
        /// </summary>
        /// <param name="assemblyName">typically Host Server</param>
        /// <param name="publicKeyToken">digital signature</param>
        /// <param name="enabled">enable the assembly</param>
        /// <returns>the assemblyId</returns>
        public Guid AddAssemblyRegistration(string assemblyName, string publicKeyToken, bool enabled)
        {
            // The id is generated here and passed into the procedure, so the value stored and the
            // value returned are the same without reading it back from the database.
            Guid assemblyID = Guid.NewGuid();
            using (Dac dacHostServer = this.CreateDac())
            {
                // The generated id is returned only after the procedure runs without throwing.
                dacHostServer.ExecuteNonQuery(
                    "[HostServer].[AddAssemblyRegistration]",
                    "AssemblyID", assemblyID,
                    "AssemblyName", assemblyName,
                    "PublicKeyToken", publicKeyToken,
                    "Enabled", enabled);
            }
            return assemblyID;
        }

        /// <summary>
        /// This method will set values to the Assembly Registration table
        /// </summary>
        /// <param name="assemblyID">the assembly for updating</param>
        /// <param name="itemName">Name of the column</param>
        /// <param name="itemValue">Value of the column</param>
        public void SetAssemblyRegistrationItem(string assemblyID, string itemName, object itemValue)
        {
            // itemName is spliced into the SQL text as a column name, so only these three names,
            // matched case-insensitively, may reach the format string; any other name throws
            // before a connection is opened.
            if (!new List<string>
                {
                    "AssemblyName",
                    "PublicKeyToken",
                    "Enabled"
                }.Contains(itemName, StringComparer.InvariantCultureIgnoreCase))
            {
                throw new NotSupportedException(string.Format("The supplied itemName '{0}' is not supported.", itemName));
            }

            // Example: itemName "enabled" passes the check and yields SET [enabled] = @ItemValue,
            // keeping the caller's casing; the value and the assembly id travel as parameters
            // rather than as text.
            string sql = string.Format("UPDATE [HostServer].[AssemblyRegistration] SET [{0}] = @ItemValue WHERE [AssemblyID] = @AssemblyID", itemName);
            using (Dac dacHostServer = this.CreateDac())
            {
                // After the command type and text, parameters follow as alternating name and value
                // pairs.
                dacHostServer.ExecuteNonQuery(
                    System.Data.CommandType.Text,
                    sql,
                    "ItemName", itemName,
                    "ItemValue", itemValue,
                    "AssemblyID", assemblyID
                    );
            }
        }
        
        /// <summary>
        /// This method will remove a reference to the assembly in the Assembly Registration table on the HostServerDB database
        /// </summary>
        /// <param name="assemblyID">id</param>
        public void RemoveAssemblyRegistration(string assemblyID)
        {
            // The id is passed to the delete procedure as the string the caller supplied.
            using (Dac dacHostServer = this.CreateDac())
            {
                dacHostServer.ExecuteNonQuery("[HostServer].[DeleteAssemblyRegistration]",
                    "AssemblyID", assemblyID);
            }
        }
        #endregion AssemblyRegistration

        #region Integration
        /// <summary>
        /// Gets a list of workflow names from the Integration service mapped to a specific SharePoint list.
        /// </summary>
        /// <param name="listId">Id of the SharePoint list.</param>
        /// <returns>A string list of workflow names.</returns>
        public List<string> GetWorkflowByListId(Guid listId)
        {
            // Dac parameter arrays alternate name and value, so this holds a single ListId
            // parameter.
            var parameters = new object[]
            {
                "ListId", listId
            };
            var result = new List<string>();
            using (var dac = this.CreateDac())
            {
                // Names are added in the order the procedure returns them; no rows gives an empty
                // list, not null.
                using (var reader = dac.ExecuteReader("[Integration].[ProcessListSharePointWorkflow]", parameters))
                {
                    while (reader.Read())
                    {
                        result.Add(reader["WorkflowName"]?.ToString());
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Subscribes a webhook for one list through the helper SmartObject's subscribe method and
        /// returns the ids the service reports. Site URL, list id, notification URL and expiration
        /// date are all sent as strings. A result other than Success is raised as an exception
        /// carrying the service's Error text, so a caller receives either a filled subscription or
        /// an exception. RenewSubscription calls this to replace a subscription the service no
        /// longer has.
        /// </summary>
        public ListSubscription CreateListSubscription(WebhooksSubscriptionModel webhooksSubscriptionModel)
        {
            ListSubscription subscription = new ListSubscription();
            try
            {
                // The null check sits inside the try, so it leaves through the same rethrow as
                // every other failure.
                if (webhooksSubscriptionModel == null)
                {
                    throw new ArgumentNullException("Webhooks model cannot be null");
                }
                string methodName = "SUBSCRIBELISTWEBHOOKS";

                //Handle utility smartobject methods
                SmartObjectClientServer connection = new SmartObjectClientServer();
                SmartObject result;
                using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPICon = connection.CreateConnection())
                {
                    // Opens with the host server connection string collected by
                    // CollectConnectionSettings; before that call the field holds String.Empty.
                    baseAPICon.Open(_hostServerConnectionString);
                    // MethodToExecute selects which method ExecuteScalar runs, and that method's
                    // input properties are set by name.
                    SmartObject webhooksHelperMethods = connection.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                    webhooksHelperMethods.MethodToExecute = methodName;
                    webhooksHelperMethods.Methods[methodName].InputProperties["SiteURL"].Value = webhooksSubscriptionModel.SiteUrl;
                    webhooksHelperMethods.Methods[methodName].InputProperties["ListId"].Value = webhooksSubscriptionModel.ListId.ToString();
                    webhooksHelperMethods.Methods[methodName].InputProperties["NotificationURL"].Value = webhooksSubscriptionModel.NotificationUrl;
                    // ToString is called without a culture, so the date text follows the current
                    // thread's culture.
                    webhooksHelperMethods.Methods[methodName].InputProperties["ExpirationDateTime"].Value = webhooksSubscriptionModel.ExpirationDate.ToString();

                    result = connection.ExecuteScalar(webhooksHelperMethods);
                }

                // Only the exact text Success counts; any other value, including different casing,
                // takes the error path.
                if (result.Properties["k2_Int_Result"].Value == "Success")
                {
                    // Only the list id, notification URL and subscription id are copied to the
                    // returned subscription; its site URL and expiration keep their defaults.
                    subscription.ListId = result.Properties["ListId"].Value;
                    subscription.NotificationUrl = result.Properties["NotificationUrl"].Value;
                    subscription.SubscriptionId = result.Properties["SubscriptionId"].Value;
                }
                else
                {
                    var errorMessage = result.Properties["Error"].Value;

                    throw new Exception(errorMessage);
                }

                return subscription;
            }
            catch (Exception e)
            {
                // Every failure leaves through here, including the null check and the service
                // error above.
                throw e;
            }
        }

        /// <summary>
        /// Maps each row of the expired-subscriptions procedure to a ListSubscription holding site
        /// URL, list id and subscription id as strings, with whitespace-only values turned into
        /// empty strings. Expiration date and change token are not read, so they keep their
        /// defaults on the returned entries.
        /// </summary>
        public List<ListSubscription> GetExpiredSubscriptions()
        {
            try
            {
                List<ListSubscription> subscriptions = new List<ListSubscription>();

                using (Dac dac = this.CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader("[Integration].[GetExpiredSubscriptions]"))
                    {
                        while (reader.Read())
                        {
                            subscriptions.Add(new ListSubscription()
                            {
                                SiteURL = string.IsNullOrWhiteSpace(reader["SiteURL"].ToString()) ? string.Empty : reader["SiteURL"].ToString(),
                                ListId = string.IsNullOrWhiteSpace(reader["ListID"].ToString()) ? string.Empty : reader["ListID"].ToString(),
                                SubscriptionId = string.IsNullOrWhiteSpace(reader["SubscriptionId"].ToString()) ? string.Empty : reader["SubscriptionId"].ToString()
                            });
                        }
                    }
                }
                return subscriptions;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every list setting row from the procedure called with no parameters, skipping
        /// rows whose subscription id equals the text of Guid.Empty. Unlike GetSubscriptions it
        /// also copies the change token, which RenewSubscription passes on when it recreates a
        /// subscription.
        /// </summary>
        public List<ListSubscription> GetAllSubscriptions()
        {
            try
            {
                List<ListSubscription> subscriptions = new List<ListSubscription>();

                using (Dac dac = this.CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader("[Integration].[ProcessListSharePointSetting]"))
                    {
                        while (reader.Read())
                        {
                            // Each column is read twice, once to test for whitespace and once to
                            // store, and the same pattern repeats for every field below.
                            if (reader["SubscriptionId"] != null)
                            {
                                var tempSubId = reader["SubscriptionId"].ToString();
                                // resolves the issue where an exception is thrown when a guid with all 0's is parsed to Guid
                                Guid emptyGuid = Guid.Empty;
                                // The comparison is on text, so a row is skipped only when its
                                // subscription id matches Guid.Empty's default lowercase
                                // hyphenated form exactly.
                                if (tempSubId != emptyGuid.ToString())
                                {
                                    subscriptions.Add(new ListSubscription()
                                    {
                                        SiteURL = string.IsNullOrWhiteSpace(reader["SiteURL"].ToString()) ? string.Empty : reader["SiteURL"].ToString(),
                                        ListId = string.IsNullOrWhiteSpace(reader["ListID"].ToString()) ? string.Empty : reader["ListID"].ToString(),
                                        SubscriptionId = string.IsNullOrWhiteSpace(reader["SubscriptionId"].ToString()) ? string.Empty : reader["SubscriptionId"].ToString(),
                                        ExpirationDate = string.IsNullOrWhiteSpace(reader["ExpirationDateTime"].ToString()) ? string.Empty : reader["ExpirationDateTime"].ToString(),
                                        ChangeToken = string.IsNullOrWhiteSpace(reader["ChangeToken"].ToString()) ? string.Empty : reader["ChangeToken"].ToString()
                                    });
                                }
                            }
                        }
                    }
                }
                return subscriptions;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same mapping and Guid.Empty filter as GetAllSubscriptions, narrowed to one list through
        /// the ListID parameter and leaving the change token unread.
        /// </summary>
        public List<ListSubscription> GetSubscriptions(Guid listId)
        {
            try
            {
                List<ListSubscription> subscriptions = new List<ListSubscription>();
                using (Dac dac = this.CreateDac())
                {
                    object[] param = new object[]
                    {
                        "ListID", listId
                    };

                    using (IDataReader reader = dac.ExecuteReader("[Integration].[ProcessListSharePointSetting]", param))
                    {
                        while (reader.Read())
                        {
                            if (reader["SubscriptionId"] != null)
                            {
                                var tempSubId = reader["SubscriptionId"].ToString();
                                // resolves the issue where an exception is thrown when a guid with all 0's is parsed to Guid
                                Guid emptyGuid = Guid.Empty;
                                if (tempSubId != emptyGuid.ToString())
                                {
                                    subscriptions.Add(new ListSubscription()
                                    {
                                        SiteURL = string.IsNullOrWhiteSpace(reader["SiteURL"].ToString()) ? string.Empty : reader["SiteURL"].ToString(),
                                        ListId = string.IsNullOrWhiteSpace(reader["ListID"].ToString()) ? string.Empty : reader["ListID"].ToString(),
                                        SubscriptionId = string.IsNullOrWhiteSpace(reader["SubscriptionId"].ToString()) ? string.Empty : reader["SubscriptionId"].ToString(),
                                        ExpirationDate = string.IsNullOrWhiteSpace(reader["ExpirationDateTime"].ToString()) ? string.Empty : reader["ExpirationDateTime"].ToString()
                                    });
                                }
                            }
                        }
                    }
                }
                return subscriptions;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Extends each subscription to five months past the local current time, one helper call
        /// per subscription over a single connection. On Success the stored details get the new
        /// date; a 404 or Not Found error recreates the subscription and stores the new id with the
        /// old change token; any other error is logged and the loop moves on. Returns true when at
        /// least one renewal succeeded, and false when none did or anything threw; a recreate alone
        /// does not count as success.
        /// </summary>
        public bool RenewSubscription(List<ListSubscription> subscriptions)
        {
            // Computed once, so every subscription in the batch gets the same expiration;
            // AddMonths keeps the day of month, clamped to the last day of the target month when
            // needed.
            var expirationDate = DateTime.Now.AddMonths(5);
            var methodName = "UpdateWebhookSubscription";
            bool isSuccess = false;
            // The notification URL is built once and reused for every renewal and any recreated
            // subscription.
            WebServiceUrlHelper webServiceUrlHelper = new WebServiceUrlHelper(String.Empty);
            var notificationUrl = webServiceUrlHelper.GetWebHookServiceUrl();

            try
            {
                //Handle utility smartobject methods
                SmartObjectClientServer connection = new SmartObjectClientServer();
                using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPICon = connection.CreateConnection())
                {
                    baseAPICon.Open(_hostServerConnectionString);
                    using (Dac dac = this.CreateDac())
                    {
                        foreach (var subscription in subscriptions)
                        {
                            // The SmartObject is fetched for each subscription, so input values
                            // set for one subscription are not reused for the next.
                            SmartObject webhooksHelperMethods = connection.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                            webhooksHelperMethods.MethodToExecute = methodName;

                            webhooksHelperMethods.Methods[methodName].InputProperties["SiteURL"].Value = subscription.SiteURL;
                            webhooksHelperMethods.Methods[methodName].InputProperties["ListId"].Value = subscription.ListId;
                            webhooksHelperMethods.Methods[methodName].InputProperties["SubscriptionId"].Value = subscription.SubscriptionId;
                            webhooksHelperMethods.Methods[methodName].InputProperties["ExpirationDateTime"].Value = expirationDate.ToString();
                            webhooksHelperMethods.Methods[methodName].InputProperties["NotificationURL"].Value = notificationUrl;


                            SmartObject result = connection.ExecuteScalar(webhooksHelperMethods);
                            if (result.Properties["k2_Int_Result"].Value == "Success")
                            {
                                // On success the stored expiration becomes the newly computed
                                // date that was sent to the service.
                                UpdateWebhookDetails(Guid.Parse(subscription.ListId), Guid.Parse(subscription.SubscriptionId), expirationDate);
                                // A single success is enough for the method to return true, even
                                // when later subscriptions fail.
                                isSuccess = true;
                            }
                            else
                            {
                                var err = result.Properties["Error"].Value;

                                // A subscription missing on the service side is detected only by
                                // these substrings in the error text; it is then replaced with a
                                // new one instead of being renewed.
                                if (err.Contains("404") || err.Contains("Not Found"))
                                {
                                    var webhookModel = new WebhooksSubscriptionModel()
                                    {
                                        ListId = Guid.Parse(subscription.ListId),
                                        SiteUrl = subscription.SiteURL,
                                        NotificationUrl = notificationUrl,
                                        ExpirationDate = expirationDate
                                    };
                                    // CreateListSubscription throws on failure, which ends the
                                    // loop and makes the method return false.
                                    var s = CreateListSubscription(webhookModel);
                                    // Stores the new subscription id with the same expiration and
                                    // the change token from the old entry, so change reading
                                    // resumes from the same point.
                                    UpdateWebhookDetails(Guid.Parse(subscription.ListId), Guid.Parse(s.SubscriptionId), expirationDate, subscription.ChangeToken);
                                }
                                else
                                {
                                    // Other errors are only logged; the loop continues with the
                                    // next subscription and isSuccess keeps its current value.
                                    var exc = new Exception(err);
                                    using (Logger logger = new Logger())
                                    {
                                        LogMessage(logger, string.Empty, exc, LogType.Error, methodName);
                                    }
                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as Guid.Parse meeting a malformed list or subscription id,
                // stops the remaining subscriptions and makes the method return false.
                using (Logger logger = new Logger())
                {
                    LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                }
                return false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Removes a list webhook through the helper SmartObject's unsubscribe method, sending the
        /// list id, subscription id and site URL. Returns true on Success; any failure, including
        /// the service's Error text raised as an exception, is logged and the method returns false,
        /// so callers never see an exception from here.
        /// </summary>
        public bool DeleteListSubscription(string SiteURL, Guid ListId, string ChangeToken, Guid ClientState, Guid SubscriptionId)
        {
            var methodName = "UnSubscribeListWebhooks";
            bool isSuccessful = false;
            try
            {
                using (Dac dac = this.CreateDac())
                {
                    //Handle utility smartobject methods
                    SmartObjectClientServer connection = new SmartObjectClientServer();
                    using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPICon = connection.CreateConnection())
                    {
                        baseAPICon.Open(_hostServerConnectionString);
                        SmartObject webhooksHelperMethods = connection.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");

                        webhooksHelperMethods.Methods[methodName].InputProperties["ListId"].Value = ListId.ToString();
                        webhooksHelperMethods.Methods[methodName].InputProperties["SubscriptionId"].Value = SubscriptionId.ToString();
                        webhooksHelperMethods.Methods[methodName].InputProperties["SiteURL"].Value = SiteURL;

                        // Here MethodToExecute is set after the inputs; the inputs are addressed
                        // through Methods[methodName] regardless of the order.
                        webhooksHelperMethods.MethodToExecute = methodName;

                        SmartObject methodResult = connection.ExecuteScalar(webhooksHelperMethods);

                        if (methodResult.Properties["k2_Int_Result"].Value == "Success")
                        {
                            isSuccessful = true;
                        }
                        else
                        {
                            // Thrown into the catch below, so the caller gets false and the error
                            // text reaches the log.
                            throw new Exception(methodResult.Properties["Error"].Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                using (Logger logger = new Logger())
                {
                    LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Builds a one-row table describing a list's subscription from the GetSharePointList
        /// procedure, for callers that want the data in tabular form. Each row read replaces the
        /// previous subscription, so with several rows only the last one's values reach the table.
        /// On an exception the error is logged and the table is returned as far as it was built.
        /// </summary>
        public DataTable ProcessListChanges(Guid listId)
        {

            DataTable dataTable = new DataTable("processListChangesResult");

            try
            {

                // The invariant locale keeps sorting and filtering on the table independent of the
                // server's culture.
                dataTable.Locale = CultureInfo.InvariantCulture;

                dataTable.Columns.Add("SiteURL", typeof(string));
                dataTable.Columns.Add("ListId", typeof(Guid));
                dataTable.Columns.Add("SubscriptionId", typeof(Guid));
                dataTable.Columns.Add("ClientState", typeof(Guid));
                dataTable.Columns.Add("ListDisplayName", typeof(string));
                dataTable.Columns.Add("ChangeToken", typeof(string));


                // The row is created before the query but added to the table only after all values
                // are set.
                DataRow dataRow = dataTable.NewRow();
                var subscription = new ListSubscription();
                using (Dac dac = this.CreateDac())
                {
                    object[] param = new object[]
                    {
                        "ListId", listId
                    };

                    using (IDataReader reader = dac.ExecuteReader("[Integration].[GetSharePointList]", param))
                    {
                        // Each row overwrites the subscription, so only the last row read reaches
                        // the table.
                        while (reader.Read())
                        {
                            subscription = new ListSubscription();
                            subscription.SiteURL = reader["SiteURL"] == null ? string.Empty : reader["SiteURL"].ToString();
                            // ListId is taken from the argument, not from the row.
                            subscription.ListId = listId.ToString();
                            subscription.SubscriptionId = reader["SubscriptionId"] == null ? string.Empty : reader["SubscriptionId"].ToString();
                            subscription.ListDisplayName = reader["ListDisplayName"] == null ? string.Empty : reader["ListDisplayName"].ToString();
                            subscription.ChangeToken = reader["ChangeToken"] == null ? string.Empty : reader["ChangeToken"].ToString();

                        }
                    }

                }

                dataRow["SiteURL"] = subscription.SiteURL;
                dataRow["ListId"] = subscription.ListId; ;
                dataRow["SubscriptionId"] = subscription.SubscriptionId;
                dataRow["ListDisplayName"] = subscription.ListDisplayName;
                dataRow["ChangeToken"] = subscription.ChangeToken;

                dataTable.Rows.Add(dataRow);
                return dataTable;

            }
            catch (Exception e)
            {
                using (Logger logger = new Logger())
                {
                    // DataTable.ToString returns the table name, so that name is logged where
                    // other calls log a method name.
                    LogMessage(logger, string.Empty, e, LogType.Error, dataTable.ToString());
                }
            }

            // Reached only after an exception; the table may then have its columns but no row.
            return dataTable;

        }

        /// <summary>
        /// Reads the list's changes since changeToken through the helper SmartObject's list method
        /// and handles each changed item in order: resolve the submitter's email to an FQN, start a
        /// process when the change maps to a remote event, then save that item's change token.
        /// Because the token is saved after each item, a failure partway leaves the stored token at
        /// the last item whose token was saved. Exceptions are logged, not rethrown.
        /// </summary>
        public void ExecuteProcessListChanges(IConfigurationManager configurationManager, string siteURL, Guid listId, string changeToken, string listDisplayName)
        {
            var methodName = "GetChangedListItems";
            try
            {
                using (Dac dac = this.CreateDac())
                {
                    //Handle utility smartobject methods
                    SmartObjectClientServer connection = new SmartObjectClientServer();
                    using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPICon = connection.CreateConnection())
                    {
                        baseAPICon.Open(_hostServerConnectionString);

                        SmartObject webhooksSmartObject = connection.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                        webhooksSmartObject.MethodToExecute = methodName;

                        webhooksSmartObject.ListMethods[methodName].InputProperties["SiteURL"].Value = siteURL;
                        webhooksSmartObject.ListMethods[methodName].InputProperties["ListId"].Value = listId.ToString();
                        // A null changeToken throws here; the catch logs it and no changes are
                        // read.
                        webhooksSmartObject.ListMethods[methodName].InputProperties["ChangeToken"].Value = changeToken.ToString();


                        // ListMethods is used instead of Methods because this call reads rows back
                        // through ExecuteListReader.
                        using (SmartObjectReader webhookObjects = connection.ExecuteListReader(webhooksSmartObject))
                        {
                            while (webhookObjects.Read())
                            {
                                // int.Parse and Enum.Parse throw on unexpected text; either ends
                                // the whole loop, and the remaining changes are left for a later
                                // call.
                                int itemId = int.Parse(webhookObjects["ItemId"].ToString());
                                string operation = webhookObjects["ChangeType"].ToString();
                                string submitter = webhookObjects["UserEmail"].ToString();
                                string newChangeToken = webhookObjects["ChangeToken"].ToString();
                                string sharePointPropertyData = webhookObjects["SharePointPropertyData"].ToString();

                                // ChangeType text must match an enum member name exactly, since
                                // Enum.Parse is called here without ignoring case.
                                var webhookType = (ChangeType)Enum.Parse(typeof(ChangeType), operation);
                                var remoteEventType = EventBusMapHelper.ConvertWebhookToRemoteEventType(webhookType);
                                var submitterFqn = submitter;

                                // A blank email is passed on as the user unchanged; otherwise the
                                // last FQN row returned replaces it, and when no row comes back
                                // the email is kept.
                                if (!string.IsNullOrWhiteSpace(submitter))
                                {
                                    object param = new object[]
                                    {
                                        "Email", submitter
                                    };
                                    using (IDataReader reader = dac.ExecuteReader("[Identity].[GetFQNByEmail]", new object[] { param }))
                                    {
                                        while (reader.Read())
                                        {
                                            submitterFqn = reader["FQN"].ToString();
                                        }
                                    }
                                }

                                // A zero mapping means the change type has no remote event, so no
                                // process starts, yet the token below still moves past the item.
                                if (remoteEventType != 0)
                                {
                                    StartProcess(configurationManager, listId, itemId, submitterFqn, remoteEventType, listDisplayName, siteURL, sharePointPropertyData);
                                }
                                UpdateChangeToken(listId, newChangeToken);
                            }
                        }

                    }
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
        /// Asks the helper SmartObject's reset method for a new change token for the list and
        /// returns it. A null or empty token is rejected, and a result other than Success is raised
        /// with the service's Error text; both leave through the rethrow, so callers get either a
        /// token or an exception.
        /// </summary>
        public string ResetChangeToken(string changeToken, string siteURL, Guid listId)
        {
            string newChangeToken = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(changeToken))
                {
                    throw new ArgumentNullException("Changetoken cannot be empty or null");
                }
                string methodName = "ResetChangeToken";

                //Handle utility smartobject methods
                SmartObjectClientServer connection = new SmartObjectClientServer();
                SmartObject result;
                using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPICon = connection.CreateConnection())
                {
                    baseAPICon.Open(_hostServerConnectionString);
                    SmartObject webhooksResetSmartObject = connection.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                    webhooksResetSmartObject.MethodToExecute = methodName;

                    webhooksResetSmartObject.Methods[methodName].InputProperties["SiteURL"].Value = siteURL;
                    webhooksResetSmartObject.Methods[methodName].InputProperties["ListId"].Value = listId.ToString();
                    webhooksResetSmartObject.Methods[methodName].InputProperties["ChangeToken"].Value = changeToken;

                    result = connection.ExecuteScalar(webhooksResetSmartObject);
                }

                if (result.Properties["k2_Int_Result"].Value == "Success")
                {
                    newChangeToken = result.Properties["ChangeToken"].Value.ToString();
                }
                else
                {
                    throw new Exception(result.Properties["Error"].Value);
                }

                return newChangeToken;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Call a method to remove discarded checkouts on the list
        /// </summary>
        public bool RemoveDiscardedCheckouts(string siteURL, Guid listId)
        {
            // Returns true only on Success; a service error and any exception are both logged and
            // return false, so callers never receive an exception from this method.
            var methodName = "RemoveDiscardedCheckouts";
            try
            {
                using (Dac dac = this.CreateDac())
                {
                    //Handle utility smartobject methods
                    SmartObjectClientServer connection = new SmartObjectClientServer();
                    using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPICon = connection.CreateConnection())
                    {
                        baseAPICon.Open(_hostServerConnectionString);

                        SmartObject smartObject = connection.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                        smartObject.MethodToExecute = methodName;
                        smartObject.Methods[methodName].InputProperties["SiteURL"].Value = siteURL;
                        smartObject.Methods[methodName].InputProperties["ListId"].Value = listId.ToString();

                        SmartObject discardedCheckoutsumullObj = connection.ExecuteScalar(smartObject);
                        if (discardedCheckoutsumullObj.Properties["k2_Int_Result"].Value == "Success")
                        {
                            return true;
                        }
                        else
                        {
                            var ex = new Exception(discardedCheckoutsumullObj.Properties["Error"].Value);
                            using (Logger logger = new Logger())
                            {
                                LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                            }
                            return false;
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                using (Logger logger = new Logger())
                {
                    {
                        LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                    }
                }

                return false;

            }

        }

        /// <summary>
        /// Saves one list's change token; ExecuteProcessListChanges calls it once per handled item,
        /// and each call opens its own Dac.
        /// </summary>
        public void UpdateChangeToken(Guid listId, string changeToken)
        {
            using (Dac dac = this.CreateDac())
            {
                object[] changeTokenParam = new object[]
                {
                    "ListId", listId,
                    "ChangeToken", changeToken
                };

                dac.ExecuteNonQuery("[Integration].[UpdateChangeToken]", new object[] { changeTokenParam });
            }
        }

        /// <summary>
        /// Writes the subscription id, expiration and change token for a list through the
        /// UpdateListWebhookDetails procedure; each null argument is sent as null.
        /// DateTime.MinValue is first raised to SqlDateTime.MinValue, the earliest value SQL
        /// Server's datetime type accepts, and the date is then sent as invariant text without
        /// fractions or time zone.
        /// </summary>
        public void UpdateWebhookDetails(Guid listId, Guid? subscriptionId, DateTime? expirationDateTime = null, string changeToken = null)
        {
            using (Dac dac = this.CreateDac())
            {
                try
                {
                    object parameters;
                    // A nullable compared with DateTime.MinValue is true only when it holds that
                    // exact value, so null passes through untouched; any other date is formatted
                    // as is.
                    if (expirationDateTime == DateTime.MinValue)
                    { expirationDateTime = SqlDateTime.MinValue.Value; }

                    // Example: a time of 14:05:09.750 is written with hour 14, minute 05 and
                    // second 09, and the .750 is dropped by the format.
                    parameters = new object[]
                        {
                        "ListId", listId,
                        "SubscriptionId", subscriptionId == null ? null : subscriptionId.ToString(),
                        "ExpirationDateTime", expirationDateTime == null ? null : ((DateTime)expirationDateTime).ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                        "ChangeToken", changeToken == null ? null : changeToken
                        };
                    dac.ExecuteNonQuery("[Integration].[UpdateListWebhookDetails]", new object[] { parameters });
                }
                catch (Exception e)
                {
                    // Rethrows so that callers such as RenewSubscription see the failure.
                    throw e;
                }


            }
        }

        /// <summary>
        /// Turns one list item change into a message on the event bus. It logs the start, collects
        /// connection settings and stops after a logged warning if any is missing, then looks up
        /// the list's SmartObject name and stops with an information log if there is none. It
        /// builds context data with the item's properties, event type, link id, submitter and an
        /// item reference, wraps it with the host name and connection strings, and queues it.
        /// Errors inside the try are logged, not thrown.
        /// </summary>
        private void StartProcess(IConfigurationManager configurationManager, Guid listId, int listItemId, string userEmail, RemoteEventType changeType, string listTitle, string webUrl, string sharePointPropertyDataString)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            using (Logger logger = new Logger())
            {
                StringBuilder stringBuilder = new StringBuilder();
                // The same link id appears in the start and raised log entries and in the queued
                // context data, tying the log lines to the event.
                Guid eventLogLinkId = Guid.NewGuid();
                stringBuilder.AppendLine(string.Format("Id : {0}", eventLogLinkId));
                stringBuilder.AppendLine(string.Format(Resources.RemoteEventReceiverInvoked, changeType));
                AppendListInfoToString(stringBuilder, listTitle, listId, listItemId);
                LogMessage(logger, stringBuilder.ToString(), null, LogType.Information, "StartProcess");

                // Settings are read again on every call, so configuration changes take effect
                // without a new instance; blank values keep the earlier ones.
                this.CollectConnectionSettings(configurationManager);

                if (this.ConnectionSettingsExist())
                {
                    // RegisterCustomEvents checks existence first, so calling it for each message
                    // adds no duplicate events.
                    if (_registerCustomEventAtRuntime)
                    {
                        RegisterCustomEvents();
                    }

                    try
                    {
                        string submitterFqn = userEmail;
                        string listSmartObject = string.Empty;

                        using (WorkflowIntegrationManager workflowIntegrationManager = new WorkflowIntegrationManager(_hostServerConnectionString))
                        {
                            listSmartObject = workflowIntegrationManager.GetListSiteSmartObjectName(webUrl, listId);
                            if (string.IsNullOrWhiteSpace(listSmartObject))
                            {
                                LogMessage(logger, string.Format(CultureInfo.InvariantCulture, Resources.SmartObjectName_null, listTitle, webUrl), null, LogType.Information, methodName);
                                // Leaving inside the using block still disposes the integration
                                // manager.
                                return;
                            }
                        }

                        var spPropertyModel = new SharePointPropertyData();

                        spPropertyModel.AfterProperties = new Dictionary<string, object>();
                        spPropertyModel.BeforeProperties = new Dictionary<string, object>();

                        // The property JSON must be an object whose values are strings; every pair
                        // goes into AfterProperties while BeforeProperties stays empty. Null or
                        // invalid JSON throws into the catch below.
                        foreach (KeyValuePair<string, string> keyValuePair in JsonConvert.DeserializeObject<Dictionary<string, string>>(sharePointPropertyDataString))
                        {
                            spPropertyModel.AfterProperties.Add(keyValuePair.Key, keyValuePair.Value);
                        }


                        // Parsing the enum's own name gives back the same member, so this equals
                        // casting changeType to int.
                        var eventType = (int)Enum.Parse(typeof(RemoteEventType), changeType.ToString());

                        var contextData = new SharePointContextData(webUrl, listId, eventType, spPropertyModel);
                        contextData.ListTitle = listTitle;
                        contextData.ListItemId = listItemId;

                        var eventTypeField = new ProcessField(ProcessFieldType.Text, "EventType", changeType.ToString());
                        contextData.Fields.Add(eventTypeField);

                        var eventLogLinkIdField = new ProcessField(ProcessFieldType.Text, "EventLogLinkId", eventLogLinkId.ToString());
                        contextData.Fields.Add(eventLogLinkIdField);

                        contextData.UserLogin = submitterFqn;

                        ItemReferenceItem item = new ItemReferenceItem();
                        // The item reference identifies the record by item id, site URL and list
                        // id; the id is written in invariant form.
                        item.Properties.Add(new ItemReferenceItemProperty("ID", listItemId.ToString(CultureInfo.InvariantCulture)));
                        item.Properties.Add(new ItemReferenceItemProperty("com_k2_sharepoint_siteurl", webUrl));
                        item.Properties.Add(new ItemReferenceItemProperty("com_k2_sharepoint_listid", listId));

                        var itemRef = new ItemReference(listSmartObject, "SmartObjectItem");
                        itemRef.Items.Add(item);

                        var itemRefField = new ProcessField(ProcessFieldType.ItemReference, "ItemReferences", itemRef.ToString());
                        contextData.Fields.Add(itemRefField);

                        contextData.EventLogLinkId = eventLogLinkId;

                        var eventData = new ProcessManagerContextData(_hostName, _hostServerConnectionString, _workflowServerConnectionString, contextData);

                        SourceCode.EventBus.ClientAPI.Client eventBusClient = new SourceCode.EventBus.ClientAPI.Client();
                        {
                            using (eventBusClient.Connection = eventBusClient.CreateConnection())
                            {
                                eventBusClient.Connection.Open(_hostServerConnectionString);
                                // The event data is serialized with ToString and queued; the
                                // success entry below is written only after the queue call returns
                                // without error.
                                eventBusClient.QueueMessage(eventData.ToString(), "50E452BE-5A75-4394-BB6D-E802274BEBEF", "0AFE15D2-D5D3-49DD-9CCC-780476DC6891", EventManagement.SharePointEventBusEventData.EventType.ToString());
                            }

                            stringBuilder.Clear();
                            stringBuilder.AppendLine(string.Format("Id : {0}", eventLogLinkId));
                            stringBuilder.AppendLine(string.Format(Resources.Info_StartProcess_EventRaised, changeType));
                            AppendListInfoToString(stringBuilder, listTitle, listId, listItemId);
                            LogMessage(logger, stringBuilder.ToString(), null, LogType.Information, methodName);
                        }



                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and the method returns normally, so
                        // ExecuteProcessListChanges still saves the item's change token.
                        LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Registers each of the three event names taken from the recorder's resources that event
        /// management reports as missing, so repeated calls add nothing new. A failure on one stops
        /// the rest and is logged, not thrown.
        /// </summary>
        private void RegisterCustomEvents()
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            try
            {
                EventManagement eventManagement = new EventManagement(_hostServerConnectionString);

                string eventName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterEventName;
                if (!eventManagement.CustomEventExists(eventName))
                    eventManagement.RegisterEvent(eventName);

                eventName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterInitializerEventName;
                if (!eventManagement.CustomEventExists(eventName))
                    eventManagement.RegisterEvent(eventName);

                eventName = SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties.Resources.ProcessStarterWebhookEventName;
                if (!eventManagement.CustomEventExists(eventName))
                    eventManagement.RegisterEvent(eventName);
            }
            catch (Exception ex)
            {
                using (Logger logger = new Logger())
                {
                    LogMessage(logger, string.Empty, ex, LogType.Error, methodName);
                }
            }
        }

        #endregion Integration


        #region HelperFunctions
        /// <summary>
        /// When both exist, settings take priority over the provider; every call returns a new Dac
        /// that the caller disposes through its using block.
        /// </summary>
        private Dac CreateDac()
        {
            if (_dacSettings != null)
            {
                return _dacSettings.Create();
            }
            return new Dac(_provider, HostServerDB);
        }

        private void AppendListInfoToString(StringBuilder stringBuilder, string listTitle, Guid listId, int listItemId)
        {
            stringBuilder.AppendLine(string.Format(Resources.ListDisplayName, listTitle));
            stringBuilder.AppendLine(string.Format(Resources.ListId, listId));
            stringBuilder.AppendLine(string.Format(Resources.ListItemId, listItemId));
        }

        /// <summary>
        /// Requires the host server connection string, host name and workflow connection string;
        /// the HostServerDB string is not checked. Example: a missing host name alone makes this
        /// log a warning and return false.
        /// </summary>
        private bool ConnectionSettingsExist()
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (_hostServerConnectionString != string.Empty && _hostName != String.Empty && _workflowServerConnectionString != string.Empty)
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
        /// Copies each configured variable that is not blank into its field, so a blank or missing
        /// variable keeps the field's earlier value. Each variable is read twice, once to test and
        /// once to store. The runtime registration flag comes from the application's configuration
        /// file rather than from the configuration manager.
        /// </summary>
        public void CollectConnectionSettings(IConfigurationManager configurationManager)
        {
            if (!String.IsNullOrWhiteSpace(configurationManager.GetVariable(HostServerDBConnectionStringToken)))
            {
                _hostServerDBConnectionString = configurationManager.GetVariable(HostServerDBConnectionStringToken);
            }

            if (!String.IsNullOrWhiteSpace(configurationManager.GetVariable(HostServerConnectionStringToken)))
            {
                _hostServerConnectionString = configurationManager.GetVariable(HostServerConnectionStringToken);
            }

            if (!String.IsNullOrWhiteSpace(configurationManager.GetVariable(WorkflowServerConnectionStringToken)))
            {
                _workflowServerConnectionString = configurationManager.GetVariable(WorkflowServerConnectionStringToken);
            }

            if (!String.IsNullOrWhiteSpace(configurationManager.GetVariable(HostNameToken)))
            {
                _hostName = configurationManager.GetVariable(HostNameToken);
            }

            // A missing key leaves the flag as it was; a present value that is not a boolean, such
            // as "yes", sets it to false.
            if (ConfigurationManager.AppSettings["RegisterCustomEventAtRuntime"] != null )
            {
                if (!bool.TryParse(ConfigurationManager.AppSettings["RegisterCustomEventAtRuntime"], out _registerCustomEventAtRuntime))
                {
                    //Value couldnot be converted to bool. Assign the default value false.
                    _registerCustomEventAtRuntime = false;
                }
            }

        }

        //Keep Here As Use By Other Methods in this class
        public void LogMessage(Logger logger, string message, Exception exception, SourceCode.SharePoint15.Utilities.LogType logtype, string methodName)
        {
            // Information passes the message as three text arguments, warnings pass it once, and
            // errors pass the exception with it; any other log type writes nothing.
            switch (logtype)
            {
                case LogType.Information:
                    logger.LogInformation(LogSourceTypes.EventBusProcessManager, ExecutingAssembly,
                       ExecutingClass, methodName, message, message, message);
                    break;

                case LogType.Warning:
                    logger.LogWarning(LogSourceTypes.EventBusProcessManager, ExecutingAssembly,
                       ExecutingClass, methodName, message);
                    break;

                case LogType.Error:
                    logger.LogError(LogSourceTypes.EventBusProcessManager,
                        ExecutingAssembly, ExecutingClass, methodName, exception, message);
                    break;
                default:
                    break;
            }
        }
        #endregion

    }

}
