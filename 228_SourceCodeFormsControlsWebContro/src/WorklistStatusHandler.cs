/*
 * Returns the status of one worklist item, chosen by the posted serial, as JSON. Any failure is
 * written to the response through ExceptionHandler.BuildError instead of being thrown. In both
 * cases the response is then marked so that no cache stores it.
 */
using System;
using System.Web;
using System.Text;
using System.Web.Script.Serialization;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Service;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// This handler is reusable across requests because it keeps no fields; each request builds its
    /// own service.
    /// </summary>
    [ClientAjaxHandler("WorklistItemStatus")]
    class WorklistStatusHandler : IHttpHandler
    {
        /// <summary>
        ///   When implemented in a derived class, gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        ///   
        /// <value>
        ///   true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.
        /// </value>
        public bool IsReusable { get { return true; } }

        /// <summary>
        ///   When implemented in a derived class, enables processing of HTTP Web requests by a custom HttpHandler that implements the interface.
        /// </summary>
        /// <param name="context">
        ///   An <see cref="T:System.Web.HttpContext"/> object that provides references to the intrinsic server objects (for example, <see cref="T:System.Web.HttpRequest"/>, <see cref="T:System.Web.HttpResponse"/>, and <see cref="T:System.Web.HttpServerUtility"/>) used to service HTTP requests.
        /// </param>
        public void ProcessRequest(HttpContext context)
        {
            // A missing serial form field gives null here, and that value goes to the service
            // unchecked.
            string serial = context.Request.Form["serial"];
            InternalWorklistService service = new InternalWorklistService();

            try
            {
                // Whatever WorklistStatus the service returns is serialized as-is, so the client
                // receives the JavaScriptSerializer form of that value.
                WorklistStatus status = service.GetWorklistStatus(serial);

                JavaScriptSerializer jss = new JavaScriptSerializer(); ;
                context.Response.ContentType = "application/json";
                var stringBuilder = new StringBuilder();
                jss.Serialize(status, stringBuilder);
                context.Response.Output.Write(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                // The error is written with the content type and status code unchanged, so clients
                // must read the body to tell an error from a status.
                context.Response.Write(ExceptionHandler.BuildError(ex, null));
            }

            // Prevent caching
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // These cache headers are set on success and on failure alike.
            context.Response.Cache.SetNoStore();
            context.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
        }
    }
}
