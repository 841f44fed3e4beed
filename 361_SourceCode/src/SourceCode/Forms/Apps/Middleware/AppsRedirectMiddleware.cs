using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using SourceCode.Forms.Apps.Models;

namespace SourceCode.Forms.Apps.Middleware
{
	/// <summary>
	/// This <see cref="OwinMiddleware"/> handles redirects from the "apps-" keyword redirect
	/// and redirects it to the appropriate url.
	/// </summary>
	public class AppsRedirectMiddleware : OwinMiddleware
	{
		public AppsRedirectMiddleware(OwinMiddleware next)
		: base(next)
		{
		}

		/// <inheritdoc />
		public override async Task Invoke(IOwinContext context)
		{
			// Requests with an apps segment are answered with a redirect and never reach the rest
			// of the pipeline.
			if (AppsRequest.TryCreate(context.Request.Uri, out AppsRequest appsRequest))
			{
				// The redirect path is the application's virtual root, and the designer parameters
				// travel in the fragment.
				context.Response.Redirect(appsRequest.RedirectUri(HttpRuntime.AppDomainAppVirtualPath));
				return;
			}

			await Next.Invoke(context);
		}
	}
}
