/*
 * Builds the trust sign-in page, where a user picks an identity issuer for the current realm, and
 * turns that choice into a sign-in redirect. On first load, Page_Load requires a configured realm
 * name, an existing realm and at least one UseForLogin issuer, and throws
 * ConfigurationErrorsException otherwise. A single issuer skips the page and redirects straight
 * away. Several issuers are rendered as link items carrying the issuer name in data attributes,
 * and the page scripts and styles are then registered. RedirectToSts builds the sign-in URL and
 * routes the return URL through spauthorize.aspx or authorize.aspx.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Web.Shared;
using SourceCode.Security.Claims.Web.AppFramework;
using Resources = SourceCode.Security.Claims.Web.Properties.Resources;

namespace SourceCode.Security.Claims.Web._trust
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.IdentityModel.Services;
    using System.Linq;
    using System.Web.Services;
    using Configuration.Common;

    public partial class login : BasePage
    {
        /// <summary>
        /// Static, so one provider serves every request; it is created on first read, and the
        /// setter replaces it for all later calls.
        /// </summary>
        private static IConfiguredClaimProvider _configuredClaimProvider;
        internal static IConfiguredClaimProvider ConfiguredClaimProvider
        {
            get
            {
                if (_configuredClaimProvider == null) { _configuredClaimProvider = new ConfiguredClaimProvider(); }
                return _configuredClaimProvider;
            }
            set { _configuredClaimProvider = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                var signInPanel = SignInPanel;
                var realmName = FederatedAuthentication.WSFederationAuthenticationModule.Realm;

                // Overwrites the designer field with the placeholder found inside the sign-in
                // panel; the issuer items below are added to this instance.
                issuerList = (PlaceHolder)signInPanel.FindControl("issuerList");

                if (string.IsNullOrEmpty(realmName))
                    throw new ConfigurationErrorsException(Resources.ErrorRealmNotConfigured);

                var realm = ConnectionClass.GetClaimsManagement().GetRealm(realmName);

                if (realm == null)
                    throw new ConfigurationErrorsException(string.Format(Resources.ErrorRealmNotFound, realmName));

                List<Issuer> issuers = null;
                if (realm != null)
                    issuers = realm.Issuers.Where(iss => iss.UseForLogin == true).ToList();

                // Only issuers flagged UseForLogin count, and having none is treated as a
                // configuration error rather than rendered as an empty page.
                if (issuers == null || issuers.Count == 0)
                    throw new ConfigurationErrorsException(string.Format(Resources.ErrorNoIssuersFoundForLogin, realmName));

                if (issuers.Count == 1)
                {
                    // endResponse is false, so the return is what skips building the list and
                    // registering scripts.
                    Page.Response.Redirect(RedirectToSts(issuers[0].IssuerName, Request.QueryString["ReturnUrl"]), false);
                    return;
                }

                var sb = new StringBuilder();
                foreach (var issuer in issuers)
                {
                    var li = new HtmlGenericControl("li");
                    var link = new HtmlGenericControl("a");

                    // The encoded copies go into the hand-built inner markup, which is emitted as
                    // is; the data attributes get raw values because ASP.NET encodes attribute
                    // values when rendering.
                    var name = System.Web.HttpUtility.HtmlEncode(issuer.Name);
                    var description = System.Web.HttpUtility.HtmlEncode(issuer.Description);

                    // data-issuername holds the value RedirectToSts expects as its issuerName.
                    link.Attributes.Add("data-issuername", issuer.IssuerName);
                    link.Attributes.Add("data-name", issuer.Name);
                    link.Attributes.Add("data-description", issuer.Description);

                    link.Attributes.Add("class", "stsAuthMethodLink");
                    link.Attributes.Add("href", "#");

                    // One builder is reused for every issuer, so it is cleared each time.
                    sb.Clear();
                    sb.Append("<div class=\"stsAuthMethodIcon\"></div>");
                    sb.Append("<div class=\"stsAuthMethod\">");
                    // Each name and description div repeats its text in a title attribute.
                    sb.Append("<div class=\"stsAuthMethodType\" title=\"");
                    sb.Append(name);
                    sb.Append("\">");
                    sb.Append(name);
                    sb.Append("</div>");
                    sb.Append("<div class=\"stsAuthMethodDescription\" title=\"");
                    sb.Append(description);
                    sb.Append("\">");
                    sb.Append(description);
                    sb.Append("</div>");
                    sb.Append("</div>");

                    link.InnerHtml = sb.ToString();

                    li.Attributes.Add("class", "stsIssuer");
                    li.Controls.Add(link);

                    
                    issuerList.Controls.Add(li);
                }

                // Reached only when two or more issuers are listed.
                LoadClientSideFiles();
            }
        }

        /// <summary>
        /// As a static page web method it can be called from client script, so it uses no page
        /// state, only the static provider and HttpContext.Current. Page_Load also calls it
        /// directly for the single-issuer case. It returns the sign-in message URL instead of
        /// redirecting.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string RedirectToSts(string issuerName, string returnUrl)
        {
            var configuredClaims = ConfiguredClaimProvider.GetConfiguredClaims(issuerName);
            // The provider's object is initialized on first use, only when it is not initialized
            // yet.
            if (!configuredClaims.IsInitialized) { configuredClaims.Initialize(); }

            //if return url is a share point url
            if (returnUrl != null && returnUrl.StartsWith(configuredClaims.Realm.ReplyUri, StringComparison.InvariantCultureIgnoreCase)) {
                //Hack to deal with JIRA 138493, Sharepoint would have put the entire REturn url into a QueryString param
                //Modern authentication in Sharepoint can sometimes have double encodings of the returnurl which leads to a 404 when redirecting back into Sharepoint
                //So rather put the returnUrl into a seesion and transfer it sessionId instead
                Guid sessionId = SPAuth.SetSessionState(System.Web.HttpContext.Current, returnUrl, false, null);
                returnUrl = string.Format("_trust/spauthorize.aspx?session={0}&_spInt=1", sessionId);
            }
            else {
                // Any other return URL reaches authorize.aspx as its r2 value, where the host
                // rules decide the final redirect. A null returnUrl encodes to nothing, and
                // authorize treats an empty r2 as no redirect.
                returnUrl = configuredClaims.Realm.ReplyUri + "_trust/authorize.aspx?r2=" + System.Web.HttpUtility.UrlEncode(returnUrl);
            }
            return configuredClaims.GetSignInMessage(returnUrl);
        }

        /// <summary>
        /// Returns the issuer's Name, except that the WindowsSTS and FormsSTS issuer names take
        /// localized text from the Introduction resources; a null issuer gives an empty string.
        /// </summary>
        private string GetFriendlyAuthMethodName(Issuer issuer)
        {
            if (issuer == null) { return string.Empty; }

            var name = issuer.Name;
            switch (issuer.IssuerName)
            {
                case "WindowsSTS":
                    name = (string)GetGlobalResourceObject("Introduction", "LoginMethodActiveDirectory");
                    break;
                case "FormsSTS":
                    name = (string)GetGlobalResourceObject("Introduction", "LoginMethodForms");
                    break;
            }
            return name;
        }

        /// <summary>
        /// Same selection as the name method, applied to the description: WindowsSTS and FormsSTS
        /// get localized resource text, and other issuers keep their own Description.
        /// </summary>
        private string GetFriendlyAuthMethodDescription(Issuer issuer)
        {
            if (issuer == null) { return string.Empty; }

            var description = issuer.Description;
            switch (issuer.IssuerName)
            {
                case "WindowsSTS":
                    description = (string)GetGlobalResourceObject("Introduction", "LoginMethodActiveDirectoryDescription");
                    break;
                case "FormsSTS":
                    description = (string)GetGlobalResourceObject("Introduction", "LoginMethodFormsDescription");
                    break;
            }
            return description;
        }   
        
        private void LoadClientSideFiles()
        {
            // Only the jQuery and jQuery UI files differ between bundled and unbundled mode; they
            // are registered ahead of the remaining scripts, which are the same in both modes.
            if (UseBundledFiles)
            {
                this.RegisterJavaScript("../Script/jquery.min.js");
                this.RegisterJavaScript("../Script/jquery.ui.all.min.js");
            }
            else
            {
                this.RegisterJavaScript("../Script/jquery.js");
                this.RegisterJavaScript("../Script/jquery.ui.all.js");
            }

            this.RegisterJavaScript("../Script/native.Forms.string.js");
            this.RegisterJavaScript("../Script/native.Forms.library.js");
            this.RegisterJavaScript("../Script/jquery.Forms.utilities.metadata.js");
            this.RegisterJavaScript("../Script/jquery.Forms.utilities.scroll.js");
            this.RegisterJavaScript("../Script/jquery.Forms.controls.formfield.js");
            this.RegisterJavaScript("../Script/jquery.Forms.controls.dropdown.js");
            this.RegisterJavaScript("../Script/jquery.Forms.controls.pane.js");
            this.RegisterJavaScript("../Script/jquery.Forms.controls.panel.js");
            this.RegisterJavaScript("../Script/jquery.forms.utilities.classTransitions.js");
            this.RegisterJavaScript("../Script/SourceCode.Forms.TransitionHelper.js");
            this.RegisterJavaScript("../Script/SourceCode.Forms.Login.js");
            this.RegisterJavaScript("../Script/SourceCode.Forms.TrustLogin.js");
            this.RegisterJavaScript("../Script/jquery-migrate.js");
            this.RegisterJavaScript("../Script/jquery.forms.widget.popupwindow.js");
            this.ApplyCSS("~/Styles/Platinum2/CSS/", "forms");
            this.ApplyCSS("~/Styles/Platinum2/CSS/", "home");
            this.ApplyCSS("~/Styles/Platinum2/CSS/", "login");
            this.ApplyCSS("~/Styles/Platinum2/CSS/", "introduction");
            this.ApplyCSS("~/Styles/Platinum2/CSS/", "fonts");
        }
    }
}
