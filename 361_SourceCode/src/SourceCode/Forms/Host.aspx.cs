using System;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms
{
    /// <summary>
    /// This class provides the hosting wrapper for forms that are only published to xml and don't have a physical master page on SharePoint.
    /// This page represents EmptyMaster.html.
    /// </summary>
    [GenerateNewAntiXSRFToken]
    public partial class Host : BasePage
    {
        protected global::SourceCode.Forms.UserControls.UserAvatar UserAvatar;

        /// <summary>
        /// Standard Page Load
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Minified jQuery is used when bundled files are on and the full sources otherwise.
            // jQuery must be registered before the scripts that depend on it.
            if (BasePage.UseBundledFiles)
            {
                RegisterJavaScript("Scripts/jquery.min.js");
                RegisterJavaScript("Scripts/jquery.ui.all.min.js");
            }
            else
            {
                RegisterJavaScript("Scripts/jquery.js");
                RegisterJavaScript("Scripts/jquery.ui.all.js");
            }

            RegisterJavaScript("Script/native.Forms.string.js");
            RegisterJavaScript("Script/native.Forms.library.js");

            RegisterJavaScript("Script/jquery.Forms.utilities.metadata.js");
            RegisterJavaScript("Script/jquery.forms.controls.avatar.js");

            if (!string.IsNullOrEmpty(Request.QueryString["siteclass"]))
            {
                // Expects the page to be nested two masters deep with a PageBody control;
                // otherwise this cast or the lookup fails.
                var pageBody = (System.Web.UI.HtmlControls.HtmlGenericControl)Master.Master.FindControl("PageBody");
                // The siteclass query value is placed directly into the body's class attribute.
                pageBody.Attributes.Add("class", Request.QueryString["siteclass"]);
            }
        }
    }
}
