/*
 * Model binding for parameters marked with SerialNumberRequiredAttribute. The factory gives each
 * action a provider that reads the value from route data by the parameter's name and validates it
 * before the action runs. Missing route keys, blank values and values failing
 * Validate.IsSerialNumberFormat end the request with a bad-request or invalid-serial-number error
 * instead of binding.
 */
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.ValueProviders;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Resources;
using SourceCode.Web.Api.Workflow.Utils;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    public class SerialNumberUriValueProviderFactory : ValueProviderFactory, IUriValueProviderFactory
    {
        public override IValueProvider GetValueProvider(HttpActionContext actionContext)
        {
            return new SerialNumberUriValueProvider(actionContext);
        }
    }

    public class SerialNumberUriValueProvider : IValueProvider
    {
        private readonly HttpActionContext _actionContext;
        public SerialNumberUriValueProvider(HttpActionContext actionContext) => _actionContext = actionContext;

        /// <summary>
        /// Reports no prefixes; values come only through GetValue with an exact key.
        /// </summary>
        public bool ContainsPrefix(string prefix) => false;

        public ValueProviderResult GetValue(string key)
        {
            HttpRequestMessage request = _actionContext.Request;
            Requires.NotNull(request, $"{nameof(HttpActionContext)}.Request");
            var route = _actionContext.RequestContext.RouteData.Values;

            if (route is null || string.IsNullOrWhiteSpace(key) || !route.ContainsKey(key))
            {
                throw ErrorHelper.HttpResponseException(request, HttpStatusCode.BadRequest
                        , string.Format(CultureInfo.InvariantCulture, HttpResponses.RouteParameterNotFoundException, key));
            }

            // A null route value becomes empty and so falls into the missing-serial-number check
            // below.
            string val = route[key]?.ToString() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(val))
            {
                throw ErrorHelper.HttpResponseException(request, HttpStatusCode.BadRequest, HttpResponses.TaskMissingSerialNumber);
            }

            if (!Validate.IsSerialNumberFormat(val))
            {
                throw ErrorHelper.InvalidSerialNumber(request, key);
            }

            // The validated string serves as both the raw and the attempted value, tied to the
            // invariant culture.
            return new ValueProviderResult(val, val, CultureInfo.InvariantCulture);
        }
    }
}
