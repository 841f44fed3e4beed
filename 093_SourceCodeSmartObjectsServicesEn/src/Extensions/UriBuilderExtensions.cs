using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using System.Web;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class UriBuilderExtensions
    {
        /// <summary>
        /// Sets a query option on the URI. $filter values are joined with " and " and $orderby
        /// values with ", ". A second $top or $skip throws because it would clash with paging. A
        /// repeated $inlinecount is ignored.
        /// </summary>
        internal static UriBuilder SetQueryParameter(this UriBuilder uri, string key, string value)
        {
            var queryKeyValuePair = HttpUtility.ParseQueryString(uri.Query);
            // The values already in the query come back decoded, so the new value, given ready for
            // a URL, is decoded too; all of them are encoded once when joined below.
            value = HttpUtility.UrlDecode(value);

            //"$filter" and "$orderby" parameters can be added multiple times:
            if (key.Equals("$filter") && queryKeyValuePair.AllKeys.Contains(key))
            {
                queryKeyValuePair.Set(key, queryKeyValuePair[key] + " and " + value);
            }
            else if (key.Equals("$orderby") && queryKeyValuePair.AllKeys.Contains(key))
            {
                queryKeyValuePair.Set(key, queryKeyValuePair[key] + ", " + value);
            }
            else
            {
                if (key.Equals("$top") && queryKeyValuePair.AllKeys.Contains(key))
                {
                    throw new InvalidOperationException(Resources.TopQueryOption_And_Paging_Cant_Be_Combined);
                }
                else if (key.Equals("$skip") && queryKeyValuePair.AllKeys.Contains(key))
                {
                    throw new InvalidOperationException(Resources.SkipQueryOption_And_Paging_Cant_Be_Combined);
                }
                else if (key.Equals("$inlinecount") && queryKeyValuePair.AllKeys.Contains(key))
                {
                    return uri;
                }
                queryKeyValuePair.Set(key, value);
            }

            // Entries parsed without a key are written back as their bare value.
            IEnumerable<string> query = from k in queryKeyValuePair.AllKeys
                                        let a = new { k = k, v = queryKeyValuePair.Get(k) }
                                        select a.k != null
                                                ? a.k + "=" + Uri.EscapeDataString(a.v ?? string.Empty)
                                                : a.v;


            // Values are URL-encoded again, as ParseQueryString decoded them.
            uri.Query = string.Join("&", query.ToArray());
            return uri;
        }
    }
}
