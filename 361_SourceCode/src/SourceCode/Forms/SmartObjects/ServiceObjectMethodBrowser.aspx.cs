/*
 * Code-behind for a page whose only declared control is a tree panel; its empty Page_Load adds no
 * server-side behaviour.
 */
using System;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.SmartObjects
{
    [ValidateAntiXSRFToken]
    public class ServiceObjectMethodBrowser : System.Web.UI.Page
    {
        protected Web.Controls.Panel ServiceObjectMethodBrowserTreePanel;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
