/*
 * Checks that replacing an item reference part's settings recomputes IsList from the new method
 * type: a list method sets the flag and a read method clears it.
 */
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class ItemReferenceFieldPartTests
    {
        private static string Settings(string methodType) =>
            "<settings><method><objectName>Employee</objectName><methodName>Get</methodName><methodType>" + methodType + "</methodType></method></settings>";

        [Fact]
        public void NewSettingsForAMethodThatIsNoListClearTheListFlags()
        {
            var part = new ItemReferenceFieldPart("Employee", Settings("list"), "Employee", "SmartObjectItem", "ID", "ID");
            Assert.True(part.IsList);

            part.ItemReferenceSettings = Settings("read");
            Assert.False(part.IsList);
        }
    }
}
