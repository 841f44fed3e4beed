// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Shows a wait page while a page does long work, then redirects.
    /// </summary>
    public class SPLongOperation : IDisposable
    {
        readonly Page _page;

        public SPLongOperation(Page page)
        {
            _page = page;
        }

        public void Begin()
        {
        }

        public void End(string strRedirectPage)
        {
            _page.Response.Redirect(strRedirectPage, false);
        }

        public void Dispose()
        {
        }
    }
}
