/*
 * Handles two kinds of request. With an r2 query value, it redirects there if reply-URL validation
 * is off, if r2 has this request's host, or if r2 has the host of one of the realm's audience
 * URIs; otherwise it throws InvalidRequestException. For an unauthenticated request, it fills
 * AuthUrl with the STS sign-in URL and RefreshUrl with the ReturnUrl stored for the OAuth session
 * whose id sits inside that URL's wreply.
 */
using System;
using System.Security.Claims;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IdentityModel.Services;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Web.Shared;
using SourceCode.Security.Claims.Web.AppFramework;
using System.Linq;
using System.IdentityModel.Protocols.WSTrust;

namespace SourceCode.Security.Claims.Web._trust
{
    public partial class authorize : System.Web.UI.Page
    {
        protected string AuthUrl;
        protected string RefreshUrl;
        internal const string R2 = "r2";

        protected void Page_Load(object sender, EventArgs e)
        {
            var r2 = Request.QueryString[R2];
            if (!String.IsNullOrEmpty(r2))
            {
                var cc = new ConfiguredClaims(ConnectionClass.GetClaimsManagement().GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm), false);
                bool result = cc.Realm.Audiences.Any(a => Utilities.CompareUrlHosts(new Uri(a.AudienceUri), r2));
                if ((!BasePage.ValidateClaimsReplyUrl || Utilities.CompareUrlHosts(Request.Url, r2)) || result) {
                    // endResponse is false, so this return is what keeps the unauthenticated block
                    // below from running.
                    Response.Redirect(r2, false);
                    return;
                }
                throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, r2));
            }
        
          
            if (!Request.IsAuthenticated)
            {
                var stsUrl = Request["stsUrl"];
                Uri tenantSignOutUrl = new Uri(stsUrl);
                var stsWreplyUrl = System.Web.HttpUtility.ParseQueryString(tenantSignOutUrl.Query)["wreply"];
                var previousSessionState = System.Web.HttpUtility.ParseQueryString(new Uri(stsWreplyUrl).Query)["session"];
                var returnUrl = getReturnUrlFromSession(Guid.Parse(previousSessionState));

                AuthUrl = stsUrl;
                RefreshUrl = returnUrl;
            }
        }


        private string getReturnUrlFromSession(Guid sessionId)
        {
            return ConnectionClass.GetOAuthManagement().GetOAuthSessionState(sessionId).OAuthState.CustomValues["ReturnUrl"];
        }


    }
}
