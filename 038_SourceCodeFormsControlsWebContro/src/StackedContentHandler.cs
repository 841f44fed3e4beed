/*
 * AJAX handler that reads the url query value, URL-decodes it, requests it from the server, and
 * answers with JSON of the form {"x-frame":"..."} holding the target's X-Frame-Options header, or
 * None when that header is absent. The response is marked not cacheable, and an empty or missing
 * url yields an empty response.
 */
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web;
using System.Net;
using System.Web.UI;
using System.IO;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	//Note: this class MUST BE differ from control name, otherwise we have an conflict
    [ClientAjaxHandler("StackedContentHandler")]
    internal class StackedContentHandler : System.Web.IHttpHandler
    {

        public bool IsReusable
        {
            // Returning false means a new handler instance serves each request.
            get { return false; }
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            var request = context.Request.QueryString;
            if (!string.IsNullOrEmpty(request["url"]))
            {
                HttpWebResponse webResponse = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(HttpUtility.UrlDecode(request["url"]))).GetResponse();
                context.Response.SetNoCaching();
                // Only X-Frame-Options is read from the target's response. The target's body is
                // never written back.
                context.Response.Write("{\"x-frame\":\"" + ((webResponse.Headers["X-Frame-Options"] != null) ? webResponse.Headers["X-Frame-Options"] : "None") + "\"}");
                webResponse.Close();
                context.Response.ContentType = "application/json";
            }
        }
    }
}
