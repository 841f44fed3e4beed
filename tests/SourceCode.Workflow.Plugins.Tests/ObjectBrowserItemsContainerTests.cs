/*
 * Checks that a browser node calls OnLoadItems once per successful load. A load that throws leaves
 * the node unloaded, so the next LoadItems call tries again.
 */
using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using Xunit;

namespace SourceCode.Workflow.Plugins.Tests
{
    /// <summary>
    /// How a browser node loads its children: once, and again after a failed load.
    /// </summary>
    public class ObjectBrowserItemsContainerTests
    {
        private class Node : ObjectBrowserItemsContainer
        {
            /// <summary>
            /// Counts every OnLoadItems call, the failed one included.
            /// </summary>
            public int Loads;
            public bool Fail;

            protected override void OnLoadItems()
            {
                Loads++;
                if (Fail) throw new InvalidOperationException("server unreachable");
            }
        }

        [Fact]
        public void ANodeWhoseLoadFailedLoadsAgainOnTheNextTry()
        {
            var node = new Node { Fail = true };
            Assert.Throws<InvalidOperationException>(() => node.LoadItems());

            node.Fail = false;
            node.LoadItems();
            node.LoadItems();

            // There are two loads, the failed one and the first successful one; the third
            // LoadItems call loads nothing.
            Assert.Equal(2, node.Loads);
            Assert.True(node.ItemsLoaded);
        }
    }
}
