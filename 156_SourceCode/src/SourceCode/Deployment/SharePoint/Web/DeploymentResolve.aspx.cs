/*
 * ASP.NET page class with a single load handler that sets up client scripting: anti-XSRF
 * JavaScript variables, then the Common or CommonLegacy bundle.
 */
using System;
using System.Web;
using System.Web.UI;

using SourceCode.Deployment.SharePoint.Web.Properties;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Deployment.SharePoint.Web
{
    public class DeploymentResolve : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SourceCode.Forms.AppFramework.BasePage.RegisterAntiXsrfJsVariables(this.Page);

            // Only one bundle is registered per load, chosen by the LegacyBrowserSupport flag.
            if (!SourceCode.Forms.AppFramework.BundlingUtility.LegacyBrowserSupport)
                SourceCode.Forms.AppFramework.BasePage.RegisterJSBundle(this.Page, "Common");
            else
                SourceCode.Forms.AppFramework.BasePage.RegisterJSBundle(this.Page, "CommonLegacy");
        }
    }
}
