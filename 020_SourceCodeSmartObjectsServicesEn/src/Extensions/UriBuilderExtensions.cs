using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using System;
using System.Linq;
using System.Web;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class UriBuilderExtensions
    {
        /// <summary>
        /// Merges one OData option into the existing query string: $filter clauses are joined with
        /// " and ", $orderby items with ", ", and other keys are replaced.
        /// </summary>
        internal static UriBuilder SetQueryParameter(this UriBuilder uri, string key, string value)
        {
            var queryParameters = HttpUtility.ParseQueryString(uri.Query);
            // The values already in the query come back decoded, so the new value, given ready for
            // a URL, is decoded too; all of them are encoded once when joined below.
            value = HttpUtility.UrlDecode(value);

            if (key.Equals("$filter") && queryParameters.AllKeys.Contains(key))
            {
                queryParameters.Set(key, queryParameters[key] + " and " + value);
            }
            else if (key.Equals("$orderby") && queryParameters.AllKeys.Contains(key))
            {
                queryParameters.Set(key, queryParameters[key] + ", " + value);
            }
            else
            {
                if (key.Equals("$top") && queryParameters.AllKeys.Contains(key))
                {
                    // The scenario to combine query option $top and server paging is not explicitly defined by spec;
                    //  most implementation throws.
                    // For details, see: http://www.odata.org/developers/protocols/json-format section Paging
                    throw new InvalidOperationException(Resources.TopQueryOption_And_Paging_Cant_Be_Combined);
                }
                else if (key.Equals("$skip") && queryParameters.AllKeys.Contains(key))
                {
                    // The scenario to combine query option $skip and server paging is not explicitly defined by spec;
                    //  most implementation throws.
                    // For details, see: http://www.odata.org/developers/protocols/json-format section Paging
                    throw new InvalidOperationException(Resources.SkipQueryOption_And_Paging_Cant_Be_Combined);
                }
                else if (key.Equals("$inlinecount") && queryParameters.AllKeys.Contains(key))
                {
                    // For details, see: http://www.odata.org/developers/protocols/json-format section Paging
                    return uri;
                }

                queryParameters.Set(key, value);
            }

            // ParseQueryString gives a null key to bare segments with no "=", so those are written
            // back as their value alone; a null value becomes "key=".
            var queryParameterList = queryParameters.AllKeys.Select(k => new { k, v = queryParameters.Get(k) }).Select(e => e.k == null ? e.v : e.k + "=" + Uri.EscapeDataString(e.v ?? string.Empty));
            uri.Query = string.Join("&", queryParameterList.ToArray());
            return uri;
        }
    }
}
