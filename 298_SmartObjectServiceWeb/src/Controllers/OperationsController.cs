/*
 * Exposes an administrator-only endpoint that runs named maintenance operations on the service, at
 * present only a settings refresh. Failures are turned into HTTP responses instead of propagating.
 */
namespace SmartObjectService.Web.Controllers
{
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Web.Http;
	using Exceptions;
	using Properties;
	using SourceCode.Security.Web;
	using SourceCode.Web.Api.Common.Caching;
	using SourceCode.Web.Api.Common.Security;

	public class OperationsController : ApiController
	{
		private enum ServiceOperation
		{
			Refresh
		}

		/// <summary>
		/// Executes an action on the smart object service.
		/// </summary>
		[ServerRightsAuthorizationFilter(RequireAdmin = true)]
		public HttpResponseMessage Get(string operation)
		{
			try
			{
				// Parsing ignores case and also accepts numeric text: "refresh" and "0" both
				// select Refresh, while "5" parses but matches no case and reaches the final
				// BadRequest.
				if (!Enum.TryParse(operation, true, out ServiceOperation parseOperation))
				{
					throw new HttpResponseException(HttpStatusCode.BadRequest);
				}

				switch (parseOperation)
				{
					case ServiceOperation.Refresh:
						{
							var cache = Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache;
							SmartObjectSettingsSync.Execute(cache, Configuration);

							return Request.CreateResponse(HttpStatusCode.OK, Resources.httpResponse_RefreshComplete);
						}
				}

				throw new HttpResponseException(HttpStatusCode.BadRequest);
			}
			catch (HttpResponseException hrex)
			{
				// Lets the BadRequest thrown above return as its own response rather than falling
				// through to the 500 handler.
				return hrex.Response;
			}
			catch (Exception ex)
			{
				return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
			}
		}
	}
}
