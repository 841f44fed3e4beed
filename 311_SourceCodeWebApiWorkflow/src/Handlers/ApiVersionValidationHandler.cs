/*
 * Message handler that answers 404 with ApiVersionNotFound when the first path segment after the
 * virtual path root is not a key of Versions; requests with a blank virtual root skip the check.
 */
using SourceCode.Web.Api.Workflow.Resources;
using static SourceCode.Web.Api.Workflow.Utils.Versioning;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    public class ApiVersionValidationHandler : DelegatingHandler
    {
        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string virtualPath = request.GetRequestContext().VirtualPathRoot;

            if (!string.IsNullOrWhiteSpace(virtualPath))
            {
                string path = request.RequestUri.AbsolutePath.ToUpper();
                // Example: root /api and path /api/v2/tasks become /API/V2/TASKS, then /V2/TASKS,
                // then V2, which is looked up as v2. A root of / trims to empty, so the first
                // segment of the whole path is used.
                string version = (virtualPath.Trim('/').Length == 0
                                        ? path
                                        : path.Replace(virtualPath.ToUpper(), string.Empty))
                                        .Trim('/')
                                        .Split('/')
                                        .FirstOrDefault();

                if (version is null || !Versions.ContainsKey(version.ToLower()))
                {
                    throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.NotFound, HttpResponses.ApiVersionNotFound));
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
