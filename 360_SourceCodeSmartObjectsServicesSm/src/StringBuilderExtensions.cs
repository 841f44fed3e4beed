using System.Text;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// The searches that the query builder makes in the SQL text it builds.
    /// </summary>
    internal static class StringBuilderExtensions
    {
        internal static int LastIndexOf(this StringBuilder builder, char value)
        {
            return builder.ToString().LastIndexOf(value);
        }

        internal static int IndexOf(this StringBuilder builder, string value, int startIndex)
        {
            return builder.ToString().IndexOf(value, startIndex);
        }
    }
}
