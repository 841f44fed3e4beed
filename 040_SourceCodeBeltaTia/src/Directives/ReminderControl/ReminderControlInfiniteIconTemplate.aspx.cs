/*
 * ASP.NET page code-behind; Page_Load is empty, so all content comes from markup.
 */
namespace SourceCode.BeltaTia.Directives.ReminderControl
{
    using System;
    using System.Web.Http;
    using System.Web.UI;

    public class ReminderControlInfiniteIconTemplate : Page
    {
        protected void Page_Load(object sender, EventArgs e) { }
    }
}
