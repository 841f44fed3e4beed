/*
 * ASP.NET page code-behind with no load logic, so its markup alone defines what the page shows.
 */
using System;
using System.Web.UI;

using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Views
{
    [ValidateAntiXSRFToken]
    public class ViewSettingsWidgetContent : Page
    {
        /// <summary>
        /// ASP.NET binds this field to the markup control with the same ID.
        /// </summary>
        protected PaneContainer ViewSettingsWidgetContent_Container;

        protected void Page_Load(object sender, EventArgs e)
        { }
    }
}
