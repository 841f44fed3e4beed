/*
 * Request helpers for the OData endpoints. SetODataFormat turns a $format value into an Accept
 * header, and GetEntityName reads the entity type name from the OData path. SetNextLink, when
 * paging is enabled in settings, records the total count and, while records remain, a next-page
 * link. That link reuses the current query string with $skip replaced, and GetQueryString joins it
 * back together.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.OData.Extensions;
using System.Web.Http.OData.Query;
using System.Web.Http.Routing;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SourceCode.Web.Api.Common.Extensions;

namespace SmartObjectService.Web.Extensions
{
  /// <summary>
  /// <see cref="HttpRequestMessage"/> extension methods specific to the CALRELIO SmartObject Service.
  /// </summary>
  public static class HttpRequestMessageExtensions
  {
    /// <summary>
    /// Alter the format query option to match one of the supported formats. 
    /// </summary>
    /// <param name="request">Http Request to override</param>
    public static void SetODataFormat(this HttpRequestMessage request)
    {
      // Only the first $format value is used, and it is compared case-sensitively, so "JSON" is
      // rejected.
      string value = request.GetQueryNameValuePairs().Where(kvp => kvp.Key == "$format").Select(kvp => kvp.Value).FirstOrDefault();

      if (value != null)
      {
        switch (value)
        {
          case "json":
            value = "application/json";
            break;
          case "atom":
            value = "application/atom+xml";
            break;
          default:
            // Any other value, including an empty $format=, throws; when $format is absent, the
            // headers are left unchanged.
            throw ExceptionHelper.InvalidFormatType(request);
        }
        // Clearing first stops the client's own Accept entries from competing with the requested
        // format.
        request.Headers.Accept.Clear();
        request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse(value));
      }
    }

    public static string GetEntityName(this HttpRequestMessage request)
    {
      if (request == null)
        return null;

      // Returns null when the request has no OData path or entity set, rather than throwing.
      return request.ODataProperties()?.Path?.EntitySet?.ElementType?.Name;
    }

    /// <summary>
    /// Gets the OData next link representing the next page of availble records.
    /// </summary>
    /// <exception cref="ArgumentNullException">If <paramref name="oDataProperties"/>, <paramref name="context"/>, or <paramref name="urlHelper"/> are <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">If unable to automatically instantiate dependency.</exception>
    public static void SetNextLink(this HttpRequestMessageProperties oDataProperties, ISmartObjectContext context, UrlHelper urlHelper)
    {
      // Settings are looked up in the Web API resolver first, then in the MVC resolver. Without
      // settings or with paging off, the method returns before checking its arguments and sets
      // neither the link nor the count.
      var contextSetting = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext ?? System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectSettingsContext>(System.Web.Mvc.DependencyResolver.Current);
      if (contextSetting == null || !contextSetting.PagingEnabled)
        return;

      if (oDataProperties == null)
        throw new ArgumentNullException(nameof(oDataProperties));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      if (urlHelper == null)
        throw new ArgumentNullException(nameof(urlHelper));

      // A link is built only when 0 < RecordsToSkip < TotalCount; for example, 50 of 120 gives a
      // link with $skip=50, while 0 or 120 gives none.
      if (context.RecordsToSkip > 0 && context.RecordsToSkip < context.TotalCount)
      {
        // ToDictionary throws if a parameter name appears twice in the query string.
        var queryParams = urlHelper.Request?.GetQueryNameValuePairs()?.ToDictionary(a => a.Key, b => b.Value);

        // Builds the literal "$skip" from the property name, matching the key used in the
        // request's query string.
        string skip = "$" + nameof(ODataQueryOptions.Skip).ToLower();

        if (queryParams != null && queryParams.ContainsKey(skip))
        {
          queryParams[skip] = context.RecordsToSkip.ToString();
        }
        else
        {
          queryParams.Add(skip, context.RecordsToSkip.ToString());
        }

        // The base URI is regenerated from the path segments, and its whole query is replaced by
        // the rebuilt parameters.
        var uriBuilder = new UriBuilder(urlHelper.CreateODataLink(oDataProperties.Path.Segments))
        {
          Query = GetQueryString(queryParams)
        };

        oDataProperties.NextLink = uriBuilder.Uri;
      }

      // The total count is recorded whenever paging is enabled, even when no next link was set.
      oDataProperties.TotalCount = context.TotalCount;
    }

    private static string GetQueryString(System.Collections.Generic.IDictionary<string, string> queryParams)
    {
      var queryStringBuilder = new System.Text.StringBuilder();
      int paramIndex = 0;

      foreach (var queryParam in queryParams)
      {
        // Values are escaped and null becomes empty, while keys are appended as they are; for
        // example {$top:10, $skip:50} gives "$top=10&$skip=50".
        queryStringBuilder.Append(queryParam.Key).Append('=').Append(Uri.EscapeDataString(queryParam.Value ?? string.Empty));

        // The separator goes between pairs only, never after the last one.
        if (paramIndex < queryParams.Count - 1)
        {
          queryStringBuilder.Append('&');
        }

        paramIndex++;
      }

      return queryStringBuilder.ToString();
    }
  }
}
