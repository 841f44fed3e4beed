/*
 * Lets a format string call string.Format on itself with arguments.
 */
namespace SourceCode.Install
{
    public static class StringExtensions
    {
        public static string FormatString(this string str, params object[] strings)
        {
            return string.Format(str, strings);
        }
    }
}
