/*
 * Adds headers to a WebRequest through the non-public WebHeaderCollection.AddWithoutValidate
 * method found by reflection, first clearing any header already present under the same name.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class WebRequestExtensions
    {
        internal static void AddOrReplaceHeader(this WebRequest webRequest, HttpHeader httpHeader)
        {
            var addWithoutValidateMethod = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", BindingFlags.Instance | BindingFlags.NonPublic);
            var httpWebRequestType = typeof(HttpWebRequest);

            if (webRequest.Headers.Get(httpHeader.Name) != null)
            {
                PropertyInfo propertyInfo = null;
                // An existing header's name without hyphens is looked up as a case-sensitive
                // HttpWebRequest property, so User-Agent becomes UserAgent. A matching property is
                // set to null; otherwise the header is removed. The new value is then added.
                var mappedName = httpHeader.Name.Replace("-", string.Empty);

                // An existing Range or Transfer-Encoding header is kept and the new value is
                // dropped.
                if (mappedName.Equals(HttpRequestHeader.Range.ToString(), StringComparison.OrdinalIgnoreCase) ||
                   mappedName.Equals(HttpRequestHeader.TransferEncoding.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                propertyInfo = httpWebRequestType.GetProperty(mappedName);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(webRequest, null);
                }

                if (propertyInfo == null)
                {
                    webRequest.Headers.Remove(httpHeader.Name);
                }
            }

            addWithoutValidateMethod.Invoke(webRequest.Headers, new object[] { httpHeader.Name, httpHeader.Value });
        }

        internal static void AddOrReplaceHeaders(this WebRequest webRequest, IEnumerable<HttpHeader> httpRequestHeaders)
        {
            // A null list counts as empty, and headers are applied in order, so later entries meet
            // the existing-header handling set up by earlier ones.
            foreach (var httpRequestHeader in httpRequestHeaders ?? Enumerable.Empty<HttpHeader>())
            {
                webRequest.AddOrReplaceHeader(httpRequestHeader);
            }
        }
    }
}
