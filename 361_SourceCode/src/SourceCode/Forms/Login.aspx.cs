/*
 * Signs users in with forms authentication. A first GET signs out any forms or claims login and
 * abandons the session. A postback splits the posted name into label, domain and user, checks the
 * credentials, issues an encrypted ticket cookie and redirects to the return URL. Failures are
 * shown through a script calling showServerSideValidationMessage. The finally block registers the
 * common resources and script bundles in every case.
 */
namespace SourceCode.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading;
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

    public class Login : BasePage
    {
        #region Web Form Designer generated code

        protected HtmlGenericControl SignInPanel;

        protected Checkbox RememberMe;

        protected PlaceHolder ErrorMessagePH;

        /// <summary>
        /// Defaults to true when Claims.ValidateReplyUrl is unset. XmlConvert.ToBoolean accepts
        /// "true", "false", "1" or "0" and throws on any other text.
        /// </summary>
        private bool ValidateClaimsReplyUrl { get; set; } = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Claims.ValidateReplyUrl"] ?? "true").ToLowerInvariant());

        #endregion Web Form Designer generated code

        /// <summary>
        /// Runs after Page_Load. On a postback where a current user is known, it redirects to the
        /// return URL, subject to the same-host check when validation is on.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                var user = ConnectionClass.GetCurrentUser();
                var redirect = FormsAuthentication.GetRedirectUrl(user, false);
                if (user != null && (!ValidateClaimsReplyUrl || HelperUtilities.UrlsHaveTheSameHost(Request.Url, redirect)))
                {
                    Response.Redirect(redirect, true);
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Only forms and claims modes clear the existing login, so opening this page
                    // signs such users out.
                    if (ConnectionClass.IsForms || ConnectionClass.IsClaims)
                    {
                        FormsAuthentication.SignOut();

                        if (HttpContext.Current.Session != null)
                        {
                            Session.Abandon();
                        }
                    }
                }
                else
                {
                    var username = Request.Form["UserName"];
                    var password = Request.Form["Password"];
                    // bool.Parse throws on any value other than true or false. That exception is
                    // caught by the general handler below and shown as a message.
                    var rememberMe = Request.Form["RememberMe"] != null ? bool.Parse(Request.Form["RememberMe"]) : false;

                    // Mirrors the posted Remember me choice onto the checkbox so the re-rendered
                    // page keeps it.
                    RememberMe = (Checkbox)SignInPanel.FindControl("RememberMe");
                    RememberMe.Checked = rememberMe;

                    // Decompose the username by detecting the '\' then ':' and stripping out the 'securityLabelName' (ie. K2) and the 'securityProvider (ie. domain)'
                    string securityLabelName = null;

                    // The label prefix is split off first, then the domain. For example
                    // "CALRELIO:ACME\bob" gives the label "CALRELIO", the domain "ACME" and the user
                    // "bob". A null UserName throws here.
                    int index = username.IndexOf(':');
                    if (index != -1)
                    {
                        securityLabelName = username.Substring(0, index);
                        username = username.Substring(index + 1);
                    }

                    string domain = null;
                    index = username.IndexOf('\\');
                    if (index != -1)
                    {
                        domain = username.Substring(0, index);
                        username = username.Substring(index + 1);
                    }

                    // Validate their credentials - This would change depending on the desired form authenticaton mode
                    var validatedRoles = new List<string>();
                    string finalUserName = string.Empty;
                    // CheckLogin sets finalUserName, and that value becomes the name stored in the
                    // ticket.
                    if (ConnectionClass.CheckLogin(username, domain, password, securityLabelName, validatedRoles, ref finalUserName))
                    {
                        var token = AuthenticationHandler.BuildToken(username, password).Token;

                        // The ticket holds the token built from the credentials as its user data
                        // and expires after ConnectionClass.FormsTimeout. It is persistent when
                        // Remember me is ticked.
                        var ticket = new FormsAuthenticationTicket(1, finalUserName, DateTime.Now, DateTime.Now.Add(ConnectionClass.FormsTimeout), rememberMe, token, FormsAuthentication.FormsCookiePath);
                        var encTicket = FormsAuthentication.Encrypt(ticket);
                        var cookie = new HttpCookie(FormsAuthentication.FormsCookieName, encTicket);

                        // HttpOnly keeps client script from reading the authentication cookie.
                        cookie.HttpOnly = true;

                        if (rememberMe)
                        {
                            // Without an Expires value the cookie is a session cookie, which the
                            // browser drops when it closes.
                            cookie.Expires = ticket.Expiration;
                        }

                        Response.Cookies.Add(cookie);

                        // When reply-URL validation is on, a redirect target on another host
                        // raises InvalidReturnUrl instead of redirecting.
                        var redirect = FormsAuthentication.GetRedirectUrl(username, rememberMe);

                        if (!ValidateClaimsReplyUrl || HelperUtilities.UrlsHaveTheSameHost(Request.Url, redirect))
                        {
                            Response.Redirect(redirect, true);
                        }
                        else
                        {
                            throw new ArgumentException(Resources.ExceptionHandler.InvalidReturnUrl);
                        }
                    }
                    else
                    {
                        FormField signInButton = (FormField)SignInPanel.FindControl("SignInButton");
                        // Strips the "loading" class so the sign-in button shows as idle again
                        // after a failed attempt.
                        signInButton.AlternateCssClass = signInButton.AlternateCssClass.Replace("loading", "").Trim();

                        throw new ArgumentException(CommonPhrases.LoginFailed);
                    }
                }

                // When persistence is fixed by configuration, the Remember me box is forced to
                // that value and its field is hidden.
                if (ConnectionClass.AuthenticationPersistence.HasValue)
                {
                    FormField rememberMeField = (FormField)SignInPanel.FindControl("RememberMeField");
                    ((Checkbox)rememberMeField.FindControl("RememberMe")).Checked = ConnectionClass.AuthenticationPersistence.Value;
                    rememberMeField.AlternateCssClass = "hidden";
                }
            }
            catch (ArgumentException ex)
            {
                // The message is escaped for a single-quoted JavaScript string, and each newline
                // becomes a <br/> break.
                var script = new HtmlGenericControl("script");
                script.Attributes.Add("type", "text/javascript");
                script.InnerHtml = "jQuery(document).ready(function(){\n" +
                    "\tshowServerSideValidationMessage('" + EscapeStringForJsVariable(ex.Message).Replace("\n", "<br/>\n") + "');\n" +
                    "});";

                ErrorMessagePH.Controls.Add(script);
            }
            catch (ThreadAbortException)
            {
                // do nothig for this one, it happens for transfer of control from the Response.Redirect method (it is thrown)
            }
            catch (Exception ex)
            {
                // Any other failure is reported to the user in the same way.
                var script = new HtmlGenericControl("script");
                script.Attributes.Add("type", "text/javascript");
                script.InnerHtml = "jQuery(document).ready(function(){\n" +
                    "\tshowServerSideValidationMessage('" + EscapeStringForJsVariable(ex.Message).Replace("\n", "<br/>\n") + "');\n" +
                    "});";

                ErrorMessagePH.Controls.Add(script);
            }
            finally
            {
                // Runs after success, failure or redirect alike, so the page always gets its
                // resources and scripts.
                TransformResourceToJSVar(new[] { "CommonActions", "CommonPhrases", "CommonLabels", "MessageBox", "WizardButtons" }, true);
                RegisterResourceJson(new[] { "CommonActions", "CommonPhrases", "CommonLabels", "MessageBox", "WizardButtons" });

                // Register JS
                if (!BundlingUtility.LegacyBrowserSupport)
                {
                    RegisterJSBundle(Page, "Common");
                }
                else
                {
                    RegisterJSBundle(Page, "CommonLegacy");
                }
                RegisterJSBundle(Page, "RT");
            }
        }
    }
}
