/*
 * Sets request headers on a WebRequest by first clearing any existing value and then appending the
 * new one through WebHeaderCollection's non-public AddWithoutValidate, found by reflection.
 * AddOrReplaceHeaders applies this to each header in turn and treats a null list as empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class WebRequestExtensions
    {
        internal static void AddOrReplaceHeader(this WebRequest webRequest, HttpHeader httpHeader)
        {
            var webHeaderCollectionType = typeof(WebHeaderCollection);
            var addWithoutValidateMethod = webHeaderCollectionType.GetMethod("AddWithoutValidate", BindingFlags.Instance | BindingFlags.NonPublic);
            var httpWebRequestType = typeof(HttpWebRequest);

            if (webRequest.Headers.Get(httpHeader.Name) != null)
            {
                PropertyInfo property = null;
                // Headers that HttpWebRequest exposes as properties are cleared through the
                // property named by the header without hyphens. For example, Content-Type sets
                // ContentType to null; any other header is removed from the collection.
                var h = httpHeader.Name.Replace("-", string.Empty);
                // An existing Range or Transfer-Encoding header is kept and the new value is
                // dropped, because the method returns before anything is added.
                if (h.Equals(HttpRequestHeader.Range.ToString(), System.StringComparison.OrdinalIgnoreCase) || 
                    h.Equals(HttpRequestHeader.TransferEncoding.ToString(), System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                else
                {
                    property = httpWebRequestType.GetProperty(h);
                }                
                if (property != null)
                {
                    property.SetValue(webRequest, null);
                }
                if (property == null)
                {
                    webRequest.Headers.Remove(httpHeader.Name);
                }
            }
            addWithoutValidateMethod.Invoke(webRequest.Headers, new object[] { httpHeader.Name, httpHeader.Value });
        }

        internal static void AddOrReplaceHeaders(this WebRequest webRequest, IEnumerable<HttpHeader> httpRequestHeaders)
        {
            foreach (var httpRequestHeader in httpRequestHeaders ?? Enumerable.Empty<HttpHeader>())
            {
                webRequest.AddOrReplaceHeader(httpRequestHeader);
            }
        }
    }
}
