using System.Web.UI;

namespace SourceCode.Forms.MasterPages
{
    /// <summary>
    /// Master Page for the error page.
    /// </summary>
    public class AuthorizationError : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Initialize page.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }
    }
}
