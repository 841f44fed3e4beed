using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// Makes the names that SmartBox gives its tables, keys and indexes valid SQL Server object names.
    /// </summary>
    internal static class Formatter
    {
        private const int MaxSqlNameLength = 128;

        /// <summary>
        /// Replaces each character other than a letter, digit or underscore with an underscore, and
        /// cuts the name to the 128 characters SQL Server allows.
        /// </summary>
        internal static string EnsureValidSqlNamedObject(string name)
        {
            string valid = Regex.Replace(name ?? string.Empty, @"[^\w]", "_");
            return valid.Length > MaxSqlNameLength ? valid.Substring(0, MaxSqlNameLength) : valid;
        }
    }
}
