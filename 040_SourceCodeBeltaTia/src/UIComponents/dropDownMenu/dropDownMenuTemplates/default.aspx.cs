/*
 * Page class defaultItem holding a form1 field, which ASP.NET fills with the page's form control
 * of that id; Page_Load is empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.uiComponents.dropDownMenu.dropDownMenuTemplates
{
    public class defaultItem : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
