using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Default provider for HttpContext items, only used to make static references to HttpContext easier to unit test.
    /// </summary>
    public class HttpContextItems : IHttpContextItems
    {
        /// <summary>
        /// Expose the <see cref="System.Web.HttpContext.Items"/> directly.
        /// </summary>
        public System.Collections.IDictionary Items
        {
            get
            {
                // Needs an active HTTP request; HttpContext.Current is null outside one.
                return System.Web.HttpContext.Current.Items;
            }
        }
    }
}
