/*
 * Two string helpers: one removes every square bracket and wraps what is left in a single pair,
 * and the other turns text into an enum value, falling back to the type's default.
 */
namespace SourceCode.WebDesigner.Management.Extensions
{
    using System;
    using System.Text;

    public static class StringExtensions
    {
        public static string InsertBrackets(this string value)
        {
            StringBuilder builder = new StringBuilder(value);
            // Example: "a[b]c" becomes "abc" here, then "[abc]" after the two inserts below.
            StringBuilder escapedBuilder = builder.Replace("[", string.Empty)
                                                  .Replace("]", string.Empty);
            escapedBuilder.Append("]");
            escapedBuilder.Insert(0, "[");
            return escapedBuilder.ToString();
        }

        public static T Parse<T>(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return default(T);

            T val;

            try
            {
                // Matching ignores case; any failure, including an unknown name, yields default(T)
                // instead of throwing.
                val = (T)Enum.Parse(typeof(T), value, true);
            }
            catch (Exception)
            {
                val = default(T);
            }

            return val;
        }
    }
}
