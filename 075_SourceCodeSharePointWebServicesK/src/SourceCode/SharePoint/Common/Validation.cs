using System;

namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// Checks of the values the web services are handed.
    /// </summary>
    public static class Validation
    {
        public static bool IsGuid(string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }
    }
}
