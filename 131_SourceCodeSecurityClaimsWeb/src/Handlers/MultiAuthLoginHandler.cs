/*
 * A concrete multi-auth login page that always renders the embedded MultiAuth resource and ignores
 * the content it is given.
 */
using System.Web;
using System.Web.SessionState;
using SourceCode.Security.Claims.Web.Properties;

namespace SourceCode.Security.Claims.Web.Handlers
{
    internal class MultiAuthLoginHandler : MultiAuthLoginHandlerBase
    {
        /// <summary>
        /// Renders a MultiAuth Login Page.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="content"></param>
        public override void RenderMultiAuthLoginPage(HttpContext context, string content)
        {
            // Because the handler is this exact type, the base skips adding its own base script.
            base.RenderMultiAuthLoginPage(context, Resources.MultiAuth);
        }
    }
}
