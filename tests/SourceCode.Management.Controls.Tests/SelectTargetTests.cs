using SourceCode.ComponentModel;
using Xunit;

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The select target dialog: its search box, shown by this assembly as its own program, and its
    /// category tree.
    /// </summary>
    public class SelectTargetTests
    {
        [Fact]
        public void TheSearchBoxShowsTheResetImageAfterASearchRepeated()
        {
            Assert.Equal(new[] { "delete mode True, reset image True" }, SnapInWindowsTests.Show("search"));
        }

        [Fact]
        public void TheRootTakesAnUncategorisedNodeAgainWhenExpandedAfterARefresh()
        {
            var root = new SelectTargetRootNode(Model.Create("Sales"));
            root.Expand();
            root.Refresh();
            root.HasExpandedOnce = false;
            root.Expand();

            Assert.Contains(root.UncategorisedNode, root.Nodes);
        }
    }
}
