/*
 * Signs the current user out and shows a status line naming who was signed in. In forms or claims
 * mode it signs out of forms authentication, abandons the session and expires the forms,
 * pooled-connection and session cookies. Claims users also end their federation sessions and are
 * sent to the federation reply address, a sign-out message page or the return URL. Forms users go
 * to the login page or the return URL. A returnurl on another host is dropped when reply-URL
 * validation is on.
 */
namespace SourceCode.Forms
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Security.Claims;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;
    using Resources;

    using SourceCode.Forms.AppFramework;
    using SourceCode.Forms.Web.Controls;
    using SourceCode.Forms.Web.Controls.Input;
    using SourceCode.Security.Claims.Web;
    using SourceCode.Security.Web;

    public class Logout : Page
    {
        #region Web Form Designer generated code

        protected PlaceHolder LoginStatus;

        private bool RequestHasSession
        {
            get { return Context.Session != null; }
        }

        /// <summary>
        /// This is the same Claims.ValidateReplyUrl switch the login page reads, defaulting to
        /// true.
        /// </summary>
        private bool ValidateClaimsReplyUrl { get; set; } = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Claims.ValidateReplyUrl"] ?? "true").ToLowerInvariant());

        #endregion Web Form Designer generated code

        protected void Page_Load(object sender, EventArgs e)
        {
            var user = ConnectionClass.GetCurrentUser();

            var div = new HtmlGenericControl("div");
            LoginStatus.Controls.Add(div);
            div.Attributes.Add("class", "login-status");

            var returnUrl = Request.Params["returnurl"];

            // A cross-host returnurl is discarded rather than rejected, so the fallback redirect
            // is used instead.
            if (!String.IsNullOrEmpty(returnUrl) && ValidateClaimsReplyUrl && !HelperUtilities.UrlsHaveTheSameHost(Request.Url, returnUrl))
            {
                returnUrl = null;
            }

            if (user != null)
            {
                // Fills {0} in the localized text with the current user's name.
                div.InnerText = CommonPhrases.LoggedInText.Replace("{0}", user);
            }
            else
            {
                div.InnerText = CommonPhrases.NotLoggedInText;
            }

            if (ConnectionClass.IsForms || ConnectionClass.IsClaims)
            {
                FormsAuthentication.SignOut();

                if (RequestHasSession)
                {
                    Session.Abandon();
                }

                // An expiry date a year in the past makes the browser delete the cookie.
                var cookie = new HttpCookie(FormsAuthentication.FormsCookieName, "") { Expires = DateTime.Now.AddYears(-1) };
                Response.Cookies.Add(cookie);

                // The extra authentication cookie is cleared only when a name is configured and
                // connection pooling is on.
                if (!string.IsNullOrEmpty(ConnectionClass.AuthenticationCookieName) && ConnectionClass.UseConnectionPooling)
                {
                    var authCookie = new HttpCookie(ConnectionClass.AuthenticationCookieName, "") { Expires = DateTime.Now.AddYears(-1) };
                    Response.Cookies.Add(authCookie);
                }

                if (RequestHasSession)
                {
                    var sessionCookie = new HttpCookie("ASP.NET_SessionId", "") { Expires = DateTime.Now.AddYears(-1) };
                    Response.Cookies.Add(sessionCookie);
                }

                if (ConnectionClass.IsClaims)
                {
                    var claimsPrincipal = User as ClaimsPrincipal;
                    if (claimsPrincipal != null)
                    {
                        var claimsIdentity = claimsPrincipal.Identity as ClaimsIdentity;

                        if (claimsIdentity != null)
                        {
                            System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                            System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule.SignOut();
                            System.IdentityModel.Services.FederatedAuthentication.WSFederationAuthenticationModule.SignOut();

                            if (String.IsNullOrEmpty(returnUrl))
                            {
                                // Users whose claims come from a Windows or forms issuer go to the
                                // federation module's Reply address. All other users go to the
                                // configured sign-out message URL.
                                if (claimsIdentity.Claims.Any(
                                    claim =>
                                    claim.OriginalIssuer.Equals("AD AUTHORITY") ||
                                    claim.Issuer.Equals("SourceCode.Security.Claims.Sts.Windows")) ||
                                    claimsIdentity.Claims.Any(
                                    claim =>
                                    claim.OriginalIssuer.Equals("Forms") ||
                                    claim.Issuer.Equals("SourceCode.Security.Claims.Sts.Forms")))
                                {
                                    Response.Redirect(System.IdentityModel.Services.FederatedAuthentication.WSFederationAuthenticationModule.Reply);
                                }
                                else
                                {
                                    Response.Redirect(ConfiguredClaims.GetSignOutMessage(null, false));
                                }
                            }
                            else
                            {
                                Response.Redirect(returnUrl);
                            }
                        }
                    }
                }
                else
                {
                    // Redirect to the designer login page.
                    if (String.IsNullOrEmpty(returnUrl))
                    {
                        // Redirect with true ends the response at this point.
                        Response.Redirect(ConnectionClass.FormsLoginUrl, true);
                    }
                    else
                    {
                        Response.Redirect(returnUrl);
                    }
                }
            }
        }
    }
}
