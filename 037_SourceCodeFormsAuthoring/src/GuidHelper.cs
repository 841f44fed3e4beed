/*
 * Gives this assembly short calls to the framework's Guid helpers; IsGuid parses and discards the
 * value, so it reports only whether parsing succeeded.
 */
using System;

namespace SourceCode.Forms.Authoring
{
    internal static class GuidHelper
    {
        internal static bool TryParse(string candidate, out Guid result)
        {
            return SourceCode.Framework.Utilities.GuidHelper.TryParse(candidate, out result);
        }

        internal static bool IsGuid(string candidate)
        {
            Guid result;
            return TryParse(candidate, out result);
        }

        internal static bool IsEmptyGuid(string candidate)
        {
            return SourceCode.Framework.Utilities.GuidHelper.IsEmptyGuid(candidate);
        }
    }
}
