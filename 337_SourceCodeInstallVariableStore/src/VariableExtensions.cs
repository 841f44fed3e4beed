/*
 * Wraps a name in exactly one pair of square brackets.
 */
using System;

namespace SourceCode.Install.VariableStore
{
    public static class VariableExtensions
    {
        public static string ToVariable(this string name)
        {
            // Trim removes every outer bracket first, so "[[a]" becomes "[a]".
            return '[' + name.Trim('[', ']') + ']';
        }
    }
}
