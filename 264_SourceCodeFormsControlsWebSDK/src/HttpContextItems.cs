/*
 * Exposes the per-request item dictionary of the current HttpContext.
 */
using System.Collections;
using System.Web;

namespace SourceCode.Forms.Controls.Web.SDK
{
    public class HttpContextItems : IHttpContextItems
    {
        public IDictionary Items => HttpContext.Current.Items;
    }
}
