/*
 * Handles each authorize request by running a fresh SPAuthorizeInternal over the current context,
 * so no state survives between requests.
 */
using System.Web;

namespace SourceCode.Security.Claims.Web.Handlers
{
    internal class SPAuthorizeHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            SPAuthorizeInternal s = new SPAuthorizeInternal(context);
            s.Authorize();
        }

        #endregion
    }
}
