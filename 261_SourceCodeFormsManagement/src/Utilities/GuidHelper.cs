using System;
using System.Text.RegularExpressions;

namespace SourceCode.Forms.Management.Utilities
{
    /// <summary>
    /// Represents a utility class for working with <see cref="Guid"/>'s.
    /// </summary>
    public sealed class GuidHelper
    {
        /// <summary>
        /// Accepts the 8-4-4-4-12 hex form, either bare or wrapped in braces, and nothing else.
        /// Parentheses and the 32-digit form without hyphens are rejected.
        /// </summary>
        private static readonly Regex _guidRegex = new Regex("^[{][A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}[}]$|^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$", RegexOptions.Compiled);
        private static readonly Regex _emptyGuidRegex = new Regex("^[{][0]{8}-[0]{4}-[0]{4}-[0]{4}-[0]{12}[}]$|^[0]{8}-[0]{4}-[0]{4}-[0]{4}-[0]{12}$", RegexOptions.Compiled);

        /// <summary>
        /// Determines whether text represents a <see cref="Guid"/> instance.
        /// </summary>
        public static bool IsGuid(string candidate)
        {
            // Rejects short input before running the regex; any valid match is at least 36
            // characters.
            if (string.IsNullOrEmpty(candidate) || candidate.Length < 16)
            {
                return false;
            }

            return _guidRegex.IsMatch(candidate);
        }

        /// <summary>
        /// Determines whether the text represents an empty <see cref="Guid"/> instance.
        /// </summary>
        public static bool IsEmptyGuid(string candidate)
        {
            if (string.IsNullOrEmpty(candidate))
            {
                return false;
            }

            return _emptyGuidRegex.IsMatch(candidate);
        }

        /// <summary>
        /// Determines whether text represents a <see cref="Guid"/> instance; and if so, converts the latter to the former.
        /// </summary>
        public static bool TryParse(string candidate, out Guid result)
        {
            var success = IsGuid(candidate);
            result = Guid.Empty;
            if (success)
            {
                try
                {
                    // The regex has already checked the format; the try block still turns any
                    // constructor failure into false.
                    result = new Guid(candidate);
                }
#pragma warning disable CA1031 // Do not catch general exception types
                catch
                {
                    success = false;
                }
#pragma warning restore CA1031 // Do not catch general exception types
            }

            return success;
        }

        /// <summary>
        /// Determines whether a specific value is in an array.
        /// </summary>
        public static bool Contains(Guid[] array, Guid item)
        {
            // A null array throws ArgumentNullException from Array.IndexOf.
            return Array.IndexOf(array, item) >= 0;
        }
    }
}
