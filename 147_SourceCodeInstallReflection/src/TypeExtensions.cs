/*
 * Boolean.Parse throws on any text but true or false, in any case.
 */
using System;

namespace SourceCode.Install.Reflection
{
    public static class TypeExtensions
    {
        public static bool ToBoolean(this string input)
        {
            return Boolean.Parse(input);
        }
    }
}
