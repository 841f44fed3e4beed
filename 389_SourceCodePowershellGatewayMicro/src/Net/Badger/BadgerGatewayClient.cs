/*
 * Sends provider and SQL valet requests to the Badger gateway through one shared GatewayClient.
 * Each public method asks BadgerQueryBuilder for a URI under the client's BaseUri. Where the
 * request has a body, it serializes a request object to JSON with the Json helper. It then sends
 * the request with the verb that operation needs. Reads turn the returned string into a response
 * type with Json.NET. Deletes take a timeout: the caller's for provider removals, and
 * DeleteTimeoutSeconds for watermark clears and database deletes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
    /// <summary>
    /// Wraps the provider and SQL valet endpoints of the Badger gateway. Every call blocks.
    /// </summary>
    public class BadgerGatewayClient
    {
        /// <summary>
        /// Fixed timeout for the deletes whose callers give none: clearing a watermark and deleting
        /// a SQL database.
        /// </summary>
        private const int DeleteTimeoutSeconds = 1500;
        /// <summary>
        /// The only state the client holds; its BaseUri is the root every query builder starts
        /// from.
        /// </summary>
        private readonly GatewayClient _gatewayClient;

        public BadgerGatewayClient(Uri badgerUri, string subscriptionKey)
        {
            // The subscription key is handed to GatewayClient, which sends it with each request.
            _gatewayClient = new GatewayClient(badgerUri, subscriptionKey);
        }

        /// <summary>
        /// Pings Badger: false with the message for most failures, while an HttpException reaches
        /// the caller.
        /// </summary>
        public bool ValidateBadger(out string error)
        {
            try
            {
                // The ping's response body is ignored; any call that returns without throwing
                // counts as reachable.
                _gatewayClient.ExecuteGetQuery(BadgerQueryBuilder.Health.BuildBadgerPingUri(_gatewayClient.BaseUri));
                error = null;
                return true;
            }
            catch (HttpException)
            {
                // This clause has to come before the general catch, or that catch would turn the
                // exception into a false result; `throw;` keeps the original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                // The error is set only here; on success it is null.
                error = ex.Message;
                return false;
            }
        }

        public IEnumerable<ListProviderConfigurationResponse> ListIdentityProviderConfiguration(Guid environmentId)
        {
            // Listing, bulk update and bulk removal all use this environment-wide URI and differ
            // only in verb: GET, PATCH and DELETE.
            var uri = BadgerQueryBuilder.Provider.BuildProvidersQuery(_gatewayClient.BaseUri, environmentId);

            // A JSON body of `null` deserializes to null rather than an empty sequence.
            return JsonConvert.DeserializeObject<IEnumerable<ListProviderConfigurationResponse>>(_gatewayClient.ExecuteGetQuery(uri));
        }

        public void BulkUpdateProvider(Guid environmentId, bool cancelSync, bool clearWatermark, bool disableSchedule, bool enableSchedule, bool startSync, TimeSpan? period)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProvidersQuery(_gatewayClient.BaseUri, environmentId);

            // All flags and the optional period go in one PATCH body, so a single call can, for
            // example, cancel a sync and clear the watermark together.
            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetEnvironmentProvidersRequest(cancelSync, clearWatermark, disableSchedule, enableSchedule, startSync, period)), HttpVerb.PATCH);
        }

        public void RemoveProvidersConfig(Guid environmentId, bool removeIdentities, int timeout)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProvidersQuery(_gatewayClient.BaseUri, environmentId);

            // Uses the caller's timeout rather than DeleteTimeoutSeconds.
            _gatewayClient.ExecuteDeleteQuery(uri, Json(new RemoveProviderConfigRequest(removeIdentities)), timeout);
        }

        public void RemoveProviderConfig(Guid environmentId, string name, bool removeIdentities, int timeout, ProviderType providerType)
        {
            // The instance URI includes the provider type, so the same name under two types
            // addresses two resources.
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            _gatewayClient.ExecuteDeleteQuery(uri, Json(new RemoveProviderConfigRequest(removeIdentities)), timeout);
        }

        public void ConfigureAadProvider(Guid environmentId, string name, Guid aadTenantId)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceQuery(_gatewayClient.BaseUri, environmentId, name, ProviderType.Aad);

            // PUT sends the whole configuration for the instance.
            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetAadProviderConfigRequest(aadTenantId)), HttpVerb.PUT);
        }

        /// <summary>
        /// Configures the provider with the gateway's own timeout for calls to SharePoint Online.
        /// </summary>
        public void ConfigureSpoProvider(Guid environmentId, string name, string siteUrl, Guid tenantId, string sharePointResourceId)
        {
            // Uses the request constructor without a timeout argument; the overload below passes
            // one.
            ConfigureSpoProvider(environmentId, name, new SetSpoProviderConfigRequest(siteUrl, tenantId, sharePointResourceId));
        }

        public void ConfigureSpoProvider(Guid environmentId, string name, string siteUrl, Guid tenantId, string sharePointResourceId, int serviceTimeoutMilliseconds)
        {
            ConfigureSpoProvider(environmentId, name, new SetSpoProviderConfigRequest(siteUrl, tenantId, sharePointResourceId, serviceTimeoutMilliseconds));
        }

        /// <summary>
        /// Shared by both public overloads, so the URI and verb are identical whichever is called.
        /// </summary>
        private void ConfigureSpoProvider(Guid environmentId, string name, SetSpoProviderConfigRequest request)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceQuery(_gatewayClient.BaseUri, environmentId, name, ProviderType.Spo);

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(request), HttpVerb.PUT);
        }

        public GetAadProviderConfigResponse GetAadProviderConfig(Guid environmentId, string name)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceQuery(_gatewayClient.BaseUri, environmentId, name, ProviderType.Aad);

            return JsonConvert.DeserializeObject<GetAadProviderConfigResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        public GetSpoProviderConfigResponse GetSpoProviderConfig(Guid environmentId, string name)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceQuery(_gatewayClient.BaseUri, environmentId, name, ProviderType.Spo);

            return JsonConvert.DeserializeObject<GetSpoProviderConfigResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        /// <summary>
        /// Asks for a sync run of the provider instance; the run itself happens on the gateway's side.
        /// </summary>
        public void ExecuteProviderSync(Guid environmentId, string name, ProviderType providerType, bool skipDeleted)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            // POST with a body carrying only the skip-deleted flag.
            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SyncRequest(skipDeleted)), HttpVerb.POST);
        }

        public void ExecuteCancelSync(Guid environmentId, string name, ProviderType providerType, bool force)
        {
            // Setting Query replaces any query the builder's URI had. bool.ToString gives "True"
            // or "False", so force = true sends "?force=True".
            var uri = new UriBuilder(BadgerQueryBuilder.Provider.BuildProviderInstanceCancelQuery(_gatewayClient.BaseUri, environmentId, name, providerType))
            {
                Query = "force=" + force
            }.Uri;

            // Cancel has no body; null content goes straight to the gateway client and does not
            // pass through Json.
            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, null, HttpVerb.POST);
        }

        public void ClearProviderWatermark(Guid environmentId, string name, ProviderType providerType)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceWatermarkQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            // DELETE with no body and the fixed timeout.
            _gatewayClient.ExecuteDeleteQuery(uri, null, DeleteTimeoutSeconds);
        }

        public GetProviderScheduleResponse GetIdentityProviderSchedule(Guid environmentId, string name, ProviderType providerType)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceScheduleQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            return JsonConvert.DeserializeObject<GetProviderScheduleResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        public void SetIdentityProviderSchedule(Guid environmentId, string name, TimeSpan period, ProviderType providerType)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceScheduleQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetProviderScheduleRequest(period)), HttpVerb.PUT);
        }

        public void SetIdentityProviderScheduleStatus(Guid environmentId, string name, bool isScheduleEnabled, ProviderType providerType)
        {
            // The enabled flag is passed to the query builder rather than sent in a body, so the
            // PUT below carries no content.
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceScheduleStatusQuery(_gatewayClient.BaseUri, environmentId, name, providerType, isScheduleEnabled);

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, null, HttpVerb.PUT);
        }

        public void SetIdentityProviderDatabase(Guid environmentId, string name, string serverFqn, string databaseName, ProviderType providerType)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceDatabaseQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetProviderDatabaseRequest(serverFqn, databaseName)), HttpVerb.PUT);
        }

        public IEnumerable<GetSyncProgressResponse> GetIdentityProviderSyncAuditEntries(Guid environmentId, string name, ProviderType providerType)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceAuditQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            // Each element is one GetSyncProgressResponse from the instance's audit resource.
            return JsonConvert.DeserializeObject<IEnumerable<GetSyncProgressResponse>>(_gatewayClient.ExecuteGetQuery(uri));
        }

        public GetProviderNotificationResponse GetIdentityProviderNotification(Guid environmentId, string name, ProviderType providerType)
        {
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceNotifyQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            return JsonConvert.DeserializeObject<GetProviderNotificationResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        public void SetIdentityProviderNotification(Guid environmentId, string name, string email, ProviderType providerType)
        {
            // Reading and setting the notification share this URI; only the verb and body differ.
            var uri = BadgerQueryBuilder.Provider.BuildProviderInstanceNotifyQuery(_gatewayClient.BaseUri, environmentId, name, providerType);

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetProviderNotificationRequest(email)), HttpVerb.PUT);
        }

        public void CreateSqlDatabase(string serverFqn, string databaseName, string elasticPoolName)
        {
            // SQL valet URIs are keyed by server FQN and database name alone, with no environment.
            var uri = BadgerQueryBuilder.Sql.BuildIdentitySqlDatabaseInstanceQuery(_gatewayClient.BaseUri, serverFqn, databaseName);

            // Creation is a PUT whose body holds only the elastic pool name.
            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new CreateSqdValetDbRequest(elasticPoolName)), HttpVerb.PUT);
        }

        public void DeleteSqlDatabase(string serverFqn, string databaseName)
        {
            var uri = BadgerQueryBuilder.Sql.BuildIdentitySqlDatabaseInstanceQuery(_gatewayClient.BaseUri, serverFqn, databaseName);

            _gatewayClient.ExecuteDeleteQuery(uri, null, DeleteTimeoutSeconds);
        }

        public void SetSqlDatabaseConfig(string serverFqn, string databaseName, string userName, string userPassword)
        {
            var uri = BadgerQueryBuilder.Sql.BuildIdentitySqlDatabaseInstanceQuery(_gatewayClient.BaseUri, serverFqn, databaseName);

            // Database credentials are sent as a PATCH to the database instance, while server
            // admin credentials below use PUT on the server instance.
            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetSqdValetCredsRequest(userName, userPassword)), HttpVerb.PATCH);
        }

        public void SetSqlServerCreds(string serverFqn, string adminLogin, string adminPassword)
        {
            var uri = BadgerQueryBuilder.Sql.BuildIdentitySqlServerInstanceQuery(_gatewayClient.BaseUri, serverFqn);

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, Json(new SetSqsValetCredsRequest(adminLogin, adminPassword)), HttpVerb.PUT);
        }

        private static StringContent Json(object request)
        {
            // Serializes with Json.NET's default settings, encodes as UTF-8 and labels the content
            // with the shared JSON media type.
            return new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, Constants.Http.JsonMediaType);
        }
    }
}
