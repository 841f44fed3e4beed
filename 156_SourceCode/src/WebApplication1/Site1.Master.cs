/*
 * Master page code-behind with no load logic; its form and content placeholder come from the
 * partial class.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebApplication1
{
    public partial class Site1 : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Empty, so loading the master page runs no code.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
