using SourceCode.Forms.Utilities.Design;
using Xunit;

namespace SourceCode.Forms.Utilities.Tests
{
    public class ReferenceTypeTests
    {
        // Validation messages carry a reference kind by its full name; Parse must give back the known kind,
        // and a namespaced name splits at its last dot.
        [Fact]
        public void Parse_FullNameFromAMessage_GivesTheKnownKindAndSplitsAtTheLastDot()
        {
            Assert.Equal(ReferenceType.ViewInstance, ReferenceType.Parse("ViewInstance"));
            Assert.NotEqual(ReferenceType.View, ReferenceType.Parse("ViewInstance"));

            var parsed = ReferenceType.Parse("Orders.Lines.Total");
            Assert.Equal(new ReferenceType("Orders.Lines", "Total"), parsed);
            Assert.Equal("Orders.Lines.Total", parsed.ToString());
        }
    }
}
