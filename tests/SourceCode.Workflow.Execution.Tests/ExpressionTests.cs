using System.IO;
using SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions;
using Xunit;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// Expressions compiled in the older format, run by the executor the factory falls back to.
    /// </summary>
    public class ExpressionTests
    {
        [Fact]
        public void ConcatJoinsANumberWithTextThatIsNotANumber()
        {
            // Header: string result, no placeholders. Then 5 (Integer4), "ab" (String1, UTF-16) and
            // Concat; the second program pushes the text first.
            byte[] numberFirst = { 4, 0, 6, 5, 0, 0, 0, 11, 4, (byte)'a', 0, (byte)'b', 0, 30 };
            byte[] textFirst = { 4, 0, 11, 4, (byte)'a', 0, (byte)'b', 0, 6, 5, 0, 0, 0, 30 };

            Assert.Equal("5ab", new LegacyExecutor().Execute(new MemoryStream(numberFirst)));
            Assert.Equal("ab5", new LegacyExecutor().Execute(new MemoryStream(textFirst)));
        }
    }
}
