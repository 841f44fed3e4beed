/*
 * Web API authorization filter that, when RequireAdmin is set, answers 401 Unauthorized unless the
 * data context reports the request principal as an admin. Refresh requests to a path ending in
 * "op/refresh" skip that check if they carry one non-blank X-Api-Key header and the authenticated
 * ClaimsPrincipal has a claim whose type equals that key and whose value parses as true.
 * Validation.ValidateApiKey adds exactly that claim. The data context is resolved lazily unless
 * assigned through the internal setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Net;
using System.Net.Http;
using SourceCode.Web.Api.Common.DataContexts;
using System.Security.Claims;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using System.Web.Http.Dependencies;
using System.Web.Mvc;

namespace SourceCode.Web.Api.Common.Security
{
	/// <summary>
	/// Attribute that checks active ClaimsIdentity for Admin claim.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
	public sealed class ServerRightsAuthorizationFilterAttribute : AuthorizationFilterAttribute
	{
		/// <summary>
		/// Data Context
		/// </summary>
		internal IDataContext DataContext
		{
			private get
			{
				if (_dataContext == null)
				{
					// Web API's dependency resolver is tried first, then MVC's; a null result is
					// not cached, so resolution is retried on the next read.
					_dataContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IDataContext)) as IDataContext ?? DependencyResolver.Current.GetService<IDataContext>();
				}
				return _dataContext;
			}
			set => _dataContext = value;
		}
		private IDataContext _dataContext;
		/// <summary>
		/// Default constructor
		/// </summary>
		public ServerRightsAuthorizationFilterAttribute()
		{
		}
		/// <summary>
		/// Should only Admin users be allowed?
		/// </summary>
		public bool RequireAdmin { get; set; }
		/// <summary>
		/// Check for User Authorisation.
		/// </summary>
		/// <param name="actionContext"></param>
		public override void OnAuthorization(HttpActionContext actionContext)
		{
			// RequireAdmin defaults to false, and then every request passes unchecked.
			if (!RequireAdmin)
			{
				return;
			}
			
			if (actionContext == null)
			{
				throw new ArgumentNullException(nameof(actionContext));
			}

			// some magic to by-pass the admin check if the API-Key is registered on incoming refresh requests.
			// this is to support refresh requests (for now).
			var principal = actionContext?.RequestContext?.Principal;
			// The refresh bypass applies only when the request has a principal to read the key
			// claim from.
			if (actionContext?.Request?.DoesLocalPathEndWith("op/refresh") == true && principal != null)
			{
				IEnumerable<string> headerValues = null;
				if (actionContext?.Request?.Headers?.TryGetValues("X-Api-Key", out headerValues) == true)
				{
					var tokens = headerValues?.ToArray();
					// Several X-Api-Key values or a blank one fall through to the normal admin
					// check.
					if (tokens?.Length == 1 && !string.IsNullOrWhiteSpace(tokens[0]))
					{
						var apiIdentity = principal as ClaimsPrincipal;

						var claimvalue = (principal as ClaimsPrincipal)?.Claims?.FirstOrDefault(c => c?.Type == tokens[0])?.Value;

						bool isuser = false;
						// Example: header "abc" and an authenticated identity with claim type
						// "abc" and value "True" return with no response set, so the action runs.
						if (apiIdentity?.Identity?.IsAuthenticated == true && bool.TryParse(claimvalue, out isuser) && isuser)
						{
							return;
						}
					}
				}
			}
			
			bool isadmin = false;
			// If no data context resolves, isadmin stays false and the request is refused.
			if (DataContext != null)
			{
				isadmin = DataContext.IsAdminUser(principal);
			}

			DevLog.Debug("IsAdmin? {0}", isadmin);
			if (!isadmin)
			{
				// Setting Response stops the pipeline, so the action never runs.
				actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
			}
		}
	}
}
