/*
 * Serves the markup of a FilterConfig control in answer to an AJAX post, rendering it into a
 * string and writing it to the response with caching disabled; nothing from the request is read.
 */
using System.IO;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    [ClientAjaxHandler("PickerCollectionFilterPicker.sdk")]
    class FilterPicker :IHttpHandler
    {
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            StringWriter stringWriter = new StringWriter();
            using(HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
            {
                // A new control is built for each request, so nothing rendered is shared between
                // calls.
                FilterConfig filterConfig = new FilterConfig();
                 filterConfig.RenderControl(htmlTextWriter);
            }
            
            context.Response.CacheControl = "no-cache";
            context.Response.Write(stringWriter.ToString());
        }
    }
}
