using System;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    /// <summary>
    /// Defines extensions for <see cref="VisibilityType"/>
    /// </summary>
    public static class VisibilityTypeExtensions
    {
        /// <summary>
        /// Convert VisibilityType into lower case string.
        /// </summary>
        /// <param name="visibilityType">Visibility</param>
        /// <returns>Visibility in lower case format.</returns>
        public static string ToJsonValue(this VisibilityType visibilityType)
        {
            // "G" gives the member name, so Internal becomes "internal".
            return visibilityType.ToString("G").ToLowerInvariant();
        }
    }
}
