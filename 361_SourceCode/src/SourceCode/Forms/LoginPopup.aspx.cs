/*
 * Code-behind for a sign-in popup. Its form fields are declared here, and its only server logic
 * marks the response as cacheable.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms
{
    public partial class LoginPopup : Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::SourceCode.Forms.Web.Controls.FormField UsernameField;
        protected global::SourceCode.Forms.Web.Controls.Input.Textbox UserName;
        protected global::SourceCode.Forms.Web.Controls.FormField PasswordField;
        protected global::SourceCode.Forms.Web.Controls.Input.Password Password;
        protected global::SourceCode.Forms.Web.Controls.FormField ExtraDataField;
        protected global::SourceCode.Forms.Web.Controls.Input.Textbox ExtraData;
        protected global::SourceCode.Forms.Web.Controls.FormField CacheCredentialsField;
        protected global::SourceCode.Forms.Web.Controls.Input.Checkbox CacheCredentials;
        protected global::SourceCode.Forms.Web.Controls.Button SignInButton;

        /// <summary>
        /// Public cacheability lets browsers and shared proxies store the response. DateTime.Today
        /// drops the time of day, so every request on the same server date gets the same expiry,
        /// one year ahead. No per-user state is read or set here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Public);
            HttpContext.Current.Response.Cache.SetExpires(DateTime.Today.AddYears(1));
        }
    }
}
