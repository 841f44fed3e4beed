/*
 * Filters and picks SharePoint content types by their ID prefixes and their Hidden flag.
 * GetValidContentTypes yields the usable types lazily, and GetDefaultContentType finds the
 * supplied type whose ID matches the first ID in the list's content type order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint
{
    /// <summary>
    /// Simple extension class for the <see cref="ContentType"/>.
    /// </summary>
    public static class ContentTypeExtensions
    {
        // http://msdn.microsoft.com/en-us/library/ms460919.aspx
        public static IEnumerable<ContentType> GetValidContentTypes(this IEnumerable<ContentType> contentTypes, bool includeDocumentSets)
        {
            // This runs lazily, so nothing is read until the caller enumerates, and Hidden and Id
            // must be loaded on each item by then.
            foreach (ContentType item in contentTypes)
            {
                if (item.Hidden)
                {
                    continue;
                }

                // IDs outside the "0x0120" prefix always pass. Under that prefix, only
                // "0x0120D520A808…" passes when the flag is false, and any "0x0120D520…" passes
                // when it is true, so an ID such as "0x0120D520FF" is yielded only with the flag
                // set.
                if (!includeDocumentSets)
                {
                    //if it is a document set and the flag to include them is false
                    if (item.Id.ToString().StartsWith("0x0120D520A808") || !item.Id.ToString().StartsWith("0x0120"))
                    {
                        yield return item;
                    }
                }
                else
                {
                    if (item.Id.ToString().StartsWith("0x0120D520") || !item.Id.ToString().StartsWith("0x0120"))
                    {
                        yield return item;
                    }
                }
            }
        }

        public static ContentType GetDefaultContentType(this IEnumerable<ContentType> contentTypes, List list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            // A null collection is treated as empty and ends in the not-found exception.
            // RootFolder.ContentTypeOrder must hold at least one ID, and the comparison ignores
            // case.
            foreach (ContentType contentType in contentTypes ?? Enumerable.Empty<ContentType>())
            {
                if (!contentType.Hidden && contentType.Id.StringValue.Equals(list.RootFolder.ContentTypeOrder[0].StringValue, StringComparison.OrdinalIgnoreCase))
                {
                    return contentType;
                }
            }

            throw new Exception("Default ContentType not found");
        }
    }
}
