/*
 * Code-behind for an ASP.NET page whose load handler only prepares client script: it registers the
 * anti-XSRF JavaScript variables, then one script bundle chosen by a legacy-browser setting.
 */
using System;
using System.Web;
using System.Web.UI;
using SourceCode.Deployment.SharePoint.Web.Properties;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Deployment.SharePoint.Web
{
    public class ConfigureProperties : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SourceCode.Forms.AppFramework.BasePage.RegisterAntiXsrfJsVariables(this.Page);

            // Common when legacy browser support is off, CommonLegacy when it is on.
            if (!SourceCode.Forms.AppFramework.BundlingUtility.LegacyBrowserSupport)
                SourceCode.Forms.AppFramework.BasePage.RegisterJSBundle(this.Page, "Common");
            else
                SourceCode.Forms.AppFramework.BasePage.RegisterJSBundle(this.Page, "CommonLegacy");
        }
    }
}
