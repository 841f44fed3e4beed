using System;

namespace SourceCode.Forms.MasterPages
{
    /// <summary>
    /// Toolbar Master Page Class
    /// </summary>
    public class ToolbarPage : BaseMasterPage
    {
        /// <summary>
        /// Field names must match the placeholder IDs in the markup so ASP.NET can bind them.
        /// </summary>
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentHeader;
        protected System.Web.UI.WebControls.ContentPlaceHolder MenubarPlaceHolder;
        protected System.Web.UI.WebControls.ContentPlaceHolder BodyPlaceHolder;

        /// <summary>
        /// Init our page.
        /// </summary>
        /// <param name="sender">The object which sent this event.</param>
        /// <param name="e">The Event Args.</param>
        protected void Page_Load(object sender, EventArgs e)
        { }
    }
}
