/*
 * Checks that RunAdvanceMode set on a SmartObject event item survives both a Kprx save and load
 * and a Clone, within the shared EnvironmentHost collection.
 */
using SourceCode.Workflow.Design.SmartObjects;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class SmartObjectEventTests
    {
        [Fact]
        public void ASmartObjectEventKeepsItsAdvancedModeWhenSavedLoadedAndCloned()
        {
            var item = new SmartObjectEventItem { RunAdvanceMode = true };

            Assert.True(Kprx.Load<SmartObjectEventItem>(Kprx.Save(item)).RunAdvanceMode);
            Assert.True(item.Clone<SmartObjectEventItem>().RunAdvanceMode);
        }
    }
}
