/*
 * Stops actions that have invalid model state and returns 400 Bad Request carrying that model
 * state. Errors raised by Json.NET are reduced to one error per key holding the exception message,
 * and only the first such key is kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using System.Web.Http.ModelBinding;
using SourceCode.Web.Api.Common.Extensions;

namespace SourceCode.Web.Api.Common.Pipeline
{
	public class InvalidModelStateFilterAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
		{
			ModelStateDictionary state;
			state = actionContext.ModelState;
			if (state.IsValid)
			{
				return;
			}
			if (state.Keys.Any())
			{
				// Keys are collected here and removed after the loop, because removing entries
				// while enumerating state.Keys would invalidate the enumerator.
				var removalKeyList = new List<string>();
				foreach (string key in state.Keys)
				{
					ModelState modelState = state[key];

					var jsonException = modelState.Errors.FirstOrDefault()?.Exception;
					if ((jsonException != null) && (jsonException.Source.Equals("Newtonsoft.Json", System.StringComparison.OrdinalIgnoreCase)))
					{
						modelState.Errors.Clear();
						modelState.Errors.Add(new ModelError(jsonException, jsonException.Message));
						removalKeyList.Add(key);
					}
				}

				// With keys A, B and C all holding JSON errors, B and C are removed and only A is
				// reported.
				if (removalKeyList.Count > 1)
				{
					// Skipping the first item is intentional and purposeful!
					for (var i = 1; i < removalKeyList.Count; i++)
					{
						state.Remove(removalKeyList[i]);
					}
				}
			}

			// Return, don't use Ok.
			actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, state);
		}
	}
}
