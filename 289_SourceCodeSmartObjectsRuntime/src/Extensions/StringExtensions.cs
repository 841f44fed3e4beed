namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System;
    using System.Text.RegularExpressions;

    internal static class StringExtensions
    {
        public static bool ContainsIgnoreCase(this string str, string value)
        {
            // A null str gives false, because null >= 0 is false for a nullable int.
            return str?.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        public static bool EqualsIgnoreCase(this string strA, string strB)
        {
            // Throws when strA is null.
            return strA.Equals(strB, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Replaces all \W non alphabet, digit, or underscore character in the string with an underscore
        /// and removes leading underscores.
        /// </summary>
        /// <param name="value">String to convert.</param>
        /// <returns>Nice and formatted string value.</returns>
        public static string FormatToSystemName(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // For example " 1 A-b" becomes "1_A_b"; a name made only of non-word characters
            // becomes empty.
            return Regex.Replace(value, @"\W", "_").TrimStart('_');
        }
    }
}
