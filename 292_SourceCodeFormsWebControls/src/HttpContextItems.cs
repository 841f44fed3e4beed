/*
 * Exposes the current request's HttpContext.Items through IHttpContextItems; Panel holds an
 * instance in a static field and uses it to set and clear a per-request flag.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web;

namespace SourceCode.Forms.Web.Controls
{
    public interface IHttpContextItems
    {
        System.Collections.IDictionary Items { get; }
    }

    public class HttpContextItems : IHttpContextItems
    {
        public System.Collections.IDictionary Items
        {
            get { return HttpContext.Current.Items; }
        }
    }
}
