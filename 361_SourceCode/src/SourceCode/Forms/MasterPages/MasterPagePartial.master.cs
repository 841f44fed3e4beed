using System;

namespace SourceCode.Forms.MasterPages
{
    /// <summary>
    /// Partial Master Page Class
    /// </summary>
    public class PartialPage : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Field names must match the control IDs in the markup so ASP.NET can bind them.
        /// </summary>
        protected System.Web.UI.WebControls.Panel PartialPageContainer;
        protected System.Web.UI.WebControls.ContentPlaceHolder PartialPageContentPlaceHolder;

        /// <summary>
        /// Init our page.
        /// </summary>
        /// <param name="sender">The object which sent this event.</param>
        /// <param name="e">The Event Args.</param>
        protected void Page_Load(object sender, EventArgs e)
        { }
    }
}
