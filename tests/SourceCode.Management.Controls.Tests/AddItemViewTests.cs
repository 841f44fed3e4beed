using Xunit;

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The add item dialog's tree, shown by this assembly as its own program (AddItemViewHost).
    /// </summary>
    public class AddItemViewTests
    {
        [Fact]
        public void TheAddItemTreeShowsOnlyDeployableItemsUnderTheUncategorisedNodeAndHidesCategories()
        {
            Assert.Equal(new[]
            {
                "  AddItemViewUncategorisedNode",
                "    AddItemViewSmoNode Order"
            }, SnapInWindowsTests.Show("additem"));
        }
    }
}
