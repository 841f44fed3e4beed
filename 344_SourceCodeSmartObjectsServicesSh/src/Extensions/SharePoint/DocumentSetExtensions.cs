/*
 * Tests whether a content type descends from the document-set base ID by a case-insensitive prefix
 * match on its ID string.
 */
using System;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint
{
    public static class DocumentSetExtensions
    {
        // http://msdn.microsoft.com/en-us/library/ms460919.aspx
        // http://msdn.microsoft.com/en-us/library/ms463532.aspx
        private static string BaseDocumentSetId
        {
            get { return "0x0120D520"; }
        }

        public static bool IsDocumentSetContentType(this ContentType contentType)
        {
            // "0x0120d520…" also matches here, unlike the case-sensitive prefix checks in
            // GetValidContentTypes.
            return contentType.Id.ToString().StartsWith(BaseDocumentSetId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
