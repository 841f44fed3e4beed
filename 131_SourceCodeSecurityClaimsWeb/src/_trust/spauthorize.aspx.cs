/*
 * Drives SharePoint-initiated sign-in while keeping the return URL in a server-side session. A
 * first call carries trust, upn and returnUrl but no session: it stores the return URL under a new
 * session id, and if a session token cookie exists it either signs out or redirects after checking
 * the return URL's host. A call that comes back with a session but no trust is sent to the stored
 * return URL. Otherwise DoAuthRedirect sends the browser to the trust's sign-in message, with a
 * reply that points back here carrying the session and _spInt.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using SourceCode.Security.Claims.Client.Models;
using SourceCode.Security.Claims.Web.Shared;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Management.Client.Models;
using OAuthConnectionClass = SourceCode.Security.OAuth.Management.Client.ConnectionClass;
using SourceCode.Security.Claims.Web.AppFramework;
using System.IdentityModel.Protocols.WSTrust;

namespace SourceCode.Security.Claims.Web._trust
{
    public partial class spauthorize : Page
    {
        private const string UrlFilter = "_spint";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Missing or blank values become Guid.Empty and 0; a malformed value throws
            // FormatException here, before the try block.
            Guid sessionId = string.IsNullOrWhiteSpace(Request["session"]) ? Guid.Empty : Guid.Parse(Request["session"]);
            // QueryString lookups ignore case, so the _spInt added by login and DoAuthRedirect
            // matches this key.
            int STSint = string.IsNullOrWhiteSpace(Request.QueryString[UrlFilter]) ? 0 : int.Parse(Request.QueryString[UrlFilter]);
            string returnUrl = Request["returnUrl"];
            string trust = Request["trust"];
            string upn = Request["upn"];
            try
            {
                // Tests the raw value rather than sessionId, so a blank session parameter skips
                // this branch while sessionId stays Guid.Empty.
                if (Request["session"] == null)
                {
                    if (string.IsNullOrWhiteSpace(trust))
                    {
                        Response.Write(Resources.ErrorNoTrustSpecified);
                    }
                    else
                    {
                        sessionId = SPAuth.SetSessionState(HttpContext.Current, returnUrl, enableSingleSignOut: true);
                        if (System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule.ContainsSessionTokenCookie(Request.Cookies))
                        {
                            if (SourceCode.Security.Claims.Web.Shared.SPAuth.ClearSessionToken(trust, upn))
                            {
                                // The return URL is refused when validation is on and either the
                                // request has no referrer, or the URL is set but matches the host
                                // of neither this request nor the referrer. && binds tighter than
                                // ||, so the missing-referrer test alone can fail a request.
                                if (BasePage.ValidateClaimsReplyUrl && String.IsNullOrEmpty(Request.UrlReferrer?.AbsoluteUri) || (BasePage.ValidateClaimsReplyUrl && !String.IsNullOrEmpty(returnUrl) && !Utilities.CompareUrlHosts(Request.Url, returnUrl) && !Utilities.CompareUrlHosts(Request.UrlReferrer, returnUrl)))
                                {
                                    throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, returnUrl));
                                }
                                SourceCode.Security.Claims.Web.Shared.SPAuth.SignOut(returnUrl);
                            }
                            else
                            {
                                if (BasePage.ValidateClaimsReplyUrl && String.IsNullOrEmpty(Request.UrlReferrer?.AbsoluteUri) || (BasePage.ValidateClaimsReplyUrl && !String.IsNullOrEmpty(returnUrl) && !Utilities.CompareUrlHosts(Request.Url, returnUrl) && !Utilities.CompareUrlHosts(Request.UrlReferrer, returnUrl)))
                                {
                                    throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, returnUrl));
                                }
                                // Response.Redirect ends the response by throwing
                                // ThreadAbortException, which the catch below swallows, so
                                // DoAuthRedirect is not reached.
                                Response.Redirect(returnUrl);
                            }
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(trust))
                    {
                        // This redirect also throws ThreadAbortException, so DoAuthRedirect is
                        // skipped after it.
                        Response.Redirect(SPAuth.GetReturnUrlFromSession(Request, sessionId, STSint == 3));
                    }
                }
                DoAuthRedirect(sessionId, trust, upn, STSint);
            }
            catch (System.Threading.ThreadAbortException){
               //Thrown by Response.Redirect, can be safely ignored
            }
            catch (Exception ex)
            {
                // Encoded because a Literal writes its text as is.
                msgError.Text = HttpUtility.HtmlEncode(ex.Message);
            }
        }

        private void DoAuthRedirect(Guid sessionId, string trust, string upn, int spInt)
        {
            var claims = SPAuth.GetConfiguredClaims(trust, upn);
            string defaultSharepointRedirectUrl = System.IdentityModel.Services.FederatedAuthentication.WSFederationAuthenticationModule.Reply + "_trust/spauthorize.aspx?session=" + sessionId + "&_spInt=" + spInt;
            switch (spInt)
            {
                case 3:
                    // Case 3 navigates window.top from a startup script, so the sign-in replaces
                    // the whole browser window, not only the current frame.
                    Page.ClientScript.RegisterStartupScript(GetType(), "Load", string.Format("<script type='text/javascript'>window.top.location.href = '{0}';</script>", claims.GetSignInMessage(upn, defaultSharepointRedirectUrl)));
                    break;
                case 2:
                    // Case 2 points the reply at authorize.aspx and runs that page in the same
                    // request through Server.Transfer; authorize then reads this session id back
                    // out of the stsUrl's wreply.
                    defaultSharepointRedirectUrl = System.IdentityModel.Services.FederatedAuthentication.WSFederationAuthenticationModule.Reply + "_trust/authorize.aspx?session=" + sessionId;
                    Server.Transfer("authorize.aspx?stsUrl=" + System.Web.HttpUtility.UrlEncode(claims.GetSignInMessage(upn, defaultSharepointRedirectUrl)));
                    break;
                case 1:
                default:
                    // endResponse true throws ThreadAbortException, which Page_Load catches.
                    Response.Redirect(claims.GetSignInMessage(upn, defaultSharepointRedirectUrl), true);
                    break;
            }
        }
    }
}
