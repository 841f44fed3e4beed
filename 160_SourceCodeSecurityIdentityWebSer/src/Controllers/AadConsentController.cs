/*
 * Runs a three-step Azure AD consent flow. Index loads the stored OAuth resource for a realm and
 * client, saves a session state record and redirects the browser to that resource's authorization
 * endpoint, carrying the record's key as the OAuth state. Authorize is the callback: it reloads
 * the record from the returned state, exchanges the code for a token, validates the token, adds
 * directory roles to the identity and signs the user in with a persistent cookie. Configure, open
 * only to the Company Administrator role, reloads the same record and passes the saved realm id to
 * its view as the tenant id. The steps share only that record, so they must run in this order.
 */
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using SourceCode.Security.Identity.WebServices.DataContext;
using SourceCode.Security.Identity.WebServices.Models;
using SourceCode.Security.Identity.WebServices.Properties;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace SourceCode.Security.Identity.WebServices.Controllers
{
    /// <summary>
    /// Controller responsible for performing Azure AD Oidc handshake with AAD to obtain OAuth bearer token for Microsoft Graph API Permissions.
    /// </summary>
    [RoutePrefix("aadconsent")]
    public class AadConsentController : BaseController
    {
        #region Constants

        /// <summary>
        /// The {0} placeholder is never filled in this class; the pattern is handed as is to
        /// OidcClientContext in Authorize.
        /// </summary>
        private const string OpenIdConnectMetadataEndpointFormat = @"https://login.microsoftonline.com/{0}/.well-known/openid-configuration";
        /// <summary>
        /// Has no placeholders; Index prefixes it with the request's scheme and host to build the
        /// redirect URI that routes back to Authorize.
        /// </summary>
        private const string ReturnUrlFormat = @"/Identity/AadConsent/Authorize";
        /// <summary>
        /// Stored with the session state in Index, so the later code exchange and token validation
        /// read it from that record.
        /// </summary>
        private const string DefaultResourceAudience = @"https://graph.windows.net"; // aud MUST be https://graph.windows.net to access Graph API via OAuth

        #endregion Constants

        #region Constructor

        /// <summary>
        /// Default constructor for the AadConsent Controller.
        /// </summary>
        public AadConsentController()
            : base(new OAuthDataContext())
        {
        }

        /// <summary>
        /// The Constructor which is responsible for instantiating the database context.
        /// </summary>
        public AadConsentController(IOAuthDataContext oauthDataContext)
            : base(oauthDataContext)
        {
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Launches the AAD Identity Provider sign in screen.
        /// </summary>
        /// <param name="realmId">The realm id.</param>
        /// <param name="clientId">The client id (i.e. the OAuth resource entity id).</param>
        /// <returns></returns>
        [Route("{realmId}/{clientId}")]
        public ActionResult Index(Guid realmId, Guid clientId)
        {
            DevLog.Debug($"{nameof(AadConsentController)}.{nameof(Index)}({realmId}, {clientId})");

            // These checks sit outside the try block, so an empty Guid throws to the caller
            // instead of redirecting to the error page.
            if (realmId.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException(nameof(realmId));
            }
            if (clientId.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException(nameof(clientId));
            }

            // The title stays fixed; any exception caught below replaces only the description,
            // with its message.
            var ErrorMsg = new ErrorModel(Resources.Common_BadRequest_Error, null);
            try
            {
                // 1. Retrieve Client Data
                var oAuthResource = _oAuthDataCtx.GetOAuthResource(realmId, clientId.ToString());
                if (oAuthResource == null)
                {
                    DevLog.Error($"{nameof(oAuthResource)} == null");
                    // Thrown only to reach the catch below, which turns the exception message into
                    // the error page description.
                    throw new ArgumentNullException(nameof(oAuthResource));
                }

                // Retrieve OAuth Resource settings
                var values = _oAuthDataCtx.GetOAuthResourceValues(oAuthResource.ResourceName);
                if (values == null)
                {
                    // Also caught below; a resource with no values at all fails, while an empty
                    // list continues with no extra parameters.
                    throw new Exception(Resources.Common_OAuthResource_ValuesNotFound_Error);
                }
                // Keeps only values with a non-blank AuthorizationValue, each as a one-element
                // array: a value with ParameterName p and AuthorizationValue v becomes (p, [v]),
                // and a blank one is dropped. The query is lazy and runs when the URL builder
                // enumerates it.
                var extraQueryParameters = values
                    .Where(val => !string.IsNullOrWhiteSpace(val.AuthorizationValue))
                    .Select(val => new KeyValuePair<string, string[]>(val.ParameterName, new[] { val.AuthorizationValue }));

                // 2. Build new openid request message 
                string returnUri = Request.Url.Scheme + "://" + Request.Url.Host + ReturnUrlFormat;

                // save session state
                string state = _oAuthDataCtx.SaveSessionState(
                    oAuthResource.ResourceID,
                    DefaultResourceAudience,
                    new Dictionary<string, string>
                    {
                        { "return_uri", returnUri },
                        { "client_id", clientId.ToString() },
                        { "entity_id", realmId.ToString() },
                    });

                string authRequestUri = OidcClientContext.GetAuthorizationRequestUrl(
                    oAuthResource.AuthorizationEndpoint,
                    returnUri,
                    state,
                    extraQueryParameters);

                // 4. Redirect to Azure AD Login sign in screen with challenge request
                return Redirect(authRequestUri);
            }
            catch (Exception ex)
            {
                // Logs the exception, then falls through to the error redirect below; the success
                // path has already returned.
                DevLog.Error(ex);
                ErrorMsg.Description = ex.Message;
            }
            return RedirectToError(ErrorMsg);
        }

        /// <summary>
        /// Callback url used during redirect post AAD Oidc Idp signon screen.
        /// </summary>
        /// <returns>ActionResult to redirect configure the AAD consent process.</returns>
        [Route("Authorize")]
        public async Task<ActionResult> Authorize()
        {
            DevLog.Debug($"{nameof(AadConsentController)}.{nameof(Authorize)})");
            var errorModel = new ErrorModel(Resources.Invalid_Request_Error, null);

            // A missing query string or state means the request did not come from the provider
            // callback, so no session lookup is tried.
            if (Request.QueryString == null)
            {
                return RedirectToError(errorModel.SetTitle(Resources.Common_BadRequest_Error).SetDescription(Resources.Common_ParameterMissing_Error));
            }

            // 1. Deserialize openIdConnectMessage from request
            var openIdConnectMessage = new OpenIdConnectMessage(Request.QueryString);
            if (string.IsNullOrWhiteSpace(openIdConnectMessage.State))
            {
                return RedirectToError(errorModel.SetTitle(Resources.Common_BadRequest_Error).SetDescription(Resources.Authorize_OAuth_MissingStateParameter_Error));
            }

            Guid requestId = Guid.Empty;
            OAuthSessionState oAuthState = null;

            // A state that is not a Guid leaves oAuthState null and gets the same "session not
            // found" error as an unknown Guid.
            if (Guid.TryParse(openIdConnectMessage.State, out requestId))
            {
                // 2. Retrieve session state
                oAuthState = _oAuthDataCtx.GetOAuthSessionState(requestId);
            }

            if (oAuthState == null)
            {
                return RedirectToError(errorModel.SetDescription(Resources.Common_OAuth_SessionStateNotFound_Error));
            }

            // 3. get exchange code for AAD Client
            var resource = _oAuthDataCtx.GetOAuthResource(oAuthState.OAuthState.ResourceID);
            if (resource == null)
            {
                return RedirectToError(errorModel.SetDescription(Resources.Common_OAuthResource_NotFound_Error));
            }

            try
            {
                var oidcClientCtx = new OidcClientContext(OpenIdConnectMetadataEndpointFormat);
                // The token endpoint comes from the stored resource and overrides any value the
                // callback message carried.
                openIdConnectMessage.TokenEndpoint = resource.TokenEndpoint;

                DevLog.Debug($"{nameof(openIdConnectMessage.TokenEndpoint)} = {openIdConnectMessage.TokenEndpoint}");
                DevLog.Debug($"Calling {nameof(oidcClientCtx.ExchangeCodeAsync)}({nameof(oAuthState)}, message)");
                DevLog.Debug($"{nameof(oAuthState)} = {JsonConvert.SerializeObject(oAuthState)}");
                DevLog.Debug($"message.{nameof(openIdConnectMessage.State)} = {openIdConnectMessage.State}");

                OpenIdConnectMessage oidcMessage = await oidcClientCtx.ExchangeCodeAsync(oAuthState.OAuthState, openIdConnectMessage);

                DevLog.Debug($"Completed {nameof(oidcClientCtx.ExchangeCodeAsync)} with {nameof(oidcMessage)}");

                // A provider error is returned in the response message rather than thrown, so it
                // is checked here and its code and description become the error page title and
                // text.
                if (!string.IsNullOrWhiteSpace(oidcMessage.Error))
                {
                    DevLog.Error($"Error: {oidcMessage.Error}, Error Description: {oidcMessage.ErrorDescription}");
                    return RedirectToError(errorModel.SetTitle(oidcMessage.Error).SetDescription(oidcMessage.ErrorDescription));
                }

                DevLog.Debug($"Calling {nameof(oidcClientCtx.ValidateAccessTokenAsync)}({nameof(oAuthState)}, {nameof(oidcMessage)})");
                var claimsPrincipal = await oidcClientCtx.ValidateAccessTokenAsync(oAuthState.OAuthState, oidcMessage.AccessToken);
                DevLog.Debug($"Completed {nameof(oidcClientCtx.ValidateAccessTokenAsync)} with {nameof(claimsPrincipal)}: {claimsPrincipal.Identity.Name}");

                DevLog.Debug($"Calling {nameof(ActiveDirectoryClientContext.AddDirectoryRoles)}({nameof(claimsPrincipal)}, {nameof(oAuthState)}, AccessToken)");
                // Role claims are added before sign-in, so the cookie carries them; Configure's
                // role check depends on this.
                var updatedClaimsIdentity = await ActiveDirectoryClientContext.AddDirectoryRoles(claimsPrincipal, oAuthState.OAuthState, oidcMessage.AccessToken);
                DevLog.Debug($"Completed {nameof(ActiveDirectoryClientContext.AddDirectoryRoles)} with {nameof(updatedClaimsIdentity)}.Roles: " +
                    $"{string.Join(", ", updatedClaimsIdentity.Claims.Where(cl => cl.Type.Equals("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")).Select(cl => cl.Value).ToArray())}");

                DevLog.Debug($"Calling Request.GetOwinContext().Authentication.SignIn({nameof(AuthenticationProperties)}, {nameof(updatedClaimsIdentity)})");
                // IsPersistent keeps the authentication cookie across browser sessions.
                Request.GetOwinContext().Authentication.SignIn(new AuthenticationProperties { IsPersistent = true }, updatedClaimsIdentity);
                DevLog.Debug("Completed SignIn");

                DevLog.Debug($"Calling {nameof(RedirectToAction)}({$"Configure/{openIdConnectMessage.State}"}");

                // Passes the same state value to Configure, which reloads the session record with
                // it.
                return RedirectToAction("Configure/" + openIdConnectMessage.State);
            }
            catch (Exception ex)
            {
                // Unlike Index, the exception message is only logged; the page shows the generic
                // invalid-request error.
                DevLog.Error(ex);
                return RedirectToError(errorModel);
            }
        }

        /// <summary>
        /// Configure the CALRELIO cloud aad provider post AAD Oidc authentication.
        /// </summary>
        /// <param name="requestId"></param>
        /// <returns></returns>
        [AzureADAuthorize(Roles = "Company Administrator")]
        [Route("Configure/{requestId}")]
        public ActionResult Configure(string requestId)
        {
            DevLog.Debug($"{nameof(AadConsentController)}.{nameof(Configure)}({requestId})");

            ErrorModel ErrorMsg = new ErrorModel(Resources.Unknown_Error_Error, null);

            Guid id = Guid.Empty;
            OAuthSessionState oauthState = null;
            // An unparsable requestId leaves oauthState null and gets the session-not-found error.
            if (Guid.TryParse(requestId, out id))
            {
                oauthState = _oAuthDataCtx.GetOAuthSessionState(id);
            }

            if (oauthState == null)
            {
                return RedirectToError(ErrorMsg.SetDescription(Resources.Common_OAuth_SessionStateNotFound_Error));
            }

            DevLog.Debug($"TenantId = {oauthState.OAuthState.CustomValues["entity_id"]}");
            // entity_id holds the realmId saved in Index, so the realm Guid reaches the view as
            // the tenant id.
            ViewBag.TenantId = oauthState.OAuthState.CustomValues["entity_id"];

            return View();
        }

        #endregion Public Methods
    }
}
