using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    /// <summary>
    /// Wraps the tenant, subscription and environment endpoints. Every call blocks, and the
    /// Async-named methods are synchronous too.
    /// </summary>
    public class FireAntGatewayClient
    {
        private readonly GatewayClient _gatewayClient;

        public FireAntGatewayClient(Uri fireAntUri, string subscriptionKey)
        {
            _gatewayClient = new GatewayClient(fireAntUri, subscriptionKey);
        }

        /// <summary>
        /// Ping FireAnt
        /// </summary>
        /// <param name="error">Any errors that occurred when attempting to ping</param>
        /// <returns>True if the ping was successful, false otherwise</returns>
        public bool ValidateFireAnt(out string error)
        {
            try
            {
                var uri = FireAntQueryBuilder.Health.BuildFireAntPingUri(_gatewayClient.BaseUri);
                _gatewayClient.ExecuteGetQuery(uri);
                error = null;
                return true;
            }
            catch (HttpException)
            {
                throw;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Get specified environment details for the given tenant and subscription ids.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <param name="kuid">This is the key for the environment details we are looking for</param>
        /// <returns>A DetailEnvironmentResponse object that represents the specific environment details that the caller was querying for</returns>
        public DetailEnvironmentResponse GetEnvironmentDetails(Guid tenantId, Guid subscriptionId, string kuid)
        {
            // The kuid goes into the URI path, not the body, so it selects which environment is
            // read.
            var uri = FireAntQueryBuilder.Environment.BuildFireAntEnvironmentInstanceQuery(_gatewayClient.BaseUri, tenantId, subscriptionId, kuid);

            // Returns null if the response body is empty or the JSON literal null.
            return JsonConvert.DeserializeObject<DetailEnvironmentResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        /// <summary>
        /// Lists the environments for the given tenant id and subscription id
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <returns>An IList<DetailEnvironmentResponse> object that represents all  environment details associated with the tenant. Can be empty if no environments for the tenant.</returns>
        public IEnumerable<DetailEnvironmentResponse> ListEnvironments(Guid tenantId, Guid subscriptionId)
        {
            var uri = FireAntQueryBuilder.Environment.BuildEnvironmentBaseQuery(_gatewayClient.BaseUri, tenantId, subscriptionId);

            // Deserializing an empty response gives null rather than an empty sequence.
            return JsonConvert.DeserializeObject<IEnumerable<DetailEnvironmentResponse>>(_gatewayClient.ExecuteGetQuery(uri));
        }


        /// <summary>
        /// Create an environment for tenant id, subscription id, and the optional kuid or environment id, if provided
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <param name="environmentId">[optional]</param>
        /// <param name="kuid">[optional] This is that KUID that can be used to search for an environment later and be used as an application identifier in the host.</param>
        /// <returns>A DetailEnvironmentResponse object that represents the environment details associated with the request.</returns>
        public DetailEnvironmentResponse CreateEnvironment(Guid tenantId, Guid subscriptionId, Guid? environmentId, string kuid)
        {                      
            var uri = FireAntQueryBuilder.Environment.BuildEnvironmentBaseQuery(_gatewayClient.BaseUri, tenantId, subscriptionId);

            // The environment id is sent only when the caller supplies one.
            var content = new StringContent(JsonConvert.SerializeObject(environmentId.HasValue ? new CreateEnvironmentRequest(environmentId.Value, kuid) : new CreateEnvironmentRequest(kuid)), Encoding.UTF8, "application/json");

            return JsonConvert.DeserializeObject<DetailEnvironmentResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.POST));
           
        }

        /// <summary>
        /// Update environment based on the tenant id, subscription id and environment id.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <param name="kuid">This is the key for the environment details we are updating</param>
        /// <param name="enabled">[optional]Indicates whether or not to enable or disable the environment</param>
        public DetailEnvironmentResponse UpdateEnvironment(Guid tenantId, Guid subscriptionId, string kuid, bool? enabled)
        {
            var uri = FireAntQueryBuilder.Environment.BuildFireAntEnvironmentInstanceQuery(_gatewayClient.BaseUri, tenantId, subscriptionId, kuid);

            // A null enabled is serialized as an explicit null, not dropped, because of
            // Required.AllowNull.
            var content = new StringContent(JsonConvert.SerializeObject(new UpdateEnvironmentRequest(enabled)), Encoding.UTF8, "application/json");

            return JsonConvert.DeserializeObject<DetailEnvironmentResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.PATCH));
        }

        /// <summary>
        /// Deletes the specified environment instance
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <param name="kuid">This is the key for the environment details that the caller wants to delete</param>       
        public bool DeleteEnvironment(Guid tenantId, Guid subscriptionId, string kuid)
        {
            var uri = FireAntQueryBuilder.Environment.BuildFireAntEnvironmentInstanceQuery(_gatewayClient.BaseUri, tenantId, subscriptionId, kuid);

            // The null and 1500 values go to the gateway client unchanged; its failures propagate.
            // The method only returns true, never false.
            _gatewayClient.ExecuteDeleteQuery(uri, null, 1500);

            return true;
        }

        /// <summary>
        /// Lists all the subscriptions that are associated with the given tenant id
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <returns>A list of subscriptions.</returns>
        public IEnumerable<BasicSubscriptionResponse> ListSubscriptions(Guid tenantId)
        {
            // Lists the subscriptions of one tenant; a null result means the response body was
            // empty.
            var uri = FireAntQueryBuilder.Subscription.BuildSubscriptionBaseQuery(_gatewayClient.BaseUri, tenantId);

            return JsonConvert.DeserializeObject<IEnumerable<BasicSubscriptionResponse>>(_gatewayClient.ExecuteGetQuery(uri));
        }

        /// <summary>
        /// Gets subscription details for the subscription that corresponds to the given tenant id and subscription id.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <returns>DetailSubscriptionResponse. An object that contains the details of the specified subscription</returns>
        public DetailSubscriptionResponse GetSubscriptionDetails(Guid tenantId, Guid subscriptionId)
        {
            var uri = FireAntQueryBuilder.Subscription.BuildFireAntSubscriptionInstanceQuery(_gatewayClient.BaseUri, tenantId, subscriptionId);

            return JsonConvert.DeserializeObject<DetailSubscriptionResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        /// <summary>
        /// Creates a subscription given the tenant id and the subscription id.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="name">Name of the subscription</param>
        /// <param name="description">Description of the subscription</param>
        /// <param name="subscriptionId">Optional subscription id. If not specified, the system will generate one.</param>
        public DetailSubscriptionResponse CreateSubscription(Guid tenantId, string name, string description, Guid subscriptionId = default(Guid))
        {
            var uri = FireAntQueryBuilder.Subscription.BuildSubscriptionBaseQuery(_gatewayClient.BaseUri, tenantId);

            // The default subscription id is sent as the all-zero Guid. Per the summary, the
            // service then generates the id.
            var content = new StringContent(JsonConvert.SerializeObject(new CreateSubscriptionRequest(name, description, subscriptionId)), Encoding.UTF8, "application/json");

            return JsonConvert.DeserializeObject<DetailSubscriptionResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.POST));
        }

        /// <summary>
        /// Updates the name and description of the given subscription for a given tenant.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        /// <param name="name">Name of the subscription</param>
        /// <param name="description">Description of the subscription</param>
        public DetailSubscriptionResponse UpdateSubscription(Guid tenantId, Guid subscriptionId, string name, string description)
        {
            var uri = FireAntQueryBuilder.Subscription.BuildFireAntSubscriptionInstanceQuery(_gatewayClient.BaseUri, tenantId, subscriptionId);

            // Both name and description are always sent, so passing null sends null values to the
            // PATCH.
            var content = new StringContent(JsonConvert.SerializeObject(new UpdateSubscriptionRequest(name, description)), Encoding.UTF8, "application/json");

            return JsonConvert.DeserializeObject<DetailSubscriptionResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.PATCH));
        }

        /// <summary>
        /// Deletes a subscription identified by the tenant id and the subscription id
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="subscriptionId">The subscription id to use</param>
        public bool DeleteSubscription(Guid tenantId, Guid subscriptionId)
        {
            var uri = FireAntQueryBuilder.Subscription.BuildFireAntSubscriptionInstanceQuery(_gatewayClient.BaseUri, tenantId, subscriptionId);

            // The null and 1500 values go to the gateway client unchanged; its failures propagate.
            // The method only returns true, never false.
            _gatewayClient.ExecuteDeleteQuery(uri, null, 1500);

            return true;
        }

        /// <summary>
        /// Lists the tenants.
        /// </summary>
        /// <returns>IEnumerable&lt;BasicTenantResponse&gt;.</returns>
        public IEnumerable<BasicTenantResponse> ListTenantsAsync()
        {
            var uri = FireAntQueryBuilder.Tenant.BuildTenantBaseQuery(_gatewayClient.BaseUri);

            return JsonConvert.DeserializeObject<IEnumerable<BasicTenantResponse>>(_gatewayClient.ExecuteGetQuery(uri));
        }

        /// <summary>
        /// Gets the tenant specified by the given tenant id
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <returns>An instance of DetailTenantResponse</returns>
        public DetailTenantResponse GetTenantAsync(Guid tenantId)
        {

            var uri = FireAntQueryBuilder.Tenant.BuildTenantInstanceQuery(_gatewayClient.BaseUri, tenantId);

             return JsonConvert.DeserializeObject<DetailTenantResponse>(_gatewayClient.ExecuteGetQuery(uri));
        }

        /// <summary>
        /// Creates the tenant with the given name and primary contact.
        /// </summary>
        /// <param name="name">Name of the tenant. This name has to be unique in FireAnt. 3 character minimum. If there is an anticipation of multiple tenants in a single Azure tenant, please suffix this name with customer id or an equivment</param>
        /// <param name="primaryContact">Email address of the primary contact for the tenant</param>
        /// <returns></returns>
        public DetailTenantResponse CreateTenantAsync(string name, string primaryContact)
        {
            var uri = FireAntQueryBuilder.Tenant.BuildTenantBaseQuery(_gatewayClient.BaseUri);

            // The service rejects a name that is not unique or shorter than 3 characters; nothing
            // is checked before sending.
            var content = new StringContent(JsonConvert.SerializeObject(new CreateTenantRequest(name, primaryContact)), Encoding.UTF8, "application/json");

            return JsonConvert.DeserializeObject<DetailTenantResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.POST));
        }

        /// <summary>
        /// Updates the tenant specified by the given id with name and primary contact.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        /// <param name="name">The updated name for the tenant. This name has to be unique in FireAnt. 3 character minimum.</param>
        /// <param name="primaryContact">Email address of the primary contact for the tenant</param>
        /// <returns></returns>
        public DetailTenantResponse UpdateTenantAsync(Guid tenantId, string name, string primaryContact)
        {
            var uri = FireAntQueryBuilder.Tenant.BuildTenantInstanceQuery(_gatewayClient.BaseUri, tenantId);

            // Both fields are always written, so a null name or contact is sent as an explicit
            // null.
            var content = new StringContent(JsonConvert.SerializeObject(new UpdateTenantRequest(name, primaryContact)), Encoding.UTF8, "application/json");

            return JsonConvert.DeserializeObject<DetailTenantResponse>(_gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.PATCH));
        }

        /// <summary>
        /// Deletes the tenant specified by the given tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id to use</param>
        public bool DeleteTenantInstance(Guid tenantId)
        {
            var uri = FireAntQueryBuilder.Tenant.BuildTenantInstanceQuery(_gatewayClient.BaseUri, tenantId);

            // The null and 1500 values go to the gateway client unchanged; its failures propagate.
            // The method only returns true, never false.
            _gatewayClient.ExecuteDeleteQuery(uri, null, 1500);

            return true;
        }

       
    }
}
