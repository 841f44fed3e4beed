/*
 * Starts an OAuth 2 authorization for a session saved earlier, or passes a returning authorization
 * code on to the Token area. Index branches on the version id. A request carrying a code is
 * redirected to the matching token path. A request carrying a state GUID is sent to the resource's
 * authorization endpoint, which GetOAuthV2Url builds. Anything else ends on the shared error page
 * through RedirectToError. Every failure, including exceptions from the session or resource
 * lookup, becomes an ErrorModel instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using SourceCode.Security.Identity.WebServices.Common;
using SourceCode.Security.Identity.WebServices.Controllers;
using SourceCode.Security.Identity.WebServices.DataContext;
using SourceCode.Security.Identity.WebServices.Properties;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Security.Identity.WebServices.Areas.Authorize.Controllers
{
    using OAuth = SourceCode.Security.OAuth;
    using Models;

    public class OAuthController : BaseController
    {
        #region Constructor(s)
        public OAuthController() : base(new OAuthDataContext()) { }
        public OAuthController(IOAuthDataContext oauthDataContext) : base(oauthDataContext) { }
        #endregion

        #region Public Instance Method(s)

        // GET: Authorize/OAuth/v{OAuthVersion}
        public ActionResult Index(int? id)
        {
            // The general title is fixed here, and each failure path below only sets the
            // description before redirecting.
            var errorModel = new ErrorModel(Resources.Authorize_OAuth_General_Error, null);

            try
            {
                switch (id)
                {
                    // Only version 2 is handled; a null or different id leaves the switch and gets
                    // the bad-request description.
                    case 2:
                        // The code check comes first, so a callback that carries both a code and a
                        // state is treated as a finished authorization rather than a new one.
                        if (Request["code"] != null)
                        {
                            Uri requestUri = HttpContext.Request.Url;
                            UriBuilder uriBuilder = new UriBuilder(requestUri.Scheme, requestUri.Host, requestUri.Port, requestUri.AbsolutePath, requestUri.Query);
                            // The whole path is lowercased and every "authorize" in it becomes
                            // "token", while the query is kept. For example,
                            // /Authorize/OAuth/2?code=x becomes /token/oauth/2?code=x.
                            uriBuilder.Path = uriBuilder.Path.ToLower().Replace("authorize", "token");

                            return Redirect(uriBuilder.ToString());
                        }

                        if (Request["state"] == null)
                        {
                            errorModel.Description = Resources.Authorize_OAuth_MissingStateParameter_Error;
                            return RedirectToError(errorModel);
                        }

                        return Redirect(GetOAuthV2Url());
                }

                errorModel.Description = Resources.Common_BadRequest_Error;
            }
            catch (Exception ex)
            {
                // Exception text from the session or resource lookup becomes the description shown
                // on the error page.
                errorModel.Description = ex.Message;
            }

            return RedirectToError(errorModel);
        }

        #endregion       

        #region Private Instance Method(s)

        /// <summary>
        /// Builds the provider authorization URL. The state parameter is parsed as the session
        /// GUID, the stored session names the OAuth resource, and every incoming query pair is
        /// copied onto that resource's authorization endpoint. It throws FormatException or
        /// KeyNotFoundException, which Index turns into an error page.
        /// </summary>
        private string GetOAuthV2Url()
        {
            DevLog.Debug($"Get {nameof(OAuth.OAuthManagement)} from {nameof(ConnectionClass)}");
            OAuth.OAuthManagement oauthMgmt = ConnectionClass.GetBaseApi<OAuth.OAuthManagement>();

            Guid sessionId;
            if (!Guid.TryParse(Request["state"], out sessionId))
                throw new FormatException(Resources.Invalid_Session_State_Id);

            // Read straight from the management API rather than through the injected data context,
            // so the null result is checked here.
            OAuth.OAuthSessionState sessionState = oauthMgmt.GetOAuthSessionState(sessionId);

            if (null == sessionState)
            {
                throw new KeyNotFoundException(Resources.Common_OAuth_SessionStateNotFound_Error);
            }

            // An empty return address falls back to the referring page, and stays null when the
            // browser sent no referrer; the change is made on the loaded state object.
            if (string.IsNullOrWhiteSpace(sessionState.OAuthState.ReturnUri))
                sessionState.OAuthState.ReturnUri = Request.UrlReferrer?.AbsoluteUri;

            Guid ResourceID = sessionState.OAuthState.ResourceID;
            OAuth.OAuthResource oauthResource = oauthMgmt.GetOAuthResource(ResourceID);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(oauthResource.AuthorizationEndpoint);
            sb.Append("?");

            // Pairs are joined with "&" and each key and value is URL-encoded again. Because state
            // was required, at least one pair follows the "?", as in endpoint?state=abc&scope=x.
            bool firstPart = true;
            foreach (var key in Request.QueryString.Keys)
            {
                if (firstPart)
                {
                    firstPart = false;
                }
                else
                {
                    sb.Append("&");
                }

                sb.Append(System.Web.HttpUtility.UrlEncode(key.ToString()));
                sb.Append("=");
                sb.Append(System.Web.HttpUtility.UrlEncode(Request[key.ToString()]));
            }

            return sb.ToString();
        }
        #endregion
    }
}
