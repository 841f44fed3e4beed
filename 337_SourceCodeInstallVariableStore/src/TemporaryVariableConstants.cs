/*
 * Lists bracketed variable names treated as temporary; IsTemporary uses an exact, case-sensitive
 * match, so "[system_pwd]" does not count.
 */
using System.Collections.Generic;

namespace SourceCode.Install.VariableStore
{
    public static class TemporaryVariableConstants
    {
        public static readonly List<string> TemporaryVariables = new()
        {
            "[EXECUTION_TYPE]",
            "[SYSTEM_PWD]"
        };

        public static bool IsTemporary(string variableName)
        {
            return TemporaryVariables.Contains(variableName);
        }
    }
}
