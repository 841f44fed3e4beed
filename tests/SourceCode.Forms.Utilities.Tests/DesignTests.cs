using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Design.Merging;
using SourceCode.Forms.Design.Upgrading;
using Xunit;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Tests
{
    public class DesignTests
    {
        // Definitions are written at the current version; the tests rewrite the root's Version attribute.
        private static string AtVersion(string xml, int version)
        {
            return new System.Text.RegularExpressions.Regex("Version=\"\\d+\"").Replace(xml, "Version=\"" + version + "\"", 1);
        }

        [Fact]
        public void LoadForm_OlderDefinition_RunsTheNewerStepsAndReportsTheUpgrade()
        {
            string xml = AtVersion(new Form("Order", "Order form").ToXml(), 28);

            bool isUpgraded;
            Form form = DefinitionUtility.LoadForm(null, xml, null, out isUpgraded);

            Assert.True(isUpgraded);
            Assert.Equal("Order", form.Name);
            // Version 29 marks a form with no translations as one that allows none.
            Assert.Equal("False", form.Properties.GetString("AllowTranslations"));
        }

        [Fact]
        public void LoadView_CurrentOrNewerDefinition_IsNotUpgradedOrIsRefused()
        {
            string xml = new View("Customer", "Customer view").ToXml();

            bool isUpgraded;
            View view = DefinitionUtility.LoadView(null, xml, null, out isUpgraded);
            Assert.False(isUpgraded);
            Assert.Null(view.Properties.GetString("AllowTranslations"));

            var error = Assert.Throws<ArgumentException>(() => DefinitionUtility.LoadView(null, AtVersion(xml, 99), null, out isUpgraded));
            Assert.Contains("99", error.Message);
        }

        [Fact]
        public void Merge_TwoVersionsOfAView_TargetTakesTheSourceIdentities()
        {
            var source = new View("Customer", "Customer view");
            var sourceBox = source.Controls.Add("NameBox", "TextBox");
            var target = new View(source.ToXml());
            target.SetGuid(Guid.NewGuid());
            var targetBox = target.Controls["NameBox"];
            targetBox.SetGuid(Guid.NewGuid());
            var added = target.Controls.Add("AgeBox", "TextBox");
            Guid oldTarget = target.Guid, oldBox = targetBox.Guid, oldAdded = added.Guid;

            var context = new MergeContext();
            using (var merge = new MergeUtility(new NoLinkedDefinitions()))
            {
                merge.Merge(source, target, context);
            }

            Assert.Equal(source.Guid, target.Guid);
            Assert.Equal(sourceBox.Guid, target.Controls["NameBox"].Guid);
            Assert.Equal(source.Guid, context[oldTarget]);
            Assert.Equal(sourceBox.Guid, context[oldBox]);
            // A control only the target holds gets an identity of its own.
            Assert.NotEqual(oldAdded, target.Controls["AgeBox"].Guid);
            Assert.NotEqual(sourceBox.Guid, target.Controls["AgeBox"].Guid);
        }

        private sealed class NoLinkedDefinitions : IMergeInfoProvider
        {
            public View GetView(Guid guid) => null;
            public Form GetForm(Guid guid) => null;
            public void MergeView(Guid guid) { }
            public void MergeForm(Guid guid) { }
        }
    }
}
