namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="string"/> extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the position index of the nth. occurrence of the specified character.
        /// </summary>
        /// <param name="source">The source string.</param>
        /// <param name="seekChar">The character to be looked for.</param>
        /// <param name="n">The nth. occurrence of the specified character.</param>
        /// <returns>The index of the character.</returns>
        public static int NthIndexOf(this string source, char seekChar, int n)
        {
            // n counts from 1, so n = 2 on "a.b.c" with '.' returns 3; n less than 1 or too few
            // matches returns -1.
            int count = 0;
            // A null source throws a NullReferenceException; it is not checked.
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == seekChar)
                {
                    count++;
                    if (count == n)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
    }
}
