using System;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    internal static class GuidHelper
    {
        /// <summary>
        /// Only the hyphenated form, bare or in braces, is a guid here; anything else gives false
        /// and Guid.Empty, so such a name is taken as a SmartObject's system name.
        /// </summary>
        public static bool TryParse(string candidate, out Guid result)
        {
            return Guid.TryParseExact(candidate, "D", out result) || Guid.TryParseExact(candidate, "B", out result);
        }
    }
}
