/*
 * Serves the STS federation metadata as XML by clearing any headers and buffered output and
 * writing the shared configuration's metadata to the response stream. Because IsReusable is false,
 * ASP.NET creates a new handler for each request.
 */
using System.Web;

namespace SourceCode.Security.Claims.Sts
{
    public class FederationMetadataHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ClearHeaders();
            context.Response.Clear();
            context.Response.ContentType = "text/xml";
            TokenService.TokenServiceConfig.Current.SerializeMetadata(context.Response.OutputStream);
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
