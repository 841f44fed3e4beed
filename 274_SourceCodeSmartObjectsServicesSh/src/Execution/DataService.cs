/*
 * Integrates list webhooks by calling SharePoint REST endpoints with bearer tokens and by reading
 * and writing integration tables in the host-server database. Most REST-facing methods return a
 * DataTable whose row carries a Success or Failed status and an Error text, or the table from
 * Execute.FormatAndLogException when an exception is caught. GetListChangesExec pages through list
 * changes via the private GetListChanges, classifies each change from item version history, and
 * records checkout state through ValidateCheckoutStatus and its stored-procedure helpers. Each
 * HTTP request blocks on Task.Run, and GetOpenConnection reads a static connection string that the
 * three-argument constructor sets for every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Data;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Utilities;
using SourceCode.Security.OAuth;
using SourceCode.Security.OAuth.Common.Helpers;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Enums;
using SourceCode.SmartObjects.Services.SharePoint.Integration.HelperClasses;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using IDataService = SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces.IDataService;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    internal class DataService : IDataService
    {
        #region Fields

        /// <summary>
        /// Supplies the marshalling objects, logging, app settings and SmartObject execution used
        /// throughout; both constructors throw ArgumentNullException before it could be null.
        /// </summary>
        private readonly Execute _execute;
        /// <summary>
        /// Read only by UpdateProcessScheduleInfo to open its SmartObject connection, and assigned
        /// only by the three-argument constructor, so that method needs an instance built that way.
        /// </summary>
        public string _hostServerConnectionString = "";
        /// <summary>
        /// Resolves hosted services by type or name: the logger, the event processor and the OAuth
        /// service all come from here.
        /// </summary>
        public IServiceMarshalling _serviceMarshalling;
        /// <summary>
        /// Provides the security-manager default server session used for tokens and the
        /// configuration-manager feature status read by CheckIfWorkflowIsOffice.
        /// </summary>
        public IServerMarshaling _serverMarshalling;
        /// <summary>
        /// Static, so one value is shared by every DataService; each call to the three-argument
        /// constructor replaces it for all instances, while the one-argument constructor leaves
        /// whatever was set last.
        /// </summary>
        private static string _sqlConnectionString = "";
        private int _serviceTimeOut = 60000;
        /// <summary>
        /// Name handed to Dac to pick the host-server database connection; several methods declare
        /// a local constant with the same value.
        /// </summary>
        private const string HostServerDBConnectionStringToken = "HostserverDB";
        /// <summary>
        /// Assigned only by the three-argument constructor; GetListChangesExec calls it without a
        /// null check, so that method depends on an instance created with that constructor.
        /// </summary>
        private ILogger _logger;
        #endregion

        #region Public Helpers

        /// <summary>
        /// Builds a connection from the static connection string and returns it already open; the
        /// caller owns it, and every caller in this class disposes it with a using block.
        /// </summary>
        internal static SqlConnection GetOpenConnection()
        {
            var openedConnection = new SqlConnection(_sqlConnectionString);

            // Impersonating a zero token reverts to the process identity, so Open runs as the
            // service account rather than any impersonated caller; the returned connection keeps
            // working after the context is undone when the using block exits on return.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                openedConnection.Open();
                return openedConnection;
            }
        }

        #endregion

        #region Get or Set Properties

        /// <summary>
        /// Gets or Sets Timeout
        /// </summary>
        public int ServiceTimeOut
        {
            get { return _serviceTimeOut; }
            set { _serviceTimeOut = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Copies only the two marshalling objects; it sets neither connection string nor the
        /// logger, so database methods rely on the static string set by an earlier three-argument
        /// construction.
        /// </summary>
        public DataService(Execute execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            _execute = execute;

            _serverMarshalling = execute._serverMarshalling;
            _serviceMarshalling = execute._serviceMarshalling;
        }

        /// <summary>
        /// Stores both connection strings, copies the marshalling objects from the Execute instance
        /// and resolves the logger, which must happen after _serviceMarshalling is assigned because
        /// the lookup goes through it.
        /// </summary>
        public DataService(Execute execute, string connectionString, string hostServerConnectionString)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            _execute = execute;
            if (string.IsNullOrWhiteSpace(connectionString)) _sqlConnectionString = "";
            _sqlConnectionString = connectionString;
            if (string.IsNullOrWhiteSpace(hostServerConnectionString)) _hostServerConnectionString = "";
            _hostServerConnectionString = hostServerConnectionString;

            _serverMarshalling = execute._serverMarshalling;
            _serviceMarshalling = execute._serviceMarshalling;

            // The hosted service is looked up by its interface type and cast; the cast throws if
            // the returned object is not an ILogger.
            _logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));
        }

        #endregion

        /// <summary>
        /// Forwards unchanged to the Execute instance, which runs the named scalar SmartObject
        /// method with the given inputs.
        /// </summary>
        public SmartObject ExecuteScalarSmo(string smartObjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            return _execute.ExecuteScalarSmo(smartObjectName, methodName, inputProperties);
        }

        /// <summary>
        /// Obtains an app-only bearer token for the site: the site's realm from configuration names
        /// the OAuth resource, the audience comes from GetResourceAudience, and the token is
        /// requested for the server's default session. Any exception is logged and null is
        /// returned, so callers receive null rather than an exception.
        /// </summary>
        public string GetAuthToken(string siteUrl)
        {
            string oAuthToken = "";
            try
            {
                var spSiteInfo = ConfigHelper.GetSPSiteInfo(siteUrl);
                string appOnlyRealmResource = ConfigHelper.GenerateMSOAppOnlyResourceName(spSiteInfo.RealmGuid);
                // The last argument requests a forced refresh; the session cookie comes from the
                // security manager's default server session rather than from a calling user.
                var token = GetOAuthTokenBySession(_serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession(), appOnlyRealmResource, GetResourceAudience(siteUrl), true);
                oAuthToken = token.AccessToken;
            }
            catch (Exception e)
            {
                var exceptionMessage = "Get AuthToken";
                _execute.LogException(e, exceptionMessage, "");
                return null;
            }
            return oAuthToken;
        }

        /// <summary>
        /// Returns a single-row table describing one app from the tenant app catalog. On success
        /// the row is filled from the deserialized metadata; on a non-success HTTP status it holds
        /// Failed and the response text; on an exception the table from FormatAndLogException is
        /// returned instead, with a different column set.
        /// </summary>
        public DataTable GetSPFXAppDetails(string siteUrl, string oAuthToken)
        {
            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("AppCatalogVersion", typeof(string));
            resultTable.Columns.Add("Deployed", typeof(bool));
            resultTable.Columns.Add("ID", typeof(Guid));
            resultTable.Columns.Add("IsEnabled", typeof(bool));
            resultTable.Columns.Add("ProductId", typeof(Guid));
            resultTable.Columns.Add("Title", typeof(string));
            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            resultTable.AcceptChanges();

            // Created before the request so the lambda can fill it on failure; on success it is
            // replaced by the row built in ConvertAppMetadataToDataRow, and only the replacement
            // is added to the table.
            var resultRow = resultTable.NewRow();
            try
            {
                // TrimEnd removes trailing slashes, so a site URL with or without a final slash
                // yields the same endpoint.
                var getSubscriptionsUrl = $"{siteUrl.TrimEnd(new char[] { '/' })}/_api/web/tenantappcatalog/AvailableApps/GetById('00000000-0000-0000-0000-000000000000')";

                var httpClient = new HttpClient();
                // The full endpoint is the base address, and the request below uses an empty
                // relative URI so it hits exactly that address.
                httpClient.BaseAddress = new Uri(getSubscriptionsUrl);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                AppMetadataResponse resultData = new AppMetadataResponse();
                // Task.Run plus Wait makes the call synchronous; an exception inside the lambda
                // reaches the catch below wrapped in an AggregateException.
                Task.Run(async () =>
                {
                    var response = await httpClient.GetAsync(string.Empty);
                    var jsonString = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is deserialized only for a success status; error bodies are not
                        // parsed, and the Error column receives the HttpResponseMessage's text
                        // form.
                        resultData = JsonConvert.DeserializeObject<AppMetadataResponse>(jsonString.ToString());
                        resultRow = ConvertAppMetadataToDataRow(resultData, resultTable);
                        resultRow["k2_Int_Result"] = "Success";
                    }
                    else
                    {
                        resultRow["k2_Int_Result"] = "Failed";
                        resultRow["Error"] = response.ToString();
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                var exceptionMessage = "Get SPFX App Details";
                return _execute.FormatAndLogException(ex, exceptionMessage, "");
            }

            resultTable.Rows.Add(resultRow);
            return resultTable;
        }

        /// <summary>
        /// Creates a webhook subscription by POSTing a JSON body with resource, notificationUrl and
        /// expirationDateTime to the list's subscriptions collection, and returns one row with the
        /// created subscription's fields and a Success status, or Failed with the response text.
        /// </summary>
        public DataTable QuerySubscribeListWebhooks(string siteUrl, Guid listId, string notificationUrl,
            DateTime expirationDateTime, string clientState, string oAuthToken)
        {
            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("NotificationUrl", typeof(string));
            resultTable.Columns.Add("SubscriptionId", typeof(Guid));
            resultTable.Columns.Add("ExpirationDateTime", typeof(DateTime));
            resultTable.Columns.Add("Resource", typeof(string));
            resultTable.Columns.Add("ClientState", typeof(string));
            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            resultTable.AcceptChanges();

            var resultRow = resultTable.NewRow();


            try
            {
                // Trailing slashes are trimmed from the site URL for the request address, while
                // the resource value below uses the site URL exactly as given.
                var addSubscriptionsUrl =
                    $"{siteUrl.TrimEnd(new char[] { '/' })}/_api/web/lists('{listId}')/subscriptions";


                var resource = $"{siteUrl}/_api/web/lists('{listId}')";
                // The JSON is assembled by string concatenation, so the values are inserted
                // verbatim between quotes.
                var builder = new StringBuilder();
                builder.Append("{");
                builder.Append("\"resource\": \"" + resource + "\",");
                builder.Append("\"notificationUrl\": \"" + notificationUrl + "\",");
                // The format keeps the offset: a local time of 14:05:09 in a +02:00 zone renders
                // as 14:05:09+02:00 after the date and the T separator.
                builder.Append("\"expirationDateTime\": \"" +
                               expirationDateTime.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\"");
                builder.Append("}");

                var httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(addSubscriptionsUrl);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var content = new StringContent(builder.ToString(), Encoding.UTF8, "application/json");


                var jsonPostSubRq = new Subscriberesponse();
                Task.Run(async () =>
                {
                    var response = await httpClient.PostAsync(string.Empty, content);
                    var result = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        jsonPostSubRq =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<Subscriberesponse>(result.ToString());
                        // Uses the Subscriberesponse overload, which also fills ClientState; this
                        // table has that column, unlike the one in GetListSubscriptions.
                        resultRow = ConvertSubscriptionToDataRow(jsonPostSubRq, resultTable);
                        resultRow["k2_Int_Result"] = "Success";
                    }
                    else
                    {
                        resultRow["k2_Int_Result"] = "Failed";
                        resultRow["Error"] = response.ToString();
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                var exceptionMessage = "Query Subscribe List Webhooks";
                return _execute.FormatAndLogException(ex, exceptionMessage, "");
            }

            resultTable.Rows.Add(resultRow);
            return resultTable;
        }

        /// <summary>
        /// Updates an existing subscription with a PATCH carrying the same JSON shape as the
        /// subscribe call, and returns one row with only the status and Error columns. There is no
        /// try/catch here, so a failed connection or a malformed URL propagates to the caller
        /// instead of being logged and formatted.
        /// </summary>
        public DataTable QueryUpdateWebhookSubscription(string siteUrl, Guid listId, Guid subscriptionId,
            string notificationUrl, DateTime expirationDateTime, string clientState, string oAuthToken)
        {
            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            resultTable.AcceptChanges();

            var resultRow = resultTable.NewRow();

            var updateSubscriptionsUrl =
                $"{siteUrl.TrimEnd(new char[] { '/' })}/_api/web/lists('{listId}')/subscriptions('{subscriptionId}')";
            var resource = $"{siteUrl}/_api/web/lists('{listId}')";
            var builder = new StringBuilder();
            builder.Append("{");
            builder.Append("\"resource\": \"" + resource + "\",");
            builder.Append("\"notificationUrl\": \"" + notificationUrl + "\",");
            builder.Append("\"expirationDateTime\": \"" +
                           expirationDateTime.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\"");
            builder.Append("}");

            var httpClient = new HttpClient();
            var serviceUri = new Uri(updateSubscriptionsUrl);
            httpClient.BaseAddress = serviceUri;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var content = new StringContent(builder.ToString(), Encoding.UTF8, "application/json");

            Task.Run(async () =>
            {
                // The PATCH is built as a custom HttpMethod with the absolute URI and sent through
                // SendAsync, so the base address is not what selects the endpoint.
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), serviceUri) { Content = content };
                var response = await httpClient.SendAsync(request);


                if (response.IsSuccessStatusCode)
                {
                    resultRow["k2_Int_Result"] = "Success";
                }
                else
                {
                    resultRow["k2_Int_Result"] = "Failed";
                    resultRow["Error"] = response.ToString();
                }
            }).Wait();

            resultTable.Rows.Add(resultRow);

            return resultTable;
        }

        /// <summary>
        /// Deletes one subscription with an HTTP DELETE on its URL and returns one row with
        /// Success, or Failed with the response's reason phrase rather than its full text.
        /// </summary>
        public DataTable UnSubscribeListWebhooks(string siteUrl, Guid listId, Guid subscriptionId, string oAuthToken)
        {
            var isSuccess = false;

            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            // Unlike the other builders, AcceptChanges is not called here; the table has only
            // columns, so no row state is affected.
            var resultRow = resultTable.NewRow();

            try
            {
                var unSubscribeUrl = $"{siteUrl.TrimEnd(new char[] { '/' })}/_api/web/lists('{listId}')/subscriptions('{subscriptionId}')";

                var httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(unSubscribeUrl);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


                Task.Run(async () =>
                {
                    var response = await httpClient.DeleteAsync(string.Empty);
                    isSuccess = response.IsSuccessStatusCode;

                    if (isSuccess)
                    {
                        resultRow["k2_Int_Result"] = "Success";
                    }
                    else
                    {
                        resultRow["k2_Int_Result"] = "Failed";
                        resultRow["Error"] = response.ReasonPhrase;
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "UnSubscribe List Webhooks", "");
            }

            resultTable.Rows.Add(resultRow);

            return resultTable;
        }

        /// <summary>
        /// Lists a list's webhook subscriptions, one row per subscription tagged with listTitle.
        /// When listTitle is non-empty the list is addressed by title instead of by id. A
        /// non-success status yields a single Failed row and no subscription rows; an exception
        /// yields the table from FormatAndLogException.
        /// </summary>
        public DataTable GetListSubscriptions(string siteUrl, Guid listId, string listTitle, string oAuthToken)
        {
            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("NotificationURL", typeof(string));
            resultTable.Columns.Add("SubscriptionId", typeof(Guid));
            resultTable.Columns.Add("ExpirationDateTime", typeof(DateTime));
            resultTable.Columns.Add("Resource", typeof(string));
            resultTable.Columns.Add("K2_Int_ListTitle", typeof(string));
            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            resultTable.AcceptChanges();

            DataRow resultRow = null;
            // Starts as an empty list so the loop below adds nothing when the request failed.
            var subscriptions = new List<JObject>();

            try
            {
                // The site URL is not trimmed here, so a trailing slash on it produces a double
                // slash before _api.
                var getSubscriptionsUrl = new Uri(siteUrl + $"/_api/web/lists('{listId}')/subscriptions");
                if (!string.IsNullOrEmpty(listTitle))
                    getSubscriptionsUrl = new Uri(siteUrl + $"/_api/web/lists/getbytitle('{listTitle}')/subscriptions");


                var httpClient = new HttpClient();
                httpClient.BaseAddress = getSubscriptionsUrl;
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                Task.Run(async () =>
                {
                    var response = await httpClient.GetAsync(string.Empty);
                    var jsonString = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        subscriptions = JsonConvert.DeserializeObject<QuerySubscriptionsResult>(jsonString).Subscriptions;
                    }
                    else
                    {
                        resultRow = resultTable.NewRow();
                        resultRow["k2_Int_Result"] = "Failed";
                        resultRow["Error"] = response.ToString();
                        resultTable.Rows.Add(resultRow);
                    }
                }).Wait();

                foreach (var subscription in subscriptions)
                {
                    resultRow = null;
                    // Each JObject is turned back into text and deserialized as a Subscription;
                    // the Subscription overload writes NotificationURL, which matches this table's
                    // column name exactly.
                    resultRow = ConvertSubscriptionToDataRow(Newtonsoft.Json.JsonConvert.DeserializeObject<Subscription>(subscription.ToString()), resultTable);
                    resultRow["K2_Int_ListTitle"] = listTitle;
                    resultTable.Rows.Add(resultRow);
                }

                return resultTable;
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Get List Subscriptions", "");
            }
        }

        /// <summary>
        /// Copies id, expiration, notification URL and resource into a new row of the given table
        /// without adding it; the caller sets the status and adds the row. Column lookup by name
        /// falls back to a case-insensitive match, so NotificationURL also resolves in tables that
        /// declare NotificationUrl.
        /// </summary>
        private DataRow ConvertSubscriptionToDataRow(Subscription subscription, DataTable dataTable)
        {
            var dataRow = dataTable.NewRow();
            dataRow["SubscriptionId"] = subscription.id;
            dataRow["ExpirationDateTime"] = subscription.expirationDateTime;
            dataRow["NotificationURL"] = subscription.notificationUrl;
            dataRow["Resource"] = subscription.resource;

            return dataRow;
        }

        /// <summary>
        /// Reads one subscription by list and subscription id and returns a single row with its
        /// fields and Success, or a Failed row with the response text. The whole body, including
        /// table setup, is inside the try, so any exception becomes the FormatAndLogException
        /// table.
        /// </summary>
        public DataTable GetSubscriptionDetails(string siteUrl, Guid listId, Guid subscriptionId, string oAuthToken)
        {
            try
            {
                var resultTable = new DataTable();
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("NotificationUrl", typeof(string));
                resultTable.Columns.Add("SubscriptionId", typeof(Guid));
                resultTable.Columns.Add("ExpirationDateTime", typeof(DateTime));
                resultTable.Columns.Add("Resource", typeof(string));
                resultTable.Columns.Add("k2_Int_Result", typeof(string));
                resultTable.Columns.Add("Error", typeof(string));
                resultTable.AcceptChanges();


                DataRow resultRow = null;
                Subscription subscription = null;

                var getSubscriptionDetailsUrl = new Uri(siteUrl.TrimEnd(new char[] { '/' }) +
                                                        $"/_api/web/lists('{listId}')/subscriptions('{subscriptionId}')");

                var httpClient = new HttpClient();
                httpClient.BaseAddress = getSubscriptionDetailsUrl;
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                Task.Run(async () =>
                {
                    var response = await httpClient.GetAsync(string.Empty);
                    var jsonString = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        subscription = JsonConvert.DeserializeObject<Subscription>(jsonString);
                        resultRow = ConvertSubscriptionToDataRow(subscription, resultTable);
                        resultRow["k2_Int_Result"] = "Success";
                    }
                    else
                    {
                        resultRow = resultTable.NewRow();
                        resultRow["k2_Int_Result"] = "Failed";
                        resultRow["Error"] = response.ToString();
                    }
                }).Wait();

                resultTable.Rows.Add(resultRow);

                return resultTable;
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Get Subscription Details", "");
            }
        }

        /// <summary>
        /// Returns a single row holding the site URL, list id and an app-only token from
        /// GetAuthToken; the AuthToken column is null when token retrieval failed, because
        /// GetAuthToken logs and returns null instead of throwing.
        /// </summary>
        public DataTable GetListChanges(string siteUrl, Guid listID, string changeToken)
        {
            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("SiteUrl", typeof(string));
            resultTable.Columns.Add("ListId", typeof(Guid));
            resultTable.Columns.Add("AuthToken", typeof(string));
            resultTable.AcceptChanges();

            try
            {
                //default token starts here
                if (string.IsNullOrWhiteSpace(changeToken))
                {
                    // When no token is given one is formatted in the five-part semicolon layout
                    // that GetListChangesExec parses: the list id fills the third part and the
                    // ticks of a UTC moment two days before now fill the fourth.
                    var defaultChangeTokenString = "1;3;{0};{1};-1";
                    var listIdString = listID.ToString();
                    var changeDate = DateTime.Now;
                    changeDate = changeDate.AddDays(-2);
                    changeDate = changeDate.ToUniversalTime();
                    changeToken = string.Format(defaultChangeTokenString, listIdString, changeDate.Ticks.ToString());
                }
                var siteInfo = ConfigHelper.GetSPSiteInfo(siteUrl);
                var oAuthToken = GetAuthToken(siteUrl);

                var resultRow = resultTable.NewRow();
                resultRow["SiteUrl"] = siteUrl;
                resultRow["ListId"] = listID;
                resultRow["AuthToken"] = oAuthToken;

                resultTable.Rows.Add(resultRow);
                return resultTable;
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Get List Changes", "");
            }
        }

        /// <summary>
        /// Turns every change since changeToken into a row: change type, list and item ids, change
        /// token, editor email and a JSON object of properties. Item changes are reclassified from
        /// version history and checkout records, attachment adds are tied to their item, file
        /// deletes are dropped, and other changes clear stored checkout state. Any exception,
        /// including a malformed token or a failed lookup, returns the FormatAndLogException table
        /// instead of partial rows.
        /// </summary>
        public DataTable GetListChangesExec(string siteUrl, Guid listID, string changeToken, string oAuthToken)
        {

            var methodName = MethodBase.GetCurrentMethod().Name;
            var resultTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };

            resultTable.Columns.Add("ChangeType", typeof(string));
            resultTable.Columns.Add("ListId", typeof(Guid));
            resultTable.Columns.Add("ItemId", typeof(int));
            resultTable.Columns.Add("UserEmail", typeof(string));
            resultTable.Columns.Add("ListTitel", typeof(string));
            resultTable.Columns.Add("ChangeToken", typeof(string));
            resultTable.Columns.Add("SharePointPropertyData", typeof(string));
            resultTable.AcceptChanges();
            try
            {
                _logger.LogDebugMessage("Execute.GetListChangesExec", "Entering - GetListChangesExec(string siteUrl, Guid listID, string changeToken, string oAuthToken)");
                _logger.LogDebugMessage("Execute.GetListChangesExec", $"siteUrl: {siteUrl} listId: {listID}changeToken: {changeToken}");

                // Calls the private paging overload, so all changes since the token are fetched
                // before any row is built; a failed page simply ends paging with fewer changes.
                var spChanges = GetListChanges(siteUrl, listID, changeToken, oAuthToken);
                _logger.LogDebugMessage("Execute.GetListChangesExec", $"GetListChanges done {spChanges.IsSuccess}");

                // A null changeToken throws here, and a five-part token whose fourth part is not a
                // number throws in Int64.Parse; either way the catch returns the error table.
                string[] changeTokenArray = changeToken.Split(';');
                Int64 changeTokenDate = DateTime.Now.Ticks;

                if (changeTokenArray.Count() == 5)
                {
                    changeTokenDate = Int64.Parse(changeTokenArray[changeTokenArray.Count() - 2].ToString());
                }

                DateTime lastChangeDate = new DateTime(changeTokenDate);
                _logger.LogDebugMessage("Execute.GetListChangesExec", $"Got spChanges {spChanges.Value.Count}");

                foreach (var item in spChanges.Value)
                {
                    // Only changes that arrived as NoChange are skipped here; changes reclassified
                    // to NoChange further down still produce a row.
                    if (item.ChangeType == ChangeType.NoChange)
                    {
                        _logger.LogDebugMessage("Execute.GetListChangesExec", "Nochange");
                        continue;
                    }
                    var row = resultTable.NewRow();
                    var dictionary = new Dictionary<string, string>();

                    // Each change's own token is parsed the same way: with exactly five parts, the
                    // fourth is read as ticks, otherwise the current time is used.
                    string[] currentChangeTokenArray = item.ChangeToken.StringValue.Split(';');
                    Int64 currentChangeTokenDate = DateTime.Now.Ticks;

                    if (currentChangeTokenArray.Count() == 5)
                    {
                        currentChangeTokenDate = Int64.Parse(currentChangeTokenArray[currentChangeTokenArray.Count() - 2].ToString());
                    }

                    DateTime currentChangeDate = new DateTime(currentChangeTokenDate);
                    _logger.LogDebugMessage("Execute.GetListChangesExec", $"changeDate: {currentChangeDate}");

                    // Two minutes are added to form the cutoff for versions. Example: a token time
                    // of 10:00:00 gives a cutoff of 10:02:00, so a version modified at 10:01 is
                    // eligible and one modified at 10:03 is not. No time-zone conversion is
                    // applied to either side of the comparison.
                    currentChangeDate = currentChangeDate.AddMinutes(2);

                    Editor editor = null;
                    #region Item
                    // Item branch: any non-delete change reported as SP.ChangeItem.
                    if (item.ChangeType != ChangeType.DeleteObject && item.odatatype == "SP.ChangeItem")
                    {
                        _logger.LogDebugMessage("Execute.GetListChangesExec", $"ChangeItemId: {item.ItemId}");

                        // An item change is dropped when the same batch holds a file delete with
                        // the identical Time, so such item changes do not produce a row.
                        if (spChanges.Value.Where(x => (x.Time == item.Time && x.ChangeType == ChangeType.DeleteObject && x.odatatype == "SP.ChangeFile")).Any())
                        {
                            continue;
                        }

                        // One REST call per item change; a failed call leaves Value null, the
                        // null-conditional queries below then yield null, and the change ends up
                        // as NoChange.
                        var versionResponse = GetListItemVersions(siteUrl, oAuthToken, item.ListId, item.ItemId);

                        _logger.LogDebugMessage("Execute.GetListChangesExec", $"GetListItemVersions {versionResponse.IsSuccess}");

                        // Picks the newest version modified at or before the cutoff, and the next
                        // line picks the one before it. Example: versions at 09:00, 09:30 and
                        // 10:05 with a 10:02 cutoff give 09:30 as current and 09:00 as previous.
                        // Modified values are parsed with the current culture.
                        var entityDetails = versionResponse.Value?.Where(x => DateTime.Parse(x["Modified"].ToString()) <= currentChangeDate).OrderByDescending(l => DateTime.Parse(l["Modified"].ToString())).FirstOrDefault();
                        var oldEntityDetails = versionResponse.Value?.Where(x => DateTime.Parse(x["Modified"].ToString()) <= currentChangeDate).OrderByDescending(l => DateTime.Parse(l["Modified"].ToString())).Skip(1).FirstOrDefault();
                        _logger.LogDebugMessage("Execute.GetListChangesExec", $"ChangeType: {item.ChangeType}");

                        // For an add, every non-null flattened property of the current version
                        // goes into the property data.
                        if (item.ChangeType == ChangeType.Add)
                        {
                            if (entityDetails == null)
                            {
                                // The row is still emitted with ChangeType NoChange and an empty
                                // property object.
                                item.ChangeType = ChangeType.NoChange;
                            }
                            else
                            {
                                editor = JsonConvert.DeserializeObject<Editor>(entityDetails["Editor"].ToString());
                                foreach (var val in JsonHelper.DeserializeAndFlatten(entityDetails.ToString()))
                                {
                                    if (val.Value == null) continue;
                                    dictionary.Add(val.Key, val.Value.ToString());
                                }
                            }
                        }
                        else if (item.ChangeType == ChangeType.Update)
                        {
                            if (entityDetails == null)
                            {
                                item.ChangeType = ChangeType.NoChange;
                            }
                            else
                            {
                                // Detects a document's first version with a CheckoutUser field and
                                // no earlier version, where checkout state decides the type
                                // instead of a property diff.
                                bool contiansCheckoutUser = entityDetails.ContainsKey("CheckoutUser");
                                if (entityDetails["VersionLabel"].ToString() == "1.0" && oldEntityDetails == null && contiansCheckoutUser)
                                {
                                    var listDetail = GetListDetails(siteUrl, item.ListId, oAuthToken);
                                    // ForceCheckout is read from the list's properties and taken
                                    // as false when absent or empty; a non-boolean text makes
                                    // bool.Parse throw.
                                    var forceCheckout = listDetail.Value[0].ContainsKey("ForceCheckout") && !string.IsNullOrEmpty(listDetail.Value[0]["ForceCheckout"].ToString()) ? bool.Parse(listDetail.Value[0]["ForceCheckout"].ToString()) : false;
                                    // Mapping in this branch: NewCheckout becomes ItemCheckedOut,
                                    // CheckedOut becomes NoChange, and an empty status on a
                                    // force-checkout list becomes ItemCheckedIn. A CheckedIn
                                    // status, or an empty one without force checkout, leaves the
                                    // change as Update.
                                    var status = ValidateCheckoutStatus(item, entityDetails, contiansCheckoutUser);
                                    if (status == CheckoutStatus.NewCheckout.ToString())
                                    {
                                        item.ChangeType = ChangeType.ItemCheckedOut;
                                    }
                                    else if (status == CheckoutStatus.CheckedOut.ToString())
                                    {
                                        item.ChangeType = ChangeType.NoChange;
                                    }
                                    else if (string.IsNullOrEmpty(status) && forceCheckout)
                                    {
                                        item.ChangeType = ChangeType.ItemCheckedIn;
                                    }
                                    // In this first-version case all non-null properties are
                                    // reported, as for an add, rather than a diff.
                                    editor = JsonConvert.DeserializeObject<Editor>(entityDetails["Editor"].ToString());

                                    foreach (var val in JsonHelper.DeserializeAndFlatten(entityDetails.ToString()))
                                    {
                                        if (val.Value == null) continue;
                                        dictionary.Add(val.Key, val.Value.ToString());
                                    }
                                }
                                else
                                {
                                    if (oldEntityDetails != null)
                                    {
                                        // With a previous version available, checkout state maps
                                        // NewCheckout to ItemCheckedOut, CheckedIn to
                                        // ItemCheckedIn and CheckedOut to NoChange; an empty
                                        // status keeps Update. This call may insert or delete a
                                        // checkout record as a side effect.
                                        var status = ValidateCheckoutStatus(item, entityDetails, contiansCheckoutUser);
                                        if (status == CheckoutStatus.NewCheckout.ToString())
                                        {
                                            item.ChangeType = ChangeType.ItemCheckedOut;
                                        }
                                        else if (status == CheckoutStatus.CheckedIn.ToString())
                                        {
                                            item.ChangeType = ChangeType.ItemCheckedIn;
                                        }
                                        else if (status == CheckoutStatus.CheckedOut.ToString())
                                        {
                                            item.ChangeType = ChangeType.NoChange;
                                        }

                                        editor = JsonConvert.DeserializeObject<Editor>(entityDetails["Editor"].ToString());
                                        Dictionary<string, object> entityDetailsdictionary = JsonHelper.DeserializeAndFlatten(entityDetails.ToString());
                                        Dictionary<string, object> oldEntityDetailsdictionary = JsonHelper.DeserializeAndFlatten(oldEntityDetails.ToString());

                                        // Only properties present and non-null in both versions
                                        // with differing text are kept. Example: Title changing
                                        // from A to B is reported, while a property that exists
                                        // only in the current version is not.
                                        foreach (var val in entityDetailsdictionary)
                                        {
                                            if (val.Value != null && oldEntityDetailsdictionary.ContainsKey(val.Key) && oldEntityDetailsdictionary[val.Key] != null && val.Value.ToString() != oldEntityDetailsdictionary[val.Key].ToString())
                                            {
                                                dictionary.Add(val.Key, val.Value.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An update with no earlier version before the cutoff is
                                        // treated as no change.
                                        item.ChangeType = ChangeType.NoChange;
                                    }
                                }
                            }
                        }

                        row["ChangeType"] = item.ChangeType.ToString();
                    }
                    #endregion Item
                    #region Attachments
                    else if (item.ChangeType == ChangeType.Add && item.odatatype == "SP.ChangeFile")
                    {
                        // Attachment-add branch: a file add is reported only when an item change
                        // with the same Time exists in the batch, and it is reported against that
                        // item.
                        _logger.LogDebugMessage("Execute.GetListChangesExec", $"Attachment ChangeItemId: {item.ItemId}");

                        var objectAddItem = spChanges.Value.Where(x => (x.Time == item.Time && x.odatatype == "SP.ChangeItem")).FirstOrDefault();

                        if (objectAddItem == null)
                            continue;

                        _logger.LogDebugMessage("Execute.GetListChangesExec", "GetListItemVersions SP.ChangeFileAdd");

                        // Versions are looked up for the matching item change, not for the file,
                        // using the same cutoff as the file change.
                        var versionResponse = GetListItemVersions(siteUrl, oAuthToken, objectAddItem.ListId, objectAddItem.ItemId);

                        _logger.LogDebugMessage("Execute.GetListChangesExec", $"GetListItemVersions SP.ChangeFileAdd: {versionResponse.IsSuccess}");

                        var entityDetails = versionResponse.Value?.Where(x => DateTime.Parse(x["Modified"].ToString()) <= currentChangeDate).OrderByDescending(l => DateTime.Parse(l["Modified"].ToString())).FirstOrDefault();
                        var oldEntityDetails = versionResponse.Value?.Where(x => DateTime.Parse(x["Modified"].ToString()) <= currentChangeDate).OrderByDescending(l => DateTime.Parse(l["Modified"].ToString())).Skip(1).FirstOrDefault();


                        // When the paired item change is an add, all non-null properties are
                        // reported; when it is an update, only differing ones, and the change is
                        // skipped if either version is missing. For any other paired type the row
                        // is emitted with empty property data.
                        if (objectAddItem.ChangeType == ChangeType.Add)
                        {
                            if (entityDetails == null)
                            {
                                continue;
                            }
                            editor = JsonConvert.DeserializeObject<Editor>(entityDetails["Editor"].ToString());
                            foreach (var val in JsonHelper.DeserializeAndFlatten(entityDetails.ToString()))
                            {
                                if (val.Value == null) continue;
                                dictionary.Add(val.Key, val.Value.ToString());
                            }
                        }
                        else if (objectAddItem.ChangeType == ChangeType.Update)
                        {
                            if (entityDetails == null || oldEntityDetails == null)
                            {
                                continue;
                            }

                            editor = JsonConvert.DeserializeObject<Editor>(entityDetails["Editor"].ToString());
                            Dictionary<string, object> entityDetailsdictionary = JsonHelper.DeserializeAndFlatten(entityDetails.ToString());
                            Dictionary<string, object> oldEntityDetailsdictionary = JsonHelper.DeserializeAndFlatten(oldEntityDetails.ToString());

                            foreach (var val in entityDetailsdictionary)
                            {
                                if (val.Value != null && oldEntityDetailsdictionary.ContainsKey(val.Key) && oldEntityDetailsdictionary[val.Key] != null && val.Value.ToString() != oldEntityDetailsdictionary[val.Key].ToString())
                                {
                                    dictionary.Add(val.Key, val.Value.ToString());
                                }
                            }
                        }
                        // The row is re-pointed to the paired item's ids so consumers see the list
                        // item, and the type is always reported as ItemAttachmentAdd.
                        item.ItemId = objectAddItem.ItemId;
                        item.ListId = objectAddItem.ListId;
                        row["ChangeType"] = ChangeType.ItemAttachmentAdd.ToString();
                    }
                    #endregion Attachments
                    #region List Item and Attachment - Delete
                    else if (item.ChangeType != ChangeType.Add && item.odatatype == "SP.ChangeFile")
                    {
                        // File changes other than adds produce no row.
                        continue;
                    }
                    else
                    {
                        // Reached by item deletes and by any change that is neither an item nor a
                        // file change; each of these clears a stored checkout record for the item
                        // if one exists.
                        RemoveDeletedItemCheckoutStatus(item);

                        row["ChangeType"] = item.ChangeType.ToString();
                    }

                    #endregion List Item and Attachment - Delete
                    // ItemId is written as text into an int column and ListId as text into a Guid
                    // column; the DataRow converts both to the column types.
                    row["ItemId"] = item.ItemId.ToString();
                    row["ListId"] = item.ListId;
                    row["ChangeToken"] = item.ChangeToken.StringValue;
                    // Editor is set only in branches that read a version, so deletes and NoChange
                    // rows get an empty email.
                    if (editor != null)
                        row["UserEmail"] = editor.Email;
                    else
                        row["UserEmail"] = string.Empty;
                    // Serialized without indentation; an empty dictionary becomes an empty JSON
                    // object.
                    row["SharePointPropertyData"] = JsonConvert.SerializeObject(dictionary, Newtonsoft.Json.Formatting.None);
                    resultTable.Rows.Add(row);
                }
                return resultTable;
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Get List Changes Exec", "");
            }
        }

        /// <summary>
        /// Compares a version's CheckoutUser with the stored checkout record and returns
        /// NewCheckout, CheckedOut, CheckedIn or an empty string, writing to the database on the
        /// way. Cases: no CheckoutUser field gives empty; a record exists and a user is set gives
        /// CheckedOut; no record but a user saves a new record and gives NewCheckout; a record but
        /// no user deletes it and gives CheckedIn; neither gives empty.
        /// </summary>
        private string ValidateCheckoutStatus(SpChange item, JObject modItem, bool checkoutUser)
        {
            var status = string.Empty;
            if (checkoutUser)
            {
                // An empty CheckoutUser value means the item is not checked out, so modUser stays
                // null.
                var modUser = !string.IsNullOrEmpty(modItem["CheckoutUser"].ToString()) ? (JObject)modItem["CheckoutUser"] : null;
                // Read before the branches even though only the save path uses it; if the list has
                // no setting row the value is empty and Guid.Parse throws when saving, which ends
                // GetListChangesExec in its catch.
                var listSetting = GetListSetting(item.ListId);
                var checkoutStatus = GetCheckoutStatus(item.ListId, item.ItemId);
                status = !string.IsNullOrEmpty(checkoutStatus) ? CheckoutStatus.CheckedOut.ToString() : string.Empty;
                if (string.IsNullOrEmpty(checkoutStatus) && modUser != null)
                {
                    var version = !string.IsNullOrEmpty(modItem["VersionLabel"].ToString()) ? modItem["VersionLabel"].ToString() : string.Empty;
                    var name = modUser["LookupValue"].ToString();
                    var email = modUser["Email"].ToString();
                    var statusID = Guid.NewGuid();
                    // A fresh Guid is the new record's key; the result is NewCheckout only when
                    // the procedure returns a row, otherwise empty.
                    status = SaveCheckoutStatus(statusID, Guid.Parse(listSetting), Guid.Parse(item.ListId), item.ItemId, name, email, version);
                }
                else if (!string.IsNullOrEmpty(checkoutStatus) && modUser == null)
                {
                    DeleteCheckoutStatus(Guid.Parse(checkoutStatus));
                    status = CheckoutStatus.CheckedIn.ToString();
                }
            }
            return status;
        }

        /// <summary>
        /// Deletes the stored checkout record for the change's list and item when one exists; with
        /// no record nothing is written.
        /// </summary>
        private void RemoveDeletedItemCheckoutStatus(SpChange item)
        {
            var checkoutStatus = GetCheckoutStatus(item.ListId, item.ItemId);
            if (!string.IsNullOrEmpty(checkoutStatus))
            {
                DeleteCheckoutStatus(Guid.Parse(checkoutStatus));
            }
        }

        /// <summary>
        /// Returns the setting ID for the list from the settings procedure; with several rows the
        /// last one read wins, and with none the result is empty.
        /// </summary>
        private string GetListSetting(string listID)
        {
            var listSetting = string.Empty;
            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                var paramaters = new object[]
                {
                    "ListID", listID
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[ProcessListSharePointSetting]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        // A database null is not a C# null, so it passes the check and its
                        // ToString yields an empty string.
                        listSetting = reader["ID"] != null ? reader["ID"].ToString() : string.Empty;
                    }
                }
            }
            return listSetting;
        }

        /// <summary>
        /// Returns the checkout record's ID as text for the list and item, or an empty string when
        /// none exists; with several rows the last one wins.
        /// </summary>
        private string GetCheckoutStatus(string listID, int itemID)
        {
            var checkoutStatus = string.Empty;
            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                var paramaters = new object[]
                {
                    "ListID", listID,
                    "ItemID",itemID
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[GetCheckoutStatus]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        checkoutStatus = reader["ID"].ToString();
                    }
                }
            }
            return checkoutStatus;
        }

        /// <summary>
        /// Inserts a checkout record through the save procedure and reports NewCheckout when the
        /// procedure returns at least one row, otherwise an empty string. The connection is opened
        /// through GetOpenConnection, so it uses the static connection string.
        /// </summary>
        private string SaveCheckoutStatus(Guid statusID, Guid settingID, Guid listID, int itemID, string checkoutUserName, string checkoutUserEmail, string version)
        {
            var status = string.Empty;
            using (var openedConnection = GetOpenConnection())
            using (var cmd = new SqlCommand("[Integration].[SaveCheckoutStatus]", openedConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@ID", statusID);
                cmd.Parameters.AddWithValue("@SettingID", settingID);
                cmd.Parameters.AddWithValue("@ListID", listID);
                cmd.Parameters.AddWithValue("@ItemID", itemID);
                cmd.Parameters.AddWithValue("@CheckoutUserName", checkoutUserName);
                cmd.Parameters.AddWithValue("@CheckoutUserEmail", checkoutUserEmail);
                cmd.Parameters.AddWithValue("@Version", version);
                // The using without braces covers the following if, so the reader is closed right
                // after the first row is checked.
                using (var reader = cmd.ExecuteReader())
                if (reader.Read())
                {
                    status = CheckoutStatus.NewCheckout.ToString();
                }
            }

            return status;
        }
        /// <summary>
        /// Removes one checkout record by its ID through the delete-by-id procedure.
        /// </summary>
        private void DeleteCheckoutStatus(Guid statusID)
        {
            using (var openedConnection = GetOpenConnection())
            using (var cmd = new SqlCommand("[Integration].[DeleteCheckoutStatusById]", openedConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@ID", statusID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Collects every change since changeToken by repeated POSTs to the list's getchanges
        /// endpoint, each page starting at the last token of the previous one. The page size is the
        /// WebhookMaxFetchLimit setting or 100. Example: with 100 and pages of 100, 100 and 37,
        /// three requests return 237 changes; exactly 200 changes cost a third request that returns
        /// none. The result's status and response are those of the last page.
        /// </summary>
        private HttpResponseModel<List<SpChange>> GetListChanges(string siteUrl, Guid listId, string changeToken, string oAuthToken)
        {
            HttpResponseModel<List<SpChange>> spChanges;
            // A non-numeric setting makes int.Parse throw, which propagates to the caller.
            var maxfetchlimit = _execute.GetAppSetting("WebhookMaxFetchLimit", true) ?? 100.ToString(); int fetchLimit = int.Parse(maxfetchlimit);
            var finalResponse = new HttpResponseModel<List<SpChange>>();
            finalResponse.Value = new List<SpChange>();
            bool hasMore = true;
            string paginationToken = changeToken;
            while (hasMore)
            {
                // DeleteObject is requested as well as adds and updates, so deletions reach
                // GetListChangesExec.
                var rq = new ChangeQueryRequest { Query = new ChangeQuery(ClientRequestedChangeType.AddedOrUpdated) { ChangeTokenStart = new ChangeToken() { StringValue = paginationToken }, FetchLimit = fetchLimit.ToString(), DeleteObject = true } };

                spChanges = new HttpResponseModel<List<SpChange>>();
                spChanges.Value = new List<SpChange>();
                var requestContent = new StringContent(JsonConvert.SerializeObject(rq), Encoding.UTF8);
                var mediaTypeWithQualityHeaderValue = new MediaTypeWithQualityHeaderValue("application/json");
                // The verbose OData parameter is attached to the request body's content type,
                // while the Accept header asks for plain JSON.
                mediaTypeWithQualityHeaderValue.Parameters.Add(new NameValueHeaderValue("odata", "verbose"));
                requestContent.Headers.ContentType = mediaTypeWithQualityHeaderValue;
                var serviceUri = new Uri(siteUrl + $"/_api/web/lists(guid'{listId}')/getchanges");
                var httpClient = new HttpClient();
                httpClient.BaseAddress = serviceUri;
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                Task.Run(async () =>
                {
                    var response = await httpClient.PostAsync(string.Empty, requestContent);
                    var jsonString = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var resultData = JsonConvert.DeserializeObject<ResultModel<List<SpChange>>>(jsonString);
                        spChanges.IsSuccess = true;
                        if (resultData.Value.Count > 0) spChanges.Value.AddRange(resultData.Value);
                        spChanges.ResponseMessage = response;
                    }
                    else
                    {
                        spChanges.IsSuccess = false;
                        spChanges.ResponseMessage = response;
                        // A non-success status is logged with the response body as the message,
                        // and the empty page ends the loop below.
                        _execute.FormatAndLogException(new Exception(jsonString), "Get List Changes Exec", "");
                    }
                }).Wait();

                if (spChanges.Value != null && spChanges.Value.Count > 0)
                {
                    finalResponse.Value.AddRange(spChanges.Value);
                    // The next page starts after the last change returned, so no change is fetched
                    // twice.
                    var changeToken1 = spChanges.Value?.LastOrDefault()?.ChangeToken.StringValue;
                    paginationToken = changeToken1;
                }
                finalResponse.ResponseMessage = spChanges.ResponseMessage;
                finalResponse.IsSuccess = spChanges.IsSuccess;
                // Paging stops on a short page, which includes an empty or failed one; only a full
                // page triggers another request.
                if (spChanges.Value.Count < fetchLimit || spChanges.Value.Count == 0)
                {
                    hasMore = false;
                }
            }
            return finalResponse;
        }

        /// <summary>
        /// Makes a single getchanges request with no paging and without requesting deletes, passing
        /// the fetch limit setting text straight through. The relative path is resolved against
        /// siteUrl, so a site URL without a trailing slash loses its last segment: a URL ending in
        /// /sites/team resolves to /sites/_api/...
        /// </summary>
        public HttpResponseModel<List<SpChange>> GetListChangesResponse(string siteUrl, Guid listId, string changeToken, string oAuthToken)
        {
            var rq = new ChangeQueryRequest { Query = new ChangeQuery(ClientRequestedChangeType.AddedOrUpdated) { ChangeTokenStart = new ChangeToken() { StringValue = changeToken }, FetchLimit = _execute.GetAppSetting("WebhookMaxFetchLimit", true) ?? 100.ToString() } };

            HttpResponseModel<List<SpChange>> spChanges = new HttpResponseModel<List<SpChange>>();
            spChanges.Value = new List<SpChange>();
            var requestContent = new StringContent(JsonConvert.SerializeObject(rq), Encoding.UTF8);
            var mediaTypeWithQualityHeaderValue = new MediaTypeWithQualityHeaderValue("application/json");
            mediaTypeWithQualityHeaderValue.Parameters.Add(new NameValueHeaderValue("odata", "verbose"));
            requestContent.Headers.ContentType = mediaTypeWithQualityHeaderValue;
            var serviceUri = new Uri(new Uri(siteUrl), $"_api/web/lists(guid'{listId}')/getchanges");
            var httpClient = new HttpClient();
            httpClient.BaseAddress = serviceUri;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task.Run(async () =>
            {
                var response = await httpClient.PostAsync(string.Empty, requestContent);
                var jsonString = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultData = JsonConvert.DeserializeObject<ResultModel<List<SpChange>>>(jsonString);
                    spChanges.IsSuccess = true;
                    if (resultData.Value.Count > 0) spChanges.Value.AddRange(resultData.Value);
                    spChanges.ResponseMessage = response;
                }
                else
                {
                    spChanges.IsSuccess = false;
                    spChanges.ResponseMessage = response;
                    _execute.FormatAndLogException(new Exception(jsonString), "Get List Changes Exec", "");
                }
            }).Wait();

            return spChanges;
        }
        /// <summary>
        /// Reads the list's field definitions in one GET and returns them with IsSuccess; on
        /// failure Value stays an empty list and nothing is logged. The address is resolved
        /// relative to siteUrl, so the trailing-slash rule of GetListChangesResponse applies.
        /// </summary>
        public HttpResponseModel<List<Field>> GetListFields(string siteUrl, Guid listId, string oAuthToken)
        {
            var fields = new HttpResponseModel<List<Field>>();
            fields.Value = new List<Field>();
            var serviceUri = new Uri(new Uri(siteUrl), $"_api/web/lists(guid'{listId}')/Fields");
            var httpClient = new HttpClient();
            httpClient.BaseAddress = serviceUri;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task.Run(async () =>
            {
                var response = await httpClient.GetAsync(string.Empty);
                var jsonString = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultData = JsonConvert.DeserializeObject<QueryListFieldsResult>(jsonString);
                    fields.IsSuccess = true;
                    fields.Value.AddRange(resultData.Fields);
                    fields.ResponseMessage = response;
                }
                else
                {
                    fields.IsSuccess = false;
                    fields.ResponseMessage = response;
                }
            }).Wait();

            return fields;
        }

        /// <summary>
        /// Fetches the list's own properties and wraps the single JSON object in a one-element
        /// list, so callers read it as Value[0]; on failure Value is null and the body is logged.
        /// </summary>
        public HttpResponseModel<IList<JObject>> GetListDetails(string siteUrl, string listId, string oAuthToken)
        {
            var responseModel = new HttpResponseModel<IList<JObject>>();
            var serviceUri = new Uri(siteUrl + $"/_api/web/lists('{listId}')");

            var httpClient = new HttpClient();
            httpClient.BaseAddress = serviceUri;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task.Run(async () =>
            {
                var response = await httpClient.GetAsync(string.Empty);
                var jsonString = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultData = JsonConvert.DeserializeObject<JObject>(jsonString);
                    responseModel.IsSuccess = true;
                    var ListItems = new List<JObject>();
                    ListItems.Add(resultData);
                    responseModel.Value = ListItems;
                    responseModel.ResponseMessage = response;
                }
                else
                {
                    responseModel.IsSuccess = false;
                    responseModel.ResponseMessage = response;
                    _execute.FormatAndLogException(new Exception(jsonString), "Get List Changes Exec", "");
                }
            }).Wait();

            return responseModel;
        }

        /// <summary>
        /// Fetches the version history of one list item; Value holds one JObject per version, and
        /// on failure it is null and the body is logged.
        /// </summary>
        public HttpResponseModel<IList<JObject>> GetListItemVersions(string siteUrl, string oAuthToken, string listId, int itemId)
        {
            var responseModel = new HttpResponseModel<IList<JObject>>();
            var serviceUri = new Uri(siteUrl + $"/_api/web/lists('{listId}')/items({itemId})/versions");

            var httpClient = new HttpClient();
            httpClient.BaseAddress = serviceUri;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task.Run(async () =>
            {
                var response = await httpClient.GetAsync(string.Empty);
                var jsonString = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultData = JsonConvert.DeserializeObject<QueryListItemsResult>(jsonString);
                    responseModel.IsSuccess = true;
                    responseModel.Value = resultData.ListItem;
                    responseModel.ResponseMessage = response;
                }
                else
                {
                    responseModel.IsSuccess = false;
                    responseModel.ResponseMessage = response;
                    _execute.FormatAndLogException(new Exception(jsonString), "Get List Changes Exec", "");
                }
            }).Wait();

            return responseModel;
        }

        /// <summary>
        /// Fetches the list's items in a single GET for RemoveDiscardedCheckouts; on failure Value
        /// is null and the body is logged under that method's name.
        /// </summary>
        private HttpResponseModel<IList<JObject>> GetListItems(string siteUrl, string oAuthToken, Guid listId)
        {
            var responseModel = new HttpResponseModel<IList<JObject>>();
            var serviceUri = new Uri(siteUrl + $"/_api/web/lists('{listId}')/items");

            var httpClient = new HttpClient();
            httpClient.BaseAddress = serviceUri;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oAuthToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task.Run(async () =>
            {
                var response = await httpClient.GetAsync(string.Empty);
                var jsonString = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultData = JsonConvert.DeserializeObject<QueryListItemsResult>(jsonString);
                    responseModel.IsSuccess = true;
                    responseModel.Value = resultData.ListItem;
                    responseModel.ResponseMessage = response;
                }
                else
                {
                    responseModel.IsSuccess = false;
                    responseModel.ResponseMessage = response;
                    _execute.FormatAndLogException(new Exception(jsonString), "Remove Discarded Checkouts", "");
                }
            }).Wait();

            return responseModel;
        }

        /// <summary>
        /// Parses the list id, which throws FormatException for non-Guid text, and hands processing
        /// to the hosted event processor; success returns an empty table, and any exception returns
        /// the FormatAndLogException table.
        /// </summary>
        public DataTable ProcessListChanges(string ListId)
        {
            try
            {
                var listID = new Guid(ListId);
                var eventProcessor = (IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");

                eventProcessor.ProcessListChanges(listID);
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Process List Changes", "");
            }
            return new DataTable();
        }

        public DataTable CreateListSubscription(Guid id, string siteUrl, string notificationURL)
        {
            try
            {
                // The event processor is resolved by name on each call; subscription creation
                // itself happens there.
                var eventProcessor = (IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");

                eventProcessor.CreateListSubscription(id, siteUrl, notificationURL);
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Create List Subscription", "");
            }

            return new DataTable();
        }

        public DataTable DeleteListSubscription(Guid id)
        {
            try
            {
                // Same pattern as creation: any exception from resolution or the processor becomes
                // the formatted error table, and success returns an empty one.
                var eventProcessor = (IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");

                // Delete webhook subscription in SharePoint by calling DeleteListSubscription service
                eventProcessor.DeleteListSubscription(id);
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Delete List Subscription", "");
            }

            return new DataTable();
        }

        public DataTable RefreshAllListSubscription(bool refreshAll = false)
        {
            try
            {
                // The flag is passed through unchanged to the processor's renewal call.
                var eventProcessor = (IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");
                // refresh all webhook subscription in SharePoint by calling RenewSubscription service
                eventProcessor.RenewSubscription(refreshAll);
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Refresh All List Subscription", "");
            }

            return new DataTable();
        }

        /// <summary>
        /// Resolves the named OAuth resource to its id and asks the OAuth service for a token bound
        /// to the given session; the Guid overload below skips the name lookup.
        /// </summary>
        internal OAuthToken GetOAuthTokenBySession(string sessionCookie, string resourceName, string resourceAudience = "", bool forceRefreshToken = false)
        {
            var oAuthService = (IOAuthService)_serviceMarshalling.GetHostedService("SourceCode.Security.OAuth.Service.OAuthService");

            Guid resourceID = oAuthService.GetOAuthResourceID(resourceName);
            return oAuthService.GetOAuthTokenBySession(sessionCookie, resourceID, resourceAudience, forceRefreshToken);
        }

        internal OAuthToken GetOAuthTokenBySession(string sessionCookie, Guid resourceID, string resourceAudience, bool forceRefreshToken)
        {
            var oAuthService = (IOAuthService)_serviceMarshalling.GetHostedService("SourceCode.Security.OAuth.Service.OAuthService");
            return oAuthService.GetOAuthTokenBySession(sessionCookie, resourceID, resourceAudience, forceRefreshToken);
        }

        private static string GetResourceAudience(string siteUrl)
        {
            var url = new Uri(siteUrl);

            //When other SharePoint legacy calls are done, the start url appears to be the allowable entry for the token - in the format of the following example: 'https://contoso.sharepoint.com:443/'

            if (url.AbsolutePath.Equals("/"))
            {
                return url.AbsoluteUri.Substring(0, url.AbsoluteUri.Length - 1);
            }

            return ConfigHelper.GetSiteRootUrl(url);
        }

        #region Private Helpers
        /// <summary>
        /// Copies catalog metadata into a new row without adding it. The Id key has no exact
        /// column, so the case-insensitive lookup resolves it to the ID column.
        /// </summary>
        private DataRow ConvertAppMetadataToDataRow(AppMetadataResponse appMetadata, DataTable dataTable)
        {
            var dataRow = dataTable.NewRow();
            dataRow["Title"] = appMetadata.title;
            dataRow["Id"] = appMetadata.id;
            dataRow["ProductId"] = appMetadata.productId;
            dataRow["Deployed"] = appMetadata.deployed;
            dataRow["IsEnabled"] = appMetadata.isEnabled;
            dataRow["AppCatalogVersion"] = appMetadata.appCatalogVersion;
            return dataRow;
        }
        /// <summary>
        /// Same as the Subscription overload plus ClientState; it fits only tables that declare
        /// ClientState, as in QuerySubscribeListWebhooks.
        /// </summary>
        private DataRow ConvertSubscriptionToDataRow(Subscriberesponse subscription, DataTable dataTable)
        {
            var dataRow = dataTable.NewRow();
            dataRow["SubscriptionId"] = subscription.id;
            dataRow["ExpirationDateTime"] = subscription.expirationDateTime;
            dataRow["NotificationUrl"] = subscription.notificationUrl;
            dataRow["Resource"] = subscription.resource;
            dataRow["ClientState"] = subscription.clientState;

            return dataRow;
        }
        #endregion

        /// <summary>
        /// Forwards to Execute's list method with true as the final argument and returns its table
        /// unchanged.
        /// </summary>
        public DataTable ExecuteListSmo(string smartObjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            return _execute.ExecuteSmartObjectListMethod(smartObjectName, methodName, inputProperties, true);
        }

        /// <summary>
        /// Stores a new change token for the list through a connection from
        /// Execute.GetOpenConnection, not this class's. Returns true only when ExecuteNonQuery
        /// reports at least one affected row, so a procedure that suppresses row counts, giving -1,
        /// yields false.
        /// </summary>
        public bool UpdateChangeToken(string listId, string changeToken)
        {
            using (var cmd = Execute.GetOpenConnection())
            {
                using (SqlCommand command = cmd.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[Integration].[UpdateChangeToken]";
                    command.Parameters.AddWithValue("@ListId", listId);
                    command.Parameters.AddWithValue("@ChangeToken", changeToken);
                    if (command.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads one stored list subscription by list id into a one-row table; with no match the
        /// table has columns but no rows. Only the first result row is read.
        /// </summary>
        public DataTable GetListSubscription(Guid Id)
        {
            SqlConnection con = null;
            DataTable dt;
            SqlCommand sqlCmd = null;
            SqlDataReader reader = null;
            using (con = GetOpenConnection())
            using (sqlCmd = new SqlCommand("[Integration].[GetSharePointList]", con))
            {
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@ListId", Id);
                reader = sqlCmd.ExecuteReader();
                dt = new DataTable("resultTable")
                {
                    Locale = CultureInfo.InvariantCulture
                };
                dt.Columns.Add("Id", typeof(Guid));
                dt.Columns.Add("SiteURL", typeof(string));
                dt.Columns.Add("SubscriptionId", typeof(Guid));
                dt.Columns.Add("ClientState", typeof(string));
                dt.Columns.Add("ListDisplayName", typeof(string));
                dt.Columns.Add("ChangeToken", typeof(string));
                dt.AcceptChanges();
                if (reader.Read())
                {
                    var workflowDataRow = dt.NewRow();

                    // Each column is copied only when the database value has non-empty text, so
                    // empty or null values stay DBNull in the row; the ListId field lands in the
                    // Id column.
                    if (!string.IsNullOrEmpty(reader["ListId"].ToString()))
                    {
                        workflowDataRow["Id"] = new Guid(reader["ListId"].ToString());
                    }
                    if (!string.IsNullOrEmpty(reader["SiteURL"].ToString()))
                    {
                        workflowDataRow["SiteURL"] = reader["SiteURL"].ToString();
                    }
                    if (!string.IsNullOrEmpty(reader["SubscriptionId"].ToString()))
                    {
                        workflowDataRow["SubscriptionId"] = reader["SubscriptionId"].ToString();
                    }
                    if (!string.IsNullOrEmpty(reader["ClientState"].ToString()))
                    {
                        workflowDataRow["ClientState"] = reader["ClientState"].ToString();
                    }
                    if (!string.IsNullOrEmpty(reader["ListDisplayName"].ToString()))
                    {
                        workflowDataRow["ListDisplayName"] = reader["ListDisplayName"].ToString();
                    }
                    if (!string.IsNullOrEmpty(reader["ChangeToken"].ToString()))
                    {
                        workflowDataRow["ChangeToken"] = reader["ChangeToken"].ToString();
                    }
                    dt.Rows.Add(workflowDataRow);
                }
                // The reader is closed explicitly before the command and connection are disposed.
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns one row with the WebHooks feature flag from configuration and whether the list's
        /// site is an online tenant, judged from the site URL stored in the list settings.
        /// </summary>
        public DataTable CheckIfWorkflowIsOffice(Guid sharePointListId)
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";
            var dt = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };
            dt.Columns.Add("hostServerFeatureIsActive", typeof(bool));
            dt.Columns.Add("isOffice365", typeof(bool));
            var workflowDataRow = dt.NewRow();

            // The feature status comes from the configuration manager; a null marshalling or
            // context makes the bool cast throw.
            bool hostServerFeatureIsActive = (bool)_serverMarshalling?.GetConfigurationManagerContext()?.GetFeatureStatus("WebHooks");

            var siteURL = string.Empty;
            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                var paramaters = new object[]
                {
                    "ListID", sharePointListId
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[ProcessListSharePointSetting]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        // With several setting rows the last site URL wins; with none it stays
                        // empty and IsOffice365 is asked about an empty URL.
                        siteURL = reader["SiteURL"] == null ? string.Empty : reader["SiteURL"].ToString();
                    }
                }
            }
            var coreHelper = new Execute();
            var isOffice305 = coreHelper.IsOffice365(siteURL);
            workflowDataRow["hostServerFeatureIsActive"] = hostServerFeatureIsActive;
            workflowDataRow["isOffice365"] = isOffice305;
            dt.Rows.Add(workflowDataRow);

            return dt;
        }

        /// <summary>
        /// Looks up the service-instance setting for a site URL and feature name and returns one
        /// row with the feature flag and the online-tenant flag, both false when no row matches.
        /// </summary>
        public DataTable CheckIfWorkflowIsOfficeSiteURL(string siteURL, string featureName)
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";
            var dt = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };
            dt.Columns.Add("hostServerFeatureIsActive", typeof(bool));
            dt.Columns.Add("isOffice365", typeof(bool));
            var workflowDataRow = dt.NewRow();

            bool hostServerFeatureIsActive = false;
            bool isOffice365 = false;
            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                var paramaters = new object[]
                {
                    "SiteURL", siteURL,
                    "FeatureName", featureName
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[SmartBroker].[GetServiceInstanceSettingBySiteUrlAndKey]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        // bool.Parse accepts only true or false in any casing, so other text such
                        // as 1 throws.
                        isOffice365 = reader["IsOffice365"] != null && !string.IsNullOrWhiteSpace(reader["IsOffice365"].ToString()) ? bool.Parse(reader["IsOffice365"].ToString()) : false;
                        // A direct cast, so a database null in IsFeatureActive throws
                        // InvalidCastException.
                        hostServerFeatureIsActive = (bool)reader["IsFeatureActive"];
                    }
                }
                workflowDataRow["hostServerFeatureIsActive"] = hostServerFeatureIsActive;
                workflowDataRow["isOffice365"] = isOffice365;
                dt.Rows.Add(workflowDataRow);

                return dt;
            }
        }

        /// <summary>
        /// Finds the list id of a stored workflow by id, by name, or both. At least one must be
        /// given, otherwise ArgumentNullException is thrown; with a non-empty id both parameters
        /// are sent, otherwise only the name. Returns Guid.Empty when no row matches and the last
        /// row's ListID when several do.
        /// </summary>
        public Guid GetSharepointWorkflowListId(Guid id = new Guid(), string workflowName = "")
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";

            Guid workflowListID = Guid.Empty;
            if (id == Guid.Empty && string.IsNullOrWhiteSpace(workflowName))
            {
                throw new ArgumentNullException(nameof(id));
            }

            object[] paramaters;
            if (id != Guid.Empty)
            {
                paramaters = new object[]
                   {
                    "ID", id,
                    "workflowName", workflowName
                   };
            }
            else
            {
                paramaters = new object[]
                  {
                        "workflowName", workflowName
                  };
            }

            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[ProcessListSharePointWorkflow]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        workflowListID = (Guid)reader["ListID"];
                    }
                }
            }
            return workflowListID;
        }

        /// <summary>
        /// Returns one row with the Webhooks feature flag and the subscription and service-instance
        /// ids of the workflow bound to the list; ids default to Guid.Empty when no row matches or
        /// the value is a database null, and both queries share one Dac.
        /// </summary>
        public DataTable GetSharepointServiceInstance(Guid sharePointListId)
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";
            var dt = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture
            };
            dt.Columns.Add("subscriptionId", typeof(Guid));
            dt.Columns.Add("ServiceInstance", typeof(Guid));
            dt.Columns.Add("hostServerFeature", typeof(bool));
            var workflowDataRow = dt.NewRow();

            bool hostServerFeatureIsActive = false;
            var serviceinstanceID = new Guid();
            var subscriptionId = Guid.Empty;
            using (Dac smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                var paramaters = new object[]
                {
                    "FeatureName", "Webhooks"
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[HostServer].[GetFeaturesByName]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        // With several feature rows the last one read decides the flag, and a
                        // database null throws on the cast.
                        hostServerFeatureIsActive = (bool)reader["isActive"];
                    }
                }

                var paramaters1 = new object[]
                {
                    "ListID", sharePointListId
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[ProcessSharePointWorkflowByList]",
                   paramaters1))
                {
                    while (reader.Read())
                    {
                        subscriptionId = reader["SubscriptionId"] == null || reader["SubscriptionId"] is DBNull ? Guid.Empty : Guid.Parse(reader["SubscriptionId"].ToString());
                        serviceinstanceID = reader["ServiceInstance"] == null || reader["ServiceInstance"] is DBNull ? Guid.Empty : Guid.Parse(reader["ServiceInstance"].ToString());
                    }
                }
                workflowDataRow["subscriptionId"] = subscriptionId;
                workflowDataRow["ServiceInstance"] = serviceinstanceID;
                workflowDataRow["hostServerFeature"] = hostServerFeatureIsActive;
                dt.Rows.Add(workflowDataRow);

                return dt;
            }
        }

        /// <summary>
        /// Reads a named boolean setting of a service instance; false when no row matches or the
        /// value is empty, and the last row wins when several do.
        /// </summary>
        public bool GetOffice365Value(Guid serviceInstanceId)
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";
            bool isOffice365 = false;

            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                var paramaters = new object[]
                {
                    "Guid", serviceInstanceId,
                    "XmlKey", "Office 365"
                };
                using (var reader = smartObjectClientServer.ExecuteReader("[SmartBroker].[GetServiceInstanceSettingByGuidAndKey]",
                   paramaters))
                {
                    while (reader.Read())
                    {
                        isOffice365 = reader["KeyValue"] != null && !string.IsNullOrWhiteSpace(reader["KeyValue"].ToString()) ? bool.Parse(reader["KeyValue"].ToString()) : false;
                    }
                }
            }
            return isOffice365;
        }

        /// <summary>
        /// Turns the webhook renewal schedule on when any workflow setting has a non-empty
        /// subscription and off when none does. Setting rows are read first, then the schedules are
        /// listed through a SmartObject connection opened with _hostServerConnectionString; the
        /// result of Update_Status is returned when the schedule's Enabled flag had to change,
        /// otherwise null. Example: no subscriptions and an enabled schedule leads to disabling it.
        /// </summary>
        public SmartObject UpdateProcessScheduleInfo(Guid subscriptionId)
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";

            List<Guid> subIds = new List<Guid>();
            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[ProcessSharePointWorkflowSettings]"))
                {
                    while (reader.Read())
                    {
                        // The subscriptionId parameter is reused as the loop variable, so its
                        // incoming value does not affect the outcome.
                        subscriptionId = reader["SubscriptionId"] == null || reader["SubscriptionId"] is DBNull ? Guid.Empty : Guid.Parse(reader["SubscriptionId"].ToString());
                        subIds.Add(subscriptionId);
                    }
                }
                //Execute if the subscription is present
                bool Isback = subIds.Where(o => o != Guid.Empty).Any();

                const string objectName = "com_K2_System_EventBus_SmartObject_SchedulerProcessSchedule";
                const string methodName = "List";

                try
                {
                    var smartObjectClientServer1 = new SmartObjectClientServer();
                    using (BaseAPIConnection con = smartObjectClientServer1.CreateConnection())
                    {
                        // Needs the host-server connection string from the three-argument
                        // constructor.
                        con.Open(_hostServerConnectionString);
                        var smoNewSchedule = smartObjectClientServer1.GetSmartObject(objectName);
                        smoNewSchedule.MethodToExecute = methodName;

                        using (SmartObjectReader spinitactivateReader = smartObjectClientServer1.ExecuteListReader(smoNewSchedule))
                        {
                            while (spinitactivateReader.Read())
                            {
                                //Get only the webhook process schedule
                                var processScheduleName = spinitactivateReader["Name"].ToString();
                                if (processScheduleName == "Webhooks Subscription Renewal")
                                {
                                    List<ProcessScheduleInfo> listProcessScheduleInfos = new List<ProcessScheduleInfo>();
                                    var processScheduleInfo = new ProcessScheduleInfo();

                                    processScheduleInfo.Description = spinitactivateReader["Description"].ToString();
                                    processScheduleInfo.FailedCount = Convert.ToInt32(spinitactivateReader["FailedCount"]);
                                    processScheduleInfo.ID = Convert.ToInt32(spinitactivateReader["ID"]);
                                    processScheduleInfo.Name = processScheduleName;
                                    processScheduleInfo.ProcessFullName = spinitactivateReader["ProcessFullName"].ToString();
                                    processScheduleInfo.RecurrencePattern = spinitactivateReader["RecurrencePattern"].ToString();
                                    processScheduleInfo.SuccessfulCount = Convert.ToInt32(spinitactivateReader["SuccessfulCount"].ToString());
                                    processScheduleInfo.Enabled = (bool)spinitactivateReader["Enabled"];

                                    //if process shedule enable status is different from current subscription status, only then make an update
                                    if (processScheduleInfo.Enabled != Isback)
                                    {
                                        // Only the one matching schedule is sent, serialized as a
                                        // JSON array with a single element, which is the form the
                                        // Update_Status input property receives.
                                        processScheduleInfo.Enabled = Isback;
                                        listProcessScheduleInfos.Add(processScheduleInfo);

                                        var jsonModel = JsonConvert.SerializeObject(listProcessScheduleInfos.ToArray());
                                        const string methodNameSchedule = "Update_Status";
                                        smoNewSchedule.MethodToExecute = methodNameSchedule;

                                        (smoNewSchedule.Methods[methodNameSchedule]).InputProperties["ProcessScheduleInfos__ProcessScheduleInfo___"].Value =
                                                  jsonModel;
                                        var smo = smartObjectClientServer1.ExecuteScalar(smoNewSchedule);

                                        return smo;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SmartObjectException ex)
                {
                    // SmartObject errors are rethrown to the caller rather than formatted into a
                    // table.
                    throw ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes subscription id, expiration and change token for a list through the
        /// webhook-details procedure; null arguments are sent as null and the others as text.
        /// </summary>
        public void UpdateWebhookDetails(Guid listId, Guid? subscriptionId, DateTime? expirationDateTime = null , string changeToken = null)
        {
            const string HostServerDBConnectionStringToken = "HostserverDB";
            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
            {
                try
                {
                    // DateTime.MinValue is replaced by the smallest value SQL Server's datetime
                    // accepts, because the .NET minimum lies below that type's range.
                    if (expirationDateTime == DateTime.MinValue)
                    {
                        expirationDateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    }

                        // The expiration is converted with ToString under the current culture, so
                        // its textual form depends on the server's regional settings.
                        var parameters = new object[]
                    {
                        "ListId", listId,
                        "SubscriptionId", subscriptionId == null ? null : subscriptionId.ToString(),
                           "ExpirationDateTime", expirationDateTime == null ? null : expirationDateTime.ToString(),
                  "ChangeToken",changeToken == null ? null : changeToken.ToString()
                };

                    smartObjectClientServer.ExecuteNonQuery("[Integration].[UpdateListWebhookDetails]", new object[] { parameters });

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public Execute.SiteUrlManager GetSiteUrlManager(string siteUrl)
        {
            // Creates a SiteUrlManager for the given site URL on each call.
            return new Execute.SiteUrlManager(siteUrl);
        }

        public WebServiceUrlHelper GetWebServiceUrlHelper(string sharepointSiteUrl)
        {
            return new WebServiceUrlHelper(string.Empty);
        }

        public string GetWebHookServiceUrl()
        {
            // The helper is built with an empty string and asked for the webhook notification URL,
            // so the result does not depend on any site.
            var webServiceUrlHelper = new WebServiceUrlHelper(string.Empty);
            return webServiceUrlHelper.GetWebHookServiceUrl();
        }

        /// <summary>
        /// Forwards to Execute's read method and returns its property collection unchanged.
        /// </summary>
        public SmartPropertyCollection ExecuteSmartObjectReadMethod(string smartObjectName, string methodName, Dictionary<string, string> inputProperties, bool asService)
        {
            return _execute.ExecuteSmartObjectReadMethod(smartObjectName, methodName, inputProperties, asService);
        }

        /// <summary>
        /// Deletes a stored workflow through the delete procedure, matching by id, by name, or
        /// both; an empty id is passed as null.
        /// </summary>
        public void ProcessDeleteSharePointWorkflow(Guid id, string workflowName)
        {
            SqlConnection con;
            SqlCommand sqlCmd;
            using (con = GetOpenConnection())
            using (sqlCmd = new SqlCommand("[Integration].[ProcessDeleteSharePointWorkflow]", con))
            {
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@Id", (id.Equals(Guid.Empty) ? null : id.ToString()));
                sqlCmd.Parameters.AddWithValue("@WorkflowName", workflowName);
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Pages through all changes since changeToken and returns the token of the last change, so
        /// later reads start after everything seen now. With no changes the input token is
        /// returned; on failure the input token is returned with Failure and the last response
        /// text, even if earlier pages succeeded.
        /// </summary>
        public DataTable ResetChangeToken(string siteUrl, Guid listId, string changeToken, string oAuthToken)
        {
            var resultTable = new DataTable("resultTable");
            resultTable.Columns.Add("ChangeToken", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.AcceptChanges();
            var dr = resultTable.NewRow();

            try
            {
                var result = GetListChanges(siteUrl, listId, changeToken, oAuthToken);
                if (result.IsSuccess)
                {
                    dr["ChangeToken"] = result.Value.Count > 0
                        ? result.Value.LastOrDefault().ChangeToken.StringValue
                        : changeToken;
                    dr["k2_Int_Result"] = "Success";
                }
                else
                {
                    dr["ChangeToken"] = changeToken;
                    dr["k2_Int_Result"] = "Failure";
                    dr["Error"] = result.ResponseMessage.ToString();
                }

                resultTable.Rows.Add(dr);
                return resultTable;
            }
            catch (Exception ex)
            {
                return _execute.FormatAndLogException(ex, "Reset Change Token", "");
            }
        }

        /// <summary>
        /// Clears stored checkout records for items whose current version shows an empty checkout
        /// user. Every item of the list is fetched, then each item's versions, and Value[0] is
        /// taken as the current version. Result is Success once the item read succeeds, or Failure
        /// with the response text; exceptions are rethrown rather than formatted.
        /// </summary>
        public DataTable RemoveDiscardedCheckouts(string siteUrl, Guid listId, string oAuthToken)
        {

            var id = Guid.Empty;
            var resultTable = new DataTable("resultTable");
            resultTable.Columns.Add("k2_Int_Result", typeof(string));
            resultTable.Columns.Add("Error", typeof(string));
            var dr = resultTable.NewRow();
            try
            {
                var result = GetListItems(siteUrl, oAuthToken, listId);
                if (result.IsSuccess)
                {
                    dr["k2_Int_Result"] = "Success";
                    foreach (var item in result.Value)
                    {
                        // The item's ID property is parsed as an int, so a missing property or
                        // non-numeric value throws.
                        var itemID = int.Parse(item.Property("ID").Value.ToString());
                        var versionResponse = GetListItemVersions(siteUrl, oAuthToken, listId.ToString(), itemID);

                        var containsCO = versionResponse.Value[0]?.ContainsKey("CheckoutUser");

                        // A record is cleared only when the version has a CheckoutUser field whose
                        // value is empty.
                        if (containsCO.Value && string.IsNullOrEmpty(versionResponse.Value[0]?.Property("CheckoutUser").Value.ToString()))
                        {
                            using (var smartObjectClientServer = new Dac(HostServerDBConnectionStringToken))
                            {
                                var paramaters = new object[]
                           {
                            "ListID", listId,
                            "ItemID",itemID

                           };

                                using (var reader = smartObjectClientServer.ExecuteReader("[Integration].[GetCheckoutStatus]",
                                    paramaters))
                                {
                                    while (reader.Read())
                                    {
                                        // Each matching checkout record is deleted by its ID
                                        // through the plain delete procedure, not the by-id one
                                        // used by DeleteCheckoutStatus.
                                        id = Guid.Parse(reader["ID"].ToString());
                                        var paramaters1 = new object[]
                                        {
                                            "ID", id
                                        };
                                        smartObjectClientServer.ExecuteNonQuery("[Integration].[DeleteCheckoutStatus]",
                                         paramaters1);
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {
                    dr["k2_Int_Result"] = "Failure";
                    dr["Error"] = result.ResponseMessage.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            resultTable.Rows.Add(dr);
            return resultTable;
        }

        /// <summary>
        /// Deletes every stored checkout record for the list in one procedure call.
        /// </summary>
        public void ClearCheckoutStatusForList(Guid listId)
        {
            using (var openedConnection = GetOpenConnection())
            using (var cmd = new SqlCommand("[Integration].[DeleteCheckoutStatusByListID]", openedConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@ListID", listId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
