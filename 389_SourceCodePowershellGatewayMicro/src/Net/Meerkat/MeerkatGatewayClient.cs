using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Web;

namespace SourceCode.Powershell.GatewayMicro.Net.Meerkat
{
    /// <summary>
    /// Talks to the app index and directory endpoints through one shared gateway client built from
    /// the given base URI and key.
    /// </summary>
    public class MeerkatGatewayClient
    {
        private readonly GatewayClient _gatewayClient;

        /// <summary>
        /// For a tenant, ensures that the app id is authorized with Meerkat to create an environment
        /// </summary>
        public void EnsureClientIdForTenant(Guid aadTenantId, string appId)
        {
            // Posts the tenant and app id pair to the app index base URI; any gateway failure
            // propagates to the caller.
            var uri = MeerkatQueryBuilder.AppIndex.BuildAppIndexBaseUri(_gatewayClient.BaseUri);

            var content = new StringContent(JsonConvert.SerializeObject(new EnsureClientIdForTenantRequest(aadTenantId, appId)), Encoding.UTF8, "application/json");

            _gatewayClient.ExecutePostOrPatchOrPutQuery(uri, content, HttpVerb.POST);
        }

        public MeerkatGatewayClient(Uri meerkatUri, string subscriptionKey)
        {
            _gatewayClient = new GatewayClient(meerkatUri, subscriptionKey);
        }

        /// <summary>
        /// Returns true when the service answers; other failures return false with the message in
        /// error, but an unexpected HttpException is rethrown.
        /// </summary>
        public bool ValidateMeerkat(out string error)
        {
            try
            {
                var uri = MeerkatQueryBuilder.Aad.BuildAadUri(_gatewayClient.BaseUri, "FakeTenantId");
                _gatewayClient.ExecuteGetQuery(uri);
                error = null;
                return true;
            }
            catch (HttpException ex)
            {
                //We are passing a fake tenant here because there is no endpoint for basic sanity check that Meerkat is running
                //we expect an "invalid tenant" error etc if the service is running, which is "fine" for our purposes in the current request
                if (ex.Message.Contains("Tenant Id invalid or malformed."))
                {
                    error = null;
                    return true;
                }

                throw;
            }            
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
