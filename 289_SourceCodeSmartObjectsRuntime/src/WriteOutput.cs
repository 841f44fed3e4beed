/*
 * Write accepts a string and returns at once, producing no output.
 */
using SourceCode;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Runtime
{
    public static class WriteOutput
    {
        public static void Write(string outputString)
        {
        }
    }
}
