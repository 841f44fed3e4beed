using System;
using System.Web;

namespace SourceCode.Forms.MasterPages
{
    /// <summary>
    /// Default Master Page Class
    /// </summary>
    public class Default : BaseMasterPage
    {
        /// <summary>
        /// These fields match the placeholder IDs in the markup and are filled in by ASP.NET.
        /// </summary>
        protected System.Web.UI.WebControls.ContentPlaceHolder HeaderContentPlaceHolder;
        protected System.Web.UI.WebControls.ContentPlaceHolder HeaderSystemContentPlaceHolder;
        protected System.Web.UI.WebControls.ContentPlaceHolder MainContentPlaceHolder;
        protected System.Web.UI.WebControls.ContentPlaceHolder FooterContentPlaceHolder;
        protected System.Web.UI.WebControls.ContentPlaceHolder LocalVariables;

        /// <summary>
        /// Init our page.
        /// </summary>
        /// <param name="sender">The object which sent this event.</param>
        /// <param name="e">The Event Args.</param>
        protected void Page_Load(object sender, EventArgs e) {}
    }
}
