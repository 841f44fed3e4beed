/*
 * ASP.NET Web Forms page class whose Page_Load handler performs no work.
 */
using System;
using System.Web.UI;

namespace SourceCode.BeltaTia.Directives.K2PropertyMapper
{
    public class K2PropertyMapper : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
