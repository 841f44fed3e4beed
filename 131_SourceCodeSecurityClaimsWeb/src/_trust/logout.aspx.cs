/*
 * Signs an authenticated user out and sends them on to a checked reply URL; an anonymous request
 * goes to the site root instead. The ReturnURL query value passes through GetReplyUrl, which may
 * wrap it in an authorize.aspx r2 link under the realm's sign-out reply. The result is accepted
 * under the same host rules as authorize.aspx, and an empty reply is also accepted. The sign-out
 * message built from the accepted URL is the redirect target.
 */
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Services;
using System.Linq;
using System.Web.UI.HtmlControls;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Web.Shared;
using SourceCode.Security.Claims.Web.AppFramework;
using System;
using System.Security.Claims;

namespace SourceCode.Security.Claims.Web._trust
{
    public partial class logout : System.Web.UI.Page
    {

        internal const string ReturnURL = "ReturnURL";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (User?.Identity?.IsAuthenticated == true)
            {
                
                string returnUrlParam =  Request.QueryString[ReturnURL];
                string replyUrl = GetReplyUrl(returnUrlParam);
                var cc = new ConfiguredClaims(ConnectionClass.GetClaimsManagement().GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm), false);
                bool result = cc.Realm.Audiences.Any(a => Utilities.CompareUrlHosts(new Uri(a.AudienceUri), replyUrl));
                // endResponse is false, so the return is what prevents the throw below.
                if ((!BasePage.ValidateClaimsReplyUrl || String.IsNullOrWhiteSpace(replyUrl) || Utilities.CompareUrlHosts(Request.Url, replyUrl)) || result) {
                    Response.Redirect(ConfiguredClaims.GetSignOutMessage(replyUrl), false);
                    return;
                }
                throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, replyUrl));
            }
            else
            {
                Response.Redirect(this.ResolveUrl("~/"), false);
            }
        }

        private string GetReplyUrl(string returnUrlParam)
        {
            string reply = null;

            // With no realm configured there is nothing to wrap with, so the parameter passes
            // through unchanged.
            if (string.IsNullOrEmpty(FederatedAuthentication.WSFederationAuthenticationModule.Realm)) { return returnUrlParam; }

            var realm = ConnectionClass.GetClaimsManagement().GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm);
            // A reply base is taken only when the realm has a login issuer, preferring
            // SignOutReply and falling back to Reply.
            if (realm?.Issuers?.Where(issuer => issuer.UseForLogin == true).Count() > 0)
            {
                reply = string.IsNullOrEmpty(FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.SignOutReply)
                    ? FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Reply
                    : FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.SignOutReply;
            }
            
            // Avoid Open Redirection using r2 like KnowledgeOnly trust login
            if (!String.IsNullOrEmpty(reply) && !String.IsNullOrEmpty(returnUrlParam) && !returnUrlParam.StartsWith(reply))
            {
                return reply + "_trust/authorize.aspx?" + authorize.R2 + "=" + System.Web.HttpContext.Current.Server.UrlEncode(returnUrlParam);
            }
            return returnUrlParam;
        }
    }
}
