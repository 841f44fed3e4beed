using System;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms
{
    /// <summary>
    /// Session keep-alive page, used to prevent session timeout. Receives an AJAX Ping request.
    /// </summary>
    [GenerateNewAntiXSRFToken(true)]
    public partial class Session : BasePage
    {
        protected global::SourceCode.Forms.Web.Controls.Button CloseButton;

        /// <summary>
        /// Standard Page Load
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Keep-alive responses must never be cached, or the ping would not reach the server
            // and the session would lapse.
            Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            Response.Cache.SetNoStore();

            //
            // Javascript Files
            //
            if (!BundlingUtility.LegacyBrowserSupport)
            {
                RegisterJSBundle(this.Page, "Common");
            }
            else
            {
                RegisterJSBundle(this.Page, "CommonLegacy");
            }
        }
    }
}
