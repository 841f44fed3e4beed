using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AssureSign.Helpers
{
    /// <summary>
    /// Picks names that do not clash with the names already taken.
    /// </summary>
    internal static class NameHelper
    {
        /// <summary>
        /// The name itself when it is free (names compare without case), else the name with the
        /// first free number appended: "Lease", "Lease1", "Lease2".
        /// </summary>
        internal static string GetUniqueName(string[] existingNames, string name)
        {
            var unique = name;
            for (var i = 1; existingNames.Contains(unique, StringComparer.OrdinalIgnoreCase); i++)
                unique = name + i;
            return unique;
        }
    }
}
