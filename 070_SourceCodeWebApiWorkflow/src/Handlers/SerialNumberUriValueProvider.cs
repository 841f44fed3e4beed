/*
 * Supplies Web API parameter binding with a serial number read from the request's route data.
 * GetValue checks, in order, that the route key exists, that its value is not blank and that it
 * passes the serial number format check. Each failure throws the matching BadRequest error built
 * by ErrorHelper. A valid value is returned unchanged, with invariant culture.
 */
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ValueProviders;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Resources;
using SourceCode.Web.Api.Workflow.Utils;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    public class SerialNumberUriValueProvider : IValueProvider
    {
        private readonly HttpActionContext _actionContext;

        public SerialNumberUriValueProvider(HttpActionContext actionContext) => _actionContext = actionContext;

        public bool ContainsPrefix(string prefix)
        {
            // Reports no prefixes, so values come only from the exact-key lookup in GetValue.
            return false;
        }

        public ValueProviderResult GetValue(string key)
        {
            HttpRequestMessage request = _actionContext.Request;
            _ = Requires.NotNull(request, $"{nameof(HttpActionContext)}.{nameof(HttpActionContext.Request)}");

            var routeData = _actionContext.RequestContext.RouteData.Values;
            if (routeData == null || string.IsNullOrWhiteSpace(key) || !routeData.ContainsKey(key))
                throw ErrorHelper.HttpResponseException(request, HttpStatusCode.BadRequest, string.Format(CultureInfo.InvariantCulture, HttpResponses.RouteParameterNotFoundException, key));

            // A null route value becomes an empty string, so it fails the blank check below with
            // the missing-serial-number error.
            var value = routeData[key]?.ToString() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(value))
                throw ErrorHelper.HttpResponseException(request, HttpStatusCode.BadRequest, HttpResponses.TaskMissingSerialNumber);

            if (!Validate.IsSerialNumberFormat(value))
                throw ErrorHelper.InvalidSerialNumber(request, key);

            return new ValueProviderResult(value, value, CultureInfo.InvariantCulture);
        }
    }
}
