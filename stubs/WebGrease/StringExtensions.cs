using System.Globalization;

// Stand-in (see the project file): formats a message with the invariant culture.
namespace Microsoft.Ajax.Utilities
{
    public static class StringExtensions
    {
        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
