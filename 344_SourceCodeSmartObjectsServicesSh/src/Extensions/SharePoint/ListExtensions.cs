namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// This class contains extensions methods for <see cref="List"/>.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Validates whether form generation is supported.
        /// </summary>
        /// <param name="list">The list to check form generation support</param>
        /// <param name="invalidContentTypes">
        /// 	[Out] Comma separated names of all invalid content types
        /// </param>
        /// <returns>
        /// Indication whether form generation is supported for the specified list.
        /// </returns>
        public static bool IsFormsGenerationSupported(this List list, out string invalidContentTypes)
        {
            // The filter keeps every non-folder content type plus two folder kinds kept by their
            // id prefixes; all other ids starting "0x0120" are dropped. The content types and
            // their fields must already be loaded on the client context, since nothing here loads
            // them.
            IEnumerable<ContentType> contentTypes =
                list.ContentTypes.ToList()
                    .Where(ct => ct.Id.ToString().StartsWith("0x0120D520") ||
                                 ct.Id.ToString().StartsWith("0x012004") ||
                                 (!ct.Id.ToString().StartsWith("0x0120")));

            List<string> invalidContentTypesList = new List<string>();

            // The Where result is materialized once so the loop and the final count use the same
            // set rather than running the filter twice.
            IList<ContentType> smoSPContentTypes = contentTypes as IList<ContentType> ?? contentTypes.ToList();
            foreach (ContentType ct in smoSPContentTypes)
            {
                // A content type counts as invalid when it has no field that is visible, writable
                // and not Attachments or ContentType, all compared ignoring case.
                if (!ct.Fields.Any(f => !f.Hidden && !f.ReadOnlyField && !StringComparer.OrdinalIgnoreCase.Equals(f.InternalName, "Attachments") && !StringComparer.OrdinalIgnoreCase.Equals(f.InternalName, "ContentType")))
                {
                    invalidContentTypesList.Add(ct.Name);
                }
            }

            invalidContentTypes = string.Join(",", invalidContentTypesList);
            // Forms are supported when at least one kept content type is valid. If the filter
            // leaves no content types, the counts are 0 and 0 and the result is false.
            return smoSPContentTypes.Count() != invalidContentTypesList.Count;
        }

        /// <summary>
        /// Determines whether the specified <see cref="List"/> is a document library list type.
        /// </summary>
        /// <param name="list">The list to check.</param>
        /// <returns>True</returns>
        public static bool IsDocumentLibraryType(this List list)
        {
            // BaseType and BaseTemplate must already be loaded on the list before these checks are
            // called.
            return list.BaseType == BaseType.DocumentLibrary;
        }

        /// <summary>
        /// Determines whether the specified <see cref="List"/> is a calendar list.
        /// </summary>
        /// <param name="list">The list to check.</param>
        /// <returns>True</returns>
        public static bool IsCalendarList(this List list)
        {
            return list.BaseTemplate == (int)(ListTemplateType.Events);
        }

        /// <summary>
        /// Determines whether the specified <see cref="List"/> is a contact list.
        /// </summary>
        /// <param name="list">The list to check.</param>
        /// <returns>True</returns>
        public static bool IsContactList(this List list)
        {
            return list.BaseTemplate == (int)(ListTemplateType.Contacts);
        }
    }
}
