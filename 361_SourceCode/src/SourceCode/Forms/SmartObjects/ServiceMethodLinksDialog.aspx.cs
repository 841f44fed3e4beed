/*
 * Page with an empty load handler; its partial class declares the links grid, form fields and
 * toolbar buttons.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.SmartObjects
{
    public partial class ServiceMethodLinksDialog : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
