using System;
using System.Linq;
using ComponentFactory.Krypton.Ribbon;
using SourceCode.MelneLin.Common;
using Xunit;

namespace SourceCode.MelneLin.Tests
{
    public class ApplicationRibbonTests
    {
        [Fact]
        public void TheHomeContextsButtonsAreHookedToTheRibbonsCommands()
        {
            var ribbon = new ApplicationRibbon();
            Context home = Assert.Single(ribbon.GetContext());

            Assert.Contains("HOME_NEW", home.GroupButtons.Select(b => b.CommandId));
            foreach (GroupButton button in home.GroupButtons)
                Assert.True(Enum.IsDefined(typeof(ApplicationRibbon.ApplicationRibbonEnums), button.CommandId), button.CommandId);

            // A click reaches the ribbon's handling through the ribbon button that carries it.
            GroupButton references = home.GroupButtons.Single(b => b.CommandId == "HOME_REFERENCES");
            references.OnClick(new KryptonRibbonGroupButton { Tag = references });

            // A command the ribbon does not know is refused.
            Assert.Throws<ArgumentException>(() => ribbon.HandleEvent(new GroupButton { CommandId = "HOME_PRINT" }, string.Empty, null));
        }
    }
}
