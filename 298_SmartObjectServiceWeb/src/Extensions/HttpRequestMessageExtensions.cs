/*
 * Adjusts OData requests and responses. SetODataFormat turns a $format query option into the
 * request's Accept header. SetNextLink works only when the resolved settings enable paging: it
 * writes the total count and, while records remain, a next link rebuilt from the current query
 * string with $skip replaced. GetQueryString turns that query dictionary back into a string.
 */
using Microsoft.AspNet.OData.Extensions;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Routing;

namespace SmartObjectService.Web.Extensions
{
    public static class HttpRequestMessageExtensions
    {
        public static void SetODataFormat(this HttpRequestMessage request)
        {
            // Only the first $format value counts, and the key match is case-sensitive.
            var format = request
                .GetQueryNameValuePairs()
                .Where(kvp => kvp.Key == "$format")
                .Select(kvp => kvp.Value)
                .FirstOrDefault();
            if (format != null)
            {
                if (format == "json")
                    format = "application/json";
                else if (format == "atom")
                    format = "application/atom+xml";
                else
                    throw ExceptionHelper.InvalidFormatType(request);

                // Clearing first makes the requested format the only media type offered for
                // content negotiation; an unrecognised value has already thrown above.
                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse(format));
            }
        }

        public static string GetEntityName(this HttpRequestMessage request)
        {
            return null;
        }
        public static void SetNextLink(this Microsoft.AspNet.OData.Extensions.HttpRequestMessageProperties oDataProperties, ISmartObjectContext context, UrlHelper urlHelper)
        {
            // Settings come from the Web API resolver and fall back to the MVC resolver; if
            // neither yields settings, or paging is off, nothing is set on the response.
            var settingsContext = (GlobalConfiguration.Configuration.DependencyResolver
                                  .GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext)
#pragma warning disable 612
                                  ?? System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectSettingsContext>(System.Web.Mvc.DependencyResolver.Current);
#pragma warning restore 612

            if (settingsContext?.PagingEnabled != true)
                return;

            if (oDataProperties == null)
                throw new ArgumentNullException(nameof(oDataProperties));
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (urlHelper == null)
                throw new ArgumentNullException(nameof(urlHelper));

            // A next link is built only while records remain: with RecordsToSkip 50 and TotalCount
            // 120 the link carries $skip=50, while with 120 or more to skip there is none.
            if (context.RecordsToSkip > 0 && context.RecordsToSkip < context.TotalCount)
            {
                var queryParams = urlHelper.Request?.GetQueryNameValuePairs()?.ToDictionary(a => a.Key, b => b.Value);
                var skip = "$Skip".ToLower();
                if (queryParams != null && queryParams.ContainsKey(skip))
                {
                    queryParams[skip] = context.RecordsToSkip.ToString();
                }
                else
                {
                    queryParams.Add(skip, context.RecordsToSkip.ToString());
                }

                // The link keeps the current OData path segments and the other query options, so
                // filters and ordering carry over to the next page.
                var nextLink = new UriBuilder(urlHelper.CreateODataLink(oDataProperties.Path.Segments)) { Query = GetQueryString(queryParams) };
                oDataProperties.NextLink = nextLink.Uri;
            }

            oDataProperties.TotalCount = context.TotalCount;
        }

        /// <summary>
        /// Values are URI-escaped and null values are written as empty, while keys are written as
        /// they are; '&amp;' goes between pairs but not after the last one.
        /// </summary>
        private static string GetQueryString(IDictionary<string, string> queryParams)
        {
            var query = new StringBuilder();
            var count = 0;
            foreach (var item in queryParams)
            {
                query.Append(item.Key).Append('=').Append(Uri.EscapeDataString(item.Value ?? string.Empty));
                if (count < queryParams.Count - 1)
                {
                    query.Append('&');
                }

                count++;
            }
            return query.ToString();
        }
    }
}
