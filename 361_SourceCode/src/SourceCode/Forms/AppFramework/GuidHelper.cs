using System;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Reads the guids the runtime's requests and definitions carry.
    /// </summary>
    internal static class GuidHelper
    {
        /// <summary>
        /// Only the hyphenated form, bare or in braces, is a guid here; anything else gives false and Guid.Empty.
        /// </summary>
        public static bool TryParse(string candidate, out Guid result)
        {
            return SourceCode.Framework.Utilities.GuidHelper.TryParse(candidate, out result);
        }
    }
}
