/*
 * Page class for the notification handler; its Page_Load is empty, so loading the page does
 * nothing in server code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.Services
{
    public class Notification : System.Web.UI.Page
    {
        #region Event Handlers
        
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
